/*
 * Fills one row of the level-up reward list. The row comes either from a per-level record
 * (CUserExpData) or from a max-level repeat record (CUserExpRepeatData). Each Initialize overload
 * stores its record, resets the clear marker and the tween, and writes the Level label. It then
 * runs the matching icon, title and clear-state methods in that order. The plain methods read only
 * Info and the Repeat methods read only RepeatInfo, so each set has to follow its own overload.
 * Icon size and title text are chosen by reward type and by specific reward ids; any other id
 * keeps the sprite's current size and leaves the Title text as it was.
 */
using UnityEngine;

public class LevelUpRewardListSlotScript : MonoBehaviour 
{
	/// <summary>
	/// Only the first Initialize overload sets Info and only the second sets RepeatInfo, so the
	/// other field stays null.
	/// </summary>
	protected CUserExpData Info;
	protected CUserExpRepeatData RepeatInfo;
	
	public UILabel Title;
	public UILabel Level;
    public UISprite IconSprite;
	/// <summary>
	/// Holds the name returned by GetRewardSpriteName. The repeat cash and gold branches can change
	/// spriteName afterwards without updating this field.
	/// </summary>
	public string IconName;
	
	public GameObject ClearObject;
	public TweenScale tweenScale;
	
	public GameObject StarContainer_4, StarContainer_5;

	protected bool bLevelup;
	
	
	public void Initialize(CUserExpData Data, bool bLevelUpOpen)
	{
		bLevelup = bLevelUpOpen;
		Info = Data;
		
		// The marker is hidden and the tween stopped first, so PlayAni alone decides whether they
		// show.
		if (ClearObject)
			ClearObject.SetActive( false );
		if (tweenScale)
			tweenScale.enabled = false;

		Level.text = "Lv. " + Data.Level;

		SpriteInit();
		LabelUpdate();
		PlayAni();
	}
	public void Initialize(CUserExpRepeatData Data, bool bLevelUpOpen)
	{
		bLevelup = bLevelUpOpen;
		RepeatInfo = Data;
		
		if( ClearObject )
			ClearObject.SetActive( false );
		if( tweenScale )
			tweenScale.enabled = false;
		
		Level.text = Localization.Format( "Text_LEVELUP_RepeatSlot_Count", Data.TurnNumber );
		
		RepeatSprteInit();
		RepaetLabelUpdate();
		RepeatPlayAni();
	}

	public void SpriteInit()
	{
		if (IconSprite)
		{
			// The sprite name is looked up from the reward type, both value strings and the name
			// of the icon's atlas.
			IconName = UtilFunctions.GetRewardSpriteName( Info.reward_0_type, Info.reward_0_value_0, Info.reward_0_value_1, IconSprite.atlas.ToString() );
			IconSprite.spriteName = IconName;

			// Both star containers are hidden first, so only StarContainerSetting can turn one of
			// them on.
			if( StarContainer_4 )
				StarContainer_4.gameObject.SetActive( false );
			
			if( StarContainer_5 )
				StarContainer_5.gameObject.SetActive( false );
			
			// int.Parse throws on text that is not a number. The repeat path uses TryParse instead
			// and falls back to 0.
			int iValue_0 = int.Parse( Info.reward_0_value_0 );
			switch( Info.reward_0_type )
			{
			case CSDataLibrary.REWARD_TYPE.CASH:
				{
					// A cash reward of exactly 100 gets 74x58; any other amount gets 76x76.
					if( 100 == iValue_0)
						IconSprite.SetDimensions( 74, 58 );

					else 
						IconSprite.SetDimensions( 76, 76 );
				}
			break;
				
			case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
				{
					IconSprite.SetDimensions( 62, 62 );
				}
			break;
				
			case CSDataLibrary.REWARD_TYPE.HERO:
				{
					//»õÄ®
					if( 80100 == iValue_0 ||
					    80200 == iValue_0 ||
					    80300 == iValue_0 ||
					    80400 == iValue_0 ||
					    80500 == iValue_0 )
							IconSprite.SetDimensions( 62, 62 );

					// Reward id 815500 shows the 4-star container and 816500 shows the 5-star one.
					if( 815500 == iValue_0 )
					{
						StarContainerSetting( 4 );
					}
					else if( 816500 == iValue_0 )
					{
						StarContainerSetting( 5 );
					}
				}
			break;
			}
		}
	}
	public void LabelUpdate()
	{
		// Cash and soul coin titles show value_0 as the amount. The scroll types read value_0 as 4
		// or 5 to pick the text key and show value_1 as the count.
		int iValue_0 = int.Parse( Info.reward_0_value_0 );
		int iValue_1 = int.Parse( Info.reward_0_value_1 );
		
		switch( Info.reward_0_type )
		{
		case CSDataLibrary.REWARD_TYPE.CASH:
		{
				Title.text = Localization.Format( "Text_LevelUpReward_Cash", iValue_0 );
		}
		break;
			
		// Before any hero title is formatted, the count is replaced with 1, so hero titles always
		// show 1 whatever reward_0_value_1 holds.
		case CSDataLibrary.REWARD_TYPE.HERO:
		{
			iValue_1 = 1;//ÀÓ½Ã·Î 1·Î Å¬¶óÀÌ¾ðÆ® ³»ºÎÀûÀ¸·Î ¾²µµ·Ï ÇÏ´Â °æ¿ì´Â°¡¸¸ ÀÖ°í, ´À³¦´Â ¾Æ´Ô
			if (801500 == iValue_0)
			{
				Title.text = Localization.Format( "Text_LevelUpReward_SkillChic", iValue_1 );
			}
			//»õÄ®
			else if( 80100 == iValue_0 || 80200 == iValue_0 || 80300 == iValue_0 || 80400 == iValue_0 || 80500 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_Narseer", iValue_1 );
			}
			else if( 815500 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_TranceChic_4", iValue_1 );
			}
			else if( 816500 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_TranceChic_5", iValue_1 );
			}
		}
		break;
			
		case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
		{
			Title.text = Localization.Format( "Text_LevelUpReward_SoulCoin", iValue_0 );
		}
		break;
			
		case CSDataLibrary.REWARD_TYPE.EVENT_SCROLL:		//¼Ò¼ÓÁ¤·É
		{
			if( 4 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_4StartSummon", iValue_1 );
			}
			else if( 5 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_5StartSummon", iValue_1 );
			}
		}
		break;
			
		case CSDataLibrary.REWARD_TYPE.JOB_SCROLL:		//Á÷¾÷ÀüÁ÷
		{
			// Uses the 4-star key whatever value_0 is.
			Title.text = Localization.Format( "Text_LevelUpReward_4StartJob", iValue_1 );
		}
		break;
		
		case CSDataLibrary.REWARD_TYPE.SELECT_SCROLL:	//ÁöÁ¤ÇÔ
		{
			if( 4 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_4StartSelect", iValue_1 );
			}
			else if( 5 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_5StartSelect", iValue_1 );
			}
		}
		break;
			
		default:
			break;
		}
	}

	public void RepeatSprteInit()
	{
		if( IconSprite )
		{
			// Repeat records hold the reward id in reward_0_type_1 and reward_0_type_2, and the
			// amount in reward_0_value.
			IconName = UtilFunctions.GetRewardSpriteName( RepeatInfo.reward_0_type, RepeatInfo.reward_0_type_1, RepeatInfo.reward_0_type_2, IconSprite.atlas.ToString() );
			IconSprite.spriteName = IconName;
            
			if( StarContainer_4 )
				StarContainer_4.gameObject.SetActive( false );

			if( StarContainer_5 )
				StarContainer_5.gameObject.SetActive( false );	
			
			int iValue_0 = 0;
			int iValue_1 = 0;
			int iValue_2 = 0;
			// When TryParse fails, the value stays 0, so unreadable text falls into the lowest
			// bracket below.
			int.TryParse( RepeatInfo.reward_0_type_1, out iValue_0 );
			int.TryParse( RepeatInfo.reward_0_type_2, out iValue_1 );
			int.TryParse( RepeatInfo.reward_0_value, out iValue_2 );
			
			switch( RepeatInfo.reward_0_type )
			{
			case CSDataLibrary.REWARD_TYPE.CASH:
			{
				// Worked example: cash 600 switches to CRYSTAL03 at 76x76. Cash of 500 or less
				// keeps the looked-up sprite at 74x58.
				if( 500 < iValue_2 )
				{
					IconSprite.spriteName = "CRYSTAL03";
					IconSprite.SetDimensions( 76, 76 );
				}
				else 
					IconSprite.SetDimensions( 74, 58 );
			}
			break;
				
			case CSDataLibrary.REWARD_TYPE.GOLD:
			{
				// Worked example: gold 10000 gives GOLD00, 15000 gives GOLD01 and 50000 gives
				// GOLD02, all at 62x62. Gold 60000 gives GOLD03, resized to 83x70.
				IconSprite.SetDimensions( 62, 62 );
				
				if( 10000 >= iValue_2 )
				{
					IconSprite.spriteName = "GOLD00";
				}
				else if ( 20000 >= iValue_2 )
				{
					IconSprite.spriteName = "GOLD01";
				}
				else if ( 50000 >= iValue_2 )
				{
					IconSprite.spriteName = "GOLD02";
				}
				else
				{
					IconSprite.spriteName = "GOLD03";
					IconSprite.SetDimensions( 83, 70 );
				}
			}
			break;
				
			case CSDataLibrary.REWARD_TYPE.HERO:
			{
				if( 80100 == iValue_0 ||
				    80200 == iValue_0 ||
				    80300 == iValue_0 ||
				    80400 == iValue_0 ||
				    80500 == iValue_0 )
					IconSprite.SetDimensions( 62, 62 );
				
				if( 815500 == iValue_0 )
				{
					StarContainerSetting( 4 );
				}
				else if( 816500 == iValue_0 )
				{
					StarContainerSetting( 5 );
				}
				
			}
			break;
			}
		}
	}
	public void RepaetLabelUpdate()
	{
		// Unlike the per-level titles, every repeat title shows reward_0_value as its number, and
		// the id in reward_0_type_1 picks the text key.
		int iValue_0 = 0;
		int iValue_1 = 0;
		int iValue_2 = 0;
		
		int.TryParse( RepeatInfo.reward_0_type_1, out iValue_0 );
		int.TryParse( RepeatInfo.reward_0_type_2, out iValue_1 );
		int.TryParse( RepeatInfo.reward_0_value, out iValue_2 );
		
		switch( RepeatInfo.reward_0_type )
		{
		case CSDataLibrary.REWARD_TYPE.CASH:
		{
			Title.text = Localization.Format( "Text_LevelUpReward_Cash", iValue_2 );
		}
		break;	

		case CSDataLibrary.REWARD_TYPE.GOLD:
		{
			Title.text = Localization.Format( "Text_LevelUpReward_Gold", iValue_2 );
		}
		break;
			
		case CSDataLibrary.REWARD_TYPE.HERO:
		{
				if (801500 == iValue_0)
			{
				Title.text = Localization.Format( "Text_LevelUpReward_SkillChic", iValue_2 );
			}

			else if (80100 == iValue_0 || 80200 == iValue_0 || 80300 == iValue_0 || 80400 == iValue_0 || 80500 == iValue_0)
			{
				Title.text = Localization.Format( "Text_LevelUpReward_Narseer", iValue_2 );
			}
			else if( 815500 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_TranceChic_4", iValue_2 );
			}
			else if( 816500 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_TranceChic_5", iValue_2 );
			}
		}
		break;
			
		case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
		{
			Title.text = Localization.Format( "Text_LevelUpReward_SoulCoin", iValue_2 );
		}
		break;
			
		case CSDataLibrary.REWARD_TYPE.EVENT_SCROLL:		//¼Ò¼ÓÁ¤·É
		{
			if( 4 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_4StartSummon", iValue_2 );
			}
			else if( 5 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_5StartSummon", iValue_2 );
			}
		}
		break;
			
		case CSDataLibrary.REWARD_TYPE.JOB_SCROLL:		//Á÷¾÷ÀüÁ÷
		{
			Title.text = Localization.Format( "Text_LevelUpReward_4StartJob", iValue_2 );
		}
		break;
			
		case CSDataLibrary.REWARD_TYPE.SELECT_SCROLL:	//ÁöÁ¤ÇÔ
		{
			if( 4 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_4StartSelect", iValue_2 );
			}
			else if( 5 == iValue_0 )
			{
				Title.text = Localization.Format( "Text_LevelUpReward_5StartSelect", iValue_2 );
			}
		}
		break;
			
		default:
			break;
		}
	}
	
	
	/// <summary>
	/// Worked example with bLevelup at user level 45: row 45 is marked and tweens, rows 41 to 44
	/// are marked without a tween, and higher rows stay unmarked. Without a level-up, every row at
	/// or below the user's level is marked without a tween.
	/// </summary>
	protected void PlayAni()
	{
		if (ClearObject)
		{
			int UserLevel = UserDataManager.Instance().userinfo.level;
			if (bLevelup)
			{
				if( UserLevel == Info.Level )
				{
					ClearObject.SetActive( true );
					tweenScale.enabled = true;
				}
				else if( UserLevel > Info.Level )
				{
					ClearObject.SetActive( true );
					tweenScale.enabled = false;
				}
			}
			else
			{
				if( UserLevel >= Info.Level )
				{
					ClearObject.SetActive( true );
					tweenScale.enabled = false;
				}
			}
		}
	}
	/// <summary>
	/// Marks repeat turns only at user level 60 when max-level info exists; in any other case the
	/// marker is hidden. The reached turn is repeat_cnt, and 0 is treated as 3. Worked example with
	/// bLevelup, cnt 2 and repeat_cnt 2: turn 2 tweens, turn 1 is marked, and turn 3 stays
	/// unmarked.
	/// </summary>
	protected void RepeatPlayAni()
	{
		if( ClearObject )
		{
			UserDataManager.MaxLavelInfo Info = UserDataManager.Instance().UserMaxLavelInfo;
			UserInfo userInfo = UserDataManager.Instance().userinfo;
			if (Info != null && userInfo.level == 60)
			{
				int level = Info.repeat_cnt;
				if (bLevelup && Info.cnt != 0)
				{
					if (Info.repeat_cnt == 0)
						level = 3;

					
					if( level == RepeatInfo.TurnNumber )
					{
						ClearObject.SetActive( true );
						tweenScale.enabled = true;
					}
					else if( level > RepeatInfo.TurnNumber )
					{
						ClearObject.SetActive( true );
						tweenScale.enabled = false;
					}
				}
				else
				{
					// Outside a level-up, a cnt of 0 hides the marker on every turn. Otherwise
					// every turn up to the reached one is marked without a tween.
					if( Info.cnt == 0 )
					{
						ClearObject.SetActive( false );
						tweenScale.enabled = false;
						return;
					}
					
					if (Info.repeat_cnt == 0)
						level = 3;
					
					if( level >= RepeatInfo.TurnNumber )
					{
						ClearObject.SetActive( true );
						tweenScale.enabled = false;
					}
				}
			}
			else
			{
				ClearObject.SetActive( false );
				tweenScale.enabled = false;
			}
		}
	}

	
	/// <summary>
	/// Only 4 and 5 have an effect; any other value shows nothing.
	/// </summary>
	protected void StarContainerSetting( int StarIndx )
	{
		if( 4 == StarIndx )
		{
			StarContainer_4.gameObject.SetActive( true );
		}
		else if( 5 == StarIndx )
		{
			StarContainer_5.gameObject.SetActive( true );
		}
	}
}
