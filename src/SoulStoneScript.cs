using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Soul stone extraction page of the craft screen: the player picks heroes from the inventory and
/// turns them into soul stones of their element for gold; the five stone balances are shown.
/// </summary>
public class SoulStoneScript : MonoBehaviour
{
	public UILabel RedAmount;
	public UILabel BlueAmount;
	public UILabel GreenAmount;
	public UILabel YellowAmount;
	public UILabel GrayAmount;
	public UILabel CostLabel;
	public HeroInventoryDoc heroInventory;

	protected List<CharacterInformation> selectedHeroes = new List<CharacterInformation>();
	protected bool bExtracting = false;

	public void Initialize()
	{
		selectedHeroes.Clear();
		UpdateSoulStoneAmounts();
		UpdateCost();
		StartCoroutine(FillHeroes());
	}

	// The slots show each hero's soul stone summon price, so the per-hero summon counts are loaded
	// before the list is built.
	protected IEnumerator FillHeroes()
	{
		yield return StartCoroutine(UserDataManager.Instance().GetHeroSoulStoneInfos());

		// Locked heroes and the leader cannot be extracted, so only the others are listed.
		long leaderId = UserDataManager.Instance().userinfo.leaderHeroID;
		CharacterInformation[] heroes = UserDataManager.Instance().charInfo.Values.Where(h => !h.is_lock && h.id != leaderId).ToArray();
		if (heroInventory != null)
		{
			heroInventory.Initialize(heroes);
			heroInventory.ClearSelectedInfo();
		}
	}

	// Inventory slot pressed: toggles the hero in the extraction list.
	public void OnHero(HeroSlot heroSlot)
	{
		CharacterInformation info = heroSlot.GetCharacterInformation();
		if (info == null)
			return;

		bool bSelect = !selectedHeroes.Contains(info);
		if (bSelect)
			selectedHeroes.Add(info);
		else
			selectedHeroes.Remove(info);

		if (heroInventory != null)
			heroInventory.SetSelectHeroStatus(info.id, bSelect);

		UpdateCost();
	}

	public void OnExtract()
	{
		if (selectedHeroes.Count == 0 || bExtracting)
			return;

		StartCoroutine(ExtractProcess());
	}

	protected IEnumerator ExtractProcess()
	{
		bExtracting = true;

		string confirmStr, resultStr;
		int cost;
		SummonCardScript.MakeSoulExtractionConfirmStringAndCost(selectedHeroes, out confirmStr, out resultStr, out cost);

		int userGold = UserDataManager.Instance().userinfo.gold;
		if (userGold < cost)
		{
			yield return MessageBox.ShowOk(Localization.Format("ERR_Gacha_SoulExtraction_GoldShortage", userGold, cost), delegate(bool b) {});
			bExtracting = false;
			yield break;
		}

		bool bOk = false;
		yield return MessageBox.ShowYesNo(confirmStr, delegate(bool r) {
			bOk = !r;
		});
		if (!bOk)
		{
			bExtracting = false;
			yield break;
		}

		GameObject loading = UtilFunctions.GetLoadingProgress();
		bool bSuccess = false;
		List<long> ids = selectedHeroes.Select(h => h.id).ToList();
		yield return StartCoroutine(UserDataManager.Instance().ExtractSoulStone(ids, delegate(bool b) { bSuccess = b; }));
		loading.SendMessage("SetDestroy");

		if (bSuccess)
		{
			yield return MessageBox.ShowOk(resultStr, delegate(bool b) {});
		}

		bExtracting = false;
		Initialize();
	}

	protected void UpdateSoulStoneAmounts()
	{
		List<int> res = UserDataManager.Instance().userSummonResourceInformation.soul_stones;
		RedAmount.text = res[0].ToString();
		BlueAmount.text = res[1].ToString();
		GreenAmount.text = res[2].ToString();
		YellowAmount.text = res[3].ToString();
		GrayAmount.text = res[4].ToString();
	}

	protected void UpdateCost()
	{
		if (CostLabel == null)
			return;

		string confirmStr, resultStr;
		int cost;
		SummonCardScript.MakeSoulExtractionConfirmStringAndCost(selectedHeroes, out confirmStr, out resultStr, out cost);
		CostLabel.text = UtilFunctions.GetMoneyUnit(cost);
	}
}
