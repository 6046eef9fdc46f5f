using UnityEngine;

/// <summary>
/// Multi-card summon reveal: one card per hero that SummonHero returned for a ten (plus one) summon.
/// Dialogs opened meanwhile are parented under UiPanel, and the cards are hidden while they show.
/// </summary>
public class ElevenSummonScript : MonoBehaviour
{
	public GameObject UiPanel;
	public GameObject CardContainer;
	public HeroSlot[] Cards;

	protected CharacterInformation[] heroes;
	protected SUMMON_TYPE summonType;

	public void Initialize(CharacterInformation[] heroes, SUMMON_TYPE summonType)
	{
		this.heroes = heroes;
		this.summonType = summonType;

		for (int i = 0; i < Cards.Length; ++i)
		{
			bool bShow = heroes != null && i < heroes.Length;
			Cards[i].gameObject.SetActive(bShow);
			if (bShow)
				Cards[i].Initialize(heroes[i]);
		}

		if (heroes == null)
			return;

		// Heroes of five stars or more are announced to chat, as for a single card.
		foreach (CharacterInformation hero in heroes)
		{
			if (hero.star_rate >= 5)
				ChatManager.Instance().SendGotHero(hero, summonType);
		}
	}

	public void HideCards()
	{
		if (CardContainer != null)
			CardContainer.SetActive(false);
	}

	public void UnhideCards()
	{
		if (CardContainer != null)
			CardContainer.SetActive(true);
	}

	void OnDestroy()
	{
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_SUMMON_HERO_BACK);
	}

	public void OnClose()
	{
		Destroy(gameObject);
	}
}
