using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Lets the player pick the set of the grinder a select-grinder scroll received by mail grants,
/// then claims the mail with that choice.
/// </summary>
public class SelectGrinderScrollScript : MonoBehaviour
{
	// Each toggle picks the set at the same index.
	public UIToggle[] setToggles;
	public CSDataLibrary.ITEM_SET[] sets;

	protected MailInformation mailInfo;
	protected bool bProcessing = false;

	public void Initialize(MailInformation mailInfo)
	{
		this.mailInfo = mailInfo;
		bProcessing = false;
	}

	public void OnConfirm()
	{
		int setIndex = -1;
		for (int i = 0; i < setToggles.Length; ++i)
		{
			if (setToggles[i] != null && setToggles[i].value)
			{
				setIndex = i;
				break;
			}
		}
		if (setIndex < 0)
			return;

		StartCoroutine(ConfirmProcess(sets[setIndex]));
	}

	protected IEnumerator ConfirmProcess(CSDataLibrary.ITEM_SET set)
	{
		if (bProcessing)
			yield break;
		bProcessing = true;

		// One entry per reward; the select-grinder reward takes the chosen set.
		List<string> optional_values = new List<string>();
		foreach (RewardInfo reward in mailInfo.rewards)
		{
			optional_values.Add(reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_GRINDER ? set.ToString() : string.Empty);
		}

		GameObject loading = UtilFunctions.GetLoadingProgress();
		RewardInformation recievedReward = null;
		yield return StartCoroutine(UserDataManager.Instance().GetMailReward(mailInfo.id, delegate(RewardInformation r) { recievedReward = r; }, optional_values));
		loading.SendMessage("SetDestroy");

		if (recievedReward == null)
		{
			yield return MessageBox.ShowOk("Text_Error_Select_Scroll", delegate(bool r) { }, null);
		}

		OnClose();
	}

	public void OnClose()
	{
		UILoadManager.Instance().Close(gameObject);
		Destroy(gameObject);
	}
}
