/*
 * Displays one forum post and sends like or dislike votes for it. Initialize stores the post and
 * the hero id that the vote request needs.
 */
using UnityEngine;
using System.Collections;

public class UserForumSlot : MonoBehaviour {
	public UILabel userLevel;
	public UILabel userName;
	public UILabel content;
	public UILabel likeCount;
	public UILabel dislikeCount;
	public UILabel createDate;
	public GameObject best;
	public UserForumData forumData;
	private long contentId;

	public void Initialize(UserForumData userForumData, long vnum) {
		forumData = userForumData;
		contentId = vnum;

		userName.text = userForumData.nickname;
		userLevel.text = string.Format("Lv. {0}", userForumData.level);
		content.text = userForumData.content;
		likeCount.text = userForumData.likeCount.ToString();
		dislikeCount.text = userForumData.dislikeCount.ToString();

		if (createDate) {
			createDate.text = UtilFunctions.MakeTimeSpanString(forumData.createdTime);
		}

		best.SetActive(userForumData.isBest);
	}

	/// <summary>
	/// Refuses a vote when the post's nickname equals the current username; otherwise it sends the
	/// like or dislike.
	/// </summary>
	private IEnumerator ProcessLike(bool bLike)
	{
		// check id
		if(UserDataManager.Instance().userinfo.username == forumData.nickname)
		{
			yield return MessageBox.ShowOk("Text_CantVoteYourPost", delegate(bool b) {});
			yield break;
		}

		yield return StartCoroutine(UserDataManager.Instance().LikeUserForumData(contentId, forumData.Id, bLike));

		// The label shows the count stored at Initialize plus one. forumData is not updated, so a
		// second vote shows the same number.
		if(bLike)
			likeCount.text = (forumData.likeCount + 1).ToString();
		else
			dislikeCount.text = (forumData.dislikeCount + 1).ToString();
	}

	public void OnLikeBtn()
	{
		StartCoroutine(ProcessLike(true));
	}

	public void OnDisLikeBtn()
	{
		StartCoroutine(ProcessLike(false));
	}
}
