/*
 * Shows every winner name for one prize rank of a gacha. The rank comes from the active toggle.
 * OpenProcess fetches the names and fills a pool of cloned labels, reusing them across ranks.
 * Clicking a pooled name looks the user up through friend search and opens the user info popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WorldGachaWinnersPopup : MonoBehaviour {

	public UILabel Title;
	public UIScrollView ScrollView;
	public UIGrid Grid;
	public UILabel WinnerNameBase;

	public UserInfoPopup UserInfoPopup;

	public UIToggle FisrtPrizeToggle;

	public GameObject NoWinnerText;

	int neneIndex;

	List<GameObject> nameLabels = null;

	public void Open(int neneIndex)
	{
		this.neneIndex = neneIndex;
		gameObject.SetActive(true);

		Title.text = string.Empty;

		// A toggle that is off is switched on; if it is already on, no change happens, so
		// ShowWinners is called directly to load the list.
		if (!FisrtPrizeToggle.value)
		{
			FisrtPrizeToggle.value = true;
		}
		else
		{
			ShowWinners(FisrtPrizeToggle);
		}
	}

	public void ShowWinners(UIToggle toggle)
	{
		if (toggle.value)
		{
			// The rank is the first character of the toggle's object name, so a name starting with
			// 1 selects rank 1; a non-digit first character makes int.Parse throw.
			int rank = int.Parse(toggle.name.Substring(0, 1));
			StartCoroutine(OpenProcess(neneIndex, rank));
		}
	}

	IEnumerator OpenProcess(int neneIndex, int rank)
	{
		Title.text = Localization.Format("Text_NENEUI_POPUP_03", rank);

		var loading = UtilFunctions.GetLoadingProgress();

		List<string> winnerNames = null;

		yield return StartCoroutine(UserDataManager.Instance().GetAllWorldGachaWinnersName(neneIndex, rank, delegate(List<string> response)
		{
			winnerNames = response;
		}));

		loading.SendMessage("SetDestroy");

		// On a failed fetch the previous labels stay as they were, and only the title changes.
		if (null == winnerNames)
		{
			yield break;
		}

		var winnerNameBaseObj = WinnerNameBase.gameObject;
		winnerNameBaseObj.SetActive(true);

		if (null == nameLabels)
			nameLabels = new List<GameObject>();


		for (int i = 0; i < winnerNames.Count; ++i)
		{
			if (nameLabels.Count > i)
			{
				nameLabels[i].SetActive(true);

				var labelComponent = nameLabels[i].GetComponent<UILabel>();
				labelComponent.text = winnerNames[i];
			}
			else
			{
				var copiedGameObject = UtilFunctions.MakeClone(winnerNameBaseObj);

				nameLabels.Add(copiedGameObject);

				var labelComponent = copiedGameObject.GetComponent<UILabel>();
				labelComponent.text = winnerNames[i];
			}
		}

		winnerNameBaseObj.SetActive(false);

		for (int i = winnerNames.Count; i < nameLabels.Count; ++i)
		{
			nameLabels[i].SetActive(false);
		}

		if (NoWinnerText)
		{
			// The no-winner text is shown when there are no labels or the first one is hidden,
			// which happens whenever the fetched name list is empty.
			NoWinnerText.SetActive(nameLabels.Count != 0 && nameLabels[0].activeSelf == true ? false : true);
		}

		ScrollView.ResetPosition();
		Grid.repositionNow = true;
		ScrollView.ResetPosition();
	}

	public void OpenUserInfo(UILabel nameLabel)
	{
		// Only labels from this pool are accepted, so the hidden template label is never looked
		// up.
		var index = nameLabels.FindIndex((GameObject obj) =>
		{
			return obj == nameLabel.gameObject;
		});

		if (-1 == index)
			return;

		var username = nameLabel.text;

		if (string.IsNullOrEmpty(username))
			return;

		StartCoroutine(OpenUserInfoProcess(username));
	}

	IEnumerator OpenUserInfoProcess(string username)
	{
		var loading = UtilFunctions.GetLoadingProgress();

		FriendInformation userInfo = null;

		yield return StartCoroutine(UserDataManager.Instance().SearchFriend(username, delegate(FriendInformation response)
		{
			userInfo = response;
		}));

		loading.SendMessage("SetDestroy");

		if (null == userInfo)
			yield break;

		UserInfoPopup.gameObject.SetActive(true);
		// A user without a guild passes null as the guild name.
		UserInfoPopup.Initialize(userInfo.name, userInfo.leaderInfo.FACE, userInfo.level, userInfo.nfguid, userInfo.guildInfo != null ? userInfo.guildInfo.name : null);
	}

	/// <summary>
	/// Pooled labels are hidden but kept, so the next Open reuses them.
	/// </summary>
	public void Close()
	{
		if (null != nameLabels)
		{
			foreach (var obj in nameLabels)
			{
				obj.SetActive(false);
			}
		}

		gameObject.SetActive(false);
	}
}
