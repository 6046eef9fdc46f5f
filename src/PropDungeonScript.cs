/*
 * Drives the event-dungeon screen, one component serving the prop, guerilla and soul world types.
 * Initialize starts InitializeProcess, which hides the panels of the other types, loads server
 * data for the chosen type and sets each act tab to usable, locked or hidden. It then selects a
 * tab, and OnToggleDungeon rebuilds the dungeon slot list for that act through FindDungeon and
 * InitLists. Update runs every frame to fill slot face textures and, for prop dungeons, to count
 * down paid unlocks, refreshing or reinitializing when one expires. The remaining handlers unlock
 * a prop act, reset the guerilla entry count, cycle the gem difficulty or open a battle, and the
 * battle path records the act so the next initialization returns to that tab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using GEM_TYPE = CSDataLibrary.GEM_TYPE;

public class PropDungeonScript : MonoBehaviour
{
	/// <summary>
	/// World type whose tabs, lists and panels this screen shows; each entry point branches on it.
	/// </summary>
	public WORLD_TYPE dungeonType = WORLD_TYPE.PROP;
	
	public GameObject propContainer;
	
	public UIScrollView contentScrollView;
	public UIGrid listGrid;
	public GameObject guerillaListBase;
	public GameObject propListBase;
	public UIToggle[] propButtons;
	public UIToggle[] guerillaButtons;
	public UIToggle[] soulButtons;
	
	public UILabel title;
	public UILabel remainTime;
	public UILabel tipLabel;
	public GameObject propBG;
	public GameObject guerillaBG;
	public GameObject soulBG;
	
	public GameObject[] propLocks;
	public GameObject[] guerillaLocks;
	public GameObject[] soulLocks;
	
	public UILabel[] propUnlockRemainTimeLabels;
	
	public GameObject[] myGemPropIcons;
	public GameObject myGemInfoContainer;
	public UILabel myGemPropLabel;
	public GemRefinerySlot gemSlot;
	
	public GameObject soulCoinsContainer;
	public GameObject mySoulInfoContainer;
	public GameObject[] soulPropIcons;
	public UILabel soulCoinLabel;
	public UILabel soulBattleAmountLabel;
	
	public GameObject GuerillaContainer;
	public UILabel myGuerillaCountLabel;
	public UILabel myGuerillaResetCountLabel;
	public GameObject myGuerillaResetBtn;
	
	public GameObject GemDifficultyContainer;
	public UILabel GemDifficultyLabel;
	public GameObject GemDifficultyEnterInfo;
	public UILabel GemDifficultyEnterInfoLabel;
	
	/// <summary>
	/// Difficulty filter for prop slot lists, reset to EASY on each prop initialization and
	/// advanced by OnGemDungeonDiffculty.
	/// </summary>
	protected DUNGEON_DIFFICULTY GemDifficulty;	
	public GameObject GemHardListBase;
	public GameObject GemHardEffect;
	public GameObject PropDungeonUnlockInfo;
	
	/// <summary>
	/// Slots cloned for the current tab; EnterDungeonProcess looks up a clicked button here and
	/// UpdateFaces fills their textures.
	/// </summary>
	protected List<DungeonListBaseSlot> dungeonListInfos = new List<DungeonListBaseSlot>();
	
	protected List<WorldDungeonRewardData> openActs = new List<WorldDungeonRewardData>(); //열린 막 리스트
	/// <summary>
	/// Keys are 1-based act numbers, so key 3 maps to index 2 of propButtons, propLocks and
	/// propUnlockRemainTimeLabels; values are compared against the server's current time.
	/// </summary>
	protected Dictionary<int, DateTime> unlockedPropDungeons = new Dictionary<int, DateTime>(); //성보던전 개방 정보
	protected DateTime openTime = DateTime.MinValue; //열린 시간
	protected DateTime closeTime = DateTime.MaxValue; //닫힌 시간
	
	/// <summary>
	/// Set while InitializeProcess runs, so a second Initialize call during that time returns
	/// without doing anything.
	/// </summary>
	protected bool bInitializing = false;
	
	/// <summary>
	/// Makes the first tab selection after opening play no touch sound; ToLobby sets it back to
	/// true.
	/// </summary>
	private bool bFristShow = true;
	
	/// <summary>
	/// Static so the act last entered survives this component being destroyed and recreated; -1
	/// means no act has been remembered yet.
	/// </summary>
	protected static int LastTabIndexForProp = -1;
	protected static int LastTabIndexForGuerilla = -1;
	protected static int LastTabIndexForSoul = -1;
	
	/// <summary>
	/// Entry point; callers set the world type here rather than on the field so that the coroutine
	/// always sees the new type.
	/// </summary>
	public void Initialize(WORLD_TYPE dungeonType)
	{
		this.dungeonType = dungeonType;
		StartCoroutine(InitializeProcess());
	}
		
	protected IEnumerator InitializeProcess()
	{
		if(bInitializing) yield break;
		
		// The container is turned on first because GetComponentsInChildren, called by InitLists,
		// does not return components on inactive objects, so old slots would otherwise survive.
		propContainer.SetActive(true);
		
		bInitializing = true;
		
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		// Passing null only destroys the previous slots and builds nothing, leaving an empty list
		// while data loads.
		InitLists(null);
		propContainer.SetActive(false);

		remainTime.enabled = false;
		remainTime.gameObject.SetActive(false);
		
		// Panels of the two types not being shown are turned off here, before the branch below
		// turns on the panels of the current type.
		if(dungeonType != WORLD_TYPE.PROP)
		{
			propBG.SetActive(false);
			myGemInfoContainer.SetActive(false);
			GemDifficultyContainer.SetActive(false);
			PropDungeonUnlockInfo.SetActive(false);			
		}
		if(dungeonType != WORLD_TYPE.GUERILLA)
		{
			guerillaBG.SetActive(false);
			guerillaBG.SetActive(false);
			GuerillaContainer.SetActive(false);
		}
		
		if(dungeonType != WORLD_TYPE.SOUL)
		{
			soulBG.SetActive(false);
			soulCoinsContainer.SetActive(false);
			mySoulInfoContainer.SetActive(false);
		}
		
		
        if (dungeonType == WORLD_TYPE.PROP) 
		{	
            guerillaBG.SetActive(false);         		
			propBG.SetActive(true);
			myGemInfoContainer.SetActive(true);
			
			GemDifficultyEnterInfo.SetActive(false);
			GemHardEffect.SetActive(false);
			
			GemDifficultyContainer.SetActive(true);
			GemDifficulty = DUNGEON_DIFFICULTY.EASY;
			GemDifficultyLabel.text = Localization.Get(string.Format("Text_Difficulty_{0}", GemDifficulty.ToString()));
			
			PropDungeonUnlockInfo.SetActive(true);
			
			title.text = Localization.Get("Text_PropDungeon_Title");
          
			yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(dungeonType));
			// The callback copies entries into the existing dictionary, so acts already stored and
			// absent from the reply keep their old times.
			yield return StartCoroutine(UserDataManager.Instance().GetUnlockedPropDungeonInfo((Dictionary<int, DateTime> unlockedInfo) =>
			{
				//성보던전 정보를 저장해 둔다
				if(unlockedInfo != null)
				{					
					foreach (var kv in unlockedInfo)
						unlockedPropDungeons[kv.Key] = kv.Value;
				}
			}));
        }
		else if(dungeonType == WORLD_TYPE.GUERILLA)
		{
			propBG.SetActive(false);
            guerillaBG.SetActive(true);
			myGemInfoContainer.SetActive(false);
			myGuerillaResetBtn.SetActive(false);
						
			title.text = Localization.Get("Text_GuerillaDungeon_Title");
			
			GuerillaContainer.SetActive(true);			
			
			yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(dungeonType));
			yield return StartCoroutine(UserDataManager.Instance().GetDungeonOpenInfo(dungeonType));
            yield return StartCoroutine(UpdateGuerillaDungeonInfo());
			// The guerilla flag is read only after the open info has been fetched; when it is
			// false the loading indicator is removed, the flag cleared and the screen returns to
			// the lobby.
			if(!UserDataManager.Instance().IS_GUERILLA)
			{
                loading.SendMessage("SetDestroy");
				yield return MessageBox.ShowOk("Text_Guerilla_Closed", (bool r) => {});
				bInitializing = false;
                ToLobby();
				yield break;
			}
		}
		else if(dungeonType == WORLD_TYPE.SOUL)
		{
			soulBG.SetActive(true);
			soulCoinsContainer.SetActive(true);
			mySoulInfoContainer.SetActive(true);
			
			title.text = Localization.Get("Text_SoulDungeon_Title");
			
			// Fills the soul labels from the cached user info before the world info request
			// completes.
			UpdateSoulDungeonInfo();
			
			yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(dungeonType));
		}
		
		// The tab and lock arrays are chosen by type, with soul as the fallback for any type other
		// than prop and guerilla.
		UIToggle[] buttons = (dungeonType == WORLD_TYPE.PROP) ? propButtons : (dungeonType == WORLD_TYPE.GUERILLA) ? guerillaButtons : soulButtons;
		GameObject[] lockButtons = (dungeonType == WORLD_TYPE.PROP) ? propLocks : (dungeonType == WORLD_TYPE.GUERILLA) ? guerillaLocks : soulLocks;
		
        // All tab buttons of every type are hidden first; the loop below makes visible only those
        // of the current type that have dungeon data.
        for (int i = 0; i < 5; i++)
        {
			if( propButtons.Length > i && propButtons[i] != null)
				propButtons[i].gameObject.SetActive(false);
		}
		
        for (int i = 0; i < 5 ; i++)
        {
			if( guerillaButtons.Length > i && guerillaButtons[i] != null)
				guerillaButtons[i].gameObject.SetActive(false);
		}
		
        for (int i = 0; i < 5 ; i++)
        {
			if( soulButtons.Length > i && soulButtons[i] != null)
				soulButtons[i].gameObject.SetActive(false); 
		}
			
		WorldDungeonRewardData[] allDungeon = GameDataTable.Instance().GetDungeonInfos(dungeonType);
		openActs.Clear();
		
		// Acts that have at least one stage the user data reports as open; Contains keeps each act
		// number only once.
		List<int> validActs = new List<int>(); //열린 막 리스트		
		foreach(WorldDungeonRewardData dungeon in allDungeon)
		{
			openActs.Add(dungeon);		
			
			StageInfo stage_info = UserDataManager.Instance().GetStageInfo(dungeon.world, dungeon.act, dungeon.stage, dungeon.difficulty);
			if( stage_info != null && stage_info.CLOSED == false && !validActs.Contains(dungeon.act))
			{
				validActs.Add(dungeon.act);
			}
		}
		
		int firstEnableProp = 0;
		// Tab index i-1 stands for act i. An act with no dungeon data keeps its button hidden with
		// the lock shown, an open act is enabled, and any other act is shown with its lock and
		// with scaling turned off.
		for(int i=1; i<= 6; i++)
		{
			if(i-1 >= buttons.Length || buttons[i-1] == null) continue;
	
			UIToggle btn = buttons[i-1];
			GameObject lockBtn = lockButtons[i-1];
			
			WorldDungeonRewardData[] dungeons = FindDungeon(i);
			
			if(dungeons == null || dungeons.Length == 0)
			{
				lockBtn.SetActive(true);
				continue;
			}
			
			if(validActs.Contains(i))
			{
				lockBtn.SetActive(false);
				btn.GetComponent<UIButtonScale>().enabled = true;
				btn.gameObject.SetActive(true);
				
				// firstEnableProp keeps the lowest open act number and stays 0 when no act is
				// open.
				if(firstEnableProp == 0)
					firstEnableProp = i;
				
				continue;
			}
			
			btn.gameObject.SetActive(true);
			lockBtn.SetActive(true);
			btn.value = false;
			btn.GetComponent<UIButtonScale>().enabled = false;
		}
		
		if (dungeonType == WORLD_TYPE.PROP)
		{
			// Runs after the tab loop so that the paid-unlock state can override locks set from
			// stage data.
			UpdatePropDungeonInfo();
		}
		
		propContainer.SetActive(true);
		
		bInitializing = false;
		
		
		// A remembered act replaces the default only when it is still open, so a tab that has
		// since closed is never selected.
		if(dungeonType == WORLD_TYPE.PROP && LastTabIndexForProp != -1 && validActs.Contains(LastTabIndexForProp) )
		{
			firstEnableProp = LastTabIndexForProp;
		}
		if(dungeonType == WORLD_TYPE.GUERILLA && LastTabIndexForGuerilla != -1 && validActs.Contains(LastTabIndexForGuerilla) )
		{
			firstEnableProp = LastTabIndexForGuerilla;
		}		
		if(dungeonType == WORLD_TYPE.SOUL && LastTabIndexForSoul != -1 && validActs.Contains(LastTabIndexForSoul) )
		{
			firstEnableProp = LastTabIndexForSoul;
		}
		
		if(firstEnableProp > 0)
		{
			// When the toggle is already on, setting value again raises no change, so
			// OnToggleDungeon is called directly to build the list; otherwise the toggle raises
			// its own change.
			if(buttons[firstEnableProp-1].value == true)
			{
				OnToggleDungeon(buttons[firstEnableProp-1]);
			}
			else
			{
				buttons[firstEnableProp-1].value = true;
			}
		}
		
		loading.SendMessage("SetDestroy");
		
		switch(dungeonType)
		{
		case WORLD_TYPE.PROP:
			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_PROP);
			break;
		case WORLD_TYPE.SOUL:
			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_SOUL);
			break;
		case WORLD_TYPE.GUERILLA:
			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_GUERILLA);
			break;
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Shows the soul coin total with thousands separators and the battle count used against
	/// Constants.MAX_SOUL_COST, for example "3 / 5" if the maximum is 5.
	/// </summary>
	public void UpdateSoulDungeonInfo()
	{
		int cost_all = UserDataManager.Instance().userinfo.soulcoin;
		int cost_use = UserDataManager.Instance().userinfo.soulDungeonCost;
		
		soulCoinLabel.text = MyInfoScript.InsertComma(cost_all);
		soulBattleAmountLabel.text = string.Format("{0} / {1}", cost_use, Constants.MAX_SOUL_COST);
	}
	
	public void UpdatePropDungeonInfo()
	{
		// The server's time from UserDataManager is used rather than the device clock, so results
		// match the unlock times the server returned.
		DateTime now = UserDataManager.Instance().Now;
		foreach(KeyValuePair<int, DateTime> kv in unlockedPropDungeons)
		{
			int act_no			= kv.Key - 1;
			DateTime open_time	= kv.Value;
			
			// A future open time means the act was paid for and stays unlocked until then,
			// whatever the stage data says.
			if(now < open_time) //Unlock 된 녀석... 일단 개방한다.
			{
				UIToggle btn		= propButtons[act_no];
				GameObject lockBtn	= propLocks[act_no];
							
				lockBtn.SetActive(false);
				
				btn.GetComponent<UIButtonScale>().enabled = true;
				btn.gameObject.SetActive(true);
				
				continue;
			}
			
			// When the paid time has passed, stage 1 on EASY decides the lock; a missing or closed
			// stage locks the tab and clears its selection.
			StageInfo stage_info = UserDataManager.Instance().GetStageInfo(dungeonType, kv.Key, 1, DUNGEON_DIFFICULTY.EASY);
			if(stage_info == null || stage_info.CLOSED)
			{
				UIToggle btn		= propButtons[act_no];
				GameObject lockBtn	= propLocks[act_no];

				btn.gameObject.SetActive(true);
				lockBtn.SetActive(true);
				
				btn.value = false;
				btn.GetComponent<UIButtonScale>().enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Reloads the limited goods and user info, then shows entries used against a fixed 10 and the
	/// reset count as 1 or 0 out of 1. The reset button is shown only while the GUERRILLACOST_1
	/// product can still be bought.
	/// </summary>
	public IEnumerator UpdateGuerillaDungeonInfo()
	{
		// 리필 받은 정보가  있는지 확인.
		yield return StartCoroutine(UserDataManager.Instance().GetLimitedGoodsInfo());
		yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
				
		bool isReset = UserDataManager.Instance().limitedGoodsInformation[CProductData.PRODUCT_TYPE.GUERRILLACOST_1].buy_enable;
		int costUse = UserDataManager.Instance().userinfo.guerillaCost;
		
		myGuerillaCountLabel.text		= string.Format("{0} / {1}", costUse, 10);
		myGuerillaResetCountLabel.text 	= Localization.Format("Text_GuerillaDungeon_ResetCount",  (isReset == true? 1:0), 1);
		myGuerillaResetBtn.gameObject.SetActive(isReset);
		
		yield return null;
	}
	
	/// <summary>
	/// Destroy only takes effect at the end of the frame, so each old slot is also renamed and
	/// deactivated to keep it hidden and out of lookups in the meantime.
	/// </summary>
	protected void InitLists(WorldDungeonRewardData[] dungeons)
	{
		DungeonListBaseSlot[] baseSlots = GetComponentsInChildren<DungeonListBaseSlot>();

		foreach(DungeonListBaseSlot slot in baseSlots)
		{
			Destroy(slot.gameObject);
			slot.gameObject.name = "DELETED";		// to stop immediate access
			slot.gameObject.SetActive(false);
		}
		
		dungeonListInfos.Clear	();
		
		if(dungeons == null) return;
		
		// Prop clones come from propListBase and every other type uses guerillaListBase, with the
		// unused template hidden.
		if(dungeonType == WORLD_TYPE.PROP)
		{
			guerillaListBase.SetActive(false);
			InitDungeonType(dungeons, propListBase);
		}
		else
		{
			propListBase.SetActive(false);
			InitDungeonType(dungeons, guerillaListBase);
		}
		
		// The grid and scroll view are reset so the new clones are laid out from the top, and
		// faces are filled at once instead of waiting for the next Update.
		listGrid.repositionNow = true;
		contentScrollView.ResetPosition();
		
		UpdateFaces();
	}
	
	/// <summary>
	/// The template is turned on before cloning so each clone starts active, and it is turned off
	/// again afterwards. For prop, slots of other difficulties are skipped and HARD slots use
	/// GemHardListBase as their template.
	/// </summary>
	protected void InitDungeonType(WorldDungeonRewardData[] dungeons, GameObject listbase)
	{
		listbase.SetActive(true);
		
		foreach(WorldDungeonRewardData dungeon in dungeons)
		{
			if(dungeonType == WORLD_TYPE.PROP)
			{
				if(GemDifficulty != dungeon.difficulty)
				{
					continue;
				}
	
				if(GemDifficulty == DUNGEON_DIFFICULTY.HARD)
				{
					GemHardListBase.SetActive(true);
					GameObject slotGo2 = UtilFunctions.MakeClone(GemHardListBase.gameObject, false);
					DungeonListBaseSlot slot2 = slotGo2.GetComponent<DungeonListBaseSlot>();
					slot2.Initialize(dungeon);
					dungeonListInfos.Add(slot2);
					continue;
				}
			}
			
			GameObject slotGo = UtilFunctions.MakeClone(listbase.gameObject, false);
			DungeonListBaseSlot slot = slotGo.GetComponent<DungeonListBaseSlot>();			
			slot.Initialize(dungeon);
			dungeonListInfos.Add(slot);
		}
		
		listbase.SetActive(false);
		GemHardListBase.SetActive(false);
	}
	
	
	/// <summary>
	/// Shows only the icon for the given act and sets the gem slot's type and label: 1 red/Fire, 2
	/// blue/Water, 3 green/Forest, 4 yellow/Light, 5 gray/Dark. Any other value hides every icon
	/// and leaves the type unchanged.
	/// </summary>
	protected void InitMyGemInfo(int value) //value: 1 ~ 5
	{
		if(dungeonType != WORLD_TYPE.PROP) return;
		
		for(int i=1; i<= 5; i++)
		{
			if(i == value)
				 myGemPropIcons[i-1].SetActive(true);
			else
				 myGemPropIcons[i-1].SetActive(false);
		}
		
		switch(value-1)
		{
			case 0:
				gemSlot.gemType = GEM_TYPE.RED_GEM;
				myGemPropLabel.text = Localization.Get("Text_GuerillaCondition_PROP_Fire")+" -";
				break;				
			case 1:
				gemSlot.gemType = GEM_TYPE.BLUE_GEM;
				myGemPropLabel.text = Localization.Get("Text_GuerillaCondition_PROP_Water")+" -";
				break;
			case 2:
				gemSlot.gemType = GEM_TYPE.GREEN_GEM;
				myGemPropLabel.text = Localization.Get("Text_GuerillaCondition_PROP_Forest")+" -";
				break;
			case 3:					
				gemSlot.gemType = GEM_TYPE.YELLOW_GEM;
				myGemPropLabel.text = Localization.Get("Text_GuerillaCondition_PROP_Light")+" -";
				break;
			case 4:			
				gemSlot.gemType = GEM_TYPE.GRAY_GEM;
				myGemPropLabel.text = Localization.Get("Text_GuerillaCondition_PROP_Dark")+" -";
				break;				
		}
		
		gemSlot.InitTexturesAndAmounts();
	}
	
	/// <summary>
	/// Fills only slots whose face texture is still null, so calling this every frame loads each
	/// face once.
	/// </summary>
	private void UpdateFaces()
	{
		LoadFaceIcons textureLoader = UtilFunctions.GetTextureLoader();
		
		foreach(DungeonListBaseSlot slot in dungeonListInfos)
		{
			if(slot.face.mainTexture == null)
			{
				Texture face = textureLoader.GetFace(slot.face_path);
				
				slot.face.mainTexture = face;
			}
		}
	}
	
	/// <summary>
	/// For each paid prop unlock, a countdown shows while the open time is in the future and
	/// today's weekday is not among the act's open days. For example, two hours left on a closed
	/// day gives a two-hour time string.
	/// </summary>
	private void UpdateRemainTimes()
	{
		if(dungeonType == WORLD_TYPE.PROP)
		{
			DateTime now = UserDataManager.Instance().Now;
		
			foreach(KeyValuePair<int, DateTime> kv in unlockedPropDungeons)
			{
				int act_no			= kv.Key - 1;
				DateTime open_time	= kv.Value;
				
				if(propUnlockRemainTimeLabels.Length > act_no)
				{
					UILabel label = propUnlockRemainTimeLabels[act_no];
					if(label != null)
					{
						WorldDungeonRewardData rewardData = GameDataTable.Instance().GetWorldDungeonInfo(dungeonType, kv.Key, 1, DUNGEON_DIFFICULTY.EASY);
						
						if(open_time > now && !rewardData.open_day.Contains((int)now.DayOfWeek))
						{
							if(label.gameObject.activeSelf == false) label.gameObject.SetActive(true);
							
							string time_string = UtilFunctions.MakeTimeSpanStringOnly(open_time - now);
							label.text	= Localization.Format("Text_PropDungeon_RemainUnlockTime", new object[]{time_string});
						}
						else
						{
							// The refresh happens only on the frame the label goes from visible to
							// hidden. A selected tab triggers a full Initialize, and any other tab
							// only has its lock state recomputed.
							if(label.gameObject.activeSelf == true)
							{
								label.gameObject.SetActive(false);
								
								if(propButtons[act_no].value)
									Initialize(dungeonType);
								else
									UpdatePropDungeonInfo();
							}
						}
					}
				}
			}
		}
	}
	
	void Update()
	{
		UpdateFaces();
		UpdateRemainTimes();
	}
	
	/// <summary>
	/// Returns every loaded dungeon of the given act. As a side effect it writes openTime and
	/// closeTime from each match that has stage info, so the last such match wins.
	/// </summary>
	protected WorldDungeonRewardData[] FindDungeon(int Act)
	{
		WorldDungeonRewardData[] dungeons = openActs.Where(act => act.act == Act ).ToArray();
		foreach(WorldDungeonRewardData stageInfo in dungeons)
		{			
			StageInfo tmp_stage_info = UserDataManager.Instance().GetStageInfo(stageInfo.world, stageInfo.act, stageInfo.stage, stageInfo.difficulty);
			if( tmp_stage_info != null )
			{
				openTime 	= tmp_stage_info.openDate;
				closeTime 	= tmp_stage_info.closeDate;
			}
		}
		
		return dungeons;
	}
	
	/// <summary>
	/// Only the switch-on event does work. The act number is the part of the toggle's name before
	/// the first underscore, so a toggle named "2_..." loads act 2.
	/// </summary>
	public void OnToggleDungeon(UIToggle toggle)
	{
		if(toggle.value)
		{
			if (bFristShow == true)
				bFristShow = false;
			else
			{
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1.0f);
			}
			
			string[] act_info = toggle.name.Split('_');
			int Act = int.Parse(act_info[0]);
			WorldDungeonRewardData[] dungeons = FindDungeon(Act);
			
			// Gem info and the difficulty entry panel are updated before the list; both return at
			// once unless the type is prop.
			InitMyGemInfo(Act);
			UpdateGemDungeonEnterProp(Act);
			
			InitLists(dungeons);
			
			if(dungeonType == WORLD_TYPE.SOUL)
			{
				foreach(GameObject soulProp in soulPropIcons)
				{
					UIWidget wid = soulProp.GetComponent<UIWidget>();
					if(wid != null)
						wid.alpha = 0.3f;
				}
				
				// Maps act position to property: act 1 uses Water, act 2 Forest, and so on. The
				// icon highlighted is the one at the property's integer value minus one, and all
				// other icons are dimmed to 0.3 alpha.
				CSDataLibrary.PROPERTY_TYPE[] sortedProps = new CSDataLibrary.PROPERTY_TYPE[] 
				{
					CSDataLibrary.PROPERTY_TYPE.Water, CSDataLibrary.PROPERTY_TYPE.Forest,
					CSDataLibrary.PROPERTY_TYPE.Fire, CSDataLibrary.PROPERTY_TYPE.Dark, 
					CSDataLibrary.PROPERTY_TYPE.Light
				};
				
				if(Act-1 < soulPropIcons.Length)
				{
					int idx = (int)sortedProps[Act-1];
					UIWidget wid = soulPropIcons[idx-1].GetComponent<UIWidget>();
					wid.alpha = 1.0f;
				}
			}			
		}
	}
	
	/// <summary>
	/// The lock button's name carries the prop number before the first underscore, in the same form
	/// as the tab toggle names.
	/// </summary>
	public void UnlockPropDungeon(GameObject lockButton)
	{
		if(dungeonType != WORLD_TYPE.PROP) return;
		
		string[] act_info = lockButton.name.Split('_');
		int propNo = int.Parse(act_info[0]);
		
		StartCoroutine(UnlockPropDungeonProcess(propNo));
	}
	
	IEnumerator UnlockPropDungeonProcess(int propNo)
	{
		// Unlocking needs at least 300 cash, the same amount shown in the confirmation message.
		if(UserDataManager.Instance().userinfo.cash < 300) //300캐쉬
		{
			MessageBox.ShowOk("Text_NotEnoughCash", (bool b) => {});
			yield break;
		}
		
		string propName = string.Empty;
		switch(propNo)
		{
		case 1: propName = Localization.Get("Text_Common_Prop_Fire");	break;
		case 2: propName = Localization.Get("Text_Common_Prop_Water");	break;
		case 3: propName = Localization.Get("Text_Common_Prop_Forest");	break;
		case 4: propName = Localization.Get("Text_Common_Prop_Light");	break;
		case 5: propName = Localization.Get("Text_Common_Prop_Dark");	break;
		}
		
		bool bCancel = true;
		
		string message = Localization.Format("Text_PropDungeon_UnlockConfirm", new object[]{ propName, 300 });
		yield return MessageBox.ShowYesNo(message,
			(bool b) => { bCancel = b; });
		
		// The dialog callback stores its result in bCancel, and a true result ends the process
		// without any request.
		if(bCancel == true) yield break;
		
		GameObject loading = UtilFunctions.GetLoadingProgress();
		
		bool bSuccess = false;	
		yield return StartCoroutine( UserDataManager.Instance().UnlockPropDungeon(propNo, (bool result) => {bSuccess = result;}) );
		// Unlock times are fetched again after the unlock request and merged into the dictionary,
		// and the lock buttons are recomputed inside the callback.
		yield return StartCoroutine( UserDataManager.Instance().GetUnlockedPropDungeonInfo((Dictionary<int, DateTime> unlockedInfo) =>
		{
			//성보던전 정보를 저장해 둔다
			if(unlockedInfo != null)
			{					
				foreach (var kv in unlockedInfo)
					unlockedPropDungeons[kv.Key] = kv.Value;
			}
			
			UpdatePropDungeonInfo();
		}));
		yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(dungeonType));
		
		loading.SendMessage("SetDestroy");
	}
	
    public void OnEnterPropDungeon(GameObject button)
    {
		StartCoroutine(EnterDungeonProcess(button));
	}
	
	/// <summary>
	/// Matches the clicked button against the built slots and skips slots whose act is 0. It opens
	/// the battle info through the WorldMapScript on the UI root and remembers the act per world
	/// type for the next initialization.
	/// </summary>
	IEnumerator EnterDungeonProcess(GameObject button)
	{
		DungeonListBaseSlot info = null;
		foreach(DungeonListBaseSlot v in dungeonListInfos)
		{
			if(v.gameObject == button && v.dungeonData.act != 0)
			{
				info = v;
				break;
			}
		}
		
		if(info == null)
			yield break;
		
		if(info != null)
		{
			GameObject root = UtilFunctions.GetUIRoot();
			if(root != null)
			{
				WorldMapScript worldScript = root.GetComponent<WorldMapScript>();
				if(worldScript)
				{
					worldScript.OpenBattleInfo(info.dungeonData.world, info.dungeonData.act, info.dungeonData.stage, info.dungeonData.difficulty, info.difficulty.text);
					
					if(info.dungeonData.world == WORLD_TYPE.PROP)
						LastTabIndexForProp = info.dungeonData.act;
					if(info.dungeonData.world == WORLD_TYPE.GUERILLA)
						LastTabIndexForGuerilla = info.dungeonData.act;
					if(info.dungeonData.world == WORLD_TYPE.SOUL)
						LastTabIndexForSoul = info.dungeonData.act;
				}
			}
		}
    }
	
	/// <summary>
	/// Scans the waves of the last zone, whose number equals the zone count. A monster replaces the
	/// current choice when its type value is greater, or otherwise when its level is greater. For
	/// example, a type 1 level 12 monster replaces a type 2 level 10 one. It returns null when the
	/// stage has no zones.
	/// </summary>
	public CharacterStatInfo GetBestMob(WorldDungeonRewardData rewardData)
	{
		SMonsterInfo maxMonsterInfo = null;
		
		int maxZoneCount = GameDataTable.Instance().GetZoneCount(rewardData.world, rewardData.act, rewardData.stage, rewardData.difficulty);
		if(maxZoneCount == 0)
			return null;
		SWaveInfo[] waveInfo = GameDataTable.Instance().GetWaveData(
			rewardData.world, rewardData.act, rewardData.stage, maxZoneCount, rewardData.difficulty);

		foreach(SWaveInfo wave in waveInfo)
		{
			List<SMonsterInfo> monsters = GameDataTable.Instance().GetMonsterInfos(wave.waveNo);
			foreach(SMonsterInfo monster in monsters)
			{
				if(maxMonsterInfo == null)
				{
					maxMonsterInfo = monster;
				}
				else if(monster.monsterType > maxMonsterInfo.monsterType)
				{
					maxMonsterInfo = monster;
				}
				else if(monster.Level > maxMonsterInfo.Level)
				{
					maxMonsterInfo = monster;
				}
			}
		}
		
		CharacterStatInfo heroStatInfo = GameDataTable.Instance().GetCharacterInfo(
			0,
			maxMonsterInfo.No,
			maxMonsterInfo.Level,
			false);
		
		// A message box reports the monster number that has no character info, and null is still
		// returned.
		if( heroStatInfo == null ){
			MessageBox.ShowOk("Not found hero's vnum = "+ maxMonsterInfo.No, (bool _) =>{}, null, 10000, true);
		}
		
		return  heroStatInfo;
	}

	/// <summary>
	/// Resets the silent first-selection flag so the next time the screen opens, its automatic tab
	/// choice plays no sound.
	/// </summary>
	public void ToLobby()
	{
		WorldMapScript script = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if(script)
		{
			bFristShow = true;
			script.CloseEventDungeon();
		}
	}
	
	public void ToSoulShop()
	{
		WorldMapScript script = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if(script)
		{			
			script.OpenSoulShop();
		}
	}
	
	public void OnGuerillaReset()
	{
		StartCoroutine(GuerillaResetPorcess());
	}
	
	/// <summary>
	/// The reset needs, in order: a visible reset button, no guerilla entries used, a confirmed
	/// dialog and at least 300 cash. Only then is GUERRILLACOST_1 bought, and a successful purchase
	/// refreshes the counts.
	/// </summary>
	public IEnumerator GuerillaResetPorcess()
	{
		if(myGuerillaResetBtn.gameObject.activeSelf == false)
		{
			yield return MessageBox.ShowOk("Text_NotResetGuerilla", (bool _) => {});
			yield break;
		}
		
		if(UserDataManager.Instance().userinfo.guerillaCost != 0)
		{
			yield return MessageBox.ShowOk("Text_GuerillaReset_02", (bool _) => {});
			yield break;
		}
		
		bool bCancel = false;
		yield return MessageBox.ShowYesNo("Text_GuerillaReset_01", (bool r) => {bCancel = r;} );
		
		if(bCancel == true) yield break;
		
		if(UserDataManager.Instance().userinfo.cash < 300)
		{
			yield return MessageBox.ShowOk("Text_NotEnoughCash", (bool _) => {});
			yield break;
		}
		
		bool isSuscess = false;		
		yield return StartCoroutine(UserDataManager.Instance().BuyResource(CProductData.PRODUCT_TYPE.GUERRILLACOST_1, (bool r) => { isSuscess = r; }));
		
		if(isSuscess == true)
		{
			yield return MessageBox.ShowOk("Text_GuerillaReset_03", (bool _) => {});
			yield return StartCoroutine(UpdateGuerillaDungeonInfo());
		}
		else
		{
			yield return MessageBox.ShowOk("Text_NotResetGuerilla", (bool _) => {});
			yield break;
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Steps to the next difficulty in enum order, wrapping to EASY on reaching HELL so HELL is
	/// never picked. It then rebuilds the list of the first selected prop tab.
	/// </summary>
	public void OnGemDungeonDiffculty()
	{
		if (dungeonType != WORLD_TYPE.PROP)
	    {
	       return;
	    }
		
		GemDifficulty = GemDifficulty+1;
		
		if(GemDifficulty == DUNGEON_DIFFICULTY.HELL)
		{
			GemDifficulty = DUNGEON_DIFFICULTY.EASY;
		}
		
		GemDifficultyLabel.text = Localization.Get(string.Format("Text_Difficulty_{0}", GemDifficulty.ToString()));
		
		foreach(UIToggle act in propButtons)
		{
			if(act.value == true)
			{
				OnToggleDungeon(act);
				break;
			}
		}
	}
	
	/// <summary>
	/// Shows the hard effect and an entry condition text for any difficulty other than EASY.
	/// </summary>
	protected void UpdateGemDungeonEnterProp(int act)
	{
		if(dungeonType != WORLD_TYPE.PROP)
			return;
		
		// EASY (0) is taken as the plain difficulty, which has no entry condition or hard
		// effect.
		if(GemDifficulty == DUNGEON_DIFFICULTY.EASY)	
		{
			GemDifficultyEnterInfo.SetActive(false);
			GemHardEffect.SetActive(false);
		}
		else
		{
			GemHardEffect.SetActive(true);
			GemDifficultyEnterInfo.SetActive(true);
			// The condition text key includes the act number, so act 3 reads "Text_EnterProp_3".
			GemDifficultyEnterInfoLabel.text = Localization.Get(string.Format("Text_EnterProp_{0}", act));
		}
	}
}
