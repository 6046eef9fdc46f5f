/*
 * Shows the player's guild board: the guild header, a paged list of posts, and writing and
 * deleting posts. Initialize clears old post slots, fills the header and starts RefreshForum.
 * RefreshForum fetches guild info, then the next page of up to 10 posts from startNum, clones a
 * slot per post and advances startNum. OnMoreShowForum appends the next page, while a successful
 * write or delete resets startNum and calls Initialize to rebuild from the first page. The time of
 * each refresh is saved in PlayerPrefs so posts newer than the last visit get a new mark.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using CSProtocol;
using CSCommonlib;
using CSDataLibrary;

public class GuildForumScript : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key holding the DateTime ticks of the last refresh, stored as a string.
	/// </summary>
	public static string PREF_LAST_SEEN_TIME = "GuildBoard_LastSeenTime";

	public UIScrollView forumListScroll;
	public UITable forumListTable;

	public UILabel GuildName;
	public UILabel GuildLevel;
	public UILabel MemberNum;
	public UITexture GuildMark;

	public GuildForumSlot baseSlot;

    public GameObject moreShowBtn;

    public UIInput CommentInput;

	long guild_id;
	/// <summary>
	/// Offset of the next page to fetch; it grows by the number of posts each refresh adds.
	/// </summary>
	int startNum;

	public void Initialize()
	{
		moreShowBtn.SetActive(false);
        baseSlot.gameObject.SetActive(false);

		UserInfo selfInfo = UserDataManager.Instance().userinfo;
		guild_id = selfInfo.guildId;
		startNum = 0;

		GuildForumSlot[] useless = forumListTable.GetComponentsInChildren<GuildForumSlot>();
		foreach (GuildForumSlot slot in useless)
		{
			if (slot == baseSlot)
				continue;
			slot.gameObject.SetActive(false);
			// Hidden and renamed so it neither shows nor matches by name while the deferred
			// Destroy is pending.
			slot.gameObject.name = "Deleted";
			Destroy(slot.gameObject);
		}

		if(GuildName)
		{
			GuildName.text = selfInfo.guildName;
		}

		if(GuildMark)
		{
			CGuildMarkData markData  = GameDataTable.Instance().GetGuildMarkData(selfInfo.guildEmblem);
			if (markData != null)
			{
				string iconPath = markData.EMBLEM_PATH;
				// The emblem is only set if the loader already holds it; the request is made, but
				// this call does not wait for the texture.
				UtilFunctions.GetTextureLoader().RequestIcon(iconPath);
				Texture tex = UtilFunctions.GetTextureLoader().GetIcon(iconPath);
				if(tex != null)
				{
					GuildMark.mainTexture = tex;
				}
			}
		}

		StartCoroutine(RefreshForum());

        // Clearing the clip offset and moving the panel back onto its parent rewinds the list to
        // its top before ResetPosition.
        UIPanel panel = forumListScroll.gameObject.GetComponent<UIPanel>();
        panel.clipOffset = new Vector2(0.0f, 0.0f);
        panel.transform.position = panel.transform.parent.position;
        forumListScroll.ResetPosition();
    }

	IEnumerator RefreshForum()
	{
		UserInfo selfInfo = UserDataManager.Instance().userinfo;
		GuildInfo guildInfo = null;

		yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(selfInfo.guildId, inInfo => guildInfo = inInfo));

		if(MemberNum)
		{
			MemberNum.text = string.Format("{0}/{1}", guildInfo.members, guildInfo.max_members);
		}
		if(GuildLevel)
		{
			GuildLevel.text = guildInfo.level.ToString();
		}

		GameObject viewMore = UtilFunctions.GetChildObjectByName(forumListTable.gameObject, "ViewMoreBtn(Clone)");
		if (viewMore)
		{
			viewMore.SetActive(false);
			viewMore.name = "Deleted";
			Destroy(viewMore);
		}

		List<UserForumData> userForumList = new List<UserForumData>();
		UserForumInformation userForumInfo = new UserForumInformation();
		// Asks for 10 posts starting at startNum. A null or empty result leaves userForumList
		// empty, so startNum stays where it was.
		yield return StartCoroutine(UserDataManager.Instance().GetGuildForumData(startNum, 10, (List<UserForumData> inList, UserForumInformation inInfo) =>
		{
			if(inList != null && inList.Count > 0)
			{
				userForumList = inList;
			}

			userForumInfo = inInfo;
		}));

		startNum += userForumList.Count;

		baseSlot.gameObject.SetActive(true);
		LoadFaceIcons texloader = UtilFunctions.GetTextureLoader();
		// With no stored value, the default "0" gives a DateTime of tick 0, so every post counts
		// as newer than the last visit.
		DateTime lastSeen = new DateTime(Int64.Parse(PlayerPrefs.GetString(PREF_LAST_SEEN_TIME, "0")));

		foreach(UserForumData forumdata in userForumList)
		{
			GameObject newSlot = UtilFunctions.MakeClone(baseSlot.gameObject);
			GuildForumSlot forumSlot = newSlot.GetComponent<GuildForumSlot>();

			forumSlot.Initialize(forumdata);

			// Face and leader mark are only filled when the post's author is found among the guild
			// members.
			GuildMemberInformation memberInfo = guildInfo.guild_members.Find(x => x.nfguid == forumdata.nfguid);
			if(memberInfo != null)
			{
				UITexture tex = null;
                if (UtilFunctions.GetChildComponentByName<UITexture>(newSlot, "Face", out tex))
                {
                    texloader.RequestHeroFace(memberInfo.leaderInfo.FACE);
                    tex.mainTexture = texloader.GetFace(memberInfo.leaderInfo.FACE);
                }

                GameObject mark = UtilFunctions.FindChild(newSlot, "LeaderMark");
				if(mark)
				{
					mark.SetActive(memberInfo.nfguid == guildInfo.owner);
				}
			}

            GameObject deleteBtn = UtilFunctions.FindChild(newSlot, "DeleteButton");
            if (deleteBtn)
            {
                // Delete is offered to the guild owner on every post, and to any member on their
                // own posts.
                deleteBtn.SetActive(guildInfo.owner == selfInfo.nfguid || (memberInfo != null && memberInfo.nfguid == selfInfo.nfguid));
            }

			GameObject newMark = UtilFunctions.FindChild(newSlot, "NewMark");
			if(newMark)
			{
				TimeSpan span = forumdata.createdTime - lastSeen;
				// A post gets the new mark when it was created more than 10 seconds after the last
				// saved visit. For example, a post 30 seconds later shows the mark and one 5
				// seconds later does not.
				newMark.SetActive(span.TotalSeconds > 10);
			}
		}
		baseSlot.gameObject.SetActive(false);
        
		// Only a full page of 10 posts adds a clone of the view more button; the template itself
		// is hidden again after cloning.
		if(userForumList.Count > 9)
		{
			moreShowBtn.SetActive(true);
            UtilFunctions.MakeClone(moreShowBtn);
			moreShowBtn.SetActive(false);
		}

		// Waits one frame so the destroyed slots are gone before the table is repositioned.
		yield return null;

		forumListTable.repositionNow = true;
		forumListTable.Reposition();
		
		// Saved after the list is drawn, so the new marks above compare against the previous
		// visit.
		PlayerPrefs.SetString(PREF_LAST_SEEN_TIME, UserDataManager.Instance().Now.Ticks.ToString());
	}

	public void OnMoreShowForum()
	{
		StartCoroutine(RefreshForum());
	}

	public void OnWrite(UILabel Input)
	{
		StartCoroutine(ProcessWrite(Input.text));
	}

	IEnumerator ProcessWrite(String message)
	{
        // Emptiness is checked on the input field, while the length limits use the label text
        // passed to OnWrite. Lengths from 6 to 150 characters pass, so 5 is rejected and 150
        // accepted.
        if(CommentInput.value == string.Empty)
        {
            yield return MessageBox.ShowOk("Text_PleaseInputPost", b => { });
            yield break;
        }

        if(message.Length < 6)
        {
            yield return MessageBox.ShowOk("Text_UserForum_InputLimit", b => { });
            yield break;
        }

        if(message.Length > 150)
        {
            yield return MessageBox.ShowOk("Text_UserForum_InputGuide", b => { });
            yield break;
        }

		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(UserDataManager.Instance().WriteGuildForumData(message));
        CommentInput.value = null;
		startNum = 0;
		// Initialize resets startNum again and starts a new RefreshForum from the first page.
		Initialize();
		loading.SendMessage("SetDestroy");
	}

    public void OnDelete(GuildForumSlot slot)
    {
        StartCoroutine(ProcessDelete(slot));
    }
    
	IEnumerator ProcessDelete(GuildForumSlot slot)
	{
        bool bDelete = false;
        // The callback value is inverted, so bDelete is true when the message box reports false.
        yield return MessageBox.ShowYesNo(string.Format(Localization.Get("Text_GuildForum_Ask_Delete"), slot.forumData.nickname, slot.forumData.content), b => bDelete = !b, null, null);
        if (!bDelete)
            yield break;

        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().DeleteGuildForumData(slot.forumData.Id, slot.forumData.nfguid));
		startNum = 0;
		Initialize();
		loading.SendMessage("SetDestroy");
	}

	public void OnClose()
	{
        WorldMapScript world = UtilFunctions.GetWorldMapScript();

        if (world)
        {
            world.CloseGuildForum();
        }
        else
        {
            // Without a world map script the board just hides itself.
            gameObject.SetActive(false);
        }
	}

    /// 가끔 가장 뒷쪽으로 넘어가는 경우가 있을때 호출해주세요.
    public void BringToFront()
    {
        NGUITools.AdjustDepth(gameObject, 10000);
    }
}
