/*
 * Shows the friend picker before a battle. Each enable starts Initialize, which shows a loading
 * indicator, hides the friend leader skill, rebuilds the friend list and then tells the indicator
 * to destroy itself. Initialize_Friends destroys the previous panels, waits for the friend list
 * from UserDataManager and clones friendTemplate once per entry under its parent grid.
 * OnBackButton hides this screen and shows BattleContainer again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal class SelectBattleFriend : MonoBehaviour
{
	public GameObject BattleContainer;

	public GameObject[] Heroes;

	public GameObject friendTemplate;

	public GameObject friendListView;

	public GameObject myLeaderSkill;

	public GameObject friendLeaderSkill;

	private List<GameObject> friendsPanels = new List<GameObject>();

	private void OnEnable()
	{
		if (base.gameObject.activeSelf)
		{
			StartCoroutine(Initialize());
		}
	}

	private IEnumerator Initialize()
	{
		GameObject loading = UtilFunctions.GetLoadingProgress(0);
		friendLeaderSkill.SetActive(value: false);
		Initialize_Parties();
		yield return StartCoroutine(Initialize_Friends());
		if ((bool)loading)
		{
			loading.SendMessage("SetDestroy");
		}
	}

	private void Initialize_Parties()
	{
	}

	private IEnumerator Initialize_Friends()
	{
		foreach (GameObject friendsPanel in friendsPanels)
		{
			UnityEngine.Object.DestroyImmediate(friendsPanel);
		}
		friendsPanels.Clear();
		yield return StartCoroutine(UserDataManager.Instance().GetGameFriendList());
		// The list starts with a locally built entry with fixed values, followed by each friend in
		// friendInfos.
		List<FriendInformation> friends = new List<FriendInformation>();
		FriendInformation friendInformation = new FriendInformation();
		friendInformation.kId = string.Empty;
		friendInformation.nfguid = 999999999999L;
		friendInformation.lastPlayTime = default(System.DateTime);
		friendInformation.level = 99;
		friendInformation.name = Localization.Get("FakeFriendName");
		friendInformation.leaderInfo = new CharacterInformationFriend();
		friendInformation.leaderInfo.level = 80;
		friendInformation.leaderInfo.vnum = 19;
		FriendInformation fakeFriendInfo = friendInformation;
		friends.Add(fakeFriendInfo);
		foreach (KeyValuePair<long, FriendInformation> v in UserDataManager.Instance().friendInfos)
		{
			friends.Add(v.Value);
		}
		// The template stays active while cloning so each clone starts active, and it is hidden
		// afterward; repositionNow makes the grid lay out the new children.
		friendTemplate.SetActive(value: true);
		Transform parent = friendTemplate.transform.parent;
		foreach (FriendInformation fr in friends)
		{
			GameObject newFriend = UnityEngine.Object.Instantiate(friendTemplate) as GameObject;
			newFriend.transform.parent = parent;
			newFriend.transform.localScale = friendTemplate.transform.localScale;
			newFriend.name = "friend_" + fr.nfguid;
			newFriend.GetComponent<BattleFriendSlot>().Initialize(fr);
			friendsPanels.Add(newFriend);
		}
		friendTemplate.SetActive(value: false);
		parent.GetComponent<UIGrid>().repositionNow = true;
		yield return null;
	}

	public void OnBackButton()
	{
		base.gameObject.SetActive(value: false);
		BattleContainer.SetActive(value: true);
	}

	public void OnBattleEnter()
	{
	}

	/// <summary>
	/// The leader index is the position of btn in Heroes; the last match wins, and it is 0 when
	/// nothing matches.
	/// </summary>
	public void OnLeaderButton(GameObject btn)
	{
		int leader_no = 0;
		for (int i = 0; i < Heroes.Length; i++)
		{
			if (btn == Heroes[i])
			{
				leader_no = i;
			}
		}
		StartCoroutine(SetPartyLeaderChange(leader_no));
	}

	private IEnumerator SetPartyLeaderChange(int leader_no)
	{
		yield break;
	}

	public void SelectFriend(UIToggle toggle)
	{
		friendLeaderSkill.SetActive(toggle.value);
	}
}
