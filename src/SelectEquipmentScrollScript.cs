using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Lets the player pick the set and main stat of the equipment a select-equipment scroll received
/// by mail grants, then claims the mail with that choice.
/// </summary>
public class SelectEquipmentScrollScript : MonoBehaviour
{
	// Each toggle picks the set or stat at the same index.
	public UIToggle[] setToggles;
	public CSDataLibrary.ITEM_SET[] sets;
	public UIToggle[] statToggles;
	public CSDataLibrary.ITEM_STAT[] stats;

	protected MailInformation mailInfo;
	protected bool bProcessing = false;

	public void Initialize(MailInformation mailInfo)
	{
		this.mailInfo = mailInfo;
		bProcessing = false;
	}

	public void OnConfirm()
	{
		int setIndex = GetSelectedIndex(setToggles);
		int statIndex = GetSelectedIndex(statToggles);
		if (setIndex < 0 || statIndex < 0)
			return;

		StartCoroutine(ConfirmProcess(sets[setIndex], stats[statIndex]));
	}

	protected IEnumerator ConfirmProcess(CSDataLibrary.ITEM_SET set, CSDataLibrary.ITEM_STAT stat)
	{
		if (bProcessing)
			yield break;
		bProcessing = true;

		// One entry per reward; a select-equipment reward takes the set and then the stat.
		List<string> optional_values = new List<string>();
		foreach (RewardInfo reward in mailInfo.rewards)
		{
			if (IsSelectItem(reward.reward))
			{
				optional_values.Add(set.ToString());
				optional_values.Add(stat.ToString());
			}
			else
			{
				optional_values.Add(string.Empty);
			}
		}

		GameObject loading = UtilFunctions.GetLoadingProgress();
		RewardInformation recievedReward = null;
		yield return StartCoroutine(UserDataManager.Instance().GetMailReward(mailInfo.id, delegate(RewardInformation r) { recievedReward = r; }, optional_values));
		loading.SendMessage("SetDestroy");

		if (recievedReward == null || recievedReward.ITEM == null || recievedReward.ITEM.Count == 0)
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

	protected static bool IsSelectItem(CSDataLibrary.REWARD_TYPE type)
	{
		return type == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_SWORD || type == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_PLATE || type == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_ROBE ||
			type == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_EARRING || type == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_NECKLACE || type == CSDataLibrary.REWARD_TYPE.SELECT_ITEM_RING;
	}

	protected static int GetSelectedIndex(UIToggle[] toggles)
	{
		for (int i = 0; i < toggles.Length; ++i)
		{
			if (toggles[i] != null && toggles[i].value)
				return i;
		}
		return -1;
	}
}
