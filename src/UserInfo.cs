/*
 * Holds player account state and two small records. CostumeInformation resolves its costume data
 * from GameDataTable by cnum on every read. BuffInfo and UserInfo's exp bonus compare their expiry
 * with UserDataManager's Now. UserInfo derives slot capacities from purchase counts, exp and key
 * caps from the current level, and a mileage reward grade from MileagePoint.
 */
using System;
using System.Collections.Generic;

public class CostumeInformation
{
  public int cnum;
  /// <summary>
  /// The lookup runs on each access; nothing is cached.
  /// </summary>
  public CHeroCostumeData proto { get { return GameDataTable.Instance().GetHeroCostumeData(cnum); } }
}

public class BuffInfo
{
  public WORLD_BUFF_TYPE buff_type;
  public int buff_val;
  public DateTime expire_date;
  /// <summary>
  /// The comparison is strict, so at exactly expire_date the buff still counts as active.
  /// </summary>
  public bool EXPIRED { get { return expire_date < UserDataManager.Instance().Now; } }
}

public class UserInfo
{
  public String username = "DefaultName";
  public String kId = string.Empty;
  public Int64 nfguid;
  public Int32 level = 1;
  public Int32 exp = 500;
  public Int32 gold = 123456;
  public Int32 cash = 123;
  public Int64 leaderHeroID;

  public Int32 adventCost = 10;
  public Int32 dungeonCost = 11;
  public Int32 arenaCost = 10;

  public Int32 goldenticket = 10;
  public bool GuestMode;

  public Int32 friendshipScore = 10;

  public Int32 honor;
  public Int32 soulcoin;
  public Int32 soulDungeonCost = 1;

  public int heroSlotBuyCount;
  public int itemSlotBuyCount;
  public int storeSlotBuyCount;
  public int grinderSlotBuyCount;
  public int runeSlotBuyCount;

  public long guildId;
  public string guildName;
  public int guildEmblem;
  public int guildPoint;

  public int guerillaCost = 10;
  public long guildWarOpponent;
  public int myGuildWarTodayAttackCount;

  public GuildInfo lastUpdatedGuildInfo = null;

  public string nidToken;

  public DateTime dungeonUpdateTS;
  public DateTime arenaUpdateTS;
  public DateTime adventUpdateTS;

  public DateTime exp_bonus_expire;
  public Dictionary<WORLD_BUFF_TYPE, BuffInfo> world_buff;

  public int MileagePoint;
  public int repeat_cnt;

  public List<long> arenaAutoNFGuidList = null;

  /// <summary>
  /// Both look up the table row for the current level, so they follow any change to level.
  /// </summary>
  public int maxExp { get { return GameDataTable.Instance().GetUserExpData(level).NeedExp; } }
  public int maxKey { get { return GameDataTable.Instance().GetUserExpData(level).MaxKeyValue; } }

  /// <summary>
  /// Gives 40 plus 4 per purchase, and the zero branch matches the formula. For example, 3
  /// purchases give 52.
  /// </summary>
  public int HERO_SLOTS
  {
    get
    {
      return heroSlotBuyCount == 0 ? 40 : heroSlotBuyCount * 4 + 40;
    }
  }

  /// <summary>
  /// Gives 150 plus 10 per purchase, so 2 purchases give 170. Grinder slots follow the same pattern
  /// from 50, and rune slots from 150.
  /// </summary>
  public int ITEM_SLOTS
  {
    get
    {
      return itemSlotBuyCount == 0 ? 150 : itemSlotBuyCount * 10 + 150;
    }
  }

  public int GRINDER_SLOTS
  {
    get
    {
      return grinderSlotBuyCount == 0 ? 50 : grinderSlotBuyCount * 10 + 50;
    }
  }

  /// <summary>
  /// With no purchases this gives 3, otherwise purchases + 1: 1 gives 2, 2 gives 3 and 5 gives 6.
  /// </summary>
  public int STORE_SLOTS
  {
    get
    {
      return storeSlotBuyCount == 0 ? 3 : storeSlotBuyCount + 1;
    }
  }

  public int RUNE_SLOTS
  {
    get
    {
      return runeSlotBuyCount == 0 ? 150 : runeSlotBuyCount * 10 + 150;
    }
  }

  /// <summary>
  /// True once Now reaches the expiry tick. An unset exp_bonus_expire, which is DateTime.MinValue,
  /// counts as expired.
  /// </summary>
  public bool EXP_BONUS_EXPIRED
  {
    get
    {
      return (exp_bonus_expire.Ticks - UserDataManager.Instance().Now.Ticks) <= 0;
    }
  }

  public TimeSpan EXP_REMAIN_TIME
  {
    get
    {
      // Returns zero once expired; otherwise it returns the remaining ticks, clamped at zero.
      if (EXP_BONUS_EXPIRED)
        return new TimeSpan(0);
      long time = (exp_bonus_expire.Ticks - UserDataManager.Instance().Now.Ticks);
      return new TimeSpan(time < 0 ? 0 : time);
    }
  }

  /// <summary>
  /// Below 1000, negatives included, gives NONE; 1000–3999 gives RARE, 4000–6999 gives HERO and
  /// 7000 or more gives LEGEND. For example, 4500 gives HERO.
  /// </summary>
  public MileageData.REWARD_GRADE MILEAGE_GRADE
  {
    get
    {
      if (MileagePoint >= 1000 && MileagePoint < 4000)
        return MileageData.REWARD_GRADE.RARE;

      if (MileagePoint >= 4000 && MileagePoint < 7000)
        return MileageData.REWARD_GRADE.HERO;

      if (MileagePoint >= 7000)
        return MileageData.REWARD_GRADE.LEGEND;

      return MileageData.REWARD_GRADE.NONE;
    }
  }
}
