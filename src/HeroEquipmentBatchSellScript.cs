/*
 * Batch sale panel for unequipped equipment. Star and grade toggles choose which items qualify,
 * and each toggle change rebuilds the id list and summed sell price from UserDataManager.ITEMS.
 * Select-all toggles drive their groups, but the star select-all leaves the last star toggle
 * unchecked when turning on. OnSell refuses while either group is empty. When an expensive item is
 * included, it waits on the equipment screen's warning popup. It then sends the sale, updates the
 * item count label and resets the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
 
public class HeroEquipmentBatchSellScript : MonoBehaviour
{
	public UIToggle	selectAllStarToggle;
	public UIToggle	selectAllGradeToggle;
	public UIToggle[] starToggles;
	public UIToggle[] gradeToggles;
	public UILabel	selectedCountLabel;
	public UILabel	totalPriceLabel;
	public HeroEquipmentScript equipmentScript;
	
	/// <summary>
	/// Recomputed from scratch on every toggle change; the expensive flag decides whether the
	/// warning popup appears.
	/// </summary>
	private List<long>	selectedEquipmentIds;
	private int			totalPrice;
	private bool		selectedExpensiveEquipment;
	
	private void Awake()
	{
		selectedEquipmentIds	= new List<long>();
		totalPrice				= 0;
	}

	public void Initialize()
	{
		selectAllStarToggle.value	= false;
		for (int i=0; i<starToggles.Length; ++i)
			starToggles[i].value	= false;

		selectAllGradeToggle.value	= false;
		for (int i=0; i<gradeToggles.Length; ++i)
			gradeToggles[i].value	= false;

		selectedEquipmentIds.Clear();
		totalPrice	= 0;
		RefreshLabel();
	}
	
	public void OnChangedSelectAll(UIToggle toggle)
	{
		var toggleState	= toggle.value;
		
		if (toggle == selectAllStarToggle)
		{
			for (int i=0; i<starToggles.Length; ++i)
			{
				// Checking all skips the last star toggle; unchecking all clears every toggle, the
				// last one included.
				if (toggleState && i == starToggles.Length - 1)
					continue;
				starToggles[i].value = toggleState;
			}
		}
		else if (toggle == selectAllGradeToggle)
		{
			for (int i=0; i<gradeToggles.Length; ++i)
				gradeToggles[i].value = toggleState;
		}

		RefreshSellEquipmentIds();
	}

	public void OnChangedGradeGroup(UIToggle gradeToggle)
	{
		// Unchecking any single grade toggle also unchecks select-all so it reflects the group.
		if (selectAllGradeToggle.value && !gradeToggle.value)
			selectAllGradeToggle.value = false;

		RefreshSellEquipmentIds();
	}

	public void OnChangedLevelGroup(UIToggle starToggle)
	{
		// The last star toggle is exempt because select-all never sets it.
		if (selectAllStarToggle.value && !starToggle.value && starToggle != starToggles[starToggles.Length - 1])
			selectAllStarToggle.value = false;
	
		RefreshSellEquipmentIds();
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}

	public void OnSell()
	{
		// 유효성 체크
		if( IsEmptyGrade() || IsEmptyStar() )
		{
			MessageBox.ShowOk("Text_EquipBatchSale_ErrNonSelect", (o) =>
			{
				
			});
			return;
		}

		// With both groups chosen but no matching items, nothing happens.
		if (selectedEquipmentIds.Count > 0)
			StartCoroutine(Sell_co());
	}

	private IEnumerator Sell_co()
	{
		if(selectedExpensiveEquipment)
		{
			equipmentScript.SaleWarningPopupScript.Initialize("Text_Itme_Sell_Warning_0", totalPrice);
			// Polls each frame until the popup leaves Wait; Cancel ends the sale without a
			// request.
			while(equipmentScript.SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.Wait)
				yield return null;

			if(equipmentScript.SaleWarningPopupScript.state == WarningPopupScript.POPUP_STATE.Cancel)
				yield break;
		}

		yield return StartCoroutine(UserDataManager.Instance().SellItem(selectedEquipmentIds));

		equipmentScript.OnBackToMainMenu();
		var itemInfos = UserDataManager.Instance().newItemInfo;
		int itemSlots = UserDataManager.Instance().userinfo.ITEM_SLOTS;
		// Counts newItemInfo entries not equipped on any hero and shows "count / ITEM_SLOTS".
		var enumerator = itemInfos.GetEnumerator();
		int count = 0;
		while(enumerator.MoveNext())
		{
			if(enumerator.Current.Value.equip_char_id != 0)
				continue;
			count++;
		}
		equipmentScript.amountLabel.text = string.Format("{0} / {1}", count, itemSlots);

		// Clears toggles and selection so the next sale starts empty.
		Initialize();
	}

	private void RefreshSellEquipmentIds()
	{
		selectedEquipmentIds.Clear();
		totalPrice					= 0;
		selectedExpensiveEquipment	= false;
		
		//성, 티어 체크를 아무것도 안하면 그것도 유효성 체크 실패
		if(IsEmptyGrade() || IsEmptyStar() )
		{
			RefreshLabel();
			return;
		}

		var enumerator = UserDataManager.Instance().ITEMS.Values.GetEnumerator();
		while (enumerator.MoveNext())
		{
			var info = enumerator.Current;
			// Skips equipped and locked items and those outside the chosen stars and grades.
			if (info.equip_char_id != 0)
				continue;
				
			if (info.is_lock)
				continue;
			if( IsContainsStar( info.star_rate ) == false )
			{
				continue;
			}
			if( IsContaiansGrade( info.grade ) == false )
			{
				continue;
			}

			// 각성 장비는 판매 불가
			if (info.star_rate >= 6 && info.level >= 2)
				continue;

			totalPrice += info.SELL_PRICE;

			selectedEquipmentIds.Add(info.id);

			// Expensive means star 4 or more, or level 5 or more: a 3-star item at level 5
			// triggers the popup.
			if (!selectedExpensiveEquipment && (info.star_rate >= 4 || info.level >= 5) )
				selectedExpensiveEquipment = true;

			
		}
		RefreshLabel();
	}
	
	private void RefreshLabel()
	{
		selectedCountLabel.text = string.Format("{0}", selectedEquipmentIds.Count);
		// N0 adds group separators and no decimals, e.g. 12500 becomes "12,500" under an English
		// culture.
		totalPriceLabel.text = string.Format("{0:N0}", totalPrice);
	}

	public bool IsEmptyStar()
	{
		for (int i = 0; i < starToggles.Length; ++i)
		{
			if( starToggles[i].value )
			{
				return false;
			}
		}
		return true;
	}

	public bool IsEmptyGrade()
	{
		for (int i = 0; i < gradeToggles.Length; ++i)
		{
			if( gradeToggles[i].value )
			{
				return false;
			}
		}
		return true;
	}
		
	public bool IsContaiansGrade( CSDataLibrary.ITEM_GRADE itemGrade )
	{
		// Enum value minus 1 indexes gradeToggles: value 1 reads toggle 0. Out-of-range values
		// count as unselected.
		int grade = (int)itemGrade - 1;
		if (grade < 0 || grade >= gradeToggles.Length)
			return false;
		
		return gradeToggles[grade].value;
	}
	public bool IsContainsStar( int star )
	{
		// Star 3 reads toggle index 2; stars below 1 or beyond the array count as unselected.
		int starLevel = star - 1;
		if (starLevel < 0 || starLevel >= starToggles.Length)
			return false;
		
		return starToggles[starLevel].value;
	}
}
