/*
 * Drives one slot widget that shows a hero, a monster, a friend's or guild member's leader, or a
 * scenario hero, with its level text, star bars, job and element markers, soul-stone icon and
 * status overlays. Each Initialize overload and InitializeMob ends in Initialize(BaseInformation).
 * That method snapshots the data into HeroSlotData, skips the rebuild when nothing changed, hides
 * every marker through Resetmarkers and then switches on only the ones that apply. Friend, guild
 * and scenario state lives in FRIEND_INFO, GUILDMEMBER_INFO and the runtime type of currentInfo,
 * and Update re-reads it every frame so countdown labels and a still-loading portrait stay
 * current. OpenInfo and OnHeroPopup build a detail popup from GetCharacterInformation and report
 * it to the receiver set by SetHeroPopupEvent.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
public class HeroSlot : SlotBase
{
	// 마스터 스타레벨, 또는 초월한 수에 따라서 다르게 뿌려줄 데이터
	protected struct HeroSlotData
	{
		public int vnum;
		public int level;
		public int star;
		public int transLevel;
		public string name;
		public string face;

		/// <summary>
		/// A null info yields zeros and empty strings, while a default struct holds null strings.
		/// So on a fresh slot the first Initialize(null) does not match the default slotData and
		/// still runs; a second Initialize(null) returns early.
		/// </summary>
		public HeroSlotData(CharacterInformation charInfo)
		{
			if (charInfo == null)
			{
				this.vnum = 0;
				this.level = 0;
				this.star = 0;
				this.transLevel = 0;
				this.name = string.Empty;
				this.face = string.Empty;

				return;
			}

			this.vnum = charInfo.vnum;
			this.level = charInfo.level;
			this.star = charInfo.star_rate;
			this.transLevel = charInfo.trans_level;
			this.name = charInfo.proto.Name;
			this.face = charInfo.FACE;
		}

		/// <summary>
		/// Hashing and Equals keep the ValueType defaults; only the operators below compare the six
		/// fields one by one.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public static bool operator == (HeroSlotData a, HeroSlotData b)
		{
			return (a.vnum == b.vnum && a.level == b.level && a.star == b.star && a.transLevel == b.transLevel && a.name == b.name && a.face == b.face);
		}

		public static bool operator != (HeroSlotData a, HeroSlotData b)
		{
			return !(a == b);
		}
	}

	public delegate void CLICK_DELEGATE(HeroSlot slot);

	public UILabel lvLabel;
	public	UILabel	transcendenceLabel;
	public	UILabel	limitbreakLevelLabel;	// 각성(한계돌파) 레벨
	public	UISprite limitbreakLevelSpr;
	public	string	LevelPrefix = "LV. ";	// 레벨 앞에 붙일 문자
	public UISprite	typeMelee;
	public UISprite	typeHealer;
	public UISprite	typeRange;
	public UISprite	typeSupport;
	public UISprite	typeTanker;
	public UISprite attrFire;
	public UISprite attrWater;
	public UISprite attrForest;
	public UISprite attrLight;
	public UISprite attrDark;
	public UnityEngine.GameObject arenaDeckIcon;
	public UnityEngine.GameObject heroLockIcon;
	public UnityEngine.GameObject representIcon;
	/// <summary>
	/// When InitializeMob sets this, the popup receives the monster's used skill levels; otherwise
	/// it receives null.
	/// </summary>
	protected bool bShowSkillLevel = false;

	public bool	bLessStarMarkerTurnOn = false;
	public UISprite	starSprite;
	public UISprite awakenStarSprite;
	public UISprite	awakenTwoLevelStar;
	public UnityEngine.GameObject newSprite;
	public UnityEngine.GameObject lockSprite;
	public UnityEngine.GameObject disableSprite;
	public UILabel disableReason;
	public UnityEngine.GameObject bannedSprite;
	public UnityEngine.GameObject	leaderMarker;
	public bool NoMaxLevel = false;
	/// <summary>
	/// Passed to the popup as its skill flag. It is set by the vnum overload, and by InitializeMob
	/// to true only for bosses and elites.
	/// </summary>
	protected bool	bShowSkill = true;
	/// <summary>
	/// Keeps guild leaders enabled even when GUILDMEMBER_INFO.CAN_USE is false. UpdateFriendInfo
	/// reads it every frame.
	/// </summary>
	protected bool	bGuildMemberAlwaysUse = false;
	/// <summary>
	/// In SetStarMarker this adds 12 to any star value of 6 or less, and it is passed to the popup.
	/// InitializeMob sets it for bosses and elites but never clears it for other monsters.
	/// </summary>
	protected bool	bForceAwaken = false;

	public UILabel bossText;
	public UILabel eliteText;
	public UILabel needStoneAmount;
	public UISprite redStone;
	public UISprite blueStone;
	public UISprite greenStone;
	public UISprite lightStone;
	public UISprite darkStone;
	public UnityEngine.GameObject heroPopupPrefab;

	/// <summary>
	/// The info last passed to Initialize. Null means an empty slot, and its runtime type decides
	/// the scenario state.
	/// </summary>
	protected CharacterInformation currentInfo;
	/// <summary>
	/// Set only by InitializeMob and cleared neither by Initialize nor by SetEmpty. Boss and elite
	/// markers and the monster branch of the popup therefore stay in effect for later calls on the
	/// same slot.
	/// </summary>
	protected SMonsterInfo mobInfo = null;
	protected CLICK_DELEGATE evt_func;
	protected bool bMob = false;
	protected bool OtherUserHeor = false;
	/// <summary>
	/// Paired with currentInfo for the early-return check in Initialize.
	/// </summary>
	protected HeroSlotData slotData;
	protected CharacterStatInfo characterStat;
	public override bool isEmpty
	{
		// A slot with no info counts as empty whatever the base class reports.
		get { return (currentInfo == null) ? true : base.isEmpty; }
	}

	public bool IS_OTHERUSERHERO
	{
		get{ return OtherUserHeor; }
		set{
			OtherUserHeor = value;
		}
	}

	public	bool IS_FRIEND
	{
		// True only when FRIEND_INFO is set and is not a GuildMemberInformation; guild members go
		// through GUILDMEMBER_INFO instead.
		get
		{
			if (FRIEND_INFO == null)
				return false;
			else
			{
				if (FRIEND_INFO is GuildMemberInformation)
					return false;
				else
					return (FRIEND_INFO != null && FRIEND_INFO is FriendInformation) ? true : false;
			}
		}
	}

	public long FRIEND_GUID
	{
		// Yields 0 when the slot is not a friend; GetCharacterInformation uses it as a key only
		// inside its friend branch.
		get { return (IS_FRIEND) ? FRIEND_INFO.nfguid : 0L; }
	}

	public FriendInformation FRIEND_INFO { get; set; }

	public GameObject friendInfoContainer;
	public UILabel friendName;
	public UILabel friendUseRemainTime;
	public UISprite friendMarker;
	public GameObject scenarioInfoContainer;
	public UILabel scenarioUseRemainTime;

	public bool IS_GUILD
	{
		get
		{
			return (GUILDMEMBER_INFO != null) ? true : false;
		}
	}

	public long GUILDMEMBER_GUID { get { return (IS_GUILD) ? GUILDMEMBER_INFO.nfguid : 0L; } }

	public GuildMemberInformation GUILDMEMBER_INFO { get; set; }

	public bool IS_LOCK
	{
		// Reads the lock state from the lock sprite's active flag, which SetLock sets. Without a
		// lockSprite the slot never counts as locked.
		get { return (lockSprite != null) ? (lockSprite.activeSelf == true) : false; }
	}

	public bool IS_SCENARIO
	{
		get { return (currentInfo == null) ? false : currentInfo is CharacterInformationScenario; }
	}

	public void SetFriendName(string name)
	{
		if (friendName != null)
			friendName.text = name;
	}

    public void SetFriendRemainTime(DateTime nextUsableDate)
    {
        if (friendUseRemainTime != null)
        {
            // Remaining ticks against UserDataManager's Now. Zero or less hides the label, so a
            // friend who is already usable shows no countdown.
            long remainTime = nextUsableDate.Ticks - UserDataManager.Instance().Now.Ticks;

            if (remainTime <= 0)
            {
                friendUseRemainTime.gameObject.SetActive(false);
                return;
            }

            TimeSpan ts = new TimeSpan(remainTime);
            // Whole days fold into hours so the text never wraps at 24. For example, 1 day, 3
            // hours and 20 minutes gives 27 and 20; seconds are dropped.
            int hours = ts.Days * 24 + ts.Hours;
            int minutes = ts.Minutes;

            friendUseRemainTime.gameObject.SetActive(true);
            friendUseRemainTime.text = string.Format(Localization.Get("Text_FriendUseRemainTime"), hours, minutes); 
        }
    }

    public GameObject friendIcon;

	public void SetFriendOrScenarioIcon(bool bVisible)
	{
		if (friendIcon != null)
			friendIcon.SetActive(bVisible);
	}

	public void SetFriendMarker(bool bVisible)
	{
		if (friendMarker != null)
			friendMarker.gameObject.SetActive(bVisible);
	}

	/// <summary>
	/// Runs from Initialize and from Update on every frame. The countdown therefore ticks down
	/// live, and a guild slot's disabled state is recomputed each frame, overriding any SetDisable
	/// call made elsewhere.
	/// </summary>
	protected void UpdateFriendInfo()
	{
		if (IS_FRIEND == true)
		{
			if (FRIEND_INFO != null)
			{
				SetFriendName(FRIEND_INFO.name);
				SetFriendRemainTime(FRIEND_INFO.nextFriendUsableDate);
				SetFriendMarker(true);
			}
		}
		else if (IS_GUILD == true)
		{
			if (GUILDMEMBER_INFO != null)
			{
				SetFriendName(GUILDMEMBER_INFO.name);

				if (friendUseRemainTime != null && friendUseRemainTime != null)
				{
					friendUseRemainTime.gameObject.SetActive(false);
				}

				// Disabled when the member can't be used right now, unless
				// SetAlwaysAvailUseForGuild turned this check off.
				if (false == GUILDMEMBER_INFO.CAN_USE && false == bGuildMemberAlwaysUse)
				{
					SetDisable(true);
				}
				else
				{
					SetDisable(false);
				}

				SetFriendMarker(true);
			}
		}
		else if (IS_SCENARIO == true)
		{
			SetFriendMarker(true);
		}
		else
		{
			// For plain heroes, the friend container is hidden here on every frame.
			if (friendInfoContainer != null)
				friendInfoContainer.SetActive(false);

			SetFriendMarker(false);
		}
	}

	public void UpdateScenarioInfo()
	{
		// Also called every frame from Update; slots that are not scenario slots hide the scenario
		// container.
		CharacterInformationScenario charInfoScenario = currentInfo as CharacterInformationScenario;

		if (charInfoScenario == null)
		{
			if (scenarioInfoContainer != null)
				scenarioInfoContainer.SetActive(false);
			return;
		}

		if (scenarioInfoContainer != null)
		{
			scenarioInfoContainer.SetActive(true);

			if (scenarioUseRemainTime != null)
			{
				DateTime nextUseDate = charInfoScenario.NextUseTime;
				long remainTime = nextUseDate.Ticks - UserDataManager.Instance().Now.Ticks;

				// Unlike the friend countdown, exactly zero still shows, as 0 hours and 0 minutes.
				// Only a time in the past hides the label, and the container stays visible.
				if (remainTime < 0)
				{
					scenarioUseRemainTime.gameObject.SetActive(false);
					return;
				}

				TimeSpan ts = new TimeSpan(remainTime);
				int hours = ts.Days * 24 + ts.Hours;
				int minutes = ts.Minutes;

				scenarioUseRemainTime.gameObject.SetActive(true);
				scenarioUseRemainTime.text = string.Format(Localization.Get("Text_FriendUseRemainTime"), hours, minutes);
			}
		}
	}
	
	public void Initialize(FriendInformation fi)
	{
		// The info is stored before the inner Initialize call. That call keeps it only if
		// leaderInfo is a CharacterInformationFriend and otherwise clears both fields again. A
		// null fi ends up in the else branch and empties the slot.
		if (fi is GuildMemberInformation)
		{
			this.GUILDMEMBER_INFO = fi as GuildMemberInformation;
			this.Initialize(GUILDMEMBER_INFO != null ? this.GUILDMEMBER_INFO.leaderInfo : null);
		}
		else
		{
			this.FRIEND_INFO = fi;
			this.Initialize(FRIEND_INFO != null ? this.FRIEND_INFO.leaderInfo : null);
		}
	}

	public void Initialize_OtherUserHero(BaseInformation arg)
	{
		// Marks the hero as another user's before the rebuild. This keeps the leader marker off
		// and makes GetCharacterInformation return the passed info instead of the own roster
		// entry. No other method shown resets the flag.
		this.IS_OTHERUSERHERO = true;
		this.Initialize(arg);
	}

	public override void Initialize(BaseInformation arg)
	{
        // The explicit cast throws for a BaseInformation that isn't a CharacterInformation; null
        // passes through and empties the slot.
        CharacterInformation newInfo = (CharacterInformation)arg;
		HeroSlotData newData = new HeroSlotData(newInfo);

		// Returns only when both the reference and the snapshot match, so the same object with a
		// changed level or star count is still redrawn.
		if (newInfo == currentInfo && slotData == newData)
			return;

		// Every real rebuild clears the popup receiver, so SetHeroPopupEvent has to be called
		// after Initialize.
		this.eventReceiver = null;

		// Only friend-type infos keep the friend or guild info that Initialize(FriendInformation)
		// or the vnum overload stored beforehand.
		if ((arg is CharacterInformationFriend) == false)
		{
			this.FRIEND_INFO = null;
			this.GUILDMEMBER_INFO = null;
		}

		// Everything is hidden first, and the code below only switches on what applies. Stale job,
		// element, stone or star markers therefore can't survive a change of hero.
		Resetmarkers();

		currentInfo = newInfo;
		slotData = newData;

		// Empty slot: the same parts as in SetEmpty are hidden. Resetmarkers has already run, and
		// currentInfo and slotData now hold the null state.
		if (newInfo == null)
		{
			UID = 0;
			if (level != null) level.enabled = false;
			if (displayName != null) displayName.enabled = false;
			if (portrait != null) portrait.enabled = false;
			if (star != null) star.enabled = false;

			if (level != null) level.gameObject.SetActive(false);
			if (transcendenceLabel != null) transcendenceLabel.gameObject.SetActive(false);	// 초월 레벨
			if (limitbreakLevelLabel != null) limitbreakLevelLabel.gameObject.SetActive(false);	// 각성(한계돌파) 레벨

			SetNew(false);
			SetLeader(false);

			this.SetFriendMarker(false);
			this.FRIEND_INFO = null;
			this.GUILDMEMBER_INFO = null;
			return;
		}

		if (level != null) level.gameObject.SetActive(true);

		// UID is set before the GetCharacterInformation call below, which looks the hero up by
		// this id.
		UID = newInfo.id;
		if (displayName != null)
		{
			displayName.enabled = true;
			displayName.text = Localization.Get(newInfo.proto.NAME);
		}
		if (level != null)
		{
			level.enabled = true;
			// With LevelPrefix "LV. ", a hero at level 35 of 40 reads "LV. 35" and a hero at its
			// cap reads "LV. MAX".
			if (newInfo.LEVEL == newInfo.MAX_LEVEL)
			{
				level.text = LevelPrefix + "MAX";
			}
			else
			{
				level.text = LevelPrefix + newInfo.LEVEL;
			}

			// The gold transcendence gradient follows the resolved info. For own heroes this comes
			// from the roster in UserDataManager rather than from the passed object.
			CharacterInformation refeeCharInfo = GetCharacterInformation();
			if (refeeCharInfo.trans_level != 0)
				SetTransLevelColor();
			else
				SetBaseLevelColor();
		}

		if (star != null)
		{
			star.enabled = true;
			// 32 pixels per star, so a 5-star hero gets width 160.
			star.width = (newInfo.star_rate * 32);
		}

		// 보스 마커
		if (bossText != null)
		{
			// Boss and elite markers only light up for slots built through InitializeMob.
			if (mobInfo != null && mobInfo.monsterType == SMonsterInfo.MonsterType.Boss)
				bossText.gameObject.SetActive(true);
			else
				bossText.gameObject.SetActive(false);
		}

		// 엘리트 마커
		if (eliteText != null)
		{
			if (mobInfo != null && mobInfo.monsterType == SMonsterInfo.MonsterType.Elite)
				eliteText.gameObject.SetActive(true);
			else
				eliteText.gameObject.SetActive(false);
		}

		if (portrait != null)
		{
			// Clearing the texture first lets Update keep polling the loader until the face
			// arrives, in case it isn't cached yet.
			portrait.mainTexture = null;
			portrait.enabled = true;

			// GetFace returns null while the face isn't loaded. RequestHeroFace starts the load,
			// and Update picks up the result.
			Texture face_image = UtilFunctions.GetTextureLoader().GetFace(currentInfo.FACE);
			portrait.mainTexture = face_image;
			if (face_image == null)
			{
				UtilFunctions.GetTextureLoader().RequestHeroFace(newInfo.FACE);
			}
		}

		if (transcendenceLabel != null)
		{
			if (newInfo.trans_level != 0)
			{
				transcendenceLabel.gameObject.SetActive(true);
				transcendenceLabel.text = newInfo.trans_level.ToString();
			}
			else
			{
				transcendenceLabel.gameObject.SetActive(false);
			}
		}

		if (limitbreakLevelLabel != null)
		{
			// Limit break outranks transcendence: any level above 0 hides the transcendence label
			// and shows this one, using a different sprite at exactly 10.
			if (newInfo.trans_fusion_level > 0)
			{
				if (transcendenceLabel)
					transcendenceLabel.gameObject.SetActive(false);
				limitbreakLevelLabel.gameObject.SetActive(true);
				limitbreakLevelLabel.text = newInfo.trans_fusion_level.ToString();
				if (limitbreakLevelSpr != null)
				{
					if (newInfo.trans_fusion_level == 10)
						limitbreakLevelSpr.spriteName = "hero_transcendence_img03";
					else
						limitbreakLevelSpr.spriteName = "hero_transcendence_img02";
				}
			}
			else
			{
				limitbreakLevelLabel.gameObject.SetActive(false);
			}
		}

		if (UserDataManager.Instance().userinfo != null)
		{
			// Other users' heroes never show the leader marker. If userinfo is null, the marker
			// keeps its previous state, since Resetmarkers does not touch it.
			if(IS_OTHERUSERHERO)
			{
				SetLeader(false);
			}
			else if (UserDataManager.Instance().userinfo.leaderHeroID == newInfo.id)
								SetLeader(true);
			else
				SetLeader(false);
		}

		if (needStoneAmount != null)
		{
			// The stone icon matches the hero's element; Resetmarkers has already hidden the
			// others.
			int amount = UserDataManager.Instance().GetNeedSoulStoneCount(newInfo.vnum);
			needStoneAmount.text = amount.ToString();
			ResetSoulStoneIcon(newInfo);
		}

		ResetTypeMarker(newInfo);
		ResetPropertyMarker(newInfo);
		// Star value passed on: transcendence vnums add 12; otherwise Awaken 0 adds 0, 1 adds 6,
		// and 2 or more add 12. For example, star_rate 5 with Awaken 1 gives 11, drawn as 5 stars
		// on the first awakened bar.
		if (UtilFunctions.isTransceHeroVnum(newInfo.vnum.ToString()) == true)
		{
			SetStarMarker(newInfo.star_rate + 12);
		}
		else
		{
			SetStarMarker(newInfo.star_rate + (newInfo.proto.Awaken == 0 ? 0 : (newInfo.proto.Awaken > 2 ? 12 : newInfo.proto.Awaken*6)));
		}
		SetNew(newInfo.bNewItem);
		// Clears any earlier disabled state; UpdateFriendInfo below may set it again for guild
		// members.
		SetDisable(false);

		UpdateScenarioInfo();

		// The friend container opens only for friend-type infos, and UpdateFriendInfo then fills
		// in the name, countdown and marker.
		if (IS_FRIEND)
		{
			CharacterInformationFriend charInfoFriend = arg as CharacterInformationFriend;
			if (charInfoFriend != null)
			{
				if (friendInfoContainer != null)
					friendInfoContainer.SetActive(true);

				UpdateFriendInfo();
			}
		}
		else
		{
			this.SetFriendMarker(false);
		}

		// Guild leaders take the same path. UpdateFriendInfo then runs its guild branch, which
		// also sets the disabled state.
		if (IS_GUILD)
		{
			CharacterInformationFriend charInfoGuild = arg as CharacterInformationFriend;
			if (charInfoGuild != null)
			{
				if (friendInfoContainer != null)
					friendInfoContainer.SetActive(true);

				UpdateFriendInfo();
			}
		}
	}

	/// <summary>
	/// Initialize the specified vnum, level, star_rate, bSkill, bFriend, bScenario, bTrans, TransLevel, Cnum and LimitBreak.
	/// </summary>
	/// <param name="vnum">Vnum.</param>
	/// <param name="level">Level.</param>
	/// <param name="star_rate">Star_rate.</param>
	/// <param name="bSkill">If set to <c>true</c> b skill.</param>
	/// <param name="bFriend">If set to <c>true</c> b friend.</param>
	/// <param name="bScenario">If set to <c>true</c> b scenario.</param>
	/// <param name="bTrans">If set to <c>true</c> b trans.</param>
	/// <param name="TransLevel">Trans level.</param>
	/// <param name="Cnum">Cnum.</param>
	/// <param name="LimitBreak">Limit break.</param>
	public void Initialize( int vnum, int level, int star_rate, bool bSkill = false, bool bFriend = false, bool bScenario = false, bool bTrans = false, int TransLevel = 0, int Cnum = 0, int LimitBreak = 0)
	{
		// Builds a throwaway info from raw values, and bFriend wins over bScenario. The friend
		// variant also gets an empty FriendInformation, so IS_FRIEND is true and Initialize keeps
		// it.
		CharacterInformation info = null;

		if (bFriend == true)
		{
			info = new CharacterInformationFriend();
			FRIEND_INFO = new FriendInformation();
		}
		else if (bScenario == true)
			info = new CharacterInformationScenario();
		else
			info = new CharacterInformation();

		info.star_rate = star_rate;
		info.level = level;
		info.itemSlot1 = 0;
		info.itemSlot2 = 0;
		info.itemSlot3 = 0;
		info.vnum = vnum;
		info.trans_level = TransLevel;
		info.trans_fusion_level = LimitBreak;
		info.cnum = Cnum;

		// Skill levels come from the table's maxima; without a table row they keep their defaults.
		SSkillLevelInfo skill = GameDataTable.Instance().GetSkillSlotInfo(vnum);
		if (skill != null)
		{
			// With bTrans, the first two active skills take the transcendence level: TransLevel 3
			// puts both at 3 against their table maxima. Skill 2, passive and leader are always at
			// max.
			if (bTrans)
			{
				// 초월한 퀘스트 적이면
				info.skill_level_0 = info.trans_level;
				info.skill_max_level_0 = skill.active_max_0;

				info.skill_level_1 = info.trans_level;
				info.skill_max_level_1 = skill.active_max_1;
			}
			else
			{
				info.skill_level_0 = skill.active_max_0;
				info.skill_max_level_0 = skill.active_max_0;

				info.skill_level_1 = skill.active_max_1;
				info.skill_max_level_1 = skill.active_max_1;
			}

			info.skill_level_2 = skill.active_max_2;
			info.skill_max_level_2 = skill.active_max_2;

			info.passive_level = skill.passive_max;
			info.passive_max_level = skill.passive_max;

			info.leader_level = skill.leader_max;
			info.leader_max_level = skill.leader_max;
		}

		// Only the popup reads this later.
		this.bShowSkill = bSkill;

		this.Initialize(info);
	}

	public void SetEmpty()
	{
		// Hides the same parts as the null branch of Initialize and also resets markers. slotData
		// is left as it was, but the early return also needs currentInfo to match, so a later
		// Initialize with a hero always redraws.
		UID = 0;
		if (level != null) level.enabled = false;
		if (displayName != null) displayName.enabled = false;
		if (portrait) portrait.enabled = false;
		if (star != null) star.enabled = false;

		if (level != null) level.gameObject.SetActive(false);
		if (transcendenceLabel != null) transcendenceLabel.gameObject.SetActive(false);
		if (limitbreakLevelLabel != null) limitbreakLevelLabel.gameObject.SetActive(false);

		SetNew(false);
		SetLeader(false);

		this.SetFriendMarker(false);
		FRIEND_INFO = null;
		this.GUILDMEMBER_INFO = null;

		Resetmarkers();

		currentInfo = null;
	}

	public void SetForceAwaken(bool bForceAwaken)
	{
		this.bForceAwaken = bForceAwaken;
	}

	// 몬스터를 초기화합니다.
	public void InitializeMob(SMonsterInfo info, bool inShowSkillLevel = false)
	{
		// Requires info and its statInfo to be set. The monster's stats become a plain
		// CharacterInformation, so Initialize clears any friend or guild info.
		mobInfo = info;

		CharacterStatInfo statInfo = info.statInfo;
		CharacterInformation charInfo = new CharacterInformation();

		// Bosses and elites get the skill list and forced awakening, which lifts star values of 6
		// or less by 12.
		bShowSkill = (info.monsterType == SMonsterInfo.MonsterType.Boss || info.monsterType == SMonsterInfo.MonsterType.Elite) ? true : false;
		charInfo.star_rate = statInfo.STAR_RATE;
		charInfo.level = statInfo.LEVEL;
		charInfo.vnum = statInfo.No;

		if (info.monsterType == SMonsterInfo.MonsterType.Boss || info.monsterType == SMonsterInfo.MonsterType.Elite)
		{
			this.bForceAwaken = true;
		}
		bShowSkillLevel = inShowSkillLevel;
		bMob = true;
		this.Initialize(charInfo);
	}

	void	Update()
	{
		// Each frame, this fills in a portrait that was still loading, then refreshes friend,
		// guild and scenario state so their countdown labels stay current.
		if (portrait != null && portrait.mainTexture == null && currentInfo != null)
		{
			Texture face_image = UtilFunctions.GetTextureLoader().GetFace(currentInfo.FACE);
			portrait.mainTexture = face_image;
		}
		// 친구 정보 업데이트
		UpdateFriendInfo();
		// 시나리오 정보 업데이트
		UpdateScenarioInfo();
	}

	void	Resetmarkers()
	{
		// Hides every job, element, stone, status and star marker and clears the selection, banned
		// and disabled state. The leader and new markers are left alone.
		if (typeMelee != null)
			typeMelee.gameObject.SetActive(false);
		if (typeHealer != null)
			typeHealer.gameObject.SetActive(false);
		if (typeRange != null)
			typeRange.gameObject.SetActive(false);
		if (typeSupport != null)
			typeSupport.gameObject.SetActive(false);
		if (typeTanker != null)
			typeTanker.gameObject.SetActive(false);
		
		if (attrDark != null)
			attrDark.gameObject.SetActive(false);
		if (attrFire != null)
			attrFire.gameObject.SetActive(false);
		if (attrForest != null)
			attrForest.gameObject.SetActive(false);
		if (attrLight != null)
			attrLight.gameObject.SetActive(false);
		if (attrWater != null)
			attrWater.gameObject.SetActive(false);

		if (redStone != null)
			redStone.gameObject.SetActive(false);
		if (blueStone != null)
			blueStone.gameObject.SetActive(false);
		if (greenStone != null)
			greenStone.gameObject.SetActive(false);
		if (lightStone != null)
			lightStone.gameObject.SetActive(false);
		if (darkStone != null)
			darkStone.gameObject.SetActive(false);

		if (arenaDeckIcon != null)
			arenaDeckIcon.SetActive(false);
		if (heroLockIcon != null)
			heroLockIcon.SetActive(false);
		if (representIcon != null)
			representIcon.SetActive(false);
		if (starSprite != null)
			starSprite.gameObject.SetActive(false);
		if (awakenStarSprite != null)
			awakenStarSprite.gameObject.SetActive(false);
		if (awakenTwoLevelStar != null)
			awakenTwoLevelStar.gameObject.SetActive(false);

		ShowSelectMarker(false);
		ShowSelectMarker(0, false);

		SetBanned(false);
		SetDisable(false);
	}

	void	ResetTypeMarker(CharacterInformation info)
	{
		// Jobs outside the five handled cases leave every job marker hidden.
		switch (info.proto.Job)
		{
			case CSDataLibrary.JOB_TYPE.Melee:
				if (typeMelee != null)
					typeMelee.gameObject.SetActive(true);
				break;
			case CSDataLibrary.JOB_TYPE.Healer:
				if (typeHealer != null)
					typeHealer.gameObject.SetActive(true);
				break;
			case CSDataLibrary.JOB_TYPE.Ranged:
				if (typeRange != null)
					typeRange.gameObject.SetActive(true);
				break;
			case CSDataLibrary.JOB_TYPE.Support:
				if (typeSupport != null)
					typeSupport.gameObject.SetActive(true);
				break;
			case CSDataLibrary.JOB_TYPE.Tanker:
				if (typeTanker != null)
					typeTanker.gameObject.SetActive(true);
				break;
		}
	}

	void	ResetPropertyMarker(CharacterInformation info)
	{
		switch (info.proto.Prop)
		{
			case CSDataLibrary.PROPERTY_TYPE.Dark:
				if (attrDark != null)
					attrDark.gameObject.SetActive(true);
				break;
			case CSDataLibrary.PROPERTY_TYPE.Fire:
				if (attrFire != null)
					attrFire.gameObject.SetActive(true);
				break;
			case CSDataLibrary.PROPERTY_TYPE.Forest:
				if (attrForest != null)
					attrForest.gameObject.SetActive(true);
				break;
			case CSDataLibrary.PROPERTY_TYPE.Light:
				if (attrLight != null)
					attrLight.gameObject.SetActive(true);
				break;
			case CSDataLibrary.PROPERTY_TYPE.Water:
				if (attrWater != null)
					attrWater.gameObject.SetActive(true);
				break;
		}
	}

	void	ResetSoulStoneIcon(CharacterInformation info)
	{
		// Element to stone colour: Fire to red, Water to blue, Forest to green, and Light and Dark
		// to their own sprites.
		switch (info.proto.Prop)
		{
			case CSDataLibrary.PROPERTY_TYPE.Dark:
				if (darkStone != null)
					darkStone.gameObject.SetActive(true);
				break;
			case CSDataLibrary.PROPERTY_TYPE.Fire:
				if (redStone != null)
					redStone.gameObject.SetActive(true);
				break;
			case CSDataLibrary.PROPERTY_TYPE.Forest:
				if (greenStone != null)
					greenStone.gameObject.SetActive(true);
				break;
			case CSDataLibrary.PROPERTY_TYPE.Light:
				if (lightStone != null)
					lightStone.gameObject.SetActive(true);
				break;
			case CSDataLibrary.PROPERTY_TYPE.Water:
				if (blueStone != null)
					blueStone.gameObject.SetActive(true);
				break;
		}
	}

	public void SetLevel(int Level)
	{
		if (level != null)
		{
			// Needs currentInfo to be set. Any value at or above the cap reads MAX, whereas
			// Initialize only tests for equality.
			if(Level >= currentInfo.MAX_LEVEL)
			{
				level.text = LevelPrefix + "MAX";
			}
			else
			{
				level.text = LevelPrefix + Level;
			}
		}
	}

	public void SetStarMarker(int Star)
	{
		//강제 각성 체크
		if (bForceAwaken && Star <= 6)
			Star += 12;
		
		// Values fill three bars of up to 6 stars at 16 pixels each. 4 gives width 64 on the base
		// bar, 9 gives 48 on the awakened bar, and 16 gives 64 on the second awakened bar; with
		// forced awakening, 4 becomes 16. Only the chosen bar is switched on, so hiding the other
		// two relies on Resetmarkers having run.
		if (Star <= 6)
		{
			if (starSprite == null) return;
			starSprite.gameObject.SetActive(true);
			starSprite.width = (Star * 16);
		}
		else if (Star > 6 && Star <= 12)
		{
			if (awakenStarSprite == null) return;
			awakenStarSprite.gameObject.SetActive(true);
			awakenStarSprite.width = (Star - 6) * 16;
		}
		else if (Star > 12)
		{
			if (awakenTwoLevelStar == null) return;
			awakenTwoLevelStar.gameObject.SetActive(true);
			awakenTwoLevelStar.width = (Star - 12) * 16;
		}
	}

	public	void SetArenaIcon(bool bActive)
	{
		if (arenaDeckIcon)
            arenaDeckIcon.SetActive(bActive);
	}

	public	void SetRepresentativeIcon(bool bActive)
	{
		if (representIcon)
			representIcon.SetActive(bActive);
	}

    public  void SetHeroLockIcon(bool bActive)
    {
        if (heroLockIcon)
            heroLockIcon.SetActive(bActive);
    }

	public	void SetLock(bool bLock)
	{
		if (lockSprite)
			lockSprite.SetActive(bLock);
	}

	public	void SetDisable(bool bDisable, string reason = null)
	{
		// Without a disableSprite, the whole widget fades to 30% alpha together with the button's
		// hover and pressed tints. A null or empty reason leaves the old text in place.
		if (disableSprite)
		{
			disableSprite.SetActive(bDisable);
		}
		else
		{
			UIWidget widget = GetComponent<UIWidget>();
			if (widget)
			{
				widget.alpha = (bDisable) ? 0.3f : 1.0f;
			}
			UIButton button = GetComponent<UIButton>();
			if (button)
			{
				button.hover.a = (bDisable) ? 0.3f : 1.0f;
				button.pressed.a = (bDisable) ? 0.3f : 1.0f;
			}
		}

		if (disableReason != null && !string.IsNullOrEmpty(reason))
			disableReason.text = reason;
	}

	public	void SetBanned(bool bBanned)
	{
		// A banned slot also loses its BoxCollider, so it takes no clicks; Resetmarkers enables
		// the collider again.
		if (bannedSprite)
			bannedSprite.SetActive(bBanned);
		var collider = GetComponent<BoxCollider>();
		if (collider != null)
			collider.enabled = !bBanned;
	}

	public void SetAlwaysAvailUseForGuild(bool bAlwayUse)
	{
		bGuildMemberAlwaysUse = bAlwayUse;
	}

	public	UILabel joinLabel;
	public	void SetJoin(bool bJoin)
	{
		if (joinLabel)
			joinLabel.gameObject.SetActive( bJoin );
	}
	
	public	void SetNew(bool bNew)
	{
		if (newSprite)
			newSprite.SetActive( bNew );
	}

	public	void SetLeader(bool bLeader)
	{
		if (leaderMarker)
			leaderMarker.SetActive( bLeader );
	}

	IEnumerator SetThumbnail(string faceName)
	{
		portrait.mainTexture = AssetBundleManager.Instance().GetIcon(faceName);
		yield return null;
	}

	public	void OpenInfo()
	{
		// No popup opens while a tutorial is playing.
		if (TutorialScript.IsPlayingTutorial)
			return;

		OnHeroPopup();
	}

	public CharacterInformation GetCharacterInformation()
	{
		// Lookup order: scenario slots return the passed info, and friends return the leader from
		// the friend list when found. Other users' heroes return the passed info, then comes the
		// own roster by UID, and finally the passed info, or null for an empty slot. A friend
		// missing from the list falls through to the roster and the fallback.
		if (IS_SCENARIO == true)
			return currentInfo;

		if (IS_FRIEND == true)
		{
			Dictionary<long, FriendInformation> infos = UserDataManager.Instance().friendInfos;
			if (infos != null && infos.ContainsKey(FRIEND_GUID) == true)
				return infos[FRIEND_GUID].leaderInfo;
		}
		else if (IS_OTHERUSERHERO == true)
		{
			if (currentInfo != null)
				return currentInfo;
		}


		if (UID != 0 && UserDataManager.Instance().charInfo.ContainsKey(UID))
		{
			return UserDataManager.Instance().charInfo[UID];
		}

		if (currentInfo != null)
		{
			return currentInfo;
		}
		
		return null;
	}

	public	void OnHeroPopup()
	{
		if (null == heroPopupPrefab)
			return;

		// The popup is built in a coroutine because friend and guild data are fetched before it is
		// shown.
		StartCoroutine(ProcessHeroPopup());
	}

	private	IEnumerator ProcessHeroPopup()
	{
		CharacterInformation info = GetCharacterInformation();

		// No info means no popup, and nothing is cloned.
		if (info == null)
		{
			yield break;
		}

		GameObject newHeroPopup = UtilFunctions.MakeClone(heroPopupPrefab, false);
		UtilFunctions.SetParent(newHeroPopup, UtilFunctions.GetUIRoot());

		CommonHeroPopup heroPopupScript = newHeroPopup.GetComponent<CommonHeroPopup>();

		if (mobInfo != null)
		{
			bool bPassive = mobInfo.HasPassive();
			bool bLeader = mobInfo.HasLeader();

			// One flag per skill index 1 to 10, in order, telling the popup which skills this
			// monster uses.
			List<bool> Actives = new List<bool>(10);

			for (int i = 1; i <= 10; i++)
			{
				Actives.Add(mobInfo.HasUsedSkill(i));
			}

			newHeroPopup.SetActive(true);

			heroPopupScript.Initialize(	mobInfo.statInfo,
										bShowSkill, Actives.ToArray(), bPassive, bLeader, false, bForceAwaken, bMob, bShowSkillLevel ? mobInfo.usedSkillLevel : null);
		}
		else if (FRIEND_INFO != null)
		{
			CharacterInformation fci = null;
			Dictionary<long, NewItemInformation> newItemInfo = null;
			Dictionary<long, RuneInformation> runeInfo = null;

			// Waits for the fetch to finish, then attaches the returned items and runes to the
			// leader before the popup is shown.
			yield return StartCoroutine(UserDataManager.Instance().GetFriendLeaderInfo(FRIEND_INFO.nfguid, (CharacterInformation ci, Dictionary<long, NewItemInformation> ii, Dictionary<long, RuneInformation> ri) => 
			{
				fci = ci;
				newItemInfo = ii;
				runeInfo = ri;
			}));

			fci.ITEMS = newItemInfo;
			fci.RUNES = runeInfo;

			newHeroPopup.SetActive(true);
			heroPopupScript.Initialize(fci, true, true, false, false);
		}
		else if (GUILDMEMBER_INFO != null)
		{
			CharacterInformation fci = null;
			Dictionary<long, NewItemInformation> newItemInfo = null;
			Dictionary<long, RuneInformation> runeInfo = null;

			// Same fetch-and-attach sequence as for friends, keyed by the guild member's id.
			yield return StartCoroutine(UserDataManager.Instance().GetGuildMemberLeaderInfo(GUILDMEMBER_INFO.nfguid, (CharacterInformation ci, Dictionary<long, NewItemInformation> ii, Dictionary<long, RuneInformation> ri) =>
			{
				fci = ci;
				newItemInfo = ii;
				runeInfo = ri;
			}));

			fci.ITEMS = newItemInfo;
			fci.RUNES = runeInfo;

			newHeroPopup.SetActive(true);
			heroPopupScript.Initialize(fci, true, true, false, false);
		}
		else
		{
			newHeroPopup.SetActive(true);
			heroPopupScript.Initialize(info, bShowSkill, true, false, false);
		}
		
		// Raises the popup's widget depths by 1000.
		NGUITools.AdjustDepth(heroPopupScript.gameObject, 1000);

		// The receiver is optional, and DontRequireReceiver keeps SendMessage quiet when it has no
		// OnHeroPopupEvent handler.
		if (eventReceiver != null)
			eventReceiver.SendMessage("OnHeroPopupEvent", heroPopupScript, SendMessageOptions.DontRequireReceiver);
	}

	protected	void	SetTransLevelColor()
	{
		// 레벨 포인트
		if (level != null)
		{
			// Colours are written as 0 to 255 and scaled by ConvertColor, so (255, 180, 0) becomes
			// about (1, 0.706, 0).
			level.gradientTop = ConvertColor(new Color(255, 241, 150));
			level.gradientBottom = ConvertColor(new Color(255, 180, 0));
		}

		// LEVEL
		if (lvLabel != null)
		{
			lvLabel.gradientTop = ConvertColor(new Color(255, 241, 150));
			lvLabel.gradientBottom = ConvertColor(new Color(255, 180, 0));
		}
	}

	protected	void	SetBaseLevelColor()
	{
		// 레벨 포인트
		if (level != null)
		{
			// The base gradient runs from white down to a brown of about (0.651, 0.580, 0.490).
			level.gradientTop = ConvertColor( new Color( 255, 255, 255 ) );
			level.gradientBottom = ConvertColor( new Color( 166, 148, 125 ) );
		}

		// LEVEL
		if (lvLabel != null)
		{
			lvLabel.gradientTop = ConvertColor( new Color( 255, 255, 255 ) );
			lvLabel.gradientBottom = ConvertColor( new Color( 166, 148, 125 ) );
		}
	}

	// Note that this algorithm does not take the Alpha value into account. 
	// Your Red, Green and Blue color component must all be within the 0-255 range.
	protected	Color ConvertColor(Color color)
	{
		return new Color( color.r / 255.0f, color.g / 255.0f, color.b / 255.0f );
	}

	public	void OnLocalization()
	{
		if (currentInfo != null)
			Initialize(currentInfo);
	}

	/// <summary>
	/// Cleared by every real rebuild in Initialize.
	/// </summary>
	protected	GameObject	eventReceiver;
	public	void SetHeroPopupEvent(GameObject receiver)
	{
		eventReceiver = receiver;
	}
}
