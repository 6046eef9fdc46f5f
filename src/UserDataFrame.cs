/*
 * Plain data holders for purchase flags, soul-coin goods counts and prices, and two daily bonuses
 * whose expiry and received-today state come from comparing stored dates with
 * UserDataManager.Instance().Now by calendar date.
 */
using System;

public class LimitedGoodsInfomation {
    public bool buyGrowthGoods = false;
    public bool buyGrowthGoods_2 = false;

    public bool monthlyExpire_1;
    public bool monthlyExpire_2;
    public bool monthlyExpire_3;
    public bool monthlyExpire_5;

    public bool monthly5Scroll;
    public bool monthlySelect4Scroll;

    public int nasser_01;
    public int nasser_02;
    public int nasser_03;
    public int nasser_04;
    public int nasser_05;
}

public class LimitedSoulCoinGoodsInformation {
    public int skill_count;
    public int skill_price;
    public int soulhero_count;
    public int soulhero_price;
}

public class DailyCashBonusInformation {
    public DateTime cash_bonus_last_recieve;
    public DateTime cash_bonus_expire;

    public bool CASH_BONUS_EXPIRED {
        // Expired once the remaining-day count reaches zero, so the bonus counts as expired on its
        // expiry date itself.
        get { return CASH_BONUS_REMAIN_DAY <= 0; }
    }

    /// Remaining Period
    public int CASH_BONUS_REMAIN_DAY {
        // Both dates are cut to midnight before subtracting, so time of day is ignored: expiry on
        // the 10th at 08:00 and now on the 8th at 23:00 gives 2.
        get { return (new DateTime(cash_bonus_expire.Year, cash_bonus_expire.Month, cash_bonus_expire.Day) - new DateTime(UserDataManager.Instance().Now.Year, UserDataManager.Instance().Now.Month, UserDataManager.Instance().Now.Day)).Days; }
    }

    /// Daily bonus
    public bool CASH_BONUS_RECIEVED {
        get {
            var now_date = UserDataManager.Instance().Now;
            // True only when the last receipt falls on the same calendar day as now; the time of
            // day does not matter.
            return (cash_bonus_last_recieve.Year == now_date.Year && cash_bonus_last_recieve.Month == now_date.Month && cash_bonus_last_recieve.Day == now_date.Day);
        }
    }
}

////////////////////////////////////////////////////////////
// Key Daily Bonuses
////////////////////////////////////////////////////////////
public class DailyKeyBonusInformation {
    public DateTime key_bonus_last_recieve;
    public DateTime key_bonus_expire;

    public bool KEY_BONUS_EXPIRED {
        get { return KEY_BONUS_REMAIN_DAY <= 0; }
    }

    /// Remaining Period
    public int KEY_BONUS_REMAIN_DAY {
        // Same whole-day difference as the cash bonus; a past expiry date gives a negative count.
        get { return (new DateTime(key_bonus_expire.Year, key_bonus_expire.Month, key_bonus_expire.Day) - new DateTime(UserDataManager.Instance().Now.Year, UserDataManager.Instance().Now.Month, UserDataManager.Instance().Now.Day)).Days; }
    }

    public bool KEY_BONUS_RECIEVED {
        get {
            var now_date = UserDataManager.Instance().Now;
            return (key_bonus_last_recieve.Year == now_date.Year && key_bonus_last_recieve.Month == now_date.Month && key_bonus_last_recieve.Day == now_date.Day);
        }
    }
}
