/*
 * Tracks a daily bonus product's expiry and last claim. Both are judged by calendar day against
 * UserDataManager's Now, not the system clock.
 */
using System;
using UnityEngine;

public class DailyBonusInfo
{
  public CProductData.PRODUCT_TYPE product_type;
  public DateTime bonus_expire;
  public DateTime last_receive_date;
  public int last_receive_level;

  /// <summary>
  /// True on the expiry day itself and after it, because the remaining day count is then zero or
  /// negative.
  /// </summary>
  public bool BONUS_EXPIRED { get { return BONUS_REMAIN_DAY <= 0; } }
  public int BONUS_REMAIN_DAY
  {
    get
    {
      DateTime now = UserDataManager.Instance().Now;
      // The time of day is dropped so the count is in whole calendar days. For example, an expiry
      // at 00:30 two days after a Now of 23:00 gives 2, although only about 25.5 hours remain.
      // Both values sit at midnight, so TotalDays is already whole and the rounding only converts
      // it to int.
      DateTime bonus_expire_only_date = new DateTime(bonus_expire.Year, bonus_expire.Month, bonus_expire.Day);
      DateTime now_only_date = new DateTime(now.Year, now.Month, now.Day);
      return Mathf.RoundToInt((float)new TimeSpan(bonus_expire_only_date.Ticks - now_only_date.Ticks).TotalDays);
    }
  }
  /// <summary>
  /// True when the last claim has the same year, month and day as Now; the time of day is ignored.
  /// </summary>
  public bool BONUS_RECIEVED
  {
    get
    {
      DateTime now = UserDataManager.Instance().Now;
      if (last_receive_date.Year == now.Year
        && last_receive_date.Month == now.Month
        && last_receive_date.Day == now.Day)
        return true;
      return false;
    }
  }
}
