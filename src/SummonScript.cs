/*
 * Drives the hero and item summon screen. On Initialize, and every frame while both summon info
 * objects exist, SetAmounts copies scroll counts, event flags and banner texts from
 * UserDataManager into the labels and toggled objects. Each public Summon* method stores a
 * SUMMON_TYPE in currentSummonType and starts a coroutine. That coroutine checks slot space,
 * mileage and resources, asks for confirmation, deducts the cost from the local user data,
 * requests the summon and reveals the result. Heroes are shown by StartSummmonCard, which uses a
 * separate prefab for the ten-hero types; friendship item summons go through SummonItemProcess and
 * a popup instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class SummonScript : MonoBehaviour
{
    public UIScrollView scrollView;
    public UIGrid listGrid;
    public UILabel normalHeroScrollAmount;
    public UILabel normal10ScrollAmount;
    public UILabel rareHeroScrollAmount;
    public UILabel rare10ScrollAmount;
    /// <summary>
    /// rareCardIcon and rareCashIcon are shown one at a time: the card icon while rare scrolls
    /// remain, the cash icon once they run out. SetAmounts dereferences both whenever
    /// rareHeroScrollAmount is assigned.
    /// </summary>
    public GameObject rareCardIcon;
    public GameObject rareCashIcon;
    public GameObject rareHeroScrollNew;
    /// <summary>
    /// Every entry is shown during a summon event and hidden otherwise; entries that carry a
    /// UILabel also get the localized event banner text.
    /// </summary>
    public GameObject[] summonEventObj;
    public SummonCardScript summonCardPrefab;
    public ElevenSummonScript summonCard10Prefab;
    public GameObject summonItemPrefab;
    /// <summary>
    /// Handled like summonEventObj, but driven by the particular summon event flag and its own
    /// banner key.
    /// </summary>
    public GameObject[] specialSummonObj;
	public MileageScript mileageScript;
	
    /// <summary>
    /// Refreshes the counts at once, then resets the scroll view and asks the grid to lay out its
    /// children again on its next update.
    /// </summary>
    public void Initialize()
    {
        SetAmounts();
        scrollView.ResetPosition();
        listGrid.repositionNow = true;
    }
	
	protected void SetAmounts()
	{
	    if (summonEventObj != null)
		{
		    if(UserDataManager.Instance().userSummonEventInformation.IsSummonEvent)
			{
		        foreach(var item in summonEventObj)
		        {
		            item.SetActive(true);
		            UILabel banner = item.GetComponent<UILabel>();
		            // Items without a UILabel are still activated; only the banner text is skipped
		            // for them.
		            if(banner)
		            {
		                banner.text = Localization.Get(UserDataManager.Instance().userSummonEventInformation.summonEventBannerKey);
		            }
		        }
		    }
		    else
		    {
		        foreach(var item in summonEventObj)
		        {
		            item.SetActive(false);
		        }
		    }
		}
		
		if (specialSummonObj != null)
		{
		    if(UserDataManager.Instance().userSummonEventInformation.IsParticularSummonEvent)
			{
		        foreach(var item in specialSummonObj)
		        {
		            item.SetActive(true);
		            UILabel banner = item.GetComponent<UILabel>();
		            if(banner)
		            {
		                banner.text = Localization.Get(UserDataManager.Instance().userSummonEventInformation.particularSummonEventBannerKey);
		            }
		        }
		    }
		    else
		    {
		        foreach(var item in specialSummonObj)
		        {
		            item.SetActive(false);
		        }
		    }
		}

        //Normal Scroll
        if (normalHeroScrollAmount)
		    normalHeroScrollAmount.text = UserDataManager.Instance().userSummonResourceInformation.normal_scroll.ToString();       
        
        if (normal10ScrollAmount)
            normal10ScrollAmount.text = UserDataManager.Instance().userSummonResourceInformation.normal_scroll.ToString();

        //Rare Scroll
        if (rareHeroScrollAmount)
        {
            // With no rare scrolls left, the rare button shows 70 and the cash icon. This matches
            // SummonRare, which picks CRYSTAL_SCROLL in that case, and the 70 cash that
            // SummonProcess checks and deducts for that type.
            if (UserDataManager.Instance().userSummonResourceInformation.rare_scroll <= 0)
            {
                rareHeroScrollAmount.text = 70.ToString();
                // SetActive is called only when the icon's state differs, since this method runs
                // every frame.
                if (rareCardIcon.activeSelf==true)
                    rareCardIcon.SetActive(false);
                if (rareCashIcon.activeSelf==false)
                    rareCashIcon.SetActive(true);
            }
            else
            {
		        rareHeroScrollAmount.text = UserDataManager.Instance().userSummonResourceInformation.rare_scroll.ToString();
		        if (rareCardIcon.activeSelf==false)
                    rareCardIcon.SetActive(true);
                if (rareCashIcon.activeSelf==true)
                    rareCashIcon.SetActive(false);
            }
        }
        
        // 700 matches the cash that SummonProcess requires and deducts for both crystal ten-summon
        // types.
        if (rare10ScrollAmount)
            rare10ScrollAmount.text = (700).ToString();

        // The marker follows bScrollGet directly, with no other condition.
        if (rareHeroScrollNew)
            rareHeroScrollNew.SetActive(UserDataManager.Instance().userSummonResourceInformation.bScrollGet);
	}
	
	/// <summary>
	/// Waits until both info objects exist, because SetAmounts dereferences each of them without
	/// its own null check.
	/// </summary>
	protected void Update()
	{
	    if(UserDataManager.Instance().userSummonEventInformation != null && UserDataManager.Instance().userSummonResourceInformation != null)
		    SetAmounts();
	}
	
    /// <summary>
    /// Runs the whole hero summon flow for currentSummonType and stops at the first failed step:
    /// slot space, the mileage warning, the resource check or the confirm dialog. Only after
    /// confirmation does it deduct the cost and call SummonHero. The field is read again after each
    /// yield, so it must keep the same value for the whole run.
    /// </summary>
    protected IEnumerator SummonProcess()
    {
        //슬롯이 풀일 경우 체크
        bool bHasFull = UserDataManager.Instance().HasHeroFull;
        if (bHasFull == false)
        {
            // Multi-summons also need room for every hero: NORMAL_SCROLL_10 needs at least 10 free
            // slots, and the crystal ten-summons need at least 11. Example: 50 slots holding 40
            // heroes leaves 10, which passes for NORMAL_SCROLL_10 but counts as full for
            // CRYSTAL_SCROLL_10.
            if ((currentSummonType == SUMMON_TYPE.NORMAL_SCROLL_10)
                &&  UserDataManager.Instance().userinfo != null
                && ((UserDataManager.Instance().userinfo.HERO_SLOTS - UserDataManager.Instance().charInfo.Count) < 10))
            {
                bHasFull = true;
            }
            else if ((currentSummonType == SUMMON_TYPE.CRYSTAL_SCROLL_10)
                || (currentSummonType == SUMMON_TYPE.CRYSTAL_SCROLL_10_1))
            {
                if (UserDataManager.Instance().userinfo != null
                && ((UserDataManager.Instance().userinfo.HERO_SLOTS - UserDataManager.Instance().charInfo.Count) < 11))
                {
                    bHasFull = true;
                }
            }
        }
        
        if (bHasFull == true)
        {
            bool bSuccess = false;
            yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Hero", (bool isSuccess) => { bSuccess = isSuccess; }, "Text_SlotSceenMove", "Text_Close", false, string.Empty, string.Empty, false, 10000);
            // A false answer opens the inventory through WorldMapScript if the UI root has one;
            // either answer ends the summon.
            if (bSuccess == false)
            {
                WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
                if (worldmapScript)
                {
                    UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_ShopUIOnOff, Vector3.zero, 1.0f);
                    worldmapScript.CloseSummonHeroToInventroy();
                }
            }
            yield break;
        }
		
		if(currentSummonType == SUMMON_TYPE.CRYSTAL_SCROLL
		  || currentSummonType == SUMMON_TYPE.CRYSTAL_SCROLL_10
		  || currentSummonType == SUMMON_TYPE.CRYSTAL_SCROLL_10_1)
		{
		    // Only the crystal types reach this check. At 7000 mileage points or more the user is
		    // warned before anything else happens.
		    if(UserDataManager.Instance().userinfo.MileagePoint >= 7000)
			{
			    bool bOK = false;
		        // The result is inverted, so the summon goes on only when the callback reports
		        // false.
		        yield return MessageBox.ShowYesNo("Text_MiliageIsFull", (bool r)=> { bOK = !r;} ,
		                            null, null, false, string.Empty, string.Empty, false, 10000);
		        if(bOK == false)
		        {
		            yield break;
		        }			
			}
		}
		
        // type holds the localized summon name for the confirm text. On a shortfall it is replaced
        // by the error localization key that is passed to ShowOk.
        string type = string.Empty;
        bool bError = false;
        
        switch ( currentSummonType )
        {
            // Each case checks the amount that the second switch deducts: 1 normal scroll, 10
            // normal scrolls, 1 rare scroll, 70 or 700 cash, or 300 friendship points. Example: 9
            // normal scrolls with NORMAL_SCROLL_10 fails because 9 < 10.
            case SUMMON_TYPE.NORMAL_SCROLL:
                type = Localization.Get("Text_SummonHero_Normal");
                if (UserDataManager.Instance().userSummonResourceInformation.normal_scroll <= 0)
                {
                    bError = true;
                    type = "Text_SummonHero_Error_Normal";
                }
                break;
            case SUMMON_TYPE.NORMAL_SCROLL_10:
                type = Localization.Get("Text_SummonHero_Normal10");
                if (UserDataManager.Instance().userSummonResourceInformation.normal_scroll < 10)
                {
                    bError = true;
                    type = "Text_SummonHero_Error_Normal10";
                }
                break;
            case SUMMON_TYPE.RARE_SCROLL:
                type = Localization.Get("Text_SummonHero_HighClass");
                if (UserDataManager.Instance().userSummonResourceInformation.rare_scroll <= 0) {
					bError = true;
					type = "Text_SummonHero_Error_HighClass";
				}
                break;
			case SUMMON_TYPE.CRYSTAL_SCROLL:
	            type = Localization.Get("Text_SummonHero_HighClassCash");
				if (UserDataManager.Instance().userinfo.cash < 70)
				{
					bError = true;
					type = "Text_SummonHero_Error_HighClassCash";
				}
                break;
            case SUMMON_TYPE.CRYSTAL_SCROLL_10:
	            type = Localization.Get("Text_SummonHero_HighClassCash10");
				if (UserDataManager.Instance().userinfo.cash < 700)
				{
					bError = true;
					type = "Text_SummonHero_Error_HighClassCash10";
				}
                break;
            // The event ten-summon has its own name but shares the 700 cost and the error key of
            // CRYSTAL_SCROLL_10.
            case SUMMON_TYPE.CRYSTAL_SCROLL_10_1:
	            type = Localization.Get("Text_SummonHero_HighClassCash10_Event");
				if (UserDataManager.Instance().userinfo.cash < 700)
				{
					bError = true;
					type = "Text_SummonHero_Error_HighClassCash10";
				}
                break;
            case SUMMON_TYPE.FRIEND_SCROLL:
	            type = Localization.Get("Text_SummonHero_Friendship");
				if (UserDataManager.Instance().userinfo.friendshipScore < 300)
				{
					bError = true;
					type = "Text_SummonHero_Error_Friendship";
				}
                break;
        }
		
		if(bError)
		{
            yield return MessageBox.ShowOk( type, (_) => { }, null, 10000, false, string.Empty, string.Empty, false);
			yield break;
		}
		
        // The tutorial gets the popup-open event here and the confirm event only after the cancel
        // check, so a cancelled summon sends just the first.
        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_SUMMON_POPUP_OPEN );
        
        // The name chosen above is passed as the format argument of the confirm text.
        string msg = string.Format( Localization.Get("Text_SummonHero_Confirm" ), type );
		
		bool bCancel = false;
		// In this dialog a true result means cancel.
		yield return MessageBox.ShowYesNo( msg, (bool r) => {bCancel = r;} ,
		"Text_OK" , "Text_Cancel" , true , string.Empty , string.Empty , false, 10000);
		if(bCancel)
		{
			yield break;
		}
		
        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_SUMMON_POPUP_OK );
        
        // The cost is taken from the local user data before SummonHero is requested, using the
        // same amounts the checks required; both crystal ten-summon types take 700 cash.
        switch (currentSummonType)
        {
            case SUMMON_TYPE.NORMAL_SCROLL:                
		        UserDataManager.Instance().userSummonResourceInformation.normal_scroll--;
                break;
            case SUMMON_TYPE.NORMAL_SCROLL_10:
		        UserDataManager.Instance().userSummonResourceInformation.normal_scroll-=10;
                break;
            case SUMMON_TYPE.RARE_SCROLL:
		        UserDataManager.Instance().userSummonResourceInformation.rare_scroll--;
                break;
            case SUMMON_TYPE.CRYSTAL_SCROLL:
		        UserDataManager.Instance().userinfo.cash -= 70;
                break;
            case SUMMON_TYPE.CRYSTAL_SCROLL_10:
            case SUMMON_TYPE.CRYSTAL_SCROLL_10_1:
		        UserDataManager.Instance().userinfo.cash -= 700;
                break;
            case SUMMON_TYPE.FRIEND_SCROLL:
		        UserDataManager.Instance().userinfo.friendshipScore -= 300;
                break;
        }

        CharacterInformation[] newHero = null;
        // On an empty result newHero stays null and no reveal is shown.
        yield return StartCoroutine(UserDataManager.Instance().SummonHero(currentSummonType, 0, ( CharacterInformation[] resultHero, NewItemInformation[] resultItem, int[] resultGold, int[] resultCash ) => {
            if (resultHero == null || resultHero.Length == 0)
            {
                Debug.LogError("SummonHero -> resultHero is empty.");
                return;
            }
            
            newHero = resultHero;
        }, true ));
        
        // The mileage display is refreshed after every request, whether or not heroes came back.
        if(mileageScript)
        {
            mileageScript.Initialize();
        }

        if (newHero == null)
            yield break;

        StartSummmonCard(newHero, currentSummonType);
    }
	
	/// <summary>
	/// Reveals summoned heroes. The three ten-hero types get a fresh ElevenSummonScript instance
	/// with the whole array. Every other type gets a single SummonCardScript showing only the first
	/// hero.
	/// </summary>
	public void StartSummmonCard(CharacterInformation[] newHeroes, SUMMON_TYPE summonType)
	{
        if (summonType == SUMMON_TYPE.CRYSTAL_SCROLL_10 || summonType == SUMMON_TYPE.CRYSTAL_SCROLL_10_1 || summonType == SUMMON_TYPE.NORMAL_SCROLL_10)
        {
            if (summonCard10Prefab)
            {
                // Ten-hero reveals are not stored in summonCardInstance, so this method never
                // destroys them and creates a new one each time.
                GameObject instCard = Instantiate(summonCard10Prefab.gameObject) as GameObject;
                if (instCard != null)
                {
                    ElevenSummonScript elevenSummonCard = instCard.GetComponent<ElevenSummonScript>();
                    if (elevenSummonCard)
                    {
                        elevenSummonCard.Initialize(newHeroes, summonType);
                    }
                    instCard.SetActive(true);
                }
            }
        }
        else
        {
            CharacterInformation newHero = null;
            if (newHeroes != null && 0 < newHeroes.Length)
                newHero = newHeroes[0];

            // Only one single-card reveal exists at a time: the previous one is hidden and
            // destroyed before the new one is made.
            if (summonCardInstance != null)
            {
                summonCardInstance.gameObject.SetActive(false);
                Destroy(summonCardInstance.gameObject);
            }

            GameObject instCard = Instantiate(summonCardPrefab.gameObject) as GameObject;
            // Assigning parent keeps the world transform, so the prefab's local scale, rotation
            // and position are copied afterwards to place the card under the UI root as laid out
            // in the prefab.
            instCard.transform.parent = UtilFunctions.GetUIRoot().transform;
            instCard.transform.localScale = summonCardPrefab.gameObject.transform.localScale;
            instCard.transform.localRotation = summonCardPrefab.gameObject.transform.localRotation;
            instCard.transform.localPosition = summonCardPrefab.gameObject.transform.localPosition;
            summonCardInstance = instCard.GetComponent<SummonCardScript>();
            summonCardInstance.Initialize(newHero, summonType);

            // Heroes of 3 stars or fewer play the normal sound and others the rare one; a 4-star
            // hero plays UI_RareSummon.
            if (newHero.star_rate <= 3)
                UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_NomalSummon, Vector3.zero, 1.0f);
            else
                UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_RareSummon, Vector3.zero, 1.0f);
        }
	}
	
	/// <summary>
	/// Friendship item summon: checks item slots and a 100-point friendship minimum and asks for
	/// confirmation. It then requests FRIEND_ITEM_SCROLL behind a loading indicator, shows the item
	/// in a popup and waits for that popup to close.
	/// </summary>
	protected IEnumerator SummonItemProcess()
    {
        //슬롯이 풀일 경우 체크
        bool bHasFull = UserDataManager.Instance().HasItemFull;
        if (bHasFull == true)
        {
            bool bSuccess = false;
            yield return MessageBox.ShowYesNo("Text_SlotInsufficiency_Item", (bool isSuccess) => { bSuccess = isSuccess; }, "Text_SlotSceenMove", "Text_Close", false, string.Empty, string.Empty, false, 10000);
            if (bSuccess == false)
            {
                WorldMapScript worldmapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
                if (worldmapScript)
                {
                    UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_ShopUIOnOff, Vector3.zero, 1.0f);
                    worldmapScript.CloseSummonHeroToInventroy();
                }
            }
            yield break;
        }
		
        // Needs 100 points, where the friendship hero summon needs 300, but it reuses the hero
        // summon's friendship error key.
        if (UserDataManager.Instance().userinfo.friendshipScore < 100)
		{
			{
	            yield return MessageBox.ShowOk( "Text_SummonHero_Error_Friendship", (_) => { }, null, 10000, false, string.Empty, string.Empty, false);
				yield break;
			}
		}
		
        string msg = string.Format( Localization.Get("Text_SummonItem_Confirm" ),  Localization.Get("Text_SummonItem_Friendship") );

		bool bCancel = false;
		yield return MessageBox.ShowYesNo( msg, (bool r) => {bCancel = r;} ,
		"Text_OK" , "Text_Cancel" , true , string.Empty , string.Empty , false, 10000);
		if(bCancel)
		{
			yield break;
		}
			
        NewItemInformation newItem = null;
        // The loading object is removed by the SetDestroy message once SummonItem finishes.
        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        yield return StartCoroutine(UserDataManager.Instance().SummonItem(SUMMON_TYPE.FRIEND_ITEM_SCROLL, (NewItemInformation r) => { newItem = r; } ));
        loading.SendMessage("SetDestroy");

        // The popup is placed the same way as the single-card reveal, copying the prefab's local
        // transform after parenting.
        GameObject newInst = UtilFunctions.MakeClone(summonItemPrefab, true);
		newInst.transform.parent = UtilFunctions.GetUIRoot().transform;
		newInst.transform.localPosition = summonItemPrefab.transform.localPosition;
		newInst.transform.localRotation = summonItemPrefab.transform.localRotation;
		newInst.transform.localScale = summonItemPrefab.transform.localScale;
		
		CommonItemPopup script = newInst.GetComponent<CommonItemPopup>();
		script.Initialize(newItem);

        // Polls once per frame until the popup deactivates itself, then destroys it, so the
        // coroutine ends only after the item popup closes.
        while (script.gameObject.activeSelf)
		{
			yield return null;
		}
        
		newInst.SetActive(false);
		UnityEngine.Object.Destroy(newInst);
    }

    public void SummonNormal()
    {
        currentSummonType = SUMMON_TYPE.NORMAL_SCROLL;
        StartCoroutine(SummonProcess());
    }

    public void SummonNormal10()
    {
        currentSummonType = SUMMON_TYPE.NORMAL_SCROLL_10;
        StartCoroutine(SummonProcess());
    }

    public void SummonNormalFriend()
    {
        currentSummonType = SUMMON_TYPE.FRIEND_SCROLL;
        StartCoroutine(SummonProcess());
    }
    
    public void SummonNormalItemFriend()
    {
        currentSummonType = SUMMON_TYPE.FRIEND_ITEM_SCROLL;
        StartCoroutine(SummonItemProcess());
    }

    /// <summary>
    /// Follows the same rule as SetAmounts: rare scrolls are spent while any remain, otherwise the
    /// cash summon is chosen.
    /// </summary>
    public void SummonRare()
    {
        if (UserDataManager.Instance().userSummonResourceInformation.rare_scroll > 0)
            currentSummonType = SUMMON_TYPE.RARE_SCROLL;
        else
            currentSummonType = SUMMON_TYPE.CRYSTAL_SCROLL;
        StartCoroutine(SummonProcess());
    }

    public void Summon10()
    {
        currentSummonType = SUMMON_TYPE.CRYSTAL_SCROLL_10;
        StartCoroutine(SummonProcess());
    }
    
    public void SummonSpecial10()
    {
        currentSummonType = SUMMON_TYPE.CRYSTAL_SCROLL_10_1;
        StartCoroutine(SummonProcess());
    }

    /// <summary>
    /// Set by each public Summon* method just before its coroutine starts, and read by
    /// SummonProcess throughout its run.
    /// </summary>
    protected SUMMON_TYPE currentSummonType;
    /// <summary>
    /// Holds only the latest single-card reveal; StartSummmonCard destroys it before creating the
    /// next one.
    /// </summary>
    protected SummonCardScript summonCardInstance;
    protected int currentSummonVnum;
}
