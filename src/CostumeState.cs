/// <summary>
/// Which look a hero shows. COSTUME is 0 and NONE (the plain face) is 4: a hero with style 0 and
/// no costume is shown as state 4.
/// </summary>
public enum CostumeState
{
	COSTUME = 0,
	AWAKEN_0,
	AWAKEN_1,
	AWAKEN_2,
	NONE,
}
