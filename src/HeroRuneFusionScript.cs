/*
 * Previews and runs rune fusion, where material runes placed in slots are consumed to raise a
 * target rune's level. Material slots are filled by inventory clicks through OnRune, or by
 * OnRuneAutoAdd, which sorts inventory runes lowest grade and level first and feeds them to
 * OnRune. Each change calls UpdateNextStat, which simulates the experience gain to show the
 * predicted level, gauge, gold price and newly gained stat types. StartFusionProcess validates,
 * confirms and sends the request, then clears the slots and reloads the target from user data.
 * Slots are activated when filled and deactivated with their content cleared when emptied, and the
 * inventory selection highlight follows them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class HeroRuneFusionScript : MonoBehaviour
{
	public RuneSlot targetSlot;
	public RuneSlot[] mtlSlots;
	public UISprite guageBar;
	public UILabel guageLabel;
	public UILabel price;
	public HeroRuneScript runeScript;
	public UILabel[] results;

	/// <summary>
	/// Set by UpdateNextStat when the predicted level reaches the maximum; OnRune then refuses
	/// further materials.
	/// </summary>
	private bool maxLevelReached;
	
	/// <summary>
	/// Sums FUSION_EXP over non-empty slots, whether active or not.
	/// </summary>
	protected int CurrentMTL_EXP
	{
		get
		{
			int exp = 0;
			foreach(RuneSlot slot in mtlSlots)
			{
				if(slot.isEmpty) continue;
				exp += slot.CurrentInfo.FUSION_EXP;
			}
			return exp;
		}
	}
	
	/// <summary>
	/// Counts active slots; this count, not the experience, sets the fusion price.
	/// </summary>
	protected int CurrentMTL_COUNT
	{
		get
		{
			int count = 0;
			foreach(RuneSlot slot in mtlSlots)
			{
				if(slot.gameObject.activeSelf == false) continue;
				++count;
			}
			return count;
		}
	}
	
	public void Initialize(RuneInformation target)
	{
		targetSlot.Initialize(target);
		foreach(RuneSlot slot in mtlSlots)
		{
			slot.Initialize(null);
			slot.gameObject.SetActive(false);
		}
		UpdateNextStat();
	}
	

	public void UpdateNextStat()
	{
		RuneInformation rune = targetSlot.CurrentInfo;

		RuneInformation sim = targetSlot.CurrentInfo;
		if (sim == null) return;
		// Example with made-up table values: exp 30 plus materials 100 gives 130; at level 1 with
		// a max of 100 the loop leaves 30 at level 2, and with a max of 200 there it stops.
		int exp = sim.exp + CurrentMTL_EXP;
		int lv = sim.level;
		int maxExp = GameDataTable.Instance().GetRuneMaxExp(sim.grade, lv);
		float next_lv = 0.0f;
		while(exp >= maxExp) 
		{
			// Experience past the final level is discarded, so the gauge shows full.
			if (lv == sim.MAX_LEVEL) 
			{
				exp = 0;
				maxExp = 0;
				break;
			}
			exp -= maxExp;
			next_lv = next_lv+1.0f;
			++lv;
			maxExp = GameDataTable.Instance().GetRuneMaxExp(sim.grade, lv);
		}

		if (lv == sim.MAX_LEVEL)
		{
			next_lv = 1.0f;
			guageLabel.text = "(MAX)";
			maxLevelReached = true;
		}
		else
		{
			// Continuing the example, next_lv is 1 + 30/200 = 1.15 and the label reads (115%),
			// because each whole level gained counts as 100; the bar below is clamped to full.
			next_lv += ((float)exp / (float)maxExp);
			guageLabel.text = "(" + ((int)(next_lv * 100.0f)).ToString() + "%)";
			maxLevelReached = false;
		}
	
		float perGuage = Mathf.Clamp01(next_lv);
		guageBar.fillAmount = perGuage;

		lv = Mathf.Min(lv, sim.MAX_LEVEL);
		// The target slot shows the predicted level, not the stored one.
		targetSlot.SetLevel(lv, false);

		int fusion_price = sim.BUILD_PRICE * CurrentMTL_COUNT;
		// Groups digits with the current culture, then turns any '.' separator into ','.
		price.text = string.Format("{0:N0}", fusion_price).Replace('.', ',');

		List<CSDataLibrary.RUNE_ENHANCEMENT_TYPE> fusionResult = new List<CSDataLibrary.RUNE_ENHANCEMENT_TYPE>(4);
		// Walks each level the simulation adds and collects the enhancement types the build table
		// lists for it; with no gain the loop is skipped and every label is hidden.
		for (int s = rune.level + 1; s <= lv; s++)
		{
			CSDataLibrary.CRuneBuildData st = GameDataTable.Instance().GetRuneBuildData(rune.grade, s);
			CSDataLibrary.RUNE_ENHANCEMENT_TYPE[] arr = new CSDataLibrary.RUNE_ENHANCEMENT_TYPE[]{st.Main, st.Option1, st.Option2, st.Option3, st.Option4};
			foreach (CSDataLibrary.RUNE_ENHANCEMENT_TYPE e in arr)
			{
				if (e != CSDataLibrary.RUNE_ENHANCEMENT_TYPE.NONE)
				{
					// Removing and then re-adding MainAdd keeps a single entry; the sort below
					// decides where it ends up.
					if (e == CSDataLibrary.RUNE_ENHANCEMENT_TYPE.MainAdd)
					{
						if (fusionResult.Contains(CSDataLibrary.RUNE_ENHANCEMENT_TYPE.MainAdd))
						{
							fusionResult.Remove(CSDataLibrary.RUNE_ENHANCEMENT_TYPE.MainAdd);
						}
					}
					if (fusionResult.Contains(e) == false)
						fusionResult.Add(e);
				}
			}
		}
		// Sorted by enum value; only five labels are filled, so results needs at least five
		// entries and any further types are not shown.
		fusionResult.Sort();
		for (int r = 0; r < 5; r++)
		{
			if (fusionResult.Count <= r)
			{
				results[r].enabled = false;
			}
			else
			{
				results[r].enabled = true;
				UILocalize l = results[r].GetComponent<UILocalize>();
				// The key ends in the enum name; OnLocalize makes the component reload its text
				// for the new key.
				l.key = "Text_Rune_RUNESTAT_LEVELUP_" + fusionResult[r].ToString();
				l.SendMessage("OnLocalize");
			}
		}
	}
	
	/// <summary>
	/// Clicking a filled material slot empties it and clears its highlight in the inventory.
	/// </summary>
	public void OnMaterialRune(RuneSlot slot)
	{
		runeScript.Inventory.SelectItem(slot.UID, false);
		slot.Initialize(null);
		slot.gameObject.SetActive(false);
		UpdateNextStat();
	}

	public void OnRune(RuneSlot slot)
	{
		// A rune already sitting in an active slot is removed instead, so clicking it again
		// toggles it off.
		for (int i = 0; i < mtlSlots.Length; ++i)
		{
			if (mtlSlots[i].gameObject.activeSelf && (mtlSlots[i].UID == slot.UID))
			{
				runeScript.Inventory.SelectItem(mtlSlots[i].CurrentInfo.id, false);
				mtlSlots[i].Initialize(null);
				mtlSlots[i].gameObject.SetActive(false);
				UpdateNextStat();
				runeScript.MaterialInfo.gameObject.SetActive(false);
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOff);
				return;
			}
		}
		// Removal is still allowed at the predicted max level, but adding is not.
		if (maxLevelReached) return;

		// Takes the first inactive slot; when all slots are active the click does nothing.
		for (int i = 0; i < mtlSlots.Length; ++i)
		{
			if (!mtlSlots[i].gameObject.activeSelf)
			{
				mtlSlots[i].gameObject.SetActive(true);
				mtlSlots[i].Initialize(slot.CurrentInfo);
				runeScript.Inventory.SelectItem(mtlSlots[i].UID, true);
				UpdateNextStat();
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOn);
				runeScript.MaterialInfo.gameObject.SetActive(true);
				UITweener tweener = runeScript.MaterialInfo.GetComponentInChildren<UITweener>();
				if (tweener != null)
				{
					tweener.ResetToBeginning();
					tweener.PlayForward();
				}
				runeScript.MaterialInfo.Initialize(mtlSlots[i].CurrentInfo);
				UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_ITEM_INV_ADD_MATERIAL);
				return;
			}
		}
	}


	public void OnCloseMaterialInfo()
	{
		runeScript.MaterialInfo.gameObject.SetActive(false);
	}
	
	public void OnFusion()
	{
		runeScript.MaterialInfo.gameObject.SetActive(false);
		StartCoroutine(StartFusionProcess());
	}
	
	protected void ResetSlots()
	{
		foreach(RuneSlot slot in mtlSlots)
		{
			if(slot.gameObject.activeSelf)
			{
				runeScript.Inventory.SelectItem(slot.UID, false);
				slot.Initialize(null);
				slot.gameObject.SetActive(false);
			}
		}
		UpdateNextStat();
	}
	
	/// <summary>
	/// Checks run in order: a target, room left to level, enough gold for count × BUILD_PRICE, then
	/// at least one material; the first failure shows its message and stops.
	/// </summary>
	protected virtual IEnumerator StartFusionProcess()
	{
		if(targetSlot.isEmpty)
		{
			yield return MessageBox.ShowOk("Text_SelectBaseMaterialPlease", delegate(bool _){}, "Text_OK");
			yield break;
		}
		
		RuneInformation targetInfo = targetSlot.CurrentInfo;
		if (targetInfo.LEVEL >= targetInfo.MAX_LEVEL) 
		{
			yield return MessageBox.ShowOk("Text_FusionItem_NoMoreFusion", delegate(bool _){}, "Text_OK");
			yield break;
		}
		
		if(CurrentMTL_COUNT * targetSlot.CurrentInfo.BUILD_PRICE > UserDataManager.Instance().userinfo.gold)
		{
			yield return MessageBox.ShowOk("Text_FusionNotEnoughMoney", delegate(bool _){}, "Text_OK");
			yield break;
		}
		
		var materials = mtlSlots.Where(v => v.gameObject.activeSelf == true).Select(v => v.UID);
		if(materials.Count() <=0)
		{
			yield return MessageBox.ShowOk("Text_NoMaterialItem", delegate(bool _){}, "Text_OK");
			yield break;
		}
		
		string warningPopupMsg = "Text_FusionMaterialDelete";
		// A stronger warning is chosen when any material is HERO grade or above, or level 3 or
		// more.
		if (ConatinsWarningMaterials())
		{
			warningPopupMsg = "Text_Rune_Reinforce_Warning";
		}

		bool bCancel = false;
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_ITEM_INV_ENHANCE_CONFIRM_BUTTON);
		yield return MessageBox.ShowYesNo(warningPopupMsg, delegate(bool result) { bCancel = result; }, "Text_OK", "Text_Cancel");
		// The flow stops when the dialog's callback passes true.
		if (bCancel) yield break;
		
		// Copies the lazy slot query into the array the request takes.
		long[] material_uids = new List<long>(materials).ToArray();
		yield return StartCoroutine(UserDataManager.Instance().EnhanceRune(targetInfo.id, material_uids));
		
		// Slots are cleared before the target is reloaded from RUNES by id, so the final
		// UpdateNextStat uses the level and exp after fusion.
		ResetSlots();
		RuneInformation newTargetInfo = UserDataManager.Instance().RUNES[targetInfo.id];
		targetSlot.Initialize(newTargetInfo);
		
		UpdateNextStat();
		
		runeScript.RefreshEquippedSlots();
		runeScript.RefreshInventory(false);
	}
	
	/// <summary>
	/// Checks every slot, active or not, for the given rune id.
	/// </summary>
	private bool ContainsMaterialSlot(long runeUID)
	{
		for (int i = 0; i < mtlSlots.Length; i++)
		{
			if (mtlSlots[i].UID == runeUID)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Full means no slot reports isEmpty.
	/// </summary>
	private bool IsMaterialSlotsFull()
	{
		for (int i = 0; i < mtlSlots.Length; i++)
		{
			if (mtlSlots[i].isEmpty)
			{
				return false;
			}
		}
		return true;
	}
	
	private bool ConatinsWarningMaterials()
	{
		for (int i = 0; i < mtlSlots.Length; i++)
		{
			RuneSlot slot = mtlSlots[i];
			if (slot.isEmpty) continue;
			
			if (slot.CurrentInfo.grade >= CSDataLibrary.RUNE_GRADE.HERO || slot.CurrentInfo.level >= 3)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Orders ascending by grade, then level, then the type rank below, so OnRuneAutoAdd fills
	/// slots with the lowest runes first.
	/// </summary>
	private int CompareAutoAddRune(RuneInformation lhs, RuneInformation rhs)
	{
		if (lhs.grade < rhs.grade)
		{
			return -1;
		}
		if (lhs.grade > rhs.grade)
		{
			return 1;
		}
		if (lhs.level < rhs.level)
		{
			return -1;
		}
		if (lhs.level > rhs.level)
		{
			return 1;
		}
		int lhsOrderPoint = GetAutoAddRuneOrderPointByRuneType(lhs.itemType);
		int rhsOrderPoint = GetAutoAddRuneOrderPointByRuneType(rhs.itemType);
		if (lhsOrderPoint < rhsOrderPoint)
		{
			return -1;
		}
		if (lhsOrderPoint > rhsOrderPoint)
		{
			return 1;
		}
		return 0;
	}
	
	/// <summary>
	/// Rune11 ranks 4, between Rune3 and Rune4, and any other type ranks 12 and sorts last.
	/// Example: two runes of equal grade at level 1, one Rune11 and one Rune4, compare 4 &lt; 5, so
	/// Rune11 comes first.
	/// </summary>
	private static int GetAutoAddRuneOrderPointByRuneType(CSDataLibrary.RUNE_TYPE runeType)
	{
		switch (runeType)
		{
		case CSDataLibrary.RUNE_TYPE.Rune1:
			return 1;
		case CSDataLibrary.RUNE_TYPE.Rune2:
			return 2;
		case CSDataLibrary.RUNE_TYPE.Rune3:
			return 3;
		case CSDataLibrary.RUNE_TYPE.Rune4:
			return 5;
		case CSDataLibrary.RUNE_TYPE.Rune5:
			return 6;
		case CSDataLibrary.RUNE_TYPE.Rune6:
			return 7;
		case CSDataLibrary.RUNE_TYPE.Rune7:
			return 8;
		case CSDataLibrary.RUNE_TYPE.Rune8:
			return 9;
		case CSDataLibrary.RUNE_TYPE.Rune9:
			return 10;
		case CSDataLibrary.RUNE_TYPE.Rune10:
			return 11;
		case CSDataLibrary.RUNE_TYPE.Rune11:
			return 4;
		default:
			return 12;
		}
	}

	public void OnRuneAutoAdd()
	{
		if (this.IsMaterialSlotsFull())
		{
			return;
		}
		// Fills the kept list with the runes in the inventory grid's slots.
		runeScript.Inventory.RuneGrid.TryGetRuneSlotRuneInformations(ref this.tempRuneInfos);
		if (this.tempRuneInfos.Count == 0)
		{
			return;
		}
		this.tempRuneInfos.Sort(new System.Comparison<RuneInformation>(this.CompareAutoAddRune));
		for (int i = 0; i < this.tempRuneInfos.Count; i++)
		{
			if (this.IsMaterialSlotsFull())
			{
				return;
			}
			RuneInformation runeInformation = this.tempRuneInfos[i];
			// Skipping runes already placed matters because OnRune would toggle them back out.
			if (this.ContainsMaterialSlot(runeInformation.id))
			{
				continue;
			}
			RuneSlot slot = runeScript.Inventory.RuneGrid.FindSlot(runeInformation.id);
			// OnRune adds to the first free slot and returns without adding once the predicted
			// level is max, so the loop can run on without filling more.
			this.OnRune(slot);
		}
	}
	
	/// <summary>
	/// Kept across calls and passed by ref to the grid during auto-add.
	/// </summary>
	private List<RuneInformation> tempRuneInfos = new List<RuneInformation>();
}
