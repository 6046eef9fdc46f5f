/*
 * Hosts the hero equipment screen: a portrait list of every owned hero next to an equipment panel
 * for the selected hero. Initialize rebuilds the list. If nothing is selected yet, it picks the
 * first hero in the user's character dictionary, then hands the id to the equipment panel.
 * SelectedCharacterID holds the selection, and each change updates both the portrait highlight and
 * the equipment panel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleEquipmentScript : MonoBehaviour
{
	public InventoryHeroSplitContanier_Fix heroPortraitsInventoryScript;

	public HeroEquipmentScript heroEquipmentScript;

	public UILabel heroAmountLabel;

	public long SelectedCharacterID;

	/// <summary>
	/// Zero means no selection; any other id must exist in charInfo, because the dictionary indexer
	/// throws for a missing key.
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

	public void Initialize()
	{
		Dictionary<long, CharacterInformation> charInfo = UserDataManager.Instance().charInfo;
		RefreshHeroInventory();
		if (SelectedCharacterID == 0L && charInfo.Values.Count > 0)
		{
			OnHeroUID(charInfo.Values.First().id);
		}
		heroEquipmentScript.Initialize(SelectedCharacterID);
	}

	public void RefreshHeroInventory()
	{
		CharacterInformation[] array = UserDataManager.Instance().charInfo.Values.ToArray();
		heroAmountLabel.text = array.Length + "/" + UserDataManager.Instance().userinfo.HERO_SLOTS;
		heroPortraitsInventoryScript.Initialize(array, true, false);
		heroPortraitsInventoryScript.ClearSelectedInfo();
		if (array.Length <= 0)
		{
			return;
		}
		foreach (CharacterInformation characterInformation in array)
		{
			if (characterInformation.id == SelectedCharacterID)
			{
				OnHeroUID(characterInformation.id, bForceSelect: true);
			}
		}
	}

	/// <summary>
	/// Calls SetSelectHeroStatus for the previous id without the flag before marking the new id
	/// with true, then points the equipment panel at the new hero.
	/// </summary>
	protected void OnHeroUID(long heroUID, bool bForceSelect = false)
	{
		heroPortraitsInventoryScript.SetSelectHeroStatus(SelectedCharacterID);
		SelectedCharacterID = heroUID;
		heroPortraitsInventoryScript.SetSelectHeroStatus(heroUID, true);
		heroEquipmentScript.OnHero(heroUID);
	}

	public void OnHero(HeroSlot heroSlot)
	{
		OnHeroUID(heroSlot.UID);
	}

	private void OnRefreshHeroes()
	{
		heroPortraitsInventoryScript.ClearSelectedInfo();
		heroPortraitsInventoryScript.SetSelectHeroStatus(SelectedCharacterID, true);
	}

	public void OnClose()
	{
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_ITEM_INV_CLOSE);
		base.gameObject.SetActive(value: false);
		UtilFunctions.GetPrefabLoadManager().Release(UtilFunctions.battleEquipmentAssetName);
	}
}
