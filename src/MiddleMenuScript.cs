/// 상단 메뉴에 표시되는 유동적인 요소들(던전입장 알림, 공지 이벤트 알림)를 표시하는 MiddleMenu Container를 칼같이 관리하는 클래스
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

/// <summary>
/// Keeps the top menu's optional entries in step with UserDataManager on every frame. Update calls
/// RefreshInfo, which shows or hides the guerilla, hero advent, guild raid, guild war and world
/// boss entries, the monthly crystal and key bonus badges, the event and festival buttons, the
/// package shortcuts and the attendance notices, and fills in their labels. Dungeon entries are
/// switched through a local helper that flags topGrid for repositioning only when an entry's active
/// state actually changes. Attendance package buttons are cloned from a template and kept in a
/// dictionary keyed by product type, so a product never has two buttons at once. The On handlers
/// are button callbacks that mostly forward to the WorldMapScript, and two static coroutines claim
/// monthly bonuses and then reload limited goods info.
/// </summary>
public class MiddleMenuScript : MonoBehaviour
{   
    #region -- Members --
    // game play parameters
    public UILabel          guerillaRemainCost;

    // arrange objects
    public GameObject       GuerilaObject;

    // hero advent parameters
    public UILabel          heroAdventRemainTime;

    // objects
    public GameObject       HeroAdventObject;
    /// <summary>
    /// Overlay on the hero advent entry, shown while the HEROADVENT tutorial lock is active;
    /// RefreshInfo recomputes it on every frame while the entry is visible.
    /// </summary>
    public GameObject       heroAdventLockObj;
    public GameObject       guildRaidObject;
    public UILabel          remainGuildRaidCost;

    public GameObject       guildWarObject;
    public UILabel          remainGuildWarCost;


    /// <summary>
    /// Copied from dungeonCloseTimes on each frame while the guerilla dungeon is active; it keeps
    /// DateTime.MinValue until that first happens.
    /// </summary>
    protected DateTime      guerillaCloseTime   = DateTime.MinValue;
    /// <summary>
    /// Copied from dungeonCloseTimes on each frame while hero advent is active, then read by
    /// UpdateHeroAdventRemainTime to choose between a countdown and a count-only label.
    /// </summary>
    protected DateTime      heroAdventcloseTime = DateTime.MinValue;

    // WorldBoss
    public UISprite         worldBossSprite;
    public UILabel          remainWorldBossCost;

    public GameObject       WorldBossLockObj;
    /// <summary>
    /// Every texture here gets the same tint, taken from WorldBossEffectsColors at index boss_id -
    /// 1, so the two arrays work as a pair.
    /// </summary>
    public UITexture[]      WorldBoosEffects;
    public Color[]          WorldBossEffectsColors;

    // ETC containers
    public UIGrid           topGrid;
    /// <summary>
    /// Shown when neither monthly crystal product is running; the Remain and Recieved objects below
    /// show whether today's bonus is still unclaimed or already claimed.
    /// </summary>
    public GameObject       FMPackageObject;
    public GameObject       FMRemainObject;
    public GameObject       FMRecievedObject;
    public UILabel          FMRemainTime;

    /// <summary>
    /// Plays the same role as the FM objects above, but for the monthly key product only.
    /// </summary>
    public GameObject       KBPackageObject;
    public GameObject       KBRemainObject;
    public GameObject       KBRecievedObject;
    public UILabel          KBRemainTime;

    /// <summary>
    /// Shown only when some PACKAGE product with a 30-day buy limit period can still be bought
    /// according to limitedGoodsInformation.
    /// </summary>
    public GameObject       PackageShopShortcut;
    public GameObject       SpeedGrowthPackageShortcut;
    // tween animations for containers
    public TweenPosition    tween;

    // event url btn
    public GameObject       eventUrlBtn         = null;
    /// <summary>
    /// A "new" badge on eventUrlBtn, driven by CachedEventNew and updated only while the event
    /// button is shown.
    /// </summary>
    public GameObject       eventUrlBtnNew      = null;

    public GameObject eventUrlBtn2 = null;
    public UILabel eventUrl2Label = null;

    // attendace
    public GameObject       AttandenceRemainObj;
    public UILabel          AttandenceRemainLabel;

    /// <summary>
    /// Parent grid for the cloned attendance package buttons; UpdateAttendancePackages asks it to
    /// reposition after it adds or removes buttons.
    /// </summary>
    public UIGrid           AttendancePacakgeGrid;
    public GameObject       AttendancePackageBase;

    // arena two button
    public GameObject       arenaTwoButton = null;

    // festival
    public GameObject FestivalEventObject;
    public GameObject FestivalButtonObject;
    public GameObject FestivalLockObject;
    public UILabel FestivalEventTitleLabel;
    public UILabel FestivalEventLabel;

    /// <summary>
    /// Live attendance package buttons by product type. Entries are added when a button is cloned
    /// and removed in the same step that destroys its GameObject, so the map and the scene stay
    /// matched.
    /// </summary>
    private Dictionary<CProductData.PRODUCT_TYPE, AttendancePackageMiddleMenuButton> attendancePacakgeButtons = new Dictionary<CProductData.PRODUCT_TYPE, AttendancePackageMiddleMenuButton>();
    #endregion // Members


    #region -- Functions --
    /// <summary>
    /// When the ETC tutorial lock is active the whole menu object is deactivated, which also stops
    /// Update and RefreshInfo from running.
    /// </summary>
    private void Start()
    {
        string sTooltip = string.Empty;
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out sTooltip))
            this.gameObject.SetActive(false);

        // The arena two button starts hidden, and nothing shown in RefreshInfo turns it back on.
        arenaTwoButton.SetActive(false);
    }

    /// <summary>
    /// Moves the tweened container straight to the tween's start position without playing the
    /// animation, so the next OnTweenContainer call plays forward.
    /// </summary>
    public void ResetContainerPosition()
    {
        var obj = this.tween.gameObject;
        if (obj != null)
            obj.transform.localPosition = this.tween.from;
    }

    /// <summary>
    /// Every refresh below runs once per frame, including the dictionary lookups, Localization
    /// calls and product table scans.
    /// </summary>
    private void Update()
    {
        RefreshInfo();
    }

    /// <summary>
    /// Rebuilds the whole menu state from UserDataManager on each call; nothing is cached between
    /// frames except the attendance button dictionary and the two close times.
    /// </summary>
    private void RefreshInfo()
    {
        // 던전 관련
        Action<GameObject, bool> activeFunc = (obj, state) =>
        {
            // The early return keeps topGrid from being flagged on every frame; the grid is
            // repositioned only when an entry really changes visibility.
            if (obj.activeSelf == state)
                return;

            obj.SetActive(state);

            topGrid.repositionNow = true;
        };

        // setting guerilla active, remain time
        if (UserDataManager.Instance().IS_GUERILLA)
        {
            var guerillaRemainDate = UserDataManager.Instance().dungeonCloseTimes[WORLD_TYPE.GUERILLA];
            this.guerillaCloseTime = guerillaRemainDate;

            activeFunc(GuerilaObject, true);

            // setting time
            UpdateGuerillaRemainCost();
        }
        else
            activeFunc(GuerilaObject, false);

        // hero advent
        if (UserDataManager.Instance().IS_HEROADVENT)
        {
            var heroAdventRemainDate = UserDataManager.Instance().dungeonCloseTimes[WORLD_TYPE.ADVENT];
            this.heroAdventcloseTime = heroAdventRemainDate;
            
            activeFunc(HeroAdventObject, true);

            string tooltip = string.Empty;
            // The entry stays visible while locked; only the lock overlay changes, and
            // OnHeroAdventDungeon shows a tooltip instead of opening it.
            if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HEROADVENT, out tooltip))
                heroAdventLockObj.SetActive(true);
            else
                heroAdventLockObj.SetActive(false);

            UpdateHeroAdventRemainTime();
        }
        else
            activeFunc(HeroAdventObject, false);

        // guild
        if (!UserDataManager.Instance().IS_GUILD_RAID_INSPECTION
            && UserDataManager.Instance().CAN_GUILDRAID)
        {
            activeFunc(guildRaidObject, true);
            UpdateGuildRaidRemainCost();
        }
        else
        {
            activeFunc(guildRaidObject, false);
        }

        if (!UserDataManager.Instance().IS_GUILD_WAR_INSPECTION
            && UserDataManager.Instance().CAN_GUILDWAR)
        {
            // On Mondays, by the server-adjusted Now, the guild war entry is hidden even when
            // guild war is allowed, but its label is still refreshed below.
            bool bMonday = UserDataManager.Instance().Now.DayOfWeek == DayOfWeek.Monday;

            activeFunc(this.guildWarObject, !bMonday);

            UpdateGuildWarRemainCost();
        }
        else
        {
            activeFunc(guildWarObject, false);
        }


        // world boss
        if (UserDataManager.Instance().IS_WORLDBOSS)
        {
            // The world boss entry is toggled through its sprite's GameObject, so worldBossSprite
            // must be assigned even though the next block null-checks it.
            activeFunc(worldBossSprite.gameObject, true);

            WorldBossInfo info = UserDataManager.Instance().WORLD_BOSS_INFO;
            if (info != null)
            {
                if (worldBossSprite)
                    worldBossSprite.spriteName = string.Format("WorldBoss_Top_{0}", info.boss_id);

                // Only the index equal to boss_id - 1 matches. For example, boss_id 3 tints every
                // effect with WorldBossEffectsColors[2], while boss_id 0 or a value beyond the
                // array's length leaves the current tints unchanged.
                for (int i = 0; i < WorldBossEffectsColors.Length; i++)
                {
                    if (info.boss_id - 1 == i)
                    {
                        for (int j = 0; j < WorldBoosEffects.Length; j++)
                        {
                            WorldBoosEffects[j].color = WorldBossEffectsColors[i];
                        }

                    }
                }
            }

            string tooltip = string.Empty;
            // As with hero advent, a lock only shows the overlay; OnWorldBoss checks the same lock
            // before opening anything.
            if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.WROLD_BOSS, out tooltip))
                WorldBossLockObj.SetActive(true);
            else
                WorldBossLockObj.SetActive(false);

            UpdateWorldBossRemainCost();
        }
        else
            activeFunc(worldBossSprite.gameObject, false);

        // ETC containers

        UpdateCashBonusRemainDays();
        UpdateKeyBonusRemainDays();


        // The event button is visible whenever at least one event is active; its "new" badge is
        // refreshed only in that case, so it keeps its last state while the button is hidden.
        if (eventUrlBtn != null)
        {
            UserDataManager userData = UserDataManager.Instance();

            if (userData.activateEventInfos.Count > 0)
            {
                eventUrlBtn.SetActive(true);
                if (eventUrlBtnNew) eventUrlBtnNew.SetActive(CachedEventNew.Ins.IsEventNew());
            }
            else
            {
                eventUrlBtn.SetActive(false);
            }
        }

        if (this.eventUrlBtn2 != null)
        {
            // Visibility and label text both come straight from UserDataManager, so the label
            // updates even while the button is hidden.
            this.eventUrlBtn2.SetActive(UserDataManager.Instance().HAS_EVENT_URL2);

            if(this.eventUrl2Label != null)
                this.eventUrl2Label.text = UserDataManager.Instance().EVENT_URL2_STR;
        }

        // festival
        if (UserDataManager.Instance().FESTIVAL_INFO != null)
        {
            // The festival button is visible in every state except End. In WaitForNext it shows
            // the lock and the lock text. Only in Playing does it show the remaining time and
            // accept clicks. When FESTIVAL_INFO is null, all festival objects keep their previous
            // state.
            var festivalInfo = UserDataManager.Instance().FESTIVAL_INFO;

            if (FestivalEventObject)
                FestivalEventObject.SetActive(festivalInfo.State != FestivalState.End);

            if (FestivalLockObject)
                this.FestivalLockObject.SetActive(festivalInfo.State == FestivalState.WaitForNext);

            if (FestivalEventTitleLabel)
                FestivalEventTitleLabel.text = FestivalFunctions.GetMiddleMenuFestivalNameText(festivalInfo.Name, festivalInfo.State == FestivalState.WaitForNext);

            if (FestivalEventLabel)
                FestivalEventLabel.text = festivalInfo.State == FestivalState.Playing ? festivalInfo.RemainTime : FestivalFunctions.GetMiddleMenuFestivalLockText(festivalInfo.Name);

            if (FestivalButtonObject)
                FestivalButtonObject.GetComponent<BoxCollider>().enabled = festivalInfo.State == FestivalState.Playing;
        }

        // package
        if (PackageShopShortcut != null)
        {
            // When limitedGoodsInformation is null the shortcut keeps whatever state it had on the
            // previous frame.
            var goods = UserDataManager.Instance().limitedGoodsInformation;
            if (goods != null)
            {
                CProductData[] packageDatas = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);
                bool buyEnable = false;
                BuyGoodsInfo info = null;
                foreach (var data in packageDatas)
                {
                    // The loop stops at the first PACKAGE product with a 30-day limit that the
                    // server still marks as buyable; products missing from the goods map do not
                    // count.
                    if (data.buyLimitPeriod == 30 &&
                        goods.TryGetValue(data.productType, out info) &&
                        info.buy_enable)
                    {
                        buyEnable = true;
                        break;
                    }
                }

                PackageShopShortcut.SetActive(buyEnable);
            }
        }

        if (SpeedGrowthPackageShortcut != null)
        {
            CProductData[] itemDatas = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.ITEM);
            // The speed growth shortcut is tied to the ITEM product whose type is LEVEL_40; if
            // that product is not in the table, the shortcut is hidden.
            CProductData data = itemDatas.FirstOrDefault(product => product.productType == CProductData.PRODUCT_TYPE.LEVEL_40);

            if (data != null)
            {
                string strTootil = string.Empty;
                // Shown only while the player's level is at or below the product's buyLimitLevel
                // and the base tutorial is no longer locked. For example, with buyLimitLevel 40, a
                // level 40 player still sees it and a level 41 player does not.
                if (UserDataManager.Instance().userinfo.level <= data.buyLimitLevel &&
                    !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.BASE_TUTORIAL, out strTootil))
                {
                    SpeedGrowthPackageShortcut.SetActive(true);
                }
                else
                {
                    SpeedGrowthPackageShortcut.SetActive(false);
                }
            }
            else
            {
                SpeedGrowthPackageShortcut.SetActive(false);
            }
        }

        // attendace
        if (AttandenceRemainLabel != null)
        {
            // The attendance notice depends on book_id. Book 1 counts down to 28 days, so
            // progression 20 shows 8. Book 2 first counts down to 7, so progression 3 shows 4.
            // After that it shows the second notice without a number while progression stays below
            // 28. Any other book id leaves the notice untouched.
            var info = UserDataManager.Instance().attendanceInfomation;
            if (info != null)
            {
                if (info.book_id == 1)
                {
                    var remainCount = 28 - info.progression;
                    AttandenceRemainObj.SetActive(remainCount > 0);
                    AttandenceRemainLabel.text = string.Format(Localization.Get("Text_MiddleMenu_Attendance_Notice"), remainCount);
                }
                else if (info.book_id == 2)
                {
                    if (info.progression < 7)
                    {
                        var remainCount = 7 - info.progression;
                        AttandenceRemainObj.SetActive(remainCount > 0);
                        AttandenceRemainLabel.text = string.Format(Localization.Get("Text_MiddleMenu_Attendance_Notice"), remainCount);
                    }
                    else
                    {
                        var remainCount = 28 - info.progression;
                        AttandenceRemainObj.SetActive(remainCount > 0);
                        AttandenceRemainLabel.text = Localization.Get("Text_MiddleMenu_Attendance_Notice2");
                    }
                }
            }
        }

        // Runs last, so attendance package buttons are reconciled after all fixed entries on every
        // frame.
        UpdateAttendancePackages();
    }

    // 은신퀘스트 남은 횟수
    protected void UpdateGuerillaRemainCost()
    {
        // The maximum is fixed at 10 here, so a guerillaCost of 4 is shown as "4/10".
        int remainCount = UserDataManager.Instance().userinfo.guerillaCost;
        this.guerillaRemainCost.gameObject.SetActive(true);
        this.guerillaRemainCost.text = string.Format("{0}/{1}", remainCount, 10);
        this.guerillaRemainCost.enabled = true;
    }

    // 영웅 잔향 남은 횟수
    protected void UpdateHeroAdventRemainTime()
    {
        // Before the far-future check, the label is forced visible, so its text is rewritten on
        // every call; the countdown format puts the time on the first line and "(cost/max)" on the
        // second.
        this.heroAdventRemainTime.gameObject.SetActive(true);

        // 최대치 채운뒤로는 시간 제한은 10년 뒤로 설정되어 있다. 표시할 필요는 없다. 10년 여유가 있으니.
        if (this.heroAdventcloseTime.Year >= UserDataManager.Instance().Now.Year + 10)
            this.heroAdventRemainTime.text = string.Format("{0}/{1}", UserDataManager.Instance().userinfo.adventCost, Constants.MAX_ADVENT_COST);
        else
            this.heroAdventRemainTime.text = string.Format("{0}\n({1}/{2})", UtilFunctions.MakeRemainTimeStr(WORLD_TYPE.ADVENT, this.heroAdventcloseTime),
                UserDataManager.Instance().userinfo.adventCost, Constants.MAX_ADVENT_COST);

        this.heroAdventRemainTime.enabled = true;
    }

    // 길드 레이드 정보
    protected void UpdateGuildRaidRemainCost()
    {
        // myRaidCost is treated as attempts used out of 3. The label hides once 3 are used, and
        // otherwise shows the remaining count, so 1 used gives "(2/3)" under the countdown to
        // myRaidCloseDate.
        int remainCount = UserDataManager.Instance().myRaidCost;

        this.remainGuildRaidCost.gameObject.SetActive(remainCount < 3);
        this.remainGuildRaidCost.text = string.Format("{0}\n({1}/{2})", UtilFunctions.MakeRemainTimeStr(WORLD_TYPE.GUILDRAID, UserDataManager.Instance().myRaidCloseDate), 3 - remainCount, 3);
        this.remainGuildRaidCost.enabled = true;

    }

    // 길드 전쟁 정보
    protected void UpdateGuildWarRemainCost()
    {
        // Today's guild war attack count out of a fixed 2 per day. The label hides at 2 attacks,
        // and 0 attacks gives "(2/2)" under the time until RemainingTimeForGuildArenaOffence.
        int remainCount = UserDataManager.Instance().userinfo.myGuildWarTodayAttackCount;

        this.remainGuildWarCost.gameObject.SetActive(remainCount < 2);
        this.remainGuildWarCost.text = string.Format("{0}\n({1}/{2})", 
                UtilFunctions.MakeRemainTimeStr(WORLD_TYPE.GUILDARENA, UserDataManager.Instance().RemainingTimeForGuildArenaOffence), 2 - remainCount, 2);
        this.remainGuildWarCost.enabled = true;
    }

    // 월드 보스 정보
    protected void UpdateWorldBossRemainCost()
    {
        // Same scheme as guild war with a cap of 2. MyWorldBossCost 1 shows "(1/2)" under the
        // countdown to NextWorldBossDay, and the label hides at 2.
        int remainCount = UserDataManager.Instance().MyWorldBossCost;

        this.remainWorldBossCost.gameObject.SetActive(remainCount < 2);
        this.remainWorldBossCost.text = string.Format("{0}\n({1}/{2})",
            UtilFunctions.MakeRemainTimeStr(WORLD_TYPE.WORLDBOSS, UserDataManager.Instance().NextWorldBossDay), 
            2 - remainCount, 2);
        this.remainWorldBossCost.enabled = true;
    }

    // 크리스탈 1, 2 정보
    protected void UpdateCashBonusRemainDays()
    {
        // Fills the single set of FM objects from two products. MONTHLY is used first; MONTHLY_2
        // takes over only when MONTHLY is missing, expired or already claimed today. The method
        // returns without touching any object while userinfo is null.
        bool bTrue = true;
        UserInfo userInfo = UserDataManager.Instance().userinfo;
        if (userInfo == null)
            return;

        DailyBonusInfo cash1BonusInfo = null;
        // TryGetValue leaves the info null when the product is absent, which the checks below
        // treat the same as expired.
        UserDataManager.Instance().dailyBonusInformation.TryGetValue(CProductData.PRODUCT_TYPE.MONTHLY, out cash1BonusInfo);

        DailyBonusInfo cash2BonusInfo = null;
        UserDataManager.Instance().dailyBonusInformation.TryGetValue(CProductData.PRODUCT_TYPE.MONTHLY_2, out cash2BonusInfo);

        bool isExpired = false;
        bool isReceved = false;

        if (cash1BonusInfo == null || cash1BonusInfo.BONUS_EXPIRED)
        {
            isExpired = true;

            this.FMPackageObject.SetActive(true);
            this.FMRemainObject.SetActive(false);
            this.FMRecievedObject.SetActive(false);
        }
        else
        {
            isExpired = false;

            this.FMPackageObject.SetActive(false);
            
            // The Remain and Recieved objects are set as opposites, so exactly one of them is
            // visible while this product is running.
            isReceved = cash1BonusInfo.BONUS_RECIEVED == bTrue;
            this.FMRemainObject.SetActive(!isReceved);
            this.FMRecievedObject.SetActive(isReceved);

            string timeStr = string.Format(Localization.Get("Text_CashBonusRemainDay"), cash1BonusInfo.BONUS_REMAIN_DAY);
            this.FMRemainTime.text = timeStr;

            // The Recieved object carries its own copy of the remaining-days text in a label under
            // a child named Frame; if no such child or label is found, that copy is skipped.
            if (this.FMRecievedObject.activeSelf)
            {
                GameObject goFrame = UtilFunctions.FindChild(this.FMRecievedObject, "Frame", true);
                if (goFrame != null)
                {
                    UILabel remainLabel = goFrame.GetComponentInChildren<UILabel>();
                    if (remainLabel != null)
                    {
                        remainLabel.text = timeStr;
                    }
                }
            }
        }

        // An unclaimed MONTHLY bonus takes priority, so MONTHLY_2 is looked at only when the first
        // product is expired or its bonus was already received.
        if (isExpired || isReceved)
        {
            // When MONTHLY was already claimed and MONTHLY_2 is missing or expired, the claimed
            // state from MONTHLY stays on screen; the buy prompt returns only if both products are
            // missing or expired.
            if (cash2BonusInfo == null || cash2BonusInfo.BONUS_EXPIRED)
            {
                if (!isReceved)
                {
                    this.FMPackageObject.SetActive(true);
                    this.FMRemainObject.SetActive(false);
                    this.FMRecievedObject.SetActive(false);
                }
            }
            else
            {
                this.FMPackageObject.SetActive(false);

                // This overwrites isReceved with MONTHLY_2's state, so an unclaimed MONTHLY_2
                // shows the Remain object even if MONTHLY was already claimed.
                isReceved = cash2BonusInfo.BONUS_RECIEVED == bTrue;
                this.FMRemainObject.SetActive(!isReceved);
                this.FMRecievedObject.SetActive(isReceved);

                string timeStr = string.Format(Localization.Get("Text_CashBonusRemainDay"), cash2BonusInfo.BONUS_REMAIN_DAY);
                this.FMRemainTime.text = timeStr;

                if (this.FMRecievedObject.activeSelf)
                {
                    GameObject goFrame = UtilFunctions.FindChild(this.FMRecievedObject, "Frame", true);
                    if (goFrame != null)
                    {
                        UILabel remainLabel = goFrame.GetComponentInChildren<UILabel>();
                        if (remainLabel != null)
                        {
                            remainLabel.text = timeStr;
                        }
                    }
                }
            }
        }
    }

    // 크리스탈 키 정보
    protected void UpdateKeyBonusRemainDays()
    {
        // Handles the key bonus the same way as the first crystal product, with no second product
        // to fall back on, and returns early while userinfo is null.
        bool bTrue = true;
        UserInfo userInfo = UserDataManager.Instance().userinfo;
        if (userInfo == null)
            return;

        DailyBonusInfo keyBonusInfo = null;
        UserDataManager.Instance().dailyBonusInformation.TryGetValue(CProductData.PRODUCT_TYPE.MONTHLYKEY, out keyBonusInfo);

        // A missing or expired key bonus shows only the buy prompt and hides both status objects.
        if (keyBonusInfo == null || keyBonusInfo.BONUS_EXPIRED)
        {
            this.KBPackageObject.SetActive(true);
            this.KBRemainObject.SetActive(false);
            this.KBRecievedObject.SetActive(false);
        }
        else
        {
            this.KBPackageObject.SetActive(false);
            this.KBRemainObject.SetActive(!keyBonusInfo.BONUS_RECIEVED);
            this.KBRecievedObject.SetActive(keyBonusInfo.BONUS_RECIEVED == bTrue);

            string timeStr = string.Format(Localization.Get("Text_CashBonusRemainDay"), keyBonusInfo.BONUS_REMAIN_DAY);
            this.KBRemainTime.text = timeStr;

            if (this.KBRecievedObject.activeSelf)
            {
                GameObject goFrame = UtilFunctions.FindChild(this.KBRecievedObject, "Frame", true);
                if (goFrame != null)
                {
                    UILabel remainLabel = goFrame.GetComponentInChildren<UILabel>();
                    if (remainLabel != null)
                    {
                        remainLabel.text = timeStr;
                    }
                }
            }
        }
    }



    // sort containers in top
    protected void TopContainerSort()
    {
        // Lays out the guerilla and hero advent entries horizontally. When both are active they
        // sit at x -90 and x 90, a single active one is centred at 0, and when neither is active
        // nothing moves. Only x is changed.
        if (GuerilaObject.activeSelf && HeroAdventObject.activeSelf)
        {
            Vector3 guerillaPos = GuerilaObject.transform.localPosition;
            guerillaPos.x = -90f;
            GuerilaObject.transform.localPosition = guerillaPos;

            Vector3 heroAdventPos = HeroAdventObject.transform.localPosition;
            heroAdventPos.x = 90f;
            HeroAdventObject.transform.localPosition = heroAdventPos;
        }
        else if (GuerilaObject.activeSelf)
        {
            Vector3 guerillaPos = GuerilaObject.transform.localPosition;
            guerillaPos.x = 0f;
            GuerilaObject.transform.localPosition = guerillaPos;
        }
        else if (HeroAdventObject.activeSelf)
        {
            Vector3 heroAdventPos = HeroAdventObject.transform.localPosition;
            heroAdventPos.x = 0f;
            HeroAdventObject.transform.localPosition = heroAdventPos;
        }
    }

    /// <attendace>

    public Dictionary<CProductData.PRODUCT_TYPE, AttendancePackageMiddleMenuButton> AttendancePacakge
    {
        // Exposes the live dictionary itself, so callers see and can change the same map this
        // class reconciles on every frame.
        get { return this.attendancePacakgeButtons; }
    }

    /// <summary>
    /// Reconciles one button per product in attendancePackageInformation. Products with a status
    /// entry in attendanceProductsInformation keep a button while their bonus is still owed. The
    /// others get a button only inside their sale window and only while the server does not mark
    /// them as unbuyable.
    /// </summary>
    protected void UpdateAttendancePackages() 
    {
        UserDataManager userData = UserDataManager.Instance();

        bool isChanged = false;

        var nowTime = UserDataManager.Instance().Now;

        foreach (KeyValuePair<CProductData.PRODUCT_TYPE, AttendancePackageInformation> pair in userData.attendancePackageInformation)
        {
            var productType = pair.Key;
            AttendancePackageMiddleMenuButton button = null;

            attendancePacakgeButtons.TryGetValue(productType, out button);

            AttendanceProductStatusInfo status;
            // A status entry here means the product has an owned bonus record, so this branch
            // judges by bonus expiry and received level rather than by the sale dates.
            if (userData.attendanceProductsInformation.TryGetValue(productType, out status))
            {
                var attendanceDatas = GameDataTable.Instance().GetAttendancePackageDatas(productType);
                // maxLevel is the count of attendance package rows for this product, so a
                // last_receive_level below it counts as still owed here. Together with the
                // same-day check, the button stays only while now is before bonus_expire.
                int maxLevel = attendanceDatas.Count;
                if (UserDataManager.Instance().Now < status.bonus_expire &&
                    (status.last_receive_level < maxLevel || status.last_receive_date.Date == userData.Now.Date))
                {
                    // 보상 마지막 레벨을 아직 받지 못했거나 오늘 레벨업했지만 수령하지 않음

                    CProductData[] productData = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);
                    // When the owned product no longer exists in the PACKAGE table, an existing
                    // button is removed and destroyed and the loop moves on to the next product.
                    var data = productData.FirstOrDefault(product => product.productType == productType);

                    if (data == null && button != null)
                    {
                        this.attendancePacakgeButtons.Remove(productType);
                        GameObject.Destroy(button.gameObject);
                        
                        continue;
                    }

                    if (button == null)
                    {
                        // 버튼 새로 생성

                        GameObject buttonInstance = UtilFunctions.MakeClone(this.AttendancePackageBase, false);
                        buttonInstance.SetActive(true);

                        var buttonComponent = buttonInstance.GetComponent<AttendancePackageMiddleMenuButton>();
                        buttonComponent.Initialize(data, true);

                        // Existing buttons in this branch are re-initialized with true only while
                        // IsPurchased is false, so a button already in the purchased state is left
                        // alone on later frames.
                        this.attendancePacakgeButtons.Add(productType, buttonComponent);

                        isChanged = true;
                    }
                    else if (!button.IsPurchased)
                    {
                        // 기존 버튼 갱신
                        button.Initialize(data, true);
                    }
                }
                else if (button != null)
                {
                    // 보상팩 제거

                    this.attendancePacakgeButtons.Remove(productType);
                    GameObject.Destroy(button.gameObject);

                    isChanged = true;
                }
            }
            else
            {
                // When the server marks the product as not buyable, its sale button is removed,
                // and the product is skipped even if the sale window is still open.
                BuyGoodsInfo buyInfo;
                if (userData.limitedGoodsInformation != null &&
                    userData.limitedGoodsInformation.TryGetValue(productType, out buyInfo) && !buyInfo.buy_enable)
                {
                    if (button != null)
                    {
                        this.attendancePacakgeButtons.Remove(productType);
                        GameObject.Destroy(button.gameObject);

                        isChanged = true;
                    }

                    continue;
                }

                AttendancePackageInformation info = pair.Value;
                // The sale window includes opendate and excludes closedate. For example, a button
                // opened at 10:00 and closing at 18:00 disappears on the first refresh at 18:00.
                if (nowTime >= info.opendate && nowTime < info.closedate)
                {
                    // 보상팩 생성

                    CProductData[] productData = GameDataTable.Instance().GetProductDatas(CProductData.SHOP_TYPE.PACKAGE);
                    var data = productData.FirstOrDefault(product => product.productType == productType);

                    if (button == null)
                    {
                        // 버튼 새로 생성

                        GameObject buttonInstance = UtilFunctions.MakeClone(this.AttendancePackageBase, false);
                        buttonInstance.SetActive(true);
                        
                        var buttonComponent = buttonInstance.GetComponent<AttendancePackageMiddleMenuButton>();
                        // Sale buttons are initialized with false, and an existing sale button is
                        // re-initialized only when it reports IsPurchased, which switches it back
                        // to this state.
                        buttonComponent.Initialize(data, false);

                        this.attendancePacakgeButtons.Add(productType, buttonComponent);

                        isChanged = true;
                    }
                    else if (button.IsPurchased)
                    {
                        // 기존 버튼 갱신
                        button.Initialize(data, false);
                    }
                }
                else if (button != null)
                {
                    this.attendancePacakgeButtons.Remove(productType);
                    GameObject.Destroy(button.gameObject);

                    isChanged = true;
                }
            }

            // This is assigned inside the loop with the running flag, so once any product adds or
            // removes a button the grid is flagged; iterations that end in continue skip this
            // assignment.
            AttendancePacakgeGrid.repositionNow = isChanged;
        }
    }

    /// </attendace>

    #region action
    // container tween animation 
    public void OnTweenContainer(GameObject container)
    {
        // Toggles the container. If it sits at the tween's start position it plays forward,
        // otherwise it plays in reverse, so repeated clicks open and close it.
        this.tween.enabled = true;

        if (this.tween.from == container.transform.localPosition)
            this.tween.PlayForward();
        else
            this.tween.PlayReverse();
    }

    // open guerilla dungeon
    public void OnGuerillaDungeon()
    {
        // Every navigation handler fetches the WorldMapScript when clicked and does nothing if
        // none is found.
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript != null)
            worldMapScript.OpenGuerillaDungeon();
    }

    // open heroadvent
    public void OnHeroAdventDungeon()
    {
        string tooltip = string.Empty;
        // While the tutorial lock is active, a click only shows the lock tooltip at the entry's
        // position and never opens the dungeon.
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HEROADVENT, out tooltip))
        {
            UtilFunctions.CreateTooltipBox(this.HeroAdventObject.transform.position, tooltip);
            return;
        }

        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript != null)
            worldMapScript.OpenHeroAdventDungeon();
    }

    // open guild raid
    public void OnGuildRaid()
    {
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript != null)
            worldMapScript.OpenGuildRaid();
    }

    // open guild war
    public void OnGuildWar()
    {
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript != null)
        {
            // The guild screen is opened first and the guild war screen after it.
            worldMapScript.OpenGuild();
            worldMapScript.OpenGuildWar(false);
        }
    }

    // 출석부
    public void OnAttendance()
    {
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript != null)
            worldMapScript.OpenAttendance();
    }

    // 공지
    public void OnNotice()
    {
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript != null)
            worldMapScript.OpenNotice();
    }

    // 경험치 버프 클릭 시 오픈 (크리스탈 상점으로 이동)
    public void OnEXPBuff()
    {
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript != null)
            worldMapScript.OpenCrystalShop(CrystalShopScript.OpendCondition.Worldmap_TopBtnFrom, CrystalShopScript.OpenPageType.GOLD);
    }

    public void OnETC()
    {
        
    }

    // 이벤트 클릭 시 오픈
    public void OnEvent()
    {
        StartCoroutine(OnEventIE());
    }

    public IEnumerator OnEventIE()
    {
        // Waits until the download file list check finishes before opening the event at index 0,
        // so the event view is opened only after that check has completed.
        yield return StartCoroutine(GameDataTable.Instance().CheckDownloadFileList());

        EventUtility.ActivateFrontEventOpen(0);
    }

    public void OnEvent2()
    {
        // Opens the second event's URL in a web view, using the same UserDataManager data that
        // controls whether eventUrlBtn2 is visible.
        string url = UserDataManager.Instance().EVENT_URL2;
        UtilFunctions.OpenWebView(url, Localization.Get("Text_Webview_Event"));
    }

    public void OnEvent3()
    {
        var worldMapScript = UtilFunctions.GetWorldMapScript();
        // Uses Unity's overloaded bool conversion, so a destroyed WorldMapScript counts as missing
        // just like null.
        if (!worldMapScript)
            return;

        worldMapScript.OpenFestival(false);
    }

    public void OnEvent4(UILabel label)
    {
    }

    // 웹뷰 오픈을 위한 카페 URL 클릭 시
    public void OnCafe()
    {
        // The cafe URL comes from AssetBundleManager rather than UserDataManager and opens in the
        // in-app web view.
        string url = AssetBundleManager.Instance().cafeUrl;
        UtilFunctions.OpenWebView(url, Localization.Get("Text_WebView_Cafe"));
    }

    // 월간 크리스탈 1 정보 보기
    public void OnFixedMonthlyPurchase()
    {
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript != null)
            worldMapScript.OpenCrystalShop(CrystalShopScript.OpendCondition.Worldmap_TopBtnFrom, CrystalShopScript.OpenPageType.PACKAGE);
    }

    // 월간 크리스탈 1 수령
    public void OnFixedMonthlyReceive()
    {
        // The component itself hosts the coroutine, so stopping or disabling this object also
        // stops the claim flow.
        StartCoroutine(FixedMonthlyRecieveProcess(this));
    }

    // 월간 크리스탈 1 수령 처리 부분 정적 함수
    public static IEnumerator FixedMonthlyRecieveProcess(MonoBehaviour obj)
    {
        // Static and host-agnostic so any MonoBehaviour can run the claim flow; the network
        // loading indicator is created before the request and dismissed once it returns.
        GameObject loading = UtilFunctions.GetLoadingProgress(LOADING_TYPE.NETWORK);

        bool bSuccess = false;
        int recieved_cash = 0;

        DailyBonusInfo cash1_bonus_info = null;
        UserDataManager.Instance().dailyBonusInformation.TryGetValue(CProductData.PRODUCT_TYPE.MONTHLY, out cash1_bonus_info);

        DailyBonusInfo cash2_bonus_info = null;
        UserDataManager.Instance().dailyBonusInformation.TryGetValue(CProductData.PRODUCT_TYPE.MONTHLY_2, out cash2_bonus_info);

        var productType = CProductData.PRODUCT_TYPE.NONE;

        // Uses the same priority as UpdateCashBonusRemainDays. MONTHLY is claimed while it is
        // active and unclaimed; in every other case the request goes out for MONTHLY_2.
        if (cash1_bonus_info != null && !cash1_bonus_info.BONUS_EXPIRED && !cash1_bonus_info.BONUS_RECIEVED)
            productType = CProductData.PRODUCT_TYPE.MONTHLY;
        else
            productType = CProductData.PRODUCT_TYPE.MONTHLY_2;

        // The callback writes into the locals above, and they are read only after the yield, once
        // the request coroutine has finished.
        yield return obj.StartCoroutine(UserDataManager.Instance().GetDailyBonusInfo(productType, (success, cash) =>
        {
            bSuccess = success;
            recieved_cash = cash;
        }));


        // The loading indicator is dismissed before the popup appears, and the popup with the
        // received amount is shown only when the claim succeeded.
        loading.SendMessage("SetDestroy");

        if (bSuccess)
        {
            // 수령 완료했다는 팝업
            yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_RecieveCashBonus"), recieved_cash), _ => { });
        }

        // A second loading indicator covers the limited goods reload, which runs whether or not
        // the claim succeeded so package states stay current.
        loading = UtilFunctions.GetLoadingProgress(LOADING_TYPE.NETWORK);

        // 상품 상태 갱신!!
        yield return obj.StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());

        loading.SendMessage("SetDestroy");
    }

    // 월간 크리스탈 키 수령
    public void OnFixedMonthlyKeyReceive()
    {
        StartCoroutine(FixedMonthlyKeyRecieveProcess(this));
    }

    // 월간 크리스탈 키 수령 처리 부분 정적 함수
    public static IEnumerator FixedMonthlyKeyRecieveProcess(MonoBehaviour obj)
    {
        GameObject loading = UtilFunctions.GetLoadingProgress(LOADING_TYPE.NETWORK);

        bool bSuccess = false;
        int recieved_key = 0;
        // Only MONTHLY_KEY is claimed here; there is no second product to choose between, unlike
        // the crystal claim above.
        yield return obj.StartCoroutine(UserDataManager.Instance().GetDailyBonusInfo(CProductData.PRODUCT_TYPE.MONTHLYKEY, (success, key) =>
        {
            bSuccess = success;
            recieved_key = key;
        }));


        loading.SendMessage("SetDestroy");

        if (bSuccess)
        {
            // 수령 완료했다는 팝업
            yield return MessageBox.ShowOk(string.Format(Localization.Get("Text_RecieveKeyBonus"), recieved_key), _ => { });
        }

        loading = UtilFunctions.GetLoadingProgress(LOADING_TYPE.NETWORK);

        // 상품 상태 갱신!!
        yield return obj.StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());

        loading.SendMessage("SetDestroy");
    }

    public void OnSpeedGrowthPackage()
    {
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript != null)
            worldMapScript.OpenCrystalShop(CrystalShopScript.OpendCondition.Worldmap_TopBtnFrom, CrystalShopScript.OpenPageType.ITEM);
    }

    #region arena_two
    public void OnArenaTwoButton()
    {
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        // Opens party selection for arena two with fixed arguments 1, 1 and EASY, and hands over
        // enterArenaTwoBattle to be called with the chosen party.
        if (worldMapScript != null)
            worldMapScript.OpenBattleParty(WORLD_TYPE.ARENATWO, 1, 1, DUNGEON_DIFFICULTY.EASY, enterArenaTwoBattle);
    }
    //아레나2 전투 입장
    protected void enterArenaTwoBattle(Party enterParty)
    {
        // A null party starts no battle.
        if (enterParty == null)
            return;

        StartCoroutine(UtilFunctions.BattleProcess(enterParty));
    }
    #endregion

    // 월드보스
    public void OnWorldBoss()
    {
        string tooltip = string.Empty;
        // Same lock check as hero advent; when locked, the tooltip is anchored at the world boss
        // sprite's position and nothing opens.
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.WROLD_BOSS, out tooltip))
        {
            UtilFunctions.CreateTooltipBox(this.worldBossSprite.gameObject.transform.position, tooltip);
            return;
        }

        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript != null)
            worldMapScript.OpenWorldBoss();
    }

    #endregion // action
    #endregion // Functions
} // end class
