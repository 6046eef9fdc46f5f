/*
 * Shows one guild board post and sends like or dislike votes for it.
 */
using CSProtocol;
using CSCommonlib;
using UnityEngine;
using System.Collections;

public class GuildForumSlot : MonoBehaviour {

	public UILabel userLevel;
	public UILabel userName;
	public UILabel content;
	public UILabel likeCount;
	public UILabel dislikeCount;
	public UILabel createDate;
	public GameObject best;
    
	public UserForumData forumData;

	public void Initialize(UserForumData userForumData)
	{
        forumData = userForumData;

        userName.text = userForumData.nickname;
		userLevel.text = string.Format("Lv. {0}", userForumData.level);
		
		content.text = userForumData.content;
		likeCount.text = userForumData.likeCount.ToString();
		dislikeCount.text = userForumData.dislikeCount.ToString();

		if (createDate)
		{
			createDate.text = UtilFunctions.MakeTimeSpanString(forumData.createdTime);
		}

		best.SetActive(userForumData.isBest);
    }

	public void OnLikeBtn()
	{
		StartCoroutine(ProcessLike(true));
	}

	public void OnDisLikeBtn()
	{
		StartCoroutine(ProcessLike(false));
	}

	IEnumerator ProcessLike(bool bLike)
	{
		UserInfo info = UserDataManager.Instance().userinfo;
		// Voting on your own post is refused by comparing the player's username with the post's
		// nickname.
		if(info.username == forumData.nickname)
		{
			yield return MessageBox.ShowOk("Text_CantVoteYourPost", b => { });
			yield break;
		}

		yield return StartCoroutine(UserDataManager.Instance().LikeGuildForumData(forumData.Id, bLike));

		// Only the label changes and forumData keeps its stored count. A stored like count of 4
		// therefore shows 5 after each vote from this cell.
		if(bLike)
		{
			likeCount.text = (forumData.likeCount + 1).ToString();
		}
		else
		{
			dislikeCount.text = (forumData.dislikeCount + 1).ToString();
		}
	}
}
