/*
 * Shows weekly arena hall-of-honor entries as still, gold-material hero models that the view steps
 * through one at a time. Entries come from the server one page of three at a time. CurSpotIdx is a
 * running index across all pages: its remainder by PageLength picks the entry in List for the
 * loaded Page, and its remainder by HeroSpots.Length picks the spot. OnPrev and OnNext change that
 * index and either slide to the new spot with MoveSpot or, on crossing a page boundary, reload
 * through InitializeProcess, which builds the models and then slides. bInitialized and bMoving
 * make input wait while either runs, and OnBattle starts a friend battle against the shown entry's
 * party.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ARENA_TIER = CSDataLibrary.CArenaDefine.ARENA_TIER;

public class HallOfArenaScript : MonoBehaviour
{
	/// <summary>
	/// Entries requested per server page, and so the most models placed per load.
	/// </summary>
	protected const int PageLength = 3;
	
	public Material GoldenMaterial;
	public GameObject[] HeroSpots;
	public HeroSlot[] HeroSlots;
	public GameObject BlockObj;
	public GameObject[] BlockBase;
	public float BlockOffset;
	public GameObject InfoContainer;
	public GameObject UserInfoContainer;
	public GameObject UnRankContainer;
	public GameObject UnRankObjectPrefab;
	public Transform CameraRoot;
	public ArenaOpponentUserSlot UserSlot;
	public UILabel DateLabel;
	
	public PartyScript PartySetupPanel;
	
	public GameObject PrevButton;
	public GameObject NextButton;
	
	/// <summary>
	/// False while InitializeProcess runs; OnPrev and OnNext ignore input until it is set again.
	/// </summary>
	protected bool bInitialized = false;
	protected int Page = 0;
	protected int TotalPage = 0;
	
	protected int CurSpotIdx = 0;
	protected HallOfHonorInformation[] List;
	/// <summary>
	/// Set when OnBattle launches a battle and cleared at the start of each InitializeProcess;
	/// static, so it outlives this instance.
	/// </summary>
	public static bool BattleMode = false;
	
	public void Initialize()
	{
		StartCoroutine(InitializeProcess(0));
	}
	
	/// <summary>
	/// The date is moved back one day before taking the week number, so with Monday as the week
	/// start a Monday date reports the previous week; CalendarWeekRule.FirstDay makes the week
	/// holding the first of January week 1.
	/// </summary>
	public static string MakeDateString(DateTime date)
	{
		date = date.AddDays(-1);
		return string.Format(Localization.Get("Text_HallOfArena_DateFormat"), date.Year, System.Globalization.CultureInfo.CurrentUICulture.Calendar.GetWeekOfYear(date, System.Globalization.CalendarWeekRule.FirstDay, System.DayOfWeek.Monday));
	}
		
	/// <summary>
	/// Rebuilds one spot: removes any previous model, fills the Name and Date text, resolves the
	/// hero prefab, then instantiates it as a frozen statue. A given inPrefab is used as is with no
	/// load, and a non-zero costume number replaces the hero prefab path with the costume's FACE
	/// path.
	/// </summary>
	protected IEnumerator InitModel(GameObject HeroSpot, HallOfHonorInformation info, GameObject inPrefab = null)
	{
		// Controllers are deactivated before Destroy because Destroy only takes effect at the end
		// of the frame; passing true also finds inactive ones.
		foreach (PlayerController oldCtrlr in HeroSpot.GetComponentsInChildren<PlayerController>(true))
		{
			oldCtrlr.gameObject.SetActive(false);
			Destroy(oldCtrlr.gameObject);
		}
		TransformAnimation oldObj = HeroSpot.GetComponentInChildren<TransformAnimation>();
		if (oldObj)
		{
			Destroy(oldObj.gameObject);
		}
		
		TextMesh Name;
		if (UtilFunctions.GetChildComponentByName<TextMesh>(HeroSpot, "Name", out Name))
		{
			Name.text = info.name;
		}
		TextMesh Date;
		if (UtilFunctions.GetChildComponentByName<TextMesh>(HeroSpot, "Date", out Date))
		{
			Date.text = MakeDateString(info.date);
		}
		GameObject labelObj = UtilFunctions.FindChild(HeroSpot, "Labels", true);
		if (labelObj)
		{
			labelObj.SetActive(true);
		}
		
		GameObject prefab = inPrefab;
		if (info.leader_vnum != 0)
		{
			CSDataLibrary.CHeroData heroInfo = GameDataTable.Instance().GetHeroInfo(info.leader_vnum);
			string prefab_path = (heroInfo != null) ? heroInfo.PREFAB : null;
			if (info.leader_cnum != 0)
			{
				CHeroCostumeData costum = GameDataTable.Instance().GetHeroCostumeData(info.leader_cnum);
				prefab_path = costum.FACE;
			}
			if (null == prefab)
			{
				// Loading is asynchronous; prefab is only assigned by the callback, so it is
				// checked after the coroutine finishes.
				yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(prefab_path, delegate(GameObject loadedPrefab) { prefab = loadedPrefab; }));
			}
		}
		
		// A zero leader number with no inPrefab leaves prefab null, so the spot shows its labels
		// but no model.
		if (prefab)
		{
			GameObject hero = Instantiate(prefab) as GameObject;
			PlayerController pc = hero.GetComponent<PlayerController>();
			if (pc != null)
			{
				pc.enabled = false;
			}
			EffectController ec = hero.GetComponent<EffectController>();
			if (ec != null)
			{
				ec.enabled = false;
			}
			ScenarioMaterial sm = hero.GetComponent<ScenarioMaterial>();
			if (sm != null)
			{
				sm.enabled = false;
			}
			hero.transform.SetParent(HeroSpot.transform, false);
			
			// Each renderer gets its own copy of GoldenMaterial carrying over the original main
			// and _MaskTex textures, so texture detail survives the material swap.
			foreach (SkinnedMeshRenderer skin in hero.GetComponentsInChildren<SkinnedMeshRenderer>())
			{
				Texture mainTex = skin.material.mainTexture;
				Texture specTex = skin.material.GetTexture("_MaskTex");
				skin.material = new Material(GoldenMaterial);
				skin.material.mainTexture = mainTex;
				skin.material.SetTexture("_MaskTex", specTex);
			}
			
			foreach(ParticleSystem ps in hero.GetComponentsInChildren<ParticleSystem>()) 
			{
				ps.gameObject.SetActive(false);
			}
			// Playing Idle from time 0 with speed 0 holds the first frame as a fixed pose.
			Animator animator = hero.GetComponent<Animator>();
			if (animator)
			{
				animator.Play("Idle", 0, 0.0f);
				animator.speed = 0.0f;
			}
			if (hero)
			{
				hero.gameObject.SetActive(true);
			}
		}
	}
	/// <summary>
	/// True while MoveSpot animates; blocks OnPrev and OnNext.
	/// </summary>
	private bool bMoving = false;
	protected IEnumerator MoveSpot(GameObject HeroSpot)
	{
		bMoving = true;
		
		int idx = CurSpotIdx % PageLength;
		if (PrevButton)
		{
			// Prev shows while this page has entries after idx or more pages remain; Next shows
			// unless on the very first entry. Example: page 0 of two, idx 0, three entries gives
			// Prev on and Next off.
			PrevButton.SetActive(idx < (List.Length - 1) || Page < TotalPage - 1);
		}
		if (NextButton)
		{
			NextButton.SetActive(idx > 0 || Page > 0);
		}
		
		if (idx < List.Length)
		{
			if (InfoContainer)
				InfoContainer.SetActive(false);
			SetUserInformation(List[idx]);
			if (InfoContainer)
				InfoContainer.SetActive(true);
		}
		
		// Over half a second (t grows by twice deltaTime) BlockObj is shifted by the distance the
		// spot's x would travel to the camera root, eased through SinFactor; the start x is read
		// once, so the shift is measured from where the spot stood when the move began.
		float startPosX = HeroSpot.transform.position.x;
		float targetPosX = CameraRoot.transform.position.x;
		Vector3 blockPos = BlockObj.transform.position;
		float t = 0.0f;
		while (t < 1.0f)
		{
			t += Time.deltaTime * 2.0f;
			float newX = Mathf.Lerp(startPosX, targetPosX, UtilFunctions.SinFactor(t));
			BlockObj.transform.position = new Vector3(blockPos.x - (startPosX - newX), blockPos.y, blockPos.z);
			yield return null;
		}
		bMoving = false;
	}

	protected void SetUserInformation(HallOfHonorInformation info)
	{
		if (DateLabel)
		{
			DateLabel.text = MakeDateString(info.date);
		}
		if (UnRankContainer)
		{
			UnRankContainer.SetActive(info.tier == ARENA_TIER.UNRANK);
		}
		
		// A zero nfguid hides the user panel and skips the party display; date and unrank state
		// were already set above.
		if (info.nfguid == 0)
		{
			if (UserInfoContainer)
				UserInfoContainer.SetActive(false);
			return;
		}
		else
		{
			if (UserInfoContainer)
				UserInfoContainer.SetActive(true);
		}
		
		if (UserSlot)
		{
			UserSlot.Initialize(info);
			UserSlot.LevelLabel.text = string.Format("{0}", info.level);
		}
		
		long[] party = new long[]
		{
			info.party_slot0,
			info.party_slot1,
			info.party_slot2,
			info.party_slot3,
			info.party_slot4,
		};
		
		Dictionary<long, NewItemInformation> items = info.itemInfo.ToDictionary(v => v.id, v => v);
		
		// Each slot is hidden first and shown only when its party entry is non-zero and found in
		// heroInfo; slots beyond the five party entries are left as they were.
		for (int i = 0; i < HeroSlots.Length && i < party.Length; i++)
		{
			HeroSlot slot = HeroSlots[i];
			if (slot == null)
				continue;
			slot.gameObject.SetActive(false);
			if (party[i] == 0)
				continue;
			CharacterInformation charInfo = info.heroInfo.Find(v => v.id == party[i]);
			if (charInfo == null)
				continue;
			// A copy is shown rather than the entry itself, with the shared item map attached and
			// its id set to 0.
			CharacterInformation clone = new CharacterInformation();
			clone.Clone(charInfo);
			clone.ITEMS = items;
			clone.id = 0L;
			slot.Initialize(clone);
			slot.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Loads the given page, places its models and moves to the current spot. CurSpotIdx is not
	/// changed here, so callers set it before the load.
	/// </summary>
	protected IEnumerator InitializeProcess(int inPage)
	{
		bInitialized = false;
		BattleMode = false;
		
		if (UserDataManager.Instance().userinfo == null)
		{
			yield return StartCoroutine(UserDataManager.Instance().Login(string.Empty, true, null, delegate(bool b) { }));
		}
		
		yield return StartCoroutine(UserDataManager.Instance().GetHallOfHonor(UserDataManager.HALL_OF_HONOR_MODE.Arena, inPage, PageLength, delegate(HallOfHonorInformation[] inList, int inTotalPage)
		                                                                      {
			List = inList;
			TotalPage = inTotalPage;
		}));
		Page = inPage;
		// With no entries the method ends ready for input without building models or moving.
		if (List == null || List.Length == 0)
		{
			bInitialized = true;
			yield break;
		}

		for (int i = 0; i < List.Length; ++i)
		{
			// Spots are chosen by the global entry index, matching the spot MoveSpot uses, so
			// entry i of page p sits at spot (p*3+i) modulo the spot count.
			GameObject HeroSpot = HeroSpots[(Page * PageLength + i) % HeroSpots.Length];

			bool unRank = List[i].tier == ARENA_TIER.UNRANK;
			yield return StartCoroutine(InitModel(HeroSpot, List[i], unRank ? UnRankObjectPrefab : null));
		}
		
		yield return StartCoroutine(MoveSpot(HeroSpots[CurSpotIdx % HeroSpots.Length]));
		
		bInitialized = true;
		
		yield return null;
	}
	
	/// <summary>
	/// Lays out the BlockBase pieces leftward from the block index of the current spot, stepping
	/// back one block near page edges. Example with three bases: moving prev to CurSpotIdx 3 gives
	/// Loc 0 and Idx 1-1 = 0, so bases 0, 1 and 2 go to x 0, -BlockOffset and -2*BlockOffset.
	/// </summary>
	public void RepositionBlocks(bool bMoveDirPrev)
	{
		int Loc = CurSpotIdx % PageLength;
		int Idx = CurSpotIdx / PageLength;
		if (bMoveDirPrev && Loc <= 1)
		{
			Idx -= 1;
		}
		if (!bMoveDirPrev && Loc == 0)
		{
			Idx -= 1;
		}
		for (int i = Idx; i < Idx + BlockBase.Length; ++i)
		{
			GameObject baseObj = BlockBase[((i % BlockBase.Length) + BlockBase.Length) % BlockBase.Length];
			// Blocks are laid out leftward by index, with the wrapped modulo keeping the array index
			// non-negative when Idx is -1.
			baseObj.transform.localPosition = new Vector3(-BlockOffset * i, baseObj.transform.localPosition.y, 0.0f);
		}
	}
	
	public void OnPrev()
	{
		if (bMoving || !bInitialized)
			return;
		++CurSpotIdx;
		RepositionBlocks(true);
		
		// A multiple of PageLength is the first entry of the next page, which is loaded and then
		// moved to.
		if (CurSpotIdx % PageLength == 0)
		{
			StartCoroutine(InitializeProcess(Page + 1));
		}
		else
		{
			StartCoroutine(MoveSpot(HeroSpots[CurSpotIdx % HeroSpots.Length]));
		}
	}
	
	public void OnNext()
	{
		if (bMoving || !bInitialized)
			return;
		// Index 0 is the first entry, so there is nothing before it.
		if (CurSpotIdx == 0)
			return;
		--CurSpotIdx;
		RepositionBlocks(false);
		
		// Stepping below a page start lands on the last entry of the previous page, which is
		// loaded first.
		if (CurSpotIdx % PageLength == (PageLength - 1))
		{
			StartCoroutine(InitializeProcess(Page - 1));
		}
		else
		{
			StartCoroutine(MoveSpot(HeroSpots[CurSpotIdx % HeroSpots.Length]));
		}
	}
	
	/// <summary>
	/// Opens party setup for a friend battle against the shown entry, first switching AutoBattle on
	/// if it is 0.
	/// </summary>
	public void OnBattle(UIButton button)
	{
		if (PartySetupPanel)
		{
			if (PlayerPrefsScript.GetInt("AutoBattle") == 0)
			{
				PlayerPrefsScript.SetInt("AutoBattle", 1);
			}
			PartySetupPanel.gameObject.SetActive(true);
			PartySetupPanel.Initialize(WORLD_TYPE.FRIEND_BATTLE, 1, 1, DUNGEON_DIFFICULTY.EASY, delegate(Party inParty)
				{
				// A null party means setup closed without a choice, so the panel is only hidden.
				if (inParty == null)
				{
					PartySetupPanel.gameObject.SetActive(false);
					return;
				}
				Party OpponentParty = new Party();
				
				int idx = CurSpotIdx % PageLength;
				HallOfHonorInformation info = List[idx];
				OpponentParty.leader = info.partyLeader;
				OpponentParty.slot0 = info.party_slot0;
				OpponentParty.slot1 = info.party_slot1;
				OpponentParty.slot2 = info.party_slot2;
				OpponentParty.slot3 = info.party_slot3;
				OpponentParty.slot4 = info.party_slot4;
				
				GameObject TempObj = new GameObject("EnterStageScript_Inst");
				EnterStageScript inst = TempObj.AddComponent<EnterStageScript>();
					
				// The opponent's heroes are cloned into a map by id, all sharing the item map and
				// the rune map, which is empty when the entry has no rune data.
				Dictionary<long, NewItemInformation> items = info.itemInfo.ToDictionary(v => v.id, v => v);
				Dictionary<long, RuneInformation> runes = info.runeInfo != null ? info.runeInfo.ToDictionary(v => v.id, v => v) : new Dictionary<long, RuneInformation>();
				Dictionary<long, CharacterInformation> heroInfo = new Dictionary<long, CharacterInformation>();
				for (int i = 0; i < info.heroInfo.Count; ++i)
				{
					CharacterInformation clone = new CharacterInformation();
					clone.Clone(info.heroInfo[i]);
					clone.ITEMS = items;
					clone.RUNES = runes;
					if (heroInfo.ContainsKey(clone.id))
					{
						Debug.LogError("Duplicate char id in enemyHeroInfo: " + clone.id);
					}
					heroInfo.Add(clone.id, clone);
				}
				
				inst.InitializeFriendBattle(inParty, UserDataManager.Instance().charInfo, OpponentParty, heroInfo, info.name, info.level, true);
				BattleMode = true;
			}, null);
		}
	}
	
	public void OnClose()
	{
		StartCoroutine(BackToWorldMap());
	}
	/// <summary>
	/// Shows loading progress and, when the page door exists, records Arena as the current world
	/// map menu before sending the door to the world map.
	/// </summary>
	private IEnumerator BackToWorldMap()
	{
		UtilFunctions.GetLoadingProgress(0);
		
		GameObject Door_Inst = UtilFunctions.GetPageDoor();
		
		if(Door_Inst)
		{
			WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Arena;
			
			Door_Inst.SetActive(true);
			Door_Inst.GetComponent<PageDoorScript>().MoveToWorldMap();
			Door_Inst.GetComponent<PageDoorScript>().Initialize(WORLD_TYPE.DUNGEON, 0, 0, DUNGEON_DIFFICULTY.EASY);
		}
		
		yield return null;
	}
}
