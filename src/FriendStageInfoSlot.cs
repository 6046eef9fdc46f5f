using UnityEngine;

/// <summary>
/// A friend's marker on a tower stage or in a ranking row: portrait, name and level of the friend
/// in the FriendStageInfo it is given.
/// </summary>
public class FriendStageInfoSlot : MonoBehaviour
{
	public UITexture portrait;
	public UILabel nameLabel;
	public UILabel levelLabel;

	public FriendStageInfo Info { get; protected set; }
	public FriendInformation friendInfo { get { return Info != null ? Info.friendInfo : null; } }

	public void Initialize(FriendStageInfo info)
	{
		Info = info;
		Fill(info.friendInfo, nameLabel, levelLabel, portrait);
	}

	// The friend's name, level and leader's face, on the labels and portrait a row has.
	public static void Fill(FriendInformation fi, UILabel nameLabel, UILabel levelLabel, UITexture portrait)
	{
		if (fi == null)
			return;

		if (nameLabel != null)
			nameLabel.text = fi.name;

		if (levelLabel != null)
			levelLabel.text = string.Format("Lv.{0}", fi.level);

		if (portrait != null && fi.leaderInfo != null)
			portrait.mainTexture = AssetBundleManager.Instance().GetIcon(fi.leaderInfo.FACE);
	}

	// Button: shows the other clears of this stage (named apart from the message, which this object would receive too).
	public void OnShowFriends()
	{
		SendMessageUpwards("OnShowFriendInfo", this);
	}

	// Button: opens the user info popup.
	public void OnUserInfo()
	{
		SendMessageUpwards("OnStageUserInfo", this);
	}
}
