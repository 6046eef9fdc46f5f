/*
 * Runs a costume shop UI in four cooperating components: a hero list grouped by starting star
 * rating, a per-hero costume list with a rotatable 3D preview and stat labels, one list slot per
 * costume, and a purchase popup. Picking a hero in the hero list hides the list container and
 * calls the costume list's Initialize, which rebuilds its slots through GoodsRefresh. A slot's buy
 * button reaches OnBuy, which opens the popup. The popup checks currency and hero ownership, buys
 * through UserDataManager, then calls GoodsRefresh and ToClose back on the shared costume list.
 * The preview model, its loading flag and the camera field of view are state shared by InitHero,
 * TouchAnim, OnDrag, Update and ToClose.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CSDataLibrary;

public class CostumeShopBuyPopupScript : MonoBehaviour {
	public UILabel title;
	public UILabel cashLabel;
	public UILabel soulCoinLabel;
	public HeroSlot heroSlot;
	public CostumeShopListScript costumeShopListScript;
	protected CostumeShopListSlotScript Slot;

	public CostumeShopBuyPopupScript() {
	}

	/// <summary>
	/// Must run before OnBuyCostume, because the purchase coroutine reads Slot and exits at once
	/// while it is null. The preview hero slot gets the costume's hero in vnum and the costume id
	/// in cnum, so it shows that costume rather than the base look.
	/// </summary>
	public void Initialize(CostumeShopListSlotScript _slot) {
		Slot = _slot;
		title.text = Slot.goodName.text;
		CharacterInformation data = new CharacterInformation();
		data.vnum = Slot.data.HeroVnum;
		data.cnum = Slot.data.id;
		heroSlot.Initialize(data);
		if (cashLabel != null) {
			cashLabel.text = _slot.data.moneyBuy_Cash.ToString();
		}
		if (soulCoinLabel != null) {
			soulCoinLabel.text = _slot.data.moneyBuy_SoulCoin.ToString();
		}
	}

	public void OnBuyCostume() {
		StartCoroutine(ProcessBuyCostume());
	}

	/// <summary>
	/// Every yes/no prompt here inverts its callback argument into bOK, so the flow goes on only
	/// when the box reports false. The checks run in a fixed order: crystal price, soul coin price,
	/// hero ownership, then the server purchase.
	/// </summary>
	private IEnumerator ProcessBuyCostume() {
		if (Slot == null) yield break;

		UserInfo user_info = UserDataManager.Instance().userinfo;
		// If the player accepts, the popup is hidden before the world map is looked up. When no
		// world map script is found, the coroutine does not return and goes on to the soul coin
		// check.
		if (user_info.cash < Slot.data.moneyBuy_Cash) {
			// NotEnoughCrystal
			// ok to buy or no
			bool bOK = false;
			yield return MessageBox.ShowYesNo(
				"Text_Costume_NotEnoughCrystal",
				delegate (bool b) {
					bOK = !b;
				});

			if (bOK == false)
				yield break;

			gameObject.SetActive(false);
			WorldMapScript script = UtilFunctions.GetWorldMapScript();
			if (script != null) {
				costumeShopListScript.ToClose();
				script.CloseCostumeShop();
				script.OpenCrystalShop(CrystalShopScript.OpendCondition.ETC, CrystalShopScript.OpenPageType.CRYSTAL);
				OnClose();
				yield break;
			}
		}
		// Same pattern as the crystal check, but it opens the crystal shop on its package page and
		// does not hide the popup first.
		if (user_info.soulcoin < Slot.data.moneyBuy_SoulCoin) {
			// NotEnoughSoulCoin
			// ok to buy or no
			bool bOK = false;
			yield return MessageBox.ShowYesNo(
				"Text_Costume_NotEnoughSoulCoin",
				delegate (bool b) {
					bOK = !b;
				});

			if (bOK == false)
				yield break;

			WorldMapScript script = UtilFunctions.GetWorldMapScript();
			if (script != null) {
				costumeShopListScript.ToClose();
				script.CloseCostumeShop();
				script.OpenCrystalShop(CrystalShopScript.OpendCondition.ETC, CrystalShopScript.OpenPageType.PACKAGE);
				OnClose();
				yield break;
			}
		}

		CHeroCostumeData data = GameDataTable.Instance().GetHeroCostumeData(Slot.data.id);
		bool bHaveHero = false;
		// Ownership is decided by matching the costume's prop and Name against each owned hero's
		// proto, not by vnum. If nothing matches, the player may still confirm and buy the
		// costume.
		foreach (KeyValuePair<long, CharacterInformation> heroData in UserDataManager.Instance().charInfo) {
			if (data.prop == heroData.Value.proto.Prop && data.Name == heroData.Value.proto.Name) {
				bHaveHero = true;
				break;
			}
		}

		if (bHaveHero == false) {
			// NoHaveHero
			// no purchace cancel
			bool bOK = false;
			yield return MessageBox.ShowYesNo(
				"Text_Costume_NoHaveHero",
				delegate (bool b) {
					bOK = !b;
				});

			if (bOK == false)
				yield break;
		}

		// The progress object is released right after BuyResource finishes, whatever the result,
		// and SetDestroy is sent without requiring a receiver.
		GameObject loading = UtilFunctions.GetLoadingProgress(0);

		bool bSucess = false;
		yield return StartCoroutine(
			UserDataManager.Instance().BuyResource(
				CProductData.PRODUCT_TYPE.COSTUME,
				delegate (bool isSucess) {
					bSucess = isSucess;
				},
				Slot.data.id.ToString()));

		loading.SendMessage("SetDestroy", SendMessageOptions.DontRequireReceiver);

		// buy sucess
		if (bSucess) {
			costumeShopListScript.GoodsRefresh();

			// Only players who own the hero are offered a jump to the hero inventory. Declining,
			// or finding no world map, just closes the popup.
			if (bHaveHero) {
				bool bOK = false;
				// heros costume changed
				yield return MessageBox.ShowYesNo(
				"Text_Costume_BuySucess",
				delegate (bool b) {
					bOK = !b;
				});

				if (bOK == false) {
					OnClose();
					yield break;
				}

				WorldMapScript script = UtilFunctions.GetWorldMapScript();
				if (script != null) {
					costumeShopListScript.ToClose();
					script.CloseCostumeShop();
					script.OnOpenHeroInventory(null);
				}
			}

			OnClose();
		}
	}

	public void OnClose() {
		gameObject.SetActive(false);
	}
}

public class CostumeShopHeroListScript : MonoBehaviour {
	public GameObject heroBase;
	public float heroWidth;
	public float heroHeight;
	public int heroColumnSize;

	public GameObject titleBase;
	public float titleHeight;

	public CSUIElementView elementViewScript;

	public UIScrollView heroScrollView;

	public GameObject ListsContainer;
	public CostumeShopListScript costumeShopList;

	/// <summary>
	/// Keys 5 down to 1, each a list filled by Initialize or Initialize_CostumeSelect.
	/// InitCurrentHeroes reads every key directly, so all five must exist.
	/// </summary>
	protected Dictionary<int, List<CHeroData>> heroGroups = new Dictionary<int, List<CHeroData>>();

	/// <summary>
	/// Each shop costume entry adds its hero once, so a hero with several costumes appears once per
	/// entry. Heroes whose StartStarRate is outside 1 to 5 match no case and are left out of every
	/// group.
	/// </summary>
	public void Initialize() {
		CShopCostumeData[] shopCosData = GameDataTable.Instance().GetShopCostumeDatas();
		List<CHeroData> heroData = new List<CHeroData>();
		foreach (CShopCostumeData data in shopCosData) {
			CHeroData hd = GameDataTable.Instance().GetHeroInfo(data.HeroVnum);
			if (hd != null) {
				heroData.Add(hd);
			}
		}

		List<CHeroData> heroGroupStar5 = new List<CHeroData>();
		List<CHeroData> heroGroupStar4 = new List<CHeroData>();
		List<CHeroData> heroGroupStar3 = new List<CHeroData>();
		List<CHeroData> heroGroupStar2 = new List<CHeroData>();
		List<CHeroData> heroGroupStar1 = new List<CHeroData>();

		heroGroups.Clear();
		heroGroups.Add(5, heroGroupStar5);
		heroGroups.Add(4, heroGroupStar4);
		heroGroups.Add(3, heroGroupStar3);
		heroGroups.Add(2, heroGroupStar2);
		heroGroups.Add(1, heroGroupStar1);

		foreach (CHeroData cData in heroData) {
			switch (cData.StartStarRate) {
				case 5:
					heroGroupStar5.Add(cData);
					break;
				case 4:
					heroGroupStar4.Add(cData);
					break;
				case 3:
					heroGroupStar3.Add(cData);
					break;
				case 2:
					heroGroupStar2.Add(cData);
					break;
				case 1:
					heroGroupStar1.Add(cData);
					break;
			}
		}

		InitCurrentHeroes();
	}

	//코스튬 교체인터랙션
	public void Initialize_CostumeSelect(string key) {
		// Works like Initialize, but the costume entries come from GetShopCostumeDatas_Type
		// filtered by key.
		CShopCostumeData[] shopCosData = GameDataTable.Instance().GetShopCostumeDatas_Type(key);
		List<CHeroData> heroData = new List<CHeroData>();
		foreach (CShopCostumeData data in shopCosData) {
			CHeroData hd = GameDataTable.Instance().GetHeroInfo(data.HeroVnum);
			if (hd != null) {
				heroData.Add(hd);
			}
		}

		List<CHeroData> heroGroupStar5 = new List<CHeroData>();
		List<CHeroData> heroGroupStar4 = new List<CHeroData>();
		List<CHeroData> heroGroupStar3 = new List<CHeroData>();
		List<CHeroData> heroGroupStar2 = new List<CHeroData>();
		List<CHeroData> heroGroupStar1 = new List<CHeroData>();

		heroGroups.Clear();
		heroGroups.Add(5, heroGroupStar5);
		heroGroups.Add(4, heroGroupStar4);
		heroGroups.Add(3, heroGroupStar3);
		heroGroups.Add(2, heroGroupStar2);
		heroGroups.Add(1, heroGroupStar1);

		foreach (CHeroData cData in heroData) {
			switch (cData.StartStarRate) {
				case 5:
					heroGroupStar5.Add(cData);
					break;
				case 4:
					heroGroupStar4.Add(cData);
					break;
				case 3:
					heroGroupStar3.Add(cData);
					break;
				case 2:
					heroGroupStar2.Add(cData);
					break;
				case 1:
					heroGroupStar1.Add(cData);
					break;
			}
		}

		InitCurrentHeroes();
	}

	protected void InitCurrentHeroes() {
		// Destroy takes effect at the end of the frame, so indexing by the original child count
		// stays valid while clones are removed. The two template objects are skipped because later
		// calls clone them again.
		int childCnt = elementViewScript.transform.childCount;
		for (int i = 0; i < childCnt; i++) {
			Transform child = elementViewScript.transform.GetChild(i);
			if (child.gameObject == titleBase || child.gameObject == heroBase)
				continue;
			child.gameObject.SetActive(false);
			Destroy(child.gameObject);
		}

		elementViewScript.Initialize();

		// The templates are switched on only while cloning, so the clones start active, and are
		// switched off again once the layout is built.
		titleBase.SetActive(true);
		heroBase.SetActive(true);

		float prevHeight = 0f;
		for (int i = 5; i >= 1; i--) {
			List<CHeroData> heroes = heroGroups[i];
			if (heroes.Count == 0)
				continue;

			HeroCatalogueTitleSlot title;
			AddTitle(i, out title);
			AddHeroes(heroes.ToArray());

			// The title background is stretched over its own group. Example: with prevHeight 0, if
			// the view height after adding the title and the hero rows is 400, the title gets
			// height 400. Then a 30-unit gap is added, and the next group measures from 430.
			int currentHeight = (int)Mathf.Abs(elementViewScript.GetCurrentHeight());
			int height = currentHeight - (int)prevHeight;
			title.SetBGHeight(height);

			prevHeight = currentHeight;

			elementViewScript.AddHeight(30);

			prevHeight = (int)Mathf.Abs(elementViewScript.GetCurrentHeight());
		}

		heroBase.SetActive(false);
		titleBase.SetActive(false);

		// Bounds and the scroll position are set only after every group has been added, so the
		// scroll area covers the whole list.
		elementViewScript.ApplyBounds();

		heroScrollView.ResetPosition();
	}

	/// <summary>
	/// Each title takes a page of its own with a fixed titleHeight, ahead of the hero rows of its
	/// group.
	/// </summary>
	protected void AddTitle(int group_idx, out HeroCatalogueTitleSlot script) {
		GameObject title = UtilFunctions.MakeClone(titleBase);
		script = title.GetComponent<HeroCatalogueTitleSlot>();
		script.Initialize(group_idx);

		elementViewScript.BeginPage();
		elementViewScript.AddChild(title);
		elementViewScript.AddHeight(titleHeight);
		elementViewScript.EndPage();
	}

	/// <summary>
	/// Heroes are packed into rows of heroColumnSize. A row is closed when it is full or when the
	/// last hero is reached. Example: 7 heroes with 3 columns give rows of 3, 3 and 1, and the last
	/// row's array keeps two null entries.
	/// </summary>
	protected void AddHeroes(CHeroData[] heroes) {
		int idx = 0;
		GameObject[] currentHeroes = new GameObject[heroColumnSize];
		foreach (CHeroData hd in heroes) {
			if (idx == 0) {
				elementViewScript.BeginPage();
			}

			GameObject hero = UtilFunctions.MakeClone(heroBase);
			HeroSlot slot = hero.GetComponent<HeroSlot>();
			slot.Initialize(hd.vnum, 1, hd.StartStarRate, false, false, false);

			currentHeroes[idx] = hero;
			++idx;
			// The last hero is found by comparing references with heroes.Last().
			if (idx >= heroColumnSize || (idx < heroColumnSize && hd == heroes.Last())) {
				elementViewScript.AddChild(currentHeroes, heroWidth);
				elementViewScript.AddHeight(heroHeight);
				elementViewScript.EndPage();

				idx = 0;
				currentHeroes = new GameObject[heroColumnSize];
			}
		}
	}

	public void OnHero(HeroSlot slot) {
		ListsContainer.SetActive(false);
		costumeShopList.gameObject.SetActive(true);
		costumeShopList.Initialize(slot);
	}

	public void OnClose() {
		//quit main menu
		gameObject.SetActive(false);
	}
}

public class CostumeShopListScript : MonoBehaviour {
	public HeroSlot heroSlot;
	public UIScrollView scrollview;
	public CSUIElementViewGrid elementViewGrid;
	public GameObject slotbase;
	public UILabel soulCoinAmount;

	public Camera CostumeCamera;
	public GameObject ModelPosition;
	protected GameObject previewModelInst;
	/// <summary>
	/// Not read or written by any method shown here.
	/// </summary>
	protected int lastCNum = 0;

	public UIWidget bound_top;
	public UIWidget bound_bottom;

	public GameObject changeEffect;

	public int SelectHeroVnum;

	public StatusLabelScript[] StatusLabelArr;

	public CostumeShopBuyPopupScript BuyPopupScript;

	protected List<CostumeShopListSlotScript> slotList = new List<CostumeShopListSlotScript>();
	private CostumeShopListSlotScript lastSlot;

	public EnvironmentScript CostumeEnvi;

	bool bHeorLoading = false;
	bool bPlayingAnim = false;
	float targetFov;

	/// <summary>
	/// The chosen hero's vnum is stored before GoodsRefresh, since GoodsRefresh builds every slot
	/// from SelectHeroVnum.
	/// </summary>
	public void Initialize(HeroSlot data) {
		CharacterInformation charInfo = data.GetCharacterInformation();
		heroSlot.Initialize(charInfo);
		SelectHeroVnum = charInfo.vnum;
		lastSlot = null;
		GoodsRefresh();
	}

	/// <summary>
	/// Owned slots only get an OK box, and their buy colliders are already disabled by the slot's
	/// own Initialize. Slots not owned open the popup, which is activated before it is initialized.
	/// </summary>
	public void OnBuy(CostumeShopListSlotScript slot) {
		if (slot.ISHAVE) {
			// have it no buy
			MessageBox.ShowOk("HaHaHa", delegate (bool Ok) {

			});
		}
		else {
			// not have it to buy
			BuyPopupScript.gameObject.SetActive(true);
			BuyPopupScript.Initialize(slot);
		}
	}

	/// <summary>
	/// Clicking the already selected slot does nothing, so the model is not reloaded. Otherwise
	/// every marker is cleared, and only the matching slot is marked, loaded into the preview and
	/// given stat labels.
	/// </summary>
	public void OnSlotSelect(CostumeShopListSlotScript slot) {
		if (lastSlot != null && lastSlot == slot)
			return;

		for (int i = 0; i < slotList.Count; i++) {
			slotList[i].SELECTMARKER = false;
			if (slotList[i] == slot) {
				lastSlot = slot;
				slotList[i].SELECTMARKER = true;
				StartCoroutine(InitHero(slot.HeroVnum, slot.CostumeID));
				ShowStat(slot.CostumeID);
			}
		}
	}

	/// <summary>
	/// Destroys all existing slots, then rebuilds the list. The first slot is the base look, with
	/// CostumeID 0 and marked as selected. After it come the hero's shop costumes sorted by
	/// SortType, each flagged owned when costumeInfos holds an entry whose cnum equals the costume
	/// id.
	/// </summary>
	public void GoodsRefresh() {
		foreach (CostumeShopListSlotScript slot in slotList) {
			slot.gameObject.SetActive(false);
			elementViewGrid.RemoveItem(slot.gameObject);
			Destroy(slot.gameObject);
		}
		slotList.Clear();
		elementViewGrid.Initialize();

		UpdateSoulCoin();

		slotbase.SetActive(true);

		GameObject clone = UtilFunctions.MakeClone(slotbase);
		CostumeShopListSlotScript baseScript = clone.GetComponent<CostumeShopListSlotScript>();
		baseScript.Initialize(SelectHeroVnum);
		baseScript.SELECTMARKER = true;
		slotList.Add(baseScript);

		// Preset so the base slot counts as selected if no owned costume is found below.
		lastSlot = baseScript;

		CShopCostumeData[] shopCosData = GameDataTable.Instance().GetHeroVnumCostum(SelectHeroVnum);
		List<CostumeInformation> costumeDatas = UserDataManager.Instance().costumeInfos;
		CostumeShopListSlotScript lastHaveSlot = null;
		System.Array.Sort(shopCosData, delegate (CShopCostumeData data1, CShopCostumeData data2) {
			return data1.SortType.CompareTo(data2.SortType);
		});
		foreach (CShopCostumeData info in shopCosData) {
			GameObject slotclone = UtilFunctions.MakeClone(slotbase);
			CostumeShopListSlotScript script = slotclone.GetComponent<CostumeShopListSlotScript>();
			CostumeInformation cosInfo = costumeDatas.Find(delegate (CostumeInformation myCosInfo) {
				return myCosInfo.cnum == info.id;
			});
			script.Initialize(info, (cosInfo != null));

			if (lastHaveSlot == null && cosInfo != null)
				lastHaveSlot = script;
			slotList.Add(script);
		}

		slotbase.SetActive(false);

		AssetBundleManager.Instance().ReleaseCommonResourceAssetBundle();

		elementViewGrid.Reposition();
		elementViewGrid.scrollView.ResetPosition();

		// Selects the first owned costume in sort order. If none is owned, the base model is shown
		// with no stat labels, and the base slot stays marked.
		if (lastHaveSlot != null) {
			OnSlotSelect(lastHaveSlot);
		}
		else {
			StartCoroutine(InitHero(SelectHeroVnum, 0));
			ShowStat(0);
		}
	}

	/// <summary>
	/// A cnum of 0 loads the hero's normal prefab, and any other value loads the costume's FACE
	/// prefab. Overlapping calls wait on bHeorLoading, so only one load runs at a time. The
	/// progress indicator is created before that wait.
	/// </summary>
	private IEnumerator InitHero(int vnum, int cnum) {
		GameObject loading = UtilFunctions.GetLoadingProgress();
		while (bHeorLoading) {
			yield return null;
		}

		bHeorLoading = true;

		// The old model is destroyed and the animation flag reset before unused assets are
		// unloaded, so the old model's assets can be released.
		if (previewModelInst != null) {
			Destroy(previewModelInst);
			previewModelInst = null;
			StopCoroutine("TouchAnim");
			bPlayingAnim = false;
			yield return StartCoroutine(AssetBundleManager.Instance().UnloadUnusedAssets());
		}

		if (changeEffect != null) {
			Instantiate(changeEffect, ModelPosition.transform.position + changeEffect.transform.position, ModelPosition.transform.rotation * changeEffect.transform.rotation);
		}

		string prefab_path = string.Empty;
		if (cnum != 0) {
			CHeroCostumeData costumeData = GameDataTable.Instance().GetHeroCostumeData(cnum);
			prefab_path = costumeData.FACE;
		}
		else {
			CharacterStatInfo SI = GameDataTable.Instance().GetCharacterInfo(0, vnum, 1, false);
			prefab_path = SI.prefab_path;
		}

		yield return StartCoroutine(
			AssetBundleManager.Instance().LoadHero(prefab_path,
				delegate (GameObject prefab) {
					if (prefab != null) {
						previewModelInst = Instantiate(prefab) as GameObject;
						previewModelInst.AddComponent<SetupEnvironmentMaterial>();
						previewModelInst.GetComponent<SetupEnvironmentMaterial>().SetEvnironmentScript(CostumeEnvi);

						Vector3 pos = ModelPosition.transform.position;
						// Only z is forced to 1, while x and y follow ModelPosition. The scale and
						// rotation combine the anchor's values with the prefab's own.
						pos.z = 1.0f;
						previewModelInst.transform.position = pos;
						previewModelInst.transform.localScale = Vector3.Scale(ModelPosition.transform.localScale, prefab.transform.localScale);
						previewModelInst.transform.rotation = prefab.transform.rotation * ModelPosition.transform.rotation;
					}
					else {
						Debug.LogWarning("[InitHero]" + prefab_path + " is not found");
					}
				}, true));

		loading.SendMessage("SetDestroy");

		// Cleared after the load callback has run. OnDrag and any waiting InitHero calls depend on
		// this flag.
		bHeorLoading = false;
		yield return null;
	}

	/// <summary>
	/// Taps are ignored while bPlayingAnim is set, so only one animation sequence runs at a time.
	/// </summary>
	public void OnTouchAnim() {
		if (bPlayingAnim == true)
			return;

		bPlayingAnim = true;
		StartCoroutine(TouchAnim());
	}

	/// <summary>
	/// Plays Victory01, waits for that state, sends OnTalk, waits on the animation length with 0.9
	/// passed in, then cross-fades back to Idle. The flag is cleared at the end even when the model
	/// or its components are missing.
	/// </summary>
	private IEnumerator TouchAnim() {
		if (previewModelInst) {
			PlayerController pc = previewModelInst.GetComponent<PlayerController>();
			if (pc) {
				Animator animator = previewModelInst.GetComponent<Animator>();
				if (animator) {
					animator.Play("Victory01");
					yield return StartCoroutine(pc.WaitForAnimState("Victory01", float.MaxValue));
					pc.SendMessage("OnTalk", SendMessageOptions.DontRequireReceiver);
				}

				yield return StartCoroutine(pc.WaitForAnimLength(0.9f, float.MaxValue));
				if (animator != null) {
					animator.CrossFade("Idle", 0.1f);
					yield return StartCoroutine(pc.WaitForAnimState("Idle", float.MaxValue));
				}
			}
		}

		bPlayingAnim = false;
	}

	/// <summary>
	/// Horizontal drag spins the model around the world up axis by -delta.x degrees. This is
	/// blocked during a load, while the model is being replaced.
	/// </summary>
	void OnDrag(Vector2 delta) {
		if (previewModelInst && bHeorLoading == false) {
			previewModelInst.transform.Rotate(Vector3.up, -delta.x);
		}
	}

	/// <summary>
	/// Hides every label first. Id 0, used for the base look, leaves them all hidden. Otherwise
	/// non-zero stats fill labels in the fixed order below. Example: ATK 10, DEF 0, HP 50 put ATK
	/// in label 0 and HP in label 1.
	/// </summary>
	public void ShowStat(int id) {
		if (StatusLabelArr.Length == 0)
			return;

		for (int i = 0; i < StatusLabelArr.Length; i++) {
			StatusLabelArr[i].gameObject.SetActive(false);
		}

		if (id == 0)
			return;

		int count = 0;
		CHeroCostumeData costumeData = GameDataTable.Instance().GetHeroCostumeData(id);
		if (costumeData == null) {
			Debug.LogWarning("[CostumeShopListScript] HeroCostumeData Null");
			return;
		}

		SetSatusLabelInit(StatusLabelScript.STATTYPE.ATK, costumeData.ATK.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.DEF, costumeData.DEF.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.HP, costumeData.HP.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.ATKSPEED, costumeData.AtkSpeed.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.MOVESPEED, costumeData.MoveSpeed.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.ATKRANGE, costumeData.AtkRange.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.ATKCOUNT, costumeData.AtkCount.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.CRIRATE, costumeData.CriRate.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.CRIDMGRATE, costumeData.CriDmgRate.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.ACCURACYRATE, costumeData.AccuracyRate.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.RESISTRATE, costumeData.ResistRate.ToString(), ref count);
		SetSatusLabelInit(StatusLabelScript.STATTYPE.RECOVERYRATE, costumeData.RecoveryRate.ToString(), ref count);
	}

	/// <summary>
	/// Cnt is the next free label index and grows only when a label is used. At most six labels are
	/// filled, and a value whose text is "0" is skipped.
	/// </summary>
	protected void SetSatusLabelInit(StatusLabelScript.STATTYPE type, string value, ref int Cnt) {
		if (Cnt == 6)
			return;

		if (value == "0")
			return;

		StatusLabelArr[Cnt].gameObject.SetActive(true);
		StatusLabelArr[Cnt].Initialize(type, value);
		Cnt++;
	}

	private void UpdateSoulCoin() {
		UserInfo userInfo = UserDataManager.Instance().userinfo;
		if (userInfo != null && soulCoinAmount != null) {
			soulCoinAmount.text = userInfo.soulcoin.ToString();
		}
	}

	public void ToClose() {
		if (previewModelInst != null) {
			Destroy(previewModelInst);
			previewModelInst = null;
			StopCoroutine("TouchAnim");
			bPlayingAnim = false;
		}
		gameObject.SetActive(false);
	}

	void Start() {
		if (CostumeCamera) {
			targetFov = CostumeCamera.fieldOfView;
		}
	}

	/// <summary>
	/// Each frame keeps the preview at full HP. It merges all skinned mesh bounds and compares them
	/// with the on-screen area from GetPreviewBounds. It turns the camera gradually toward the
	/// model's offset and changes targetFov by the size difference times tan(fov/2), clamped to 10
	/// to 25. The actual field of view then eases toward targetFov, even with no model.
	/// </summary>
	void Update() {
		if (previewModelInst != null && previewModelInst.activeSelf) {					
			PlayerController preview = previewModelInst.GetComponent<PlayerController>();
			preview.characterInfo.HP = preview.characterInfo.HPMaximum;

			Bounds bounds = previewModelInst.GetComponentInChildren<SkinnedMeshRenderer>().bounds;
			foreach (SkinnedMeshRenderer smRenderer in previewModelInst.GetComponentsInChildren<SkinnedMeshRenderer>()) {
				bounds.Encapsulate(smRenderer.bounds);
			}
			Bounds limitedBounds = GetPreviewBounds();

			Vector3 centerOffset = bounds.center - limitedBounds.center;
			float distance = Vector3.Distance(CostumeCamera.transform.position, limitedBounds.center);
			Vector3 camDir = CostumeCamera.transform.forward * distance + centerOffset;
			CostumeCamera.transform.rotation = Quaternion.Slerp(CostumeCamera.transform.rotation, Quaternion.LookRotation(camDir.normalized), Time.deltaTime);
			targetFov += ((bounds.size.magnitude - limitedBounds.size.magnitude) * Mathf.Tan(CostumeCamera.fieldOfView / 2f * Mathf.Deg2Rad));
			targetFov = Mathf.Clamp(targetFov, 10f, 25);
		}
		CostumeCamera.fieldOfView = Mathf.Lerp(CostumeCamera.fieldOfView, targetFov, Time.deltaTime);
	}

	/// <summary>
	/// Projects the bound_top and bound_bottom widgets from the UI camera to screen space, then
	/// into the costume camera's world space at the model's distance, or 1 with no model. The box
	/// runs from top to bottom, centred halfway between them.
	/// </summary>
	private Bounds GetPreviewBounds() {
		Camera uiCamera = NGUITools.FindInParents<Camera>(gameObject);
		float distance = (previewModelInst != null) ? Vector3.Distance(CostumeCamera.transform.position, previewModelInst.transform.position) : 1.0f;
		Vector3 top = CostumeCamera.ScreenToWorldPoint(uiCamera.WorldToScreenPoint(bound_top.transform.position) + new Vector3(0, 0, distance));
		Vector3 bottom = CostumeCamera.ScreenToWorldPoint(uiCamera.WorldToScreenPoint(bound_bottom.transform.position) + new Vector3(0, 0, distance));
		Bounds limitedBounds = new Bounds(top + (bottom - top) / 2f, bottom - top);
		return limitedBounds;
	}
}

public class CostumeShopListSlotScript : MonoBehaviour {
	public UILabel goodName;
	public UITexture iconTexture;
	public CShopCostumeData data;

	protected bool isBase = false;
	protected int orginalvnum;

	public UILabel buyLabel;
	public GameObject buyButton;
	public GameObject SelectMarker;
	public GameObject NewIcon;
	protected bool IsHave = false;

	/// <summary>
	/// Fills the slot from the costume found by SortType, as a not-owned entry. NewIcon is shown
	/// only when SortType is 1.
	/// </summary>
	public void Initialize_Sort(int SortType) {
		// Setting ISHAVE to false hides buyLabel, so the label is switched back on right after.
		ISHAVE = false;

		buyButton.GetComponent<Collider>().enabled = true;
		buyLabel.gameObject.SetActive(true);
		buyLabel.text = Localization.Get("Text_Costume_BuyCostume");
		CShopCostumeData _data = GameDataTable.Instance().GetShopCostumeIconName_Sort(SortType);
		data = _data;
		NewIcon.SetActive(false);
		if(_data.SortType ==1){
			NewIcon.SetActive(true);
		}
		StartCoroutine(initProcess());
	}

	/// <summary>
	/// ISHAVE is set before the label lines, because its setter toggles the label that those lines
	/// then show again.
	/// </summary>
	public void Initialize(CShopCostumeData info, bool bHave) {
		data = info;
		ISHAVE = bHave;

		if (bHave) {
			buyButton.GetComponent<Collider>().enabled = false;
			buyLabel.gameObject.SetActive(true);
			buyLabel.text = Localization.Get("Text_Costume_HaveCostume");
		}
		else {
			buyButton.GetComponent<Collider>().enabled = true;
			buyLabel.gameObject.SetActive(true);
			buyLabel.text = Localization.Get("Text_Costume_BuyCostume");
		}

		StartCoroutine(initProcess());
	}

	/// <summary>
	/// Marks this as the base-look slot: data is cleared and ISHAVE is set to true, so HeroVnum and
	/// CostumeID come from the base fields instead of data.
	/// </summary>
	public void Initialize(int vnum) {
		isBase = true;
		orginalvnum = vnum;
		ISHAVE = true;
		data = null;

		if (ISHAVE) {
			buyButton.GetComponent<Collider>().enabled = false;
			buyLabel.gameObject.SetActive(true);
			buyLabel.text = Localization.Get("Text_Costume_HaveCostume");
		}
		else {
			buyButton.GetComponent<Collider>().enabled = true;
			buyLabel.gameObject.SetActive(true);
			buyLabel.text = Localization.Get("Text_Costume_BuyCostume");
		}

		StartCoroutine(initProcess());
	}

	/// <summary>
	/// The setter also shows or hides buyLabel to match the value.
	/// </summary>
	public bool ISHAVE {
		get {
			return IsHave;
		}
		set {
			buyLabel.gameObject.SetActive(value);
			IsHave = value;
		}
	}

	public int HeroVnum {
		get {
			if (isBase)
				return orginalvnum;

			return data.HeroVnum;
		}
	}

	/// <summary>
	/// Returns 0 for the base slot. InitHero and ShowStat treat 0 as "no costume".
	/// </summary>
	public int CostumeID {
		get {
			if (isBase)
				return 0;

			return data.id;
		}
	}

	public bool SELECTMARKER {
		get {
			if (SelectMarker)
				return SelectMarker.activeSelf;
			return false;
		}
		set {
			if (SelectMarker)
				SelectMarker.gameObject.SetActive(value);
		}
	}
	/// <summary>
	/// With no data it uses the basic costume name and icon. Otherwise the label key is "Text_"
	/// plus iconName, and the texture is loaded from the CostumeGoods folder as iconName with a
	/// .png extension.
	/// </summary>
	private IEnumerator initProcess() {
		string iconName = string.Empty;
		if (data == null) {
			goodName.text = Localization.Get("Text_Costume_Basic_00");
			iconName = "Costume_Basic_00";
		}
		else {
			iconName = data.iconName;
			string localkey = "Text_" + iconName;
			goodName.text = Localization.Get(localkey);
		}

		Texture tex = AssetBundleManager.Instance().LoadCommonResource<Texture>("Assets/data/CostumeGoods/" + iconName + ".png", false);
		iconTexture.mainTexture = tex;
		yield return null;
	}
}
