using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Single-hero summon reveal opened by the summon screens; it is the critical summon card shown for
/// the hero SummonHero returned, plus the confirm texts for selling or extracting summoned heroes.
/// </summary>
public class SummonCardScript : CriticalSummonScript
{
	public void Initialize(CharacterInformation info, SUMMON_TYPE inSummonType)
	{
		Initialize(info, null, inSummonType, this);
	}

	/// <summary>
	/// Sell price per hero is looked up by star rate plus transcendence level and awaken, as in
	/// the inventory sale.
	/// </summary>
	public static void MakeSellConfirmString(List<CharacterInformation> heroes, out string confirmStr, out string resultStr)
	{
		int price = 0;
		foreach (CharacterInformation hero in heroes)
		{
			price += GameDataTable.Instance().GetSellPrice(hero.star_rate + hero.trans_level, hero.proto.Awaken);
		}

		confirmStr = string.Format(Localization.Get("Text_AskSellHero"), price);
		resultStr = Localization.Format("Text_SellHero_Result", price);
	}

	/// <summary>
	/// The soul stone grade is the lower of the hero's base and current star rate; the gold cost
	/// and the stone count come from that grade's soul stone product row.
	/// </summary>
	public static void MakeSoulExtractionConfirmStringAndCost(List<CharacterInformation> heroes, out string confirmStr, out string resultStr, out int cost)
	{
		cost = 0;
		int stones = 0;
		foreach (CharacterInformation hero in heroes)
		{
			int grade = System.Math.Min(hero.proto.StartStarRate, hero.star_rate);
			CSDataLibrary.CSoulStoneProductData productData = GameDataTable.Instance().GetSoulStoneProductData(grade);
			cost += productData.NeedGold;
			stones += productData.SoulStoneDrop;
		}

		confirmStr = Localization.Format("Text_SoulExtraction_Confirm2", heroes.Count, cost);
		resultStr = Localization.Format("Text_SoulExtraction_Result", stones);
	}
}
