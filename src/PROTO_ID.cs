/// <summary>
/// Special ids held in item and rune slots: NONE is an open slot holding nothing, EMPTY a rune
/// slot not yet opened (locked).
/// </summary>
public static class PROTO_ID
{
	public const long NONE = 0;
	public const long EMPTY = -1;
}
