/*
 * Shows the level-up reward list one page at a time. The player's level picks the starting page.
 * Each Refresh destroys the previous slot clones and makes one clone of baseSlot for every table
 * row that belongs to the page, then repositions the grid. The PageLevel setter keeps the Prev and
 * Next buttons and the tip text in step with the page, so pages should be changed only through it.
 * Initialize has to run before paging, because it stores the level-up flag that every slot
 * receives.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelUpRewardListScript : MonoBehaviour 
{
	//Grid
	public UIGrid grid;

	public LevelUpRewardListSlotScript baseSlot;

	/// <summary>
	/// Passed unchanged to every slot, which uses it to decide whether a reached reward plays its
	/// scale tween.
	/// </summary>
	protected bool LevelUpOpen = false;
	protected int UserLevel;


	//List
	protected List<GameObject> RewardSlots = new List<GameObject>();

	//PAGE
	protected enum PAGELEVEL
	{
		/// <summary>
		/// The values run on from 0, so OnNext and OnPrev can move between pages with ++ and --.
		/// </summary>
		LEVEL40 = 0,
		LEVEL50,
		MAXLEVEL_REPEAT, // ¹Ýº¹
	}
	protected PAGELEVEL Page;

    public GameObject PrevButton;
    public GameObject NextButton;
	public UILabel tip;

	/// <summary>
	/// Prev is hidden on the first page and Next on the last, which is what keeps ++ and -- inside
	/// the enum's range.
	/// </summary>
	protected PAGELEVEL PageLevel
	{
		get { return Page; }
		set
		{
			tip.text = Localization.Get( "Text_LevelUpReward_MailToGet" );
            PrevButton.gameObject.SetActive(true);
            NextButton.gameObject.SetActive(true);
            if (value == PAGELEVEL.LEVEL40)
                PrevButton.gameObject.SetActive(false);
			else if( value == PAGELEVEL.MAXLEVEL_REPEAT )
			{
				NextButton.gameObject.SetActive(false);
				tip.text = Localization.Get( "Text_LevelUpReward_RepeatMailToGet" );
			}
			Page = value;
		}
	}
	public void Initialize( bool bLevelupOpen )
	{
		gameObject.SetActive( false );
		LevelUpOpen = bLevelupOpen;

		UserLevel = UserDataManager.Instance().userinfo.level;
		// Worked example: level 45 gives LEVEL40 and level 55 gives LEVEL50. Level 60 depends on
		// the max-level info. Levels of 40 or less, and levels above 60, fall back to LEVEL40.
		if( 40 < UserLevel && 51 > UserLevel)
			PageLevel = PAGELEVEL.LEVEL40;
		
		else if (50 < UserLevel && 60 > UserLevel)
			PageLevel = PAGELEVEL.LEVEL50;
		
		else if( UserLevel == 60 )
		{
            // At level 60 the LEVEL50 page is used when there is no max-level info, or when the
            // panel opened for a level-up while Info.cnt is 0. Otherwise the repeat page is used.
            UserDataManager.MaxLavelInfo Info = UserDataManager.Instance().UserMaxLavelInfo;
            if (null == Info)
            {
                PageLevel = PAGELEVEL.LEVEL50;
            }
            else if( LevelUpOpen && 0 == Info.cnt )
            {
                PageLevel = PAGELEVEL.LEVEL50;
            }
            else
            {
                PageLevel = PAGELEVEL.MAXLEVEL_REPEAT;
            }
		}
		else
			PageLevel = PAGELEVEL.LEVEL40;

		Refresh();
	}

	protected void Refresh()
	{
		// Old clones are deactivated before Destroy because Destroy only takes effect at the end
		// of the frame.
		foreach( GameObject go in RewardSlots )
		{
			go.SetActive( false );
			Destroy( go );
		}
		RewardSlots.Clear();

		// The template is active only while cloning, so the clones start active and the template
		// itself stays hidden.
		baseSlot.gameObject.SetActive( true );

		if( PageLevel == PAGELEVEL.MAXLEVEL_REPEAT )
		{
			CUserExpRepeatData[] paArr = GameDataTable.Instance().GetUserExpRepeatDataArr(60);
			for( int i = 0; paArr.Length > i; ++i )
			{
				GameObject go = UtilFunctions.MakeClone( baseSlot.gameObject );
				go.name = paArr[i].TurnNumber.ToString();
				LevelUpRewardListSlotScript comp = go.GetComponent<LevelUpRewardListSlotScript>();
				comp.Initialize( paArr[i], this.LevelUpOpen );
				RewardSlots.Add( go );
			}
		}
		else
		{
			CUserExpData[] paArr = GameDataTable.Instance().GetUserExpDataArr();
			for( int i = 0; paArr.Length > i; ++i )
			{
				// Worked example: rows 41 to 50 appear on LEVEL40, rows 51 and up appear on
				// LEVEL50, and rows of 40 or below never appear.
				if (paArr[i].Level <= 40)
					continue;

				if (this.PageLevel == PAGELEVEL.LEVEL40 && paArr[i].Level > 50)
					continue;

				else if (this.PageLevel == PAGELEVEL.LEVEL50 && paArr[i].Level < 51)
					continue;

				GameObject go = UtilFunctions.MakeClone( baseSlot.gameObject );
				go.name = paArr[i].Level.ToString();
				LevelUpRewardListSlotScript comp = go.GetComponent<LevelUpRewardListSlotScript>();
				comp.Initialize( paArr[i], this.LevelUpOpen );
				RewardSlots.Add( go );
			}
		}
			
		baseSlot.gameObject.SetActive( false );

		grid.Reposition();
		grid.repositionNow = true;

		this.gameObject.SetActive( true );
	}
	public void OnNext()
	{
		this.PageLevel++;
		Refresh();
	}
	public void OnPrev()
	{
		PageLevel--;
		Refresh();
	}

	public void OnClose()
	{
		this.gameObject.SetActive( false );
		Destroy( this.gameObject );
	}
}
