/*
 * Ranking tab: the tier toggles and list filters each choose an ARENA_RANK_TYPE, and ProcessRanks
 * fetches that list and rebuilds the slot clones from baseSlot. The first Initialize maps the
 * player's tier to a rank type and toggle index, turns that toggle on and starts a load.
 * processingRanks drops new requests while a load is in flight. bFristShow lets OnMyRanks run once
 * during that first selection even if its toggle reports off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CSDataLibrary;
using System;
using ARENA_TIER = CSDataLibrary.CArenaDefine.ARENA_TIER;

public class ArenaRankScript : MonoBehaviour
{
	/// <summary>
	/// Set after Initialize starts its load, but ProcessRanks clears it when the load ends. A later
	/// Initialize therefore preselects the tier again, while a call made during a load skips the
	/// preselection.
	/// </summary>
	protected bool bFirstInitialize = false;

	public GameObject rankerContainer;
	public CSUIElementViewGrid elementViewScript;
	public ArenaRankerSlot baseSlot;
	public UIToggle[] rankerToggles;

	protected ARENA_RANK_TYPE currentRankType;

	protected List<ArenaOpponentInformation> ranks = new List<ArenaOpponentInformation>();

	protected List<ArenaRankerSlot> rankSlots = new List<ArenaRankerSlot>();

	bool processingRanks = false;
    bool bFristShow = false;
	public void Initialize(ARENA_TIER currentArenaTier)
	{
		processingRanks = false;
        rankerContainer.SetActive(true);
		if(bFirstInitialize == false)
		{
            // A tier outside these six cases leaves the index at 0 and keeps the previous rank
            // type. IRON, for example, gives index 2, which selects rankerToggles[2].
            int tierIndex = 0;

            switch (currentArenaTier)
            {
                case ARENA_TIER.LINEN:
                    currentRankType = ARENA_RANK_TYPE.ARENA_RANK_LINEN;
                    tierIndex = 0;
	                break;
                case ARENA_TIER.LEATHER:
                    currentRankType = ARENA_RANK_TYPE.ARENA_RANK_LEATHER;
                    tierIndex = 1;
                    break;
                case ARENA_TIER.IRON:
                    currentRankType = ARENA_RANK_TYPE.ARENA_RANK_IRON;
                    tierIndex = 2;
                    break;
                case ARENA_TIER.CHROME:
                    currentRankType = ARENA_RANK_TYPE.ARENA_RANK_CHROME;
                    tierIndex = 3;
                    break;
                case ARENA_TIER.INOX:
                     currentRankType = ARENA_RANK_TYPE.ARENA_RANK_INOX;
                     tierIndex = 4;
                    break;
                case ARENA_TIER.TITANIUM:
                     currentRankType = ARENA_RANK_TYPE.ARENA_RANK_TITANIUM;
                     tierIndex = 5;
                    break;
            }

            // bFristShow is raised before the toggle changes so that OnMyRanks, if it is invoked
            // during this selection, does not return on an off value.
            if ( tierIndex < rankerToggles.Length)
            {
                bFristShow = true;
                rankerToggles[tierIndex].value = true;
                OnProcessRanks( currentRankType);
            }
		}

		bFirstInitialize = true;
	}

	IEnumerator ProcessRanks()
	{
		processingRanks = true;

        // The container stays visible during a load unless bFirstInitialize is still set.
        rankerContainer.SetActive(bFirstInitialize == false);

		GameObject loading = UtilFunctions.GetLoadingProgress();

        bool bRepositionScroll = false;
        // OnProcessRanks empties ranks before every load, so each load from those paths destroys
        // the old clones and resets the scroll afterwards.
        if (ranks.Count == 0)
        {
            foreach (ArenaRankerSlot slot in rankSlots)
            {
                if (slot == baseSlot)
                    continue;

                slot.gameObject.SetActive(false);
                GameObject.Destroy(slot.gameObject);
            }
            rankSlots.Clear();

            bRepositionScroll = true;
        }


		List<ArenaOpponentInformation> newRankers = null;
		// Null results are ignored, so on failure newRankers stays null and the list is left
		// empty.
		yield return StartCoroutine( UserDataManager.Instance().GetArenaUserRank( currentRankType, 0,
		                                                                       ( List<ArenaOpponentInformation> retRanks ) =>
		                                                                       { if( retRanks != null ) newRankers = retRanks; } ) );
		

		rankerContainer.SetActive(true);
			
		elementViewScript.Initialize();
		if( newRankers != null )
		{
			baseSlot.gameObject.SetActive(true);

			foreach( ArenaOpponentInformation ranker in newRankers )
			{
				GameObject newRanker = UtilFunctions.MakeClone( baseSlot.gameObject );
				ArenaRankerSlot slot = newRanker.GetComponent<ArenaRankerSlot>();
				// The rank shown is the one carried by each entry, not its position in the list.
				slot.Initialize( ranker.rank, ranker );
	
				rankSlots.Add( slot );
			}

			baseSlot.gameObject.SetActive(false);

			elementViewScript.Reposition();

			ranks.AddRange( newRankers );
		}

        if (bRepositionScroll)
        {
            elementViewScript.scrollView.ResetPosition();
        }

		loading.SendMessage("SetDestroy");
		
		// Clearing processingRanks lets new toggle requests through again.
		processingRanks = false;
		bFirstInitialize = false;

		yield return null;
	}

    /// <summary>
    /// Normally only a toggle turning on loads the list. While bFristShow is set, even an off value
    /// loads it, and the flag is then cleared after this one call.
    /// </summary>
    public void OnMyRanks(UIToggle value)
    {
        if (bFristShow == false)
        {
	        if ( value.value == false) return;
        }
			
		OnProcessRanks( ARENA_RANK_TYPE.ARENA_RANK_MY_LEAGUE );

        bFristShow = false;
    }

	/// <summary>
	/// Each filter handler returns when its toggle turns off, so a switch between toggles loads
	/// only for the newly selected one.
	/// </summary>
	public void OnFriendRanks( UIToggle value )
	{
		if( value.value == false) return;
			
		OnProcessRanks( ARENA_RANK_TYPE.ARENA_RANK_MY_FRIEND );
	}

	public void OnAllRanks( UIToggle value )
	{
		if( value.value == false) return;
	
		OnProcessRanks( ARENA_RANK_TYPE.ARENA_RANK_ALL );
	}

	/// <summary>
	/// A request that arrives during a load is dropped, not queued, and plays no sound. An accepted
	/// request clears ranks before starting ProcessRanks.
	/// </summary>
	protected void OnProcessRanks( ARENA_RANK_TYPE type )
	{
		if( processingRanks == true )
			return;

        UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BtTouch, Vector3.zero, 1.0f);
		currentRankType = type;
		ranks.Clear();

		StartCoroutine( ProcessRanks() );
	}

	public void OnLinenRank( UIToggle value )
	{
		if( value.value == false) return;

		OnProcessRanks( ARENA_RANK_TYPE.ARENA_RANK_LINEN );
	}

	public void OnLeatherRank( UIToggle value )
	{
		if( value.value == false) return;

		OnProcessRanks( ARENA_RANK_TYPE.ARENA_RANK_LEATHER );
	}

	public void OnIronRank( UIToggle value )
	{
		if( value.value == false) return;

		OnProcessRanks( ARENA_RANK_TYPE.ARENA_RANK_IRON );
	}

	public void OnChromeRank( UIToggle value )
	{
		if( value.value == false) return;

		OnProcessRanks( ARENA_RANK_TYPE.ARENA_RANK_CHROME );
	}

	public void OnGuildRank( UIToggle value )
	{
		if( value.value == false) return;

		OnProcessRanks( ARENA_RANK_TYPE.ARENA_RANK_MY_GUILD );
	}

	void CheckScrollEnd()
	{
		if( ranks.Count <= 0 ) return;
		if( processingRanks == true ) return;
	}

	void Update()
	{
		CheckScrollEnd();
	}
}
