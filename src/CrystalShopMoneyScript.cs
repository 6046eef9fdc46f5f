/*
 * Shows the player's currency counters and chooses which of them are visible. Update rewrites each
 * assigned label every frame from UserDataManager's user info and summon resource info, and skips
 * the frame while either is null. SetFlags sets each counter object's visibility from a bit mask
 * and then re-lays out the grid.
 */
using UnityEngine;

public class CrystalShopMoneyScript : MonoBehaviour
{
	/// <summary>
	/// The bits are 1, 4, 8, 16, 32 and 64, and they are combined with OR. For example, RARE_SCROL
	/// | HONOR = 9 shows only the rare scroll and honor counters.
	/// </summary>
	public enum FLAGS { RARE_SCROL = 1, SOUL_COIN = 1<<2, HONOR = 1<<3, GOLDEN_TICKET = 1<<4, FRIENDSHIP = 1<<5, ADVENT_COST = 1<<6 };

	//-------------------------------------------*
	public GameObject rareScrollObj;
	public GameObject soulCoinObj;
	public GameObject honorObj;
	public GameObject goldenTicketObj;
	public GameObject friendshipObj;
	public GameObject heroAdventObj;
	
	public UILabel rareScrollLabel;
	public UILabel soulCoinLabel;
	public UILabel honorLabel;
	public UILabel goldenTicketLabel;
	public UILabel friendshipLabel;
	public UILabel heroAdventLabel;

	public UIGrid grid;
	
	//-------------------------------------------*	
	void Update()
	{
		UserInfo info = UserDataManager.Instance().userinfo;
		SummonResourceInformation summonInfo = UserDataManager.Instance().userSummonResourceInformation;
		
		if (info == null || summonInfo == null) return;
		
		// Each label is optional, and an unassigned one is skipped. Values go through
		// UtilFunctions.GetMoneyUnit before display.
		if(rareScrollLabel != null) rareScrollLabel.text = UtilFunctions.GetMoneyUnit(summonInfo.rare_scroll);
		if(soulCoinLabel != null) soulCoinLabel.text = UtilFunctions.GetMoneyUnit(info.soulcoin);
		if(honorLabel != null) honorLabel.text = UtilFunctions.GetMoneyUnit(info.honor);
		if(goldenTicketLabel != null) goldenTicketLabel.text = UtilFunctions.GetMoneyUnit(info.goldenticket);
		if(friendshipLabel != null) friendshipLabel.text = UtilFunctions.GetMoneyUnit(info.friendshipScore);
		if(heroAdventLabel != null) heroAdventLabel.text = UtilFunctions.GetMoneyUnit(info.adventCost);
	}
	
	/// <summary>
	/// Every counter object must be assigned, and any counter whose bit is clear is hidden. A flag
	/// of 0 hides all six.
	/// </summary>
	public void SetFlags(int flag)
	{
		rareScrollObj.SetActive(((flag & (int)FLAGS.RARE_SCROL) != 0));
		soulCoinObj.SetActive(((flag & (int)FLAGS.SOUL_COIN) != 0));
		honorObj.SetActive((flag & (int)FLAGS.HONOR) != 0);
		goldenTicketObj.SetActive((flag & (int)FLAGS.GOLDEN_TICKET) != 0);
		friendshipObj.SetActive((flag & (int)FLAGS.FRIENDSHIP) != 0);
		
		// 낙원코스트 (영웅소환)
		heroAdventObj.SetActive((flag & (int)FLAGS.ADVENT_COST) != 0);
		
		// The grid is repositioned after the visibility changes, so its layout reflects the new
		// set of counters.
		grid.Reposition();
	}
}
