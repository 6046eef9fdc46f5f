/*
 * Lets the player choose one of five job categories for a job scroll attached to a mail. It then
 * claims the mail reward with that choice and plays a summon presentation for the returned hero.
 * Initialize stores the mail, clears the choice and hides every select effect. OnButtonClick sets
 * the job and lights only its effect. OnSummon refuses to continue without a choice; otherwise it
 * starts UseJobScroll, which sends the job for each JOB_SCROLL reward, waits for the server, shows
 * the first hero and closes the window once the summon object is gone. Initialize must run before
 * OnSummon because UseJobScroll reads the stored mail.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SummonJobScript : MonoBehaviour {

	/// <summary>
	/// The first five members keep the values 0 to 4, which serve both as indices into
	/// SelectEffectArr and as the leading digit of the job button names; NONE means nothing is
	/// chosen yet.
	/// </summary>
	private enum SUMMON_JOB
	{
		TANKER,
		MELEE,
		RANGED,
		SUPPORT,
		HEALER,
		NONE
	}

	public GameObject summonPrefab;

	public GameObject[] jobMenu;
	public SummonJobScroll_SelectEffect[] SelectEffectArr;
	public GameObject SelectedWidget;

	protected MailInformation mailInfo = null;

	private SUMMON_JOB SelectedSummonJob = SUMMON_JOB.NONE;

	public void Initialize(MailInformation mailInfo)
	{
		this.mailInfo = mailInfo;

		SelectedSummonJob = SUMMON_JOB.NONE;
		for ( int idx = 0; SelectEffectArr.Length > idx; idx++ ) {
			SelectEffectArr[idx].Initialize();
        }
	}

	public void InvokeInit() {
		for ( int idx = 0; jobMenu.Length > idx; idx++ ) {
			jobMenu[idx].SetActive( true );
			var tween = jobMenu[idx].GetComponent<UITweener>();
			if ( tween ) {
				tween.ResetToBeginning();
				tween.PlayForward();
			}
        }
    }

	public void InvokeSelect() {
		SelectedWidget.SetActive( true );

		var tween = SelectedWidget.GetComponent<TweenAlpha>();
		if ( tween ) {
			tween.PlayForward();
		}
	}

	public void OnButtonClick(UIButton button)
	{
		// Only the first character of the name is checked, so a button named "3..." selects
		// SUPPORT; a name starting with anything else keeps the previous choice and just reruns
		// the effect update.
		if( button.name.StartsWith("0") ) SelectedSummonJob = SUMMON_JOB.TANKER;
		else if( button.name.StartsWith("1") ) SelectedSummonJob = SUMMON_JOB.MELEE;
		else if( button.name.StartsWith("2") ) SelectedSummonJob = SUMMON_JOB.RANGED;
		else if( button.name.StartsWith("3") ) SelectedSummonJob = SUMMON_JOB.SUPPORT;
		else if( button.name.StartsWith("4") ) SelectedSummonJob = SUMMON_JOB.HEALER;

		SelectedEffectUpdate();
	}

	protected void SelectedEffectUpdate() {
		if ( SelectedSummonJob == SUMMON_JOB.NONE ) {
			return;
        }

		for ( int idx = 0; SelectEffectArr.Length > idx; idx++ ) {
			// Example: with RANGED (value 2) chosen, element 2 restarts its effect and elements 0,
			// 1, 3 and 4 are hidden.
			if ( idx == (int)SelectedSummonJob ) {
				SelectEffectArr[idx].Play();
            } else {
				SelectEffectArr[idx].Stop();
            }
        }
	}

	public void OnSummon()
	{
		if (SelectedSummonJob == SUMMON_JOB.NONE)
		{
			// 다시 선택바랍니다.
			MessageBox.ShowOk("Text_Choice_Job_NotSelect", delegate (bool _) { }, "Text_OK", 10000, false);
			return;
		}

		StartCoroutine(UseJobScroll());
	}

	private SUMMON_TYPE ConvertToSummonType( SUMMON_JOB job ) {
		switch ( job ) {
		case SUMMON_JOB.HEALER:
			return SUMMON_TYPE.JOB_SCROLL_HEALER;
        
		case SUMMON_JOB.TANKER:
			return SUMMON_TYPE.JOB_SCROLL_TANKER;

		case SUMMON_JOB.MELEE:
			return SUMMON_TYPE.JOB_SCROLL_MELEE;

		case SUMMON_JOB.RANGED:
			return SUMMON_TYPE.JOB_SCROLL_RANGED;

		case SUMMON_JOB.SUPPORT:
			return SUMMON_TYPE.JOB_SCROLL_SUPPORT;

        // Reached only for NONE, which OnSummon already turns away.
        default:
			return SUMMON_TYPE.RARE_SCROLL;
        }
    }

	private IEnumerator UseJobScroll()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress();
		RewardInformation recievedReward = null;
		List<string> optional_values = new List<string>();
		// One value per reward, in reward order: the enum name such as "MELEE" for each JOB_SCROLL
		// reward and an empty string for every other reward.
		foreach (RewardInfo v in mailInfo.rewards)
		{
			if (v.reward == CSDataLibrary.REWARD_TYPE.JOB_SCROLL)
				optional_values.Add(SelectedSummonJob.ToString());
			else
				optional_values.Add(string.Empty);
		}
		yield return StartCoroutine(
			UserDataManager.Instance().GetMailReward(mailInfo.id, delegate (RewardInformation r) { recievedReward = r; }, optional_values)
		);
		loading.SendMessage("SetDestroy");

		var hero = recievedReward.HERO.First();

		GameObject newInst = UtilFunctions.MakeClone(summonPrefab);
		newInst.SetActive(true);

		CriticalSummonScript summonCardScript = newInst.GetComponent<CriticalSummonScript>();
		summonCardScript.Initialize(hero, null, ConvertToSummonType( SelectedSummonJob ), null );

		// Polls once per frame until the summon object is deactivated or destroyed, and only then
		// closes this window.
		while (newInst != null && newInst.activeSelf == true)
			yield return null;
		OnClose();
	}

	public void OnClose()
	{
		UILoadManager.Instance().Close(gameObject);
		Destroy(gameObject);
	}
}
