/*
 * Controls the panel shown after a lost battle. Initialize picks the first-defeat box or the
 * normal box. A "skip for today" choice is saved in player prefs as JSON holding the current date,
 * and GetTodayDefeatPanelOpen reads it back. The enhancement, summon and equipment buttons set
 * static menu state for the world map and inventory, then go through ToLobby. ToLobby shows the
 * page door and passes it the current battle's world, act, stage and difficulty.
 */
using UnityEngine;
using CSDataLibrary;
using LitJson;
using System;

public class DefeatResultScript : MonoBehaviour {

	public GameObject BoxPanelNormal;
	public GameObject BoxPanelFirstDefeat;

	protected class TodayDefeatInfo
	{
		public DateTime date;
	}

	/// <summary>
	/// Returns true when nothing is stored or the stored day differs from today by local calendar
	/// year, month and day. A skip saved at 23:59 is no longer in effect at 00:01.
	/// </summary>
	public static bool GetTodayDefeatPanelOpen()
	{
		if (!PlayerPrefsScript.HasKey("TodayDefeatInfo"))
		{
			return true;
		}

		string jsonFromPlayerPrefs = PlayerPrefsScript.GetString("TodayDefeatInfo", null);
		TodayDefeatInfo data = JsonMapper.ToObject<TodayDefeatInfo>(jsonFromPlayerPrefs);
		
		int year = DateTime.Now.Year;
		int month = DateTime.Now.Month;
		int day = DateTime.Now.Day;

		int year_ = data.date.Year;
		int month_ = data.date.Month;
		int day_ = data.date.Day;

		if (year == year_ && month == month_ && day == day_)
		{
			return false;
		}
		else
		{
			return true;
		}
	}
	
	public void Initialize(bool bFirstDefeat)
	{
		if (bFirstDefeat)
		{
			BoxPanelFirstDefeat.SetActive(true);
			BoxPanelNormal.SetActive(false);
		}
		else
		{
			BoxPanelFirstDefeat.SetActive(false);
			BoxPanelNormal.SetActive(true);
		}
	}

	public void TodaySkip(UIToggle toggle)
	{
		// Turning the toggle on stores the current time. Turning it off deletes the key, so
		// GetTodayDefeatPanelOpen returns true again.
		if (toggle.value)
		{
			TodayDefeatInfo info = new TodayDefeatInfo();
			info.date = System.DateTime.Now;
			string json = JsonMapper.ToJson(info);
			PlayerPrefsScript.SetString("TodayDefeatInfo", json);
		}
		else
		{
			PlayerPrefsScript.DeleteKey("TodayDefeatInfo");
		}
	}

	public void OnEnhancement()
	{
		WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Inventory;
		WorldInventoryScript.currentMenu = WorldInventoryScript.CurrentMenu.ENHANCE;
		// Sets the same static menus as OnEquipment except the inventory tab, then leaves through
		// the shared ToLobby path.
		WorldInventoryScript.IsDefeatResultGo = true;
		ToLobby();
	}

	public void OnSummon()
	{
		WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Summon;
		UserDataManager.Instance().GetUserSummonResourceInformation();
		ToLobby();
	}

	public void OnEquipment()
	{
		WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Inventory;
		WorldInventoryScript.currentMenu = WorldInventoryScript.CurrentMenu.EQUIP;
		WorldInventoryScript.IsDefeatResultGo = true;
		ToLobby();
	}

	public void ClosePanel()
	{
		gameObject.SetActive(false);
		// The panel is deactivated first so it disappears this frame; Destroy takes effect only at
		// the end of the frame.
		Destroy(gameObject);
	}

	protected void ToLobby()
	{
		// If no page door object is found, only the loading progress call runs and the scene does
		// not change.
		UtilFunctions.GetLoadingProgress(0);
		GameObject obj = UtilFunctions.GetPageDoor();
		if (obj)
		{
			Battle battle = UtilFunctions.GetBattleScript();
			obj.SetActive(true);
			obj.GetComponent<PageDoorScript>().MoveToWorldMap();
			obj.GetComponent<PageDoorScript>().Initialize(battle.BATTLE_INFO.world, battle.BATTLE_INFO.Act, battle.BATTLE_INFO.Stage, battle.BATTLE_INFO.difficult);
		}
	}
}
