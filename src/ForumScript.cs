/*
 * Shows a comment board for one item: Open stores the board id and loads page 0, DoUpdate fetches
 * that page from the community board URL, and UpdatePage rebuilds the page buttons and comment
 * rows from the reply. Likes and new comments are posted through SendLike and SendComment, and
 * each then reloads the board. The processing flag serialises requests: the update, like and write
 * handlers return while it is set, and every request coroutine waits for it to clear before taking
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// The second argument false makes this a warning only, so existing uses still compile.
/// </summary>
[Obsolete(@"Deprecated", false)]
public class ForumScript : MonoBehaviour
{
	#region editor members
	public UITexture	TitleTexture;
	public UILabel		TitleLabel;
	public UIGrid 		CommentGrid;
	public GameObject	Comment_Odd;
	public GameObject	Comment_Even;
	public UIGrid		PageGrid;
	public GameObject	Page;
	public GameObject	PageFirst;
	public GameObject	PageEnd;
	public GameObject	WritePanel;
	#endregion
	#region private members
	private int ID;
	/// <summary>
	/// Last page loaded, after clamping; SendLike reloads this page when it finishes.
	/// </summary>
	private int curPage = 0;
	/// <summary>
	/// Busy flag shared by DoUpdate, SendLike and SendComment.
	/// </summary>
	private bool processing = false;
	/// <summary>
	/// Buttons built by the last UpdatePage, including the Page template itself, which is reused
	/// rather than destroyed.
	/// </summary>
	List<GameObject>	pageObjects = new List<GameObject>();
	List<GameObject> 	commentObjects = new List<GameObject>();
	/// <summary>
	/// Only its value with the low bit cleared is used, as the span of indices around the current
	/// page: 5 gives 4, so up to five buttons.
	/// </summary>
	private int MAX_PAGE = 5;
	/// <summary>
	/// Input whose text SendComment restores if posting fails.
	/// </summary>
	private UIInput writeInput;
	#endregion

	public void Open(Texture tex, string text, int id)
	{
		gameObject.SetActive(true);
		if(TitleTexture)		TitleTexture.mainTexture = tex;
		if(TitleLabel) 			TitleLabel.text = text;
		ID = id;
		StartCoroutine(DoUpdate(0));
	}

	IEnumerator DoUpdate(int page)
	{
		while(processing)	yield return null;
		processing = true;

		var panel = GetComponent<UIPanel>();
		// Loading indicator at the panel's depth; it is sent SetDestroy once the server answers.
		var progress = UtilFunctions.GetLoadingProgress(panel.depth);
		
		// 서버 요청
		NetworkResponse	res = new NetworkResponse();
		NetworkForm form = new NetworkForm();
		form.AddField("id", ID);
		form.AddField("page", page);
		yield return StartCoroutine(NetworkUtilFunctions.ServerRequest(form, res
			, AssetBundleManager.Instance().communityBoardUrl
			, false, false));
		
		var comboard = res.ResultToObject<CommunityBoard>();
		// Keeps a page from a button or a stale curPage inside the range the server reports.
		page = Mathf.Clamp(page, 0, comboard.total_pages-1);
		curPage = page;
		// With no reply list, the previous buttons and rows stay as they were.
		if(comboard.reply != null)
		{
			UpdatePage(page, comboard.total_pages, comboard.reply);
		}
		
		progress.SendMessage(@"SetDestroy");
		processing = false;
		yield return null;
	}

	void UpdatePage(int cur, int total, List<ReplyInformation> infos)
	{
		// --- Page ---
		foreach (var v in pageObjects)
		{
			if(v != Page)	Destroy(v);
		}
		
		pageObjects.Clear();
		
		// Centre the window on cur: cur 3 with total 20 gives EStart 1 and EEnd 5, so indices 1 to
		// 5 are shown.
		int EStart = Mathf.Max(0, cur-(MAX_PAGE&~0x1)/2);
		int EEnd = Mathf.Min(total-1, EStart+(MAX_PAGE&~0x1));
		// At the last page the window slides back to keep its full width: cur 7 with total 9 gives
		// 5 to 8, then 4 to 8.
		if(EEnd == total-1)
			EStart = Mathf.Max(0, EEnd-(MAX_PAGE&~0x1));
		
		for(int i=EStart;i<=EEnd;++i)
		{
			int n = i-EStart;
			GameObject obj = Page;
			if(0<n)
				obj = UtilFunctions.MakeClone(Page, false);
			
			// Six-digit one-based name, such as 000003 for index 2; OnUpdatePage parses it back
			// and subtracts one.
			obj.name = string.Format(@"{0:D6}", i+1);
			obj.SetActive(true);
			UILabel pageNo = obj.GetComponentInChildren<UILabel>();
			if(pageNo)
			{
				pageNo.text = (i+1).ToString();
				pageNo.color = (cur == i) ? Color.yellow : Color.white;
			}
			
			pageObjects.Add(obj);
		}
		
		// PageFirst shows only when the window starts after the first page, PageEnd only when it
		// stops before the last.
		PageFirst.SetActive(0<EStart);
		PageEnd.SetActive(EEnd < total-1);
		
		// --- Comments ---
		foreach (var v in commentObjects)
		{
			if(v != Comment_Odd && v != Comment_Even)	Destroy(v);
		}
		
		commentObjects.Clear();
		
		// Both templates are hidden first, so with fewer than two replies the unused one stays
		// hidden.
		Comment_Odd.SetActive(false);
		Comment_Even.SetActive(false);
		
		for(int i=0;i<infos.Count;++i)
		{
			ReplyInformation info = infos[i];
			// Index 0 is row 1, hence Comment_Odd for even indices; the first two rows reuse the
			// templates, later rows are clones.
			GameObject obj = (i&1)==0 ? Comment_Odd : Comment_Even;
			if(1 < i)
				obj = UtilFunctions.MakeClone(obj, false);

			obj.name = string.Format(@"{0:D2}", i+1);
			obj.SetActive(true);

			UILabel no = UtilFunctions.GetChildObjectByName(obj,@"No",true).GetComponent<UILabel>();
			GameObject best = UtilFunctions.GetChildObjectByName(obj,@"Best",true);
			UILabel userName = UtilFunctions.GetChildObjectByName(obj, @"Name", false).GetComponent<UILabel>();
			UILabel level = UtilFunctions.GetChildObjectByName(obj, @"Level", false).GetComponent<UILabel>();
			UILabel comment = UtilFunctions.GetChildObjectByName(obj, @"Comment", false).GetComponent<UILabel>();
			UILabel model = UtilFunctions.GetChildObjectByName(obj, @"LikeCount", false).GetComponent<UILabel>();
			
			// The No label carries the reply id that OnLike reads back; best replies hide it and
			// show Best, though its text is still set.
			no.text = info.id.ToString();
			userName.text = info.author;
			level.text = info.author_level.ToString();
			comment.text = info.reply;
			model.text = info.positive.ToString();
			if(info.is_best)
			{
				no.gameObject.SetActive(false);
				best.SetActive(true);
			}
			else
			{
				no.gameObject.SetActive(true);
				best.SetActive(false);
			}

			commentObjects.Add(obj);
		}
			
		CommentGrid.repositionNow = true;
		PageGrid.repositionNow = true;
	}
	
	// --- UI messages ---
	public void OnUpdatePage(UIButton button)
	{
		if(processing)	return;

		int n = int.Parse(button.name)-1;
		StartCoroutine(DoUpdate(n));
	}
	
	public void OnWritePanel()
	{
		WritePanel.SetActive(true);
	}
	
	public void OnCloseWritePanel()
	{
		WritePanel.SetActive(false);
	}
	
	public void OnClose()
	{
		Destroy(gameObject);
	}
	
	public void OnLike(UIButton button)
	{
		if(processing)	return;

		// The button's parent is the comment row, whose No label holds the reply id.
		var grid = UtilFunctions.GetChildObjectByName(button.transform.parent.gameObject, @"No", true);
		UILabel no = grid.GetComponent<UILabel>();
		int n = int.Parse(no.text);
		StartCoroutine(SendLike(n));
	}
	
	IEnumerator	SendLike(int no)
	{
		while(processing) yield return null;
		processing = true;

		var panel = GetComponent<UIPanel>();
		var progress = UtilFunctions.GetLoadingProgress(panel.depth);

		// 서버 요청
		NetworkResponse	res = new NetworkResponse();
		NetworkForm form = new NetworkForm();
		form.AddField("id", ID);
		form.AddField("reply_id", no);
		form.AddField("nfguid", UserDataManager.Instance().userinfo.nfguid.ToString());
		yield return StartCoroutine(NetworkUtilFunctions.ServerRequest(form, res
			, AssetBundleManager.Instance().communityBoardUrl+"&m=positive", false, false));
		
		progress.SendMessage(@"SetDestroy");

		DefaultResult result = res.ResultToObject<DefaultResult>();
		
		// Only an already-voted error gets a message; any other failure goes straight to the
		// reload.
		if(result.r)
		{
			yield return MessageBox.ShowOk(@"Text_Success", (b)=>{});
		}
		else
		{
			switch(result.e)
			{
				case @"ERR_ALREADY_VOTE":
					yield return MessageBox.ShowOk(@"ERR_ALREADY_VOTE", (b)=>{});
				break;
			}
		}

		// Released before the reload, because DoUpdate waits on this flag and would otherwise
		// never start.
		processing = false;
		yield return StartCoroutine(DoUpdate(curPage));
		yield return null;
	}
	
	public void OnWrite(UIInput uiInput)
	{
		if(processing) return;
		if(!string.IsNullOrEmpty(uiInput.value))
		{
			string msg = uiInput.value;
			// The input is cleared before the request starts, and SendComment puts the text back
			// if the request fails.
			writeInput = uiInput;
			uiInput.value = string.Empty;
			StartCoroutine(SendComment(msg));
		}
	}
	
	IEnumerator	SendComment(string text)
	{
		while(processing) yield return null;
		processing = true;

		// The panel closes while posting and reopens if the post fails.
		OnCloseWritePanel();

		var panel = GetComponent<UIPanel>();
		var progress = UtilFunctions.GetLoadingProgress(panel.depth);

		// 서버 요청
		NetworkResponse	res = new NetworkResponse();
		NetworkForm form = new NetworkForm();
		form.AddField("id", ID);
		form.AddField("nfguid", UserDataManager.Instance().userinfo.nfguid.ToString());
		form.AddField("author", UserDataManager.Instance().userinfo.username);
		form.AddField("author_level", UserDataManager.Instance().userinfo.level);
		form.AddField("reply", text);
		yield return StartCoroutine(NetworkUtilFunctions.ServerRequest(form, res
			, AssetBundleManager.Instance().communityBoardUrl+"&m=write"
			, false, false));
		
		progress.SendMessage(@"SetDestroy");

		DefaultResult result = res.ResultToObject<DefaultResult>();
		// On a missing or failed result the typed text goes back into the input, and the board is
		// not reloaded.
		if(result == null || !result.r)
		{
			if(writeInput)	writeInput.value = text;
			OnWritePanel();
			processing = false;
			yield break;
		}

		yield return MessageBox.ShowOk(@"Text_Success", (b)=>{});

		processing = false;
		// A new comment reloads the first page.
		yield return StartCoroutine(DoUpdate(0));
		yield return null;
	}
}
