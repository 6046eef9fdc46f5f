/*
 * Shows guild war rewards in a popup with daily, weekly and season tabs. Initialize selects the
 * first tab, then shows or hides the weekly and season tabs from two user data flags. Each tab
 * change goes through OnToggleReward, which reads the reward type from the toggle's object name
 * and passes it to InitReward. InitReward removes the previously cloned rows and, for any type but
 * daily, clones baseSlot once per reward entry into the grid.
 */
using UnityEngine;

public class GuildWarRewardScript : MonoBehaviour {
    public UIToggle firstToggle;
    public GameObject weeklyToggle;
    public GameObject seasonToggle;

    public GameObject dayRewardObj;
    public GameObject weekSeasonRewardObj;
    public GuildPopupInfoSlot baseSlot;
    public CSUIElementViewGrid elementViewGrid;

    public void Initialize() {
        // If the first toggle is already on, the daily view is built directly; otherwise the
        // toggle is switched on, leaving the content to whatever handles its change.
        if(firstToggle.value) {
            InitReward(CGuildWarReward.GuildWarRewardType.DAILY);
        }
        else
        {
            firstToggle.value = true;
        }

        if(UserDataManager.Instance().guildArenaWeeklyReward) {
            weeklyToggle.SetActive(true);
        }else {
            // Hide weekly reward button
            weeklyToggle.SetActive(false);
            // Move season reward button into the weekly button's place
            seasonToggle.transform.localPosition = weeklyToggle.transform.localPosition;
        }

        // Set season reward button visibility
        seasonToggle.SetActive(UserDataManager.Instance().guildArenaSeasonReward);
    }

    public void InitReward(CGuildWarReward.GuildWarRewardType type)
    {
        GuildPopupInfoSlot [] guildWarPopup = elementViewGrid.gameObject.GetComponentsInChildren<GuildPopupInfoSlot> ();
        foreach(GuildPopupInfoSlot a in guildWarPopup)
        {
            // baseSlot is the clone template and must survive; every other slot under the grid is
            // removed and destroyed first, so switching tabs never stacks old rows under new ones.
            if(a == baseSlot)
                continue ;
            elementViewGrid.RemoveItem(a.gameObject);
            a.gameObject.SetActive(false);
            Object.Destroy(a.gameObject);
        }

        if (type == CGuildWarReward.GuildWarRewardType.DAILY) {
            dayRewardObj.SetActive(true);
            weekSeasonRewardObj.SetActive(false);
        } else {
            dayRewardObj.SetActive(false);
            weekSeasonRewardObj.SetActive(true);

            // Initialize element grid
            elementViewGrid.Initialize();

            CGuildWarReward [] reward = GameDataTable.Instance().GetGuildWarRewards(type);

            // The template is active only while cloning and is hidden again afterwards, so it
            // never shows as a row itself.
            baseSlot.gameObject.SetActive(true);
            foreach(CGuildWarReward a in reward)
            {
                GameObject go = UtilFunctions.MakeClone(baseSlot.gameObject, false);
                GuildPopupInfoSlot script = go.GetComponent<GuildPopupInfoSlot>();
                script.Initialize(a);
            }
            baseSlot.gameObject.SetActive(false);

            elementViewGrid.Reposition();
            elementViewGrid.scrollView.ResetPosition();
        }
    }

    public void OnToggleReward(UIToggle toggle) {
     if(toggle.value)
     {
        // The type comes from the part of the object name after the first underscore, upper-cased,
        // e.g. "Tab_weekly" gives "WEEKLY". A name with no underscore or no matching enum member
        // throws here.
        string [] typeString = toggle.name.Split('_');
        CGuildWarReward.GuildWarRewardType type = (CGuildWarReward.GuildWarRewardType)(System.Enum.Parse(typeof(CGuildWarReward.GuildWarRewardType), typeString[1].ToUpper()));

        InitReward(type);
     }
    }

    public void OnClose() {
        gameObject.SetActive(false);
    }
}
