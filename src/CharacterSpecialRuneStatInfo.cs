/*
 * Plain holder for special rune stat bonuses: one integer skill-level increase and seven float
 * rates.
 */
using System;

public class CharacterSpecialRuneStatInfo
{
  public Int32 SkillLevelUp;
  public Single CoolTimeDownRate1;
  public Single CoolTimeDownRate2;
  public Single ReflectionRate;
  public Single BloodsuckingRate;
  public Single KeyDropRate;
  public Single CashDropRate;
  public Single ItemUpgradeRate;
}
