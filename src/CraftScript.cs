/*
 * Hosts a craft screen with three panels: gem refinery, soul stone and soul stone shop. Each
 * toggle handler hides the other two panels, then activates and initializes its own, so only one
 * is shown at a time. Initialize chooses the starting panel from a Menu value and stores an object
 * to reactivate on close. ToLobby closes through the world map when one is found; the static
 * backTo and awakeHeroTargetUID then decide whether the hero awake inventory is reopened.
 */
using UnityEngine;

public class CraftScript : MonoBehaviour
{
	public enum Menu
	{
		CRAFT,
		SOUL_EXTRACT
	}

	public UIToggle gemToggle;
	
	public UIToggle SoulStoneToggle;

	public GemRefineryScript gemRefineryScript;
	
	public SoulStoneScript soulStoneScript;
	
	public SoulStoneShopScript soulStoneShopScript;

	private bool bFristShow = true; //처음 시작일 때 버튼 SFX를 울리지 않기 위함.

	// 어디에서 이 스크립트가 실행되었는지를 나타낸다.
	public static BackTo backTo = BackTo.Lobby;

	public enum BackTo
	{
		Lobby,					// 로비에서 실행 (그리고 로비로 간다)
		HeroAwakeInventory,		// HeroAwake 팝업에서 실행 (HeroAwake 팝업으로 간다)
	}

	// 닫으면서 활성화할 오브젝트.
	private GameObject activeWhenClosing = null; 

	// backTo == HeroAwakeInventory 일 때 돌아가야 할 UID
	public static long awakeHeroTargetUID = 0; 
	
	/// <summary>
	/// The panel's Initialize runs whether or not its toggle had to be switched on;
	/// activeWhenClosing is replaced on every call, with null by default.
	/// </summary>
	public void Initialize(Menu menu = Menu.CRAFT
						, GameObject activeWhenClosing = null)
	{
		this.activeWhenClosing = activeWhenClosing;

		switch(menu)
		{
		case Menu.CRAFT:
			{
				if(!gemToggle.value)
				{
					gemToggle.value = true;
				}
				
				gemRefineryScript.Initialize();
			}
			break;
		case Menu.SOUL_EXTRACT:
			{
				if(!SoulStoneToggle.value)
				{
					SoulStoneToggle.value = true;
				}
				
				soulStoneScript.Initialize();
			}
			break;
		}
	}
	
	public void OnGemRefinery(UIToggle toggle)
	{
		if(toggle.value)
		{			
			soulStoneScript.gameObject.SetActive(false);
			soulStoneShopScript.gameObject.SetActive(false);			
			
			// Only the first gem refinery display after opening is silent; ToLobby resets the
			// flag, while the soul stone handlers play the sound on every call.
			if (bFristShow) {
				bFristShow = false;
			}
			else {
				UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero,1f);
			}

			gemRefineryScript.gameObject.SetActive(true);
			gemRefineryScript.Initialize();
		}
	}

	public void OnSoulStone(UIToggle toggle)
	{
		if(toggle.value)
		{			
			gemRefineryScript.gameObject.SetActive(false);
			soulStoneShopScript.gameObject.SetActive(false);
			
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero,1f);
			
			soulStoneScript.gameObject.SetActive(true);
			soulStoneScript.Initialize();
		}
	}

	public void OnSoulStoneShop(UIToggle toggle)
	{
		if(toggle.value)
		{
			
			gemRefineryScript.gameObject.SetActive(false);
			soulStoneScript.gameObject.SetActive(false);
			
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero,1f);
			
			soulStoneShopScript.gameObject.SetActive(true);

			soulStoneShopScript.Initialize();
		}
	}
	
	/// <summary>
	/// With a WorldMapScript on the UI root, this closes the craft screen and reopens the hero
	/// awake inventory for awakeHeroTargetUID when backTo says so.
	/// </summary>
	public void ToLobby()
	{
		gemRefineryScript.Close();
		WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		bFristShow =  true;
		
		if( worldMapScript ){
			worldMapScript.CloseCraft();
			if(backTo == BackTo.HeroAwakeInventory)
			{
				worldMapScript.OpenHeroAwakeInventory(awakeHeroTargetUID);
			}
		}
		else
		{
			// Without a world map, the screen closes itself, releases the "Craft" prefab and
			// reactivates activeWhenClosing if one was given.
			UILoadManager.Instance().Close(gameObject);
			UtilFunctions.GetPrefabLoadManager().Release("Craft");

			if(activeWhenClosing)
			{
				activeWhenClosing.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Returns to the soul stone panel by hiding the shop and switching the soul stone toggle on if
	/// it is off.
	/// </summary>
	public void ToCloseSoulStonShop()
	{
		soulStoneShopScript.gameObject.SetActive(false);

		if( false == SoulStoneToggle.value )
		{
			SoulStoneToggle.value = true;
		}
	}
}
