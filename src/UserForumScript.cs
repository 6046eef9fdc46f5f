/*
 * Shows the community board for one hero: a preview of the hero, an average star rating, and a
 * list of posts loaded ten at a time from UserDataManager. Initialize handles every hero change
 * and reload. It clears old slots, sets the prev and next buttons and starts RefreshForum, which
 * appends one page per call. forumRequestSerial ties each page to the hero shown when it was
 * requested, and startNum is the offset of the next page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class UserForumScript : MonoBehaviour {
	public UIScrollView forumListScroll;
	public UITable forumListTable;
	public GameObject[] propDisableList;
	public UISprite[] starSprite;
	public UISprite[] halfStarSprite;
	public UISprite[] starScoreSprite;
	public GameObject evaluationPopup;
	public HeroSlot heroInfo;
	public UserForumSlot baseSlot;
	public UILabel heroGrade;
	public GameObject moreShowBtn;
	public UIInput CommentInput;
	public GameObject prevButton;
	public GameObject nextButton;
	private long contentId;
	private int startNum;
	private int forumRequestSerial = 0;
	protected int CurStarScore = 0;

	public void Initialize(int vnum) {
		contentId = vnum;
		// Bumping the serial makes any page still loading for the previous hero be discarded when
		// it returns.
		++forumRequestSerial;
		startNum = 0;
		moreShowBtn.SetActive(false);
		baseSlot.gameObject.SetActive(false);

		// This is the last decimal digit, e.g. 1023 gives 3. Prev is shown for any nonzero digit
		// and moves to vnum - 1.
		int enforceLevel = vnum % 10;
		
		UserForumSlot[] oldSlot = forumListTable.GetComponentsInChildren<UserForumSlot>();
		foreach(UserForumSlot item in oldSlot)
		{
			if(item == baseSlot)
				continue;
			// The slot is hidden at once because Destroy only takes effect at the end of the
			// frame; the template slot is kept.
			item.gameObject.SetActive(false);
			item.gameObject.name = "Deleted";
			Destroy(item.gameObject);
		}

		bool bTransce = false;
		if (UtilFunctions.isTransceHeroVnum(vnum.ToString()))
			bTransce = true;

		CSDataLibrary.CHeroData heroInfoData = GameDataTable.Instance().GetHeroInfo(vnum);
		// This is the number of levels for the starting star rate, e.g. max 30 and min 1 give 30.
		// It is the preview level for heroes that are not transcended.
		int maxLevel = GameDataTable.Instance().GetMaxLevel(heroInfoData.StartStarRate) - GameDataTable.Instance().GetMinLevel(heroInfoData.StartStarRate) + 1;

		if(prevButton != null)
			prevButton.SetActive((enforceLevel > 0));

		if(nextButton != null) {
			bool isShowNextBtn = false;

			// Next is offered when the hero has an awaken target, or a transcend link whose found
			// hero is marked as appearing.
			if (heroInfoData.AwakeDest != 0)
				isShowNextBtn = true;
			else if (heroInfoData.trans_to != 0) {
				CSDataLibrary.CHeroData transHeroInfoData = GameDataTable.Instance().GetFindTransHero(vnum); 	// Character_Info_Data_Table의 trans_to 값이 원본의 vnum을 가리키기 때문에 FindTrans 를 사용한다.

				// 원본의 경우는 Appearance 값이 참인 원본이 나올때 까지, 
				// FindTrans의 결과는 trans_to 값이 0보다 큰 원본이 찾아지지 않기 때문에, Appearance 검사를 추가한 것임.
				if (transHeroInfoData != null && transHeroInfoData.Appearance)
					isShowNextBtn = true;
			}

			nextButton.SetActive(isShowNextBtn);
		}

		CharacterInformation tempCharInfo = new CharacterInformation();
		tempCharInfo.vnum = vnum;
		// Transcended heroes preview at six stars, transcend level 5 and MAX_LEVEL.
		tempCharInfo.star_rate = (bTransce) ? 6 : heroInfoData.StartStarRate;
		tempCharInfo.trans_level = (bTransce) ? 5 : 0;
		tempCharInfo.level = (bTransce) ? tempCharInfo.MAX_LEVEL : maxLevel;
        heroInfo.Initialize(tempCharInfo);

		InitializePropList();
		StartCoroutine (RefreshForum ());

		// call reset content position
		var panel = forumListScroll.gameObject.GetComponent<UIPanel> ();
		// Zeroing the clip offset and moving the panel back onto its parent undo earlier scrolling
		// before ResetPosition.
		panel.clipOffset = new Vector2 (0f, 0f);
		panel.transform.position = panel.transform.parent.position;
		forumListScroll.ResetPosition ();
	}

	private IEnumerator RefreshForum() {
		// Removes the more button added by the previous page; a new one is added below if this
		// page is full.
		var showbtn = UtilFunctions.GetChildObjectByName(forumListTable.gameObject, "ViewMoreBtn(Clone)", false);
		if(showbtn != null)
		{
			showbtn.SetActive(false);
			showbtn.name = "Deleted";
			Destroy(showbtn);
		}

		int requestSerial = forumRequestSerial;
		List<UserForumData> forumData = new List<UserForumData>();
		UserForumInformation forumInfo = new UserForumInformation();

		// Asks for up to 10 posts from startNum. A null or empty list leaves forumData empty, so
		// no slots are added.
		yield return StartCoroutine(UserDataManager.Instance().GetUserForumData(contentId, startNum, 10,
		    													delegate(List<UserForumData> userForumList, UserForumInformation userForumInfo)
		                                                        {
																	if (userForumList != null && userForumList.Count != 0)
																		forumData = userForumList;
																	forumInfo = userForumInfo;
																}));

		// A hero switch or reload while waiting makes this page outdated.
		if (requestSerial != forumRequestSerial)
			yield break;

		// Advances the offset for the next page, e.g. from 0 to 10 after a full page.
		startNum += forumData.Count;
		ResetStarMarker();
		ProcessHeroGrade(forumInfo.Point_TotalCount, forumInfo.Point_UserCount);

		// The template is active only during cloning, so it never shows as a post itself.
		baseSlot.gameObject.SetActive(true);
		foreach (UserForumData forum in forumData)
		{
			GameObject newSlot = UtilFunctions.MakeClone(baseSlot.gameObject, false);
			UserForumSlot forumSlot = newSlot.GetComponent<UserForumSlot>();
			forumSlot.Initialize(forum, contentId);
		}
		baseSlot.gameObject.SetActive(false);

		// A full page of 10 means more posts may exist.
		if(forumData.Count > 9)
		{
			moreShowBtn.SetActive(true);
			UtilFunctions.MakeClone(moreShowBtn, false);
			moreShowBtn.SetActive(false);
		}

		
		// Waiting one frame lets the pending Destroy calls finish before the table is laid out.
		yield return null;

		forumListTable.repositionNow = true;
		forumListTable.Reposition();
	}

	public void OnMoreShowForum()
	{
		StartCoroutine(RefreshForum());
	}

	private void ProcessHeroGrade(int totalCount, int userCount)
	{
		// The average is total divided by user count, or 0 with no votes; e.g. 17 over 4 shows
		// (4.25).
		float star = 0;
		if(userCount != 0)
			star = (float)totalCount/(float)userCount;

		double finalscore = System.Math.Round(star, 2);
		heroGrade.text = "(" + finalscore.ToString() + ")";

		SetStarMarker(star);
	}

	private void ResetStarMarker()
	{
		if(starSprite != null)
		{
			foreach(UISprite item in starSprite)
			{
				if(item != null)
					item.gameObject.SetActive(false);
			}
		}

		if(halfStarSprite != null)
		{
			foreach(UISprite item in halfStarSprite)
			{
				if(item != null)
					item.gameObject.SetActive(false);
			}
		}		
	}

	private void SetStarMarker(float star)
	{
		// Values outside 0 to 5 change no star. Stars are only switched on here, and RefreshForum
		// hides them first through ResetStarMarker.
		if(star > 5 || star < 0)
			return;

		// For 4.25, RoundToInt gives 4 full stars and the remainder 0.25 lights half star 4. For
		// 4.6, it gives 5 full stars and no half star. RoundToInt sends .5 to the even number, so
		// 2.5 gives 2.
		int intScore = Mathf.RoundToInt(star);
		for(int i = 0; i < intScore; ++i)
			starSprite[i].gameObject.SetActive(true);

		int floorScore = Mathf.FloorToInt(star);
		double remainder = star - floorScore;
		if(remainder < 0.5 && remainder > 0)
			halfStarSprite[floorScore].gameObject.SetActive(true);
	}

	public void OnGiveScore(GameObject obj)
	{
		// The part of the name before '_' must be a number, e.g. 3_Star selects 3 and lights the
		// first three of the five score sprites.
		string[] text = obj.name.Split('_');
		int score = int.Parse(text[0]);
		CurStarScore = score;

		for(int i = 0;i < 5;++i)
		{
			if(i < score)
				starScoreSprite[i].gameObject.SetActive(true);
			else
				starScoreSprite[i].gameObject.SetActive(false);
		}
	}

	public void OnEvaluation()
	{
		StartCoroutine(ProcessEvaluation(this.CurStarScore));
	}

	private IEnumerator ProcessEvaluation(int score)
	{
		// The callback refreshes the average from the server's new counts. The choice then resets
		// to 0, which is also the score sent if no star was picked.
		yield return StartCoroutine(UserDataManager.Instance().VoteUserForumPoint(contentId, score, delegate(int totalCount, int userCount) {
			ProcessHeroGrade(totalCount, userCount);
		}));

		CurStarScore = 0;
		CloseEvaluation();
	}

	public void OpenEvaluation()
	{
		evaluationPopup.SetActive(true);

		if(starScoreSprite != null)
		{
			foreach(UISprite item in starScoreSprite)
			{
				if(item != null)
					item.gameObject.SetActive(false);
			}
		}
	}

	public void CloseEvaluation()
	{
		evaluationPopup.SetActive(false);
	}

	public void OnWrite(UILabel Input)
	{
		StartCoroutine (ProcessWrite (Input.text));
	}

	private IEnumerator ProcessWrite(string message)
	{
		// The emptiness check reads CommentInput, while the length limits read the passed label.
		// Accepted text is 6 to 150 characters, so a 5-character post is refused.
		if(CommentInput.value == string.Empty)
		{
			yield return MessageBox.ShowOk("Text_PleaseInputPost", delegate(bool b) {});
			yield break;
		}
		else if (message.Length < 6)
		{
			yield return MessageBox.ShowOk("Text_UserForum_InputLimit", delegate(bool b) {});
			yield break;
		}
		else if (message.Length > 150)
		{
			yield return MessageBox.ShowOk("Text_UserForum_InputGuide", delegate(bool b) {});
			yield break;
		}

		var loading = UtilFunctions.GetLoadingProgress(0);
		yield return StartCoroutine (UserDataManager.Instance().WriteUserForumData(contentId, message));
		
		// Reloading from the first page through Initialize rebuilds the list and the rating.
		CommentInput.value = null;
		startNum = 0;
		Initialize((int)contentId);

		loading.SendMessage("SetDestroy");
	}

	public void OnDelete(UserForumSlot slot)
	{
		StartCoroutine (ProcessDelete (slot));
	}

	private IEnumerator ProcessDelete(UserForumSlot slot)
	{
		var loading = UtilFunctions.GetLoadingProgress(0);
		yield return StartCoroutine (UserDataManager.Instance().DeleteUserForumData(contentId, slot.forumData.Id));
		loading.SendMessage("SetDestroy");
		yield return null;		
	}

	private void InitializePropList()
	{
		CSDataLibrary.CHeroData[] arr = GameDataTable.Instance().GetHeroInfos();
		List<CSDataLibrary.PROPERTY_TYPE> list = new List<CSDataLibrary.PROPERTY_TYPE>(5);
		
		CSDataLibrary.CHeroData currentHeroInfo = GameDataTable.Instance().GetHeroInfo((int)contentId);
		
		// Collects the property of every appearing hero of the same kind and awaken state.
		foreach(var item in arr)
		{
			if(item.Kind == currentHeroInfo.Kind && item.Appearance && item.Awaken == currentHeroInfo.Awaken)
				list.Add(item.Prop);
		}

		foreach(GameObject go in propDisableList)
		{
			// Each object's name must be a PROPERTY_TYPE member or Enum.Parse throws. The object
			// is shown when no such hero has that property.
			CSDataLibrary.PROPERTY_TYPE currProp = (CSDataLibrary.PROPERTY_TYPE)System.Enum.Parse(typeof(CSDataLibrary.PROPERTY_TYPE), go.name);
			
			if(!list.Contains(currProp))
				go.SetActive(true);
			else
				go.SetActive(false);
		}
	}

	public void OnPropertyList(GameObject button)
	{
		CSDataLibrary.PROPERTY_TYPE currProp = (CSDataLibrary.PROPERTY_TYPE)System.Enum.Parse(typeof(CSDataLibrary.PROPERTY_TYPE), button.name);
		CSDataLibrary.CHeroData[] arr = GameDataTable.Instance().GetHeroInfos();

		Dictionary<CSDataLibrary.PROPERTY_TYPE, int> dict = new Dictionary<CSDataLibrary.PROPERTY_TYPE, int>(5);
		
		var currentHeroInfo = GameDataTable.Instance().GetHeroInfo((int)contentId);
		foreach(var item in arr)
		{
			// Matching the last vnum digit, e.g. from 1023 only candidates ending in 3. Two
			// matches with the same property make dict.Add throw.
			if(item.Kind == currentHeroInfo.Kind && item.Awaken == currentHeroInfo.Awaken 
			   && item.vnum.ToString().Last<char>() == currentHeroInfo.vnum.ToString().Last<char>())
				dict.Add(item.Prop, item.vnum);
		}

		if(dict.ContainsKey(currProp))
			Initialize(dict[currProp]);
	}

	public void OnClose()
	{
		UILoadManager.Instance().Close(this.gameObject);
		UtilFunctions.GetPrefabLoadManager().Release("UserForum");
	}

	public void BringToFront()
	{
		// Shifts the depth of the widgets under this object by 10000.
		NGUITools.AdjustDepth(this.gameObject, 10000);
	}

	public void OnPrevButton()
	{
		Initialize((int)contentId - 1);
	}
	
	public void OnNextButton()
	{
		Initialize((int)contentId + 1);
	}
}
