using UnityEngine;

/// <summary>
/// Limit of a forced push (knock back): the position a pushed character may not pass, and on
/// which side of it horizontally and vertically.
/// </summary>
public struct sForcePushLimit
{
	public enum eDIRECTION
	{
		NONE,
		UP,
		DOWN,
		RIGHT,
		LEFT,
	}

	public Vector3 forceLimitPos;
	public eDIRECTION eRight;
	public eDIRECTION eUp;
}
