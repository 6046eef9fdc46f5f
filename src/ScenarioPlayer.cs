/*
 * Plays scripted story sequences. It fetches clip records from GameDataTable for a world,
 * difficulty, act and stage, and InitScenario turns each record into a ScenarioClipBase processor.
 * Play loads every processor's assets in order and then runs their ScenarioProcess coroutines one
 * after another. The replay entry points gather PRE and POST lists without stage-entry and
 * world-exit clips and play them back to back, clearing resources between lists. Update drives
 * hold-to-fast-forward, concurrent character moves, camera zoom and pan easing, and queued time
 * events; processors reach the shared UI and camera fields through their player reference.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
public class ScenarioPlayer : MonoBehaviour 
{
	public float size_of_outside = 2.0f;
	public float size_of_corner = 1.0f;
	
	/// <summary>
	/// Shared resource cache. After each list in PlayMulipleScenario, every entry that is neither a
	/// Texture nor an AudioClip is destroyed, and then the dictionary is cleared.
	/// </summary>
	public Dictionary<string, Object> resources = new Dictionary<string, Object>();
	public List<Object> scenarioResources = new List<Object>();
	
	public AudioClip nextClickSound;
	public GameObject SpeechWindow;
	public UILabel SpeechLabel;
	public UITexture SpeechPortrait;
	public UILabel SpeechHeroName;
	public UILabel NarraitionLabel;
	public UILabel NarraitionSubtitleLabel;
	
	public MeshRenderer BackScreen;
	/// <summary>
	/// Sent as the SetMainScript message to every GameObject by StartProcess after a level finishes
	/// loading; DefferedBGStageSubName goes out the same way as SetSubScript.
	/// </summary>
	public string DefferedBGStageName = string.Empty;
	public string DefferedBGStageSubName = string.Empty;
	
	public UISprite Screen;
	public GameObject ChapterName;
	public GameObject ChapterFinish;
	public float narraitionFadeSpeed = 0.3f;
	public Font[] scenarioNarraitionFonts;
	
	/// <summary>
	/// Character moves advanced together each frame by Update. InitializeCamera empties it, so
	/// moves left over from an earlier scenario do not carry into the next one.
	/// </summary>
	public List<ConcurrencyCharacterMoveInfo> concurrencyMoveInfos = new List<ConcurrencyCharacterMoveInfo>();
	
	public GameObject EventImageWindow;
	public UITexture EventTexture;
	public GameObject SpeechAnchorL;
	public GameObject SpeechAnchorR;
	public GameObject SpeechAnchorM;
	public GameObject enterBattleObject;
	
	
	
	/// <summary>
	/// Update eases the camera's orthographic size from initialOrthoSize toward desiredOrthoSize
	/// for as long as the two differ, using the elapsed time in orthoSizeInterpolationProcessTime
	/// scaled by orthoSizeInterpolationSpeed.
	/// </summary>
	public float initialOrthoSize = 1.0f;
	public float desiredOrthoSize = 1.0f;
	public float orthoSizeInterpolationSpeed = 1.0f;
	
	public Vector3 initialCameraPos = Vector3.zero;
	public Vector3 desiredCameraPos = Vector3.zero;
	public float cameraPosInterpolationSpeed = 1.0f;
	public GameObject characterCameraRootObject;
	public Vector3 initialCameraRootPos = Vector3.zero;
	
	
	public GameObject characterCameraObject;
	public float originalOrthoSize = 1.0f;
	public Vector3 originalCameraPos = Vector3.zero;
	
	/// <summary>
	/// Both timers grow by Time.deltaTime only while their camera value differs from its target.
	/// InitializeCamera sets them to 1.0 and makes each target equal to its start, so no easing
	/// runs.
	/// </summary>
	public float orthoSizeInterpolationProcessTime;
	public float cameraPosInterpolationProcessTime;
	
	public WORLD_TYPE world;
	public int act;
	public int stage;
	public DUNGEON_DIFFICULTY difficult;
	public CScenarioClipData.SCENE_TYPE scene_type;
	
	/// <summary>
	/// Captured once, on the first InitializeCamera call that finds a Camera. Later calls restore
	/// this first pose instead of whatever a previous scenario left behind.
	/// </summary>
	private Vector3 initialCharacterCameraPos = Vector3.zero;
	private float initialCharacterCameraSize = 1.0f;
	
	public GameObject SkipButton = null;
	private bool hasInitialCharacterCameraPos = false;
	
	public GameObject TouchCursor;
	
	public GameObject[] emoticons;
	public ScenarioStageCaption captionScript;

	public bool isPlaying;
	public bool bPendingSkip = false; //돌발적인 인터럽트 방지
	public bool bSkipForReplay = false; //다시보기 스킵
	
	public EnterStageScript.CScenarioPartyInfo currentPartyInfo;
	public GameObject resultPrefab;
	
	[System.NonSerialized]
	public bool loadSceneWait = false;
	
	/// <summary>
	/// Ordered processors built by InitScenario. GetNextClip and GetPrevClip index into this list
	/// by reference.
	/// </summary>
	protected List<ScenarioClipBase> scenarioClipProcessors;
	
	/// <summary>
	/// Pairs an absolute Time.time deadline with a callback; AddTimeEvent queues it and
	/// UpdateTimeEvents fires it.
	/// </summary>
	public class TimeEvent
	{
		public float eventTime;
		public EventFunc eventFunc;
	}
	
	private LinkedList<TimeEvent> timeEvents = new LinkedList<TimeEvent>();
	
	/// <summary>
	/// Restores the character camera to its cached pose and resets the easing state. Every
	/// Initialize variant calls it, and PlayMulipleScenario calls it again before each list.
	/// </summary>
	public void InitializeCamera()
	{
		concurrencyMoveInfos.Clear();
		
		if(characterCameraRootObject)
		{
			characterCameraRootObject.transform.localPosition = initialCameraRootPos;
		}
		
		if (characterCameraObject)
		{
			Camera camera = characterCameraObject.GetComponent<Camera>();
			if (camera)
			{
				if (!hasInitialCharacterCameraPos)
				{
					hasInitialCharacterCameraPos = true;
					initialCharacterCameraPos = characterCameraObject.transform.localPosition;
					initialCharacterCameraSize = camera.orthographicSize;
				}
				
				characterCameraObject.transform.localPosition = initialCharacterCameraPos;
				camera.orthographicSize = initialCharacterCameraSize;
				
				// Setting each target equal to its start makes the inequality checks in Update
				// false, so no zoom or pan runs until a new target is set.
				initialOrthoSize = camera.orthographicSize;
				desiredOrthoSize = initialOrthoSize;
				orthoSizeInterpolationProcessTime = 1.0f;
				
				initialCameraPos = camera.transform.localPosition;
				desiredCameraPos = initialCameraPos;
				cameraPosInterpolationProcessTime = 1.0f;
				
				originalCameraPos = initialCameraPos;
				originalOrthoSize = initialOrthoSize;
			}
			
            // The camera stays hidden here even when no Camera component was found. StartProcess
            // turns it back on after the next level load.
            characterCameraObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Play starts only when the table returns a list. On null nothing is started, but the skip
	/// flags and camera are still reset.
	/// </summary>
	public void Initialize(WORLD_TYPE world, DUNGEON_DIFFICULTY difficult, int Act, int Stage, CScenarioClipData.SCENE_TYPE type, EnterStageScript.CScenarioPartyInfo partyInfo)
	{
		InitializeCamera();
		
		this.world = world;
		this.difficult = difficult;
		this.act = Act;
		this.stage = Stage;
		this.scene_type = type;
		
		// The skip flags are cleared before playback so that a new scenario accepts a skip press
		// again.
		bSkipPressed = false;
		bPendingSkip = false;
		bSkipForReplay = false;
		
		List<CScenarioClipData> data = GameDataTable.Instance().GetScenario(world, difficult, Act, Stage, type);
		if(data != null)
		{
			currentPartyInfo = partyInfo;
			StartCoroutine(Play(data));
		}
	}
	
	/// <summary>
	/// Collects the stage's PRE list and then its POST list, in that order. Setting bSkipForReplay
	/// makes OnSkip leave through GoWorldForReplay instead of the scenario's last clip.
	/// </summary>
	public void InitializeForReplay(WORLD_TYPE world, DUNGEON_DIFFICULTY difficult, int Act, int Stage)
	{
		InitializeCamera();
		
		this.world = world;
		this.difficult = difficult;
		this.act = Act;
		this.stage = Stage;
		bSkipForReplay = true;
		
		List<List<CScenarioClipData>> scenarioList = new List<List<CScenarioClipData>>();
		
	
		{
			List<CScenarioClipData> clips = GameDataTable.Instance().GetScenario(world, difficult, Act, Stage, CScenarioClipData.SCENE_TYPE.PRE);
			if(clips != null)
			{
				// enter/goworld 입장/퇴장 제거
				List<CScenarioClipData> clipList = clips.Where(data =>
				{
					return (data.MainValue != CScenarioClipData.SCENE_FUNC.EnterStage && data.MainValue != CScenarioClipData.SCENE_FUNC.GoWorld);
				}).ToList();
				
				// A list that ends up empty after filtering is not added.
				if(clipList.Count > 0)
				{
					scenarioList.Add(clipList);
				}
			}
		}
		
		{
			List<CScenarioClipData> clips = GameDataTable.Instance().GetScenario(world, difficult, Act, Stage, CScenarioClipData.SCENE_TYPE.POST);
			if(clips != null)
			{
				// enter/goworld 입장/퇴장 제거
				List<CScenarioClipData> clipList = clips.Where(data => 
				{
					return (data.MainValue != CScenarioClipData.SCENE_FUNC.EnterStage && data.MainValue != CScenarioClipData.SCENE_FUNC.GoWorld);
				}).ToList();
				
				
				if(clipList.Count > 0)
				{
					scenarioList.Add(clipList);
				}
			}
		}
		
		if(scenarioList.Count > 0)
		{
			currentPartyInfo = null;
			StartCoroutine(PlayMulipleScenario(scenarioList));
		}
	}
	
	/// <summary>
	/// Walks stages 0 through 15 inclusive, adding each stage's PRE list and then its POST list, so
	/// up to 32 lists are played in order. The stage field is set to 0 for the whole run.
	/// </summary>
	public void InitializeForReplayAll(WORLD_TYPE world, DUNGEON_DIFFICULTY difficult, int Act)
	{
		InitializeCamera();
		
		this.world = world;
		this.difficult = difficult;
		this.act = Act;
		this.stage = 0;
		bSkipForReplay = true;
		
		List<List<CScenarioClipData>> scenarioList = new List<List<CScenarioClipData>>();
		
		
		for(int i = 0; i <= 15; ++i)
		{
			{
				List<CScenarioClipData> clips = GameDataTable.Instance().GetScenario(world, difficult, Act, i, CScenarioClipData.SCENE_TYPE.PRE);
				if(clips != null)
				{
					// enter/goworld 입장/퇴장 제거
					List<CScenarioClipData> clipList = clips.Where(data =>
					{
						return (data.MainValue != CScenarioClipData.SCENE_FUNC.EnterStage && data.MainValue != CScenarioClipData.SCENE_FUNC.GoWorld);
					}).ToList();
					
					if(clipList.Count > 0)
					{
						scenarioList.Add(clipList);
					}
				}
			}
			
			{
				List<CScenarioClipData> clips = GameDataTable.Instance().GetScenario(world, difficult, Act, i, CScenarioClipData.SCENE_TYPE.POST);
				if(clips != null)
				{
					// enter/goworld 입장/퇴장 제거
					List<CScenarioClipData> clipList = clips.Where(data => 
					{
						return (data.MainValue != CScenarioClipData.SCENE_FUNC.EnterStage && data.MainValue != CScenarioClipData.SCENE_FUNC.GoWorld);
					}).ToList();
					
					
					if(clipList.Count > 0)
					{
						scenarioList.Add(clipList);
					}
				}
			}
		}
		
		if(scenarioList.Count > 0)
		{
			currentPartyInfo = null;
			StartCoroutine(PlayMulipleScenario(scenarioList));
		}
	}
	
	/// <summary>
	/// Plays each collected list in turn. yield return StartCoroutine makes each list finish before
	/// its resources are released and the next list begins.
	/// </summary>
	protected IEnumerator PlayMulipleScenario(List<List<CScenarioClipData>> scenarioList)
	{
		int lastScenarioIndex = scenarioList.Count - 1;
		for(int i = 0; i <= lastScenarioIndex; ++i)
		{
			bSkipPressed = false;
			bPendingSkip = false;

			InitializeCamera();
			List<CScenarioClipData> scenarioClips = scenarioList[i];
			
			//켐페인 시나리오에서 파티정보가 있다면 던전입장으로 갱신되어버린다. 고로, 임시로 파티정보 제거
			currentPartyInfo = null; 
			
			if(i == lastScenarioIndex) //마지막 시나리오일때는 응크리고 있는 신부 나타나도록 한다.
			{
				// This changes the caller's list in place, so the extra clip stays in scenarioList
				// afterwards.
				scenarioClips.Add ( new CScenarioClipData() { MainValue = CScenarioClipData.SCENE_FUNC.GoWorldForReplay } );
			}
			
			yield return StartCoroutine(Play(scenarioClips));
			
			// Textures and AudioClips are kept and everything else is destroyed. For example, an
			// instantiated GameObject stored here is destroyed, while a portrait Texture survives
			// into the next list.
			foreach(KeyValuePair<string, Object> obj in resources)
			{
				bool staticResource = null != obj.Value as Texture;
				
				if(!staticResource)
				{
					staticResource = null != obj.Value as AudioClip;		
				}
				
				if(!staticResource)
				{
					Destroy(obj.Value);
				}
			}
			
			resources.Clear();
		}
	}
	
	/// <summary>
	/// Maps each SCENE_FUNC to a processor type; several values share one type, such as BGMOn and
	/// BGMOff, or Speech and Narraition. Any value without a case throws instead of being skipped.
	/// </summary>
	protected List<ScenarioClipBase> InitScenario(List<CScenarioClipData> clips)
	{
		List<ScenarioClipBase> ret = new List<ScenarioClipBase>(clips.Count);
		
		ScenarioClipBase sceneClip = null;
		
		foreach( CScenarioClipData clip in clips)
		{
			ScenarioClipBase clipProcess = null; 
			
			switch( clip.MainValue )
			{
			case CScenarioClipData.SCENE_FUNC.BGMOn:
			case CScenarioClipData.SCENE_FUNC.BGMOff:
				clipProcess = new ScenarioBGMOn();
				break;
			case CScenarioClipData.SCENE_FUNC.Scene:
				clipProcess = new ScenarioScene();
				// Only the first Scene clip is remembered. Later Scene clips keep their original
				// position in the list.
				if(sceneClip == null) 
					sceneClip = clipProcess;
				break;
			case CScenarioClipData.SCENE_FUNC.CharacterOn:
			case CScenarioClipData.SCENE_FUNC.CharacterOff:
			case CScenarioClipData.SCENE_FUNC.CharacterMove:
				clipProcess = new ScenarioCharacterOnOff();
				break;
			case CScenarioClipData.SCENE_FUNC.CharacterAnim:
				clipProcess = new ScenarioCharacterAnim();
				break;
			case CScenarioClipData.SCENE_FUNC.Speech:
				clipProcess = new ScenarioSpeech();
				break;
			case CScenarioClipData.SCENE_FUNC.Narraition:
				clipProcess = new ScenarioSpeech();				
				break;
			case CScenarioClipData.SCENE_FUNC.EventImage:
				clipProcess = new ScenarioEventImage();
				break;
			case CScenarioClipData.SCENE_FUNC.Screen:
				clipProcess = new ScenarioScreen();
				break;
			case CScenarioClipData.SCENE_FUNC.BackScreen:
				clipProcess = new ScenarioBackScreen();
				break;
			case CScenarioClipData.SCENE_FUNC.EnterStage: 
				clipProcess = new ScenarioEnterStage();
				break;
			case CScenarioClipData.SCENE_FUNC.GoWorld:
				clipProcess = new ScenarioGoWorld();
				break;
			case CScenarioClipData.SCENE_FUNC.EnvOption:
				clipProcess = new ScenarioEnvOption();
				break;
			case CScenarioClipData.SCENE_FUNC.SceneShake:
				clipProcess = new ScenarioSceneShake();
				break;
			case CScenarioClipData.SCENE_FUNC.Wait:
				clipProcess = new ScenarioWait();
				break;
			case CScenarioClipData.SCENE_FUNC.CameraZoom:
				clipProcess = new ScenarioCameraZoom();
				break;
			case CScenarioClipData.SCENE_FUNC.PlaySound:
				clipProcess = new ScenarioPlaySound();
				break;
			case CScenarioClipData.SCENE_FUNC.AnimPause:
			case CScenarioClipData.SCENE_FUNC.AnimResume:
				clipProcess = new ScenarioAnimPause();
				break;
			case CScenarioClipData.SCENE_FUNC.AnimWait:
				clipProcess = new ScenarioAnimWait();
				break;
			case CScenarioClipData.SCENE_FUNC.ActiveGameObject:
				clipProcess = new ScenarioActiveGameObject();
				break;
			case CScenarioClipData.SCENE_FUNC.StageCaption:
				clipProcess = new ScenarioStageCaptionClip();
				break;
			case CScenarioClipData.SCENE_FUNC.ChapterName:
				clipProcess = new ScenarioChapterName();
				break;
			case CScenarioClipData.SCENE_FUNC.ChapterFinish:
				clipProcess = new ScenarioChapterFinish();
				break;
			case CScenarioClipData.SCENE_FUNC.GoWorldForReplay:
				clipProcess = new ScenarioGoWorldForReplay();
				break;
			}
			
			if(clipProcess == null)
			{
				throw new System.Exception("[InitScenario]" + clip.MainValue + " is not implementation.");
			}
			
			clipProcess.SetClip(this, clip);
			ret.Add(clipProcess);
		}
		
		// Moves the first Scene processor to the front so Play can inspect it. For example,
		// Speech, Scene, Wait becomes Scene, Speech, Wait.
		if(sceneClip != null)
		{
			ret.Remove(sceneClip);
			ret.Insert(0, sceneClip);
		}
		
		if(ret.Count>0)
		{
			// lastClip is taken after the reorder. OnSkip runs it through DoLastProcessor.
			lastClip = ret.Last();
		}
		
		return ret;
	}
	
	/// <summary>
	/// Loads assets one clip at a time. Each LoadAsset finishes before the next one starts.
	/// </summary>
	protected IEnumerator LoadAssets(List<ScenarioClipBase> clips)
	{
		foreach(ScenarioClipBase clip in clips)
		{
			yield return StartCoroutine(clip.LoadAsset());
		}
		
		yield return null;
	}
	
	protected ScenarioClipBase lastClip = null;

	/// <summary>
	/// Shows and restarts the skip button tweens, blacks out the screen, builds the processors,
	/// optionally waits for the page door, loads all assets, and then runs each processor in order.
	/// </summary>
	private IEnumerator Play(List<CScenarioClipData> clips)
	{
		if (SkipButton)
        {
            SkipButton.SetActive(true);
        
			UITweener[] tweens = SkipButton.GetComponentsInChildren<UITweener>();
			foreach(UITweener t in tweens)
			{
				t.enabled = true;
				t.ResetToBeginning();
				t.PlayForward();
			}
        }
		
		Screen.color = Color.black;
		
		isPlaying = true;
		
		scenarioClipProcessors = InitScenario(clips);


		if (scenarioClipProcessors.First().GetType() == typeof(ScenarioScene))
		{
			ScenarioScene firstScene = scenarioClipProcessors.First() as ScenarioScene;
			// The comparison is case-insensitive, so "Black" or "BLACK" also skips the page door.
			if (firstScene.clip.SubValue02.ToLower() != "black")
			{

				GameObject gp = UtilFunctions.GetPageDoor();
				gp.SetActive(true);
				PageDoorScript pageDoor = gp.GetComponent<PageDoorScript>();
				pageDoor.Initialize(world, act, stage, difficult);

				// Kept across scene loads so the door can still cover the screen while the next
				// level loads.
				DontDestroyOnLoad(gp);

				// Polls every 0.1 seconds. The loop also ends if the door object is destroyed,
				// because a destroyed Unity object tests as false.
				while (pageDoor && !pageDoor.IsClosed())
				{
					yield return new WaitForSeconds(.1f);
				}
			}
		}

		yield return StartCoroutine(LoadAssets(scenarioClipProcessors));
		
		foreach(ScenarioClipBase clip in scenarioClipProcessors)
		{
			Debug.Log(string.Format("PlayClip: {0}, {1}, 1:{2}, 2:{3}, 3:{4}, 4:{5}",clip.clip.MainValue, clip.clip.Identity, clip.clip.SubValue01, clip.clip.SubValue02, clip.clip.SubValue03, clip.clip.SubValue04));
			yield return StartCoroutine(clip.ScenarioProcess());
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Returns null when currentClip is not in the list or is the last entry. For a list A, B, C,
	/// passing B returns C, and passing C returns null.
	/// </summary>
	public ScenarioClipBase GetNextClip(ScenarioClipBase currentClip)
	{
		int currentIndex = scenarioClipProcessors.FindIndex(x => currentClip == x );
		if(currentIndex == -1)
			return null;
		
		if(scenarioClipProcessors.Last() == currentClip)
			return null;
		
		return scenarioClipProcessors[currentIndex+1];
	}
	
	/// <summary>
	/// Mirror of GetNextClip: null for an unknown clip or the first entry, otherwise the entry just
	/// before it.
	/// </summary>
	public ScenarioClipBase GetPrevClip(ScenarioClipBase currentClip)
	{
		int currentIndex = scenarioClipProcessors.FindIndex(x => currentClip == x );
		if(currentIndex == -1)
			return null;
		
		if(scenarioClipProcessors.First() == currentClip)
			return null;
		
		return scenarioClipProcessors[currentIndex-1];
	}
	
	/// <summary>
	/// Hides the skip button, speech, narration and caption UI, and resets any camera shake.
	/// StopAllCoroutines then stops every coroutine started on this component, including a running
	/// Play.
	/// </summary>
	public void EndProcess()
	{
		if(SkipButton != null)
		{
			SkipButton.SetActive(false);
		}
		
		// 카메라 흔들림 초기화
		ObjectShake shake = characterCameraRootObject.GetComponent<ObjectShake>();
		if(shake != null)
		{
			shake.Shake(Vector3.zero, 0, 0);
		}
		
		NarraitionLabel.gameObject.SetActive(false);
		NarraitionSubtitleLabel.gameObject.SetActive(false);
		captionScript.gameObject.SetActive(false);
		SpeechWindow.SetActive(false);
		
		StopAllCoroutines();
	}
	
	bool bSkipPressed = false;
	/// <summary>
	/// Only the first press is handled, and presses are ignored while bPendingSkip is set. The new
	/// coroutine is started after EndProcess, because StopAllCoroutines would otherwise stop it
	/// immediately.
	/// </summary>
	public void OnSkip()
	{
		if(bSkipPressed)
			return;
		
		if(true == bPendingSkip)
		{
			return;
		}
		bSkipPressed = true;
		
		if(SkipButton)
		{
			SkipButton.SetActive(false);
		}
		Screen.color = Color.black;
		
		EndProcess();
		if(!bSkipForReplay)
		{
			StartCoroutine(DoLastProcessor());
		}
		else
		{
			StartCoroutine(GoWorldForReplay());
		}
	}
	
	/// <summary>
	/// Runs only the final processor produced by InitScenario, so the scenario's closing step still
	/// takes effect after a skip.
	/// </summary>
	IEnumerator DoLastProcessor()
	{
		yield return StartCoroutine(lastClip.ScenarioProcess());
		yield return null;
		
	}
	
	/// <summary>
	/// Builds a fresh GoWorldForReplay processor with empty clip data, independent of whatever list
	/// was playing.
	/// </summary>
	IEnumerator GoWorldForReplay()
	{
		ScenarioGoWorldForReplay goWorldClip = new ScenarioGoWorldForReplay();
		goWorldClip.SetClip(this, new CScenarioClipData() );
		
		yield return StartCoroutine(goWorldClip.ScenarioProcess());
	}
	
	private float fastButtonTime = 0.0f;
	
	void Awake()
	{
		Debug.Log("[ScenarioPlayer] OnAwake: " + name);
	}
	
	/// <summary>
	/// Time.timeScale is global, so it is restored here; otherwise fast mode would carry into other
	/// scenes after this object is gone.
	/// </summary>
	void OnDestroy()
	{
		Debug.Log("[ScenarioPlayer] OnDestroy: " + name);
		 
		fastButtonTime = 0.0f;
		Time.timeScale = 1.0f;
	}
	
	/// <summary>
	/// True once the mouse button has been held for at least 0.5 seconds of scaled time, which is
	/// about 30 frames at 60 fps.
	/// </summary>
	public bool IsFastMode
	{
		get
		{
			return fastButtonTime >= 0.5f;
		}
	}
	
	/// <summary>
	/// While the left button is held, time runs five times faster after the threshold, and
	/// releasing it restores normal speed at once. Because deltaTime is scaled, fastButtonTime also
	/// grows faster once fast mode is on.
	/// </summary>
	void Update () 
	{
		if(Input.GetMouseButton(0))
		{
			fastButtonTime += Time.deltaTime;
			if(IsFastMode)
				Time.timeScale = 5.0f;
		}
		else
		{
			fastButtonTime = 0.0f;
			Time.timeScale = 1.0f;
		}
		
		if(0 < concurrencyMoveInfos.Count)
		{
			for(int i = 0; i < concurrencyMoveInfos.Count; ++i)
			{
				ConcurrencyCharacterMoveInfo info = concurrencyMoveInfos[i];
				
				// Entries whose object is gone are removed, and i becomes -1 so that ++i restarts
				// the scan at 0 over the shortened list.
				if(null == info.go)
				{
					concurrencyMoveInfos.RemoveAt(i);
					i = -1;
					continue;
				}
				
				info.processTime += Time.deltaTime;
				info.go.transform.rotation = Quaternion.Euler(0.0f, Mathf.Lerp(info.InitialRotY, info.DesiredRotY, UtilFunctions.SinFactor(info.processTime * info.RotSpeed)), 0.0f);
				
				info.go.transform.position = Vector3.Lerp(info.InitialPos, info.DesiredMovePos, UtilFunctions.SinFactor(info.processTime * info.MoveSpeed));
				
				// A move counts as finished only when both products reach 1. For example, with
				// MoveSpeed 2 and RotSpeed 0.5 it ends after 2 seconds. Clearing go lets the null
				// check remove the entry on the next frame.
				if(1.0f <= info.processTime * info.MoveSpeed && 1.0f <= info.processTime * info.RotSpeed)
				{
					info.go = null;
				}
				
				// The entry is a struct, so it was copied; writing it back keeps the new
				// processTime and the cleared go.
				concurrencyMoveInfos[i] = info;
			}
		}
		
		if(characterCameraObject)
		{
			Camera camera = characterCameraObject.GetComponent<Camera>();
			// Exact float and vector comparisons are used, so easing continues every frame until
			// the value equals its target.
			if(camera && camera.orthographicSize != desiredOrthoSize)
			{
				orthoSizeInterpolationProcessTime += Time.deltaTime;
				camera.orthographicSize = Mathf.Lerp(initialOrthoSize, desiredOrthoSize, UtilFunctions.SinFactor(orthoSizeInterpolationProcessTime *orthoSizeInterpolationSpeed));
			}
			
			if(camera && camera.transform.localPosition != desiredCameraPos)
			{
				cameraPosInterpolationProcessTime += Time.deltaTime;
				camera.transform.localPosition = Vector3.Lerp(initialCameraPos, desiredCameraPos, UtilFunctions.SinFactor(cameraPosInterpolationProcessTime * cameraPosInterpolationSpeed));
			}
		}
		
		UpdateTimeEvents();
	}
	
	#region Message
	/// <summary>
	/// Reacts only while a scenario is playing; after clearing loadSceneWait it prepares the new
	/// level for the scenario.
	/// </summary>
	void OnLevelWasLoaded()
	{
		if(isPlaying)
		{
			Debug.Log("[ScnarioPlayer] OnLevelWasLoaded: " + this.name);
			
			loadSceneWait = false;
			StartProcess();
		}
	}
	
	/// <summary>
	/// Destroys Player- and Monster-tagged objects, disables the battle component, the main camera
	/// and the battle UI panels, then turns on the character camera and broadcasts the deferred
	/// background names.
	/// </summary>
	private void StartProcess()
	{
		//시나리오 플레이중에 사용되는 객체들을 일단 모두 삭제시킨다	
		GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
		GameObject[] monsters = GameObject.FindGameObjectsWithTag("Monster");
		
		foreach(GameObject player in players)
		{
			player.SetActive(false);
			Destroy(player);
		}		
		
		foreach(GameObject monster in monsters)
		{
			monster.SetActive(false);
			Destroy(monster);
		}
		
		GameObject[] gameobjects = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach( GameObject go in gameobjects )
		{
			//배경 오브젝트를 제거 하지 마시오
			if(go.layer == LayerMask.NameToLayer("Background"))
				continue;
			
			if(go.name.ToLower() == "scenarioplayer")
				continue;
			
			if(go.name.ToLower() == "ui root")
				continue;
			
			if(go.name.ToLower() == "gamedatatable")
				continue;	
			
			if(go.name == "battleObject")
			{
				go.GetComponent<Battle>().enabled = false;	
			}
			
			if(go.name == "Main Camera")
			{
				go.SetActive(false);
			}
			
		}
		
		// Within the UI root, only the GamePanel, Others and InterfaceOthers children and the
		// UIBattleHUD component are turned off; other UI is left as it was.
		foreach( GameObject go in gameobjects )
		{
			if(go.name.ToLower() == "ui root")
			{
				
				GameObject gamePanel = UtilFunctions.FindChild(go, "GamePanel", false);
				GameObject others = UtilFunctions.FindChild(go, "Others", false);
				GameObject interfaceOthers = UtilFunctions.FindChild(go, "InterfaceOthers", false);
				
				if(gamePanel != null)
				{
					gamePanel.SetActive(false);
				}
				if(others != null)
				{
					others.SetActive(false);
				}
				if(interfaceOthers != null)
				{
					interfaceOthers.SetActive(false);		
				}
				
				UIBattleHUD battleHud = go.GetComponent<UIBattleHUD>();
				if(battleHud != null)
				{
				 	battleHud.enabled = false;
				}
			}
		}

		// Counterpart of the deactivation in InitializeCamera.
		characterCameraObject.SetActive(true);
		
		// Scanned again after the changes above. BroadcastMessage also reaches children, so a
		// child object can receive each message more than once: once through its parent and once
		// directly.
		GameObject[] gameobjects2 = GameObject.FindObjectsOfType(typeof(GameObject)) as GameObject[];
		
		foreach( GameObject go2 in gameobjects2 )
		{
			go2.BroadcastMessage("SetMainScript", DefferedBGStageName, SendMessageOptions.DontRequireReceiver);
			go2.BroadcastMessage("SetSubScript", DefferedBGStageSubName, SendMessageOptions.DontRequireReceiver);
		}
	}
	#endregion
	
	public delegate void EventFunc();
	
	/// <summary>
	/// t is an absolute Time.time value, not a delay. AddTimeEvent(Time.time + 2, f) fires f about
	/// two seconds later.
	/// </summary>
	public void AddTimeEvent(float t, EventFunc func)
	{
		timeEvents.AddLast(new TimeEvent{eventTime = t, eventFunc = func});
	}
	
	/// <summary>
	/// Fires at most one due event per frame, the first in insertion order. The break is needed
	/// because removing from the list invalidates the foreach enumerator, so two due events fire on
	/// consecutive frames.
	/// </summary>
	private void UpdateTimeEvents()
	{
		foreach(TimeEvent ev in timeEvents)
		{
			if(ev.eventTime <= Time.time)
			{
				ev.eventFunc();
				timeEvents.Remove(ev);
				break;
			}
		}
	}
	
	/// <summary>
	/// A value type; Update must write a modified copy back into concurrencyMoveInfos for changes
	/// to stick.
	/// </summary>
	public struct ConcurrencyCharacterMoveInfo
	{
		public GameObject go;
		public float processTime;
		
		public float InitialRotY;
		public float DesiredRotY;
		public float RotSpeed;
		
		public Vector3 InitialPos;
		public Vector3 DesiredMovePos;
		public float MoveSpeed;
	}
	
	/// <summary>
	/// Clones the result prefab under the UI root and opens it as a win.
	/// </summary>
	public void OpenResultPanel()
	{
		SkipButton.SetActive(false);
		SpeechWindow.SetActive(false);
		GameObject result = UtilFunctions.MakeClone(resultPrefab, true);
		result.transform.parent = UtilFunctions.GetUIRoot().transform;
		// Assigning transform.parent keeps the world position, so the prefab's local position,
		// scale and rotation are copied afterwards.
		result.transform.localPosition = resultPrefab.transform.localPosition;
		result.transform.localScale = resultPrefab.transform.localScale;
		result.transform.localRotation = resultPrefab.transform.localRotation;
		result.GetComponent<ResultScript>().Initialize(ResultScript.eRESULT.WIN);
	}
}

// 시나리오 플레이어에서 사용될 시나리오 단위 처리 클래스.
public abstract class ScenarioClipBase
{
	public CScenarioClipData clip;
	public ScenarioPlayer player;
	
	/// <summary>
	/// Play calls LoadAsset on every clip before any clip's ScenarioProcess runs.
	/// </summary>
	public abstract IEnumerator LoadAsset();
	public abstract IEnumerator ScenarioProcess();
	
	public virtual void SetClip(ScenarioPlayer player, CScenarioClipData clip)
	{
		this.player = player;
		this.clip = clip;
	}

	/// <summary>
	/// Counts down by Time.deltaTime, which is scaled, so fast mode at time scale 5 shortens the
	/// real wait fivefold; it then yields one more frame.
	/// </summary>
	public IEnumerator WaitTimeAndTouchCheck(float time)
	{
		while (time > 0.0f)
		{
			time -= Time.deltaTime;
			yield return null;
		}
		yield return null;
	}
	
	/// <summary>
	/// Splits on underscores, parsing with the invariant culture so '.' is always the decimal mark.
	/// "1.5_2_-3" gives (1.5, 2, -3) and "1_2" leaves z at 0. Any count other than three parts also
	/// leaves z at 0, and fewer than two parts throws.
	/// </summary>
	protected Vector3 ParseVector(string str)
	{
		string[] parsedString = str.Split('_');
		Vector3 result = Vector3.zero;
		
		result.x = float.Parse(parsedString[0], System.Globalization.CultureInfo.InvariantCulture);
		result.y = float.Parse(parsedString[1], System.Globalization.CultureInfo.InvariantCulture);
		
		if(parsedString.Length == 3)
		{
			result.z = float.Parse(parsedString[2], System.Globalization.CultureInfo.InvariantCulture);
		}
		
		return result;
	}
	
	/// <summary>
	/// Finds the first path segment as a scene object by name, then walks each later segment as a
	/// child. "UI Root/Panel/Label" gives the Label transform, and the method returns null when the
	/// first object is not found.
	/// </summary>
	protected Transform FindObjectTransform(string path)
	{
		string[] hirachi = path.Split('/');
		GameObject gameObj = GameObject.Find(hirachi[0]);
		if( gameObj == null ) 
			return null;
		
		Transform resultTransform = gameObj.transform;
		for(int i=1;i<hirachi.Length;++i)
		{
			resultTransform = resultTransform.FindChild(hirachi[i]); 
		}
		
		return resultTransform;
	}
}
