using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Tracks open windows on a stack and records open/close history; a depth order that looks wrong
/// sends the history once per session.
/// </summary>
public class UILoadManager : MonoBehaviour {
	// UI 사용 관리
	// - 스택에 보관하여 대체 대기 UI 가 활성화 될 정도로 고려.
	// - 스택에 보관하고 prefab 은 저장비해 두지 않음. PrefabLoadManager 에서 다른 사용을 고려.

	public Stack<UILoadInfo> UIStack = new Stack<UILoadInfo>();
	protected List<string> UIHistory = new List<string>();
	static bool IsUILogSend = false;
    public enum SCENE_STATE{
        LOBBY,
        INVENTORY,
        COSTUME,
        DUNGEON,
        WORLD
    }
	
	public UILoadManager.SCENE_STATE SceneState = SCENE_STATE.LOBBY;
	
	// setting 에서 현재 load 된 것만 비활성을 위한 목적 
	public class UILoadInfo{
		public bool IsBaseUI = false;
		public bool IsTopUI = false;
		public bool IsTopIgnor = false;
		public string key;
		public GameObject Obj;
		public int depth = 0;
		public bool IsDepthChange = false;
	}
	
	// singleton
	static UILoadManager instance = null;
	
	/// <summary>
	/// Lazily finds or creates the persistent "UILoadManagerObject" holder so the manager survives
	/// scene loads.
	/// </summary>
	public static UILoadManager Instance()
	{
		if (instance == null)
		{
			GameObject gametObj = GameObject.Find("UILoadManagerObject");
			if (gametObj == null)
			{
				gametObj = new GameObject("UILoadManagerObject");
				gametObj.name = "UILoadManagerObject";
			}
			
			instance = gametObj.GetComponent<UILoadManager>();
			if (instance == null)
			{
				instance = gametObj.AddComponent<UILoadManager>();
			}
			
			DontDestroyOnLoad(gametObj);
		}
		
		return instance;
	}
		
	void OnLevelWasLoaded(int level)
	{
		UIStack.Clear();
	}
	
	public void SetChangeScene()
	{
		UIStack.Clear();
	}

// 월드 맵에서 어세스 성공하면 초기화 하는 코드는 없다. 그래서 setting 에서 base ui 확인하기 위해 넣어준다.
// 	Open 과 PrefabLoadManager 로드할 때로 구체적으로 호출하면 더 화면 활성화액션 마다 넣어줘야 한다.
	public void OnWorldMapScene(GameObject[] objects)
	{
		UIStack.Clear();
		for(int i = 0; i < objects.Length; i++)
		{
			UILoadInfo loadInfo = new UILoadInfo();
			loadInfo.key = objects[i].name;
			loadInfo.Obj = objects[i];
			loadInfo.depth = 0;
			loadInfo.IsBaseUI = true;
			if(loadInfo.Obj != null)
			{
				UIPanel panel = loadInfo.Obj.GetComponent<UIPanel>();
				if (panel)
				{
					loadInfo.depth = panel.depth;
				}
				else
				{
					UIWidget widget = loadInfo.Obj.GetComponent<UIWidget>();
					if (widget)
					{
						loadInfo.depth = widget.depth;
					}
				}
				
				if (TopObjectChecker(objects[i]))
				{
					loadInfo.IsTopUI = true;
				}
			}
			UIStack.Push(loadInfo);
		}
	}
		
	protected bool TopObjectChecker(GameObject obj)
	{
		if (obj.GetComponent<MyInfoScript>() != null)
			{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Windows on the battle ignore list are only activated and never stacked.
	/// </summary>
	public void Open(GameObject obj, bool IsPopup=false)
	{
		if(isIgnore(obj.name))
		{
			HistoryAdd("[Open]" + obj.name + "_Ignore");
			obj.SetActive(true);
			return;
		}
		
		UILoadInfo loadInfo = new UILoadInfo();
		loadInfo.key = obj.name;
		loadInfo.Obj = obj;
		loadInfo.depth = 0;
		loadInfo.IsTopIgnor = IsPopup;
		
		if(loadInfo.Obj != null)
		{
			int nCurDepth = 0;
			UIPanel curPanel = obj.GetComponent<UIPanel>();
			UIWidget curWidget = obj.GetComponent<UIWidget>();
			if (curPanel)
			{
				nCurDepth = curPanel.depth;
			}
			else if (curWidget)
			{
				nCurDepth = curWidget.depth;
			}
			
			// A normal window should have a higher depth than the top of the stack; a window
			// opened over a top UI should have a lower one. A violation is logged as "DEPTH".
			if (UIStack.Count > 0)
			{
				// 스택이 있을 경우만, 있는 depth 체크를 한다.
				UILoadInfo topInfo = UIStack.Peek();
				if (topInfo.IsTopUI && !IsPopup)
				{
					if (topInfo.depth <= nCurDepth)
					{
						loadInfo.IsDepthChange = true;
					}
				}
				else
				{
					if (topInfo.depth >= nCurDepth)
					{
						loadInfo.IsDepthChange = true;
					}
				}
			}
			
			loadInfo.depth = nCurDepth;
			
			if (loadInfo.IsDepthChange)
			{
				HistoryAdd("[Open] " + obj.name, "DEPTH", true);
			}
			else
			{
				HistoryAdd("[Open] " + obj.name);
			}
			
			obj.SetActive(true);
		}
		
		// Pushed even when obj is null, after obj.name has already been read.
		UIStack.Push(loadInfo);
	}
	
	public void Close(GameObject obj)
	{
		if(isIgnore(obj.name))
		{
			HistoryAdd("[Close]" + obj.name, "IGNORE");
			obj.SetActive(false);
			return;
		}
		
		if(UIStack.Count == 0)  // 스택이 비는 일이 없도록 유지하기 위해 
		{   // 만약 corutin 으로 뒤에 OUI_PackageBoard 를 닫는데 활성화시키는 PackageButton 에서 최종화시키는 순서는 문제를 발생 한다.
			HistoryAdd("[Close] " + obj.name, "STACK0");
			if(obj.activeSelf == true){
				obj.SetActive(false);
			}
			return;
		}
		
		UILoadInfo loadInfo = UIStack.Peek();
		// Only the window on top is closed; closing any other window does nothing, not even
		// deactivating it.
		if(loadInfo.key == obj.name)
		{
			HistoryAdd("[Close]" + obj.name);
			obj.SetActive(false);
			if(!loadInfo.IsBaseUI)
				UIStack.Pop();
		}
	}
	
	/// <summary>
	/// 게임 내 통신 모두 끊김 처리 시점에서 사용.
	/// 창을 강제로 닫는다
	/// </summary>
	public void AllClose()
	{
		// Pops non-base windows until the first base window or until the stack is empty.
		if(UIStack == null)
			return;
		
		if(UIStack.Count == 0)
			return;
		
		while (UIStack.Count > 0) 
		{
			UILoadInfo loadInfo = UIStack.Peek();
			if(loadInfo.IsBaseUI)
				break;
			
			HistoryAdd("[AllClose]" + loadInfo.Obj.name);
			loadInfo.Obj.SetActive(false);
			
			UIStack.Pop();
		}
		
	}

	public void HistoryAdd(string str, string reason=null, bool send=false)
	{
		System.DateTime now = UserDataManager.Instance().Now;
		if(reason != null)
		{
			str = str + "_" + reason;
		}
		str = str + "-" + now.ToString();
		
		// 너무 많이 쌓이지 않도록 체크
		if(UIHistory.Count >= 100)
			UIHistory.RemoveRange(0, 50);
			
		UIHistory.Add(str);
		
		// The static flag limits the log send to one per run.
		if(send && !IsUILogSend)
		{
			IsUILogSend = true;
			StartCoroutine(SendLog(reason));
		}
	}
	
	protected IEnumerator SendLog(string reason=null)
	{
		string str = string.Join(",", UIHistory.ToArray());
		UserDataManager.Instance().WriteUILog(str, reason);
		yield return null;
	}
	
	// ** util
	private bool isIgnore(string _name)
	{
		bool isIgnore = false;
		if(Battle.Current != null && Battle.Current.IgnoreUILoadList != null)
		{
			if(Battle.Current.IgnoreUILoadList.Count > 0)
			{
				int cnt = Battle.Current.IgnoreUILoadList.Count;
				for(int idx=0; idx<cnt; idx++)
				{
					if(_name.Equals(Battle.Current.IgnoreUILoadList[idx]))
					{
						isIgnore = true;
						break;
					}
				}
			}
		}
		
		return isIgnore;
	}
}
