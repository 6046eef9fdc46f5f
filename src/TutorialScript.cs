/*
 * Runs a step-by-step tutorial overlay from rows in a data table, where each row list is keyed by
 * a condition name. The static fields currentTutorials and tutorial_offset point to the next row
 * to run, so they persist across instances and scene changes. Game code calls DoTutorial with a
 * trigger name, which picks a sequence, spawns the "Tutorial" object if needed and calls OnNext.
 * OnNext only stages the row in currentData, and the next Update applies it in RealSetTutorial
 * (speech, finger highlight, banner, behavior) and advances the offset. The finger highlight
 * layout is stored per row as JSON with commas swapped for '|', and Update keeps it attached to
 * its recorded parent path. IsLock and CheckCondition gate features and tutorials on stage clears,
 * user level and PlayerPrefs flags.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class TutorialScript : MonoBehaviour
{
	public GameObject OnOffContainer;
	// 카메라 반응범위를 축소한 백그라운드 Full Screen Button
	public GameObject NimueCamera;
	// NimueCamera 부모의 카메라
	public GameObject TutorUICamera;
	public GameObject NimueObject;
	// 말풍선+여신님 콘테이너(여신님 좌측에 표시)
	public GameObject NimueObjectRight;
	// 말풍선+여신님 콘테이너(여신님 우측에 표시)
	public GameObject fingerDefaultParent;
	// Finger RoundBox Default Parent (normal pos, scale)
	public TutorialFingerContainerScript FingerAllContainer;
	public GameObject NimueSpeechContainer;
	// 여신님 말풍선 콘테이너 (검정색 반투명)
	public UILabel NimueSpeech_Label;
	public GameObject NimueSpeechRightContainer;
	// 여신님 말풍선 콘테이너 (검정색 반투명, Right)
	public UILabel NimueSpeechRight_Label;
	public GameObject IntroSpeechContainer;
	// 여신님 설명 말풍선 콘테이너
	public UILabel IntroSpeech_Label;
	// 여신님 설명 말풍선
	public GameObject IntroSpeechBackPane;
	// 여신님 말풍선 default back pane
	public UIWidget nextTouch;
	// 빈 화면 터치로 다음으로 가는 버튼 (terminate tutorial)
	public GameObject TutorialClipContainer;
	// 클립 배경
	public UILabel BannerLabel;
	// banner label
	public GameObject TutorialHeroCursor;
	// Tutorial Cursor
	public GameObject TutorialDragCursor;
	// Tutorial Drag Cursor
	protected static List<TutorialData> currentTutorials = null;
	/// <summary>
	/// Index into currentTutorials of the next row to stage; RealSetTutorial increments it after a
	/// row is applied.
	/// </summary>
	protected static int tutorial_offset;
	/// <summary>
	/// When set, IsInTutorials, IsPlayingTutorial, IsLock and DoTutorial all behave as if no
	/// tutorial exists; ApplyTutorial with ID 0 clears it again.
	/// </summary>
	public static bool bNoTutorial = false;

	//Test
	public string TestTutorialCondition;
	public int TestTutorialStartID;
	public bool TestForceStart;

	/// <summary>
	/// Clears only the static cursor; scene objects and any pending row in an instance are left as
	/// they are.
	/// </summary>
	public static void ResetTutorial()
	{
		currentTutorials = null;
		currentTutorialCondition = string.Empty;
		tutorial_offset = 0;
	}
	
	/// <summary>
	/// False once the user data marks the basic tutorial as ended, or while bNoTutorial is set.
	/// </summary>
	public static bool IsInTutorials
	{
		get
		{
			if (bNoTutorial == true)
				return false;
			return UserDataManager.Instance().bTutorialEnd == false;
		}
	}

	/// <summary>
	/// True exactly while a sequence is selected; OnNext drops the sequence when it stages the last
	/// row, so this is already false while that last row is being shown.
	/// </summary>
	public static bool IsPlayingTutorial
	{
		get
		{
			if (bNoTutorial)
				return false;
			if (currentTutorials == null)
				return false;
			if (currentTutorials != null)
				return true;

			return false;
		}
	}
	
	public enum LOCK_CATEGORY
	{
		HERO_INV, HERO_INV_ENHANCE, REPEAT_BATTLE,
		ARENA, SOUL_DUNGEON, CAT_DUNGEON, PROP_DUNGEON, GUERILLA_DUNGEON,
		TOWER_OF_EXAM, HEROADVENT, CRYSTAL_STORE, BASE_TUTORIAL, WROLD_BOSS, ETC
	}
	
	/// <summary>
	/// Returns true when the feature is locked and puts the localized reason in local_str. Most
	/// stage cases unlock once that Easy dungeon stage (chapter, stage) exists and is cleared; e.g.
	/// ARENA needs 2-8, and a missing StageInfo counts as locked. CRYSTAL_STORE is always locked
	/// with an empty message unless bNoTutorial is set, and any value not listed also falls through
	/// to locked.
	/// </summary>
	public static bool IsLock(LOCK_CATEGORY cate, out string local_str)
	{
		local_str = string.Empty;
		if (bNoTutorial)
			return false;
		switch (cate)
		{
		case LOCK_CATEGORY.CRYSTAL_STORE:
			return true;
		case LOCK_CATEGORY.HERO_INV:
			local_str = string.Format(Localization.Get("Text_LockStage"), 1, 2);
			StageInfo chapterAdventureEasyE = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 2, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureEasyE != null && chapterAdventureEasyE.clear)
				return false;
			break;
		case LOCK_CATEGORY.HERO_INV_ENHANCE:
			local_str = string.Format(Localization.Get("Text_LockStage"), 1, 4);
			StageInfo chapterAdventureHello = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 4, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureHello != null && chapterAdventureHello.clear)
				return false;
			break;
		case LOCK_CATEGORY.REPEAT_BATTLE:
			local_str = string.Format(Localization.Get("Text_LockStage"), 1, 2);
			StageInfo chapterAdventureEasyA = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 2, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureEasyA != null && chapterAdventureEasyA.clear)
				return false;
			break;
		case LOCK_CATEGORY.ARENA:
			local_str = string.Format(Localization.Get("Text_LockStage"), 2, 8);
			StageInfo chapterAdventureEasyB = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 2, 8, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureEasyB != null && chapterAdventureEasyB.clear)
				return false;
			break;
		case LOCK_CATEGORY.SOUL_DUNGEON:
			local_str = string.Format(Localization.Get("Text_LockStage") , 3, 8);
			StageInfo chapterAdventureEasyC = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 3, 8, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureEasyC != null && chapterAdventureEasyC.clear)
				return false;
			break;
		case LOCK_CATEGORY.CAT_DUNGEON:
			local_str = string.Format(Localization.Get("Text_LockStage"), 4, 1);
			StageInfo chapterAdventureEasyD = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 4, 1, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureEasyD != null && chapterAdventureEasyD.clear)
				return false;
			break;
		case LOCK_CATEGORY.PROP_DUNGEON:
			local_str = string.Format(Localization.Get("Text_LockStage"), 4, 8);
			StageInfo chapterAdventureHard = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 4, 8, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureHard != null && chapterAdventureHard.clear)
				return false;
			break;
		case LOCK_CATEGORY.GUERILLA_DUNGEON:
			local_str = string.Format(Localization.Get("Text_LockStage"), 5, 8);
			StageInfo chapterAdventureVery = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 5, 8, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureVery != null && chapterAdventureVery.clear)
				return false;
			break;
		// These three share a level rule: level 10 unlocks, level 9 or a null userinfo stays
		// locked.
		case LOCK_CATEGORY.TOWER_OF_EXAM:
		case LOCK_CATEGORY.HEROADVENT:
		case LOCK_CATEGORY.WROLD_BOSS:
			local_str = string.Format(Localization.Get("Text_LockUserLevel"), 10);
			UserInfo userinfo = UserDataManager.Instance().userinfo;
			if( userinfo != null && userinfo.level >= 10 )
				return false;
			break;
		// Unlocks only when 1-4 is cleared and the Tutor_6 condition no longer holds, so it stays
		// locked while that tutorial would still start; the message takes no format arguments.
		case LOCK_CATEGORY.BASE_TUTORIAL:
			local_str = string.Format(Localization.Get("Text_CheckTutorial_Basic"));
			StageInfo chapterAdventureBasic = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 4, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureBasic != null && chapterAdventureBasic.clear)
			{
				if (CheckCondition("Tutor_6") == false)
					return false;
			}
			break;
		case LOCK_CATEGORY.ETC:
			local_str = string.Format(Localization.Get("Text_LockStage"), 1, 4);
			StageInfo chapterAdventureHello2 = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 4, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureHello2 != null && chapterAdventureHello2.clear)
				return false;
			break;
		}
		return true;
	}

	/// <summary>
	/// Walks from the given transform up to the root, prepending each name, so the result ends with
	/// '/'; e.g. root "UI" with child "Panel" gives "UI/Panel/". A null transform gives an empty
	/// string. Update compares these strings directly, so every stored path must be built here.
	/// </summary>
	protected string BuildPath(Transform parent)
	{
		string path = string.Empty;
		while (parent != null)
		{
			path = parent.gameObject.name + "/" + path;
			parent = parent.transform.parent;
		}

		return path;
	}

	/// <summary>
	/// Resolves the first segment with GameObject.Find and each later one with Transform.Find under
	/// the previous object; the first segment that cannot be found logs a warning and makes the
	/// result null.
	/// </summary>
	protected Transform ParsePath(string path)
	{
		if (string.IsNullOrEmpty(path))
			return null;

		string[] names = path.Split('/');
		GameObject go = null;
		foreach (var name in names)
		{
			if (go == null)
			{
				go = GameObject.Find(name);
			}
			else
			{
				Transform next = go.transform.Find(name);
				if (next != null)
					go = next.gameObject;
				else
					go = null;
			}

			if (go == null)
			{
				Debug.LogWarning("[TutorialScript]Not found finger widget's parents " + name);
				return null;
			}
		}

		if (go == null)
			return null;

		return go.transform;
	}

	/// <summary>
	/// The template is switched on only for the clone call and switched off again, so it never
	/// shows on screen itself.
	/// </summary>
	protected GameObject CreateFingerInst()
	{
		FingerAllContainer.gameObject.SetActive(true);
		GameObject inst = UtilFunctions.MakeClone(FingerAllContainer.gameObject, false);
		FingerAllContainer.gameObject.SetActive(false);

		return inst;
	}

	/// <summary>
	/// Captures the live finger's local position, scale, rounded box bounds, speech arrow and
	/// parent path as a string for tutorial data, creating a finger first if none exists. The
	/// speech type is the first active arrow in the order checked below, or empty if none is
	/// active.
	/// </summary>
	public string CopyTutorialStats()
	{
		// Data Generation
		ScreenCaptureInfo info = new ScreenCaptureInfo();
		if (oldFingerContainer == null)
		{
			oldFingerContainer = CreateFingerInst();
		}

		info.fingerContainerX = oldFingerContainer.transform.localPosition.x;
		info.fingerContainerY = oldFingerContainer.transform.localPosition.y;
		info.fingerContainerZ = oldFingerContainer.transform.localPosition.z;
		info.fingerContainerSX = oldFingerContainer.transform.localScale.x;
		info.fingerContainerSY = oldFingerContainer.transform.localScale.y;
		info.fingerContainerSZ = oldFingerContainer.transform.localScale.z;

		TutorialFingerContainerScript tutorialFingerContainerScript = oldFingerContainer.GetComponent<TutorialFingerContainerScript>();
		info.bShowRoundedBox = tutorialFingerContainerScript.roundedBox.gameObject.activeSelf;
		info.roundBoxWidth = tutorialFingerContainerScript.roundedBox.width;
		info.roundBoxHeight = tutorialFingerContainerScript.roundedBox.height;
		info.roundBoxX = tutorialFingerContainerScript.roundedBox.transform.localPosition.x;
		info.roundBoxY = tutorialFingerContainerScript.roundedBox.transform.localPosition.y;

		if (tutorialFingerContainerScript.FingerSpeechUp.activeSelf)
		{
			info.fingerSpeechType = "UP";
		} else
		if (tutorialFingerContainerScript.FingerSpeechUpLeft.activeSelf)
		{
			info.fingerSpeechType = "UP_LEFT";
		} else
		if (tutorialFingerContainerScript.FingerSpeechUpRight.activeSelf)
		{
			info.fingerSpeechType = "UP_RIGHT";
		} else
		if (tutorialFingerContainerScript.FingerSpeechMiddleLeft.activeSelf)
		{
			info.fingerSpeechType = "MID_LEFT";
		} else
		if (tutorialFingerContainerScript.FingerSpeechMiddleRight.activeSelf)
		{
			info.fingerSpeechType = "MID_RIGHT";
		} else
		if (tutorialFingerContainerScript.FingerSpeechBottom.activeSelf)
		{
			info.fingerSpeechType = "BOT";
		} else
		if (tutorialFingerContainerScript.FingerSpeechBottomLeft.activeSelf)
		{
			info.fingerSpeechType = "BOT_LEFT";
		} else
		if (tutorialFingerContainerScript.FingerSpeechBottomRight.activeSelf)
		{
			info.fingerSpeechType = "BOT_RIGHT";
		} else
		{
			info.fingerSpeechType = string.Empty;
		}

		info.roundBoxParentPath = BuildPath(oldFingerContainer.transform.parent);
		
		string ret = LitJson.JsonMapper.ToJson(info);
		// Every comma becomes '|' so the stored string has no commas; RestoreTutorialStats swaps
		// every '|' back, so a '|' inside an object name would not survive the round trip.
		ret = ret.Replace(",", "|");

		return ret;
	}
	
	/// <summary>
	/// Rebuilds the finger highlight for a row from its ScreenData. An empty ScreenData gives a
	/// default info: zero position and scale, box hidden, no speech arrow and an empty path, which
	/// lands under fingerDefaultParent. The new layout becomes screenInfo, which Update then
	/// enforces.
	/// </summary>
	public void RestoreTutorialStats(TutorialData data)
	{
		OnOffContainer.SetActive(true);

		ScreenCaptureInfo info = null;
		if (string.IsNullOrEmpty(data.ScreenData) == false)
		{
			string json = data.ScreenData.Replace('|', ',');
			info = LitJson.JsonMapper.ToObject<ScreenCaptureInfo>(json);
		}
		else
		{
			info = new ScreenCaptureInfo();
		}

		// RoundedBox
		if (oldFingerContainer != null)
		{
			// Destroy is deferred to the end of the frame, and the reference is replaced right
			// after with a fresh clone.
			Destroy(oldFingerContainer);
		}

		GameObject fingerInst = CreateFingerInst();
		oldFingerContainer = fingerInst;

		TutorialFingerContainerScript tutorialFingerContainerScript = fingerInst.GetComponent<TutorialFingerContainerScript>();
		// Apply bShowRoundedBox, roundBoxWidth, roundBoxHeight
		tutorialFingerContainerScript.roundedBox.gameObject.SetActive(info.bShowRoundedBox);
		tutorialFingerContainerScript.roundedBox.width = info.roundBoxWidth;
		tutorialFingerContainerScript.roundedBox.height = info.roundBoxHeight;

		// The parent is set before UpdateFingerPos runs because the stored position and scale are
		// local to that parent.
		fingerInst.transform.parent = ParsePath(info.roundBoxParentPath);
		if (fingerInst.transform.parent == null)
		{
			fingerInst.transform.parent = fingerDefaultParent.transform;
		}

		UpdateFingerPos(info);


		// check object reference
		UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(fingerInst);
		if (scrollView != null)
		{
			// 타겟 오브젝트가 Scroll View 안에 있으면 Drag Scroll View의 위치를 파악 할 수 없어 Tutorial이 위치를 제대로 잡을 수 없음.
			fingerInst.transform.parent = fingerDefaultParent.transform;
			// The recorded path must be changed too, or Update's dynamic parenting would move the
			// finger back into the scroll view on the next frame.
			info.roundBoxParentPath = BuildPath(fingerInst.transform.parent);
		}

		fingerInst.name = "FingerInst";

		// default
		tutorialFingerContainerScript.FingerSpeechUp.SetActive(false);
		tutorialFingerContainerScript.FingerSpeechUpLeft.SetActive(false);
		tutorialFingerContainerScript.FingerSpeechUpRight.SetActive(false);
		tutorialFingerContainerScript.FingerSpeechMiddleLeft.SetActive(false);
		tutorialFingerContainerScript.FingerSpeechMiddleRight.SetActive(false);
		tutorialFingerContainerScript.FingerSpeechBottom.SetActive(false);
		tutorialFingerContainerScript.FingerSpeechBottomLeft.SetActive(false);
		tutorialFingerContainerScript.FingerSpeechBottomRight.SetActive(false);

		GameObject fingerSpeechContainer = null;
		switch (info.fingerSpeechType)
		{
		case "UP":
			fingerSpeechContainer = tutorialFingerContainerScript.FingerSpeechUp;
			break;
		case "UP_LEFT":
			fingerSpeechContainer = tutorialFingerContainerScript.FingerSpeechUpLeft;
			break;
		case "UP_RIGHT":
			fingerSpeechContainer = tutorialFingerContainerScript.FingerSpeechUpRight;
			break;
		case "MID_LEFT":
			fingerSpeechContainer = tutorialFingerContainerScript.FingerSpeechMiddleLeft;
			break;
		case "MID_RIGHT":
			fingerSpeechContainer = tutorialFingerContainerScript.FingerSpeechMiddleRight;
			break;
		case "BOT":
			fingerSpeechContainer = tutorialFingerContainerScript.FingerSpeechBottom;
			break;
		case "BOT_LEFT":
			fingerSpeechContainer = tutorialFingerContainerScript.FingerSpeechBottomLeft;
			break;
		case "BOT_RIGHT":
			fingerSpeechContainer = tutorialFingerContainerScript.FingerSpeechBottomRight;
			break;
		default:
			fingerSpeechContainer = null;
			break;
		}

		if (fingerSpeechContainer != null)
		{
			fingerSpeechContainer.SetActive(true);
			GameObject fingerSpeech = UtilFunctions.FindChild(fingerSpeechContainer, "FingerSpeech", true);
			GameObject fingerSpeechLabel = UtilFunctions.FindChild(fingerSpeechContainer, "Speech", true);

			// An arrow with no HAND_TALK text keeps its container on but hides the bubble inside
			// it.
			if (string.IsNullOrEmpty(data.HAND_TALK) == true)
			{
				fingerSpeech.gameObject.SetActive(false);
			}
			else
			{
				fingerSpeech.gameObject.SetActive(true);
				fingerSpeechLabel.GetComponent<UILabel>().text = data.HAND_TALK;
			}
		}
		screenInfo = info;
	}

	/// <summary>
	/// Reparents the live finger and records the new path, so Update keeps it there instead of
	/// pulling it back; a null target or missing finger does nothing.
	/// </summary>
	public void MoveFingerRoundToObject(GameObject go)
	{
		if (go != null && oldFingerContainer != null)
		{
			oldFingerContainer.transform.parent = go.transform;
			screenInfo.roundBoxParentPath = BuildPath(oldFingerContainer.transform.parent);
		}
	}

	/// <summary>
	/// Copies the widget's size onto the rounded box; screenInfo is not updated, so a later
	/// RestoreTutorialStats uses the stored size again.
	/// </summary>
	public void FixFingerRoundSize(UIWidget go)
	{
		if (go != null && oldFingerContainer != null)
		{
			TutorialFingerContainerScript script = oldFingerContainer.GetComponent<TutorialFingerContainerScript>();
			script.roundedBox.width = go.width;
			script.roundedBox.height = go.height;
		}
	}

	/// <summary>
	/// Applies the stored local position and scale to the finger and the stored X/Y to the rounded
	/// box; the box's Z is kept. The values are stored as doubles and cast to float here.
	/// </summary>
	private void UpdateFingerPos(ScreenCaptureInfo info)
	{
		if (info != null && oldFingerContainer != null)
		{
			TutorialFingerContainerScript tutorialFingerContainerScript = oldFingerContainer.GetComponent<TutorialFingerContainerScript>();

			Vector3 pos;
			pos.x = (float)info.fingerContainerX;
			pos.y = (float)info.fingerContainerY;
			pos.z = (float)info.fingerContainerZ;

			Vector3 scale;
			scale.x = (float)info.fingerContainerSX;
			scale.y = (float)info.fingerContainerSY;
			scale.z = (float)info.fingerContainerSZ;

			oldFingerContainer.transform.localPosition = pos;
			oldFingerContainer.transform.localScale = scale;

			Vector3 roundBoxPos = tutorialFingerContainerScript.roundedBox.transform.localPosition;
			roundBoxPos.x = (float)info.roundBoxX;
			roundBoxPos.y = (float)info.roundBoxY;
			tutorialFingerContainerScript.roundedBox.transform.localPosition = roundBoxPos;
		}
	}

	/// <summary>
	/// The single live finger clone; RestoreTutorialStats replaces it each row.
	/// </summary>
	protected GameObject oldFingerContainer;
	protected ScreenCaptureInfo screenInfo;
	/// <summary>
	/// Row staged by OnNext and consumed by the next Update; while it is non-null, OnNext ignores
	/// calls.
	/// </summary>
	TutorialData currentData = null;
	/// <summary>
	/// Set when InvokeNimueHide has run and cleared when a fade-out starts; RealSetTutorial uses it
	/// to decide whether to replay the show tweens.
	/// </summary>
	bool bNimueHided = false;

	/// <summary>
	/// Layout record mapped to and from JSON by LitJson, so the field names are the JSON keys in
	/// stored ScreenData.
	/// </summary>
	protected class ScreenCaptureInfo
	{
		public bool bShowRoundedBox;
		// Finger Position
		public double fingerContainerX;
		public double fingerContainerY;
		public double fingerContainerZ;
		// Finger Scale
		public double fingerContainerSX;
		public double fingerContainerSY;
		public double fingerContainerSZ;
		// RoundedBox Position
		public double roundBoxX;
		public double roundBoxY;
		// RoundedBox Bounds
		public int roundBoxWidth;
		public int roundBoxHeight;
		// Speech Position
		public string fingerSpeechType;
		// Path to RoundedBox
		public string roundBoxParentPath;
	}

	/// <summary>
	/// Each frame first applies any staged row, then re-attaches the finger to its recorded parent,
	/// then switches the back pane to match the rounded box flag.
	/// </summary>
	void Update()
	{
		RealSetTutorial();

		#region Dynamic Parenting

		if (oldFingerContainer != null && screenInfo != null)
		{
			string nowParent = BuildPath(oldFingerContainer.transform.parent);

			// When the live parent path differs from the recorded one, the finger is re-attached
			// once the recorded path resolves again, and its local layout is reapplied because the
			// local values are relative to the new parent; if the path does not resolve, the
			// finger stays where it is.
			if (nowParent != screenInfo.roundBoxParentPath)
			{
				Transform newParent = ParsePath(screenInfo.roundBoxParentPath);
				if (newParent != null)
				{
					oldFingerContainer.transform.parent = newParent;
					UpdateFingerPos(screenInfo);
				}
			}
		}

		#endregion

		#region Dynamic Hide/unhide
		if (screenInfo != null)
		{
			// The back pane shows only when no rounded box is highlighted.
			if (screenInfo.bShowRoundedBox == true)
			{
				IntroSpeechBackPane.SetActive(false);
			}
			else
			{
				IntroSpeechBackPane.SetActive(true);
			}
		}
		#endregion
	}

	/// <summary>
	/// Selects the sequence for Condition; an unknown condition does nothing. A nonzero ID sets the
	/// offset to that row's index, or to Count if no row has it, in which case the next DoTutorial
	/// drops the sequence; nothing then shows until DoTutorial gets the matching trigger. ID 0
	/// starts at row 0 at once, using the first row's own trigger.
	/// </summary>
	public void ApplyTutorial(string Condition, int ID)
	{
		Dictionary<string, List<TutorialData>> tutorialData = GameDataTable.Instance().GetTutorialData();
		if (tutorialData.ContainsKey(Condition))
		{
			currentTutorials = tutorialData[Condition];
			tutorial_offset = 0;

			if (ID != 0)
			{
				foreach (TutorialData row in currentTutorials)
				{
					if (row.ID == ID)
						break;
					
					tutorial_offset++;
				}
			}
			if (ID == 0)
			{
				bNoTutorial = false;
				DoTutorial(currentTutorials.First().TriggerEvent);
			}
		}
	}

	public void Start()
	{
		
	}
	
	/// <summary>
	/// Destroys the running overlay, clears the static cursor and sets a PlayerPrefs flag that the
	/// arena check at the end of CheckCondition reads, so that tutorial is not offered again.
	/// </summary>
	public static void ForceStopArenaTutorial()
	{
		GameObject go = GameObject.Find("Tutorial");
		if (go != null)
		{
			TutorialScript tutorialScript = go.GetComponent<TutorialScript>();
			if (tutorialScript)
			{
				tutorialScript.DoBehavior("DESTROY", string.Empty);
				
				// Reset Script Too!
				currentTutorials = null;
				currentTutorialCondition = string.Empty;
				tutorial_offset = 0;
				
				PlayerPrefsScript.SetInt("FORCE_STOP_ARENA_TUTORIAL", 1);
			}
		}
	}

	/// <summary>
	/// Condition of the most recently started row, set in DoTutorial and cleared by resets.
	/// </summary>
	public static string currentTutorialCondition = string.Empty;
	/// <summary>
	/// Trigger names are compared case-insensitively. With no sequence selected, the first
	/// dictionary entry whose condition holds and whose first row has this trigger is chosen. A row
	/// runs only if its trigger equals this event, so events that arrive out of order are ignored
	/// and do not advance the sequence.
	/// </summary>
	public static void DoTutorial(string eventTrigger)
	{
		if (bNoTutorial)
			return;
		
		if (currentTutorials == null)
		{
			Dictionary<string, List<TutorialData>> tutorialData = GameDataTable.Instance().GetTutorialData();
			foreach (var rows in tutorialData)
			{
				if (CheckCondition(rows.Key) && rows.Value.First().TriggerEvent.ToLower() == eventTrigger.ToLower())
				{
					currentTutorials = rows.Value;
					tutorial_offset = 0;
					break;
				}
			}
		}

		if (currentTutorials == null)
			return;
		// E.g. Count 3 with offset 3 means the sequence is finished; it is dropped and nothing is
		// shown.
		if (currentTutorials.Count <= tutorial_offset)
		{
			currentTutorials = null;
			return;
		}

		TutorialData rowData = currentTutorials[tutorial_offset];
		if (rowData.TriggerEvent.ToLower() == eventTrigger.ToLower())
		{
			// The overlay is located by its object name, so the clone must keep the name
			// "Tutorial"; its start position depends on whether a battle is running.
			GameObject go = GameObject.Find("Tutorial");
			if (go == null)
			{
				// 처음 튜토리얼 실행
				GameObject tutorialSource = UtilFunctions.GetPrefabLoadManager().GetPrefab("Tutorial");
				go = UtilFunctions.MakeClone(tutorialSource, false);
				go.name = "Tutorial";
				if (UtilFunctions.GetBattleScript() != null)
				{
					go.transform.position = new Vector3(-51.0f, 0.0f, 0.0f);
				}
				else
				{
					go.transform.position = new Vector3(0.01384735f, -0.002738953f, 0);
				}
			}

			currentTutorialCondition = rowData.Condition;
			TutorialScript tutorialScript = go.GetComponent<TutorialScript>();

			// OnNext only stages the row; it is drawn on this object's next Update.
			tutorialScript.OnNext();
		}
	}

	/// <summary>
	/// Returns whether a named tutorial may start; unknown names return false. Tutor_1 and Tutor_2
	/// read userinfo fields directly, so userinfo must be non-null for them.
	/// </summary>
	public static bool CheckCondition(string condition)
	{
		UserInfo userInfo = UserDataManager.Instance().userinfo;

		switch(condition)
		{
		case "Tutor_1":
			{
				StageInfo chapterAdventureHelloB = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 1, DUNGEON_DIFFICULTY.EASY);
				// Tutor_1 and Tutor_2 differ only in the roster size: 2 characters for Tutor_1 and
				// 3 for Tutor_2, both at level 1 with 0 exp and with stage 1-1 present but not
				// cleared.
				if (chapterAdventureHelloB != null && chapterAdventureHelloB.clear == false &&
				    userInfo.level == 1 && userInfo.exp == 0 &&
				    UserDataManager.Instance().charInfo.Count == 2)
				{
					return true;
				}
			}
			return false;
		case "Tutor_2":
			{
				StageInfo chapterAdventureHelloA = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 1, DUNGEON_DIFFICULTY.EASY);
				if (chapterAdventureHelloA != null && chapterAdventureHelloA.clear == false &&
				    userInfo.level == 1 && userInfo.exp == 0 &&
				    UserDataManager.Instance().charInfo.Count == 3)
				{
					return true;
				}
			}
			return false;
		// Holds only with stage 1-3 present and uncleared and exactly six characters, one of them
		// with vnum 802400 and two with vnum 803500; e.g. five characters fails even if the vnum
		// counts match.
		case "Tutor_3":
		case "Tutor_4":
			{
				StageInfo chapterAdventureHelloHello = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 3, DUNGEON_DIFFICULTY.EASY);
				if (chapterAdventureHelloHello != null && chapterAdventureHelloHello.clear == false)
				{
					int Count = 0;
					int halfBornFairy = 0;
					int bySmartPhone = 0;
					foreach (KeyValuePair<long, CharacterInformation> data in UserDataManager.Instance().charInfo)
					{
						if (data.Value.vnum == 802400)
							halfBornFairy++;
						if (data.Value.vnum == 803500)
							bySmartPhone++;

						Count++;
					}

					return halfBornFairy == 1 && bySmartPhone == 2 && Count == 6;
				}
			}
			return false;
		// Holds while the basic tutorial is unfinished, at least one item exists, no item has a
		// nonzero equip_char_id, and stage 1-5 is present and uncleared.
		case "Tutor_5":
		case "Tutor_6":
			{
				// 기본 튜토리얼을 완료했다면, 아래 튜토리얼을 실행하지 않음.
				if (TutorialScript.IsInTutorials == false)
					return false;

				StageInfo chapterAdventureHelloZ = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 5, DUNGEON_DIFFICULTY.EASY);
				Dictionary<long, NewItemInformation> equipItems = UserDataManager.Instance().ITEMS;
				if (equipItems != null && equipItems.Count > 0)
				{
					bool bEquiped = false;
					foreach (KeyValuePair<long, NewItemInformation> data in equipItems)
					{
						if (data.Value.equip_char_id != 0)
						{
							bEquiped = true;
							break;
						}
					}

					if (chapterAdventureHelloZ != null && chapterAdventureHelloZ.clear == false
					    && bEquiped == false
					    )
						return true;
				}
			}
			return false;
		case "Tutor_7":
		case "Tutor_8":
			// Tutor_7 and Tutor_8 leave the switch and use the arena check below; every other case
			// returns inside the switch.
			break;
		// These flags are written by the "SAW" behavior; e.g. value "soul" stores SAW_SOUL = 1,
		// after which Tutor_9 is false.
		case "Tutor_9":
			return PlayerPrefsScript.GetInt("SAW_SOUL", 0) == 0;
		case "Tutor_11":
			return PlayerPrefsScript.GetInt("SAW_GOLDENCAT", 0) == 0;
		case "Tutor_12":
			return PlayerPrefsScript.GetInt("SAW_PROP", 0) == 0;
		case "Tutor_13":
			return PlayerPrefsScript.GetInt("SAW_GUERILLA", 0) == 0;
		case "Tutor_14":
			return PlayerPrefsScript.GetInt("SAW_EXAM", 0) == 0;
		// Holds only during a golden cat battle and only until the appear flag is stored.
		case "Tutor_10":
			int sawGoldenCatAppear = PlayerPrefsScript.GetInt("SAW_GOLDENCAT_APPEAR", 0);
			if (sawGoldenCatAppear == 1)
				return false;
			Battle battle = UtilFunctions.GetBattleScript();
			if (battle != null && battle.GoldenCatMode == true)
			{
				return true;
			}
			return false;
		case "Tutor_01":
			Battle battle01 = UtilFunctions.GetBattleScript();
			if (battle01 != null && battle01.BATTLE_INFO.Act == 0 && battle01.BATTLE_INFO.Stage == 1 && Battle.Zone == 1)
				return true;
			return false;
		case "Tutor_02":
			StageInfo chapterAdventureEasyZ = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 4, DUNGEON_DIFFICULTY.EASY);
			if (chapterAdventureEasyZ != null && chapterAdventureEasyZ.clear == false)
				return true;
			return false;
		default:
			return false;
		}
		
		// Holds while stage 3-1 is present and uncleared, the arena defence party is missing or
		// its first entry has leader -1, and ForceStopArenaTutorial has not set its flag.
		StageInfo chapterAdventureEasyF = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 3, 1, DUNGEON_DIFFICULTY.EASY);
		if (chapterAdventureEasyF != null && chapterAdventureEasyF.clear == false)
		{
			Dictionary<int, Party> defensePartyInfo = null;
			UserDataManager.Instance().partyInfo.TryGetValue(PARTY_TYPE.ARENA_DEFENCE, out defensePartyInfo);
			if (defensePartyInfo == null || defensePartyInfo.First().Value.leader == -1)
			{
				int stop = PlayerPrefsScript.GetInt("FORCE_STOP_ARENA_TUTORIAL", 0);
				
				if (stop == 0)
					return true;
			}
		}
	
		return false;
	}

	protected void SetTutorial(TutorialData data)
	{
		currentData = data;
	}

	/// <summary>
	/// Called directly or after a delay by name through Invoke, so the name string in Invoke and
	/// CancelInvoke must match this method.
	/// </summary>
	protected void InvokeNimueHide()
	{
		NimueCamera.SetActive(false);
		NimueSpeechContainer.SetActive(false);
		NimueSpeechRightContainer.SetActive(false);
		IntroSpeechContainer.SetActive(false);
		bNimueHided = true;
	}

	/// <summary>
	/// Applies a staged row in a fixed order: guide speech, finger layout, banner, touch button,
	/// offset advance, behavior, then auto-advance. NimueType "RIGHT" or "LEFT" picks a portrait
	/// side, and any other value uses the intro bubble with no portrait.
	/// </summary>
	protected void RealSetTutorial()
	{
		if (currentData != null)
		{
			OnOffContainer.SetActive(true);

			if (string.IsNullOrEmpty(currentData.Description_Nimue) == false)
			{
				GameObject speaker = NimueObject;
				GameObject speakerSpeech = NimueSpeechContainer;
				UILabel speechLabel = NimueSpeech_Label;

				if (currentData.NimueType == "RIGHT")
				{
					speaker = NimueObjectRight;
					speakerSpeech = NimueSpeechRightContainer;
					speechLabel = NimueSpeechRight_Label;
					NimueObject.SetActive(false);
					NimueSpeechContainer.SetActive(false);
				}
				else if (currentData.NimueType == "LEFT")
				{
					NimueObjectRight.SetActive(false);
					NimueSpeechRightContainer.SetActive(false);
				}
				else
				{
					speaker = null;
					NimueObjectRight.SetActive(false);
					NimueSpeechRightContainer.SetActive(false);
					NimueObject.SetActive(false);
					NimueSpeechContainer.SetActive(false);
					speakerSpeech = IntroSpeechContainer;
					speechLabel = IntroSpeech_Label;
				}

				// Read before the camera is switched on. The show tweens replay unless the camera
				// was already on and bNimueHided is still set from an earlier hide. CancelInvoke
				// drops a delayed hide left over from a fade-out, so it cannot switch the guide
				// off right after it is shown.
				bool tutorialActive = NimueCamera.activeSelf;
				// 말풍선 Copy
				if (speaker != null)
				{
					speaker.SetActive(true);
				}
				speakerSpeech.SetActive(true);
				speechLabel.text = currentData.NIMUE_TALK;

				NimueCamera.SetActive(true);
				if (tutorialActive == false || bNimueHided == false)
				{
					CancelInvoke("InvokeNimueHide");

					UITweener tw = speakerSpeech.GetComponent<UITweener>();
					if(tw)
						tw.PlayForward();

					if (speaker != null)
					{
						UITweener tw2 = speaker.GetComponent<UITweener>();
						if (tw2)
							tw2.PlayForward();
					}
				}
			}
			else
			{
				// A row with no guide text fades out the visible speech and portraits when the
				// camera is on and the intro bubble is off; otherwise the guide is hidden at once.
				bool tutorialActive = NimueCamera.activeSelf;
				if (tutorialActive && !IntroSpeechContainer.activeSelf)
				{
					bool anim_played = false;
					UITweener tw = NimueSpeechContainer.GetComponent<UITweener>();
					if (tw)
					{
						tw.PlayReverse();
						anim_played = true;
					}
					tw = NimueSpeechRightContainer.GetComponent<UITweener>();
					if (tw)
					{
						tw.PlayReverse();
						anim_played = true;
					} 

					UITweener tw2 = NimueObject.GetComponent<UITweener>();
					if (tw2)
					{
						tw2.PlayReverse();
						anim_played = true;
					}

					UITweener tw2Right = NimueObjectRight.GetComponent<UITweener>();
					if (tw2Right)
					{
						tw2Right.PlayReverse();
						anim_played = true;
						tw2 = tw2Right;
					}

					bNimueHided = false;
					// 좀 느리지만, 애니메이션 끝난 후 카메라를 사라지게 한다.
					if (anim_played)
					{
						// The delay uses the right-side guide's tweener duration, else the left
						// guide's, else the speech container's.
						Invoke("InvokeNimueHide", tw2 ? tw2.duration : (tw ? tw.duration : 0f));
					}
					else 
					{
						InvokeNimueHide();
					}
				}
				else
				{
					InvokeNimueHide();
				}
			}

			// The finger layout is rebuilt for every row, including rows with no ScreenData, which
			// fall back to the default layout.
			RestoreTutorialStats(currentData);

			if (string.IsNullOrEmpty(currentData.Description_Banner) == false)
			{
				BannerLabel.gameObject.SetActive(true);
				BannerLabel.text = currentData.BANNER;
				TutorUICamera.SetActive(true);
			}
			else
			{
				BannerLabel.gameObject.SetActive(false);
			}

			// The full-screen next button is hidden for rows whose TouchType is "zone", compared
			// case-insensitively.
			nextTouch.gameObject.SetActive(currentData.TouchType.ToLower() != "zone");

			// Advanced before DoBehavior and the auto-advance, so OnNext reads the following row;
			// a "DESTROY" behavior here tears down this object.
			tutorial_offset++;
			DoBehavior(currentData.Behavior, currentData.BehaviorValue);
			// currentData must be cleared before OnNext, since OnNext returns early while a row is
			// pending; the next row is then applied on the following frame.
			if (currentData.AutoNext == true)
			{
				currentData = null;
				OnNext();
			}
			else
			{
				currentData = null;
			}
		}
	}

	/// <summary>
	/// A second call before Update applies the pending row does nothing. Each staged row's ID is
	/// written to the log. Staging the last row drops the sequence, so the next call takes the
	/// branch that switches the overlay and camera off.
	/// </summary>
	public void OnNext()
	{
		if (currentData != null)
			return;

		if (currentTutorials != null && tutorial_offset < currentTutorials.Count)
		{
			var row = currentTutorials[tutorial_offset];

			SetTutorial(row);

			UserDataManager.Instance().WriteLog(row.ID.ToString(), "Tutorial");

			if (currentTutorials[tutorial_offset] == currentTutorials.Last())
			{
				currentTutorials = null;
			}
		}
		else if (currentTutorials == null)
		{
			OnOffContainer.SetActive(false);
			NimueCamera.SetActive(false);
		}
	}
	
	/// <summary>
	/// Shows the clip container with its "BG" child always on, the child whose name matches
	/// clip_name case-insensitively also on, and every other child off.
	/// </summary>
	protected void OpenClip(string clip_name)
	{	
		TutorialClipContainer.SetActive(true);
		int count = TutorialClipContainer.transform.childCount;
		for (int i = 0; i < count; i++)
		{
			Transform child = TutorialClipContainer.transform.GetChild(i);
			if (child.gameObject.name == "BG")
				child.gameObject.SetActive(true);
			else if (child.name.ToUpper() == clip_name.ToUpper())
				child.gameObject.SetActive(true);
			else
				child.gameObject.SetActive(false);
		}

		TutorUICamera.SetActive(true);
	}

	public enum EVENT
	{
		EVENT_SUMMON_POPUP_OPEN,
		EVENT_SUMMON_POPUP_OK,
		EVENT_SUMMON_HERO_BACK,
		EVENT_HERO_INV_ENHANCE_OPEN,
		EVENT_HERO_INV_ENHANCE_ADD_MATERIAL,
		EVENT_HERO_INV_ENHANCE_NOTICE,
		EVENT_HERO_INV_ENHACE_COMPLETE,
		EVENT_HERO_INV_PROMOTE_OPEN,
		EVENT_HERO_INV_PROMOTE_ADD_MATERIAL,
		EVENT_HERO_INV_PROMOTE_NOTICE,
		EVENT_HERO_INV_PROMOTE_COMPLETE,

		EVENT_ITEM_INV_OPEN,
		EVENT_ITEM_INV_CLOSE,
		EVENT_ITEM_INV_SETMENU_BUTTON,
		EVENT_ITEM_INV_SET_BUTTON,
		EVENT_ITEM_INV_SELECT_ITEM,
		EVENT_ITEM_INV_EQUIP,
		EVENT_ITEM_INV_ENHANCE_MENU,
		EVENT_ITEM_INV_ADD_MATERIAL,
		EVENT_ITEM_INV_ENHANCE_CONFIRM_BUTTON,
		EVENT_ITEM_INV_ENHANCED,
		EVENT_ITEM_SELECT_EQUIP,

		EVENT_PARTY,
		EVENT_PARTY_REMOVE,
		EVENT_PARTY_LEADER_CHANGE,
		EVENT_PARTY_ADD,
		EVENT_PARTY_LEADER_BTN_ON,

		EVENT_BATTLE_ENTER,	//수정
		EVENT_BATTLE_PLAYERATTACK,
		EVENT_BATTLE_PLAYERMOVE,
		EVENT_BATTLE_RESULT,	//수정
		EVENT_BATTLE_REWARD_POPUP_OPEN,
		EVENT_BATTLE_REWARD_POPUP_CLOSE,

		EVENT_BATTLE_DO_SKILL,
		EVENT_BATTLE_SKILL_BUTTON,
		EVENT_BATTLE_SKILL_ATTACK_END,

		EVENT_LOBBY,
		EVENT_DUNGEON,
		EVENT_ADVENTURE,
		EVENT_SHOP_SUBMENU_OPEN,
		EVENT_SHOP_OPEN,

		EVENT_HERO_INV_OPEN,

		EVENT_BATTLEINFO,
		EVENT_ARENA,
		EVENT_ARENA_DECK,
		EVENT_SOUL,
		EVENT_GOLDENCAT,
		EVENT_GOLDENCAT_APPEAR,
		EVENT_PROP,
		EVENT_GUERILLA,
		EVENT_EXAM,

		EVENT_CHAPTER_REWARD_ALL_CLEAR,
		EVENT_CHAPTER_REWARD_RECEIVE_OPEN,
		EVENT_CHAPTER_REWARD_RECEIVE_CLOSE,

		EVENT_QUEST_SHORTCUT_OPEN,
		EVENT_QUEST_SHORTCUT_CLOSE,
		EVENT_QUEST_OPEN,
		EVENT_QUEST_REWARD_OPEN,
		EVENT_QUEST_REWARD_CLOSE,

		EVENT_BATTLE_START,
		EVENT_BOMB_SKILL_START,
		EVENT_BOMB_SKILL_BOMB,

		EVENT_INTRO_CAMERA_END,
	}

	/// <summary>
	/// Runs a row's side effect, matched case-insensitively; unknown behaviors do nothing. The
	/// battle is looked up once and may be null outside battles.
	/// </summary>
	protected void DoBehavior(string behavior, string behaviorValue)
	{
		Battle battle = UtilFunctions.GetBattleScript();
		switch (behavior.ToUpper())
		{
		case "HIDE_ALL":
			OnOffContainer.SetActive(false);
			break;
		case "DO_TUTORIAL_BATTLE":
		case "DO_BATTLE_START":
		case "DO_TUTORIAL_BATTLE_SET_GOBLINKING":
		case "DO_TUTORIAL_BATTLE_UNSET_GOBLINKING":
			// Forwards the original, not upper-cased, behavior string and its value to every
			// player and every monster.
			if (battle != null)
			{
				foreach (var player in battle.Players)
				{
					PlayerController playerController = player.GetComponent<PlayerController>();
					playerController.OnTutorialControl(behavior, behaviorValue);
				}
				foreach (var player in battle.Monsters)
				{
					PlayerController playerController = player.GetComponent<PlayerController>();
					playerController.OnTutorialControl(behavior, behaviorValue);
				}
			}
			break;
		case "SHOW_CLIP":
			OpenClip(behaviorValue);
			break;
		case "HIDE_CLIP":
			TutorialClipContainer.SetActive(false);
			break;
		case "SHOWHEROCURSOR_0":
		case "SHOWHEROCURSOR_1":
		case "SHOWHEROCURSOR_2":
		case "SHOWHEROCURSOR_101":
		case "SHOWHEROCURSOR_102":
		case "SHOWHEROCURSOR_103":
			// The position comes from the behavior name itself: below 100 it is a player
			// PLACE_INDEX, and 100 or more is a monster PLACE_INDEX after subtracting 100; e.g.
			// SHOWHEROCURSOR_102 marks the monster at index 2. Every matching unit gets its own
			// cursor at its local origin.
			string[] tokens = behavior.Split('_');
			int ArgumentHeroPos = int.Parse(tokens[1]);

			foreach (var player in battle.Players)
			{
				PlayerController playerController = player.GetComponent<PlayerController>();
				if (playerController.characterInfo.PLACE_INDEX == ArgumentHeroPos)
				{
					GameObject flag = UtilFunctions.MakeClone(TutorialHeroCursor, false);
					flag.name = "TUTOR_HEROCURSOR";
					flag.SetActive(true);
					flag.transform.parent = player.transform;
					flag.transform.localPosition = new Vector3(0, 0, 0);
				}
			}
			foreach (var player in battle.Monsters)
			{
				PlayerController playerController = player.GetComponent<PlayerController>();
				if (playerController.characterInfo.PLACE_INDEX == ArgumentHeroPos - 100)
				{
					GameObject flag = UtilFunctions.MakeClone(TutorialHeroCursor, false);
					flag.name = "TUTOR_HEROCURSOR";
					flag.SetActive(true);
					flag.transform.parent = player.transform;
					flag.transform.localPosition = new Vector3(0, 0, 0);
				}
			}
			break;
		case "HIDEHEROCURSOR":
			// Cursors are found by the "TutorialObject" tag and then filtered by name, so drag
			// cursors with the same tag are left alone.
			GameObject[] gos = GameObject.FindGameObjectsWithTag("TutorialObject");
			if (gos != null)
			{
				foreach (var go in gos)
				{
					if (go.name == "TUTOR_HEROCURSOR")
					{
						Destroy(go);
					}
				}
			}
			break;
		case "SHOWHERODRAG":
			// The value is "source_target" using the same 100 offset for monsters; e.g. "1_101"
			// drags from player 1 to monster 1. A value without exactly two tokens skips the
			// cursor, and when several units match, the last one found is used.
			string[] tokens2 = behaviorValue.Split('_');
			if (tokens2.Length != 2)
				break;
			int source_pos = int.Parse(tokens2[0]);
			int target_pos = int.Parse(tokens2[1]);
					
			GameObject source = null;
			GameObject target = null;
			foreach (var player in battle.Players)
			{
				PlayerController playerController = player.GetComponent<PlayerController>();
				if (playerController.characterInfo.PLACE_INDEX == source_pos)
					source = player;
				if (playerController.characterInfo.PLACE_INDEX == target_pos)
					target = player;
			}
			foreach (var player in battle.Monsters)
			{
				PlayerController playerController = player.GetComponent<PlayerController>();
				if (playerController.characterInfo.PLACE_INDEX == source_pos - 100)
					source = player;
				if (playerController.characterInfo.PLACE_INDEX == target_pos - 100)
					target = player;
			}
			
			GameObject drag_go = UtilFunctions.MakeClone(TutorialDragCursor, false);
			drag_go.name = "TUTOR_DRAGCURSOR";
			drag_go.SetActive(true);
			drag_go.GetComponent<TutorialDragTarget>().Initialize(source, target);
			break;
		case "HIDEHERODRAG":
			GameObject[] gos2 = GameObject.FindGameObjectsWithTag("TutorialObject");
			if (gos2 != null)
			{
				foreach (var go in gos2)
				{
					if (go.name == "TUTOR_DRAGCURSOR")
					{
						// Drag cursors are told to remove themselves through the SetDestroy
						// message instead of being destroyed here.
						go.SendMessage("SetDestroy");
					}
				}
			}
			break;
		case "DO_TUTORIAL_BATTLE_ALLOW_MOVE":
		case "DO_TUTORIAL_BATTLE_ALLOW_ATTACK":
		case "DO_TUTORIAL_BATTLE_ALLOW_HEAL":
		case "DO_TUTORIAL_BATTLE_ALLOW_SKILL":
			if (battle != null)
			{
				int allowPosition = 0;
				// A value that is not an integer means every player; only players are affected,
				// never monsters.
				if (int.TryParse(behaviorValue, out allowPosition) == false)
				{
					allowPosition = -1;	// Allow all.
				}
				
				foreach (var player in battle.Players)
				{
					PlayerController playerController = player.GetComponent<PlayerController>();
					if (allowPosition == -1 || playerController.characterInfo.PLACE_INDEX == allowPosition)
					{
						playerController.OnTutorialControl(behavior, behaviorValue);
					}
				}
			}
			break;
		case "DO_TUTORIAL_BATTLE_PAUSE":
			Battle b2 = UtilFunctions.GetBattleScript();
			if (b2 != null)
			{
				b2.SendMessage("PauseGame");
			}
			break;
		case "DO_TUTORIAL_BATTLE_RESUME":
			Battle b3 = UtilFunctions.GetBattleScript();
			if (b3 != null)
			{
				b3.SendMessage("UnpauseGame");
			}
			break;
		case "FAKE_RARE_SCOLL":
			// Grants one rare scroll in local user data, only when the count is 0.
			if (UserDataManager.Instance().userSummonResourceInformation.rare_scroll == 0)
			{
				UserDataManager.Instance().userSummonResourceInformation.rare_scroll = 1;
				UserDataManager.Instance().userSummonResourceInformation.bScrollGet = true;
			}
			break;
		case "SAW":
			// Stores the flag CheckCondition reads; e.g. value "goldencat" sets SAW_GOLDENCAT to
			// 1, which turns Tutor_11 off.
			PlayerPrefsScript.SetInt("SAW_"+ behaviorValue.ToUpper(), 1);
			break;
		case "DESTROY":
			// The finger is moved under fingerDefaultParent and that path is recorded before this
			// object is deactivated and destroyed; then the prefab loaded in DoTutorial is
			// released.
			MoveFingerRoundToObject(fingerDefaultParent);
			gameObject.SetActive(false);
			Destroy(gameObject);
			UtilFunctions.GetPrefabLoadManager().Release("Tutorial");
			break;
		}
	}
}
