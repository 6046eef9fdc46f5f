/*
 * Drives a top bar that shows the player's profile and resources. A coroutine started from Start
 * calls RefreshInfo every half second. RefreshInfo reads UserInfo from UserDataManager, fills the
 * name, level, experience, currency and cost labels, counts down to the next cost refill, recolors
 * labels that reach fixed thresholds and updates the tutorial lock icons. While another user's map
 * is visited, or after ToggleAll has turned the bar off, the info, cost and misc containers are
 * hidden, and the name, level, experience and portrait come from the visited user's
 * FriendInformation. Button handlers open the crystal shop on a chosen page, or open the option,
 * chat or mail panel by trying a prefab, then the world map script, then the battle HUD. The
 * Toggle and Set...Expression methods choose which cost containers are visible; all five cost
 * Toggle methods write myInfoContainer, so the last call decides its state.
 */
using UnityEngine;
using System;
using System.Collections;

public class MyInfoScript : MonoBehaviour {

    public UITexture portrait;
    public UILabel nameLabel;
    public UILabel levelLabel;

    /// <summary>
    /// RefreshInfo writes the same dungeon cost into every entry as current/max. The
    /// refreshTimeLabel entries show the countdown to the next point and are disabled once the cost
    /// reaches maxKey.
    /// </summary>
    public UILabel[] dungeonCostLabel;
    public UILabel[] refreshTimeLabel;

    /// <summary>
    /// The arena cost labels and their countdown labels (refreshTimeAreanLabel) are updated
    /// together. The arena maximum comes from Constants.MAX_ARENA_COST for the player's level, so
    /// it can change when the level changes.
    /// </summary>
    public UILabel[] arenaCostLabel;
    public UILabel[] refreshTimeAreanLabel;

    /// <summary>
    /// These advent cost labels and their countdowns work like the arena pair, but against the
    /// fixed Constants.MAX_ADVENT_COST.
    /// </summary>
    public UILabel[] adventCostLabel;
    public UILabel[] refreshTimeAdventLabel;

    public UILabel goldLabel;
    public UILabel crystalLabel;
    public UISprite expProgress;
    public UILabel    expLabel;

    public UILabel refreshTimeArenaLabel;

    public WorldMapScript worldScript;

    public MyInfoPopup myInfoPopup;

    public GameObject myInfoContainer;
    /// <summary>
    /// Shown or hidden only through TogglePortrait.
    /// </summary>
    public GameObject PortraitContainer;
    public GameObject arenaCostContainer;
    public GameObject goldencatCostContainer;
    public GameObject soulCostContainer;

    public UILabel[] goldenCatCostLabel;
    public UILabel[] soulCoinLabel;

    /// <summary>
    /// These per-world cost containers are switched by SetHonorExpression, SetFriendshipExpression,
    /// SetBaseExpression, SetAdventExpression and SetResultExpression, depending on the screen or
    /// the battle world.
    /// </summary>
    public GameObject mainGoldCatCostContainer;
    public GameObject mainArenaCostContainer;
    public GameObject mainAdventCostContainer;

    public GameObject friendshipScoreContainer;
    public UILabel friendshipScoreLabel;

    public GameObject honorContainer;
    public UILabel honorLabel;

    public GameObject guildPointContainer;
    public UILabel guildPointLabel;

    public GameObject guildWarCostContainer;
    public UILabel guildWarCostLabel;

    public GameObject mailButton;
    /// <summary>
    /// Every entry is switched on together while the ETC tutorial lock holds. MailLockOject instead
    /// follows the BASE_TUTORIAL lock, the same category that OpenMail checks before opening mail.
    /// </summary>
    public GameObject[] LockObjects;
	public GameObject MailLockOject;

    /// <summary>
    /// These prefabs are optional. When one is set, OpenMail, OpenChat or OpenOption instantiates
    /// it under the UI root and keeps the instance in the fields below.
    /// </summary>
    public GameObject MailPrefab;
    public GameObject ChatPrefab;
    public GameObject OptionPrefab;
    
    protected GameObject mailPanelInst = null;
    protected GameObject optionPanelInst = null;
    protected GameObject chatPanelInst = null;

    /// <summary>
    /// RefreshInfo hides these containers while visiting another user or in allOffMode, and
    /// reactivates them on the next tick otherwise.
    /// </summary>
    public GameObject infoObjectContainer;
    public GameObject etcContainer;
    public GameObject costContainer;
    /// <summary>
    /// Holds the FACE key of the last portrait requested. A leader FACE that differs from it
    /// triggers a reload, so an unchanged face is not loaded again every tick.
    /// </summary>
    string loaded_portrait_tex;
    /// <summary>
    /// Set before LoadPortrait starts and cleared inside it, so a second load cannot start while
    /// one is pending.
    /// </summary>
    bool bLoadingTexture = false;

    /// <summary>
    /// OpenCashShop creates this panel when no world map script is found, and reuses it on later
    /// calls from this component.
    /// </summary>
    protected GameObject crystalShopPanel = null;

    /// <summary>
    /// LabelCountMaxColor applies this gradient while a value is at or above its threshold.
    /// </summary>
    protected Color CheckTopColor = new Color32(255, 215, 93, 255);
    protected Color CheckBottomColor = new Color32(255, 126, 31, 255);

    /// <summary>
    /// LabelCountMaxColor restores this gradient when the value is below the threshold, so a label
    /// that stops being highlighted returns to its normal look.
    /// </summary>
    protected Color OriTopColor = new Color32(255, 255, 255, 255);
    protected Color OriBottomColor = new Color32(212, 198, 185, 255);

	/// <summary>
	/// ToggleAll(false) sets this flag. It stops RefreshInfo from reactivating, on its next
	/// half-second tick, the containers that ToggleAll hid.
	/// </summary>
	bool allOffMode = false;

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so this loop refreshes the bar every 0.5
    /// seconds for as long as the GameObject stays active. Start runs only once, so deactivating
    /// the GameObject stops the loop and reactivating it does not restart it.
    /// </summary>
    IEnumerator Start()
    {
        while (true)
        {
            RefreshInfo();
            yield return new WaitForSeconds(0.5f); 
        }
    }

    void RefreshInfo()
    {
        // Visiting mode and allOffMode both hide the three containers. Any other case reactivates
        // them, which is why ToggleAll must also set allOffMode for its hiding to last.
        if (WorldMapScript.bVisitOtherUserMode || allOffMode)
        {
            if (infoObjectContainer != null)
            {
                infoObjectContainer.SetActive(false);
            }
            if (etcContainer != null)
            {
                etcContainer.SetActive(false);
            }
            if (costContainer != null)
            {
                costContainer.SetActive(false);
            }
        }
        else
        {
            if (infoObjectContainer != null)
            {
                infoObjectContainer.SetActive(true);
            }
            if (etcContainer != null)
            {
                etcContainer.SetActive(true);
            }
            if (costContainer != null)
            {
                costContainer.SetActive(true);
            }
        }
        UserDataManager uM = UserDataManager.Instance();
        UserInfo ui = uM.userinfo;

        // Visibility is settled before this check, so the containers switch even before user data
        // exists. With no UserInfo, nothing else is updated this tick, including colors and lock
        // icons.
        if (ui == null) return;


        if (dungeonCostLabel != null)
        {
            foreach (UILabel dungeonCost in dungeonCostLabel)
            {
                // Only the current value goes through InsertComma. For example, 1500 keys with
                // maxKey 2000 read "1,500/2000".
                dungeonCost.text = string.Format("{0}/{1}", InsertComma(ui.dungeonCost), ui.maxKey);
            }

            // The countdown runs only while the cost is below its maximum.
            if (ui.dungeonCost < ui.maxKey)
            {
                // A tick is 100 nanoseconds, so 125 seconds left gives a diff of 1,250,000,000
                // ticks. TimeSpan then yields Minutes 2 and Seconds 5, which formats as "02:05".
                long diff = uM.LAST_DUNGEON_COST_NEXT_UPDATE_TIME.Ticks - UserDataManager.Instance().Now.Ticks;
                if (diff > 0)
                {
                    TimeSpan time = new TimeSpan(diff);

                    foreach (UILabel rLabel in refreshTimeLabel)
                    {
                        rLabel.enabled = true;
                        rLabel.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
                    }
                }
                // Once the refill time is reached, SimultedUpdateCosts on UserDataManager is
                // called instead of writing a countdown. The labels keep their previous text until
                // a later tick sees a positive difference again.
                if (diff <= 0)
                {
                    UserDataManager.Instance().SimultedUpdateCosts();
                }
            }
            else
            {
                // At or above the maximum, the countdown labels are disabled rather than cleared.
                foreach (UILabel rLabel in refreshTimeLabel) rLabel.enabled = false;
            }
        }

        if (arenaCostLabel != null)
        {
            foreach (UILabel acLabel in arenaCostLabel)
            {
                // Unlike the dungeon and gold values, arena values are written without
                // InsertComma.
                acLabel.text = string.Format("{0}/{1}", ui.arenaCost, Constants.MAX_ARENA_COST(UserDataManager.Instance().userinfo.level));
            }
            if (ui.arenaCost < Constants.MAX_ARENA_COST(UserDataManager.Instance().userinfo.level))
            {
                long diff = uM.LAST_ARENA_COST_NEXT_UPDATE_TIME.Ticks - UserDataManager.Instance().Now.Ticks;
                if (diff > 0)
                {
                    TimeSpan time = new TimeSpan(diff);

                    foreach (UILabel rLabel in refreshTimeAreanLabel)
                    {
                        rLabel.enabled = true;
                        rLabel.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
                    }
                }
                if (diff <= 0)
                {
                    UserDataManager.Instance().SimultedUpdateCosts();
                }
            }
            else
            {
                foreach (UILabel rLabel in refreshTimeAreanLabel) rLabel.enabled = false;
            }
        }

        if (adventCostLabel != null)
        {
            foreach (UILabel acLabel in adventCostLabel)
            {
                // The advent maximum is a constant, not a level-dependent value.
                acLabel.text = string.Format("{0}/{1}", ui.adventCost, Constants.MAX_ADVENT_COST);
            }
            if (ui.adventCost < Constants.MAX_ADVENT_COST)
            {
                long diff = uM.LAST_ADVENT_COST_NEXT_UPDATE_TIME.Ticks - UserDataManager.Instance().Now.Ticks;
                if (diff > 0)
                {
                    TimeSpan time = new TimeSpan(diff);

                    foreach (UILabel rLabel in refreshTimeAdventLabel)
                    {
                        rLabel.enabled = true;
                        rLabel.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
                    }
                }
                if (diff <= 0)
                {
                    UserDataManager.Instance().SimultedUpdateCosts();
                }
            }
            else
            {
                foreach (UILabel rLabel in refreshTimeAdventLabel) rLabel.enabled = false;
            }
        }

        // update gold cat cost
        if (goldenCatCostLabel != null)
        {
            foreach (UILabel gcLabel in goldenCatCostLabel)
            {
                // Unassigned slots in the array are skipped.
                if (gcLabel == null)
                    continue;

                gcLabel.text = UserDataManager.Instance().userinfo.goldenticket.ToString();
            }
        }

        // update soul coin
        if (soulCoinLabel != null)
        {
            foreach (UILabel gsLabel in soulCoinLabel)
            {
                if (gsLabel == null)
                    continue;

                gsLabel.text = UserDataManager.Instance().userinfo.soulcoin.ToString();
            }
        }

        if (goldLabel != null)
        {
            goldLabel.text = InsertComma(ui.gold);
        }

        if (crystalLabel != null)
        {
            crystalLabel.text = InsertComma(ui.cash);
        }

        if (honorLabel != null)
        {
            honorLabel.text = InsertComma(ui.honor);
        }

        if (friendshipScoreLabel != null)
        {
            friendshipScoreLabel.text = InsertComma(ui.friendshipScore);
        }

        if (guildPointLabel != null)
        {
            // The guild point maximum is written as the fixed number 4999. LabelCountMaxColor uses
            // the same value as its highlight threshold.
            guildPointLabel.text = string.Format("{0}/{1}", ui.guildPoint, 4999);
        }

        // While visiting another user, the profile fields come from
        // WorldMapScript.visitOtherUserFI. The cost and currency labels above still hold the local
        // player's values, inside the containers that were hidden.
        if (WorldMapScript.bVisitOtherUserMode)
        {
            FriendInformation info = WorldMapScript.visitOtherUserFI;

            // The experience needed at the visited user's level is read from GameDataTable and
            // used for the percentage text. The fill amount looks the same value up again.
            int maxExp = GameDataTable.Instance().GetUserExpData(info.level).NeedExp;
            if (nameLabel != null)
                nameLabel.text = info.name;
            if (levelLabel != null)
                levelLabel.text = "Lv." + info.level.ToString();
            if (expProgress != null)
            {
                UISprite thisUI = expProgress.GetComponent<UISprite>();
                if (thisUI != null)
                {
                    thisUI.fillAmount = (float)info.exp / (float)(GameDataTable.Instance().GetUserExpData(info.level).NeedExp);
                }
            }
            if (expLabel != null)
            {
                // At level 60 the text reads "MAX", but the bar fill is still computed from the
                // table.
                if (info.level == 60)
                {
                    expLabel.text = "MAX";
                }
                else
                {
                    // The cast to int truncates. For example, 999 exp of 1000 gives 99.9, which
                    // shows "99%".
                    expLabel.text = (int)(((float)info.exp / (float)maxExp) * 100) + "%";
                }
            }
            CharacterInformationFriend ci = info.leaderInfo;
            // A new load starts only when none is pending and the leader's FACE differs from the
            // last one requested.
            if (!bLoadingTexture && ci.FACE != loaded_portrait_tex)
            {
                loaded_portrait_tex = ci.FACE;
                bLoadingTexture = true;
                StartCoroutine(LoadPortrait());
            }
        }
        else
        {
            if (nameLabel != null)
                nameLabel.text = ui.username;
            if (levelLabel != null)
                levelLabel.text = "Lv." + ui.level.ToString();
            if (expProgress != null)
            {
                UISprite thisUI = expProgress.GetComponent<UISprite>();
                if (thisUI != null)
                {
                    // Below level 60, the fill is exp over maxExp as held in UserInfo.
                    if (ui.level != 60)
                    {
                        thisUI.fillAmount = (float)ui.exp / (float)(ui.maxExp);
                    }
                    else
                    {
						// 마지막 레벨 정보를 가져옴.
						UserDataManager.MaxLavelInfo   last_max_level_info = UserDataManager.Instance ().UserMaxLavelInfo;
						
						if (last_max_level_info != null)
						{
							// At level 60 the bar tracks repeat progress. With repeat_cnt 2, the
							// need for repeat 3 is looked up, so 300 exp against a need of 1200
							// fills the bar to 0.25.
							int max_exp = GameDataTable.Instance().GetUserExpRepeatData( ui.level, last_max_level_info.repeat_cnt + 1 ).NeedExp;
							int cur_exp = last_max_level_info.exp;
							
							// 현재 반복 단계에서의 경험치
							thisUI.fillAmount = ( (float)cur_exp / (float ) max_exp );
						}
						else
						{
							// Without repeat information, the bar is shown empty instead of
							// keeping the last fill.
							thisUI.fillAmount = 0.0f;
						}
                    }
                }
            }
            if (expLabel != null)
            {
                if (ui.level == 60)
                {
                    expLabel.text = "MAX";
                }
                else
                {
                    expLabel.text = (int)(((float)ui.exp / (float)ui.maxExp) * 100) + "%";
                }

            }
            // The portrait follows the leader hero in charInfo. If the dictionary or the key is
            // missing, the current portrait stays as it is.
            if (UserDataManager.Instance().charInfo != null)
            {
                if (UserDataManager.Instance().charInfo.ContainsKey(ui.leaderHeroID))
                {
                    CharacterInformation ci = UserDataManager.Instance().charInfo[ui.leaderHeroID];
                    if (!bLoadingTexture && ci.FACE != loaded_portrait_tex)
                    {
                        loaded_portrait_tex = ci.FACE;
                        bLoadingTexture = true;
                        StartCoroutine(LoadPortrait());
                    }
                }
            }
        }

        // These two run every tick after the labels, in visiting mode as well. Both read the local
        // player's data and tutorial state.
        LabelCountMaxColor();
        CheckTutorialLockIcons();
    }

    /// <summary>
    /// Colors each label group from the local UserInfo against a fixed threshold, or against
    /// Constants.MAX_ADVENT_COST for advent. Each group sets both branches, so a highlight is
    /// removed as soon as the value drops below the threshold. Dungeon, arena and advent labels are
    /// recolored only when their array is non-empty.
    /// </summary>
    void LabelCountMaxColor()
    {
        UserInfo ui = UserDataManager.Instance().userinfo;

        if (dungeonCostLabel != null && dungeonCostLabel.Length > 0)
        {
            if (ui.dungeonCost >= 1999)
            {
                foreach (UILabel dCostLabel in dungeonCostLabel)
                {
                    dCostLabel.gradientTop = CheckTopColor;
                    dCostLabel.gradientBottom = CheckBottomColor;
                }
            }
            else
            {
                foreach (UILabel dCostLabel in dungeonCostLabel)
                {
                    dCostLabel.gradientTop = OriTopColor;
                    dCostLabel.gradientBottom = OriBottomColor;
                }
            }
        }

        if (goldLabel != null)
        {
            if (ui.gold >= 199999999)
            {
                goldLabel.gradientTop = CheckTopColor;
                goldLabel.gradientBottom = CheckBottomColor;
            }
            else
            {
                goldLabel.gradientTop = OriTopColor;
                goldLabel.gradientBottom = OriBottomColor;
            }
        }
        if (friendshipScoreLabel != null)
        {
            if (ui.friendshipScore >= 5000)
            {
                friendshipScoreLabel.gradientTop = CheckTopColor;
                friendshipScoreLabel.gradientBottom = CheckBottomColor;
            }
            else
            {
                friendshipScoreLabel.gradientTop = OriTopColor;
                friendshipScoreLabel.gradientBottom = OriBottomColor;
            }
        }
        if (guildPointLabel != null)
        {
            if (ui.guildPoint >= 4999)
            {
                guildPointLabel.gradientTop = CheckTopColor;
                guildPointLabel.gradientBottom = CheckBottomColor;
            }
            else
            {
                guildPointLabel.gradientTop = OriTopColor;
                guildPointLabel.gradientBottom = OriBottomColor;
            }
        }

        if (arenaCostLabel != null && arenaCostLabel.Length > 0)
        {
            if (ui.arenaCost >= 99)
            {
                foreach (UILabel arenaCost in arenaCostLabel)
                {
                    arenaCost.gradientTop = CheckTopColor;
                    arenaCost.gradientBottom = CheckBottomColor;
                }
            }
            else
            {
                foreach (UILabel arenaCost in arenaCostLabel)
                {
                    arenaCost.gradientTop = OriTopColor;
                    arenaCost.gradientBottom = OriBottomColor;
                }
            }
        }

        if (adventCostLabel != null && adventCostLabel.Length > 0)
        {
            if (ui.adventCost >= Constants.MAX_ADVENT_COST)
            {
                foreach (UILabel adventCost in adventCostLabel)
                {
                    adventCost.gradientTop = CheckTopColor;
                    adventCost.gradientBottom = CheckBottomColor;
                }
            }
            else
            {
                foreach (UILabel adventCost in adventCostLabel)
                {
                    adventCost.gradientTop = OriTopColor;
                    adventCost.gradientBottom = OriBottomColor;
                }
            }
        }

        // check gold cat count
        if (goldenCatCostLabel != null)
        {
            foreach (UILabel gcLabel in goldenCatCostLabel)
            {
                if (gcLabel == null)
                    continue;

                // Every non-null golden cat label gets the same gradient, because they all show
                // the same goldenticket count.
                if (ui.goldenticket >= 999)
                {
                    gcLabel.gradientTop = CheckTopColor;
                    gcLabel.gradientBottom = CheckBottomColor;
                }
                else
                {
                    gcLabel.gradientTop = OriTopColor;
                    gcLabel.gradientBottom = OriBottomColor;
                }
            }
        }

        // check soul coin
        if (soulCoinLabel != null)
        {
            foreach (UILabel gsLabel in soulCoinLabel)
            {
                if (gsLabel == null)
                    continue;

                if (ui.soulcoin >= 999999)
                {
                    gsLabel.gradientTop = CheckTopColor;
                    gsLabel.gradientBottom = CheckBottomColor;
                }
                else
                {
                    gsLabel.gradientTop = OriTopColor;
                    gsLabel.gradientBottom = OriBottomColor;
                }
            }
        }
    }

    /// <summary>
    /// First turns every lock icon off, then turns on those whose category is still locked. Without
    /// the reset, icons would stay visible after a lock is lifted. The desc text returned by IsLock
    /// is not used here.
    /// </summary>
    protected void CheckTutorialLockIcons()
    {
        string desc = null;
        for (int i = 0; i < LockObjects.Length; ++i)
        {
            LockObjects[i].SetActive(false);
        }
		MailLockOject.SetActive(false);

        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.ETC, out desc ) == true )
        {
            for( int i = 0; i < LockObjects.Length; ++i )
            {
                LockObjects[ i ].SetActive( true );
            }
        }

		if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.BASE_TUTORIAL, out desc ) == true )
		{
			MailLockOject.SetActive( true );
		}
    }

    /// <summary>
    /// "{0:N0}" adds group separators for the current culture with no decimals. The Replace step
    /// turns dot separators into commas, so 1234567 reads "1,234,567" in cultures that group with
    /// dots as well.
    /// </summary>
    public static string InsertComma(int amount)
    {
        return string.Format("{0:N0}", amount).Replace('.', ',');
    }

    /// <summary>
    /// StartCoroutine runs this body up to its first yield at once. The texture is therefore
    /// assigned and bLoadingTexture cleared before StartCoroutine returns, in the same frame the
    /// load was requested.
    /// </summary>
    IEnumerator LoadPortrait()
    {
        portrait.mainTexture = AssetBundleManager.Instance().GetIcon(loaded_portrait_tex);
        bLoadingTexture = false;
        yield return null;
    }

    // 캐쉬 구매
    public void OnRechargeKey(GameObject Button = null)
    {
        string desc;

        // While the ETC tutorial lock holds and a button is given, a tooltip with the lock
        // description appears at the button and the shop stays closed. When called without a
        // button, the lock is not checked and the shop opens. The other recharge handlers below
        // follow the same pattern and differ only in tooltip arguments and target page.
        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.ETC, out desc ) == true &&
            Button != null )
        {
            UtilFunctions.CreateTooltipBox( Button.transform.position, desc, true, false, 0, 1.0f, 5.0f );
            return;
        }

        OpenCashShop( CrystalShopScript.OpenPageType.KEY );
    }

    public void RechargeGold( GameObject Button = null )
    {
        string desc;

        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.ETC, out desc ) == true &&
            Button != null )
        {
            UtilFunctions.CreateTooltipBox( Button.transform.position, desc, true, false, 3, 1.0f, 5.0f );
            return;
        }

        // Opens the shop on the GOLD page.
        OpenCashShop( CrystalShopScript.OpenPageType.GOLD );
    }
    
    public void OnRechargeHornor( GameObject Button = null )
    {
        string desc;

        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.ETC, out desc ) == true &&
            Button != null )
        {
            UtilFunctions.CreateTooltipBox( Button.transform.position, desc, true, true, 3, 1.0f, 5.0f );
            return;
        }

        // Opens the shop on the HONOR page.
        OpenCashShop( CrystalShopScript.OpenPageType.HONOR );
    }

    public void RechargeCrystal( GameObject Button = null )
    {
        string desc;

        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.ETC, out desc ) == true &&
            Button != null )
        {
            UtilFunctions.CreateTooltipBox( Button.transform.position, desc, true, false, 3, 1.0f, 5.0f );
            return;
        }

        // Opens the shop on the CRYSTAL page.
        OpenCashShop( CrystalShopScript.OpenPageType.CRYSTAL );
    }

    public void RechargeArenaCost( GameObject Button = null )
    {
        string desc;

        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.ETC, out desc ) == true &&
            Button != null )
        {
            UtilFunctions.CreateTooltipBox( Button.transform.position, desc, true, true, 0, 1.0f, 5.0f );
            return;
        }

        // Opens the shop on the ARENA page.
        OpenCashShop( CrystalShopScript.OpenPageType.ARENA );
    }
    public void RechargeArenaCost_ArenaStage(GameObject Button = null)
    {
        string desc;

        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out desc) == true &&
            Button != null)
        {
            UtilFunctions.CreateTooltipBox(Button.transform.position, desc, true, false, 0, 1.0f, 5.0f);
            return;
        }

        // Same as RechargeArenaCost except for its tooltip arguments, and it opens the ARENA_STAGE
        // page instead of ARENA.
        OpenCashShop(CrystalShopScript.OpenPageType.ARENA_STAGE);
    }

    public void RechargeAdventCost( GameObject Button = null )
    {
        string desc;

        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.ETC, out desc ) == true &&
            Button != null )
        {
            UtilFunctions.CreateTooltipBox( Button.transform.position, desc, true, false, 0, 1.0f, 5.0f );
            return;
        }

        // Opens the shop on the ADVENT page.
        OpenCashShop( CrystalShopScript.OpenPageType.ADVENT );
    }

    public void RechargeAdventCost_AdventStage( GameObject Button = null )
    {
        string desc;

        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.ETC, out desc ) == true &&
            Button != null )
        {
            UtilFunctions.CreateTooltipBox( Button.transform.position, desc, true, false, 0, 1.0f, 5.0f );
            return;
        }

        // Opens the shop on the ADVENT_STAGE page.
        OpenCashShop( CrystalShopScript.OpenPageType.ADVENT_STAGE );
    }

    public void RechargeFriendShipCost( GameObject Button = null )
    {
        string desc;

        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.ETC, out desc ) == true &&
            Button != null )
        {
            UtilFunctions.CreateTooltipBox( Button.transform.position, desc, true, false, 0, 1.0f, 5.0f );
            return;
        }

        // Opens the shop on the FRIENDSHIP page.
        OpenCashShop( CrystalShopScript.OpenPageType.FRIENDSHIP );
    }

    public void RechargeGoldenCatCost( GameObject Button = null)
    {
        string desc;

        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.ETC, out desc ) == true &&
            Button != null )
        {
            UtilFunctions.CreateTooltipBox( Button.transform.position, desc, true, false, 0, 1.0f, 5.0f );
            return;
        }

        // Opens the shop on the GOLDCAT page.
        OpenCashShop( CrystalShopScript.OpenPageType.GOLDCAT );
    }

    public void RechargeSoulCoinCost(GameObject Button = null)
    {
        string desc;

        // This handler alone checks the SOUL_DUNGEON lock category instead of ETC.
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.SOUL_DUNGEON, out desc) == true &&
            Button != null)
        {
            UtilFunctions.CreateTooltipBox(Button.transform.position, desc, true, false, 0, 1.0f, 5.0f);
            return;
        }

        OpenCashShop(CrystalShopScript.OpenPageType.SOUL);
    }

    /// <summary>
    /// With a world map script present, the world map opens the shop, and the opening condition
    /// depends on whether an event menu is current. Otherwise a shop panel is created once and
    /// cached in crystalShopPanel.
    /// </summary>
    protected void OpenCashShop( CrystalShopScript.OpenPageType PageType )
    {
        WorldMapScript otherWorldMap = UtilFunctions.GetWorldMapScript();

        if( otherWorldMap != null )
        {
            if( EventUtility.IsCurrentEventMenu() == true )
            {
                otherWorldMap.OpenCrystalShop(CrystalShopScript.OpendCondition.WorldmapEvent_TopBtnFrom, PageType);
            }
            else
            {
                otherWorldMap.OpenCrystalShop( CrystalShopScript.OpendCondition.Worldmap_TopBtnFrom, PageType );
            }
        }
        else
        {
            // 프리팹 생성
            if( crystalShopPanel == null )
            {
                crystalShopPanel = UtilFunctions.CreateCrystalShopPanel();
            }

            CrystalShopScript crystalShopScript = crystalShopPanel.GetComponent<CrystalShopScript>();

            ResultScript resultScript = this.transform.GetComponentInParent<ResultScript>();
            // The cast uses Unity's object truth test, which is false for a missing or destroyed
            // component. The shop is initialized only when this bar sits under a ResultScript, and
            // in that case the result view underneath is hidden first.
            if( ( bool )resultScript )
            {
                // ARENATWO의 Result는 다르다.
                EnterBattleInfo enterInfo = UtilFunctions.GetBattleInfo();
                // Arena offense and ARENATWO results use arenaResultScript instead of
                // ResultWidgetObject, so a different object is hidden for them.
                if (enterInfo.world == WORLD_TYPE.ARENA_OFFENSE || enterInfo.world == WORLD_TYPE.ARENATWO)
                {
                    resultScript.arenaResultScript.gameObject.SetActive( false );
                }
                else
                {
                    resultScript.ResultWidgetObject.SetActive( false );
                }
                crystalShopScript.Initialize( CrystalShopScript.OpendCondition.Result_TopBtnFrom, PageType );
            }
        }
    }
    
    /// <summary>
    /// Tries three routes in order: the option prefab instantiated once and cached, then the world
    /// map's option menu, then a UIBattleHUD found on the UI root. If none applies, nothing opens.
    /// </summary>
    public void OpenOption()
    {
        // 실제론 prefab인데 네이밍이 좋지 않다;
        if (OptionPrefab != null)
        {
            if (optionPanelInst == null)
            {
                GameObject uiRoot = UtilFunctions.GetUIRoot();
                optionPanelInst = (GameObject)GameObject.Instantiate(OptionPrefab);
                // Assigning transform.parent keeps the world transform, so the prefab's local
                // scale, position and rotation are copied afterward to restore its layout under
                // the UI root.
                optionPanelInst.transform.parent = uiRoot.transform;
                optionPanelInst.transform.localScale = OptionPrefab.transform.localScale;
                optionPanelInst.transform.localPosition = OptionPrefab.transform.localPosition;
                optionPanelInst.transform.localRotation = OptionPrefab.transform.localRotation;
            }
            optionPanelInst.GetComponent<OptionScript>().OpenOptionMenu();
        }
        else if (worldScript)
        {
            worldScript.OpenOptionMenu();
        }
        else
        {
            GameObject uiRoot = UtilFunctions.GetUIRoot();
            UIBattleHUD hud = uiRoot.GetComponent<UIBattleHUD>();
            if (hud)
            {
                hud.OnOptionMenu();
            }
  
        }
    }

    public void OpenChat()
    {
        if (ChatPrefab != null)
        {
            // The chat instance is looked up by the name given at creation. Any MyInfoScript
            // therefore reuses a chat panel that already exists in the scene instead of holding
            // its own.
            chatPanelInst = GameObject.Find("ChatInst");

            // A new chat panel is created only when no "ChatInst" exists and a ChatManager
            // instance is available.
            if (chatPanelInst == null && ChatManager.Instance() != null)
            {
                chatPanelInst = (GameObject)GameObject.Instantiate(ChatPrefab);
                chatPanelInst.name = "ChatInst";
                chatPanelInst.SetActive( true );
                chatPanelInst.transform.parent = UtilFunctions.GetUIRoot().transform;
                chatPanelInst.transform.localScale = ChatPrefab.transform.localScale;
                chatPanelInst.transform.localPosition = ChatPrefab.transform.localPosition;
                chatPanelInst.transform.localRotation = ChatPrefab.transform.localRotation;

                // StartUp runs only on a newly created panel. Every call opens the panel again.
                chatPanelInst.GetComponent<ChatScript>().StartUp();
            }
            chatPanelInst.GetComponent<ChatScript>().Open( null );
        }
        else if (worldScript)
        {
            worldScript.OpenChatMenu(null);
        }
        else
        {
            GameObject uiRoot = UtilFunctions.GetUIRoot();
            UIBattleHUD hud = uiRoot.GetComponent<UIBattleHUD>();
            if (hud)
            {
                hud.OpenChatMenu(null);
            }
        }
    }

    public void OpenMail()
    {
        string desc = null;
        // While the BASE_TUTORIAL lock holds, a tooltip appears at mailButton and mail does not
        // open. This is the same category that shows MailLockOject in CheckTutorialLockIcons.
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.BASE_TUTORIAL, out desc) == true)
        {
            UtilFunctions.CreateTooltipBox( mailButton.transform.position, desc, true, true, 0, 1.0f, 5.0f );
            return;
        }

        // After the lock check, mail falls back like OpenOption: a cached prefab instance, then
        // the world map, then the battle HUD.
        if (MailPrefab != null)
        {
            if (mailPanelInst == null)
            {
                mailPanelInst = (GameObject)GameObject.Instantiate(MailPrefab);
                mailPanelInst.transform.parent = UtilFunctions.GetUIRoot().transform;
                mailPanelInst.transform.localScale = MailPrefab.transform.localScale;
                mailPanelInst.transform.localPosition = MailPrefab.transform.localPosition;
                mailPanelInst.transform.localRotation = MailPrefab.transform.localRotation;
            }
            mailPanelInst.GetComponent<MailScript>().OpenMailMenu();
        }
        else if (worldScript)
        {
           worldScript.OpenMailMenu();
        }
        else
        {
            GameObject uiRoot = UtilFunctions.GetUIRoot();
            UIBattleHUD hud =  uiRoot.GetComponent<UIBattleHUD>();
            if(hud)
            {
                hud.OpenMailMenu();
            }
        }
    }

    /// <summary>
    /// A buy flow for arena or dungeon cost. It first checks whether the resource is already full,
    /// then whether there is enough cash, then asks the player to confirm, and only after
    /// confirmation runs UserDataManager.BuyResource as a nested coroutine.
    /// </summary>
    IEnumerator StartResourceBuy(UserResourceType type)
    {
        bool bOk = false;
        string msg = null;
        int need_cash = 0;
        CProductData.PRODUCT_TYPE product = CProductData.PRODUCT_TYPE.NONE;
        switch (type)
        {
            case UserResourceType.ARENA_COST_MAX:
                // The arena refill shows a price of 30 cash, and the same 30 is compared against
                // the player's cash below.
                msg = string.Format(Localization.Get("Text_Buy_ArenaCost"), 30);
                need_cash = 30;
                // A full arena cost shows a notice and ends the coroutine before any cash check or
                // prompt.
                if (UserDataManager.Instance().userinfo.arenaCost >= Constants.MAX_ARENA_COST(UserDataManager.Instance().userinfo.level))
                {
                    MessageBox.ShowOk(Localization.Get("Text_Buy_AlreadyArenaCostMax"),
                    delegate (bool _)
                    {
                    }
                    );
                    yield break;
                }
                product = CProductData.PRODUCT_TYPE.ARENA_MAX;
                break;
            case UserResourceType.DUNGEON_COST_MAX:
                msg = string.Format(Localization.Get("Text_Buy_BattleCost"), 10);
                need_cash = 10;
                // The dungeon case checks against maxKey and, if not full, buys the KEY_100
                // product for 10 cash.
                if (UserDataManager.Instance().userinfo.dungeonCost >= UserDataManager.Instance().userinfo.maxKey)
                {
                    MessageBox.ShowOk("Text_Buy_AlreadyDungeonCostMax",
                    delegate (bool _)
                    {
                    }
                    );
                    yield break;
                }
                product = CProductData.PRODUCT_TYPE.KEY_100;
                break;
        }

        if (!string.IsNullOrEmpty(msg))
        {
            // With too little cash, the notice is shown and the flow stops. For example, 10 needed
            // with 7 in hand ends here.
            if (need_cash > UserDataManager.Instance().userinfo.cash)
            {
                yield return MessageBox.ShowOk("Text_NotEnoughCash",
                delegate (bool _)
                {
                }
                );
                yield break;
            }
            // The callback's argument is inverted into bOk, and the purchase continues only when
            // bOk ends up true.
            yield return MessageBox.ShowYesNo(msg,
                delegate(bool ok)
                {
                    bOk = !ok;
                },
                "Text_OK", "Text_Cancel", true
                );
        }
        else
        {
            // Any other type leaves msg empty and product NONE, and gets a generic confirmation
            // prompt with no cash check.
            yield return MessageBox.ShowYesNo("Text_ResourceConfirm",
                delegate(bool ok)
                {
					bOk = !ok;
                },
                "Text_OK", "Text_Cancel", false
			);
        }
        if (!bOk) yield break;

        // Waits for BuyResource to finish. The success flag passed to the callback is not used
        // here.
        yield return StartCoroutine(UserDataManager.Instance().BuyResource(product,
        delegate (bool isSuccess)
        {
        }
        ));
    }

    public void SetBasePortrait()
    {
        // Each toggle hides its cost container, and since every call writes myInfoContainer, the
        // sequence ends with myInfoContainer active. The base expression then picks the main cost
        // container.
        ToggleArenaCost(false);
        ToggleGoldenCatCost(false);
        ToggleSoulCoin(false);
        ToggleGuildPointCost(false);
        ToggleGuildWarCost(false);
        SetBaseExpression();
    }

    public void TogglePortrait( bool bActive )
    {
        if( PortraitContainer != null )
        {
            PortraitContainer.SetActive( bActive );
        }
    }

    /// <summary>
    /// Shows this cost container and hides myInfoContainer, or the reverse for false.
    /// ToggleGoldenCatCost, ToggleGuildPointCost, ToggleSoulCoin and ToggleGuildWarCost below
    /// follow the same pattern, and each writes myInfoContainer too.
    /// </summary>
    public void ToggleArenaCost( bool bActive )
    {
        if( arenaCostContainer != null )
        {
            arenaCostContainer.SetActive( bActive );
        }
        if (myInfoContainer != null)
        {
            myInfoContainer.SetActive(!bActive);
        }
    }

    public void ToggleGoldenCatCost(bool bActive)
    {
        if (goldencatCostContainer != null)
        {
            goldencatCostContainer.SetActive(bActive);
        }
        if (myInfoContainer != null)
        {
            myInfoContainer.SetActive(!bActive);
        }
    }

    public void ToggleGuildPointCost(bool bActive)
    {
        if (guildPointContainer != null)
        {
            guildPointContainer.SetActive(bActive);
        }
        if (myInfoContainer != null)
        {
            myInfoContainer.SetActive(!bActive);
        }
    }

    public void ToggleSoulCoin(bool bActive)
    {
        if(soulCostContainer != null)
        {
            soulCostContainer.SetActive(bActive);
        }
        if (myInfoContainer != null)
        {
            myInfoContainer.SetActive(!bActive);
        }
    }

    public void ToggleGuildWarCost(bool bActive)
    {
        if (guildWarCostContainer != null)
        {
            guildWarCostContainer.SetActive(bActive);
        }
        if (myInfoContainer != null)
        {
            myInfoContainer.SetActive(!bActive);
        }
    }

    public void ToggleAll(bool bActive)
    {
		// The flag must be set here as well. Otherwise RefreshInfo would reactivate
		// infoObjectContainer, etcContainer and costContainer within half a second.
		allOffMode = !bActive;

        myInfoContainer.SetActive( bActive );
        infoObjectContainer.SetActive( bActive );
        costContainer.SetActive( bActive );
        etcContainer.SetActive(bActive);
    }

    /// <summary>
    /// Shows only the honor container among the honor, friendship and main cost containers.
    /// </summary>
    public void SetHonorExpression()
    {
        if (honorContainer != null)
        {
            honorContainer.SetActive(true);
        }
        if (mainArenaCostContainer != null)
        {
            mainArenaCostContainer.SetActive(false);
        }
        if (friendshipScoreContainer != null)
        {
            friendshipScoreContainer.SetActive(false);
        }
        if (mainAdventCostContainer != null)
        {
            mainAdventCostContainer.SetActive(false);
        }
        if (mainGoldCatCostContainer != null)
        {
            mainGoldCatCostContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Shows only the friendship container among the same group.
    /// </summary>
    public void SetFriendshipExpression()
    {
        if (honorContainer != null)
        {
            honorContainer.SetActive(false);
        }
        if (mainArenaCostContainer != null)
        {
            mainArenaCostContainer.SetActive(false);
        }
        if (friendshipScoreContainer != null)
        {
            friendshipScoreContainer.SetActive(true);
        }
        if (mainAdventCostContainer != null)
        {
            mainAdventCostContainer.SetActive(false);
        }
        if (mainGoldCatCostContainer != null)
        {
            mainGoldCatCostContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Hides honor and friendship, then picks the main cost container from the current battle
    /// world.
    /// </summary>
    public void SetBaseExpression()
    {
        if (honorContainer != null)
        {
            honorContainer.SetActive(false);
        }
        if (friendshipScoreContainer != null)
        {
            friendshipScoreContainer.SetActive(false);
        }
        EnterBattleInfo enterInfo = UtilFunctions.GetBattleInfo();
        // With battle info, only the container matching the world is switched on. The other main
        // cost containers keep whatever state they had, and worlds other than these three change
        // none of them.
        if (enterInfo != null)
        {
            if (enterInfo.world == WORLD_TYPE.ARENA_OFFENSE)
            {
                if (mainArenaCostContainer != null)
                {
                    mainArenaCostContainer.SetActive(true);
                }
            }
            else if (enterInfo.world == WORLD_TYPE.ADVENT)
            {
                if (mainAdventCostContainer != null)
                {
                    mainAdventCostContainer.SetActive(true);
                }
            }
            else if (enterInfo.world == WORLD_TYPE.GOLDENCAT)
            {
                if (mainGoldCatCostContainer != null)
                {
                    mainGoldCatCostContainer.SetActive(true);
                }
            }
        }
        else
        {
            // Without battle info, the arena cost container is shown and the advent and golden cat
            // ones are hidden.
            if (mainArenaCostContainer != null)
            {
                mainArenaCostContainer.SetActive(true);
            }
            if (mainAdventCostContainer != null)
            {
                mainAdventCostContainer.SetActive(false);
            }
            if (mainGoldCatCostContainer != null)
            {
                mainGoldCatCostContainer.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows only the advent cost container among the honor, friendship and main cost containers.
    /// </summary>
    public void SetAdventExpression()
    {
        if (honorContainer != null)
        {
            honorContainer.SetActive(false);
        }
        if (mainArenaCostContainer != null)
        {
            mainArenaCostContainer.SetActive(false);
        }
        if (friendshipScoreContainer != null)
        {
            friendshipScoreContainer.SetActive(false);
        }
        if (mainAdventCostContainer != null)
        {
            mainAdventCostContainer.SetActive(true);
        }
        if (mainGoldCatCostContainer != null)
        {
            mainGoldCatCostContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Each main cost container is set from a comparison with world, so at most one of the three
    /// ends up active, and none for any other world.
    /// </summary>
    public void SetResultExpression(WORLD_TYPE world)
    {
        if (honorContainer != null)
        {
            honorContainer.SetActive(false);
        }
        if (friendshipScoreContainer != null)
        {
            friendshipScoreContainer.SetActive(false);
        }
        if (mainArenaCostContainer != null)
        {
            mainArenaCostContainer.SetActive(world == WORLD_TYPE.ARENA_OFFENSE);
        }
        if (mainAdventCostContainer != null)
        {
            mainAdventCostContainer.SetActive(world == WORLD_TYPE.ADVENT);
        }
        if (mainGoldCatCostContainer != null)
        {
            mainGoldCatCostContainer.SetActive(world == WORLD_TYPE.GOLDENCAT);
        }
    }

    public void OnMyInfoPopup()
    {
        // The popup opens only for the local player's own profile, never while visiting another
        // user.
        if (WorldMapScript.bVisitOtherUserMode == false && myInfoPopup != null)
        {
            myInfoPopup.gameObject.SetActive(true);
            myInfoPopup.Initialize();
        }
    }
}
