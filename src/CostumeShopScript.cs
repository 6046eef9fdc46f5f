/*
 * Runs a costume shop screen with two tabs, a costume list and a hero list, switched by UI
 * toggles. Initialize shows the lists container, hides the shop list, makes the costume camera the
 * sound manager's main camera and reopens the tab recorded in ToggleIndx. It then starts a
 * coroutine that shows a package popup and afterwards unloads unused assets. Each tab handler
 * returns early unless its toggle is on, then records the tab and swaps the two containers. The
 * costume tab rebuilds one slot per distinct SortType, and picking a slot opens the hero popup for
 * that costume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CostumeShopScript : MonoBehaviour {	

	public GameObject ListsContainer;

	public GameObject HeroContainer;	
	
	public CostumeShopHeroListScript HeroListScript;

	public CostumeShopListScript costumeShopList;	
	
	protected List<CostumeShopListSlotScript> CostumeslotList = new List<CostumeShopListSlotScript>();

	public Camera CostumeCamera;
	
	public GameObject CostumeContainer;
	
	public GameObject CoustumeBase;
	
	public CSUIElementViewGrid elementViewGridScript_Costume;

	public CostumeShopHeroListScript HeroListPopupScript;


	public UIToggle CostumeListToggle;

	public UIToggle HeroListToggle;

	/// <summary>
	/// Remembers the last tab chosen: 1 for the costume list, 2 for the hero list, so that
	/// Initialize reopens the same tab.
	/// </summary>
	protected int ToggleIndx = 1;
	
	
	public void Initialize()
	{		
		ListsContainer.SetActive(true);		
		costumeShopList.gameObject.SetActive(false);
		
		CostumeCamera.gameObject.SetActive(true);
		
		UISoundManager.Instance().MainCamera = CostumeCamera;
		
		// When the toggle is already on, the handler is called directly so the tab is still
		// rebuilt.
		if( 1 == ToggleIndx )
		{
			if(false == CostumeListToggle.value)
			{
				CostumeListToggle.value = true;
			}
			else
			{
				OnCostumeList();
			}
		}
		else if( 2 == ToggleIndx )
		{
			if( false == HeroListToggle.value )
			{
				HeroListToggle.value = true;
			}
			else
			{
				OnHeroList();
			}
		}

		StartCoroutine(CheckCostumePackagePopUp());
	}
	
	public void OnHeroList()
	{
		// Returns without changes while the toggle is off, so only the tab being switched on
		// updates ToggleIndx and the containers.
		if(false == HeroListToggle.value)
		{
			return;
		}
		
		ToggleIndx = 2;
		
		HeroContainer.SetActive(true);
		CostumeContainer.SetActive(false);
		
		HeroListScript.Initialize();
	}
	
	public void OnCostumeList()
	{
		if(false == CostumeListToggle.value)
		{
			return;
		}
		
		ToggleIndx = 1;
		
		CostumeContainer.SetActive(true);
		HeroContainer.SetActive(false);
		
		Initialize_CoustmeList();
	}

	/// <summary>
	/// Collects each distinct SortType and sorts it ascending; for example, SortTypes 3, 1, 3, 2
	/// become 1, 2, 3 and produce three slots in that order.
	/// </summary>
	private void Initialize_CoustmeList()
	{
		CShopCostumeData[] costumeDatas = GameDataTable.Instance().GetShopCostumeDatas();
		List<int> costumeNameList = new List<int>();

		//SortType:코스튬리시트를 sorting
		foreach(CShopCostumeData cur in costumeDatas)
		{
			if(false == costumeNameList.Contains(cur.SortType))
			{
				costumeNameList.Add(cur.SortType);
			}
		}
		
		costumeNameList.Sort();
		
		//정리용 리스트 컨테이너
		{
			// Old slots are deactivated, removed from the grid and destroyed before the list is
			// cleared, so switching tabs repeatedly does not stack duplicate slots.
			foreach( CostumeShopListSlotScript cur in CostumeslotList )
			{
				cur.gameObject.SetActive(false);
				elementViewGridScript_Costume.RemoveItem(cur.gameObject);			
				Destroy(cur.gameObject);
			}
			
			CostumeslotList.Clear();
			
			elementViewGridScript_Costume.Initialize();
			//~정리용 리스트 컨테이너
			
			CoustumeBase.SetActive(true);
			
			foreach(int curSortType in costumeNameList)
			{
				GameObject obj = UtilFunctions.MakeClone(CoustumeBase, false);
				CostumeShopListSlotScript curScript = obj.GetComponent<CostumeShopListSlotScript>();
				
				//내부에서 Sorting된 SortType의 정보로 slot 생성
				curScript.Initialize_Sort(curSortType);
				//~내부에서 Sorting된 SortType의 정보로 slot 생성
				
				CostumeslotList.Add(curScript);				
			}			
			
			// The template is switched on only while clones are made and switched off again
			// afterwards, so it stays hidden from the grid.
			CoustumeBase.SetActive(false);
			
			// The new slots are laid out first, then the scroll view returns to its starting
			// position.
			elementViewGridScript_Costume.Reposition();
			elementViewGridScript_Costume.scrollView.ResetPosition();
		}
	}

	public void OnCostumeSlot(CostumeShopListSlotScript slot)
	{
		HeroListPopupScript.gameObject.SetActive(true);		
		// The popup is filtered by the chosen slot's iconName.
		HeroListPopupScript.Initialize_CostumeSelect( slot.data.iconName );
	}

	/// <summary>
	/// Re-running Initialize restores the last tab and shows the package popup coroutine again.
	/// </summary>
	public void CloseCostumeShopList()
	{
		costumeShopList.ToClose();
	
		Initialize();
	}

	public void ToLobby()
	{
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();

		// Nothing happens when no world map script is found; otherwise clearing the camera stops
		// the sound manager from pointing at the costume camera.
		if (worldMapScript != null)
		{
			worldMapScript.CloseCostumeShop();
			
			UISoundManager.Instance().MainCamera = null;
		}
	}		
	
	private IEnumerator CheckCostumePackagePopUp()
	{
		// Waits until the popup coroutine finishes before unloading unused assets.
		yield return StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(new PackagePurchasePopupScript.PackagePopupSettings
		                                {
			AssetName = UtilFunctions.costumePackageAssetName
		}));
		
		yield return StartCoroutine(AssetBundleManager.Instance().UnloadUnusedAssets(true));
		
		yield break;
	}
}
