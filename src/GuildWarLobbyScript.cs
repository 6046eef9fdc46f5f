/*
 * Opens and closes the guild war lobby and switches its three menus. Open refuses entry while the
 * war is closed, records the open time, refreshes world map notifications, then Initialize selects
 * the battle info menu, shows the guild war cost on the top info bar and writes the season dates.
 * OnClose hands closing to the world map when present and always releases the lobby prefab.
 */
using UnityEngine;
using SystemEx;

public class GuildWarLobbyScript : MonoBehaviour
{
	public GuildWarBattleInfoScript	BattleInfo;
	public GuildWarTotalRankingScript TotalRanking;
	public GuildWarBattleRecordsScript BattleRecords;

	public UIToggle WarInfo;
	public UILabel SeasonDateLabel;

	private MyInfoScript	topMyInfoScript;
	private UIToggle		lastToggleMenu;
	
	public void Open()
	{
		// When closed, the lobby closes right away and the open time is not recorded.
		if (UserDataManager.Instance().GuildWarOpenState == (GuildWarOpenState)WarMenuState.CLOSED)
		{
			MessageBox.ShowOk("Text_GuildWar_CannotEnterGuildWarLobbyInClosingTime", delegate (bool b) {});
			OnClose();
			return;
		}
		UtilFunctions.StoreNowDateTime("LastGuildWarOpen");
		
		var worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if (worldMapScript != null)
		{
			worldMapScript.UpdateNotifies();
		}

		gameObject.SetActive(true);
		Initialize();
	}

	void Initialize()
	{
		// Cleared so OnBattleInfoMenu reloads battle info even when the same toggle was selected
		// last time.
		lastToggleMenu = null;
		// An off toggle is switched on; an already-on toggle produces no change, so the battle
		// info handler is called directly.
		if (!WarInfo.value)
			WarInfo.value = true;
		else
			OnBattleInfoMenu(WarInfo);			

		WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if(worldmapScript != null)
		{
			topMyInfoScript = worldmapScript.GetMyInfo();
		}
		else
		{
			topMyInfoScript = UtilFunctions.GetUIRoot().GetComponentInChildren<MyInfoScript>();
		}

		if (topMyInfoScript != null)
		{
			topMyInfoScript.ToggleGuildWarCost(true);
		}
		else
		{
			Debug.LogError("[GuildWarLobbyScript.Initialize] Not found MyInfoScript component from UIRoot.");
		}

		var seasonStart = UserDataManager.Instance().guildArenaSeasonStartDate;
		var seasonEnd = UserDataManager.Instance().guildArenaSeasonEndDate;
		// The season start and end are shown as month and day only.
		SeasonDateLabel.text = Localization.Format("Text_GuildWar_SeasonDateInfo", seasonStart.Month, seasonStart.Day, seasonEnd.Month, seasonEnd.Day);
	}

	public void OnBattleInfoMenu(UIToggle toggle)
	{
		// Only this handler updates lastToggleMenu, so it tracks the battle info toggle.
		if ((toggle.value == true) && (lastToggleMenu != toggle))
		{
			lastToggleMenu = toggle;
			BattleInfo.Initialize();
		}
	}

	public void OnTotalRankingMenu(UIToggle toggle)
	{
		if ((toggle.value == true) && (lastToggleMenu != toggle))
		{
			// Loads the ranking, then sets the tracked toggle's value back on.
			TotalRanking.Initialize();
			lastToggleMenu.value = true;
		}
	}

	public void OnBattleRecordMenu(UIToggle toggle)
	{
		if ((toggle.value == true) && (lastToggleMenu != toggle))
		{
			// Loads the battle records, then sets the tracked toggle's value back on, as the
			// ranking menu does.
			BattleRecords.Initialize();
			lastToggleMenu.value = true;
		}
	}


	public void OnClose()
	{
		WorldMapScript worldmapScript = UtilFunctions.GetWorldMapScript();
		if(worldmapScript != null)
		{
			// The world map closes the lobby itself; without one, the lobby restores the top
			// portrait and hides itself.
			worldmapScript.CloseGuildWar();
        }
        else
        {
            if (topMyInfoScript != null)
            {
                topMyInfoScript.SendMessage("SetBasePortrait");
            }

			gameObject.SetActive(false);
		}

		// The lobby prefab is released in both cases.
		UtilFunctions.GetPrefabLoadManager().Release(WorldMapScript.guildWarLobbyAssetName);	
	}
}
