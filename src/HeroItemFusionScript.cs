/*
 * Runs the item enhancement panel: a target item takes experience from up to as many material
 * items as there are material slots, and the panel previews the outcome before charging gold.
 * Adding or removing a material, whether by hand, through OnItem or through auto-add, ends in
 * UpdateNextStat. That method recomputes the preview level, the gauge, the price and the stat-gain
 * labels, and sets maxLevelReached, which then blocks further material additions.
 * StartFusionProcess validates the request, asks for confirmation, awaits the server fusion
 * coroutine, then reloads the target from UserDataManager and clears the material slots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class HeroItemFusionScript : MonoBehaviour {

	public ItemSlot targetSlot;
	public ItemSlot[] mtlSlots;

	public UISprite guageBar;
	public UILabel guageLabel, price;

	public HeroEquipmentScript equipScript;

	public UILabel[] results;
	/// <summary>
	/// Set by UpdateNextStat when the previewed level hits MAX_LEVEL; OnItem reads it to refuse new
	/// materials while still allowing removals.
	/// </summary>
	bool maxLevelReached;

	/// <summary>
	/// Sums FUSION_EXP over occupied slots, tested by isEmpty, while CurrentMTL_COUNT counts active
	/// GameObjects instead.
	/// </summary>
	protected int CurrentMTL_EXP {
		get {
			int ret_value = 0;
			foreach (ItemSlot item_slot in mtlSlots) {
				if(item_slot.isEmpty)
					continue;

				ret_value += item_slot.CurrentInfo.FUSION_EXP;
			}
			return ret_value;
		}
	}

	/// <summary>
	/// Counts active material slots; the price shown and the gold check both multiply BUILD_PRICE
	/// by this count.
	/// </summary>
	protected int CurrentMTL_COUNT {
		get {
			int ret_value = 0;
			foreach(ItemSlot item_slot in mtlSlots)
			{
				if(!item_slot.gameObject.activeSelf)
					continue;

				++ret_value;
			}
			return ret_value;
		}
	}

	public void Initialize(NewItemInformation target) {
		targetSlot.Initialize(target);
		foreach (ItemSlot item_slot in mtlSlots) {
			item_slot.Initialize (null);
			item_slot.gameObject.SetActive(false);
		}

		UpdateNextStat ();
	}

	List<NewItemInformation> tempItemInfos = new List<NewItemInformation>();
	public void UpdateNextStat() {
		var originInfo = targetSlot.CurrentInfo;
		// originInfo and info refer to the same object; originInfo.level is kept as the starting
		// point of the preview loop below.
		NewItemInformation info = targetSlot.CurrentInfo;
		if(info == null)
			return;

		// 초기값 세팅
		// 현재 경험치 + 재료경험치
		int currentExp = info.exp + CurrentMTL_EXP;
		int lv = info.level;
		// 최대 경험치
		int maxExp = GameDataTable.Instance().GetItemMaxExp(lv, info.star_rate, info.grade);
		// 현재 경험치 ratio
		float ratio = 0f;
		// 최대 렙 넘어가기 시도하면 최대 레벨로 맞춰줌.
		while (currentExp >= maxExp) {
			// Stops at MAX_LEVEL instead of asking the table for levels beyond it; zeroing both
			// values ends the loop.
			if(lv == info.MAX_LEVEL) {
				currentExp = 0;
				maxExp = 0;
				break;
			}
			currentExp -= maxExp;
			++ratio;
			++lv;
			maxExp = GameDataTable.Instance().GetItemMaxExp(lv, info.star_rate, info.grade);
		}
		// At max level the division in the else branch is skipped, so a zeroed maxExp is never
		// used as a divisor.
		if(lv == info.MAX_LEVEL) {
			ratio = 1f;
			guageLabel.text = "(MAX)";
			maxLevelReached = true;
		} else {
			ratio += (float)currentExp / (float)maxExp;
			guageLabel.text = "(" + ((int)(ratio * 100f)).ToString() + "%)";
			maxLevelReached = false;
		}

		float litle_ratio = Mathf.Clamp01(ratio);
		guageBar.fillAmount = litle_ratio;
		lv = Mathf.Min(lv, info.MAX_LEVEL);
		targetSlot.SetLevel(lv, false);

		// 강화 가격
		int build_price = info.BUILD_PRICE * CurrentMTL_COUNT;
		// Price is grouped with no decimals, and any '.' is turned into ',' so the separator looks
		// the same whatever the culture.
		price.text = string.Format("{0:N0}", build_price).Replace('.', ',');

		// 강화 시 결과 프리뷰
		List<CSDataLibrary.ITEM_ENHANCEMENT_TYPE> preview = new List<CSDataLibrary.ITEM_ENHANCEMENT_TYPE>(4);
		// Walks every level gained in the preview and gathers the distinct enhancement types from
		// each level's build data; NONE entries are skipped.
		for (int i = originInfo.level + 1; i <= lv; i++) {
			CSDataLibrary.CItemBuildData buildData = GameDataTable.Instance().GetItemBuildData(originInfo.grade, i);
			CSDataLibrary.ITEM_ENHANCEMENT_TYPE[] buildOption =
				new CSDataLibrary.ITEM_ENHANCEMENT_TYPE[]{buildData.Main, buildData.Option1, buildData.Option2, buildData.Option3, buildData.Option4};

			foreach (CSDataLibrary.ITEM_ENHANCEMENT_TYPE ot in buildOption) {
				if (ot == CSDataLibrary.ITEM_ENHANCEMENT_TYPE.NONE)
					continue;

				// MainAdd는 하나의 무기에 두 번 적용 되는 일이 없음.
				if (ot == CSDataLibrary.ITEM_ENHANCEMENT_TYPE.MainMoreAdd && preview.Contains (CSDataLibrary.ITEM_ENHANCEMENT_TYPE.MainAdd)) {
					// MainMoreAdd supersedes an earlier MainAdd, so the preview never lists both.
					preview.Remove(CSDataLibrary.ITEM_ENHANCEMENT_TYPE.MainAdd);
				}

				if (!preview.Contains (ot))
					preview.Add (ot);
			}
		}
		// 보기 깔끔하도록 sorting
		preview.Sort();
		// Shows up to five labels in sorted enum order and disables the rest; results needs at
		// least five entries. Each label is relocalized from a key built from the enum name.
		for (int i = 0; i < 5; i++) {
			if (preview.Count <= i) {
				results[i].enabled = false;
				continue;
			}
			results[i].enabled = true;
			var localize = results[i].GetComponent<UILocalize>();
			localize.key = "Text_Item_ITEMSTAT_LEVELUP_" + preview[i].ToString();
			localize.SendMessage("OnLocalize");
		}
	}

	public void OnMaterialItem(HeroSlot slot) {
		// Deselects the item in the inventory before the slot forgets its UID.
		equipScript.itemInventory.SelectItem(slot.UID, false);
		slot.Initialize(null);
		slot.gameObject.SetActive(false);
		UpdateNextStat();
	}

	public void OnItem(NewItemInformation info) {
		// Acts as a toggle: an item already sitting in an active material slot is removed and the
		// off sound plays, and the method returns.
		foreach (ItemSlot item_slot in mtlSlots) {
			if(item_slot.gameObject.activeSelf && item_slot.UID == info.id) {
				equipScript.itemInventory.SelectItem(item_slot.CurrentInfo.id, false);
				item_slot.Initialize(null);
				item_slot.gameObject.SetActive(false);
				UpdateNextStat();

				equipScript.materialInfo.gameObject.SetActive(false);
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOff, Vector3.zero, 1f);
				
				return;
			}
		}
		// Once the preview reaches max level, no more materials are accepted.
		if(maxLevelReached)
			return;

		// Places the item into the first inactive slot; if every slot is active, nothing happens.
		foreach (ItemSlot item_slot in mtlSlots) {
			if(item_slot.gameObject.activeSelf)
				continue;

			item_slot.gameObject.SetActive(true);
			item_slot.Initialize (info);
			equipScript.itemInventory.SelectItem(item_slot.CurrentInfo.id, true);
			// Refreshes before the next add so that maxLevelReached reflects this material.
			UpdateNextStat();
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOn, Vector3.zero, 1f);

			equipScript.materialInfo.gameObject.SetActive(true);
			UITweener tw = equipScript.materialInfo.GetComponentInChildren<UITweener>();
			if (tw != null) {
				// Restarts the info panel animation from its beginning each time a material is
				// added.
				tw.ResetToBeginning();
				tw.PlayForward();
			}
			
			equipScript.materialInfo.Initialize (info);
			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_ITEM_INV_ADD_MATERIAL);
			break;
		}
	}

	public void OnItemAutoAdd()
	{
		if(IsMaterialSlotsFull())
			return;

		// Reuses tempItemInfos as a buffer filled by the inventory; an empty result leaves nothing
		// to add.
		equipScript.itemInventory.TryGetItemSlotItemInformations(ref tempItemInfos);

		if(tempItemInfos.Count == 0)
			return;

		// 성급낮은순, 등급낮은순, 레벨낮은순, id낮은순 오름차순 정렬
		List<NewItemInformation> orderedItems
		= tempItemInfos.
			OrderBy(i => i.star_rate).
				ThenBy(i => i.grade).
					ThenBy(i => i.level).
						ThenBy(i => i.id).
							ToList();
		
		// Replaces the buffer's contents with the order lowest star rate, then grade, then level,
		// then id, so the weakest items are used first.
		tempItemInfos.Clear();
		tempItemInfos.AddRange(orderedItems);

		for (int i = 0; i < tempItemInfos.Count; i++) {
			if(IsMaterialSlotsFull())
				break;

			NewItemInformation item = tempItemInfos[i];

			// Skips items already slotted, because OnItem would otherwise toggle them back out.
			if(ContainsMaterialSlot(item.id))
				continue;

			// OnItem may add nothing once max level is reached; the loop then continues without
			// effect until the list ends.
			OnItem(item);
		}
	}

	public void OnFusion() {
		equipScript.materialInfo.gameObject.SetActive(false);
		StartCoroutine(StartFusionProcess());
	}


	protected void ResetSlots() {
		foreach (ItemSlot item_slot in mtlSlots) {
			if(item_slot.gameObject.activeSelf) {
				item_slot.Initialize(null);
				item_slot.gameObject.SetActive(false);
			}
		}
		UpdateNextStat();
	}

	protected virtual IEnumerator StartFusionProcess() {
		// 합성 전 필터 예외처리.
		if(targetSlot.isEmpty) {
			// 재료 선택해주세요.
			yield return MessageBox.ShowOk("Text_SelectBaseMaterialPlease",
			                               (_) => {},
			                               "Text_OK");
			yield break;
		}
		NewItemInformation targetInfo = targetSlot.CurrentInfo;
		if(targetInfo.LEVEL >= targetInfo.MAX_LEVEL) {
			// 이미 최대 레벨 입니다.
			yield return MessageBox.ShowOk("Text_FusionItem_NoMoreFusion",
			                               (_) => {},
			                               "Text_OK");
			yield break;
		}
		if(CurrentMTL_COUNT * targetSlot.CurrentInfo.BUILD_PRICE > UserDataManager.Instance().userinfo.gold) {
			// 골드가 부족합니다.
			yield return MessageBox.ShowOk("Text_FusionNotEnoughMoney",
			                               (_) => {},
			                               "Text_OK");
			yield break;
		}

		// Lazy query over active slots; it is counted here and only materialized after the
		// confirmation, so the array reflects the slots at that moment.
		System.Collections.Generic.IEnumerable<long> materials = mtlSlots.Where(v => v.gameObject.activeSelf == true).Select(v => v.UID);
		if(materials.Count() <= 0) {
			// 재료로 사용할 아이템을 선택해주세요.
			yield return MessageBox.ShowOk("Text_NoMaterialItem",
			                               (_) => {},
			                               "Text_OK");
			yield break;
		}

		string warningPopupMsg = "Text_FusionMaterialDelete";
		// Uses the stronger warning text when any material has 4 or more stars or is level 5 or
		// higher, per ConatinsWarningMaterials.
		if(ConatinsWarningMaterials() == true)
			warningPopupMsg = "Text_Equipment_Reinforce_Warning";

		bool bCancel = false;

		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_ITEM_INV_ENHANCE_CONFIRM_BUTTON);
		yield return MessageBox.ShowYesNo(warningPopupMsg,
		                                  (bool result) => { bCancel = result; },
		                                  "Text_OK",
		                                  "Text_Cancel"
		                                  );

		// The dialog callback's result decides: true ends the process without fusing.
		if(bCancel == true)
			yield break;

		long[] material_uids = materials.ToArray();

		yield return StartCoroutine(UserDataManager.Instance().FusionItem(targetInfo.id, material_uids));

		// Reloads the target from ITEMS by id so the slot shows the server-updated level and
		// experience.
		targetInfo = UserDataManager.Instance().ITEMS[targetInfo.id];

		targetSlot.Initialize(targetInfo);
		equipScript.RefreshItem(CSDataLibrary.ITEM_TYPE.NONE, CSDataLibrary.ITEM_SET.NONE, true);
		// Clears materials after the inventory refresh; ResetSlots also recomputes the preview for
		// the new target state.
		ResetSlots();
		equipScript.RefreshEquipSlots();

		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_ITEM_INV_ENHANCED);

		if(targetInfo.LEVEL >= targetInfo.MAX_LEVEL)
		{
			ChatManager.Instance().SendItemMaxLevel( targetInfo );
		}
	}

	private bool ContainsMaterialSlot(long itemUID)
	{
		// An id of 0 is never reported as present.
		if(itemUID == 0)
			return false;

		for(int i = 0; i < mtlSlots.Length; i++)
		{
			if(mtlSlots[i].UID == itemUID)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Full means no slot reports isEmpty, which is checked independently of active state.
	/// </summary>
	private bool IsMaterialSlotsFull()
	{
		for(int i = 0; i < mtlSlots.Length; i++)
		{
			if(mtlSlots[i].isEmpty)
				return false;
		}
		return true;
	}

	private bool ConatinsWarningMaterials()
	{
		for(int i = 0; i < mtlSlots.Length; i++)
		{
			ItemSlot itemSlot = mtlSlots[i];
			
			if(itemSlot.isEmpty)
				continue;

			if(itemSlot.CurrentInfo.star_rate >= 4 || itemSlot.CurrentInfo.level >= 5)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Maps each listed set type to a fixed ordering point from 1 to 8; any other set type gives 0.
	/// </summary>
	public static int GetAutoAddItemOrderPointByItemSetType(CSDataLibrary.ITEM_SET itemSetType)
	{
		switch(itemSetType)
		{
		case CSDataLibrary.ITEM_SET.SetATK:			return 8;
		case CSDataLibrary.ITEM_SET.SetDEF:			return 3;
		case CSDataLibrary.ITEM_SET.SetHP:			return 7;
		case CSDataLibrary.ITEM_SET.SetCriRate:		return 2;
		case CSDataLibrary.ITEM_SET.SetCriDmg:		return 1;
		case CSDataLibrary.ITEM_SET.SetRecovery:	return 6;
		case CSDataLibrary.ITEM_SET.SetAtkSpeed:	return 5;
		case CSDataLibrary.ITEM_SET.SetProperty:	return 4;
		}
		return 0;
	}
}
