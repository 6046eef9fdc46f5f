/*
 * Fills a reward list popup. It clones the rewardSlot template once for each reward and
 * initializes each clone with a REWARD_TYPE and two string values, then lays out the grid and
 * resets the scroll view. The template is switched on while cloning so the clones start active,
 * and switched off afterwards so it does not show as an entry. A separate Initialize turns the
 * popup into a guild point notice that OnConfirm hides instead of destroying.
 */
using UnityEngine;
using CSDataLibrary;
using System.Collections.Generic;

public class CommonRewardPopup : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel topLabel;
	public UILabel bottomLabel;
	public UIScrollView rewardScrollView;
	public UIGrid rewardGrid;
	public RewardSlot rewardSlot;

	public UILabel topLabel_warning;

	public UILabel Count;

	/// <summary>
	/// Set only by the guild point Initialize; when true, OnConfirm hides the popup instead of
	/// destroying it.
	/// </summary>
	private bool bNoDestory = false;

	/// <summary>
	/// 보상 팝업 뷰
	/// </summary>
	/// <param name="rewardInfo"></param>
	public void Initialize( RewardInfo[] rewardInfo, string title = null, string top = null, string bottom = null )
	{
		// Each label gets its argument as given, null included.
		if( titleLabel != null )
			titleLabel.text = title;
		
		if( topLabel != null )
			topLabel.text = top;
		
		if( bottomLabel != null )
			bottomLabel.text = bottom;
		
		rewardSlot.gameObject.SetActive( true );

		// One clone per entry, in array order; a null array throws a NullReferenceException.
		foreach ( RewardInfo info in rewardInfo )
		{
			var rewardClone = UtilFunctions.MakeClone( rewardSlot.gameObject );
			RewardSlot slot = rewardClone.GetComponent<RewardSlot>();
			
			slot.Initialize(info.reward, info.value0, info.value1);
		}

		rewardSlot.gameObject.SetActive( false );
		// repositionNow lays the grid out on its next update, while the other overload calls
		// Reposition at once.
		rewardGrid.repositionNow = true;
		rewardScrollView.ResetPosition();
	}

	/// <summary>
	/// Adds entries in a fixed order: heroes, items, runes, dungeon and arena keys, scrolls,
	/// soulstones, gems, friendship, honor, cash, golden tickets, soul coins and gold. Amounts of
	/// zero or less add no entry, and null collections are skipped.
	/// </summary>
	public void Initialize( RewardInformation rewardInfo, string title = null, string top = null, string bottom = null )
	{
		if( titleLabel != null )
			titleLabel.text = title;
		
		if( topLabel != null )
			topLabel.text = top;
		
		if( bottomLabel != null )
			bottomLabel.text = bottom;
		
		rewardSlot.gameObject.SetActive( true );

		if (rewardInfo.HERO != null)
		{
            foreach (CharacterInformation info in rewardInfo.HERO)
            {
                var rewardClone = UtilFunctions.MakeClone(rewardSlot.gameObject);
                RewardSlot slot = rewardClone.GetComponent<RewardSlot>();

                // Hero entries carry the number and star rate; item and rune entries carry only
                // the item type.
                slot.Initialize(REWARD_TYPE.HERO, info.vnum.ToString(), info.star_rate.ToString());
            }
		}

		if (rewardInfo.ITEM != null)
		{
			foreach( NewItemInformation itemInfo in rewardInfo.ITEM )
			{
				var rewardClone = UtilFunctions.MakeClone( rewardSlot.gameObject );
				RewardSlot slot = rewardClone.GetComponent<RewardSlot>();
				
				slot.Initialize(REWARD_TYPE.ITEM, itemInfo.itemType.ToString(), string.Empty );
			}
		}

		if (rewardInfo.RUNE != null)
		{
            foreach (RuneInformation runeInfo in rewardInfo.RUNE)
            {
                var rewardClone = UtilFunctions.MakeClone(rewardSlot.gameObject);
                RewardSlot slot = rewardClone.GetComponent<RewardSlot>();

                slot.Initialize(REWARD_TYPE.RUNE, runeInfo.itemType.ToString(), string.Empty);
            }
		}

		if (rewardInfo.DUNGEON_COST > 0)
		{
			var rewardClone = UtilFunctions.MakeClone( rewardSlot.gameObject );
			RewardSlot slot = rewardClone.GetComponent<RewardSlot>();
			
			slot.Initialize(REWARD_TYPE.KEY, rewardInfo.DUNGEON_COST.ToString(), string.Empty );
		}
        if (rewardInfo.ARENA_COST > 0)
        {
            var rewardClone = UtilFunctions.MakeClone(rewardSlot.gameObject);
            RewardSlot slot = rewardClone.GetComponent<RewardSlot>();

            slot.Initialize(REWARD_TYPE.ARENA_KEY, rewardInfo.ARENA_COST.ToString(), string.Empty);
        }

        //soul Shop
        if (rewardInfo.NORMAL_SCROLL > 0)
        {
            var rewardClone = UtilFunctions.MakeClone(rewardSlot.gameObject);
            RewardSlot slot = rewardClone.GetComponent<RewardSlot>();

            slot.Initialize(REWARD_TYPE.NORMAL_SCROLL, rewardInfo.NORMAL_SCROLL.ToString(), string.Empty);
        }

        if (rewardInfo.RARE_SCROLL > 0)
        {
            var rewardClone = UtilFunctions.MakeClone(rewardSlot.gameObject);
            RewardSlot slot = rewardClone.GetComponent<RewardSlot>();

            slot.Initialize(REWARD_TYPE.RARE_SCROLL, rewardInfo.RARE_SCROLL.ToString(), string.Empty);
        }

        if (rewardInfo.SOULSTONE != null)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, int> kv in rewardInfo.SOULSTONE)
            {
                var rewardClone = UtilFunctions.MakeClone(rewardSlot.gameObject);
                RewardSlot slot = rewardClone.GetComponent<RewardSlot>();

                // Each key must be an exact REWARD_TYPE name; Enum.Parse throws for any other
                // text.
                REWARD_TYPE rewardType = (REWARD_TYPE)System.Enum.Parse(typeof(REWARD_TYPE), kv.Key);

                slot.Initialize(rewardType, kv.Value.ToString(), string.Empty);
            }
        }

        //gem
        if (rewardInfo.GEM != null)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, int> kv in rewardInfo.GEM)
            {
                var rewardClone = UtilFunctions.MakeClone(rewardSlot.gameObject);
                RewardSlot slot = rewardClone.GetComponent<RewardSlot>();

                // Keys are split on '_'. The first part, upper-cased behind GEM_, picks the type,
                // the second part becomes the first value and the count the second. Key red_3 with
                // count 2 gives GEM_RED, 3 and 2. A key without '_' throws an
                // IndexOutOfRangeException.
                string[] rewards = kv.Key.Split('_');
                REWARD_TYPE rewardType = (REWARD_TYPE)System.Enum.Parse(typeof(REWARD_TYPE), "GEM_" + (rewards[0]).ToUpper());

                slot.Initialize(rewardType, rewards[1], kv.Value.ToString());
            }
        }
        
        if (rewardInfo.FRIENDSHIP > 0)
        {
            var rewardClone = UtilFunctions.MakeClone(rewardSlot.gameObject);
            RewardSlot slot = rewardClone.GetComponent<RewardSlot>();

            slot.Initialize(REWARD_TYPE.FRIENDSHIP, rewardInfo.FRIENDSHIP.ToString(), string.Empty);
        }

		if (rewardInfo.HONOR > 0)
		{
			var rewardClone = UtilFunctions.MakeClone( rewardSlot.gameObject );
			RewardSlot slot = rewardClone.GetComponent<RewardSlot>();
			
			slot.Initialize(REWARD_TYPE.HONOR, rewardInfo.HONOR.ToString(), string.Empty );
		}

		if (rewardInfo.CASH > 0)
		{
			var rewardClone = UtilFunctions.MakeClone( rewardSlot.gameObject );
			RewardSlot slot = rewardClone.GetComponent<RewardSlot>();
			
			slot.Initialize(REWARD_TYPE.CASH, rewardInfo.CASH.ToString(), string.Empty );
		}

        if (rewardInfo.GOLDEN_TICKET > 0)
        {
            var rewardClone = UtilFunctions.MakeClone(rewardSlot.gameObject);
            RewardSlot slot = rewardClone.GetComponent<RewardSlot>();

            slot.Initialize(REWARD_TYPE.GOLDEN_TICKET, rewardInfo.GOLDEN_TICKET.ToString(), string.Empty);
        }


        if (rewardInfo.SOUL_COIN > 0)
        {
            var rewardClone = UtilFunctions.MakeClone(rewardSlot.gameObject);
            RewardSlot slot = rewardClone.GetComponent<RewardSlot>();

            slot.Initialize(REWARD_TYPE.SOUL_COIN, rewardInfo.SOUL_COIN.ToString(), string.Empty);
        }

		if (rewardInfo.GOLD > 0)
		{
			var rewardClone = UtilFunctions.MakeClone( rewardSlot.gameObject );
			RewardSlot slot = rewardClone.GetComponent<RewardSlot>();
			
			slot.Initialize(REWARD_TYPE.GOLD, rewardInfo.GOLD.ToString(), string.Empty );
		}

		rewardSlot.gameObject.SetActive( false );
		rewardGrid.Reposition();
		rewardScrollView.ResetPosition();
	}


	/// <summary>
	/// Guild point notice: shows the points gained and the contribution, and marks the popup for
	/// reuse.
	/// </summary>
	public void Initialize( int GetPoint, int GetContribution )
	{
		bNoDestory = true;

		// One tenth of the contribution, rounded up: 25 becomes 2.5 and is shown as 3, while 0
		// stays 0.
		float fContibution = (float)GetContribution;
		fContibution = fContibution * 0.1f;
		fContibution = Mathf.Ceil(fContibution);

		// 길드 포인트
		if( Count != null )
			Count.text = GetPoint.ToString();

		// 길드 포인트
		if(titleLabel != null)
			titleLabel.text = Localization.Get("Text_Guild_GetPoint_Title");

		// 공헌도
		if(bottomLabel != null)
			bottomLabel.text = Localization.Format("Text_Guild_GetPoint_Contribution", new object[] { GetContribution });

		// 감소량
		if(topLabel != null)
			topLabel.text = Localization.Format("Text_Guild_GetPoint_content", new object[] { GetPoint, (int)fContibution });

		// topLabel and topLabel_warning are used from here on without null checks, so both must be
		// assigned.
		topLabel_warning.gameObject.SetActive( false );

		Vector3 vPos = topLabel.gameObject.transform.localPosition;
		// At 4999 points or more the warning shows and topLabel moves to y 65; otherwise it sits
		// at y 75. Both branches set the position, so a reused popup does not keep the other
		// layout.
		if( UserDataManager.Instance().userinfo.guildPoint >= 4999 )
		{
			topLabel_warning.gameObject.SetActive( true );
			topLabel_warning.text = Localization.Get("Text_Guild_GetPoint_MaxWarning");

			vPos.y = 65f;
			topLabel.gameObject.transform.localPosition = vPos;
		}
		else
		{
			vPos.y = 75f;
			topLabel.gameObject.transform.localPosition = vPos;
		}
		
	}

	/// <summary>
	/// Hides a reused guild notice and destroys any other reward popup.
	/// </summary>
	public void OnConfirm()
	{
		if( bNoDestory == false )
			Destroy( gameObject );
		else
			gameObject.SetActive( false );
	}
}
