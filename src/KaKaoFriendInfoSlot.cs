/*
 * Fills one Kakao friend row: it stores the Kakao friend and an optional game friend record,
 * chooses which action buttons show, fills the name, last-play and level labels, and downloads the
 * thumbnail. OnEnable starts the download and repeats it on each enable until one succeeds.
 */
using System.Collections;

using UnityEngine;

public class KaKaoFriendInfoSlot : MonoBehaviour {

	public KakaoPlatform.FriendInfo Data { get; set; }
    public FriendInformation FriendData { get; set; }

	public GameObject visitButton;
    public GameObject RequestButton;
    public GameObject AlreadyRequestButton;
    public GameObject FriendButton;
	public GameObject inviteButton;
	public GameObject alreadyInviteButton;
	public GameObject msgDisableButton;
	public UILabel kakaoNickName;
	public UILabel lastTime;
	public UITexture thumbnailImage;
	public UILabel Level;

	bool bCompletedLoadThumbnail = false;

	/// <summary>
	/// Message-disabled shows when messaging is not allowed. With a game record, Request shows only
	/// for non-friends who allow messages, Friend shows for friends, and message-disabled is hidden
	/// for friends.
	/// </summary>
	public void Initialize(KakaoPlatform.FriendInfo data, FriendInformation friendInfo = null) {
		Data = data;
        FriendData = friendInfo;
		bCompletedLoadThumbnail = false;

		if(msgDisableButton != null) {
			msgDisableButton.SetActive(!data.allowed_msg);
		}

		if(inviteButton != null) {
			inviteButton.SetActive(data.allowed_msg);
		}

        if(FriendData != null)
        {
            bool isMyFriend = UserDataManager.Instance().friendInfos.ContainsKey(FriendData.nfguid);
            if (RequestButton != null)
				RequestButton.SetActive(!isMyFriend && data.allowed_msg);
			if (AlreadyRequestButton != null)
				AlreadyRequestButton.SetActive(false);
			if (FriendButton != null)
				FriendButton.SetActive(isMyFriend);
			if(msgDisableButton != null && msgDisableButton.activeSelf)
				msgDisableButton.SetActive(!isMyFriend);
		}

		if (kakaoNickName) {
			kakaoNickName.text = data.profile_nickname;
            if (friendInfo != null)
            {
                // With a game record the label reads "game name (Kakao nickname)".
                kakaoNickName.text = string.Format("{0} ({1})", friendInfo.name, data.profile_nickname);
            }
		}

		if(lastTime != null) {
			lastTime.gameObject.SetActive(false);
		}
			
		if(friendInfo != null) {
			if (lastTime != null) {
				lastTime.text = friendInfo.LastPlayTimeSpan;
				lastTime.gameObject.SetActive(true);
			}
        
	        if(Level != null) {
		        Level.text = "LV." + friendInfo.level;
	        }
		} else {
			if (Level != null) {
				Level.text = "LV.?";
			}
		}

		// Called directly so the download starts even for a row that is already active; resetting
		// the flag above forces a reload for the new data.
		OnEnable();
	}

	void OnEnable()
	{
		if (!bCompletedLoadThumbnail) {
			if (thumbnailImage != null) {
				if (!string.IsNullOrEmpty(Data.profile_thumbnail_image)) {
					StartCoroutine(LoadThumbnail(Data.profile_thumbnail_image));
				}
			}
		}
	}

	void OnDisable() {
		StopCoroutine ("LoadThumbnail");
	}

	IEnumerator LoadThumbnail(string url) {
		BestHTTP.HTTPRequest www = new BestHTTP.HTTPRequest(new System.Uri(url));
		www.Send();

		while(www.State < BestHTTP.HTTPRequestStates.Finished) {
			yield return null;
		}

        // The flag is set only on success with a thumbnail target, even if no texture decoded. On
        // failure it stays false, so the next enable retries.
        if (www.State == BestHTTP.HTTPRequestStates.Finished && www.Response.IsSuccess)
        {
            if(thumbnailImage != null) {
                Texture2D newTexture = www.Response.DataAsTexture2D;
                if(newTexture != null) {
                    thumbnailImage.mainTexture = newTexture;
                }
                bCompletedLoadThumbnail = true;
            }
        }else {
			Debug.Log(string.Format("Failed to load image: {0}, {1}, {2}", url, www.State, www.Response != null ? www.Response.Message : string.Empty));
		}

		yield return null;
	}
}
