/// <summary>
/// Direction of the push a hit gives. FD_NONE (also None) is no forced direction.
/// </summary>
public enum eForceDirection
{
	FD_NONE = 0,
	Direction_Default,
	Direction_Relative_Front,
	Direction_Relative_Back,
	Direction_Relative_Left,
	Direction_Relative_Right,
	Direction_Absolute_Back,
	Direction_Absolute_Left,
	Direction_Absolute_Right,
	Point_InSide,
	Point_OutSide,
	Point_InSide_Axis,
	None = FD_NONE,
}
