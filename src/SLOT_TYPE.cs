/// <summary>
/// Kind of inventory slot; read by name from server JSON.
/// </summary>
public enum SLOT_TYPE
{
	HERO,
	ITEM,
	RUNE,
	GRINDER,
	STORE,
}
