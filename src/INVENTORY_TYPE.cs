/// <summary>
/// Inventory screen the world map opens.
/// </summary>
public enum INVENTORY_TYPE
{
	HERO,
	HERO_FUSION,
	HERO_AWAKE,
	HERO_LIMIT_BREAK,
	HERO_TRANS,
	ITEM,
	ITEM_GRINDER,
	RUNE,
}
