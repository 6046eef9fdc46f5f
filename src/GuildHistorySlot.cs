/*
 * Turns one guild history entry into two texts: a localized description built from the entry type
 * and the user names or reward, and the time elapsed since the entry, counted from
 * UserDataManager's current time.
 */
using UnityEngine;

public class GuildHistorySlot : MonoBehaviour {
    public UILabel ActiveLabel;
    public UILabel TimeLabel;

	public void Initialize(GuildHistory info)
    {
        string labelFormat = string.Empty;
        // For sub-owner changes, the variant depends on which names are present: only user2 means
        // set, only user1 means unset, and both means change. With neither, the format stays empty
        // and so does the label.
        if (info.type == GuildHistory.Type.ChangeSubOwner)
        {
            bool bSet = (string.IsNullOrEmpty(info.user1)) && (!string.IsNullOrEmpty(info.user2));
            bool bResign = (!string.IsNullOrEmpty(info.user1)) && (string.IsNullOrEmpty(info.user2));
            bool bChange = (!string.IsNullOrEmpty(info.user1)) && (!string.IsNullOrEmpty(info.user2));
            if (bSet)
            {
                labelFormat = Localization.Get("Text_GuildHistory_ChangeSubowner_Set");
            }
            else if (bResign)
            {
                labelFormat = Localization.Get("Text_GuildHistory_ChangeSubowner_Unset");
            }
            else if (bChange)
            {
                labelFormat = Localization.Get("Text_GuildHistory_ChangeSubowner_Change");
            }
        }
        else
        {
            labelFormat = Localization.Get("Text_GuildHistory_" + info.type);
        }

        string label = string.Empty;

        // Types at or after EarnReward in enum order, except ChangeSubOwner, fill the first
        // placeholder with reward text and the second with user1.
        if (info.type >= GuildHistory.Type.EarnReward  && info.type != GuildHistory.Type.ChangeSubOwner)
        {
            string rewardText = UtilFunctions.GetRewardTextSimplicity(info.rewardType, "Text_GuildTender_RewardInfo_{0}", info.value0, info.value1, info.value2);
            label = string.Format(labelFormat, rewardText, info.user1);
        }
        else
        {
            label = string.Format(labelFormat, info.user1, info.user2);
        }
        
        if (ActiveLabel)
        {
            ActiveLabel.text = label;
        }

        if (TimeLabel)
        {
            System.TimeSpan remainTime = UserDataManager.Instance().Now - info.date;
            string labelText = string.Empty;

            // Days, hours and minutes appear when positive, and seconds only when days and hours
            // are both zero. Example: 1 day 2 h 0 min 30 s shows days and hours only. Under one
            // second, or a date ahead of Now, leaves the label empty.
            if (remainTime.Days > 0)
            {
                labelText += string.Format(Localization.Get("Text_Days"), remainTime.Days, Localization.Get("days"));
            }

            if (remainTime.Hours > 0)
            {
                labelText += " ";
                labelText += string.Format(Localization.Get("Text_Hours"), remainTime.Hours, Localization.Get("hours"));
            }

            if (remainTime.Minutes > 0)
            {
                labelText += " ";
                labelText += string.Format(Localization.Get("Text_Minutes"), remainTime.Minutes, Localization.Get("minutes"));
            }

            if (remainTime.Seconds > 0 && remainTime.Days == 0 && remainTime.Hours == 0)
            {
                labelText += " ";
                labelText += string.Format(Localization.Get("Text_Seconds"), remainTime.Seconds, Localization.Get("seconds"));
            }
            if (labelText.Length > 0)
                labelText = string.Format(Localization.Get("Text_LastPlayTime"), labelText);

            TimeLabel.text = labelText;
        }
    }
}
