/// <summary>
/// Holds a hero's sell prices for one star level: a base price plus first and second awakening
/// prices.
/// </summary>
public class HeroSellPrice
{
	public int star;
	public int base_price;
	public int awake_1_price;
	public int awake_2_price;
}
