/*
 * Runs a hero inventory screen. A row of left-hand toggles switches between info, enhancement
 * (fusion, promotion and limit break), awakening, equipment, rune, transcendence and party panels,
 * and each mode fills the shared hero grid with its own set of heroes through RefreshAllHeroes and
 * RefreshHeroInventory. Taps on grid slots go to the OnHeroUID coroutine, which uses the mode
 * flags to decide what a tap means: pick a target, add or remove a material, mark a hero for bulk
 * sale, edit favorites, or show the hero and its 3D preview model. SelectedCharacterID is the
 * selection that most paths read and write, so each toggle handler sets its mode flag before it
 * refreshes the grid. Selling, locking, party saving and favorite-slot unlocking run as coroutines
 * that confirm through message boxes before they call UserDataManager, while Update keeps the
 * preview camera framed on the loaded model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WorldInventoryScript : MonoBehaviour
{
	/// <summary>
	/// Menu that Initialize opens on top of the info view. LIMITBREAK opens the enhancement toggle
	/// the same way ENHANCE does, and GRINDER opens the equipment toggle with bForceToGrinder set.
	/// </summary>
	public enum CurrentMenu
	{
		INFO,
		ENHANCE,
		AWAKE,
		EQUIP,
		TRANSCENDENCE,
		RUNE,
		GRINDER,
		LIMITBREAK
	}

	/// <summary>
	/// Initialize writes the requested menu here, switches the matching toggle, then puts it back
	/// to INFO. It therefore holds another value only while that call is running, and only when
	/// more than one left toggle exists.
	/// </summary>
	public static CurrentMenu currentMenu;

	public HeroInventoryDoc heroInventory;

	public HeroInformationScript heroInformationScript;

	public HeroDetailStatInfoScript heroDetailstatInfoScript;

	public HeroSlot heroSummaryInfo;

	public HeroFusionScript heroFusionScript;

	public HeroPromoteScript heroPromoteScript;

	public HeroLimitBreakScript heroLimitBreakScript;

	public HeroAwakeScript heroAwakeScript;

	public HeroPartyScript heroPartyScript;

	public HeroEquipmentScript heroEquipmentScript;

	public HeroRuneScript heroRuneScript;

	public HeroTranscendenceScript heroTranscendenceScript;

	public HeroCostumeScript heroCostumeScript;

	public GameObject HeroInfoObject;

	public GameObject HeroMixInfoObj;

	public GameObject HeroMixInfoButton;

	public UIGrid HeroMixResultGrid;

	public HeroSlot HeroMixResultBase;

	/// <summary>
	/// PlayerPrefs key for whether the hero-mix info panel is visible, stored as 1 for shown and 0
	/// for hidden. Initialize reads it and OnHeroMixInfo writes it.
	/// </summary>
	private const string PREFS_SHOW_HEROMIX_INFO = "SHOW_HEROMIX_INFO";

	public UIWidget bound_top;

	public UIWidget bound_bottom;

	public GameObject changeEffect;

	/// <summary>
	/// Index order used throughout: 0 info, 1 enhancement, 2 equipment, 3 awaken, 4 transcendence,
	/// 5 rune. When the screen is opened without a world map, the last element is hidden.
	/// </summary>
	public UIToggle[] LeftMainMenus;

	/// <summary>
	/// The toggle most recently switched on. OnEquip uses it to return to the previous menu when
	/// the equipment menu is tutorial-locked.
	/// </summary>
	public UIToggle prevToggle;

	public GameObject heroInfoPopupPrefab;

	public GameObject filterWindowPopup;

	/// <summary>
	/// While set, the filter window counts as closing. Initialize and InvokeFilterPopupClosing
	/// clear it.
	/// </summary>
	protected bool filterWindowPopupClosing;

	public GameObject sortWindowPopup;

	/// <summary>
	/// OnSort ignores clicks while this is set. InvokeSortPopupClosing and Initialize clear it.
	/// </summary>
	protected bool sortWindowPopupClosing;

	public UILocalize heroInfofilterName;

	public UILocalize heroInfoSortName;

	public UILabel heroAmountLabel;

	public UILabel FavoriteMenuLabel;

	public GameObject FavoritePopup;

	public GameObject FavoriteEditLock;

	/// <summary>
	/// Number of heroes RefreshHeroInventory put in the grid after the favorite filter.
	/// RefreshHeroAmount reuses it to rebuild the count label.
	/// </summary>
	protected int myHeroAmount;

	/// <summary>
	/// When true, ToLobbyProcess clears it and asks the world map to switch from town to the world
	/// map after the inventory closes.
	/// </summary>
	public static bool IsDefeatResultGo = false;

	/// <summary>
	/// The 3D model currently shown. InitLoadHero replaces it, CloseInventory destroys it, and
	/// Update, OnDrag and TouchAnim read it.
	/// </summary>
	protected GameObject previewModelInst;

	public GameObject SlotExpendPopup;

	public UIToggle lockToggle;

	public UILabel lockLabel;

	public GameObject sellButton;

	public GameObject lockButton;

	public GameObject costumeButton;

	/// <summary>
	/// Zero means no hero is selected. In fusion, promote, limit-break and transcendence modes it
	/// is the target hero; in the viewing modes it is the hero on display.
	/// </summary>
	public long SelectedCharacterID;

	public SkillLevelUpScript skilllevelupScript;

	/// <summary>
	/// Mode flags set by the toggle handlers. Several can be true together: bHeroFusionMode stays
	/// on while promote or limit break runs as its sub-mode, so the code checks these flags in a
	/// fixed order.
	/// </summary>
	private bool bHeroPartyMode;

	private bool bHeroFusionMode;

	private bool bHeroPromoteMode;

	private bool bHeroLimitBreakMode;

	private bool bHeroAwakeMode;

	private bool bHeroEquipMode;

	private bool bHeroRuneMode;

	private bool bHeroInofoMode;

	private bool bheroTranscendenceMode;

	/// <summary>
	/// Lets the first selection in info mode play no change-hero sound. Later selections play the
	/// sound.
	/// </summary>
	private bool bHeroInofoFirstShow;

	/// <summary>
	/// Object that ToLobbyProcess switches back on when the screen closes without a world map.
	/// </summary>
	protected GameObject activeWhenClosing;

	public HeroSelectSellScript heroSelectSellScript;

	/// <summary>
	/// Running sum of the sell prices of the heroes in SelectSellHeroUIDs. OnHeroUID adds or
	/// subtracts the same price a hero contributed, so the two stay in step.
	/// </summary>
	protected int SelectedSellHeorPrice;

	protected List<long> SelectSellHeroUIDs = new List<long>(0);

	protected bool SelectSellMode;

	public UnityEngine.GameObject[] favoriteLocks;

	public HeroFavoriteEditScript heroFavoriteEditScript;

	protected bool FavoriteEditMode;

	public UnityEngine.GameObject heroStatInfo;

	/// <summary>
	/// List reused by promote target selection so each selection does not allocate a new one.
	/// </summary>
	private List<CharacterInformation> promoteMaterials;

	/// <summary>
	/// Set by Initialize for the GRINDER menu. OnEquip reads it to open the equipment panel on its
	/// third sub-tab.
	/// </summary>
	private bool bForceToGrinder;

	/// <summary>
	/// Makes InitLoadHero coroutines run one after another: a later load waits until the running
	/// one clears this flag.
	/// </summary>
	private bool bLoading;

	/// <summary>
	/// Key of the model last requested. InitHero skips loading when vnum, cnum and costume state
	/// all match. Initialize zeroes vnum and cnum so the next request loads again.
	/// </summary>
	private int lastLoadedHeroVnum;

	private int lastLoadedHeroCnum;

	private CostumeState lastLoadedCostumeState;

	/// <summary>
	/// Blocks a second SavePartyInfos while a save is running. SavePartyProcess clears it when it
	/// finishes.
	/// </summary>
	private bool bSavingParty;

	/// <summary>
	/// Stops TouchAnim from being started again while it is already playing.
	/// </summary>
	private bool bPlayingAnim;
	/// <summary>
	/// Mutes the button sound the first time OnInfo turns on, since Initialize switches that toggle
	/// in code.
	/// </summary>
	private bool bFirstShowInfo = true;

	/// <summary>
	/// Field of view that Update eases the preview camera toward, clamped to 10–25 degrees.
	/// </summary>
	private float targetFov;

	/// <summary>
	/// Hero id mapped to its favorite slot index. SelectedSellProcess collects these so all of them
	/// can be released in one call before selling.
	/// </summary>
	private Dictionary<long, int> tempFavoriteHeroes = new Dictionary<long, int>();

	public bool CHANGE_COSTUME
	{
		get
		{
			return heroCostumeScript.CHANGE_COSTUME;
		}
	}

	/// <summary>
	/// Looks the id up with the dictionary indexer, so a nonzero id missing from charInfo throws.
	/// OffSelectSell resets the id to zero when the hero no longer exists.
	/// </summary>
	protected CharacterInformation SELECTED_CHARINFO
	{
		get
		{
			if (SelectedCharacterID == 0L)
			{
				return null;
			}
			return UserDataManager.Instance().charInfo[SelectedCharacterID];
		}
	}

	/// <summary>
	/// Chooses the hero set by mode, in this order: limit break (the target's vnum group), fusion
	/// (every hero), transcendence (its material list, or an empty grid), otherwise all heroes.
	/// After that it picks a first hero if nothing is selected and finishes with OnRefreshHeroes,
	/// which reapplies the highlights.
	/// </summary>
	protected void RefreshAllHeroes(bool bForce = false, bool bIgnoreFavorite = false)
	{
		Dictionary<long, CharacterInformation> _charInfo = UserDataManager.Instance().charInfo;
		// Checked before fusion because bHeroFusionMode is still true while limit break is active.
		if (bHeroLimitBreakMode)
		{
			CharacterInformation[] infos = GetLimitBreakMaterial();
			RefreshHeroInventory(infos.ToArray(), bForce, false, bIgnoreFavorite);
		}
		else if (bHeroFusionMode)
		{
			CharacterInformation[] charInfoList = GetFusionMaterial();
			RefreshHeroInventory(charInfoList, bForce, false, bIgnoreFavorite);
		}
		else if (bheroTranscendenceMode)
		{
			if (heroTranscendenceScript.GetTranscendenceMtl(SelectedCharacterID) == null || heroTranscendenceScript.GetTranscendenceMtl(SelectedCharacterID).Length == 0)
			{
				ZeroHeroInventory();
			}
			else
			{
				RefreshHeroInventory(heroTranscendenceScript.GetTranscendenceMtl(SelectedCharacterID), false, false, false);
			}
			// Transcendence leaves here, so it skips auto-selection and OnRefreshHeroes.
			return;
		}
		else
		{
			RefreshHeroInventory(_charInfo.Values.ToArray(), bForce, false, bIgnoreFavorite);
		}
		long firstHeroId = heroInventory.GetFirstHeroId();
		// The grid can report no first hero, for example after the favorite filter empties it. In
		// that case the full hero list is sorted with the grid's sort and its head is used. The id
		// stays 0 when the user owns no heroes.
		if (firstHeroId == 0L)
		{
			List<CharacterInformation> list = UserDataManager.Instance().charInfo.Values.ToList();
			heroInventory.ApplySort(list);
			if (list.Count > 0)
			{
				firstHeroId = list.First().id;
			}
		}
		// In these modes the first tap chooses a target or toggles membership, so no hero is
		// selected automatically.
		bool canAutoSelect = !SelectSellMode && !FavoriteEditMode && !bheroTranscendenceMode && !bHeroFusionMode;
		if (canAutoSelect && SelectedCharacterID == 0L)
		{
			StartCoroutine(OnHeroUID(firstHeroId));
		}
		OnRefreshHeroes();
	}

	/// <summary>
	/// Turning on shows the party panel and loads dungeon party 0. Turning off saves every party
	/// the panel recorded in savedParties, but only if it recorded any.
	/// </summary>
	public void OnParty(UIToggle toggle)
	{
		if (toggle.value)
		{
			bHeroPartyMode = true;
			heroPartyScript.gameObject.SetActive(true);
			heroCostumeScript.gameObject.SetActive(false);
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			RefreshAllHeroes();
			heroPartyScript.Initialize(PARTY_TYPE.DUNGEON, 0);
			prevToggle = toggle;
			OffSelectSell();
		}
		else
		{
			bHeroPartyMode = false;
			if (heroPartyScript.savedParties.Count > 0)
			{
				StartCoroutine(SavePartyInfos());
			}
			heroPartyScript.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Refreshes the grid and, when a world map exists, puts it into inventory preview mode and
	/// loads the model of the selected hero. If that hero is gone or none is selected, it falls
	/// back to the first hero in grid or sort order.
	/// </summary>
	protected void InitModelView()
	{
		FavoriteMenuLabel.text = Localization.Get("Text_FavoriteMenu");
		RefreshAllHeroes();
		WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
		if (worldMap != null)
		{
			worldMap.SetInvPreviewMode(true);
			CharacterInformation charInfo = null;
			if (UserDataManager.Instance().charInfo.ContainsKey(SelectedCharacterID))
			{
				charInfo = UserDataManager.Instance().charInfo[SelectedCharacterID];
			}
			if (charInfo == null)
			{
				long firstHeroId = heroInventory.GetFirstHeroId();
				if (firstHeroId == 0L)
				{
					List<CharacterInformation> list = UserDataManager.Instance().charInfo.Values.ToList();
					heroInventory.ApplySort(list);
					if (list.Count > 0)
					{
						firstHeroId = list.First().id;
					}
				}
				SelectedCharacterID = firstHeroId;
				charInfo = UserDataManager.Instance().charInfo[SelectedCharacterID];
			}
			InitHero(charInfo.vnum, charInfo.cnum, charInfo.show_style);
		}
	}

	/// <summary>
	/// Shows the information panel and the preview model. Turning off also clears both first-show
	/// flags, so later selections play their sounds.
	/// </summary>
	public void OnInfo(UIToggle toggle)
	{
		if (toggle.value)
		{
			if (bFirstShowInfo)
			{
				bFirstShowInfo = false;
			}
			else
			{
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			}
			bHeroInofoMode = true;
			HeroInfoObject.SetActive(true);
			InitModelView();
			prevToggle = toggle;
			heroCostumeScript.gameObject.SetActive(false);
			OffSelectSell();
		}
		else
		{
			OffSelectSell();
			bHeroInofoMode = false;
			bFirstShowInfo = false;
			bHeroInofoFirstShow = false;
			HeroInfoObject.SetActive(false);
		}
	}

	/// <summary>
	/// The fusion panel is initialized with the current selection before the refresh, so
	/// OnRefreshHeroes can highlight its target and material slots. Turning off also clears the
	/// promote and limit-break sub-modes and hides their panels.
	/// </summary>
	public void OnEnhancement(UIToggle toggle)
	{
		if (toggle.value)
		{
			bHeroFusionMode = true;
			heroFusionScript.gameObject.SetActive(true);
			heroPromoteScript.gameObject.SetActive(false);
			heroLimitBreakScript.gameObject.SetActive(false);
			heroCostumeScript.gameObject.SetActive(false);
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			heroFusionScript.Initialize(SELECTED_CHARINFO);
			RefreshAllHeroes();
			prevToggle = toggle;
			OffSelectSell();
		}
		else
		{
			bHeroFusionMode = false;
			bHeroPromoteMode = false;
			bHeroLimitBreakMode = false;
			heroFusionScript.gameObject.SetActive(false);
			heroLimitBreakScript.gameObject.SetActive(false);
			heroPromoteScript.gameObject.SetActive(false);
		}
	}

	public void OnAwake(UIToggle toggle)
	{
		if (toggle.value)
		{
			bHeroAwakeMode = true;
			heroAwakeScript.gameObject.SetActive(true);
			heroCostumeScript.gameObject.SetActive(false);
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			RefreshAllHeroes();
			heroAwakeScript.Initialize(SELECTED_CHARINFO);
			prevToggle = toggle;
			OffSelectSell();
		}
		else
		{
			heroAwakeScript.gameObject.SetActive(false);
			bHeroAwakeMode = false;
		}
	}

	/// <summary>
	/// When tutorial rules lock this menu, a tooltip appears and the previous toggle and its
	/// handler are brought back. If the previous menu was rune, info is opened instead.
	/// </summary>
	public void OnEquip(UIToggle toggle)
	{
		if (toggle.value)
		{
			string text = string.Empty;
			if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out text))
			{
				UtilFunctions.CreateTooltipBox(toggle.transform.position, text, true, false, 3);
				if (prevToggle != null && prevToggle != LeftMainMenus[5])
				{
					prevToggle.value = true;
				}
				if (prevToggle == LeftMainMenus[0])
				{
					OnInfo(prevToggle);
				}
				else if (prevToggle == LeftMainMenus[1])
				{
					OnEnhancement(prevToggle);
				}
				else if (prevToggle == LeftMainMenus[3])
				{
					OnAwake(prevToggle);
				}
				else if (prevToggle == LeftMainMenus[4])
				{
					OnTranscendence(prevToggle);
				}
				else if (prevToggle == LeftMainMenus[5])
				{
					LeftMainMenus[0].value = true;
					OnInfo(LeftMainMenus[0]);
				}
			}
			else
			{
				bHeroEquipMode = true;
				heroEquipmentScript.gameObject.SetActive(true);
				heroCostumeScript.gameObject.SetActive(false);
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
				RefreshAllHeroes();
				heroEquipmentScript.Initialize(SelectedCharacterID);
				prevToggle = toggle;
				OffSelectSell();
				// Grinder entry: the first sub-tab is stopped from activating by default and the
				// third sub-toggle is switched on. If that toggle is already on, assigning true
				// again would not switch anything, so its handler is called directly.
				if (bForceToGrinder)
				{
					heroEquipmentScript.mainMenuToggles[0].startsActive = false;
					UIToggle uIToggle = heroEquipmentScript.mainMenuToggles[2];
					if (!uIToggle.value)
					{
						uIToggle.value = true;
					}
					else
					{
						heroEquipmentScript.OnGrinderToggle(uIToggle);
					}
				}
			}
		}
		else
		{
			bHeroEquipMode = false;
			heroEquipmentScript.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the rune panel for the selected hero. Turning off only hides the panel and clears the
	/// flag.
	/// </summary>
	public void OnRune(UIToggle toggle)
	{
		if (toggle.value)
		{
			bHeroRuneMode = true;
			heroRuneScript.gameObject.SetActive(true);
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			RefreshAllHeroes();
			heroRuneScript.Initialize(SelectedCharacterID);
			prevToggle = toggle;
			OffSelectSell();
		}
		else
		{
			bHeroRuneMode = false;
			heroRuneScript.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Unlike the other menus this does not call RefreshAllHeroes: the grid holds the selected
	/// hero's transcendence materials, or nothing when there are none. Turning off re-enables the
	/// heroes the panel had marked as unable to transcend.
	/// </summary>
	public void OnTranscendence(UIToggle toggle)
	{
		if (toggle.value)
		{
			bheroTranscendenceMode = true;
			heroTranscendenceScript.gameObject.SetActive(true);
			heroCostumeScript.gameObject.SetActive(false);
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			heroTranscendenceScript.Initialize(SELECTED_CHARINFO);
			if (heroTranscendenceScript.GetTranscendenceMtl(SelectedCharacterID) == null || heroTranscendenceScript.GetTranscendenceMtl(SelectedCharacterID).Length == 0)
			{
				ZeroHeroInventory();
			}
			else
			{
				RefreshHeroInventory(heroTranscendenceScript.GetTranscendenceMtl(SelectedCharacterID));
			}
			heroInventory.SetSelectHeroStatus(SelectedCharacterID, true);
			prevToggle = toggle;
			OffSelectSell();
		}
		else
		{
			heroTranscendenceScript.gameObject.SetActive(false);
			SetCantHeroTransDisable(false, heroTranscendenceScript.GetCantTransHeroes());
			bheroTranscendenceMode = false;
		}
	}

	/// <summary>
	/// Applies one disabled state to each listed hero slot in the grid.
	/// </summary>
	public void SetCantHeroTransDisable(bool bDisable, long[] heroUIDs)
	{
		foreach (long hero_uid in heroUIDs)
		{
			heroInventory.SetDisableHero(hero_uid, bDisable);
		}
	}

	/// <summary>
	/// Resets selection, popups and the grid, leaves bulk-sell mode, then opens the requested menu.
	/// Assigning a toggle's value is what opens a menu here; when the toggle is already on, its
	/// handler is called directly instead. In visit-other-user mode only toggles 0, 2 and 5 stay
	/// usable, and the sell, lock and costume buttons are hidden.
	/// </summary>
	public void Initialize(CurrentMenu SelectMenu = CurrentMenu.INFO, GameObject activeWhenClosing = null)
	{
		this.activeWhenClosing = activeWhenClosing;
		if(HeroMixInfoObj != null)
			HeroMixInfoObj.SetActive(PlayerPrefsScript.GetInt(PREFS_SHOW_HEROMIX_INFO, 0) != 0);
		if (WorldMapScript.bVisitOtherUserMode)
		{
			for (int i = 0; i < LeftMainMenus.Length; i++)
			{
				if (i != 0 && i != 2 && i != 5)
				{
					UIWidget widget = LeftMainMenus[i].GetComponent<UIWidget>();
					UIToggle menuToggle = LeftMainMenus[i].GetComponent<UIToggle>();
					widget.alpha = 0.25f;
					menuToggle.enabled = false;
				}
			}
			if (sellButton != null)
			{
				sellButton.SetActive(false);
			}
			if (lockButton != null)
			{
				lockButton.SetActive(false);
			}
			if (costumeButton != null)
			{
				costumeButton.SetActive(false);
			}
		}
		if (skilllevelupScript != null && skilllevelupScript.gameObject.activeSelf)
		{
			skilllevelupScript.gameObject.SetActive(false);
		}
		SelectedCharacterID = 0L;
		lastLoadedHeroVnum = 0;
		lastLoadedHeroCnum = 0;
		filterWindowPopup.SetActive(false);
		filterWindowPopupClosing = false;
		sortWindowPopup.SetActive(false);
		sortWindowPopupClosing = false;
		HeroInfoObject.SetActive(false);
		heroInventory.Clear();
		heroInventory.SetSortMenu(false);
		OffSelectSell();
		currentMenu = SelectMenu;
		// For a menu other than info, the info toggle is turned off and InitModelView is called,
		// so the grid and model are set up before the target menu's handler runs.
		if (LeftMainMenus.Length > 1)
		{
			if (currentMenu != CurrentMenu.INFO)
			{
				LeftMainMenus[0].value = false;
				InitModelView();
			}
			else if (!LeftMainMenus[0].value)
			{
				LeftMainMenus[0].value = true;
			}
			else
			{
				OnInfo(LeftMainMenus[0]);
			}
			switch (currentMenu)
			{
			case CurrentMenu.ENHANCE:
			case CurrentMenu.LIMITBREAK:
				if (!LeftMainMenus[1].value)
				{
					LeftMainMenus[1].value = true;
				}
				else
				{
					OnEnhancement(LeftMainMenus[1]);
				}
				break;
			case CurrentMenu.EQUIP:
				bForceToGrinder = false;
				if (!LeftMainMenus[2].value)
				{
					LeftMainMenus[2].value = true;
				}
				else
				{
					OnEquip(LeftMainMenus[2]);
				}
				break;
			case CurrentMenu.GRINDER:
				bForceToGrinder = true;
				if (!LeftMainMenus[2].value)
				{
					LeftMainMenus[2].value = true;
				}
				else
				{
					OnEquip(LeftMainMenus[2]);
				}
				break;
			case CurrentMenu.AWAKE:
				if (!LeftMainMenus[3].value)
				{
					LeftMainMenus[3].value = true;
				}
				else
				{
					OnAwake(LeftMainMenus[3]);
				}
				break;
			case CurrentMenu.TRANSCENDENCE:
				if (!LeftMainMenus[4].value)
				{
					LeftMainMenus[4].value = true;
				}
				else
				{
					OnTranscendence(LeftMainMenus[4]);
				}
				break;
			case CurrentMenu.RUNE:
				if (!LeftMainMenus[5].value)
				{
					LeftMainMenus[5].value = true;
				}
				else
				{
					OnRune(LeftMainMenus[5]);
				}
				break;
			}
			currentMenu = CurrentMenu.INFO;
		}
		// With a world map, the screen fades in and favorite editing is allowed. Without one, the
		// info toggle and the last toggle are hidden and favorite editing is locked.
		WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if ((bool)worldMapScript)
		{
			worldMapScript.StartFading(false, null);
			FavoriteEditLock.SetActive(false);
		}
		else
		{
			LeftMainMenus[0].gameObject.SetActive(false);
			LeftMainMenus[LeftMainMenus.Length - 1].gameObject.SetActive(false);
			FavoriteEditLock.SetActive(true);
		}
		// Lock icons below FIRST_LOCKED_FAVORITE_SLOT_INDEX are hidden and the rest are shown.
		// With index 2 and five icons, icons 0–1 are hidden and 2–4 are shown.
		int firstLockedIndex = UserDataManager.Instance().FIRST_LOCKED_FAVORITE_SLOT_INDEX;
		for (int j = 0; j < firstLockedIndex; j++)
		{
			if (favoriteLocks.Length > j && favoriteLocks[j] != null)
			{
				favoriteLocks[j].SetActive(false);
			}
		}
		for (int k = firstLockedIndex; k < favoriteLocks.Length; k++)
		{
			if (favoriteLocks[k] != null)
			{
				favoriteLocks[k].SetActive(true);
			}
		}
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_HERO_INV_OPEN);
	}

	/// <summary>
	/// A null or empty array means all heroes, so an empty material list shows everything;
	/// ZeroHeroInventory is the way to show an empty grid. The grid is rebuilt only when it is
	/// forced, when the count differs, or when some hero is missing from it. Otherwise the existing
	/// slots stay in place.
	/// </summary>
	public void RefreshHeroInventory(CharacterInformation[] data = null, bool bForce = false, bool bFixedScrollView = false, bool bIgnoreFavorite = false)
	{
		if (data == null || data.Length == 0)
		{
			data = UserDataManager.Instance().charInfo.Values.ToArray();
		}
		if (WorldMapScript.bVisitOtherUserMode)
		{
			// The count uses the list before the favorite filter. With 30 heroes and 40 slots the
			// label reads "30/40".
			heroAmountLabel.text = data.Length + "/" + WorldMapScript.visitOtherUserFI.HERO_SLOTS;
		}
		else
		{
			heroAmountLabel.text = data.Length + "/" + UserDataManager.Instance().userinfo.HERO_SLOTS;
		}
		if (!bIgnoreFavorite && !WorldMapScript.bVisitOtherUserMode)
		{
			// A stored index of -1 means no favorite filter. The filter applies only to an
			// unlocked slot: with index 3 and first locked index 2, the label shows "4" but no
			// heroes are filtered out.
			int favoriteIndex = PlayerPrefsScript.GetInt("SelectedFavoriteIndex", -1);
			if (favoriteIndex != -1)
			{
				FavoriteMenuLabel.text = (favoriteIndex + 1).ToString();
				if (UserDataManager.Instance().FIRST_LOCKED_FAVORITE_SLOT_INDEX > favoriteIndex)
				{
					List<long> favorites = UserDataManager.Instance().heroFavorites[favoriteIndex];
					data = data.Where((CharacterInformation hero) => favorites.Contains(hero.id)).ToArray();
				}
			}
		}
		myHeroAmount = data.Length;
		bool rebuildGrid = false;
		// For example, a grid of 10 refreshed with 10 heroes is kept only if every one of the 10
		// ids is found in it.
		if (heroInventory.COUNT != data.Length || bForce)
		{
			rebuildGrid = true;
		}
		else
		{
			foreach (CharacterInformation characterInformation in data)
			{
				if (heroInventory.FindIndex(characterInformation.id) == -1)
				{
					rebuildGrid = true;
					break;
				}
			}
		}
		if (rebuildGrid)
		{
			heroInventory.Initialize(data, true, bFixedScrollView);
		}
		// In fusion, once a target is chosen, every other locked hero is disabled. The list is
		// compared in order with the grid's current disabled list and applied only when it
		// differs. Vnum-based exclusions follow, using the named list when the target is named or
		// at trans_level 5.
		if (bHeroFusionMode)
		{
			List<long> list = new List<long>();
			foreach (CharacterInformation hero in data)
			{
				if (SelectedCharacterID != 0L && SelectedCharacterID != hero.id && hero.is_lock)
				{
					list.Add(hero.id);
				}
			}
			if (!list.ToArray().SequenceEqual(heroInventory.GetDisableHeroUIDs()))
			{
				bForce = true;
				heroInventory.ClearDisableHeroes();
				heroInventory.SetDisableHeroes(list.ToArray());
			}
			if (SELECTED_CHARINFO != null)
			{
				if (SELECTED_CHARINFO.IS_NAMED || SELECTED_CHARINFO.trans_level == 5)
				{
					heroInventory.SetDisableHeroesByCharacter(Constants.CANNOT_BE_FUSION_MATERIAL_FOR_NAMED_VNUM_SHORT);
				}
				else
				{
					heroInventory.SetDisableHeroesByCharacter(Constants.CANNOT_BE_FUSION_MATERIAL_FOR_NON_NAMED_VNUM_SHORT);
				}
			}
		}
		else if (0 < heroInventory.GetDisableHeroUIDs().Length)
		{
			heroInventory.ClearDisableHeroes();
			bForce = true;
		}
		// After clearing the highlights, the selected hero is reselected with bForceSelect set.
		// That skips the fusion branch of OnHeroUID and uses the plain viewing branch to redraw
		// the highlight and info.
		heroInventory.ClearSelectedInfo();
		if (data.Length > 0)
		{
			foreach (CharacterInformation hero in data)
			{
				if (hero.id == SelectedCharacterID && !bHeroPartyMode && !SelectSellMode && !FavoriteEditMode)
				{
					StartCoroutine(OnHeroUID(hero.id, true));
				}
			}
		}
		// During tutorials an existing scroll view is disabled, which stops the grid from
		// scrolling.
		if (TutorialScript.IsInTutorials)
		{
			if (heroInventory.view.ScrollView != null)
			{
				heroInventory.view.ScrollView.enabled = false;
			}
			else
			{
				heroInventory.view.ScrollView.enabled = true;
			}
		}
	}

	/// <summary>
	/// Shows a zero count against the slot limit and empties the grid. Transcendence uses it when
	/// the target has no materials.
	/// </summary>
	public void ZeroHeroInventory(bool bForce = false, bool bFixedScrollView = false)
	{
		if (WorldMapScript.bVisitOtherUserMode)
		{
			heroAmountLabel.text = " 0 /" + WorldMapScript.visitOtherUserFI.HERO_SLOTS;
		}
		else
		{
			heroAmountLabel.text = "0 /" + UserDataManager.Instance().userinfo.HERO_SLOTS;
		}
		heroInventory.Clear();
		if (TutorialScript.IsInTutorials)
		{
			if (heroInventory.view.ScrollView != null)
			{
				heroInventory.view.ScrollView.enabled = false;
			}
			else
			{
				heroInventory.view.ScrollView.enabled = true;
			}
		}
	}

	/// <summary>
	/// Entry point for a grid slot tap. It is never forced, so mode-specific handling applies.
	/// </summary>
	public void OnHero(HeroSlot heroSlot)
	{
		StartCoroutine(OnHeroUID(heroSlot.UID, false));
	}

	public void SetHeroByUID(long heroUID, bool bForceSelect = false)
	{
		StartCoroutine(SetHeroUID_co(heroUID, bForceSelect));
	}

	/// <summary>
	/// Waits one frame before selecting, so the selection runs after the caller's current frame has
	/// finished.
	/// </summary>
	private IEnumerator SetHeroUID_co(long heroUID, bool bForceSelect)
	{
		yield return null;
		yield return StartCoroutine(OnHeroUID(heroUID, bForceSelect));
	}

	public static bool IsLeader(long heroUID)
	{
		UserDataManager dataManager = UserDataManager.Instance();
		return dataManager.userinfo.leaderHeroID == heroUID;
	}

	/// <summary>
	/// Uses the dictionary indexer, so the hero must exist in charInfo.
	/// </summary>
	public static bool IsLock(long heroUID)
	{
		UserDataManager dataManager = UserDataManager.Instance();
		CharacterInformation character = dataManager.charInfo[heroUID];
		return character.is_lock;
	}

	/// <summary>
	/// Checks the five slots slot0–slot4 of the arena defence party.
	/// </summary>
	public static bool IsArenaDeck(long heroUID)
	{
		UserDataManager dataManager = UserDataManager.Instance();
		Party party = dataManager.GetParty(PARTY_TYPE.ARENA_DEFENCE);
		return heroUID == party.slot0 || heroUID == party.slot1 || heroUID == party.slot2 || heroUID == party.slot3 || heroUID == party.slot4;
	}

	/// <summary>
	/// Checks two guild-war defence parties, the default one and index 1. Either may be null.
	/// </summary>
	public static bool IsGuildWarDefenceDeck(long heroUID)
	{
		UserDataManager instance = UserDataManager.Instance();
		Party party = instance.GetParty(PARTY_TYPE.GUILD_ARENA_DEFENCE);
		if (party != null)
		{
			if (heroUID == party.slot0 || heroUID == party.slot1 || heroUID == party.slot2 || heroUID == party.slot3 || heroUID == party.slot4)
			{
				return true;
			}
		}
		party = instance.GetParty(PARTY_TYPE.GUILD_ARENA_DEFENCE, 1);
		return party != null && (heroUID == party.slot0 || heroUID == party.slot1 || heroUID == party.slot2 || heroUID == party.slot3 || heroUID == party.slot4);
	}

	public static bool IsFavoriteHero(long heroUID)
	{
		List<List<long>> heroFavorites = UserDataManager.Instance().heroFavorites;
		foreach (List<long> item in heroFavorites)
		{
			if (item.Contains(heroUID))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first favorite slot that contains the hero, or -1 if none does.
	/// </summary>
	public static int GetFavoriteSlotIndex(long heroUID)
	{
		UserDataManager instance = UserDataManager.Instance();
		int count = instance.heroFavorites.Count;
		for (int i = 0; i < count; i++)
		{
			if (instance.heroFavorites[i].Contains(heroUID))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// True for star_rate above 3, an awakened proto, or any of the three skills at level 2 or
	/// more. A 3-star, non-awakened hero with skills 1, 1, 2 returns true.
	/// </summary>
	public static bool IsHeroWarn(long heroUID)
	{
		UserDataManager dataManager = UserDataManager.Instance();
		CharacterInformation character = dataManager.charInfo[heroUID];
		bool isHighStar = 3 < character.star_rate;
		bool isAwake = character.proto.IS_AWAKE;
		bool hasRaisedSkill = 2 <= character.skill_level_0 || 2 <= character.skill_level_1 || 2 <= character.skill_level_2;
		return isHighStar || isAwake || hasRaisedSkill;
	}

	public static bool IsParty(long heroUID)
	{
		UserDataManager dataManager = UserDataManager.Instance();
		CharacterInformation character = dataManager.charInfo[heroUID];
		PARTY_TYPE heroParty = dataManager.GetHeroParty(character);
		return heroParty != PARTY_TYPE.NONE;
	}

	/// <summary>
	/// Handles a hero tap, checking modes in this order: bulk sell, favorite edit, fusion family
	/// (limit break, promote, plain fusion) unless bForceSelect is set, transcendence, party, and
	/// plain viewing. In the message boxes a true callback argument is treated as a refusal, which
	/// is why the flags store its negation.
	/// </summary>
	protected IEnumerator OnHeroUID(long heroUID, bool bForceSelect = false)
	{
		if (SelectSellMode)
		{
			// Leaders, locked heroes and arena defence members cannot be marked for sale. Members
			// of other parties can be, once the player agrees to remove them from their party on
			// the server.
			if (IsLeader(heroUID) || IsLock(heroUID) || IsArenaDeck(heroUID))
			{
				yield return MessageBox.ShowOk("Text_SelectSell_HeroLeaderArenaDeck", delegate(bool _)
				{
				}, null, 10000, false, string.Empty, string.Empty, false);
				yield break;
			}
			if (IsGuildWarDefenceDeck(heroUID))
			{
				yield return MessageBox.ShowOk("Text_SelectSellHero_GuildWarDefencePartyMember", delegate(bool _)
				{
				}, null, 10000, false, string.Empty, string.Empty, false);
				yield break;
			}
			if (IsParty(heroUID))
			{
				bool bOk2 = false;
				yield return MessageBox.ShowYesNo("Text_SelectSell_HeroParty", delegate(bool r)
				{
					bOk2 = !r;
				}, null, null, false, string.Empty, string.Empty, false, 10000);
				if (!bOk2)
				{
					yield break;
				}
				GameObject loading2 = UtilFunctions.GetLoadingProgress();
				yield return StartCoroutine(UserDataManager.Instance().ReleaseParty(heroUID));
				loading2.SendMessage("SetDestroy");
			}
			CharacterInformation heroInfo = UserDataManager.Instance().charInfo[heroUID];
			// The price is looked up from star_rate plus trans_level together with the awaken
			// value. A 4-star hero at trans_level 1 uses the entry for 5. A second tap removes the
			// hero and subtracts the same price.
			int sell_price = GameDataTable.Instance().GetSellPrice(heroInfo.star_rate + heroInfo.trans_level, heroInfo.proto.Awaken);
			if (SelectSellHeroUIDs.Contains(heroUID))
			{
				SelectSellHeroUIDs.Remove(heroUID);
				heroInventory.SetSelectHeroStatus(heroUID, false, true);
				SelectedSellHeorPrice -= sell_price;
			}
			else
			{
				SelectSellHeroUIDs.Add(heroUID);
				heroInventory.SetSelectHeroStatus(heroUID, true, true);
				SelectedSellHeorPrice += sell_price;
			}
			heroSelectSellScript.DataInput(heroInfo, SelectedSellHeorPrice, SelectSellHeroUIDs.Count);
		}
		else if (FavoriteEditMode)
		{
			heroFavoriteEditScript.OnHeroFromInventory(heroUID);
		}
		else if (!bForceSelect && bHeroFusionMode)
		{
			// Limit break: the first tap chooses a target that can limit break and refills the
			// grid with its vnum group. Tapping the target again cancels. Tapping a highlighted
			// hero takes it back out. Any other hero must pass IsMtl and be freed from parties and
			// favorites before it fills the material slot.
			if (bHeroLimitBreakMode)
			{
				if (SelectedCharacterID == 0L)
				{
					if (!UserDataManager.Instance().charInfo[heroUID].CAN_LIMITBREAK)
					{
						yield return MessageBox.ShowOk("Text_Inv_CannotLimitBreak04", delegate(bool _)
						{
						}, null, 10000, false, string.Empty, string.Empty, false);
						yield break;
					}
					heroInventory.SetSelectHeroStatus(heroUID, true);
					SelectedCharacterID = heroUID;
					heroLimitBreakScript.Initialize(SELECTED_CHARINFO);
					RefreshHeroInventory(GetLimitBreakMaterial(), true);
					UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOn, Vector3.zero, 1f);
				}
				else if (heroUID == SelectedCharacterID)
				{
					SelectedCharacterID = 0L;
					heroInventory.SetSelectHeroStatus(heroUID);
					heroLimitBreakScript.OnFusionCancel();
				}
				else if (heroInventory.IsSelectedHero(heroUID))
				{
					if (!heroLimitBreakScript.IsMtl(UserDataManager.Instance().charInfo[heroUID]))
					{
						yield return MessageBox.ShowOk("Text_Inv_CannotLimitBreak05", delegate(bool _)
						{
						}, null, 10000, false, string.Empty, string.Empty, false);
						yield break;
					}
					heroInventory.SetSelectHeroStatus(heroUID, false, true);
					heroLimitBreakScript.OnHero(UserDataManager.Instance().charInfo[heroUID]);
					UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOff, Vector3.zero, 1f);
				}
				else if (heroUID != SelectedCharacterID)
				{
					CharacterInformation newHero = UserDataManager.Instance().charInfo[heroUID];
					if (!heroLimitBreakScript.IsMtl(newHero))
					{
						yield return MessageBox.ShowOk("Text_Inv_CannotLimitBreak05", delegate(bool _)
						{
						}, null, 10000, false, string.Empty, string.Empty, false);
						yield break;
					}
					if (UserDataManager.Instance().IsPartyMember(heroUID))
					{
						PARTY_TYPE partyType = UserDataManager.Instance().GetHeroParty(newHero);
						if (partyType == PARTY_TYPE.ARENA_DEFENCE)
						{
							// This box is not awaited: the coroutine ends while the message is
							// still on screen.
							MessageBox.ShowOk("Text_FusionMtlArenaMember", delegate(bool r)
							{
							});
							yield break;
						}
						if (IsGuildWarDefenceDeck(heroUID))
						{
							yield return MessageBox.ShowOk("Text_FusionMaterial_GuildWarDefencePartyMember", delegate(bool _)
							{
							}, null, 10000, false, string.Empty, string.Empty, false);
							yield break;
						}
						bool bOk = false;
						yield return MessageBox.ShowYesNo("Text_FusionMaterialPartyMemberRelease", delegate(bool r)
						{
							bOk = !r;
						}, null, null, false, string.Empty, string.Empty, false, 10000);
						if (!bOk)
						{
							yield break;
						}
						GameObject loading = UtilFunctions.GetLoadingProgress();
						yield return StartCoroutine(UserDataManager.Instance().ReleaseParty(heroUID));
						loading.SendMessage("SetDestroy");
						heroInventory.SetJoinHeroSlot(heroUID, false);
					}
					if (IsFavoriteHero(heroUID))
					{
						bool bOk = false;
						yield return MessageBox.ShowYesNo("Text_RemoveFavoriteHero", delegate(bool r)
						{
							bOk = !r;
						}, null, null, false, string.Empty, string.Empty, false, 10000);
						if (!bOk)
						{
							yield break;
						}
						bool bSuccess = false;
						GameObject loading2 = UtilFunctions.GetLoadingProgress();
						yield return StartCoroutine(UserDataManager.Instance().ReleaseFavorite(heroUID, delegate(bool b)
						{
							bSuccess = b;
						}));
						loading2.SendMessage("SetDestroy");
						if (!bSuccess)
						{
							yield break;
						}
					}
					// There is a single material slot, so the previous material's highlight is
					// removed before the new hero's highlight is set.
					CharacterInformation oldHero = heroLimitBreakScript.mtlSlot.GetCharacterInformation();
					if (oldHero != null)
					{
						heroInventory.SetSelectHeroStatus(oldHero.id, false, true);
					}
					heroInventory.SetSelectHeroStatus(heroUID, true, true);
					heroLimitBreakScript.OnHero(newHero);
					UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOn, Vector3.zero, 1f);
				}
			}
			else if (bHeroPromoteMode)
			{
				// Promote: the first tap chooses a target and keeps only heroes with the same star
				// rate, at max level, unlocked and not on the excluded list. The list is walked
				// backwards so removals do not shift unvisited entries. If nothing qualifies, null
				// is passed, which makes the grid show all heroes.
				if (SelectedCharacterID == 0L)
				{
					heroInventory.SetSelectHeroStatus(heroUID, true);
					SelectedCharacterID = heroUID;
					heroPromoteScript.Initialize(SELECTED_CHARINFO);
					UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOn, Vector3.zero, 1f);
					if (promoteMaterials == null)
					{
						promoteMaterials = new List<CharacterInformation>();
					}
					else
					{
						promoteMaterials.Clear();
					}
					promoteMaterials.AddRange(UserDataManager.Instance().charInfo.Values);
					CharacterInformation promoteTargetInfo = SELECTED_CHARINFO;
					for (int i = promoteMaterials.Count - 1; -1 < i; i--)
					{
						CharacterInformation materialInfo = promoteMaterials[i];
						if (promoteTargetInfo.star_rate != materialInfo.star_rate || materialInfo.LEVEL != materialInfo.MAX_LEVEL || materialInfo.is_lock || Constants.CANNOT_BE_PROMOTE_MATERIAL.Contains(materialInfo.vnum))
						{
							promoteMaterials.Remove(materialInfo);
						}
					}
					if (promoteMaterials.Count > 0)
					{
						RefreshHeroInventory(promoteMaterials.ToArray());
					}
					else
					{
						RefreshHeroInventory(null);
					}
				}
				else if (heroUID == SelectedCharacterID)
				{
					SelectedCharacterID = 0L;
					heroInventory.SetSelectHeroStatus(heroUID);
					heroPromoteScript.OnEnhanceCancel();
				}
				else if (heroInventory.IsSelectedHero(heroUID))
				{
					heroInventory.SetSelectHeroStatus(heroUID, false, true);
					heroPromoteScript.OnHero(UserDataManager.Instance().charInfo[heroUID]);
					UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOff, Vector3.zero, 1f);
				}
				else if (heroUID != SelectedCharacterID)
				{
					CharacterInformation newHero = UserDataManager.Instance().charInfo[heroUID];
					if (UserDataManager.Instance().IsPartyMember(heroUID))
					{
						PARTY_TYPE partyType = UserDataManager.Instance().GetHeroParty(newHero);
						if (partyType == PARTY_TYPE.ARENA_DEFENCE)
						{
							MessageBox.ShowOk("Text_FusionMtlArenaMember", delegate(bool r)
							{
							});
							yield break;
						}
						if (IsGuildWarDefenceDeck(heroUID))
						{
							yield return MessageBox.ShowOk("Text_FusionMaterial_GuildWarDefencePartyMember", delegate(bool _)
							{
							}, null, 10000, false, string.Empty, string.Empty, false);
							yield break;
						}
						bool bOk = false;
						yield return MessageBox.ShowYesNo("Text_FusionMaterialPartyMemberRelease", delegate(bool r)
						{
							bOk = !r;
						}, null, null, false, string.Empty, string.Empty, false, 10000);
						if (!bOk)
						{
							yield break;
						}
						GameObject loading = UtilFunctions.GetLoadingProgress();
						yield return StartCoroutine(UserDataManager.Instance().ReleaseParty(heroUID));
						loading.SendMessage("SetDestroy");
						heroInventory.SetJoinHeroSlot(heroUID, false);
					}
					if (IsFavoriteHero(heroUID))
					{
						bool bOk = false;
						yield return MessageBox.ShowYesNo("Text_RemoveFavoriteHero", delegate(bool r)
						{
							bOk = !r;
						}, null, null, false, string.Empty, string.Empty, false, 10000);
						if (!bOk)
						{
							yield break;
						}
						bool bSuccess = false;
						GameObject loading2 = UtilFunctions.GetLoadingProgress();
						yield return StartCoroutine(UserDataManager.Instance().ReleaseFavorite(heroUID, delegate(bool b)
						{
							bSuccess = b;
						}));
						loading2.SendMessage("SetDestroy");
						if (!bSuccess)
						{
							yield break;
						}
					}
					CharacterInformation oldHero = heroPromoteScript.mtlSlot.GetCharacterInformation();
					if (oldHero != null)
					{
						heroInventory.SetSelectHeroStatus(oldHero.id, false, true);
					}
					heroInventory.SetSelectHeroStatus(heroUID, true, true);
					heroPromoteScript.OnHero(newHero);
					UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOn, Vector3.zero, 1f);
				}
			}
			else if (SelectedCharacterID == 0L)
			{
				heroInventory.SetSelectHeroStatus(heroUID, true);
				SelectedCharacterID = heroUID;
				heroFusionScript.Initialize(SELECTED_CHARINFO);
				RefreshHeroInventory(GetFusionMaterial(), false, true);
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOn, Vector3.zero, 1f);
			}
			else if (heroUID == SelectedCharacterID)
			{
				SelectedCharacterID = 0L;
				heroInventory.SetSelectHeroStatus(heroUID);
				heroFusionScript.OnFusionCancel();
				RefreshHeroInventory(null);
			}
			else if (heroInventory.IsSelectedHero(heroUID))
			{
				heroInventory.SetSelectHeroStatus(heroUID, false, true);
				heroFusionScript.OnHero(UserDataManager.Instance().charInfo[heroUID]);
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOff, Vector3.zero, 1f);
			}
			else if (heroUID != SelectedCharacterID)
			{
				// A locked hero in the grid cannot be used as material. The tooltip appears at the
				// slot's lock sprite, or at the slot itself when it has no sprite. If the slot is
				// not in view, a message box is used. The tap ends either way.
				if (UserDataManager.Instance().charInfo[heroUID].is_lock && heroInventory.HasHero(heroUID))
				{
					if (heroInventory.IsLock(heroUID))
					{
						HeroSlot slot = heroInventory.GetViewSlot(heroUID);
						if (slot != null)
						{
							Transform ts = slot.lockSprite != null ? slot.lockSprite.transform : slot.transform;
							UtilFunctions.CreateTooltipBox(ts.position, Localization.Get("Text_Inventory_HeroisLocked"));
						}
						else
						{
							yield return MessageBox.ShowOk("Text_Inventory_HeroisLocked", delegate(bool _)
							{
							}, "Text_OK", 10000, false, string.Empty, string.Empty, false);
						}
					}
					yield break;
				}
				// Vnums excluded as material depend on whether the target is named or at
				// trans_level 5. Excluded heroes are turned away without a message.
				if (SELECTED_CHARINFO != null)
				{
					if (SELECTED_CHARINFO.IS_NAMED || SELECTED_CHARINFO.trans_level == 5)
					{
						CharacterInformation heroInfo3 = UserDataManager.Instance().charInfo[heroUID];
						if (Constants.CANNOT_BE_FUSION_MATERIAL_FOR_NAMED.Contains(heroInfo3.vnum))
						{
							yield break;
						}
					}
					else
					{
						CharacterInformation heroInfo3 = UserDataManager.Instance().charInfo[heroUID];
						if (Constants.CANNOT_BE_FUSION_MATERIAL_FOR_NON_NAMED.Contains(heroInfo3.vnum))
						{
							yield break;
						}
					}
				}
				if (UserDataManager.Instance().IsPartyMember(heroUID))
				{
					if (IsArenaDeck(heroUID))
					{
						MessageBox.ShowOk("Text_FusionMtlArenaMember", delegate(bool r)
						{
						});
						yield break;
					}
					if (IsGuildWarDefenceDeck(heroUID))
					{
						yield return MessageBox.ShowOk("Text_FusionMaterial_GuildWarDefencePartyMember", delegate(bool _)
						{
						}, null, 10000, false, string.Empty, string.Empty, false);
						yield break;
					}
					bool bOk = false;
					yield return MessageBox.ShowYesNo("Text_FusionMaterialPartyMemberRelease", delegate(bool r)
					{
						bOk = !r;
					}, null, null, false, string.Empty, string.Empty, false, 10000);
					if (!bOk)
					{
						yield break;
					}
					GameObject loading = UtilFunctions.GetLoadingProgress();
					yield return StartCoroutine(UserDataManager.Instance().ReleaseParty(heroUID));
					loading.SendMessage("SetDestroy");
					heroInventory.SetJoinHeroSlot(heroUID, false);
				}
				if (IsFavoriteHero(heroUID))
				{
					bool bOk = false;
					yield return MessageBox.ShowYesNo("Text_RemoveFavoriteHero", delegate(bool r)
					{
						bOk = !r;
					}, null, null, false, string.Empty, string.Empty, false, 10000);
					if (!bOk)
					{
						yield break;
					}
					bool bSuccess = false;
					GameObject loading2 = UtilFunctions.GetLoadingProgress();
					yield return StartCoroutine(UserDataManager.Instance().ReleaseFavorite(heroUID, delegate(bool b)
					{
						bSuccess = b;
					}));
					loading2.SendMessage("SetDestroy");
					if (!bSuccess)
					{
						yield break;
					}
				}
				// The fusion panel makes the final decision. An empty message means the refusal is
				// silent; otherwise it appears as a tooltip at the world origin.
				CharacterInformation target = UserDataManager.Instance().charInfo[heroUID];
				string msg = string.Empty;
				if (heroFusionScript.CanAddMaterial(target, out msg))
				{
					heroInventory.SetSelectHeroStatus(heroUID, true, true);
					heroFusionScript.OnHero(target);
					UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOn, Vector3.zero, 1f);
				}
				else if (!string.IsNullOrEmpty(msg))
				{
					UtilFunctions.CreateTooltipBox(new Vector3(0f, 0f, 0f), msg);
				}
			}
		}
		else if (bheroTranscendenceMode)
		{
			if (SelectedCharacterID == 0L)
			{
				heroTranscendenceScript.SetTargetHero(UserDataManager.Instance().charInfo[heroUID]);
				if (heroTranscendenceScript.GetTranscendenceMtl(heroUID) == null || heroTranscendenceScript.GetTranscendenceMtl(heroUID).Length == 0)
				{
					ZeroHeroInventory();
				}
				else
				{
					RefreshHeroInventory(heroTranscendenceScript.GetTranscendenceMtl(heroUID));
				}
				heroInventory.SetSelectHeroStatus(heroUID, true);
				SelectedCharacterID = heroUID;
			}
			else
			{
				if (SelectedCharacterID == heroUID)
				{
					yield break;
				}
				if (UserDataManager.Instance().charInfo[heroUID].trans_level != 0)
				{
					yield return MessageBox.ShowOk("Text_Inv_Transcendence_CantTransHero", delegate(bool r)
					{
					}, null, 10000, false, string.Empty, string.Empty, false);
					yield break;
				}
				if (UserDataManager.Instance().charInfo[SelectedCharacterID].trans_level >= 5)
				{
					yield return MessageBox.ShowOk("Text_Inv_Transcendence_Limit", delegate(bool r)
					{
					}, null, 10000, false, string.Empty, string.Empty, false);
					yield break;
				}
				if (!heroTranscendenceScript.GetMatchTarget(UserDataManager.Instance().charInfo[SelectedCharacterID]))
				{
					yield return MessageBox.ShowOk("Text_Inv_Transcendence_TransImpossible", delegate(bool r)
					{
					}, null, 10000, false, string.Empty, string.Empty, false);
					yield break;
				}
				if (!heroTranscendenceScript.GetMatchMaterial(UserDataManager.Instance().charInfo[heroUID]))
				{
					yield return MessageBox.ShowOk("Text_Inv_Transcendence_ImpossibleTranscendence", delegate(bool r)
					{
					}, null, 10000, false, string.Empty, string.Empty, false);
					yield break;
				}
				if (UserDataManager.Instance().charInfo[heroUID].trans_level != 0)
				{
					bool bOk = false;
					yield return MessageBox.ShowYesNo("Text_Inv_Transcendence_IsTranscendenceHero", delegate(bool r)
					{
						bOk = r;
					}, null, null, false, string.Empty, string.Empty, false, 10000);
					if (bOk)
					{
						yield break;
					}
				}
				if (UserDataManager.Instance().charInfo[heroUID].is_lock)
				{
					yield return MessageBox.ShowOk("Text_Inv_Transcendence_IsLock", delegate(bool r)
					{
					}, null, 10000, false, string.Empty, string.Empty, false);
					yield break;
				}
				if (heroUID == UserDataManager.Instance().userinfo.leaderHeroID)
				{
					yield return MessageBox.ShowOk("Text_Inv_Transcendence_LeaderCantBeTrans", delegate(bool r)
					{
					}, null, 10000, false, string.Empty, string.Empty, false);
					yield break;
				}
				if (UserDataManager.Instance().IsPartyMember(heroUID))
				{
					if (IsArenaDeck(heroUID))
					{
						yield return MessageBox.ShowOk("Text_FusionMtlArenaMember", delegate(bool r)
						{
						}, null, 10000, false, string.Empty, string.Empty, false);
						yield break;
					}
					if (IsGuildWarDefenceDeck(heroUID))
					{
						yield return MessageBox.ShowOk("Text_TranscendenceMaterial_GuildWarDefencePartyMember", delegate(bool r)
						{
						}, null, 10000, false, string.Empty, string.Empty, false);
						yield break;
					}
					bool bOk = false;
					yield return MessageBox.ShowYesNo("Text_FusionMaterialPartyMemberRelease", delegate(bool r)
					{
						bOk = !r;
					}, null, null, false, string.Empty, string.Empty, false, 10000);
					if (!bOk)
					{
						yield break;
					}
					GameObject loading = UtilFunctions.GetLoadingProgress();
					yield return StartCoroutine(UserDataManager.Instance().ReleaseParty(heroUID));
					loading.SendMessage("SetDestroy");
					heroInventory.SetJoinHeroSlot(heroUID, false);
				}
				if (IsFavoriteHero(heroUID))
				{
					bool bOk = false;
					yield return MessageBox.ShowYesNo("Text_RemoveFavoriteHero", delegate(bool r)
					{
						bOk = !r;
					}, null, null, false, string.Empty, string.Empty, false, 10000);
					if (!bOk)
					{
						yield break;
					}
					bool bSuccess = false;
					GameObject loading2 = UtilFunctions.GetLoadingProgress();
					yield return StartCoroutine(UserDataManager.Instance().ReleaseFavorite(heroUID, delegate(bool b)
					{
						bSuccess = b;
					}));
					loading2.SendMessage("SetDestroy");
					if (!bSuccess)
					{
						yield break;
					}
				}
				// One material slot. Tapping the current material clears it; tapping another hero
				// moves the highlight from the old material to the new one.
				if (heroInventory.IsSelectedHero(heroUID))
				{
					heroInventory.SetSelectHeroStatus(heroUID, false, true);
					heroTranscendenceScript.SetMtlHero(null);
				}
				else if (heroTranscendenceScript.mtlSlot.UID == heroUID)
				{
					heroInventory.SetSelectHeroStatus(heroUID, false, true);
					heroTranscendenceScript.SetMtlHero(null);
				}
				else
				{
					heroInventory.SetSelectHeroStatus(heroTranscendenceScript.mtlSlot.UID, false, true);
					heroTranscendenceScript.SetMtlHero(UserDataManager.Instance().charInfo[heroUID]);
					heroInventory.SetSelectHeroStatus(heroUID, true, true);
				}
			}
		}
		else if (bHeroPartyMode)
		{
			CharacterInformation hero = UserDataManager.Instance().charInfo[heroUID];
			heroPartyScript.OnHero(hero);
		}
		else
		{
			heroInventory.SetSelectHeroStatus(SelectedCharacterID, false);
			SelectedCharacterID = heroUID;
			heroInventory.SetSelectHeroStatus(heroUID, true);
			Dictionary<long, CharacterInformation> _charInfos = UserDataManager.Instance().charInfo;
			RefreshHeroInformation(_charInfos[heroUID]);
			InitHero(_charInfos[heroUID].vnum, _charInfos[heroUID].cnum, _charInfos[heroUID].show_style);
			if (bHeroAwakeMode)
			{
				heroAwakeScript.Initialize(UserDataManager.Instance().charInfo[heroUID]);
			}
			if (bHeroEquipMode)
			{
				heroEquipmentScript.OnHero(heroUID);
			}
			if (bHeroRuneMode)
			{
				heroRuneScript.OnHero(heroUID);
			}
			if (bHeroInofoMode)
			{
				if (!bHeroInofoFirstShow)
				{
					bHeroInofoFirstShow = true;
				}
				else
				{
					UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_ChangeHero, Vector3.zero, 1f);
				}
			}
			heroDetailstatInfoScript.OnSeletedHeroID(heroUID);
		}
	}

	/// <summary>
	/// Highlights the grid heroes that sit in any of the six positions of the party being edited,
	/// and clears the rest.
	/// </summary>
	public void UpdateSelectedPartyInventory()
	{
		Party currentParty = heroPartyScript.GetCurrentParty();
		for (int i = 0; i < heroInventory.COUNT; i++)
		{
			CharacterInformation heroInfo = heroInventory.GetHeroInfo(i);
			bool inParty = false;
			for (int j = 0; j < 6; j++)
			{
				long memberId = currentParty[j];
				if (heroInfo.id == memberId)
				{
					inParty = true;
				}
			}
			heroInventory.SetSelectHeroStatus(heroInfo.id, inParty);
		}
	}

	/// <summary>
	/// Does its work only while the info panel is shown. It also lists hero-mix results that use
	/// this hero's vnum as a material: the grid and button stay hidden unless the table returns a
	/// match, and then each old clone is dropped and one level-1 slot per result is cloned from the
	/// template.
	/// </summary>
	public void RefreshHeroInformation(CharacterInformation ci)
	{
		if (HeroInfoObject.activeSelf)
		{
			Debug.Log(("RefreshHeroInformation: " + ci.vnum));
			heroInformationScript.ShowInformation(ci.id);
			heroSummaryInfo.Initialize(ci);
			SetHeroLock(ci.is_lock);
			if(HeroMixInfoButton != null && HeroMixResultGrid != null)
			{
				HeroMixResultGrid.gameObject.SetActive(false);
				HeroMixInfoButton.SetActive(false);
				CHeroMixData[] HeroMixData = null;
				if (GameDataTable.Instance().FindHeroMixDataByMaterial(ci.vnum, out HeroMixData))
				{
					HeroMixResultGrid.gameObject.SetActive(true);
					// Children 삭제
					foreach (HeroSlot Slot in HeroMixResultGrid.GetComponentsInChildren<HeroSlot>(true))
					{
						if (Slot != null && Slot != HeroMixResultBase)
						{
							Slot.gameObject.SetActive(false);
							// Destroy takes effect only at the end of the frame, so the slot is
							// first deactivated and unparented. Otherwise Reposition would still
							// lay it out.
							HeroMixResultGrid.RemoveChild(Slot.transform);
							UnityEngine.Object.Destroy(Slot.gameObject);
						}
					}
					// 이제 찾은 결과를
					foreach(CHeroMixData data in HeroMixData)
					{
						HeroSlot hs = UtilFunctions.MakeClone(HeroMixResultBase.gameObject, false).GetComponent<HeroSlot>();
						hs.Initialize(data.HeroVnum, 1, data.StarRate, true);
						hs.gameObject.SetActive(true);
					}
					// Setting repositionNow as well makes the grid lay the new clones out again on
					// its next update.
					HeroMixResultGrid.Reposition();
					HeroMixResultGrid.repositionNow = true;
					HeroMixInfoButton.SetActive(true);
				}
				
			}
		}
	}

	public void OnHeroMixInfo()
	{
		if(HeroMixInfoObj != null)
		{
			HeroMixInfoObj.SetActive(!HeroMixInfoObj.activeSelf);
			PlayerPrefsScript.SetInt(PREFS_SHOW_HEROMIX_INFO, HeroMixInfoObj.activeSelf ? 1 : 0);
		}
	}

	/// <summary>
	/// No model is loaded in fusion, awake, equip, party, promote or transcendence mode. The
	/// last-loaded key is updated before loading starts, so a load that fails is not retried for
	/// the same vnum, cnum and costume.
	/// </summary>
	public void InitHero(int vnum, int cnum, CostumeState costumeState)
	{
		if (bHeroFusionMode || bHeroAwakeMode || bHeroEquipMode || bHeroPartyMode || bHeroPromoteMode || bheroTranscendenceMode)
		{
			return;
		}
		if (lastLoadedHeroVnum == vnum && lastLoadedHeroCnum == cnum && lastLoadedCostumeState == costumeState)
		{
			return;
		}
		lastLoadedHeroVnum = vnum;
		lastLoadedHeroCnum = cnum;
		lastLoadedCostumeState = costumeState;
		StartCoroutine(InitLoadHero(vnum, cnum, costumeState));
	}

	/// <summary>
	/// Runs only when the world map provides a preview anchor. The old model is destroyed and
	/// TouchAnim is stopped. The prefab path comes from FACE of a temporary CharacterInformation
	/// built from the three values. The new model is placed on the anchor: scale is anchor scale
	/// times prefab scale, so (2,2,2) and (1,1.5,1) give (2,3,2).
	/// </summary>
	private IEnumerator InitLoadHero(int vnum, int cnum, CostumeState costumeState)
	{
		WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		GameObject PreviewModel = null;
		if (worldMapScript != null)
		{
			PreviewModel = worldMapScript.GetPreviewModelForInv();
		}
		if (PreviewModel != null)
		{
			GameObject loading = UtilFunctions.GetLoadingProgress();
			// Waits for an earlier load to finish, so two models are never spawned on the anchor
			// at once.
			while (bLoading)
			{
				yield return null;
			}
			bLoading = true;
			if (previewModelInst != null)
			{
				UnityEngine.Object.Destroy(previewModelInst);
				previewModelInst = null;
				StopCoroutine("TouchAnim");
				// Cleared so a tap can start the animation on the new model.
				bPlayingAnim = false;
			}
			if (changeEffect != null)
			{
				UnityEngine.Object.Instantiate(changeEffect, PreviewModel.transform.position + changeEffect.transform.position, PreviewModel.transform.rotation * changeEffect.transform.rotation);
			}
			string prefab_path = string.Empty;
			CharacterInformation charInfo = new CharacterInformation
			{
				vnum = vnum,
				cnum = cnum,
				show_style = costumeState
			};
			prefab_path = charInfo.FACE;
			yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(prefab_path, delegate(GameObject prefab)
			{
				if (prefab != null)
				{
					previewModelInst = UnityEngine.Object.Instantiate(prefab) as GameObject;
					previewModelInst.AddComponent<SetupEnvironmentMaterial>();
					previewModelInst.transform.position = PreviewModel.transform.position;
					previewModelInst.transform.localScale = Vector3.Scale(PreviewModel.transform.localScale, prefab.transform.localScale);
					previewModelInst.transform.rotation = prefab.transform.rotation * PreviewModel.transform.rotation;
				}
				else
				{
					Debug.LogWarning("[InitHero]" + prefab_path + " is not found");
				}
			}, true));
			loading.SendMessage("SetDestroy");
			bLoading = false;
		}
		yield return null;
	}

	/// <summary>
	/// Only works in fusion mode. The flag changes at once, but the panel swap runs after
	/// changeTime seconds through Invoke, which finds the method by name, so the name strings must
	/// match the method names.
	/// </summary>
	public void SetPromoteMode(bool bTurnOn, float changeTime = 0.5f)
	{
		if (bHeroFusionMode)
		{
			bHeroPromoteMode = bTurnOn;
			if (bHeroPromoteMode)
			{
				Invoke("invokeToPromote", changeTime);
			}
			else
			{
				Invoke("invokeToEnhance", changeTime);
			}
		}
	}

	/// <summary>
	/// Uses the same material filter as promote target selection, then swaps the fusion panel for
	/// the promote panel.
	/// </summary>
	private void invokeToPromote()
	{
		CharacterInformation selectedInfo = SELECTED_CHARINFO;
		CharacterInformation[] data = UserDataManager.Instance().charInfo.Values.ToArray();
		List<CharacterInformation> list = new List<CharacterInformation>();
		foreach (CharacterInformation characterInformation in data)
		{
			if (selectedInfo.star_rate == characterInformation.star_rate && characterInformation.LEVEL == characterInformation.MAX_LEVEL && !characterInformation.is_lock && !Constants.CANNOT_BE_PROMOTE_MATERIAL.Contains(characterInformation.vnum))
			{
				list.Add(characterInformation);
			}
		}
		RefreshHeroInventory(list.ToArray(), true);
		heroFusionScript.gameObject.SetActive(false);
		heroPromoteScript.gameObject.SetActive(true);
		heroPromoteScript.Initialize(selectedInfo);
	}

	public void SetLimitBreakMode(bool bTurnOn, float changeTime = 0.5f)
	{
		if (bHeroFusionMode)
		{
			bHeroLimitBreakMode = bTurnOn;
			if (bHeroLimitBreakMode)
			{
				Invoke("invokeToLimitBreak", changeTime);
			}
			else
			{
				Invoke("invokeToEnhance", changeTime);
			}
		}
	}

	/// <summary>
	/// Refills the grid with the limit-break group before showing the limit-break panel. Its effect
	/// object is switched off first.
	/// </summary>
	private void invokeToLimitBreak()
	{
		RefreshHeroInventory(GetLimitBreakMaterial(), true);
		heroFusionScript.gameObject.SetActive(false);
		if ((bool)heroLimitBreakScript.EffectPrefab)
		{
			heroLimitBreakScript.EffectPrefab.SetActive(false);
		}
		heroLimitBreakScript.gameObject.SetActive(true);
		CharacterInformation info = SELECTED_CHARINFO;
		heroLimitBreakScript.Initialize(info);
	}

	/// <summary>
	/// Expects a selected hero. Heroes are grouped by vnum divided by 10: vnums 10231 and 10235
	/// both give 1023 and match, while 10241 does not. The selected hero is included when it is
	/// unlocked.
	/// </summary>
	public CharacterInformation[] GetLimitBreakMaterial()
	{
		CharacterInformation selectedInfo = SELECTED_CHARINFO;
		CharacterInformation[] allHeroes = UserDataManager.Instance().charInfo.Values.ToArray();
		List<CharacterInformation> list = new List<CharacterInformation>();
		foreach (CharacterInformation characterInformation in allHeroes)
		{
			if (selectedInfo.vnum / 10 == characterInformation.vnum / 10 && !characterInformation.is_lock)
			{
				list.Add(characterInformation);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Lists every unlocked hero that reports CAN_LIMITBREAK.
	/// </summary>
	public CharacterInformation[] GetLimitBreakTarget()
	{
		CharacterInformation[] allHeroes = UserDataManager.Instance().charInfo.Values.ToArray();
		List<CharacterInformation> list = new List<CharacterInformation>();
		foreach (CharacterInformation characterInformation in allHeroes)
		{
			if (characterInformation.CAN_LIMITBREAK && !characterInformation.is_lock)
			{
				list.Add(characterInformation);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Returns from promote or limit break to plain fusion, using all heroes as materials.
	/// </summary>
	private void invokeToEnhance()
	{
		RefreshHeroInventory(GetFusionMaterial());
		heroPromoteScript.gameObject.SetActive(false);
		heroLimitBreakScript.gameObject.SetActive(false);
		heroFusionScript.gameObject.SetActive(true);
		CharacterInformation info = SELECTED_CHARINFO;
		heroFusionScript.Initialize(info);
	}

	/// <summary>
	/// Returns a new array of every hero, so callers can filter it without changing charInfo.
	/// </summary>
	public CharacterInformation[] GetFusionMaterial()
	{
		CharacterInformation[] allHeroes = UserDataManager.Instance().charInfo.Values.ToArray();
		List<CharacterInformation> list = new List<CharacterInformation>();
		foreach (CharacterInformation item in allHeroes)
		{
			list.Add(item);
		}
		return list.ToArray();
	}

	public IEnumerator SavePartyInfos()
	{
		if (bSavingParty)
		{
			yield break;
		}
		bSavingParty = true;
		yield return StartCoroutine(SavePartyProcess());
	}

	/// <summary>
	/// Keys are split on underscores. For ARENA and FRIEND the first two parts form the PARTY_TYPE
	/// name; otherwise the first part alone does. The last part is the party number, so a key such
	/// as ARENA_DEFENCE_0 gives ARENA_DEFENCE and 0. Parties are saved one after another, and
	/// Enum.Parse throws on a name that is not a PARTY_TYPE.
	/// </summary>
	private IEnumerator SavePartyProcess()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		Dictionary<string, Party> parties = heroPartyScript.savedParties;
		foreach (KeyValuePair<string, Party> v in parties)
		{
			string[] split_datas = v.Key.Split('_');
			PARTY_TYPE type = PARTY_TYPE.NONE;
			if (split_datas[0] == "ARENA")
			{
				type = (PARTY_TYPE)Enum.Parse(typeof(PARTY_TYPE), split_datas[0] + "_" + split_datas[1]);
			}
			else if (split_datas[0] == "FRIEND")
			{
				type = (PARTY_TYPE)Enum.Parse(typeof(PARTY_TYPE), split_datas[0] + "_" + split_datas[1]);
			}
			else
			{
				type = (PARTY_TYPE)Enum.Parse(typeof(PARTY_TYPE), split_datas[0]);
			}
			int no = int.Parse(split_datas.Last());
			yield return StartCoroutine(UserDataManager.Instance().SetParty(type, no, v.Value));
		}
		bSavingParty = false;
		loading.SendMessage("SetDestroy");
		yield return null;
	}

	/// <summary>
	/// Removes the preview model and hides the skill level-up panel, the detailed stats and the
	/// slot expansion popup.
	/// </summary>
	public void CloseInventory()
	{
		if ((bool)previewModelInst)
		{
			previewModelInst.SetActive(false);
			UnityEngine.Object.Destroy(previewModelInst);
			previewModelInst = null;
		}
		SkillLevelUpScript skillLevelUp = GetComponentInChildren<SkillLevelUpScript>();
		if ((bool)skillLevelUp)
		{
			skillLevelUp.gameObject.SetActive(false);
		}
		heroDetailstatInfoScript.gameObject.SetActive(false);
		if (SlotExpendPopup.activeSelf)
		{
			SlotExpendPopup.SetActive(false);
		}
	}

	public void ToLobby()
	{
		StartCoroutine(ToLobbyProcess());
	}

	/// <summary>
	/// Resets the first-show flags, saves any party edits and leaves bulk sell without a refresh.
	/// With a world map, that script closes the inventory. Without one, the screen closes through
	/// UILoadManager, releases its prefab and reactivates activeWhenClosing, showing the battle
	/// HUD's auto-stop button again if it had been hidden.
	/// </summary>
	private IEnumerator ToLobbyProcess()
	{
		bHeroInofoFirstShow = false;
		bFirstShowInfo = true;
		bPlayingAnim = false;
		if (bHeroPartyMode)
		{
			yield return StartCoroutine(SavePartyInfos());
			bSavingParty = false;
		}
		OffSelectSell(true);
		WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if ((bool)worldmapScript)
		{
			worldmapScript.CloseInventory();
			if (IsDefeatResultGo)
			{
				IsDefeatResultGo = false;
				worldmapScript.SwitchTownToWorldMap();
			}
		}
		else
		{
			UILoadManager.Instance().Close(base.gameObject);
			UtilFunctions.GetPrefabLoadManager().Release("NewInventory");
			if ((bool)activeWhenClosing)
			{
				activeWhenClosing.SetActive(true);
				if (AutoRepeatInfo.bHide)
				{
					UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
					battleHud.autoStopButton.SetActive(true);
					AutoRepeatInfo.bHide = false;
				}
			}
		}
	}

	public void ToCatalogue()
	{
		WorldMapScript worldMap = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if ((bool)worldMap)
		{
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1f);
			worldMap.OnGoCatalogue();
		}
	}

	public void OnNotYet()
	{
		MessageBox.ShowOk("Text_NotYet", delegate(bool _)
		{
		});
	}

	public void ToUserForum()
	{
		WorldMapScript worldMap = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if ((bool)worldMap)
		{
			worldMap.OpenUserForum(SELECTED_CHARINFO.vnum);
		}
	}

	/// <summary>
	/// Turns the model about world up by the negative horizontal drag, so a 10-unit drag to the
	/// right turns it by -10 degrees.
	/// </summary>
	public void OnDrag(Vector2 delta)
	{
		if ((bool)previewModelInst)
		{
			previewModelInst.transform.Rotate(Vector3.up, 0f - delta.x);
		}
	}

	/// <summary>
	/// Ignores taps while the animation is playing. TouchAnim clears the flag when it finishes.
	/// </summary>
	public void OnTouchAnim()
	{
		if (!bPlayingAnim)
		{
			bPlayingAnim = true;
			StartCoroutine(TouchAnim());
		}
	}

	/// <summary>
	/// Plays Victory01 and waits until that state is reached, sends OnTalk, waits 0.9 seconds of
	/// animation, then cross-fades back to Idle over 0.1 seconds and waits for it.
	/// </summary>
	private IEnumerator TouchAnim()
	{
		if ((bool)previewModelInst)
		{
			PlayerController pc = previewModelInst.GetComponent<PlayerController>();
			if ((bool)pc)
			{
				Animator animator = previewModelInst.GetComponent<Animator>();
				if ((bool)animator)
				{
					animator.Play("Victory01");
					yield return StartCoroutine(pc.WaitForAnimState("Victory01", float.MaxValue));
					pc.SendMessage("OnTalk", SendMessageOptions.DontRequireReceiver);
				}
				yield return StartCoroutine(pc.WaitForAnimLength(0.9f));
				if (animator != null)
				{
					animator.CrossFade("Idle", 0.1f);
					yield return StartCoroutine(pc.WaitForAnimState("Idle", float.MaxValue));
				}
			}
		}
		bPlayingAnim = false;
	}

	/// <summary>
	/// Projects the two bound widgets from UI space into the preview camera's world space, at the
	/// model's distance from that camera (1 when there is no model). It returns an empty Bounds
	/// when no UI camera is found above this object.
	/// </summary>
	private Bounds GetPreviewBounds()
	{
		WorldMapScript worldMap = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		Camera uiCamera = NGUITools.FindInParents<Camera>(base.gameObject);
		if (uiCamera == null)
		{
			return default(Bounds);
		}
		Camera previewCam = worldMap.GetPreviewCamForInv().GetComponent<Camera>();
		float z = previewModelInst != null ? Vector3.Distance(previewCam.transform.position, previewModelInst.transform.position) : 1f;
		Vector3 topPoint = previewCam.ScreenToWorldPoint(uiCamera.WorldToScreenPoint(bound_top.transform.position) + new Vector3(0f, 0f, z));
		Vector3 bottomPoint = previewCam.ScreenToWorldPoint(uiCamera.WorldToScreenPoint(bound_bottom.transform.position) + new Vector3(0f, 0f, z));
		return new Bounds(topPoint + (bottomPoint - topPoint) / 2f, bottomPoint - topPoint);
	}

	/// <summary>
	/// Starts the target field of view at the camera's current value, so the first Update does not
	/// jump.
	/// </summary>
	private void Start()
	{
		WorldMapScript worldMap = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldMap != null)
		{
			Camera previewCam = worldMap.GetPreviewCamForInv().GetComponent<Camera>();
			if ((bool)previewCam)
			{
				targetFov = previewCam.fieldOfView;
			}
		}
	}

	/// <summary>
	/// While a model is shown, its HP is kept full and the bounds of all its skinned meshes are
	/// combined. The camera turns toward the offset between those bounds and the preview area, and
	/// the target field of view grows or shrinks by the size difference times tan(fov/2). At fov
	/// 20, tan(10°) ≈ 0.176, so a model 1 unit larger adds about 0.18 per frame. This repeats every
	/// frame until the sizes match or the 10–25 clamp is reached.
	/// </summary>
	private void Update()
	{
		WorldMapScript worldMap = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldMap != null)
		{
			Camera previewCam = worldMap.GetPreviewCamForInv().GetComponent<Camera>();
			if (previewModelInst != null && previewModelInst.activeSelf)
			{
				PlayerController previewPc = previewModelInst.GetComponent<PlayerController>();
				previewPc.characterInfo.HP = previewPc.characterInfo.HPMaximum;
				Bounds bounds = previewModelInst.GetComponentInChildren<SkinnedMeshRenderer>().bounds;
				SkinnedMeshRenderer[] componentsInChildren = previewModelInst.GetComponentsInChildren<SkinnedMeshRenderer>();
				foreach (SkinnedMeshRenderer skinnedMeshRenderer in componentsInChildren)
				{
					bounds.Encapsulate(skinnedMeshRenderer.bounds);
				}
				Bounds previewBounds = GetPreviewBounds();
				Vector3 offset = bounds.center - previewBounds.center;
				float distance = Vector3.Distance(previewCam.transform.position, previewBounds.center);
				Vector3 lookDir = previewCam.transform.forward * distance + offset;
				previewCam.transform.rotation = Quaternion.Slerp(previewCam.transform.rotation, Quaternion.LookRotation(lookDir.normalized), Time.deltaTime);
				targetFov += (bounds.size.magnitude - previewBounds.size.magnitude) * Mathf.Tan(previewCam.fieldOfView / 2f * ((float)Math.PI / 180f));
				targetFov = Mathf.Clamp(targetFov, 10f, 25f);
			}
			// Runs even without a model, so the field of view keeps easing toward the last target.
			previewCam.fieldOfView = Mathf.Lerp(previewCam.fieldOfView, targetFov, Time.deltaTime);
		}
	}

	/// <summary>
	/// Setting the parent keeps the world position, so the prefab's local position, scale and
	/// rotation are copied back afterwards.
	/// </summary>
	public void OpenHeroInfoPopup(CharacterInformation info)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(heroInfoPopupPrefab) as GameObject;
		gameObject.transform.parent = UtilFunctions.GetUIRoot().gameObject.transform;
		gameObject.transform.localPosition = heroInfoPopupPrefab.transform.localPosition;
		gameObject.transform.localScale = heroInfoPopupPrefab.transform.localScale;
		gameObject.transform.localRotation = heroInfoPopupPrefab.transform.localRotation;
		CommonHeroPopup component = gameObject.GetComponent<CommonHeroPopup>();
		gameObject.SetActive(true);
		component.Initialize(info);
	}

	public void OpenFilterWindow()
	{
		filterWindowPopup.SetActive(true);
		TweenScale component = filterWindowPopup.GetComponent<TweenScale>();
		if (component != null)
		{
			component.PlayForward();
		}
	}

	public void OnFilter(UIButton button)
	{
	}

	private void InvokeFilterPopupClosing()
	{
		filterWindowPopupClosing = false;
		filterWindowPopup.SetActive(false);
	}

	public void OpenSortWindow()
	{
		sortWindowPopup.SetActive(true);
		TweenScale component = sortWindowPopup.GetComponent<TweenScale>();
		if (component != null)
		{
			component.PlayForward();
		}
	}

	/// <summary>
	/// The button name is split on underscores: the second part must name a
	/// HeroInventoryDoc.SortType, and a third part of ASC means ascending, anything else
	/// descending. After a forced refresh the window plays its tween in reverse and is deactivated
	/// once the tween's duration has passed.
	/// </summary>
	public void OnSort(UIButton button)
	{
		if (!sortWindowPopupClosing)
		{
			string[] nameParts = button.name.Split('_');
			string type = nameParts[1];
			bool bSortAsc = ((nameParts[2] == "ASC") ? true : false);
			heroInventory.sortType = (HeroInventoryDoc.SortType)Enum.Parse(typeof(HeroInventoryDoc.SortType), type);
			heroInventory.bSortAsc = bSortAsc;
			RefreshAllHeroes(true);
			TweenScale component = sortWindowPopup.GetComponent<TweenScale>();
			if (component != null)
			{
				component.PlayReverse();
				Invoke("InvokeSortPopupClosing", component.duration);
			}
			else
			{
				InvokeSortPopupClosing();
			}
		}
	}

	private void InvokeSortPopupClosing()
	{
		sortWindowPopupClosing = false;
		sortWindowPopup.SetActive(false);
	}

	/// <summary>
	/// Rebuilds the count label from the last filtered count, against the visited user's or the
	/// player's slot limit.
	/// </summary>
	public void RefreshHeroAmount()
	{
		if (WorldMapScript.bVisitOtherUserMode)
		{
			heroAmountLabel.text = myHeroAmount.ToString() + "/" + WorldMapScript.visitOtherUserFI.HERO_SLOTS;
		}
		else
		{
			heroAmountLabel.text = myHeroAmount.ToString() + "/" + UserDataManager.Instance().userinfo.HERO_SLOTS;
		}
	}

	/// <summary>
	/// A locked hero shows the toggle on, hides its sprite and uses the unlock text. An unlocked
	/// hero shows the opposite.
	/// </summary>
	public void SetHeroLock(bool bActive)
	{
		if (bActive)
		{
			lockToggle.value = true;
			lockToggle.GetComponent<UISprite>().enabled = false;
			lockLabel.text = Localization.Get("Text_Inv_HeroLock_Clear");
		}
		else
		{
			lockToggle.value = false;
			lockToggle.GetComponent<UISprite>().enabled = true;
			lockLabel.text = Localization.Get("Text_Inv_HeroLock");
		}
	}

	public void OnHeroLock()
	{
		StartCoroutine(HeroLockProcess());
	}

	/// <summary>
	/// Flips the selected hero's lock. Locking happens at once; unlocking asks first. After the
	/// server call, the info panel and the grid slot are updated to the new state.
	/// </summary>
	private IEnumerator HeroLockProcess()
	{
		UserDataManager _dataManager = UserDataManager.Instance();
		CharacterInformation heroInfo = _dataManager.charInfo[SelectedCharacterID];
		bool bLock = !heroInfo.is_lock;
		bool bCancel = false;
		if (!bLock)
		{
			yield return MessageBox.ShowYesNo("Text_Inventory_HeroLock", delegate(bool r)
			{
				bCancel = r;
			}, "Text_OK", "Text_Cancel", false, string.Empty, string.Empty, false, 10000);
			if (bCancel)
			{
				yield break;
			}
		}
		yield return StartCoroutine(_dataManager.LockHero(SelectedCharacterID, bLock));
		SetHeroLock(bLock);
		heroInventory.SetLockHeroSlot(SelectedCharacterID, bLock);
	}

	public void OnSell()
	{
		if (SelectSellMode)
		{
			StartCoroutine(SelectedSellProcess());
		}
		else
		{
			StartCoroutine(SellProcess());
		}
	}

	/// <summary>
	/// Selling a single hero: the player is warned at 4 heroes or fewer. Locked heroes and the
	/// leader are refused. The price-confirm prompt comes next, then party data is fetched and the
	/// hero is removed from every party before the sale. Afterwards the grid is rebuilt and the
	/// first remaining hero is selected.
	/// </summary>
	public IEnumerator SellProcess()
	{
		UserDataManager _dataManager = UserDataManager.Instance();
		CharacterInformation charInfo = _dataManager.charInfo[SelectedCharacterID];
		if (UserDataManager.Instance().charInfo.Count <= 4)
		{
			bool bOk2 = false;
			yield return MessageBox.ShowYesNo("Text_Inventory_HeroSell_Warning", delegate(bool r)
			{
				bOk2 = !r;
			}, "Text_OK", "Text_Cancel", false, string.Empty, string.Empty, false, 10000);
			if (!bOk2)
			{
				yield break;
			}
		}
		if (charInfo.is_lock)
		{
			yield return MessageBox.ShowOk("Text_Inventory_HeroisLocked", delegate(bool _)
			{
			}, "Text_OK");
			yield break;
		}
		if (UserDataManager.Instance().userinfo.leaderHeroID == SELECTED_CHARINFO.id)
		{
			MessageBox.ShowOk("Text_CantSellPlayerLeader", delegate(bool _)
			{
			}, "Text_OK");
			yield break;
		}
		bool bOk = false;
		int sell_price = GameDataTable.Instance().GetSellPrice(SELECTED_CHARINFO.star_rate + SELECTED_CHARINFO.trans_level, SELECTED_CHARINFO.proto.Awaken);
		string loc_str = string.Format(Localization.Get("Text_AskSellHero"), sell_price);
		yield return MessageBox.ShowYesNo(loc_str, delegate(bool b)
		{
			bOk = !b;
		}, null, null, false, string.Empty, string.Empty, false, 10000);
		if (!bOk)
		{
			yield break;
		}
		GameObject progress = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(_dataManager.GetPartyInfo());
		// Each pass clears the hero from the first party that holds it and saves that party, then
		// scans again. A hero in dungeon parties 0 and 1 takes two saving passes; the third pass
		// finds nothing and leaves the loop. A hero in the arena defence party stops the sale.
		while (true)
		{
			bool bNoPartyMember = true;
			foreach (KeyValuePair<PARTY_TYPE, Dictionary<int, Party>> partyContainer in UserDataManager.Instance().partyInfo)
			{
				if (partyContainer.Value == null)
				{
					continue;
				}
				foreach (KeyValuePair<int, Party> party in partyContainer.Value)
				{
					// Parties with no members are skipped, and at most six positions are checked
					// in each.
					if (party.Value.Count <= 0)
					{
						continue;
					}
					for (int i = 0; i < 6; i++)
					{
						long memberId = party.Value[i];
						if (memberId == 0L)
						{
							continue;
						}
						if (memberId == SELECTED_CHARINFO.id)
						{
							bNoPartyMember = false;
							if (partyContainer.Key != PARTY_TYPE.ARENA_DEFENCE)
							{
								party.Value[i] = 0L;
							}
							break;
						}
					}
					if (!bNoPartyMember)
					{
						party.Value.RefreshLeader();
						// The arena defence party is never saved back: its slot is left as it is
						// and the sale is aborted instead.
						if (partyContainer.Key == PARTY_TYPE.ARENA_DEFENCE)
						{
							if ((bool)progress)
							{
								progress.SendMessage("SetDestroy", SendMessageOptions.DontRequireReceiver);
								progress = null;
							}
							yield return MessageBox.ShowOk("Text_CantSellArenaMember", delegate(bool _)
							{
							}, "Text_OK");
							yield break;
						}
						yield return StartCoroutine(UserDataManager.Instance().SetParty(partyContainer.Key, party.Key, party.Value));
						break;
					}
				}
				if (!bNoPartyMember)
				{
					break;
				}
			}
			if (bNoPartyMember)
			{
				break;
			}
		}
		yield return StartCoroutine(_dataManager.SellHero(new List<long> { SELECTED_CHARINFO.id }));
		progress.SendMessage("SetDestroy", SendMessageOptions.DontRequireReceiver);
		progress = null;
		RefreshAllHeroes(true);
		if (0 < UserDataManager.Instance().charInfo.Count)
		{
			StartCoroutine(OnHeroUID(UserDataManager.Instance().charInfo.Values.First().id));
		}
	}

	/// <summary>
	/// Bulk sale of the marked heroes. Heroes with a high star rate, awakening, raised skills or
	/// any transcendence need an extra confirmation, and favorites are released on the server in
	/// one call before the count warning, the final confirmation and the sale.
	/// </summary>
	public IEnumerator SelectedSellProcess()
	{
		if (SelectSellHeroUIDs.Count == 0)
		{
			Debug.LogWarning("[SelectedSellProcess]SelectSellHeroUIDs Count 0 !!");
			yield break;
		}
		bool existWarningTarget = false;
		tempFavoriteHeroes.Clear();
		for (int i = 0; i < SelectSellHeroUIDs.Count; i++)
		{
			CharacterInformation charInfo = UserDataManager.Instance().charInfo[SelectSellHeroUIDs[i]];
			if (IsHeroWarn(charInfo.id))
			{
				bool bOk2 = false;
				yield return MessageBox.ShowYesNo("Text_SelectSell_Hero_SpecialCheck", delegate(bool r)
				{
					bOk2 = !r;
				}, null, null, false, string.Empty, string.Empty, false, 10000);
				if (bOk2)
				{
					break;
				}
				yield break;
			}
			if (IsHeroWarn(charInfo.id) || charInfo.trans_level != 0)
			{
				existWarningTarget = true;
			}
			// The slot index is recorded so ReleaseFavoriteHeroes can take each hero out of its
			// favorite slot.
			int favoriteSlotIndex = GetFavoriteSlotIndex(charInfo.id);
			if (favoriteSlotIndex != -1)
			{
				tempFavoriteHeroes.Add(charInfo.id, favoriteSlotIndex);
			}
		}
		if (tempFavoriteHeroes.Count > 0 || existWarningTarget)
		{
			bool bOk2 = false;
			yield return MessageBox.ShowYesNo("Text_SelectSell_Hero_SpecialCheck", delegate(bool r)
			{
				bOk2 = !r;
			}, null, null, false, string.Empty, string.Empty, false, 10000);
			if (bOk2)
			{
				if (tempFavoriteHeroes.Count > 0)
				{
					GameObject loading2 = UtilFunctions.GetLoadingProgress();
					bool bSuccess2 = false;
					yield return StartCoroutine(UserDataManager.Instance().ReleaseFavoriteHeroes(tempFavoriteHeroes, delegate(bool b)
					{
						bSuccess2 = b;
					}));
					loading2.SendMessage("SetDestroy");
					if (!bSuccess2)
					{
						yield break;
					}
				}
			}
			else
			{
				yield break;
			}
		}
		// Counts all owned heroes before the sale, so a player with 4 heroes is warned whatever
		// the batch size.
		if (UserDataManager.Instance().charInfo.Count <= 4)
		{
			bool bOk2 = false;
			yield return MessageBox.ShowYesNo("Text_Inventory_HeroSell_Warning", delegate(bool r)
			{
				bOk2 = !r;
			}, "Text_OK", "Text_Cancel", false, string.Empty, string.Empty, false, 10000);
			if (!bOk2)
			{
				yield break;
			}
		}
		bool bSell = false;
		yield return MessageBox.ShowYesNo("Text_SelectSell_Hero_Confirm", delegate(bool b)
		{
			bSell = !b;
		}, null, null, false, string.Empty, string.Empty, false, 10000);
		if (!bSell)
		{
			yield break;
		}
		// Sells every marked id in one call, then clears the marks, the total and the sell panel
		// before rebuilding the grid.
		GameObject progress = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(UserDataManager.Instance().SellHero(SelectSellHeroUIDs));
		progress.SendMessage("SetDestroy", SendMessageOptions.DontRequireReceiver);
		progress = null;
		SelectSellHeroUIDs.Clear();
		SelectedSellHeorPrice = 0;
		heroSelectSellScript.Initialize();
		RefreshAllHeroes(true);
	}

	/// <summary>
	/// Opens the info menu. If the toggle is already on, its handler is called directly, because
	/// assigning the same value would not run it.
	/// </summary>
	public void ToHeroInformation()
	{
		if (!(LeftMainMenus[0] == null))
		{
			if (LeftMainMenus[0].value)
			{
				OnInfo(LeftMainMenus[0]);
			}
			else
			{
				LeftMainMenus[0].value = true;
			}
		}
	}

	/// <summary>
	/// Redraws grid highlights after a refresh, according to the mode: fusion target and materials,
	/// promote target and material (the promote list is filtered again first), bulk-sale marks, the
	/// viewed hero, party members, or the transcendence target with its materials.
	/// </summary>
	private void OnRefreshHeroes()
	{
		if (bHeroFusionMode && !bHeroPromoteMode)
		{
			heroInventory.ClearSelectedInfo();
			HeroSlot targetSlot = heroFusionScript.targetSlot;
			HeroSlot[] mtlSlots = heroFusionScript.mtlSlots;
			if (targetSlot != null && !targetSlot.isEmpty)
			{
				heroInventory.SetSelectHeroStatus(targetSlot.UID, true);
			}
			if (mtlSlots != null)
			{
				foreach (HeroSlot heroSlot in mtlSlots)
				{
					if (heroSlot != null)
					{
						heroInventory.SetSelectHeroStatus(heroSlot.UID, true, true);
					}
				}
			}
		}
		else if (bHeroPromoteMode)
		{
			// Uses the same filter as invokeToPromote, so the grid still holds only valid promote
			// materials after any refresh.
			HeroSlot targetSlot = heroPromoteScript.targetSlot;
			CharacterInformation characterInformation = targetSlot.GetCharacterInformation();
			if (characterInformation != null)
			{
				CharacterInformation[] allHeroes = UserDataManager.Instance().charInfo.Values.ToArray();
				List<CharacterInformation> list = new List<CharacterInformation>();
				foreach (CharacterInformation material in allHeroes)
				{
					if (characterInformation.star_rate == material.star_rate && material.LEVEL == material.MAX_LEVEL && !material.is_lock && !Constants.CANNOT_BE_PROMOTE_MATERIAL.Contains(material.vnum))
					{
						list.Add(material);
					}
				}
				RefreshHeroInventory(list.ToArray(), true);
			}
			HeroSlot mtlSlot = heroPromoteScript.mtlSlot;
			if (targetSlot != null && !targetSlot.isEmpty)
			{
				heroInventory.SetSelectHeroStatus(targetSlot.UID, true);
			}
			if (mtlSlot != null && !mtlSlot.isEmpty)
			{
				heroInventory.SetSelectHeroStatus(mtlSlot.UID, true);
			}
		}
		else if (SelectSellMode)
		{
			heroInventory.ClearSelectedInfo();
			foreach (long selectSellHeroUID in SelectSellHeroUIDs)
			{
				heroInventory.SetSelectHeroStatus(selectSellHeroUID, true, true);
			}
		}
		else if (bHeroAwakeMode || bHeroInofoMode || bHeroEquipMode)
		{
			heroInventory.ClearSelectedInfo();
			if (SelectedCharacterID != 0L)
			{
				heroInventory.SetSelectHeroStatus(SelectedCharacterID, true);
			}
		}
		else if (bHeroPartyMode)
		{
			heroInventory.ClearSelectedInfo();
			HeroSlot[] currentSlots = heroPartyScript.GetCurrentSlots();
			if (currentSlots != null)
			{
				foreach (HeroSlot partySlot in currentSlots)
				{
					if (partySlot != null)
					{
						heroInventory.SetSelectHeroStatus(partySlot.UID, true);
					}
				}
			}
		}
		else
		{
			if (!bheroTranscendenceMode)
			{
				return;
			}
			HeroSlot targetSlot2 = heroTranscendenceScript.targetSlot;
			if (targetSlot2 != null && !targetSlot2.isEmpty)
			{
				RefreshHeroInventory(heroTranscendenceScript.GetTranscendenceMtl(targetSlot2.UID));
				heroInventory.SetSelectHeroStatus(targetSlot2.UID, true);
			}
		}
	}

	/// <summary>
	/// The part of the object's name before the first underscore is parsed as the help tab number,
	/// so "3_Help" opens tab 3. Without a world map, the help window is created and opened through
	/// UILoadManager.
	/// </summary>
	public void OnHelp(GameObject obj)
	{
		string[] nameParts = obj.name.Split('_');
		int togglenumber = 0;
		if (nameParts[0] != null)
		{
			togglenumber = int.Parse(nameParts[0]);
		}
		WorldMapScript uiroot_worldmapScript = UtilFunctions.GetWorldMapScript();
		HelpScript.HelpInfo inf = new HelpScript.HelpInfo();
		inf.HelpType = HelpScript.HELP_TYPE.INVENTORY;
		if (uiroot_worldmapScript != null)
		{
			inf.ToggleActiveNumber = togglenumber;
			uiroot_worldmapScript.OpenHelp(inf);
			return;
		}
		GameObject gameObject = UtilFunctions.CreateHelp(inf);
		if (gameObject != null)
		{
			HelpScript component = gameObject.GetComponent<HelpScript>();
			if (component != null)
			{
				UILoadManager.Instance().Open(component.gameObject, false);
				component.Initialize(togglenumber);
			}
		}
	}

	/// <summary>
	/// Opens the costume panel for the selected hero.
	/// </summary>
	public void OnCostume()
	{
		heroCostumeScript.gameObject.SetActive(true);
		heroCostumeScript.Initialize(SELECTED_CHARINFO);
	}

	public void ClearCostume()
	{
		heroCostumeScript.ClearCostume();
	}

	public void RefreshHeroSlot(long id)
	{
		heroInventory.SetRefreshHeroSlot(id);
	}

	/// <summary>
	/// Enters bulk-sale mode only if it is off. It shows the sell panel, hides stats and the
	/// costume panel, and starts with no heroes marked and a zero total.
	/// </summary>
	public void OnSelectSell()
	{
		if (!SelectSellMode)
		{
			if ((bool)heroSelectSellScript)
			{
				heroSelectSellScript.Initialize();
				heroSelectSellScript.gameObject.SetActive(true);
			}
			if ((bool)heroStatInfo)
			{
				heroStatInfo.SetActive(false);
			}
			heroInformationScript.OnCloseDetailStatInfo();
			heroCostumeScript.gameObject.SetActive(false);
			SelectSellMode = true;
			SelectedSellHeorPrice = 0;
			SelectSellHeroUIDs.Clear();
			heroInventory.ClearSelectedInfo();
		}
	}

	/// <summary>
	/// Leaves bulk-sale mode. If the selected hero was sold, the selection is dropped. The grid is
	/// refreshed unless the screen is closing.
	/// </summary>
	public void OffSelectSell(bool bIsExitInv = false)
	{
		if (SelectSellMode)
		{
			SelectSellMode = false;
			if ((bool)heroSelectSellScript)
			{
				heroSelectSellScript.gameObject.SetActive(false);
			}
			if ((bool)heroStatInfo)
			{
				heroStatInfo.SetActive(true);
			}
			SelectSellHeroUIDs.Clear();
			SelectedSellHeorPrice = 0;
			Dictionary<long, CharacterInformation> charInfo = UserDataManager.Instance().charInfo;
			if (!charInfo.ContainsKey(SelectedCharacterID))
			{
				SelectedCharacterID = 0L;
			}
			heroInventory.ClearSelectedInfo();
			if (!bIsExitInv)
			{
				RefreshAllHeroes(true);
			}
		}
	}

	/// <summary>
	/// Shows or hides the favorite popup, except while favorites are being edited or another user's
	/// inventory is visited.
	/// </summary>
	public void OnFavoriteMenu()
	{
		if (!FavoriteEditMode && !WorldMapScript.bVisitOtherUserMode)
		{
			FavoritePopup.SetActive(!FavoritePopup.activeSelf);
		}
	}

	/// <summary>
	/// Initialize runs first because it resets the screen and reopens info. Edit mode then hides
	/// the info panel and refreshes with the favorite filter ignored, so every hero can be added.
	/// </summary>
	public void OnEditFavoriteMenu()
	{
		FavoritePopup.SetActive(false);
		Initialize();
		HeroInfoObject.SetActive(false);
		FavoriteEditMode = true;
		RefreshAllHeroes(true, true);
		heroInventory.ClearSelectedInfo();
		heroFavoriteEditScript.Initialize();
		FavoriteMenuLabel.text = Localization.Get("Text_FavoriteEditMenu");
	}

	public void OnCloseEditFavoriteMenu()
	{
		FavoriteEditMode = false;
		Initialize();
	}

	/// <summary>
	/// Stores -1, which RefreshHeroInventory reads as no favorite filter.
	/// </summary>
	public void OnNoFavorite()
	{
		PlayerPrefsScript.SetInt("SelectedFavoriteIndex", -1);
		RefreshAllHeroes(true);
		FavoriteMenuLabel.text = Localization.Get("Text_FavoriteMenu");
		FavoritePopup.SetActive(false);
	}

	/// <summary>
	/// The third part of the button name is the 1-based slot. A name ending in _3 stores index 2
	/// and labels the menu "3".
	/// </summary>
	public void OnFavoriteSelect(UIButton button)
	{
		string[] nameParts = button.name.Split('_');
		int favoriteIndex = int.Parse(nameParts[2]) - 1;
		PlayerPrefsScript.SetInt("SelectedFavoriteIndex", favoriteIndex);
		RefreshAllHeroes(true);
		FavoriteMenuLabel.text = (favoriteIndex + 1).ToString();
		FavoritePopup.SetActive(false);
	}

	public void OnUnlockFavoriteSlot()
	{
		StartCoroutine(UnlockFavoriteSlotProcess());
	}

	/// <summary>
	/// The player must agree and have at least 300 cash by the local count. The first locked slot
	/// is then unlocked on the server, and its lock icon is hidden only if the server reports
	/// success. The loading indicator is removed either way.
	/// </summary>
	private IEnumerator UnlockFavoriteSlotProcess()
	{
		bool bCancel = true;
		yield return MessageBox.ShowYesNo("Text_HeroFavorite_UnlockSlotWarn", delegate(bool b)
		{
			bCancel = b;
		});
		if (bCancel)
		{
			yield break;
		}
		if (UserDataManager.Instance().userinfo.cash < 300)
		{
			yield return MessageBox.ShowOk("Text_NotEnoughCash", delegate(bool _)
			{
			}, "Text_OK");
			yield break;
		}
		GameObject loading = UtilFunctions.GetLoadingProgress();
		int firstLockedSlotIndex = UserDataManager.Instance().FIRST_LOCKED_FAVORITE_SLOT_INDEX;
		bool bSuccess = false;
		yield return StartCoroutine(UserDataManager.Instance().UnlockFavoriteSlot(firstLockedSlotIndex, delegate(bool b)
		{
			bSuccess = b;
		}));
		if (bSuccess)
		{
			UnlockFavoriteSlot(firstLockedSlotIndex);
		}
		loading.SendMessage("SetDestroy");
	}

	/// <summary>
	/// Hides the lock icon when the index is within the array and an icon is assigned there.
	/// </summary>
	public void UnlockFavoriteSlot(int slotIndex)
	{
		if (favoriteLocks.Length > slotIndex && favoriteLocks[slotIndex] != null)
		{
			favoriteLocks[slotIndex].SetActive(false);
		}
	}
}
