/*
 * A stage forum window. Initialize clears old posts, picks the stage picture and names, and shows
 * the previous and next buttons where the neighbouring stage has a forum. It then starts
 * RefreshForum, which loads posts ten at a time from startNum, so each press of the more button
 * appends the next page. Writing a post resets startNum and reruns Initialize. Every server call
 * uses contentId, which is derived from the dungeon id.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class StageForumScript : MonoBehaviour
{
	public UIScrollView forumListScroll;
	public UITable forumListTable;

	public UILabel ChapterName;
	public UILabel stageName;
	public UILabel stageNum;
	public UITexture stageImage;

    public UserForumSlot baseSlot;
    public GameObject moreShowBtn;

    public UIInput CommentInput;

	public GameObject prevButton;
	public GameObject nextButton;

	[Serializable]
	public struct StageImage
	{
		public WORLD_TYPE World;
		public int Act;
		public int Stage;
		public DUNGEON_DIFFICULTY Difficulty;
		public Texture Image;
	}
	public StageImage[] StageImages;

	private int dungeon_id;
	private int startNum = 0;

	private long contentId
	{
		get
		{
			// Forum ids sit above one million, so dungeon 42 maps to 1000042.
			return 1000000L + (long)dungeon_id;
		}
	}

	public void Initialize(int dungeonId)
	{
		dungeon_id = dungeonId;
		moreShowBtn.SetActive(false);
		baseSlot.gameObject.SetActive(false);
		
		startNum = 0;

		// Old slots are renamed and deactivated before Destroy so they are hidden at once, even
		// though Destroy only takes effect later in the frame.
		UserForumSlot[] slots = forumListTable.GetComponentsInChildren<UserForumSlot>();
		foreach (UserForumSlot slot in slots)
		{
			if (slot == baseSlot)
				continue;

			slot.gameObject.SetActive(false);
			slot.gameObject.name = "Deleted";
			Destroy(slot.gameObject);
		}

		WorldDungeonRewardData DungeonRewardData = GameDataTable.Instance().GetWorldDungeonInfo(dungeon_id);

		if (stageImage)
		{
			stageImage.mainTexture = null;
			// An entry must match the world, act and difficulty. A Stage 0 entry is a fallback,
			// used only while no image is set, and an exact stage match always wins. With entries
			// for stages 0 and 3, stage 3 gets its own image and stage 5 gets the stage 0 one.
			for (int i = 0; i < StageImages.Length; ++i)
			{
				StageImage data = StageImages[i];
				if (data.World == DungeonRewardData.world
					&& data.Act == DungeonRewardData.act
					&& data.Difficulty == DungeonRewardData.difficulty)
				{
					if (stageImage.mainTexture == null && data.Stage == 0)
						stageImage.mainTexture = data.Image;
					else if (data.Stage == DungeonRewardData.stage)
						stageImage.mainTexture = data.Image;
				}
			}
		}

		if (ChapterName)
		{
            ChapterName.text = Localization.Get("Text_StageName_Act_" + DungeonRewardData.act);
		}

		if (stageName)
		{
			// 셋째자리밑으로 Difficulty가 있으면서 이상하므로 여기서는 Stage만 표시하게했음.
			stageName.text = Localization.Get(GameDataTable.Instance().GetStageName(DungeonRewardData.world, DungeonRewardData.act, DungeonRewardData.stage, DungeonRewardData.difficulty));
		}
		if (stageNum)
		{
			stageNum.text = DungeonRewardData.stage.ToString();
		}

		if (prevButton)
		{
			// The button shows only above stage 1, when the previous stage has user info with the
			// forum enabled and lies in the same act.
			bool show = false;
			if (1 < DungeonRewardData.stage)
			{
				WorldDungeonRewardData nextData = GameDataTable.Instance().GetStageRewardInfo(
					DungeonRewardData.world,
					DungeonRewardData.act,
					DungeonRewardData.stage - 1,
					DungeonRewardData.difficulty);
				StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(
					DungeonRewardData.world,
					DungeonRewardData.act,
					DungeonRewardData.stage - 1,
					DungeonRewardData.difficulty);
				show = (stageInfo != null && stageInfo.useUserForum && nextData.act == DungeonRewardData.act);
			}
			prevButton.SetActive(show);
		}
		if (nextButton)
		{
			// The same test, applied to the following stage.
			bool show = false;
			if (0 < DungeonRewardData.stage)
			{
				WorldDungeonRewardData nextData = GameDataTable.Instance().GetStageRewardInfo(
					DungeonRewardData.world,
					DungeonRewardData.act,
					DungeonRewardData.stage + 1,
					DungeonRewardData.difficulty);
				StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(
					DungeonRewardData.world,
					DungeonRewardData.act,
					DungeonRewardData.stage + 1,
					DungeonRewardData.difficulty);
				show = (stageInfo != null && stageInfo.useUserForum && nextData.act == DungeonRewardData.act);
			}
			nextButton.SetActive(show);
		}

		StartCoroutine(RefreshForum());

		// The clip offset and panel position are reset so the list starts at the top for the new
		// stage.
		UIPanel panel = forumListScroll.gameObject.GetComponent<UIPanel>();
		panel.clipOffset = new Vector2(0f, 0f);
		panel.transform.position = panel.transform.parent.position;
		forumListScroll.ResetPosition();
	}

	private IEnumerator RefreshForum()
	{
		// Removes the more-posts button left from the previous page before new slots are added
		// below.
		GameObject showbtn = UtilFunctions.GetChildObjectByName(forumListTable.gameObject, "ViewMoreBtn(Clone)", false);
		if (showbtn)
		{
			showbtn.SetActive(false);
			showbtn.name = "Deleted";
			Destroy(showbtn);
		}

		List<UserForumData> forumData = new List<UserForumData>();
		UserForumInformation forumInfo = new UserForumInformation();

		// Asks for ten posts. An empty or null list keeps forumData empty, so startNum does not
		// move.
		yield return StartCoroutine(UserDataManager.Instance().GetUserForumData(contentId, startNum, 10,
			(List<UserForumData> userForumList, UserForumInformation userForumInfo) =>
		{
			if (userForumList != null && userForumList.Count != 0)
				forumData = userForumList;

			forumInfo = userForumInfo;
			return;
		}));

		startNum += forumData.Count;

		baseSlot.gameObject.SetActive(true);
		foreach (UserForumData forum in forumData)
		{
			GameObject newSlot = UtilFunctions.MakeClone(baseSlot.gameObject, false);

			UserForumSlot forumSlot = newSlot.GetComponent<UserForumSlot>();
			forumSlot.Initialize(forum, contentId);
		}
		baseSlot.gameObject.SetActive(false);

		// A full page of ten suggests there are more posts, so a clone of the button is added
		// after the slots.
		if (9 < forumData.Count)
		{
			moreShowBtn.SetActive(true);
			UtilFunctions.MakeClone(moreShowBtn, false);
			moreShowBtn.SetActive(false);
		}
		
		// Waits one frame before repositioning so the new clones are part of the layout.
		yield return null;
		forumListTable.repositionNow = true;
		forumListTable.Reposition();
	}

	public void OnMoreShowForum()
	{
		StartCoroutine(RefreshForum());
	}

	public void OnWrite(UILabel Input)
	{
		StartCoroutine(ProcessWrite(Input.text));
	}

	/// <summary>
	/// The emptiness check reads the input field, while the length limits of 6 to 150 apply to the
	/// text passed in from the label.
	/// </summary>
	private IEnumerator ProcessWrite(string message)
	{
		// 입력 체크
		if (CommentInput.value == string.Empty)
		{
			// 게시물을 작성해주세요.
			yield return MessageBox.ShowOk("Text_PleaseInputPost",
				new System.Action<bool>((bool b) => { return; }));
			yield break;
		}

		if (message.Length < 6)
		{//6~150
			yield return MessageBox.ShowOk("Text_UserForum_InputLimit",
				new System.Action<bool>((bool b) => { return; }));
			yield break;
		}
		if (150 < message.Length)
		{
			yield return MessageBox.ShowOk("Text_UserForum_InputGuide",
				new System.Action<bool>((bool b) => { return; }));
			yield break;
		}

		GameObject loading = UtilFunctions.GetLoadingProgress();

		yield return StartCoroutine(UserDataManager.Instance().WriteUserForumData(contentId, message));

		// After writing, the list is rebuilt from the first page so the new post shows up.
		CommentInput.value = null;
		startNum = 0;

		// 스테이지 편지 rebake
		Initialize(dungeon_id);
		loading.SendMessage("SetDestroy");
	}

	public void OnDelete(UserForumSlot slot)
	{
		StartCoroutine(ProcessDelete(slot));
	}
	
	private IEnumerator ProcessDelete(UserForumSlot slot)
	{
		// The loading object is sent SetDestroy once the delete request finishes.
		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(UserDataManager.Instance().DeleteUserForumData(contentId, slot.forumData.Id));
		loading.SendMessage("SetDestroy");
		
		yield return null;
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}

	public void BringToFront()
	{
		// Raises the depth of this window's widgets by 10000.
		NGUITools.AdjustDepth(gameObject, 10000);
	}
	/// <summary>
	/// 이전스테이지 공략글 열기
	/// </summary>
	public void OnPrevButton()
	{
		// Looks up the neighbouring stage in the same world, act and difficulty, then reloads the
		// window with its dungeon id.
		WorldDungeonRewardData cur = GameDataTable.Instance().GetWorldDungeonInfo(dungeon_id);
		WorldDungeonRewardData prv = GameDataTable.Instance().GetStageRewardInfo(cur.world, cur.act, cur.stage - 1, cur.difficulty);
		Initialize(prv.id);
	}

	/// <summary>
	/// 다음스테이지 공략글 열기
	/// </summary>
	public void OnNextButton()
	{
		// Works like OnPrevButton, one stage forward.
		WorldDungeonRewardData cur = GameDataTable.Instance().GetWorldDungeonInfo(dungeon_id);
		WorldDungeonRewardData nxt = GameDataTable.Instance().GetStageRewardInfo(cur.world, cur.act, cur.stage + 1, cur.difficulty);
		Initialize(nxt.id);
	}
}
