/// <summary>
/// Result of a purchase check: an overall flag, a buy count and per-condition check flags.
/// </summary>
public class BuyGoodsInfo
{
  public struct CheckInfo
  {
    public bool buy_date;
    public bool level;
    public bool period;
    public bool prev;
  }

  public bool buy_enable;
  public int buy_count;
  public CheckInfo checks;
}
