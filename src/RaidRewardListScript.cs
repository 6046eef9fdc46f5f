/*
 * Guild raid reward window with tabs. Initialize maps each configured toggle to its BindRankLayer,
 * routes that toggle's changes to OnChangeToggle and switches on the first NORMAL layer. A layer
 * switched on shows its objects and then rebuilds either the grade reward grid (NORMAL) or,
 * through a coroutine, the total reward list (RANK). A layer switched off only hides its objects.
 * The difficulty stored by Initialize sets the three grade fields, which decide the rows MenuClick
 * loads. Both lists rebuild the same way: destroy the old clones, activate a template, clone it
 * once per row, hide the template and reposition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System;

public class RaidRewardListScript : MonoBehaviour
{
    public enum E_LayerType
    {
        NORMAL = 0,
        RANK,
        MAX,
    }

    /// <summary>
    /// Serializable lets Unity edit and save these entries in the Inspector. Each entry ties a tab
    /// toggle to the objects shown while it is on.
    /// </summary>
    [Serializable]
    public class BindRankLayer
    {
        public UIToggle toggle;
        public E_LayerType layerType;
        public List<GameObject> lstLayerObjs;
    }

    public List<BindRankLayer> lstBindLayer = new List<BindRankLayer>();

    public UIToggle[] rewardToggle;
	public CSUIElementViewGrid elementGrid;

	public GameObject ListBase;

    public CSUIElementViewGrid elementRewardGrid;
    public GameObject RewardSlotBase;
    public UILabel noticeLabel;
    public UILabel[] noramlRewardTitle;
    public UILabel[] rankingToggleNames;

	protected List<RaidRewardListSlotScript> Rewardlist = new List<RaidRewardListSlotScript>();
    protected List<GuildRaidTotalRewardSlot> TotalRewardList = new List<GuildRaidTotalRewardSlot>();

	/// <summary>
	/// These start at the EASY grades until UpdateNormalReward sets them from the difficulty.
	/// </summary>
	protected CGuildRaidReward.GRADE Grade_Bronze = CGuildRaidReward.GRADE.EASY_BRONZE;
	protected CGuildRaidReward.GRADE Grade_Silver = CGuildRaidReward.GRADE.EASY_SILVER;
	protected CGuildRaidReward.GRADE Grade_Gold = CGuildRaidReward.GRADE.EASY_GOLD;
	
	private DUNGEON_DIFFICULTY currentDifficulty;

    /// <summary>
    /// Rebuilt by Initialize. OnChangeToggle indexes it directly, so a toggle missing from
    /// lstBindLayer throws KeyNotFoundException there.
    /// </summary>
    private Dictionary<UIToggle, BindRankLayer> dicLayer = new Dictionary<UIToggle, BindRankLayer>();

    public void Initialize (DUNGEON_DIFFICULTY difficulty)
	{
        currentDifficulty = difficulty;

        // The delegate names OnChangeToggle and passes the toggle itself as its argument, so the
        // handler knows which tab changed. Clearing onChange first stops repeated Initialize calls
        // from stacking handlers.
        Action<UIToggle> onAdd = (UIToggle toggle) =>
        {
            EventDelegate ed = new EventDelegate(this, "OnChangeToggle");
            ed.parameters[0] = new EventDelegate.Parameter(toggle, "this");
            toggle.onChange.Clear();
            toggle.onChange.Add(ed);
        };

        dicLayer.Clear();

        for (int i = 0; i < lstBindLayer.Count; i++)
        {
            BindRankLayer curLayer = lstBindLayer[i];
            dicLayer[curLayer.toggle] = curLayer;
            // Each toggle is turned off before its handler is attached. After that, the first
            // NORMAL entry is the only one switched on.
            curLayer.toggle.Set(false);
            onAdd(curLayer.toggle);
        }

        // If no entry is NORMAL, no layer starts on.
        BindRankLayer FirstLayer = lstBindLayer.Find((wnd) => { return wnd.layerType == E_LayerType.NORMAL; });
        if (FirstLayer != null)
        {
            FirstLayer.toggle.Set(true);
        }

        if (rankingToggleNames != null)
        {
            // EASY labels the ranking tabs with the reward-count text; other difficulties use a
            // different key.
            string toggleName = difficulty == DUNGEON_DIFFICULTY.EASY ? Localization.Get("Text_GuildRaid_RewardCount") : Localization.Get("Text_WorldBossRank_Toggle5");
            for (int i = 0; i < rankingToggleNames.Length; i++)
            {
                rankingToggleNames[i].text = toggleName;
            }
        }
	}

    

    private void UpdateNormalReward(DUNGEON_DIFFICULTY difficulty)
    {
        // A difficulty other than these three keeps the grades already stored.
        switch (difficulty)
        {
            case DUNGEON_DIFFICULTY.EASY:
                {
                    Grade_Bronze = CGuildRaidReward.GRADE.EASY_BRONZE;
                    Grade_Silver = CGuildRaidReward.GRADE.EASY_SILVER;
                    Grade_Gold = CGuildRaidReward.GRADE.EASY_GOLD;
                }
                break;
            case DUNGEON_DIFFICULTY.HARD:
                {
                    Grade_Bronze = CGuildRaidReward.GRADE.HARD_BRONZE;
                    Grade_Silver = CGuildRaidReward.GRADE.HARD_SILVER;
                    Grade_Gold = CGuildRaidReward.GRADE.HARD_GOLD;
                }
                break;
            case DUNGEON_DIFFICULTY.HELL:
                {
                    Grade_Bronze = CGuildRaidReward.GRADE.HELL_BRONZE;
                    Grade_Silver = CGuildRaidReward.GRADE.HELL_SILVER;
                    Grade_Gold = CGuildRaidReward.GRADE.HELL_GOLD;
                }
                break;
        }

        string titleFormat = Localization.Get("Text_Guild_Raid_RewardGrade_Format");
        // Each title is formatted with the grade name and its tier number, 1 to 3.
        noramlRewardTitle[0].text = string.Format(titleFormat, Localization.Get("Text_GuildRaid_RewardGrade_Bronze"), 1);
        noramlRewardTitle[1].text = string.Format(titleFormat, Localization.Get("Text_GuildRaid_RewardGrade_Silver"), 2);
        noramlRewardTitle[2].text = string.Format(titleFormat, Localization.Get("Text_GuildRaid_RewardGrade_Gold"), 3);

        gameObject.SetActive(true);

        // Every grade toggle is reset, then the first one is turned on and MenuClick is called
        // directly so its rows load at once.
        for (int i = 0; i < rewardToggle.Length; i++)
        {
            UIToggle curToggle = rewardToggle[i];
            curToggle.Set(false);
        }

        if (rewardToggle[0])
        {
            rewardToggle[0].Set(true);
            MenuClick(rewardToggle[0]);
        }

        noticeLabel.text = Localization.Get("Text_GuildRaid_RewardInfo_Notice");
    }

    private void UpdateRankReward(DUNGEON_DIFFICULTY difficulty)
    {
        noticeLabel.text = Localization.Get("Text_Guild_Raid_Reward_WareHouse");
        StartCoroutine(InitTotalRewardList(difficulty));
    }
	
	/// <summary>
	/// Acts only when the toggle is on. The toggle's name must be exactly BRONZE, SILVER or GOLD;
	/// any other name passes null on to GridRefresh.
	/// </summary>
	public void MenuClick( UIToggle toggle )
	{
		if (toggle.value)
		{
			CGuildRaidReward[] dataArr = null;
			
			if( toggle.name == "BRONZE" )
				dataArr = GameDataTable.Instance().GetGuildRaidRewardGrade( Grade_Bronze );
			
			else if( toggle.name == "SILVER" )
				dataArr = GameDataTable.Instance().GetGuildRaidRewardGrade( Grade_Silver );
			
			else if( toggle.name == "GOLD" )
				dataArr = GameDataTable.Instance().GetGuildRaidRewardGrade( Grade_Gold );
			
			GridRefresh( dataArr );
		}
	}
	protected void GridRefresh( CGuildRaidReward[] dataArr )
	{
		foreach( RaidRewardListSlotScript go in Rewardlist )
		{
			if (go == ListBase)
				continue;

			go.gameObject.SetActive( false );
			Destroy( go.gameObject );
		}
		Rewardlist.Clear();
		
		ListBase.SetActive( true );

        elementGrid.Initialize();

        // Worked example: if the rows hold hero ids 80100 and then 80300, only the 80100 row gets
        // a slot. Just the first of those five ids in the array is shown.
        bool bHeroShown = false;
		
		for( int i = 0; i < dataArr.Length; i++ )
		{
            CGuildRaidReward data = dataArr[i];
            if (data.reward_0_type == CSDataLibrary.REWARD_TYPE.HERO)
            {
                if (data.reward_0_value_0 == "80100" || data.reward_0_value_0 == "80200" || data.reward_0_value_0 == "80300" || data.reward_0_value_0 == "80400" || data.reward_0_value_0 == "80500")
                {
                    if (bHeroShown)
                        continue;

                    bHeroShown = true;
                }
            }

			GameObject go = UtilFunctions.MakeClone( ListBase );

            RaidRewardListSlotScript comp = go.GetComponent<RaidRewardListSlotScript>();
			comp.Initialize( data );
			
			Rewardlist.Add( comp );
		}

		ListBase.SetActive( false );
        // The scroll view is reset so the rebuilt list starts at its top.
        elementGrid.Reposition();
        elementGrid.scrollView.ResetPosition();
	}

    public void OnChangeToggle(UIToggle toggle)
    {
        // Null entries and null layer objects are skipped.
        Action<BindRankLayer, bool> switchGroupActivfull = (binData, isEnable) =>
            {
                if (binData == null)
                    return;

                for (int i = 0; i < binData.lstLayerObjs.Count; i++)
                {
                    GameObject curLayerObj = binData.lstLayerObjs[i];
                    if (curLayerObj != null)
                    {
                        curLayerObj.SetActive(isEnable);
                    }
                }
            };

        BindRankLayer curBind = dicLayer[toggle];
        if (toggle.value)
        {
            // The entry found here decides which list gets rebuilt, while curBind from the
            // dictionary decides which objects are shown.
            BindRankLayer onBind = lstBindLayer.Find((t) =>
                {
                    return t.toggle == toggle;
                });
            if (onBind == null)
                return;

            switchGroupActivfull(curBind, true);

            if (onBind.layerType == E_LayerType.NORMAL)
            {
                UpdateNormalReward(currentDifficulty);
            }
            else if (onBind.layerType == E_LayerType.RANK)
            { 
                UpdateRankReward(currentDifficulty); 
            }
        }
        else
        {
            switchGroupActivfull(curBind, false);
        }
    }

    /// <summary>
    /// Nothing yields between start and finish, so the whole list is built in a single frame under
    /// a loading indicator that is created here and removed with SetDestroy. When the table returns
    /// null, the old slots stay and no indicator appears.
    /// </summary>
    private IEnumerator InitTotalRewardList(DUNGEON_DIFFICULTY difficulty)
    {
        CGuildRaidTotalRewardData[] infoArr = GameDataTable.Instance().GetGuildRaidTotalRewardDatas(difficulty);
        if (infoArr == null)
            yield break;

        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        for (int i = 0; i < TotalRewardList.Count; i++)
        {
            TotalRewardList[i].gameObject.SetActive(false);
            Destroy(TotalRewardList[i].gameObject);
        }
        TotalRewardList.Clear();

        elementRewardGrid.Initialize();
        RewardSlotBase.gameObject.SetActive(true);

        for (int i = 0; i < infoArr.Length; i++)
        {
            GameObject newBase = UtilFunctions.MakeClone(RewardSlotBase);
            GuildRaidTotalRewardSlot slot = newBase.GetComponent<GuildRaidTotalRewardSlot>();
            slot.Initialize(infoArr[i]);
            TotalRewardList.Add(slot);
        }

        RewardSlotBase.gameObject.SetActive(false);
        elementRewardGrid.Reposition();
        elementRewardGrid.scrollView.ResetPosition();

        loading.SendMessage("SetDestroy");
    }

    /// <summary>
    /// Only deactivates the window, so its clones and toggle bindings remain for the next time it
    /// is shown.
    /// </summary>
    public void OnClose()
	{
		this.gameObject.SetActive( false );
	}
}
