using UnityEngine;

public class CShopCostumeData
{
	public int id;
	public int HeroVnum;					// 영웅 vnum

	public string iconName;				// Free 구매 시 - ""
	public int SortType;				// 진열 순 서
	public string openDate;				// 진열 시작 -  yyyy/mm/dd
	public string closeDate;			// 진열 종료 - yyyy/mm/dd  //""
	public string openDay;				// 주간 게이트 (네메시스 주간 황금 100) 에 출력 텀(갯수 상 2개 이상 출력 X)	
	public int buyLevel;				// 구매 가능 레벨 - 0
	/// <summary>
	/// A value of -1 here and in moneyBuy_SoulCoin marks that currency as not usable for purchase.
	/// </summary>
	public int moneyBuy_Cash;			// 캐쉬로 구매 -1
	public int moneyBuy_SoulCoin;		// 영혼석으로 구매 -1
	public int saleValue;				/** 판매 가격. */ 
	public bool visibleType;			// 상점 보이기 여부	
	public string GoodType;				//.. 갓 or 빌런 아니면 .. 	
}
