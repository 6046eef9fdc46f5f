using UnityEngine;
using System.Collections;

/// <summary>
/// "Draw again" button on a summon reveal: summons once more with the same summon type and shows
/// the result in place of the current reveal.
/// </summary>
public class SummonCard_ContinueDrawing : MonoBehaviour
{
	public UIButton button;

	protected SUMMON_TYPE summonType;
	protected ElevenSummonScript elevenSummon;
	protected CriticalSummonScript summonCard;

	public void Initialize(SUMMON_TYPE summonType, ElevenSummonScript elevenSummon, CriticalSummonScript summonCard)
	{
		this.summonType = summonType;
		this.elevenSummon = elevenSummon;
		this.summonCard = summonCard;
	}

	public void ButtonActive(bool bActive)
	{
		if (button != null)
			button.isEnabled = bActive;
	}

	public void OnContinueDrawing()
	{
		StartCoroutine(ContinueDrawingProcess());
	}

	protected IEnumerator ContinueDrawingProcess()
	{
		ButtonActive(false);

		GameObject loading = UtilFunctions.GetLoadingProgress();
		CharacterInformation[] newHeroes = null;
		yield return StartCoroutine(UserDataManager.Instance().SummonHero(summonType, 0, (CharacterInformation[] resultHero, NewItemInformation[] resultItem, int[] resultGold, int[] resultCash) => {
			newHeroes = resultHero;
		}, true));
		loading.SendMessage("SetDestroy");

		if (newHeroes == null || newHeroes.Length == 0)
		{
			ButtonActive(true);
			yield break;
		}

		// The new reveal is opened first; this object goes with the old one.
		WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
		if (worldMapScript != null)
			worldMapScript.StartSummmonCard(newHeroes, summonType);

		if (elevenSummon != null)
			Destroy(elevenSummon.gameObject);
		if (summonCard != null)
			Destroy(summonCard.gameObject);
	}
}
