/*
 * Shows one entry of a random reward group as an icon and a text label, both read from the stored
 * group data. Initialize must store the data before SpriteInit and LabelUpdate read it.
 */
using UnityEngine;
using CSDataLibrary;

public class RandomTypeInfoSlot : MonoBehaviour {
	
	public UILabel Title;
	public UISprite IconSprite;
	
	protected CGuildRaidTotalRewardGroupData Info;

	public void Initialize(CGuildRaidTotalRewardGroupData Data)
	{
		Info = Data;
		
		SpriteInit();
		LabelUpdate();
	
	}

	public void SpriteInit()
	{
		if(IconSprite)
		{
			string spriteName = UtilFunctions.GetRewardSpriteName(Info.RewardType01, Info.RewardType02, Info.RewardType03, IconSprite.atlas.ToString());
			IconSprite.spriteName = spriteName;
			IconSprite.MakePixelPerfect();
			
			// Scales the pixel-perfect size to fit 54; the fixed sizes below then override it for
			// particular sprite names and reward types.
			Vector2 v2 = UtilFunctions.GetSpriteResize(IconSprite.localSize, 54.0f);
			IconSprite.SetDimensions((int)v2.x, (int)v2.y);

			if(spriteName == "SKILLCHIC" || spriteName == "MAXCHIC" || spriteName == "BLACKSKILLCHIC")
			{
				IconSprite.SetDimensions(44, 60);
			}
			else if(spriteName == "NARSEER")
			{
				IconSprite.SetDimensions(54, 54);
			}
			
			// The type checks run after the name checks, so they win: an EVENT_SCROLL whose sprite
			// is NARSEER ends at 36x54, not 54x54.
			if(Info.RewardType01 == CSDataLibrary.REWARD_TYPE.EVENT_SCROLL || 
				Info.RewardType01 == CSDataLibrary.REWARD_TYPE.JOB_SCROLL || 
				Info.RewardType01 == CSDataLibrary.REWARD_TYPE.SELECT_SCROLL || 
				Info.RewardType01 == CSDataLibrary.REWARD_TYPE.RARE_SCROLL)
			{
				IconSprite.SetDimensions(36, 54);
			}
			else if(Info.RewardType01 == CSDataLibrary.REWARD_TYPE.CASH)
			{
				IconSprite.SetDimensions(72, 50);
			}
			else if(Info.RewardType01 == CSDataLibrary.REWARD_TYPE.SOUL_COIN)
			{
				IconSprite.SetDimensions(54, 54);
			}else if(Info.RewardType01 == CSDataLibrary.REWARD_TYPE.KEY)
			{
				IconSprite.SetDimensions(62, 67);
			}else if(Info.RewardType01 == CSDataLibrary.REWARD_TYPE.GOLD)
			{
				IconSprite.SetDimensions(56, 50);
			}
			else if(Info.RewardType01 == CSDataLibrary.REWARD_TYPE.GRINDER)
			{
				IconSprite.SetDimensions(62, 62);
			}
			
		}
	}
	

	public void LabelUpdate()
	{
		// The label text is built from the reward triple, with RewardMaxValue passed as the
		// amount.
		Title.text = UtilFunctions.GetRewardText(Info.RewardType01, Info.RewardType02, Info.RewardType03, Info.RewardMaxValue.ToString());
	}
}
