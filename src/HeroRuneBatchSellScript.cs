/*
 * Lets the player sell, in one step, every unequipped and unlocked rune of the grades they tick.
 * Initialize builds a per-toggle cache of each grade's rune IDs and summed sell price.
 * OnSelectedGradeChanged adds or removes a cached entry from the running count and price as
 * toggles flip. SellProcess gathers the IDs of checked toggles, shows a warning popup when any of
 * them qualifies, sells them, then calls Initialize again so the cache matches the smaller
 * inventory.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeroRuneBatchSellScript : MonoBehaviour
{
	public UIToggle[] Grades;
	public UILabel SelectedCount;
	public UILabel TotalPrice;
	public HeroRuneScript RuneScript;

	private int selectedCount;
	private int totalPrice;
	/// <summary>
	/// Keyed by toggle; each entry holds the grade's rune IDs, their summed price and the toggle
	/// state last counted into the totals.
	/// </summary>
	private Dictionary<UIToggle, BatchSaleData> preCalculatedData = new Dictionary<UIToggle, BatchSaleData>();

	public void Initialize()
	{
		preCalculatedData.Clear();
		selectedCount = 0;
		totalPrice = 0;
		SetLabel();

		Dictionary<long, RuneInformation> allInventory = UserDataManager.Instance().RUNES;
		for (int i = 0; i < Grades.Length; i++)
		{
			UIToggle currentToggle = Grades[i];
			// The dictionary was cleared above and this toggle is not added yet, so if unchecking
			// fires OnSelectedGradeChanged the lookup misses and the totals are not reduced twice.
			currentToggle.value = false;

			// Toggle order maps to grade values starting at 1: Grades[0] is grade 1 and Grades[2]
			// is grade 3.
			CSDataLibrary.RUNE_GRADE currentGrade = (CSDataLibrary.RUNE_GRADE)(i + 1);
			IEnumerable<RuneInformation> runesToSell = allInventory.Values.Where(r => r.equip_char_id == 0 &&
																					  r.is_lock == false && r.grade == currentGrade);
			preCalculatedData.Add(currentToggle, new BatchSaleData()
			{
				Value = currentToggle.value,
				TotalPrice = runesToSell.Sum(r => r.SELL_PRICE),
				RuneIdList = runesToSell.Select(r => r.id).ToList()
			});
		}
	}

	public void OnSelectedGradeChanged(UIToggle toggle)
	{
		BatchSaleData data = null;

		if (preCalculatedData.TryGetValue(toggle, out data))
		{
			// Comparing against the cached state ignores callbacks where the toggle did not
			// actually change, so a grade is counted at most once.
			if (toggle.value != data.Value)
			{
				if (toggle.value == true)
				{
					selectedCount += data.RuneIdList.Count;
					totalPrice += data.TotalPrice;
				}
				else
				{
					selectedCount -= data.RuneIdList.Count;
					totalPrice -= data.TotalPrice;
				}
				data.Value = toggle.value;
				SetLabel();
			}
		}
	}

	private void SetLabel()
	{
		SelectedCount.text = selectedCount.ToString();
		TotalPrice.text = totalPrice.ToString("N0");
	}

	public void OnSell()
	{
		StartCoroutine(SellProcess());
	}

	private IEnumerator SellProcess()
	{
		// The count decides, not the toggles, so checking only grades that have no runes still
		// ends here.
		if (selectedCount == 0)
		{
			yield return MessageBox.ShowOk("Text_Rune_NoRuneToSell", (result) =>
			{
			});

			yield break;
		}

		bool showWarning = false;
		Dictionary<long, RuneInformation> runes = UserDataManager.Instance().runeInfo;
		List<long> selectedRuneIds = new List<long>();
		foreach (var data in preCalculatedData)
		{
			if (data.Key.value == true)
			{
				selectedRuneIds.AddRange(data.Value.RuneIdList);
				// Once one warning rune is found, later grades skip the check but still add their
				// IDs.
				if (!showWarning)
					showWarning = data.Value.RuneIdList.Any(id => HeroRuneScript.ShowSaleWarning(runes[id]));
			}
		}

		if (showWarning)
		{
			RuneScript.SaleWarningPopupScript.Initialize("Text_Rune_Sell_Warning_0", totalPrice, "Text_Rune_Sell_Warning_Title");
			// Polls once per frame until the popup reports a state other than NONE.
			while (true)
			{
				if (RuneScript.SaleWarningPopupScript.state != WarningPopupScript.POPUP_STATE.NONE)
					break;

				yield return null;
			}

			if (RuneScript.SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.Cancel)
				yield break;
		}

		yield return StartCoroutine(UserDataManager.Instance().SellRune(selectedRuneIds));

		RuneScript.RefreshRuneTypePage();
		// Rebuilds the cache and unchecks every toggle, since the sold IDs are gone from the
		// inventory.
		Initialize();
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}

	private class BatchSaleData
	{
		public bool Value;
		public int TotalPrice;
		public List<long> RuneIdList = new List<long>();
	}
}
