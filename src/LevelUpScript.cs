/*
 * Level-up popup: Initialize fills the old and new level, the key counts and the reward icon and
 * amount. Closing runs CloseProcess, which checks each growth package the player has bought and,
 * if the stored level is one of that package's milestones, shows one notice for it. Notices for
 * several packages queue one after another before the popup is closed and destroyed.
 */
using UnityEngine;
using System.Collections;

public class LevelUpScript : MonoBehaviour {

	public UILabel prevLevel;
	public UILabel newLevel;
	public UILabel prevKey;
	public UILabel newKey;
	public UISprite rewardIcon;
	public UILabel rewardAmount;

    protected int currentLevel = 0;

	/// <summary>
	/// The order matters: the enum value indexes legacyRewardIcon, so Reward_Gold selects entry 0
	/// and Reward_Cash entry 1.
	/// </summary>
	public enum RewardType
	{
		Reward_Gold,
		Reward_Cash
	}

	#region Methods

	public void Initialize(int inNewLevel, int inPrevKey, int inNewKey, RewardType rewardType, int inRewardAmount)
	{
		string[] legacyRewardIcon = new string[] {
			"lobby_img3_gold" ,  "lobby_img3_crystal"
		};
		if(prevLevel)
		{
			// The previous level is derived as new minus one, so 10 shows "Lv.9".
			prevLevel.text = "Lv." + (inNewLevel - 1);
		}
		if(newLevel)
		{
			newLevel.text = "Lv." + inNewLevel;
		}
		if(prevKey)
		{
			prevKey.text = inPrevKey.ToString();
		}
		if(newKey)
		{
			newKey.text = inNewKey.ToString();
		}

		if(rewardIcon)
		{
			rewardIcon.spriteName = legacyRewardIcon[(int)rewardType];
			rewardIcon.MakePixelPerfect();
		}

		if(rewardAmount)
		{
			rewardAmount.text = "+" + inRewardAmount;
		}

        // Kept for CloseProcess, which checks it against the package milestones.
        this.currentLevel = inNewLevel;
	}

	public void OnClose() 
	{
		StartCoroutine(CloseProcess());
	}

	#endregion

	#region Coroutine

	protected IEnumerator CloseProcess()
	{
        var limitedGoodsInformation = UserDataManager.Instance().limitedGoodsInformation;
        
        BuyGoodsInfo buyInfo = null;
        // Each package counts only if it is present and its buy_count is above 0; the milestones
        // for this one are 10, 15 and 20, giving 200, 300 and 500. For example, level 15 shows
        // 300.
        if (limitedGoodsInformation.TryGetValue(CProductData.PRODUCT_TYPE.PACKAGE_GROWTH, out buyInfo) && 0 < buyInfo.buy_count)
        {
            int rewardAmount = 0;
            if (currentLevel == 10)
            {
                rewardAmount = 200;
            }
            else if (currentLevel == 15)
            {
                rewardAmount = 300;
            }
            else if (currentLevel == 20)
            {
                rewardAmount = 500;
            }

            if (rewardAmount != 0)
            {
                yield return MessageBox.ShowOk(
                    string.Format(Localization.Get("Text_GrowthPackage_ReachLevel"), currentLevel, rewardAmount),
                    delegate(bool _) { }, null, 10002);
            }
        }

        // The second package uses 30, 35 and 40, giving 300, 350 and 500.
        if (limitedGoodsInformation.TryGetValue(CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2, out buyInfo) && 0 < buyInfo.buy_count)
        {
            int rewardAmount = 0;
            if (currentLevel == 30)
            {
                rewardAmount = 300;
            }
            else if (currentLevel == 35)
            {
                rewardAmount = 350;
            }
            else if (currentLevel == 40)
            {
                rewardAmount = 500;
            }

            if (rewardAmount != 0)
            {
                yield return MessageBox.ShowOk(
                    string.Format(Localization.Get("Text_GrowthPackage_ReachLevel"), currentLevel, rewardAmount),
                    delegate(bool _) { }, null, 10002);
            }
        }

        // Levels 43 and 47 use the plain text with 300 and 350; level 50 uses the Chic text with
        // an amount of 1.
        if (limitedGoodsInformation.TryGetValue(CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3, out buyInfo) && 0 < buyInfo.buy_count)
        {
            int rewardAmount = 0;
            bool bChicGet = false;
            if (currentLevel == 43)
            {
                rewardAmount = 300;
            }
            else if (currentLevel == 47)
            {
                rewardAmount = 350;
            }
            else if (currentLevel == 50)
            {
                rewardAmount = 1;
                bChicGet = true;
            }

            if (false == bChicGet && rewardAmount != 0)
            {
                yield return MessageBox.ShowOk(
                    string.Format(Localization.Get("Text_GrowthPackage_ReachLevel"), currentLevel, rewardAmount),
                    delegate(bool _) { }, null, 10002);
            }
            else if (bChicGet && rewardAmount != 0)
            {
                yield return MessageBox.ShowOk(
                    string.Format(Localization.Get("Text_GrowthPackage_ReachLevel50_Chic"), currentLevel, rewardAmount),
                    delegate(bool _) { }, null, 10002);
            }
        }

        // Levels 53 and 57 use the Chic text with amounts 2 and 3; level 60 uses the TransChic
        // text with 1.
        if (limitedGoodsInformation.TryGetValue(CProductData.PRODUCT_TYPE.PACKAGE_GROWTH4, out buyInfo) && 0 < buyInfo.buy_count)
        {
            int rewardAmount = 0;
            bool bChicGet = false;
            bool bTransChicGet = false;
            if (currentLevel == 53)
            {
                rewardAmount = 2;
                bChicGet = true;
            }
            else if (currentLevel == 57)
            {
                rewardAmount = 3;
                bChicGet = true;
            }
            else if (currentLevel == 60)
            {
                rewardAmount = 1;
                bTransChicGet = true;
            }

            if (rewardAmount != 0)
            {
                if (bChicGet)
                {
                    yield return MessageBox.ShowOk(
                        string.Format(Localization.Get("Text_GrowthPackage_ReachLevel50_Chic"), currentLevel, rewardAmount),
                        delegate(bool _) { }, null, 10002);
                }
                else if (bTransChicGet)
                {
                    yield return MessageBox.ShowOk(
                        string.Format(Localization.Get("Text_GrowthPackage_ReachLevel60_TransChic"), currentLevel, rewardAmount),
                        delegate(bool _) { }, null, 10002);
                }
            }
        }
        

        // Uses the player's current level from user data, not currentLevel; at 41 or above a
        // level-up reward panel is created before this popup closes.
        if (UserDataManager.Instance().userinfo.level >= 41)
        {
            UtilFunctions.CreateLevelUpRewardPanel(true);
        }

		// Closing through the load manager comes before the Destroy.
		UILoadManager.Instance().Close(this.gameObject);

		Destroy(this.gameObject);
		yield return null;
	}
	
	#endregion
}
