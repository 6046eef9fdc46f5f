using UnityEngine;

/// <summary>
/// One row of the friend list. The buttons shown depend on the list mode; their handlers hand the
/// slot to the screen above (FriendInfoScript) by message.
/// </summary>
public class FriendInfoSlot : MonoBehaviour
{
	public enum FRIEND_MODE
	{
		MY_FRIEND,
		RECOMMEND,
		REQUESTS_RECEIVED,
		REQUESTS_SENT,
	}

	public UITexture portrait;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel lastTimeLabel;

	public GameObject myFriendButtons;
	public GameObject recommendButtons;
	public GameObject receivedButtons;
	public GameObject sentButtons;

	public GameObject heartButton;
	public GameObject heartSent;

	public FriendInformation friendInfo { get; protected set; }

	public void Initialize(FriendInformation fi, FRIEND_MODE mode, int index)
	{
		friendInfo = fi;

		if (nameLabel != null)
			nameLabel.text = fi.name;

		if (levelLabel != null)
			levelLabel.text = string.Format("Lv.{0}", fi.level);

		if (lastTimeLabel != null)
		{
			lastTimeLabel.gameObject.SetActive(true);
			lastTimeLabel.text = fi.LastPlayTimeSpan;
		}

		if (portrait != null && fi.leaderInfo != null)
			portrait.mainTexture = AssetBundleManager.Instance().GetIcon(fi.leaderInfo.FACE);

		if (myFriendButtons != null)
			myFriendButtons.SetActive(mode == FRIEND_MODE.MY_FRIEND);
		if (recommendButtons != null)
			recommendButtons.SetActive(mode == FRIEND_MODE.RECOMMEND);
		if (receivedButtons != null)
			receivedButtons.SetActive(mode == FRIEND_MODE.REQUESTS_RECEIVED);
		if (sentButtons != null)
			sentButtons.SetActive(mode == FRIEND_MODE.REQUESTS_SENT);

		SetHeart();
	}

	/// <summary>
	/// Shows whether a heart can be sent to this friend now; returns true while it can.
	/// </summary>
	public bool SetHeart()
	{
		bool bCanSend = friendInfo != null && UserDataManager.Instance().Now >= friendInfo.nextFriendshipSendableDate;

		if (heartButton != null)
			heartButton.SetActive(bCanSend);
		if (heartSent != null)
			heartSent.SetActive(!bCanSend);

		return bCanSend;
	}

	// Buttons
	public void OnSendHeartButton()
	{
		SendMessageUpwards("OnSendHeart", this);
	}

	public void OnRequestButton()
	{
		SendMessageUpwards("OnRequestFriend", this);
	}

	public void OnAcceptButton()
	{
		SendMessageUpwards("OnConfirmRequests", this);
	}

	// Deletes a friend, or declines a received request.
	public void OnDeleteButton()
	{
		SendMessageUpwards("OnDelete", this);
	}
}
