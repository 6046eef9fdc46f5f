/*
 * Static helpers shared by the game's UI and battle code. They find and cache scene singletons
 * (the UI root, the prefab load manager, the battle entry info), open popup assets by name through
 * PrefabLoadManager, map rewards and products to atlas sprite names and localized text, check
 * whether a dungeon can be entered, and store per-user timestamps in player prefs. Most popup
 * helpers call GetPrefabLoadManager, and helpers that parent a new panel call GetUIRoot, so both
 * lookups must succeed first. Cached objects live in static fields or in CHGlobalGO slots and
 * persist between calls. The stored-date helpers key their values by the current user's nfguid, so
 * userinfo must be set before they run.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

using System.Reflection;

using static GameDataTable;
using CSDataLibrary;

using LitJson;

/// <summary>
/// Holds no instance state: every field and method is static, and the only nested member is the
/// DateTimeStorageInfo type.
/// </summary>
public class UtilFunctions
{
	//==============================================================================
	//	Front-end Popup Assets
	//==============================================================================	
	// Use : UtilFunctions.xxAssetName >> UILoadManager.Open Template << Use
	public static string battleZoneAssetName       = "BattleZoneProgress";
	/// <summary>
	/// These names are the keys PrefabLoadManager uses to find, instantiate and release each popup.
	/// The Create/Get helpers pass them to GetAsset or GetPrefab, and ClearUtilAssets passes a
	/// subset to ClearObject. They are public and writable, so changing one at runtime changes
	/// which asset every later call loads.
	/// </summary>
	public static string crystalShopAssetName      = "CrystalShopPanel";
	public static string tooltipAssetName          = "TooltipBoxPanel";
	public static string skillInfoAssetName        = "SkillInfoPanel";
	public static string questCompleteAssetName    = "QuestCompletePanel";
	public static string battleEquipmentAssetName  = "BattleEquipment";
	public static string newbieAttendanceAssetName = "NewbieAttendancePanel";
	public static string attendanceAssetName       = "AttendancePanel";
	public static string rewardPopupAssetName      = "RewardPopup";
	public static string levelupRewardPanelAssetName = "LevelUpRewardPanel";
	
	public static string newNoticePanelAssetName = "NewNoticePanel";
	
    public static string levelupPanelAssetName = "LevelUpPanel";

	public static string season3PackageAssetName = "Season3PackagePurchasePopUpPanel";
	public static string eventPackageAssetName = "EventPackagePurchasePopUpPanel";
	public static string sequentialPackageAssetName = "SequentialPackagePurchasePopUpPanel";
	public static string starterPackageAssetName = "StarterPackagePurchasePopUpPanel";
	public static string equipmentPackageAssetName = "EquipmentPackagePurchasePopUpPanel";
	public static string eventPackageThreeAssetName = "EventPackageThreePurchasePopUpPanel";
	public static string costumePackageAssetName = "CostumePackagePurchasePopUpPanel";
	public static string attendancePackagePurchaseAssetName = "AttendancePackagePurchasePopUpPanel";
	public static string attendancePackageAssetName = "AttendancePackagePanel";

	public static string characterPackagePurchaseAssetName = "CharacterPackagePurchasePopup";
	
	public static string webviewAssetName          = "WebViewCamera";
	
	/// <summary>
	/// CreateHelp renames the fetched help instance to this same string, so the object's name in
	/// the hierarchy matches its asset key.
	/// </summary>
	public static string helpInventoryAssetName         = "Help_INVENTORY";		// 인벤토리 도움말
	public static string helpGuildRaidEsayAssetName		= "Help_GUILD_RAID_EASY";
	public static string helpGuildRaidHardAssetName		= "Help_GUILD_RAID_HARD";

	public static string helpWorldBossAssetName			= "Help_WORLDBOSS";
	/// <summary>
	/// CreateCheatManager also renames its instance to this value.
	/// </summary>
	public static string CheatManagerAssetName = "CheatManager";
	
	public static string FestivalAssetName = "FestivalPanel";

	public static string helpExamTowerHardAssetName = "Help_EXAMHARD";

	public static string HotTimeBuffPanelAssetName 	= "hottimeBuffApply";
	
	public static string BingoPanelAssetName		= "EventBingoPanel";
	public static string EventCompletePanelAssetName = "EventCompletePanel";
	
	/// <summary>
	/// CHGlobalGO slot under which GetUIRoot caches the root object it finds.
	/// </summary>
	private static string uiroot_key = "UI Root";
	
	//==============================================================================	
	//	Variables
	//==============================================================================	
	private static GameObject prefabLoadManager = null;	
	/// <summary>
	/// Receives the prefab that GetLoadingProgress loads from Resources. It is reloaded on every
	/// call, so it serves only as a reference to that prefab during the call.
	/// </summary>
	private static GameObject loadingProgress   = null;
	
	/// <summary>
	/// A single System.Random shared by ShuffleList. It is separate from UnityEngine.Random, which
	/// the other random helpers use, so seeding Unity's generator does not make shuffles
	/// repeatable.
	/// </summary>
	private static System.Random rng = new System.Random();
	
	/// <summary>
	/// Prefab cache for GetPageDoor. It is loaded on first use and then reused, while each call
	/// still instantiates a new copy.
	/// </summary>
	public static GameObject PageDoorPrefab = null;
	//==============================================================================	
	//	Asset Release
	//==============================================================================	
	public static void ClearUtilAssets()
	{		
		// Release
		string[] assetList = new string[]
		{
			battleZoneAssetName,
			crystalShopAssetName,
			tooltipAssetName,
			skillInfoAssetName,
			questCompleteAssetName,
			battleEquipmentAssetName,
			newbieAttendanceAssetName,
			attendanceAssetName,
			rewardPopupAssetName,
			levelupRewardPanelAssetName,
			season3PackageAssetName,
			eventPackageAssetName,
			sequentialPackageAssetName,
			starterPackageAssetName,
			equipmentPackageAssetName,
			costumePackageAssetName,
			characterPackagePurchaseAssetName,
			webviewAssetName,
			
			helpInventoryAssetName,
			
			helpGuildRaidEsayAssetName,
			helpGuildRaidHardAssetName,
			helpWorldBossAssetName,
			CheatManagerAssetName,
			
			FestivalAssetName,
			
			helpExamTowerHardAssetName,
			HotTimeBuffPanelAssetName,
			BingoPanelAssetName,
			EventCompletePanelAssetName,
		};
		
		PrefabLoadManager PLM = GetPrefabLoadManager();
		
		// Hands each non-empty name in the fixed list to ClearObject, which releases only
		// instances that exist and are inactive. Names not in the array, such as
		// levelupPanelAssetName or newNoticePanelAssetName, are never released here.
		for(int i = 0; i < assetList.Length; i++)
		{
			string assetName = assetList[i];
			if(!string.IsNullOrEmpty(assetName))
			{
				ClearObject(assetName);
			}
		}
	}
	
	/// <summary>
	/// Releases a popup only when the manager reports an instance for the name and that instance is
	/// inactive, so a popup currently on screen is never torn down by a cleanup pass.
	/// </summary>
	public static void ClearObject(string assetName)
	{
		PrefabLoadManager PLM = GetPrefabLoadManager();
		if(PLM.IsInstantiate(assetName))
		{
			if(!PLM.GetAsset(assetName).activeSelf)
			{
				PLM.Release(assetName);
			}
		}
	}
	
	//==============================================================================	
	//	Global values
	//==============================================================================	
	public static Battle GetBattleScript()
	{
		return Battle.Current;
	}
	
	public static GameObject GetUIRoot()
	{
		// Reads the CHGlobalGO cache first. Only on a miss does it search the scene: the name "UI
		// Root", then the "UIRoot" tag, then "UI Root (2D)".
		GameObject ui = CHGlobalGO.Instance().GetGlobalGO( uiroot_key );
		
		// null 이면
		if( ui == null ) {
			
			ui = GameObject.Find("UI Root");
			if( ui == null ) {
				ui = GameObject.FindGameObjectWithTag("UIRoot");
			}
			
			// UI Root 오브젝트가 제거되었으면
			if( ui == null ) {
				ui = GameObject.Find("UI Root (2D)");
			}
			
			// Writes the result back even when all three searches failed, so the next call
			// searches again whenever the cached slot comes back null.
			CHGlobalGO.Instance().SetGlobalGO( uiroot_key, ui );
		}
		
		return ui;
	}

	public static PrefabLoadManager GetPrefabLoadManager()
	{
		// Lazy singleton. A destroyed Unity object compares equal to null, so this branch also
		// rebuilds the reference if the manager object was destroyed.
		if(prefabLoadManager == null)
		{
			// An instance already placed in the scene is preferred over loading the prefab.
			prefabLoadManager = GameObject.Find("PrefabLoadingManager");
			if(prefabLoadManager == null)
			{
				// Fallback: the prefab is loaded from a Resources folder and instantiated, then
				// renamed so later GameObject.Find calls by name match without the "(Clone)"
				// suffix.
				GameObject prefab = Resources.Load<GameObject>("PrefabLoadingManager");
				if(prefab == null)
				{
					Debug.LogException(new Exception("[UtilFunctions.GetPrefabLoadManager] Fail to load prefabLoadManager."));
					// On load failure the exception is logged, not thrown, and null is returned.
					// The field stays null, so the next call tries again.
					return null;
				}
				prefabLoadManager = GameObject.Instantiate(prefab) as GameObject;
				prefabLoadManager.name = "PrefabLoadingManager";
			}
			// Keeps the manager alive across scene loads, so the popups it holds and this cached
			// reference stay valid.
			GameObject.DontDestroyOnLoad(prefabLoadManager);
		}
		
		// Only the GameObject is cached; GetComponent runs on every call.
		return prefabLoadManager.GetComponent<PrefabLoadManager>();
	}
	
	public static WorldMapScript GetWorldMapScript()
	{
		// Looks for WorldMapScript on the UI root object itself, not on its children. It returns
		// null when there is no root or when the component sits on a child.
		GameObject ui = GetUIRoot();
		if(ui != null) 
		{
			return ui.GetComponent<WorldMapScript>();	
		}	
		return null;
	}

	
	public static void SendTutorialMessage(TutorialScript.EVENT evt)
	{
		// Tutorial events are passed by their enum member name, so renaming a member changes the
		// string DoTutorial receives.
		TutorialScript.DoTutorial( evt.ToString() );
	}
	
	//==============================================================================
	//	Common controls
	//==============================================================================
	
	
	// play tween animation
	public static void PlayUITweens(GameObject game_obj, bool bReverse, bool bPlayChilds, int group)
	{
		// A group of -1 matches every tweenGroup. Each matching tween is enabled and reset to its
		// start before playing, so a replay restarts a running tween instead of continuing it, in
		// either direction.
		UITweener[] tweens = game_obj.GetComponents<UITweener>();
		// GetComponentsInChildren also returns components on game_obj itself. When bPlayChilds is
		// true, the root's own matching tweens are therefore reset and started again in the second
		// loop.
		UITweener[] childtweens = game_obj.GetComponentsInChildren<UITweener>();
		
		
		
		foreach(UITweener tween in tweens)
		{
			if( tween.tweenGroup == group || group == -1 )
			{
				tween.enabled = true;
				tween.ResetToBeginning();
				
				if(!bReverse)
					tween.PlayForward();
				else
					tween.PlayReverse();	
			}
		}
		
		if(bPlayChilds)
		{
			foreach(UITweener tween in childtweens)
			{
				if( tween.tweenGroup == group || group == -1 )
				{			
					tween.enabled = true;
					tween.ResetToBeginning();
					
					if(!bReverse)
						tween.PlayForward();
					else
						tween.PlayReverse();
				}	
			}
		}		
		
	}
	
	public static GameObject GetChildObjectByName( GameObject parent, string name, bool includeInactive = false )
	{
		// Searches the whole hierarchy, parent included, and returns the first Transform whose
		// name matches exactly. When names repeat, the first one in Unity's depth-first component
		// order wins. Inactive objects are skipped unless includeInactive is true.
		Transform[] childs = parent.GetComponentsInChildren<Transform>(includeInactive);
		
		foreach(Transform child in childs)
		{
			if(name==child.name)
				return child.gameObject;
		}

		return null;
	}

	public static bool GetChildComponentByName<T> ( GameObject parent, string name, out T outComp, bool includeInactive = false ) where T : Component
	{
		// Only the first object with that name is checked. If it lacks T, the method returns false
		// even when another object with the same name has T.
		GameObject child = UtilFunctions.GetChildObjectByName(parent, name, includeInactive);
		if ( child )
		{
			T comp = child.GetComponent<T>();
			if ( comp )
			{
				outComp = comp;
				return true;
			}
		}

		// The out parameter must be assigned on every path, so failure sets it to null alongside
		// the false return.
		outComp = null;
		return false;
	}
	
	public static GameObject FindChild( GameObject parent, string Name, bool includeInactive = false)
	{	
		Transform[] childs = parent.GetComponentsInChildren<Transform>(includeInactive);
		
		foreach(Transform child in childs)
		{
			if(child.gameObject.name == Name)
				return child.gameObject;
		}
		
		return null;
	}
	
	// change parent
	public static void SetParent( GameObject child, GameObject parent )
	{	
		// Reparents child, then writes local values built from its old world position and
		// rotation. The position offset is a plain world-space difference, not rotated or scaled
		// into the parent's space, so the world position is kept only when the parent is unrotated
		// with unit scale. Example: child at (5,0,0) under a parent at (2,0,0) gets localPosition
		// (3,0,0).
		Vector3 pos = child.transform.position;
		Quaternion rot = child.transform.rotation;

		// Assigning transform.parent keeps the world values, but the three lines below overwrite
		// them.
		child.transform.parent = parent.transform;		
		child.transform.localPosition = pos - parent.transform.position;
		child.transform.localRotation = rot * Quaternion.Inverse(parent.transform.rotation);
		// Adding and then subtracting the parent's lossyScale leaves about Vector3.one, so the
		// child's local scale ends at one whatever it was before.
		child.transform.localScale = Vector3.one + parent.transform.lossyScale - parent.transform.lossyScale;
	}

	/// <summary>
	/// Null-safe, and returns early when activeSelf already equals the requested state.
	/// </summary>
	public static void SetActive(UIWidget obj, bool state) {
		
		if(obj == null)
			return;
		
		if(obj.gameObject.activeSelf == state)
			return;
		
		obj.gameObject.SetActive(state);
	}
	
	// 새로운 인스턴스 생성
	public static GameObject MakeClone( GameObject original, bool isPrefab = false ){
		
		// A null original returns null instead of reaching Instantiate.
		if( original == null )
		{
			return null;
		}
		
		GameObject cloned = GameObject.Instantiate( original ) as GameObject;
		
		// A scene object's clone joins the original's parent, so copying the local transform below
		// places it exactly over the original. With isPrefab true the clone stays at the scene
		// root, and the prefab's local values act as world values.
		if(!isPrefab)
		{
			// attach to original's parent
			cloned.transform.SetParent( original.transform.parent );
		}
		
		
		cloned.transform.localScale = original.transform.localScale;
		cloned.transform.localRotation = original.transform.localRotation;
		cloned.transform.localPosition = original.transform.localPosition;
		
		return cloned;
	}
	
	public static bool GetVector3FromString(string str, out Vector3 outVar, Vector3 defaultValue)
	{		
		// Splits on commas and spaces without dropping empty entries, so only input with single
		// separators works. "1,2,3" and "1 2 3" give three parts; "1, 2, 3" gives five
		// ("1","","2","","3") and falls back to defaultValue.
		char[] separator = {',', ' '};
		string[] strArray = str.Split(separator, StringSplitOptions.None);
		if(strArray.Length != 3)
		{
			outVar = defaultValue;
			return false;
		}
		outVar = new Vector3();
		for(int i = 0; i < 3; i++)
		{
			// Vector3's indexer maps 0, 1 and 2 to x, y and z. float.Parse uses the current
			// culture and throws on a non-numeric part; only the part count is checked beforehand.
			outVar[i] = float.Parse(strArray[i]);
		}
		return true;
	}
	
	//겉에 붙어있는 숫자 떼서 int로 반환
	public static bool GetIntegerFromString(string str, out int outVar, int defaultValue)
	{
		// Scans backwards while the characters are digits, so idx ends on the last non-digit.
		// Example: "Slot12" stops at idx 3 ('t') and parses "12" as 12.
		int idx = str.Length - 1;
		for(; idx>=0; idx--)
		{
			if(str[idx]<'0' || str[idx]>'9')
			{
				break;
			}
		}
		// idx == -1 means every character was a digit or the string was empty; idx+1 == Length
		// means there is no trailing digit. Both return false with defaultValue, so "123" yields
		// false. A digit run too large for an int makes Convert.ToInt32 throw.
		if(idx == -1 || idx+1 == str.Length)
		{
			outVar = defaultValue;
			return false;
		}
		outVar = Convert.ToInt32(str.Substring(idx+1));
		return true;
	}
	
	//오브젝트 정리를 위한 그룹 생성
	public static GameObject PushToGroup(string groupName, GameObject obj)
	{
		// Finds or creates a root-level container named "Group" plus groupName. GameObject.Find
		// sees only active objects, so an inactive group with that name is not reused and a second
		// one is created.
		GameObject group = GameObject.Find("Group" + groupName);
		if(null == group)
		{
			group = new GameObject();
			group.name = "Group" + groupName;
		}
		// Assigning transform.parent keeps obj's world position, rotation and scale.
		obj.transform.parent = group.transform;
		
		return group;
	}
	
	// Draw Gizmo
	public static void DrawGizmoCircle(Vector3 center, float radiusX, float radiusZ)
	{
	}
	
	public static void DrawGizmoArc(Vector3 pos, Vector3 forward, float SkillDegree, float SkillRadius)
	{
		// Draws a horizontal fan around the Y axis. SkillDir and EndDir are forward turned by
		// minus and plus half of SkillDegree and scaled to SkillRadius. Gizmos draw only from
		// gizmo callbacks such as OnDrawGizmos.
		Vector3 SkillDir = Quaternion.Euler(0.0f, -SkillDegree/2.0f, 0.0f) * forward * SkillRadius;
		Vector3 EndDir = Quaternion.Euler(0.0f, SkillDegree/2.0f, 0.0f) * forward * SkillRadius;
		
		Vector3 From = SkillDir;
		// The two radius edges are drawn only for a partial arc; a full 360-degree circle has no
		// edges.
		if(SkillDegree < 360.0f)
		{
			Gizmos.DrawLine(pos, pos + SkillDir);
			Gizmos.DrawLine(pos, pos + EndDir);
		}
		
		// Steps the rim in 10-degree chords from the start angle. The last line after the loop
		// closes the gap to EndDir when SkillDegree is not a multiple of 10. Example: 45 degrees
		// visits -22.5, -12.5, -2.5, 7.5 and 17.5, then joins to 22.5.
		for(float SkillDegreeTg=-SkillDegree/2.0f; SkillDegreeTg<=SkillDegree/2.0f; SkillDegreeTg+=10.0f)
		{
			Vector3 To = Quaternion.Euler(0.0f, SkillDegreeTg, 0.0f) * forward * SkillRadius;;
			Gizmos.DrawLine(pos + From, pos + To);
			From = To;
		}
		Gizmos.DrawLine(pos + From, pos + EndDir);
	}
	
	/// <summary>
	/// The numerator is how far linePoint lies from the plane along the normal; the denominator is
	/// how fast the line approaches the plane. A zero denominator means the line is parallel to the
	/// plane, and false is returned with intersection left at zero.
	/// </summary>
	public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineDir, Vector3 planeNormal, Vector3 planePoint)
	{
	    intersection = Vector3.zero;
		
	    float length;
	    float dotNumerator;
	    float dotDenominator;
	    Vector3 vector;
	 
	    dotNumerator = Vector3.Dot((planePoint - linePoint), planeNormal);
	    dotDenominator = Vector3.Dot(lineDir, planeNormal);

	    if (dotDenominator != 0)
		{
			length = dotNumerator / dotDenominator;
			// length is applied along lineDir.normalized, so the point lands on the plane when
			// lineDir has unit length. Example: linePoint (0,5,0), lineDir (0,-1,0), plane through
			// the origin with normal (0,1,0): numerator -5, denominator -1, length 5, intersection
			// (0,0,0).
			Vector3 vec3 = lineDir.normalized * length;
			intersection = linePoint + vec3;
			return true;
	    }
		else
		{
			return false;
		}
	}
	
	//반경 내에 있는 위치인지
	public static Vector3 LimitRange(float radius, Vector3 position, Vector3 other)
	{
		// Clamps other to a circle of the given radius around position on the XZ plane; height
		// does not count toward the distance. result keeps other's original y, but the clamped
		// return is built from position, whose y is forced to 0.
		Vector3 result = other;
		position.y = 0.0f;
		other.y = 0.0f;

		float distance = Vector3.Distance(position, other);
		Vector3 direction = (other - position).normalized;
		// Example: radius 5, position (0,0,0), other (10,3,0). The distance 10 exceeds 5, so
		// (5,0,0) is returned. Other at (3,2,0) comes back unchanged, y 2 included.
		if(distance > radius)
		{
			return position + (direction * radius);
		}
		
		return result;
	}
	
	//시야각 영역 안에 있는지
	public static bool SightOfView(float angle, Vector3 forward, Vector3 position, Vector3 other, float range)
	{
		// angle is converted to radians (stored in 'degrees') and compared with the angle between
		// forward and the target, so it is the allowed deviation to each side. An angle of 60
		// accepts targets up to 60 degrees left or right. Range is checked first with the full 3D
		// distance, y included.
		float degrees = angle / 180.0f * Mathf.PI;
		float distance = Vector3.Distance(position, other);
		if(distance > range)
		{
			return false;
		}
		
		Vector3 direction1 = forward.normalized;
		Vector3 direction2 = (other - position).normalized;
		// Acos of the dot product of two unit vectors gives the angle between them, 0 to PI. When
		// other equals position the direction is zero, the dot is 0, and the angle counts as PI/2.
		float rad = Mathf.Acos( Vector3.Dot(direction1, direction2) );
		if(degrees < rad)
		{
			return false;
		}
		
		return true;
	}
	
	//==============================================================================	
	//	Common Functions
	//==============================================================================	
	/// <summary>
	/// Converts the milli seconds to human time text.
	/// </summary>
	/// <returns>The milli seconds to human time text.</returns>
	/// <param name="time">Time.</param>
	public static string ConvertMsToHumanTime(int time)
	{
		// Peels off whole days, hours and minutes in turn with integer division; whatever remains
		// after the minutes is what the last branch prints. Example for the first three units:
		// 90061000 gives 1 day, 1 hour and 1 minute. Units that come out zero are omitted, and 0
		// returns an empty string.
		int oneDay = 24*60*60*1000;
		int oneHour = 60*60*1000;
		int oneMinute = 60*1000;
		
		int day = time / oneDay;
		time -= day * oneDay;
		int hour = time / oneHour;
		time -= hour * oneHour;
		int minute = time / oneMinute;
		time -= minute * oneMinute;
		int second = time;
				
		string timeString = String.Empty;
		
		// Each unit appends its localized label followed by a space, so the text ends with a space
		// whenever the final branch is skipped.
		if(day > 0)
		{
			timeString += day + " " + Localization.Get("days") + " ";
		}
		
		if(hour > 0)
		{
			timeString += hour + " " + Localization.Get("hours") + " ";
		}
		
		if(minute > 0)
		{
			timeString += minute + " " + Localization.Get("minutes") + " ";
		}
		
		if(second > 0)
		{
			timeString += second + " " + Localization.Get("seconds");
		}

		return timeString;
	}
	
	//==============================================================================	
	//	Common Popup Creator - (BattleZoneProgress / LoadingProgress / TooltipBox / SkillInfoPanel)
	//==============================================================================		
	
	// Battle Zone Progress Popup
	public static GameObject GetBattleZoneProgress()
	{
		return GetPrefabLoadManager().GetAsset(battleZoneAssetName);
	}
	
	// Loading Progress Popup	
	public static GameObject GetLoadingProgress(int addDepth = 0)
	{
		// Loads the prefab from Resources and instantiates a fresh copy on every call. The caller
		// owns the result, and the battle coroutines below remove it by sending "SetDestroy".
		// Returns null when the prefab cannot be loaded.
		loadingProgress = Resources.Load<GameObject>("LoadingProgress");
		
		GameObject go = null;
		
		if(	loadingProgress != null )
		{
			go = GameObject.Instantiate( loadingProgress ) as GameObject;
		
			GameObject ui = GetUIRoot();
		
			// 소환 장면에서 제작발표회 팝업 표기를 위해 소환중에서는 해당 UI Root 아래에 LoadingProgress를 생성 시키도록 한다
			SummonCardScript summonCardScript = ui.GetComponentInChildren<SummonCardScript>();
			if( summonCardScript != null )
			{
				ui = summonCardScript.UiPanel;
			}
			
			// The summon checks run in sequence and each found script overrides the parent. With
			// several present, CriticalSummonScript wins, then ElevenSummonScript, then
			// SummonCardScript. Only SummonCardScript is searched under the UI root; the other two
			// are searched across the whole scene.
			ElevenSummonScript elevenSummonScript = UnityEngine.Object.FindObjectOfType<ElevenSummonScript>();
			if( elevenSummonScript != null )
			{
				ui = elevenSummonScript.UiPanel;
			}
			
			CriticalSummonScript criticalSummonScript = UnityEngine.Object.FindObjectOfType<CriticalSummonScript>();
			if( criticalSummonScript != null )
			{
				ui = criticalSummonScript.UiPanel;
			}
			
			// The prefab's local values are copied after parenting, so the spinner sits where it
			// was authored relative to its new parent.
			go.transform.parent = ui.transform;
			go.transform.localScale = loadingProgress.transform.localScale;
			go.transform.localPosition = loadingProgress.transform.localPosition;
			go.transform.localRotation = loadingProgress.transform.localRotation;
			
			if( summonCardScript != null || elevenSummonScript != null || criticalSummonScript != null )
			{
				// Only the root's layer changes; children keep the layer they were created with.
				go.layer = ui.layer;
			}
			
			UIPanel UIpanel = go.GetComponent<UIPanel>();
			// addDepth is added to the prefab's panel depth, so a positive value draws the spinner
			// above panels of lower depth.
			if( UIpanel)
				UIpanel.depth += addDepth;
		}
		
		return go;
	}
	
	//	Tooltip popup 
	public static GameObject CreateTooltipBox(Vector3 position, string text, bool TBreverse = false, bool LRreverse = false, int TBLR = 0 ,float Scale = 1.0f, float timeout = 5)
	{
		// Fetches the manager's instance for the tooltip name and re-initializes it with position,
		// text, timeout and the flip flags. If there is no instance, or it lacks TooltipBox,
		// whatever GetAsset returned is still returned.
		GameObject go = GetPrefabLoadManager().GetAsset(tooltipAssetName);
		
		if(go)
		{
			TooltipBox tb = go.GetComponent<TooltipBox>();
			if(tb)
			{
				tb.Initialize(position, text, timeout, TBreverse, LRreverse, TBLR);
			}
		}
		
		return go;
	}
	
	//	Skill info popup
	public static GameObject CreateSkillInfoPanel(CSkillDesc desc, int Level)
	{
		GameObject go = GetPrefabLoadManager().GetAsset(skillInfoAssetName);
		if(go != null)
		{
			SkillInfoScript si = go.GetComponent<SkillInfoScript>();
			if(si)
			{
				si.Open(desc, Level);
			}
		}
		return go;
	}
	
	//	Quest complete popup
	public static GameObject CreateQuestCompletePopup(QuestInformation completeQuest)
	{
		// The QuestCompletePanel prefab must carry QuestCompleteScript; the component is used
		// without a null check.
		GameObject go = GetPrefabLoadManager().GetAsset(questCompleteAssetName);
		if(go != null)
		{
			QuestCompleteScript qc = go.GetComponent<QuestCompleteScript>();
			qc.Initialize(completeQuest);
		}
		return go;
	}
	
	public static GameObject CreateEventCompletePopup(EventCompleteInformation eventCompleteInformation)
	{
		// EventCompletePanel must carry EventCompleteScript, which is initialized without a null
		// check.
		GameObject go = GetPrefabLoadManager().GetAsset(EventCompletePanelAssetName);
		if(go != null)
		{
			EventCompleteScript eventCompleteScript = go.GetComponent<EventCompleteScript>();
			eventCompleteScript.Initialize(eventCompleteInformation);
		}
		return go;
	}
	
	// Battle Equipment popup
	public static GameObject CreateBattleEquipmentPanel()
	{
		// BattleEquipmentScript must be on the fetched object; Initialize runs every time the
		// panel is requested.
		GameObject go = GetPrefabLoadManager().GetAsset(battleEquipmentAssetName);
		if(go != null)
		{
			BattleEquipmentScript bes = go.GetComponent<BattleEquipmentScript>();
			bes.Initialize();
		}
		return go;
	}
	
	// Crystal Shop popup
	public static GameObject CreateCrystalShopPanel()
	{;
		// Uses GetPrefab and instantiates a new copy on each call, unlike the GetAsset helpers, so
		// the caller owns and must destroy the result. The copy goes under the WorldMapScript
		// below the UI root, or else under a ResultScript, which must then exist.
		GameObject assetObject = GetPrefabLoadManager().GetPrefab(crystalShopAssetName);
		GameObject go = null;
		if(assetObject != null)
		{
			go = GameObject.Instantiate(assetObject) as GameObject;
			
			
			GameObject ui = GetUIRoot();
			WorldMapScript worldScript = ui.GetComponentInChildren<WorldMapScript>();
			if(worldScript != null)
			{
				go.transform.parent = worldScript.transform;
			}
			else
			{
				ResultScript resultscript = ui.GetComponentInChildren<ResultScript>();
				go.transform.parent = resultscript.transform;
			}
			
			// The prefab's local values are reapplied because reparenting alone keeps the
			// instance's current world placement.
			go.transform.localScale = assetObject.transform.localScale;
			go.transform.localPosition = assetObject.transform.localPosition;
			go.transform.localRotation = assetObject.transform.localRotation;
		}
		return go;
	}
	
	// Newbie Attendance popup
	public static GameObject CreateNewbieAttendancePanel()
	{
		return GetPrefabLoadManager().GetAsset(newbieAttendanceAssetName);
	}
	
	// Attendance popup
	public static GameObject CreateAttendancePanel()
	{
		return GetPrefabLoadManager().GetAsset(attendanceAssetName);
	}
	
	// Common String & Image Popup : 유저 어카운트 상점 보상 / 장비선물 팝업에서 사용 됨
	public static GameObject CreateCommonRewardPopup(GameObject parentObj)
	{
		// Activates the manager's instance, reparents it under parentObj, and copies the prefab's
		// local scale, position and rotation so it appears at its authored spot inside that
		// parent. SetActive runs before the null check, so GetAsset must return an object here.
		GameObject go = GetPrefabLoadManager().GetAsset(rewardPopupAssetName);
		go.SetActive(true);
		
		GameObject assetObject = GetPrefabLoadManager().GetPrefab(rewardPopupAssetName);
		if(go != null)
		{
			go.transform.parent = parentObj.transform;
			
			go.transform.localScale = assetObject.transform.localScale;
			go.transform.localPosition = assetObject.transform.localPosition;
			go.transform.localRotation = assetObject.transform.localRotation;
		}
		
		return go;
	}
	
	public static GameObject CreateLevelUpRewardPanel(bool bLevelUpOpen)
	{
		// bLevelUpOpen is passed to LevelUpRewardListScript.Initialize; the prefab must carry that
		// component.
		GameObject go = GetPrefabLoadManager().GetAsset( levelupRewardPanelAssetName );
		
		if( go != null ){
			
			LevelUpRewardListScript lurl = go.GetComponent<LevelUpRewardListScript>();
			lurl.Initialize(bLevelUpOpen);
		}
		
		return go;
	}
	
	public static GameObject CreateHottimeBuffPanel(BuffPanelScript.BUFF_TYPE type)
	{
		// The buff type selects what BuffPanelScript shows; the component is used without a null
		// check.
		GameObject go = GetPrefabLoadManager().GetAsset(HotTimeBuffPanelAssetName);
		if(go != null)
		{
			BuffPanelScript bps = go.GetComponent<BuffPanelScript>();
			bps.Initialize(type);
		}
		return go;
	}
	public static GameObject CreateNoticePanel()
	{
		return GetPrefabLoadManager().GetAsset(newNoticePanelAssetName);
	}
		
	public static GameObject CreateHelp(HelpScript.HelpInfo info)
	{
		// Picks the help prefab by HelpType, and for GUILD_RAID also by difficulty. Any other type
		// or difficulty returns null.
		GameObject ui = null;
		switch(info.HelpType)
		{
		case HelpScript.HELP_TYPE.GUILD_RAID:
			if(info.difficulty == DUNGEON_DIFFICULTY.EASY)
			{
				ui = GetPrefabLoadManager().GetAsset(helpGuildRaidEsayAssetName);
				// Renaming assumes GetAsset returned an object; the instance takes its asset key
				// as its name.
				ui.name = helpGuildRaidEsayAssetName;
			}
			else if(info.difficulty == DUNGEON_DIFFICULTY.HARD)
			{
				ui = GetPrefabLoadManager().GetAsset(helpGuildRaidHardAssetName);
				ui.name = helpGuildRaidHardAssetName;
			}
			break;
		case HelpScript.HELP_TYPE.INVENTORY:
			ui = GetPrefabLoadManager().GetAsset(helpInventoryAssetName);
			ui.name = helpInventoryAssetName;
			break;
		case HelpScript.HELP_TYPE.WORLDBOSS:
			ui = GetPrefabLoadManager().GetAsset(helpWorldBossAssetName);
			ui.name = helpWorldBossAssetName;
			break;
		case HelpScript.HELP_TYPE.EXAM_HARD:
			ui = GetPrefabLoadManager().GetAsset(helpExamTowerHardAssetName);
			ui.name = helpExamTowerHardAssetName;
			break;
		default:
			break;
		}
		
		return ui;
	}
	
	//	Level Up popup
	public static GameObject CreateLevelUpPanel(int inNewLevel, int inPrevKey, int inNewKey, LevelUpScript.RewardType rewardType, int rewardAmount)
	{
		// The panel is registered with UILoadManager.Open before Initialize runs. Nothing is
		// opened when the object lacks LevelUpScript.
		GameObject go = GetPrefabLoadManager().GetAsset(levelupPanelAssetName);		
		
		if(go)
		{
			LevelUpScript levelup = go.GetComponent<LevelUpScript>();
			if(levelup)
			{
				UILoadManager.Instance().Open(go, true);
				levelup.Initialize(inNewLevel, inPrevKey, inNewKey, rewardType, rewardAmount);
			}
		}
		
		return go;
	}
	
	//	AttendancePackage popup
	public static GameObject CreateAttendancePackagePopUpPanel(CProductData.PRODUCT_TYPE productType)
	{
		// Same open-then-initialize order as the level-up panel, with the product type handed to
		// AttendancePackageScript.
		GameObject go = GetPrefabLoadManager().GetAsset(attendancePackageAssetName);		
		
		if(go)
		{
			AttendancePackageScript attend = go.GetComponent<AttendancePackageScript>();
			if(attend)
			{
				UILoadManager.Instance().Open(go, true);
				attend.Initialize(productType);
			}
		}
		
		return go;
	}

	
	public static void CreateScenarioReplayPanel()
	{
		// Builds a new panel from the prefab with MakeClone, then moves it under the world map, or
		// under the result screen when there is no world map. Nothing is returned, and the panel
		// is opened with false as Open's second argument.
		GameObject assetObject = GetPrefabLoadManager().GetPrefab("ScenarioReplayPanel");
		GameObject go = UtilFunctions.MakeClone(assetObject);
		if(go)
		{
			Transform trans = go.transform;
			
			GameObject ui = GetUIRoot();
			WorldMapScript worldScript = ui.GetComponentInChildren<WorldMapScript>();
			if(worldScript != null)
			{
				trans.parent = worldScript.transform;
			}
			else
			{
				ResultScript resultscript = ui.GetComponentInChildren<ResultScript>();
				trans.parent = resultscript.transform;
			}
			
			// Unlike CreateCrystalShopPanel, this resets the local transform to identity instead
			// of copying it from the prefab.
			trans.localScale = Vector3.one;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.identity;
				
			ScenarioReplayScript script = go.GetComponent<ScenarioReplayScript>();
			if(script)
			{
				UILoadManager.Instance().Open(go, false);
				script.Initialize();
			}
		}
	}	
	
	public static GameObject CreateCheatManager()
	{
		// Renames the instance to its asset key when one is returned.
		GameObject go = GetPrefabLoadManager().GetAsset(CheatManagerAssetName);
		if(go)
		{
			go.name = CheatManagerAssetName;
		}
		return go;
	}
	
	public static GameObject OpenWebView(string url, string subject)
	{
		// Sets URL and Subject on the instance's WebViewScript, which must be present. Returns
		// null only when no instance came back.
		GameObject go = GetPrefabLoadManager().GetAsset(webviewAssetName);
		if(go)
		{
			WebViewScript webview = go.GetComponent<WebViewScript>();
			webview.URL = url;
			webview.Subject = subject;
			
			return go;
		}
		return null;
	}
	
	/// <summary>
	/// Lazily created LoadFaceIcons component shared by every caller of GetTextureLoader.
	/// </summary>
	private static LoadFaceIcons textureLoader;
	public static LoadFaceIcons GetTextureLoader()
	{
		// The null check is also true for a destroyed component, so a new host object is built if
		// the old one is gone.
		if(null == textureLoader)
		{
			GameObject go = new GameObject("textureLoader");
			textureLoader = go.AddComponent<LoadFaceIcons>();
		}
		
		return textureLoader;
	}
	
	//==============================================================================
	//	배열 합치기
	//==============================================================================
	public static T[] JoinArray<T>( T[] A, T[] B )
	{
		// Allocates a new array and copies A, then B, so [1,2] and [3] give [1,2,3]; neither input
		// changes. A null array throws.
		T[] C = new T[A.Length + B.Length];
		A.CopyTo(C, 0);
		B.CopyTo(C, A.Length);
		return C;
	}
	
	//==============================================================================
	//	배열 내 랜덤 인덱스 추출
	//==============================================================================
	public static T GetRandValue<T>( T[] arr )
	{
		// UnityEngine.Random.Range with int bounds excludes the maximum, so the index is already 0
		// to Length-1 and the modulo leaves it unchanged. Empty input returns default(T) instead
		// of throwing.
		if( arr.Length == 0 ) return default(T);
		return arr[ UnityEngine.Random.Range(0, arr.Length) % arr.Length ];
	}
	
	
	public static T GetRandValue<T>( List<T> list )
	{
		if( list.Count == 0 ) return default(T);
		return list[ UnityEngine.Random.Range(0, list.Count) % list.Count ];
	}
	
	public static float GetRand()
	{
		// Float Range includes both ends, so exactly 1.0 can be returned.
		return UnityEngine.Random.Range(0.0f, 1.0f);
	}
	
	//==============================================================================
	//	리스트 섞기
	//==============================================================================	
	public static List<T> ShuffleList<T>(List<T> list)
	{
		// Fisher–Yates shuffle in place: each pass swaps the last unshuffled slot with a random
		// slot at or below it, since rng.Next(count+1) gives 0..count. The same list object is
		// returned, so the caller's list is reordered.
		int count = list.Count;
      	while (count > 1) 
		{
			count--;
        	int k = rng.Next(count + 1);
			T value = list[k];
			list[k] = list[count];
			list[count] = value;
      	}
		
		return list;
	}
	
	//==============================================================================
	//	스프라이트 사이즈 1.0f로 맞추기
	//==============================================================================
	public static Vector2 GetSpriteResize(Vector2 size, float Standard)
	{
		// Scales size toward Standard in steps of 10% of the original width, counting steps until
		// the width is within half a step of Standard. Only size.x is compared, and both axes are
		// multiplied by the same factor.
		Vector2 result;
		result = new Vector2();
		
		float sizeX = size.x;
		float defaultGap = sizeX * 0.1f;
		float divGap = defaultGap * 0.5f;
		int value =0;
		int over = 1;
		
		// Growing example: size.x 80, Standard 100, gap 8, half gap 4. The width goes 80→88→96 and
		// stops because 96+4 is not below 100, so value is 2 and the factor is 0.2 + 1 = 1.2,
		// giving width 96.
		if(sizeX < Standard){
			over = 1;
			while(true)
			{
				if(sizeX + divGap < Standard)
				{
					sizeX += defaultGap;
					++value;
				}
				else
					break;
			}
		}
		else if(sizeX > Standard)
		{
			// Shrinking example: size.x 120, Standard 100, gap 12, half gap 6. The width goes
			// 120→108→96, value is 2, and the factor 0.2 is turned into 1 - 0.2 = 0.8 below,
			// giving width 96.
			over = 0;
			while(true)
			{
				if(sizeX - divGap > Standard)
				{
					sizeX -= defaultGap;
					++value;
					over = 0;
				}
				else
					break;
			}
		}
		
		if(value != 0)
		{
			float resizeValue = (value * 0.1f) + ((over==0)? 0: 1);
			if(resizeValue < 1.0f) resizeValue = 1.0f - resizeValue;
			result = size * resizeValue;
		}
		else
		{
			// A width already within half a step of Standard comes back unchanged.
			result = size;
		}
		
		return result;
	}
	
	//==============================================================================
	//	리워드 스프라이트 이미지 이름 가져오기
	//==============================================================================
	public static string GetRewardSpriteName(CSDataLibrary.REWARD_TYPE reward_type, string reward_value_0, string reward_value_1, string AtlasName)
	{
		string textureName = string.Empty;
		
		// Accepts only the reward icon atlas, matched by its exact display name. Any other atlas
		// logs an error and returns null, which differs from the empty string returned for an
		// unmapped reward.
		if(AtlasName != "RewardIcon_Atlas (UIAtlas)")
		{
			Debug.LogError("[GetRewardSpriteName] Reward Object Atlas Not RewardIcon");
			return null;
		}
		
		int nValue = 0;
		int nValue2 = 0;
		// TryParse leaves 0 on failure, so a non-numeric value runs through each branch as 0; for
		// example ITEM falls to "ITEM00" and GOLD to "GOLD00".
		int.TryParse(reward_value_0, out nValue);
		int.TryParse(reward_value_1, out nValue2);
		
		switch(reward_type)
		{
		case CSDataLibrary.REWARD_TYPE.HERO:
			// Only the listed hero numbers have an icon; any other HERO value keeps the empty
			// name.
			if( nValue == 801500 )
				textureName = "SKILLCHIC";
			else if( nValue == 80100 || nValue == 80200 ||  nValue == 80300 ||  nValue == 80400 ||  nValue == 80500 )
				textureName = "NARSEER";
			else if( nValue == 802400 )
				textureName = "MAXCHIC";
			else if( nValue == 815500 || nValue == 816500 )
				textureName = "TRANSCHIC";
			else if( nValue == 817400 )
				textureName = "SUPERCHIC";
			else if( nValue == 801400 )
				textureName = "BLACKSKILLCHIC";
			else if( nValue == 818400 )
				textureName = "BLACKTRANSCHIC";
			break;
		case CSDataLibrary.REWARD_TYPE.ITEM:
			if(nValue == 1)
				textureName = "ITEM01";
			else if(nValue == 2)
				textureName = "ITEM02";
			else if(nValue == 3)
				textureName = "ITEM03";
			else if(nValue == 4)
				textureName = "ITEM04";
			else
				textureName = "ITEM00";
			break;
		// RUNE has no sprite here, so it returns the empty string.
		case CSDataLibrary.REWARD_TYPE.RUNE:
			break;
		case CSDataLibrary.REWARD_TYPE.GOLD:
			{
				// Gold tiers use inclusive upper bounds: 10000 gives GOLD00, 15000 gives GOLD01,
				// 50000 gives GOLD02, and 50001 or more gives GOLD03.
				if(nValue<=10000)
					textureName = "GOLD00";
				else if(nValue<=20000)
					textureName = "GOLD01";
				else if(nValue<=50000)
					textureName = "GOLD02";
				else
					textureName = "GOLD03";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.CASH:
			{
				// Crystal icons match exact amounts only. 300 shares CRYSTAL02 with 200, and any
				// unlisted amount uses CRYSTAL00.
				if(nValue == 100)
					textureName = "CRYSTAL01";
				else if(nValue == 200 || nValue == 300)
					textureName = "CRYSTAL02";
				else if(nValue == 500)
					textureName = "CRYSTAL03";
				else
					textureName = "CRYSTAL00";
			}
			break;
		case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
			textureName = "SOULCOIN00";
			break;
		case CSDataLibrary.REWARD_TYPE.KEY:
			{
				// Amounts of 100 or fewer use KEY00; larger amounts use KEY01.
				if(nValue <= 100)
					textureName = "KEY00";
				else
					textureName = "KEY01";	
			}
			break;
		case CSDataLibrary.REWARD_TYPE.ARENA_KEY:
			textureName = "ARENAMAX";
			break;
		case CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET:
			textureName = "GOLDENTICKET";
			break;
		case CSDataLibrary.REWARD_TYPE.ADVENT_KEY:
			textureName = "ADVENTMAX";			
			break;
		case CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL:
			textureName = "NORMALSCROLL00";
			break;
		case CSDataLibrary.REWARD_TYPE.RARE_SCROLL:
			textureName = "RARESCROLL00";
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_SCROLL:
			// Only the values 4 and 5 have icons; any other event scroll value stays empty.
			if(nValue == 4)
				textureName = "EVENTSCROLL00";
			else if(nValue == 5)
				textureName = "RARESCROLL02";
			break;
		case CSDataLibrary.REWARD_TYPE.JOB_SCROLL:
			textureName = "JOBSCROLL00";
			break;
		case CSDataLibrary.REWARD_TYPE.SELECT_SCROLL:
			// A value of 4 picks SELECTSCROLL02 only when the second value is 3, otherwise
			// SELECTSCROLL00. A value of 5 gives SELECTSCROLL01, and anything else stays empty.
			if(nValue == 4)
			{
				if(nValue2 == 3)
				{
					textureName = "SELECTSCROLL02";
				}
				else
				{
					textureName = "SELECTSCROLL00";
				}
			}
			else if(nValue == 5)
				textureName = "SELECTSCROLL01";
			break;
		case CSDataLibrary.REWARD_TYPE.EXP2X:
			textureName = "EXPX01";
			break;
		case CSDataLibrary.REWARD_TYPE.GEM_RED:
			textureName = "Gem_R03";
			break;			
		case CSDataLibrary.REWARD_TYPE.GEM_BLUE:
			textureName = "Gem_B03";
			break;			
		case CSDataLibrary.REWARD_TYPE.GEM_GREEN:
			textureName = "Gem_G03";
			break;			
		case CSDataLibrary.REWARD_TYPE.GEM_YELLOW:
			textureName = "Gem_Y03";
			break;			
		case CSDataLibrary.REWARD_TYPE.GEM_GRAY:
			textureName = "Gem_D03";
			break;
		case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
			textureName = "GEM_RAINBOW";
			break;			
		case CSDataLibrary.REWARD_TYPE.FRIENDSHIP:			
			textureName = "attendance_item09";
			break;
		case CSDataLibrary.REWARD_TYPE.GRINDER:
			{
				textureName = "GRINDER00";
			}
			break;
		}
		
		return textureName;
	}
	
	/// <summary>
	/// Same atlas guard as the reward overload. Product types not in the switch return the empty
	/// string.
	/// </summary>
	public static string GetRewardSpriteName(CProductData.PRODUCT_TYPE type, string AtlasName)
	{
		string textureName = string.Empty;
		
		if( AtlasName != "RewardIcon_Atlas (UIAtlas)")
		{
			Debug.LogError("[GetRewardSpriteName] Reward Object Atlas Not RewardIcon");
			return null;
		}
		
		switch(type)
		{
			// Several product types share one icon through stacked case labels; for example
			// RARE_SCROLL_1 and RARE_SCROLL_HONOR_1 both use RARESCROLL00.
			case CProductData.PRODUCT_TYPE.RARE_SCROLL_1:
			case CProductData.PRODUCT_TYPE.RARE_SCROLL_HONOR_1:
				textureName = "RARESCROLL00";
				break;
			case CProductData.PRODUCT_TYPE.SUMMON_4STAR:
				textureName = "EVENTSCROLL00";
				break;
			case CProductData.PRODUCT_TYPE.RARE_SCROLL_10:
				textureName = "RARESCROLL01";
				break;
			case CProductData.PRODUCT_TYPE.SUMMON_5STAR:
				textureName = "RARESCROLL02";
				break;
			case CProductData.PRODUCT_TYPE.SELECT_SUMMON_4STAR:
				textureName = "SELECTSCROLL00";
				break;
			case CProductData.PRODUCT_TYPE.SELECT_SUMMON_5STAR:
				textureName = "SELECTSCROLL01";
				break;
			case CProductData.PRODUCT_TYPE.KEY_100:
			case CProductData.PRODUCT_TYPE.MONTHLYKEY:
				textureName = "KEY01";
				break;
			case CProductData.PRODUCT_TYPE.KEY_FRIEND_10:
			case CProductData.PRODUCT_TYPE.KEY_FRIEND_50:
			case CProductData.PRODUCT_TYPE.KEY_HONOR_10:
				textureName = "KEY00";
				break;
			case CProductData.PRODUCT_TYPE.ARENA_MAX:
				textureName = "ARENAMAX";
				break;
			case CProductData.PRODUCT_TYPE.ADVENT_MAX:
				textureName = "ADVENTMAX";
				break;
			case CProductData.PRODUCT_TYPE.GOLD_70000:
				textureName = "GOLD02";
				break;
			case CProductData.PRODUCT_TYPE.GOLD_150000:
				textureName = "GOLD03";
				break;
			case CProductData.PRODUCT_TYPE.GOLD_505000:
				textureName = "GOLD04";
				break;
			case CProductData.PRODUCT_TYPE.GOLD_1020000:
				textureName = "GOLD05";
				break;
			case CProductData.PRODUCT_TYPE.EXPX2_1440:
			case CProductData.PRODUCT_TYPE.EXPX2_4320:
			case CProductData.PRODUCT_TYPE.EXPX2_10080:
				textureName = "EXPX01";
				break;
			case CProductData.PRODUCT_TYPE.MAXMON_1:
			case CProductData.PRODUCT_TYPE.MAXMON_2:
			case CProductData.PRODUCT_TYPE.MAXMON_3:
			case CProductData.PRODUCT_TYPE.MAXMON_4:
			case CProductData.PRODUCT_TYPE.MAXMON_5:
				textureName = "MAXCHIC";
				break;
			case CProductData.PRODUCT_TYPE.SKILLMON_1:
			case CProductData.PRODUCT_TYPE.SKILLMON_HONOR_1:
			case CProductData.PRODUCT_TYPE.SOULSTONE_SKILLMON:
				textureName = "SKILLCHIC";
				break;
			case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_1:		textureName = "PACKAGE_SULA";			break;
			case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_2:		textureName = "PACKAGE_MARI";			break;
			case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_3:		textureName = "PACKAGE_BELKIEL";		break;
			case CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_4:		textureName = "PACKAGE_QUEENBAT";		break;
			
			case CProductData.PRODUCT_TYPE.SOULHERO:
				textureName = "SOULSTONE00";
				break;
				
			case CProductData.PRODUCT_TYPE.GOLDENTICKET:
				textureName = "GOLDENTICKET";
				break;
			case CProductData.PRODUCT_TYPE.ITEM_FRIEND_SUMMON:
				textureName = "ITEMSCROLL00";
				break;
			case CProductData.PRODUCT_TYPE.HERO_FRIEND_SUMMON:
				textureName = "NORMALSCROLL00";
				break;
			case CProductData.PRODUCT_TYPE.NICKNAMEEDIT:
				textureName = "NICKNAMEEDIT";
				break;
			case CProductData.PRODUCT_TYPE.CASH_1:			
				textureName = "CRYSTAL00";
				break;
			case CProductData.PRODUCT_TYPE.CASH_2:
				textureName = "CRYSTAL01";
				break;
			case CProductData.PRODUCT_TYPE.CASH_3:
				textureName = "CRYSTAL02";
				break;
			case CProductData.PRODUCT_TYPE.CASH_4:
				textureName = "CRYSTAL03";
				break;
			case CProductData.PRODUCT_TYPE.CASH_5:
				textureName = "CRYSTAL04";
				break;
			case CProductData.PRODUCT_TYPE.CASH_6:
				textureName = "CRYSTAL05";
				break;
			case CProductData.PRODUCT_TYPE.MONTHLY:
				textureName = "CRYSTAL06";
				break;
			case CProductData.PRODUCT_TYPE.PACKAGE_1:
				textureName = "PACKAGE01";
				break;
			case CProductData.PRODUCT_TYPE.PACKAGE_2:
				textureName = "PACKAGE02";
				break;
			case CProductData.PRODUCT_TYPE.PACKAGE_3:
				textureName = "PACKAGE03";
				break;
			case CProductData.PRODUCT_TYPE.PACKAGE_4:
				textureName = "PACKAGE04";
				break;
			case CProductData.PRODUCT_TYPE.PACKAGE_5:
				textureName = "PACKAGE05";
				break;
			case CProductData.PRODUCT_TYPE.PACKAGE_6:
				textureName = "SOULPACK00";
				break;
			case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH:
				textureName = "PACKAGE00";
				break;
			// PACKAGE_GROWTH2 reuses PACKAGE04, the same icon as PACKAGE_4.
			case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2:
				textureName = "PACKAGE04";
				break;
			case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3:
				textureName = "PACKAGE06";
				break;
			case CProductData.PRODUCT_TYPE.FIRE_GHOSTNASSER:
				textureName = "GHOSTNASSER_FIRE";
				break;
			case CProductData.PRODUCT_TYPE.WATER_GHOSTNASSER:
				textureName = "GHOSTNASSER_WATER";
				break;
			case CProductData.PRODUCT_TYPE.FOREST_GHOSTNASSER:
				textureName = "GHOSTNASSER_FOREST";
				break;
			case CProductData.PRODUCT_TYPE.DARK_GHOSTNASSER:
				textureName = "GHOSTNASSER_DARK";
				break;
			case CProductData.PRODUCT_TYPE.LIGHT_GHOSTNASSER:
				textureName = "GHOSTNASSER_LIGHT";
				break;
			case CProductData.PRODUCT_TYPE.PACKAGE_STARTER:
				textureName = "STARTERPACKAGE";
				break;
			case CProductData.PRODUCT_TYPE.SOULSTONE_BLACKSKILLMON:
				textureName = "BLACKSKILLCHIC";
				break;
				
			// 소울 스톤 스크롤
			case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_1:
				textureName = "SOULSTONESCROLL00";
				break;
			case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_2:
				textureName = "SOULSTONESCROLL01";
				break;
			case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_3:
				textureName = "SOULSTONESCROLL02";
				break;
			case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_4:
				textureName = "SOULSTONESCROLL03";
				break;
			case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_5:
				textureName = "SOULSTONESCROLL04";
				break;				
			// The guild variants map to the same icons as their non-guild product types.
			case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:
				textureName = "SKILLCHIC";
				break;
			case CProductData.PRODUCT_TYPE.GUILD_FIRE_GHOSTNASSER:
				textureName = "GHOSTNASSER_FIRE";
				break;
			case CProductData.PRODUCT_TYPE.GUILD_WATER_GHOSTNASSER:
				textureName = "GHOSTNASSER_WATER";
				break;
			case CProductData.PRODUCT_TYPE.GUILD_FOREST_GHOSTNASSER:
				textureName = "GHOSTNASSER_FOREST";
				break;
			case CProductData.PRODUCT_TYPE.GUILD_DARK_GHOSTNASSER:
				textureName = "GHOSTNASSER_DARK";
				break;
			case CProductData.PRODUCT_TYPE.GUILD_LIGHT_GHOSTNASSER:
				textureName = "GHOSTNASSER_LIGHT";
				break;
				
			case CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX:
				textureName = "BRONZEBOX";
				break;
			case CProductData.PRODUCT_TYPE.GUILD_SILVER_BOX:
				textureName = "SILVERBOX";
				break;
			case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
				textureName = "HEROSCOLL00";
				break;
			case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:
				textureName = "HERODORNA00";
				break;
				
			case CProductData.PRODUCT_TYPE.GUILD_ITEM00:
				textureName = "ITEMSCROLL00";
				break;
				
			case CProductData.PRODUCT_TYPE.SUMMON_BLACKTRANSCEND:
				textureName = "BLACKTRANSCHIC";
				break;
		
		}
		
		return textureName;
	}
	
	public static string GetRewardText(CSDataLibrary.REWARD_TYPE reward_type, string value0, string value1, string value2)
	{
		// The format string is looked up as Text_RewardInfo_ plus the enum name, then filled from
		// whichever of value0..value2 the type uses. Types without a case, such as ADVENT_KEY,
		// return the localized string unformatted.
		string result_text = Localization.Get("Text_RewardInfo_"+reward_type.ToString());
		
		switch(reward_type)
		{
		case CSDataLibrary.REWARD_TYPE.HERO:
			{
				// For HERO, value0 is the hero id looked up in GameDataTable and value1 becomes
				// format argument 0. int.Parse throws on a non-numeric id, unlike the TryParse
				// calls in the sprite lookup.
				CSDataLibrary.CHeroData hero_data = GameDataTable.Instance().GetHeroInfo(int.Parse(value0));
				result_text = string.Format(result_text, value1, Localization.Get(hero_data.NAME));
			}
			break;
		case CSDataLibrary.REWARD_TYPE.ITEM:
			{
				CItemPerData item_per_data = GameDataTable.Instance().GetItemPerData(int.Parse(value1));
				// For ITEM, value1 selects the item data, whose minimum star is argument 0, and
				// value2 is argument 1.
				result_text = string.Format(result_text, item_per_data.GetMinStar(), value2);	
			}
			break;
		case CSDataLibrary.REWARD_TYPE.GOLD:
			{
				// For GOLD, value2 goes through GetMoneyUnit, so 1500000 becomes "1,500,000".
				result_text = string.Format(result_text, GetMoneyUnit(int.Parse(value2)));
			}
			break;
		case CSDataLibrary.REWARD_TYPE.CASH:
		case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
		case CSDataLibrary.REWARD_TYPE.FRIENDSHIP:
		case CSDataLibrary.REWARD_TYPE.HONOR:
		case CSDataLibrary.REWARD_TYPE.KEY:
		case CSDataLibrary.REWARD_TYPE.ARENA_KEY:
		case CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET:
		case CSDataLibrary.REWARD_TYPE.GEM_RED:
		case CSDataLibrary.REWARD_TYPE.GEM_BLUE:
		case CSDataLibrary.REWARD_TYPE.GEM_GREEN:
		case CSDataLibrary.REWARD_TYPE.GEM_YELLOW:
		case CSDataLibrary.REWARD_TYPE.GEM_GRAY:
		case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
		case CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL:
		case CSDataLibrary.REWARD_TYPE.RARE_SCROLL:
		case CSDataLibrary.REWARD_TYPE.JOB_SCROLL:
			{
				result_text = string.Format(result_text, value2);
			}
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_SCROLL:
		case CSDataLibrary.REWARD_TYPE.SELECT_SCROLL:
			{
				result_text = string.Format(result_text, value0);
			}
			break;
		case CSDataLibrary.REWARD_TYPE.GRINDER:
			{
				// GRINDER skips the type-based key and formats its own key directly with the
				// parsed value2.
				result_text = Localization.Format("Text_RewardInfo_GRINDER", int.Parse(value2) );
			}
			break;
		case CSDataLibrary.REWARD_TYPE.EXP2X:
			int timeDay = 0;
			int.TryParse(value2, out timeDay);
			// value2 is divided by 60 and then by 24 with integer division, so 4320 becomes 3 and
			// 1000 becomes 0.
			result_text = string.Format(result_text, timeDay/60/24);				
			break;
		case CSDataLibrary.REWARD_TYPE.RUNE:
			{
				CRunePerData rune_per_data = GameDataTable.Instance().GetRunePerData( int.Parse(value1) );
				// The grade text comes from a localization key built from the rune data's minimum
				// grade.
				string grade = Localization.Get( "Text_Rune_RUNEGRADE_" + rune_per_data.GetMinGrade() );
				result_text = string.Format(result_text, grade, value2);
			}
			break;
		case CSDataLibrary.REWARD_TYPE.GUILD_POINT:
			result_text = string.Format(result_text, value2 );
			break;
			case CSDataLibrary.REWARD_TYPE.USER_EXP:
			result_text = string.Format(result_text, value0 );
			break;
		}
		
		return result_text;
	}
	
	public static string GetRewardTextSimplicity(CSDataLibrary.REWARD_TYPE reward_type, string baseFormat, string value0, string value1, string value2)
	{
		// baseFormat supplies the key pattern, with {0} replaced by the reward type name before
		// lookup; "Text_X_{0}" with GOLD looks up "Text_X_GOLD". Unlike GetRewardText, this
		// version also formats ADVENT_KEY and uses the guild tender key for GRINDER.
		string result_text = Localization.Get( string.Format( baseFormat, reward_type.ToString() ) );		
		
		switch(reward_type)
		{
		case CSDataLibrary.REWARD_TYPE.HERO:
			{
				CSDataLibrary.CHeroData hero_data = GameDataTable.Instance().GetHeroInfo(int.Parse(value0));
				result_text = string.Format(result_text, value1, Localization.Get(hero_data.NAME) );				
				// After formatting, everything from the last '(' onward is cut, so "Name (x3)"
				// becomes "Name " with its trailing space kept. Text without '(' is left whole.
				int idx = result_text.LastIndexOf("(");
				if(idx >= 0)
					result_text = result_text.Remove(idx);
			}
			break;
		case CSDataLibrary.REWARD_TYPE.ITEM:
			{
				CItemPerData item_per_data = GameDataTable.Instance().GetItemPerData(int.Parse(value1));
				result_text = string.Format(result_text, item_per_data.GetMinStar(), value2);	
			}
			break;
		case CSDataLibrary.REWARD_TYPE.GOLD:
			{
				result_text = string.Format(result_text, GetMoneyUnit(int.Parse(value2)));
			}
			break;
		case CSDataLibrary.REWARD_TYPE.CASH:
		case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
		case CSDataLibrary.REWARD_TYPE.FRIENDSHIP:
		case CSDataLibrary.REWARD_TYPE.HONOR:
		case CSDataLibrary.REWARD_TYPE.KEY:
		case CSDataLibrary.REWARD_TYPE.ARENA_KEY:
		case CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET:
		case CSDataLibrary.REWARD_TYPE.GEM_RED:
		case CSDataLibrary.REWARD_TYPE.GEM_BLUE:
		case CSDataLibrary.REWARD_TYPE.GEM_GREEN:
		case CSDataLibrary.REWARD_TYPE.GEM_YELLOW:
		case CSDataLibrary.REWARD_TYPE.GEM_GRAY:
		case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
		case CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL:
		case CSDataLibrary.REWARD_TYPE.RARE_SCROLL:
		case CSDataLibrary.REWARD_TYPE.JOB_SCROLL:
		case CSDataLibrary.REWARD_TYPE.ADVENT_KEY:
			{
				result_text = string.Format(result_text, value2);
			}
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_SCROLL:
		case CSDataLibrary.REWARD_TYPE.SELECT_SCROLL:
			{
				result_text = string.Format(result_text, value0);
			}
			break;
		case CSDataLibrary.REWARD_TYPE.GRINDER:
			{
				result_text = Localization.Format("Text_GuildTender_RewardInfo_GRINDER", int.Parse(value2) );
			}
			break;
		case CSDataLibrary.REWARD_TYPE.EXP2X:
			int timeDay = 0;
			int.TryParse(value2, out timeDay);			
			result_text = string.Format(result_text, timeDay/60/24);				
			
			break;
		case CSDataLibrary.REWARD_TYPE.RUNE:
			{
				CRunePerData rune_per_data = GameDataTable.Instance().GetRunePerData( int.Parse(value1) );
				string grade = Localization.Get( "Text_Rune_RUNEGRADE_" + rune_per_data.GetMinGrade() );
				result_text = string.Format(result_text, grade, value2);
			}
			break;
		case CSDataLibrary.REWARD_TYPE.GUILD_POINT:
			result_text = string.Format(result_text, value2 );
			break;
		case CSDataLibrary.REWARD_TYPE.USER_EXP:
			result_text = string.Format(result_text, value0 );
			break;
			
		}
		
		return result_text;
	}
	
	public static string GetGemTexturePath(CSDataLibrary.REWARD_TYPE gem_type, int grade)
	{        
        // Builds all six paths, then returns the one for the gem type. The grade is appended after
        // a literal 0, so grade 3 gives "etc/Gem_R03" and grade 12 gives "etc/Gem_R012". Rainbow
        // ignores the grade, and non-gem reward types return the empty string.
        string red_path = "etc/Gem_R0" + grade;
		string blue_path = "etc/Gem_B0" + grade;
		string green_path = "etc/Gem_G0" + grade;
		string yellow_path = "etc/Gem_Y0" + grade;
		string gray_path = "etc/Gem_D0" + grade;
		string rainbow_path = "etc/stone_rainbow";
		
		switch(gem_type)
		{
		case CSDataLibrary.REWARD_TYPE.GEM_RED:
			return red_path;
		case CSDataLibrary.REWARD_TYPE.GEM_BLUE:
			return blue_path;
		case CSDataLibrary.REWARD_TYPE.GEM_GREEN:
			return green_path;
		case CSDataLibrary.REWARD_TYPE.GEM_YELLOW:
			return yellow_path;
		case CSDataLibrary.REWARD_TYPE.GEM_GRAY:
			return gray_path;
		case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
			return rainbow_path;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// 객체 프로퍼티 또는 필드 전체 변환
	/// </summary>
	/// <param name="s"></param>
	/// <param name="obj"></param>
	/// <returns></returns>
	public static string FormatProperty(string fmt, UnityEngine.Object obj, object defaultValue = null)
	{
		// Turns named placeholders into numbered ones using reflection on obj. Each distinct name
		// inside braces is looked up as a public field, then as a public property, and replaced by
		// its index. Example: "{Name} Lv.{Level:D2}" becomes "{0} Lv.{1:D2}" with the values of
		// Name and Level.
		List<string> keyList = new List<string>();
		List<object> valueList = new List<object>();

		string tempFmt = fmt;
		string key;
		
		int posStart = 0;
		while(posStart != -1)
		{
			// Scanning reads the untouched fmt while the rewrites go into tempFmt, so positions
			// found here stay valid as names are replaced.
			posStart = fmt.IndexOf('{', posStart );
			if( posStart > -1 )
			{
				posStart++;
				// A name ends at the first ',', ':' or '}', which keeps any alignment or format
				// specifier. Each '{' must be followed by one of these characters; otherwise
				// posEnd is -1 and Substring throws.
				int posEnd = fmt.IndexOfAny( ",:}".ToCharArray(), posStart );
				key = fmt.Substring(posStart, posEnd - posStart );
				if( keyList.Contains(key) ) continue; //중복은 말고
				
				Type tp = obj.GetType();
				// A name that is neither a field nor a property gets defaultValue. When that is
				// null, string.Format prints an empty string for it.
				object value = defaultValue;
				FieldInfo fi =  tp.GetField(key);
				if( fi != null )
				{												
					value = fi.GetValue(obj);
				}
				else
				{
					PropertyInfo pi = tp.GetProperty(key);
					if( pi != null )
					{
						value = pi.GetValue(obj, null);
					}
				}
				
				// Replace rewrites every occurrence of "{"+key at once, so a name used twice
				// shares one index and later visits skip it.
				tempFmt = tempFmt.Replace("{" + key, "{"+valueList.Count);
				
				valueList.Add( value );
				keyList.Add(key);
			}
		}
				
		return string.Format(tempFmt, valueList.ToArray());		
	}
	
	/// <summary>
	/// 딕셔너리 내용으로 변환
	/// </summary>
	/// <param name="s"></param>
	/// <param name="obj"></param>
	/// <returns></returns>
	public static string FormatPropertyDict(string fmt, Dictionary<string, string> dict, object defaultValue = null)
	{
		// Same placeholder rewrite as FormatProperty, with values read from dict; keys not in dict
		// get defaultValue.
		List<string> keyList = new List<string>();
		List<object> valueList = new List<object>();

		string tempFmt = fmt;
		string key;
		
		int posStart = 0;
		while(posStart != -1)
		{
			posStart = fmt.IndexOf('{', posStart );
			if( posStart > -1 )
			{
				posStart++;
				int posEnd = fmt.IndexOfAny( ",:}".ToCharArray(), posStart );
				key = fmt.Substring(posStart, posEnd - posStart );
				if( keyList.Contains(key) ) continue; //중복은 말고
				
				object value = defaultValue;
				if( dict.ContainsKey(key) )
				{
					value = dict[key];
															
					Type valueType = typeof(string);
					// Dictionary values are strings, so when a format specifier follows ':' the
					// value is converted first: 'D' converts to int, every other specifier to
					// float. Example: "{gold:D}" with gold = "1500" formats int 1500. A
					// non-numeric string makes Convert.ChangeType throw.
					if( fmt[posEnd] == ':' )
					{
						switch( fmt[posEnd+1] )
						{
							//formatProvider 참
							case 'D': valueType = typeof(int); break; //Decimal
							case 'F': 
							case 'P': 
							case 'R': valueType = typeof(float); break; //Fixed Point,	Percent, Roundtrip/Round-trip
							default: valueType = typeof(float); break;
						}
					
						value = Convert.ChangeType(value, valueType);
					}
				}					
				tempFmt = tempFmt.Replace("{" + key, "{"+valueList.Count);
				
				valueList.Add( value );
				keyList.Add(key);
			}
		}
				
		return string.Format(tempFmt, valueList.ToArray());		
	}
	
	// 보석 색상별 경로 리턴
	public static string GetGemTexturePath(GEM_TYPE gem_type, int grade)
	{        
        // Same path rules as the REWARD_TYPE overload, selected by GEM_TYPE instead.
        string red_path = "etc/Gem_R0" + grade;
		string blue_path = "etc/Gem_B0" + grade;
		string green_path = "etc/Gem_G0" + grade;
		string yellow_path = "etc/Gem_Y0" + grade;
		string gray_path = "etc/Gem_D0" + grade;
		string rainbow_path = "etc/stone_rainbow";
		
		switch(gem_type)
		{
		case GEM_TYPE.RED_GEM:
			return red_path;
		case GEM_TYPE.BLUE_GEM:
			return blue_path;
		case GEM_TYPE.GREEN_GEM:
			return green_path;
		case GEM_TYPE.YELLOW_GEM:
			return yellow_path;
		case GEM_TYPE.GRAY_GEM:
			return gray_path;
		case GEM_TYPE.RAINBOW_GEM:
			return rainbow_path;
		}
		return string.Empty;
	}
	
	//==============================================================================
	//	Math
	//==============================================================================
	public static float StepValue(float v, float step)
	{
		// Rounds v to the nearest multiple of step by comparing the floor and ceiling multiples; a
		// tie goes to the ceiling. Example: v 7 with step 5 gives 5, and v 7.5 gives 10. step must
		// be non-zero.
		float res0 = Mathf.Floor(v/step)*step;
		float res1 = Mathf.Ceil(v/step)*step;
		return (Mathf.Abs(res0-v) < Mathf.Abs(res1-v))? res0: res1;
	}
	
	public static float SinFactor( float v)
	{
		// Clamps v to 0..1 and maps it onto the first quarter of a sine wave, an ease-out curve: 0
		// gives 0, 0.5 gives about 0.707, and 1 gives 1.
		v = Mathf.Clamp01(v);
		return Mathf.Sin(v * Mathf.PI * 0.5f);		
	}
	
	public static string GetMoneyUnit(int nValue)
	{
		// N0 adds the culture's group separators with no decimals. Replacing '.' with ',' makes
		// cultures that group with dots print commas too, so 1234567 prints "1,234,567".
		return string.Format("{0:N0}", nValue).Replace('.', ',');
	}
	
	public static string GetMoneyUnit(long nValue)
	{
		// Same formatting for long amounts beyond the int range.
		return string.Format("{0:N0}", nValue).Replace('.', ',');
	}
	
	public static bool WordLimitChecker(string str, int LengthMin, int LengthMax, bool bEmpty)
	{
		// Trims first, so surrounding spaces do not count toward the length. True is returned when
		// the trimmed text is empty, shorter than LengthMin or longer than LengthMax; false when
		// it fits. Example: min 2, max 8, "  abc " trims to "abc" and returns false. str must not
		// be null.
		str = str.Trim();
		if(string.IsNullOrEmpty(str) || LengthMin > str.Length || LengthMax < str.Length)
		{
			if(bEmpty && str.Contains(" "))
				return true;
			else
				return true;
		}
		else
			return false;
	}
	
	public static GameObject[] GetPlayers(string tag)
	{
		// FindGameObjectsWithTag returns only active objects and throws for a tag that is not
		// defined.
		return GameObject.FindGameObjectsWithTag(tag);
	}
	
	public static bool IsSummonHero(PlayerController PC)
	{
		if(PC == null)
			return false;
		
		// Decides from the last digit of the character number only: 12345 gives true, 12344 gives
		// false.
		string No = PC.characterInfo.No.ToString();
		
		char v = No.Last<char>();
		
		if(v == '5')
		{// 소환 전투원
			return true;
		}
		
		return false;
	}
	
	public static bool IsTotem(PlayerController PC)
	{
		if(PC == null)
		{
			return false;
		}

		string name = PC.gameObject.name;
		// Case-insensitive check on the GameObject's name, so any name containing "totem", such as
		// "FireTotem(Clone)", counts.
		return name.ToUpper().IndexOf( "TOTEM" ) != -1;
	}
	
	public static GameObject GetPageDoor()
	{
		// Loads the prefab once into PageDoorPrefab, then instantiates a fresh, renamed copy per
		// call. Returns null when the Resources path has no prefab.
		if(PageDoorPrefab == null)
		{
			PageDoorPrefab = Resources.Load<GameObject>("PageDoor/Camera_LoadingPage");
		}
		
		if(PageDoorPrefab)
		{
			GameObject go = GameObject.Instantiate(PageDoorPrefab) as GameObject;
			go.name = "Loading_PageDoor";
			return go;
		}
		return null;
	}
	
	public static void ChangeLayer(GameObject go, int layer, bool includeInactive)
	{
		// GetComponentsInChildren includes go itself, so the root and its descendants all get the
		// layer; inactive descendants are included only when includeInactive is true.
		Transform[] list = go.GetComponentsInChildren<Transform>(includeInactive);
		
		foreach(Transform trans in list)
		{
			trans.gameObject.layer = layer;
		}
	}
	
	/// <summary>
	/// CHGlobalGO slot under which GetBattleInfo caches the enterBattleInfo object.
	/// </summary>
	private static string enter_battle_info_key = "enterBattleInfo";
	public static EnterBattleInfo GetBattleInfo()
	{
		// Checks the cache, then searches by name. A found object is cached for later calls; a
		// miss returns null and caches nothing.
		GameObject battleInfoObj = CHGlobalGO.Instance().GetGlobalGO( UtilFunctions.enter_battle_info_key );
		
		if( battleInfoObj == null ){
			
			// 1차 시도...
			battleInfoObj = GameObject.Find("enterBattleInfo");
			
			if( battleInfoObj != null )
			{
				CHGlobalGO.Instance().SetGlobalGO( UtilFunctions.enter_battle_info_key, battleInfoObj );
			}
			else
			{
				return null;
			}
		}
		
		// The object may lack EnterBattleInfo, in which case GetComponent returns null.
		return battleInfoObj.GetComponent<EnterBattleInfo>();
	}
	
	public static bool CheckDungeonCost(WORLD_TYPE worldType, int act, int stage, DUNGEON_DIFFICULTY difficulty, out string error, out MessageBox.PopupType type)
	{
		// Returns true when the player can pay for the stage. On false, error holds localized text
		// and type tells the caller which popup to show. Guild practice and guild arena pass
		// without any stage lookup.
		error = string.Empty;
		type = MessageBox.PopupType.POPUP_OK;
		
		UserInfo info = UserDataManager.Instance().userinfo;
		if(info == null)
		{
			error = Localization.Get("Text_UserInfo_Is_Null");
			type = MessageBox.PopupType.POPUP_OK;
			return false;
		}
		
		if(worldType == WORLD_TYPE.GUILDPRACTICE || worldType == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
		{
			return true;
		}
		else if(worldType == WORLD_TYPE.GUILDARENA)
		{
			return true;
		}
		
		WorldDungeonRewardData stageInfo = GameDataTable.Instance().GetStageRewardInfo(worldType, act, stage, difficulty);
		// An act of 0 in the looked-up reward data is treated as stage not found.
		if(stageInfo.act == 0)
		{
			error = Localization.Get("Text_Not_Found_StageInfo");
			type = MessageBox.PopupType.POPUP_OK;
			return false;
		}
		
		// Each mode compares its own counter with the stage cost. GUILDRAID and WORLDBOSS instead
		// cap the usage counts at 3 and 2 regardless of cost, and any mode not listed uses the
		// general dungeonCost.
		switch(worldType)
		{
		case WORLD_TYPE.ARENA_OFFENSE:
		case WORLD_TYPE.ARENATWO:
			if(info.arenaCost < stageInfo.cost)
			{
				error = Localization.Get("Text_NotEnoughArena");
				type = MessageBox.PopupType.POPUP_OK;
				return false;
			}
			break;
		case WORLD_TYPE.GOLDENCAT:
			if(info.goldenticket < stageInfo.cost)
			{
				error = Localization.Get("Text_NotEnoughGoldenTicket");
				type = MessageBox.PopupType.POPUP_OK;
				return false;
			}
			break;
		case WORLD_TYPE.SOUL:
			if(info.soulDungeonCost < stageInfo.cost)
			{
				error = Localization.Get("Text_Soul_Cash");
                // SOUL and the guerilla reset case return a yes/no popup type; every other failure
                // uses OK.
                type = MessageBox.PopupType.POPUP_YESNO;
				return false;
			}
			break;
		case WORLD_TYPE.GUERILLA:
			// GUERILLA first requires guerillaCost above 0, then also checks the shared
			// dungeonCost against the stage cost.
			if(info.guerillaCost <= 0)
			{
				error = Localization.Get("Text_GuerillaReset_01");
				type = MessageBox.PopupType.POPUP_YESNO;
				return false;
			}
			if(info.dungeonCost < stageInfo.cost)
			{
				error = Localization.Get("Text_NotEnoughCost");
				type = MessageBox.PopupType.POPUP_OK;
				return false;
			}
			break;
		case WORLD_TYPE.ADVENT:
			if(info.adventCost < stageInfo.cost)
			{
				error = Localization.Get("Text_NotEnoughAdvent");
				type = MessageBox.PopupType.POPUP_OK;
				return false;
			}
			break;
		case WORLD_TYPE.GUILDRAID:
			if(UserDataManager.Instance().myRaidCost >= 3)
			{
				error = Localization.Get("Text_NotEnoughRaidCount");
				type = MessageBox.PopupType.POPUP_OK;
				return false;
			}
			break;
		case WORLD_TYPE.WORLDBOSS:
			if(UserDataManager.Instance().MyWorldBossCost >= 2)
			{
				error = Localization.Get("Text_NotEnoughWorldBossCount");
				type = MessageBox.PopupType.POPUP_OK;
				return false;
			}
			break;
		default:
			if(info.dungeonCost < stageInfo.cost)
			{
				error = Localization.Get("Text_NotEnoughCost");
				type = MessageBox.PopupType.POPUP_OK;
				return false;
			}
			break;
		}
		
		type = MessageBox.PopupType.POPUP_OK;
		return true;
	}

	public static IEnumerator BattleProcess(Party enterParty)
	{
		Party enemyParty = null;
		Dictionary<long, CharacterInformation> enemyCharacters = null;
		
		// Random.Range with int bounds excludes its maximum, so the chosen arena party index runs
		// from 1 to GetArenaPartyLength() - 1.
		int randomValue = UnityEngine.Random.Range(1, GameDataTable.Instance().GetArenaPartyLength());
		
		enemyParty = GameDataTable.Instance().GetArenaPartyInfo(randomValue);
		enemyCharacters = GameDataTable.Instance().GetArenaHeroInfo(randomValue);
		// A null party ends the coroutine silently. An empty one yields on an OK message box
		// before ending.
		if(enemyParty == null)
		{
			yield break;
		}
		
		if(enemyParty.Count == 0)
		{
			yield return MessageBox.ShowOk("Text_OpponentDeckIsEmpty", delegate(bool result)
			{
				return;
			});
			yield break;
		}

		GameObject uiRoot = UtilFunctions.GetUIRoot();
		if(uiRoot != null)
		{
			// Entry goes through the world map when the UI root carries WorldMapScript, which then
			// closes its party screen. Otherwise it goes through the battle HUD's existing
			// EnterStageScript, and with neither only an error is logged.
			WorldMapScript worldmapScript = uiRoot.GetComponent<WorldMapScript>();
			if(null != worldmapScript)
			{
				EnterStageScript newEnterStageScript = worldmapScript.BuildEnterStageScript();
				newEnterStageScript.InitializeArenaTwo(enterParty, UserDataManager.Instance().charInfo, enemyParty, enemyCharacters, "Test", 50);
				
				worldmapScript.CloseBattleParty();
			}
			else
			{
				// QuestInfoSend 에서 호출 되었다고 생각하면 됨
				UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
				if(null != battleHud)
				{
					battleHud.enterStageScript.InitializeArenaTwo(enterParty, UserDataManager.Instance().charInfo, enemyParty, enemyCharacters, "Test", 50);
				}
				else
				{
					UnityEngine.Debug.LogError("UtilFunctions.worldmapScript or battleHud is null");
				}
			}
		}
		else
		{
			Debug.LogError("[UtilFunctions.BattleProcess]uiRoot is null");
		}
	}
	
	public static IEnumerator BattleProcessForFriendBattle(MonoBehaviour target, Party enterParty, FriendInformation friendInfo)
	{
		Party enemyParty = null;
		Dictionary<long, CharacterInformation> enemyCharacters = null;
		
		// Shows a loading spinner, then runs GetUserParty as a nested coroutine on target so this
		// one waits for it to finish. The callback writes the captured locals, which are read
		// after the yield.
		GameObject loading = GetLoadingProgress();
		yield return target.StartCoroutine(UserDataManager.Instance().GetUserParty(friendInfo.nfguid, PARTY_TYPE.FRIEND_BATTLE, 0, delegate(Party party, Dictionary<long, CharacterInformation> characters)
		{
			enemyParty = party;
			enemyCharacters = characters;
		}));
		// SetDestroy is sent whether or not a party came back, before the null and empty checks.
		loading.SendMessage("SetDestroy");
		
		if(enemyParty == null)
		{
			yield break;
		}
		
		if(enemyParty.Count == 0)
		{
			yield return MessageBox.ShowOk("Text_OpponentDeckIsEmpty", delegate(bool result)
			{
				return;
			});
			yield break;
		}
		
		GameObject uiRoot = UtilFunctions.GetUIRoot();
		if(uiRoot != null)
		{
			WorldMapScript worldmapScript = uiRoot.GetComponent<WorldMapScript>();
			if(null != worldmapScript)
			{
				EnterStageScript newEnterStageScript = worldmapScript.BuildEnterStageScript();
				// The final false separates a friend battle from the guild member variant, which
				// passes true.
				newEnterStageScript.InitializeFriendBattle(enterParty, UserDataManager.Instance().charInfo, enemyParty, enemyCharacters, 
					friendInfo.name, friendInfo.level, false);
				
				worldmapScript.CloseBattleParty();
			}
			else
			{
				// QuestInfoSend 에서 호출 되었다고 생각하면 됨
				UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
				if(null != battleHud)
				{
					// The HUD path clones the HUD's EnterStageScript object, detaches the copy to
					// the scene root and initializes the copy, so the HUD's own instance keeps its
					// state.
					GameObject newInst = MakeClone( battleHud.enterStageScript.gameObject );
					newInst.transform.parent = null;
					
					EnterStageScript newEnterStageScript = newInst.GetComponent<EnterStageScript>();
					newEnterStageScript.InitializeFriendBattle(enterParty, UserDataManager.Instance().charInfo, enemyParty, enemyCharacters, 
						friendInfo.name, friendInfo.level, false);
				}
				else
				{
					UnityEngine.Debug.LogError("UtilFunctions.worldmapScript or battleHud is null");
				}
			}
		}
		else
		{
			Debug.LogError("[FriendInfoSlot.BattleProcess]uiRoot is null");
		}
	}
	
	public static IEnumerator BattleProcessForGuildMemberBattle(MonoBehaviour target, Party enterParty, long nfGUID, string enemyNick, int enemyLv)
	{
		Party enemyParty = null;
		Dictionary<long, CharacterInformation> enemyCharacters = null;
		
		// Same flow as BattleProcessForFriendBattle, but the opponent's guid, nickname and level
		// are passed in directly, and true is passed as the last InitializeFriendBattle argument.
		GameObject loading = GetLoadingProgress();
		yield return target.StartCoroutine(UserDataManager.Instance().GetUserParty(nfGUID, PARTY_TYPE.FRIEND_BATTLE, 0, delegate(Party party, Dictionary<long, CharacterInformation> characters)
		{
			enemyParty = party;
			enemyCharacters = characters;
		}));
		loading.SendMessage("SetDestroy");
		
		if(enemyParty == null)
		{
			yield break;
		}
		
		if(enemyParty.Count == 0)
		{
			yield return MessageBox.ShowOk("Text_OpponentDeckIsEmpty", delegate(bool result)
			{
				return;
			});
			yield break;
		}
		
		GameObject uiRoot = UtilFunctions.GetUIRoot();
		if(uiRoot != null)
		{
			WorldMapScript worldmapScript = uiRoot.GetComponent<WorldMapScript>();
			if(null != worldmapScript)
			{
				EnterStageScript newEnterStageScript = worldmapScript.BuildEnterStageScript();
				newEnterStageScript.InitializeFriendBattle(enterParty, UserDataManager.Instance().charInfo, enemyParty, enemyCharacters, 
					enemyNick, enemyLv, true);
				
				worldmapScript.CloseBattleParty();
			}
			else
			{
				// QuestInfoSend 에서 호출 되었다고 생각하면 됨
				UIBattleHUD battleHud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
				if(null != battleHud)
				{
					// 해당 오브젝트는 싱글톤 GO 이기 때문에 복사를 해줌..
					GameObject newInst = MakeClone( battleHud.enterStageScript.gameObject );
					newInst.transform.parent = null;
					
					EnterStageScript newEnterStageScript = newInst.GetComponent<EnterStageScript>();
					newEnterStageScript.InitializeFriendBattle(enterParty, UserDataManager.Instance().charInfo, enemyParty, enemyCharacters, 
						enemyNick, enemyLv, true);
				}
				else
				{
					UnityEngine.Debug.LogError("UtilFunctions.worldmapScript or battleHud is null");
				}
			}
		}
		else
		{
			Debug.LogError("[FriendInfoSlot.BattleProcess]uiRoot is null");
		}
	}
	
	public static bool CheckDungeonOpen(WORLD_TYPE worldType, int act, int stage, DUNGEON_DIFFICULTY difficult, out string msg)
	{
		// Returns true when the stage may be entered; on false, msg carries the reason. When the
		// stage data is missing, msg is a raw localization key; when the stage is closed, it is
		// already localized text.
		msg = string.Empty;
		if(worldType == WORLD_TYPE.GUILDPRACTICE || worldType == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
		{
			return true;
		}
		
		WorldDungeonRewardData stageInfo = GameDataTable.Instance().GetStageRewardInfo(worldType, act, stage, difficult);
		if(stageInfo.act == 0)
		{
			msg = "Text_Not_Found_StageInfo";
			return false;
		}
		
		// These modes skip the per-user stage record and are open as soon as their stage data
		// exists.
		if(worldType == WORLD_TYPE.ARENA_OFFENSE || worldType == WORLD_TYPE.FRIEND_BATTLE || worldType == WORLD_TYPE.GUILDRAID
			|| worldType == WORLD_TYPE.GUILDPRACTICE || worldType == WORLD_TYPE.ARENATWO || worldType == WORLD_TYPE.GUILDARENA || worldType == WORLD_TYPE.WORLDBOSS)
		{
			return true;
		}
			
		StageInfo current = UserDataManager.Instance().GetStageInfo(worldType, act, stage, difficult);
		// A stage the user has no record of counts as closed, the same as CLOSED being set. Modes
		// with no message case return false with msg empty.
		if(current == null || current.CLOSED == true)
		{
			switch(worldType)
			{
			case WORLD_TYPE.GUERILLA:
				msg = Localization.Get("Text_Guerilla_Closed");
				break;
			case WORLD_TYPE.PROP:
				msg = Localization.Get("Text_Prop_Closed");
				break;
			case WORLD_TYPE.ADVENT:
				msg = Localization.Get("Text_HeroAdvent_Closed");
				break;
			case WORLD_TYPE.EXAM:
				msg = Localization.Get("Text_TowerOfExam_Closed");
				break;
			case WORLD_TYPE.GOLDENCAT:
				msg = Localization.Get("Text_Goldencat_Closed");
				break;
			case WORLD_TYPE.SOUL:
				msg = Localization.Get("Text_Soul_Closed");
				break;
			case WORLD_TYPE.CULVERT:
				msg = Localization.Get("Text_Culvet_Closed");
				break;
			}
			return false;
		}
		return true;
	}
	
	public static bool AvailAutoButton(WORLD_TYPE worldType, int act, int stage, DUNGEON_DIFFICULTY difficult)
	{
		// Auto play is refused for unknown stages and for the listed modes. Every other mode
		// allows it only after the user has cleared that exact stage.
		WorldDungeonRewardData stageInfo = GameDataTable.Instance().GetStageRewardInfo(worldType, act, stage, difficult);
		if(stageInfo.act == 0)
		{
			return false;
		}
		
		switch(worldType)
		{
			case WORLD_TYPE.ARENA_DEFENCE_DECK:
			case WORLD_TYPE.ARENA_OFFENSE:
			case WORLD_TYPE.SOUL:
			case WORLD_TYPE.EXAM:
			case WORLD_TYPE.FRIEND_BATTLE:
			case WORLD_TYPE.GUILDRAID:
			case WORLD_TYPE.GUILDPRACTICE:
			case WORLD_TYPE.GUILDPRACTICE_CONTINUE:
			case WORLD_TYPE.ARENATWO:
			case WORLD_TYPE.CULVERT:
			case WORLD_TYPE.GUILDARENA:
			case WORLD_TYPE.GUILDARENA_DEFENCE_DECK:
				return false;
			default:
		{
			StageInfo current = UserDataManager.Instance().GetStageInfo(worldType, act, stage, difficult);
			if(current == null || current.clear == false)
			{
				return false;
			}
			return true;
			}
		}
	}
	
	/// <summary>
	/// Shows days plus one smaller unit: hours when there are any, otherwise minutes. Example: 2
	/// days 3 hours 40 minutes shows days and hours; 25 minutes shows minutes only. Under one
	/// minute, or a negative span, gives an empty string; only non-empty text is wrapped in
	/// Text_GuildRaid_RemainTime.
	/// </summary>
	public static string MakeRemainTimeStr(WORLD_TYPE worldType, TimeSpan remainTimeSpan)
	{
		string remainString = string.Empty;
		if(remainTimeSpan.Days > 0)
		{
			string remainDay = Localization.Format("Text_Days", remainTimeSpan.Days, Localization.Get("days"));
			remainString += remainDay;
		}

		if(remainTimeSpan.Hours > 0)
		{
			// The space is added even when no day part came first, which leaves a leading space.
			remainString += " ";
			string remainHours = Localization.Format("Text_Hours", remainTimeSpan.Hours, Localization.Get("hours"));
			remainString += remainHours;
		}
		else if(remainTimeSpan.Minutes > 0)
		{
			remainString += " ";
			string remainMinutes = Localization.Format("Text_Minutes", remainTimeSpan.Minutes, Localization.Get("minutes"));
			remainString += remainMinutes;
		}
		
		if(remainString.Length > 0)
		{
			remainString = Localization.Format("Text_GuildRaid_RemainTime", remainString);
		}
		return remainString;
	}
	
	public static string MakeRemainTimeStr(WORLD_TYPE worldType, DateTime closeTime)
	{
		// Remaining time is measured against UserDataManager.Instance().Now rather than
		// DateTime.Now.
		TimeSpan remainTimeSpan = closeTime - UserDataManager.Instance().Now;
		return MakeRemainTimeStr(worldType, remainTimeSpan);
	}
	
	public static string CheckDungeonLevel(WORLD_TYPE worldType, int act, int stage, DUNGEON_DIFFICULTY difficulty)
	{
		string result = null;
		
		// stage is a 1-based index into this table: stage 3 gives "[" plus the localized
		// Text_PropDungeon_Hard plus "]". Stages above 10 return null.
		string[] level_str = new string[]{"Easy", "Normal", "Hard", "Hell", "Penance", "Cry", "Inferno", "Intimate", "Eternity", "Boss"};
		
		if(level_str.Length > stage-1)
		{
			result = "[" + Localization.Get("Text_PropDungeon_" + level_str[stage-1]) + "]";
		}
		
		return result;
	}
	
	public static PROPERTY_TYPE EnterCulvertProp( int DungeonAct )
	{
		// Acts 1 to 5 map to the five properties; any other act returns PROPERTY_TYPE.None.
		PROPERTY_TYPE prop = PROPERTY_TYPE.None;
		switch( DungeonAct )
		{
			case 1:		prop = PROPERTY_TYPE.Water;		break;
			case 2:		prop = PROPERTY_TYPE.Forest;	break;
			case 3:		prop = PROPERTY_TYPE.Fire;		break;
			case 4:		prop = PROPERTY_TYPE.Dark;		break;
			case 5:		prop = PROPERTY_TYPE.Light;		break;
		}
		
		return prop;
	}

	public static WorldMapScript.ECurrentMenu ConvertToQuestShortCut(QUEST_SHORTCUT shortcut)
	{
		// EXAM and EXAM_HARD open the same tower menu; unmapped shortcuts fall back to Town.
		switch(shortcut)
		{
			case QUEST_SHORTCUT.ADVENT:							return WorldMapScript.ECurrentMenu.HeroAdvent;
			case QUEST_SHORTCUT.WORLDBOSS:						return WorldMapScript.ECurrentMenu.WorldBoss;
			case QUEST_SHORTCUT.ARENA_OFFENSE:					return WorldMapScript.ECurrentMenu.Arena;
			case QUEST_SHORTCUT.PROP:							return WorldMapScript.ECurrentMenu.PropDungeon;
			case QUEST_SHORTCUT.SOUL:							return WorldMapScript.ECurrentMenu.Soul;
			case QUEST_SHORTCUT.FRIENDSHIP:						return WorldMapScript.ECurrentMenu.Friend;
			
			case QUEST_SHORTCUT.HERO_FUSION:					return WorldMapScript.ECurrentMenu.Inventory_HeroFusion;
			case QUEST_SHORTCUT.HERO_AWAKE:						return WorldMapScript.ECurrentMenu.Inventory_HeroAwake;
			case QUEST_SHORTCUT.HERO_TRANS:						return WorldMapScript.ECurrentMenu.Inventory_HeroTrans;
			case QUEST_SHORTCUT.HERO_TRANS_FUSION:				return WorldMapScript.ECurrentMenu.Inventory_HeroLimitBreak;
			
			case QUEST_SHORTCUT.HERO_SUMMON:					return WorldMapScript.ECurrentMenu.CrystalShop_Summon;
			case QUEST_SHORTCUT.HERO_MIX:						return WorldMapScript.ECurrentMenu.HeroMix;
			case QUEST_SHORTCUT.ITEM_FUSION:					return WorldMapScript.ECurrentMenu.Inventory_Item;
			case QUEST_SHORTCUT.ITEM_GRINDER:					return WorldMapScript.ECurrentMenu.Inventory_Grinder;
			
			case QUEST_SHORTCUT.EXAM_HARD:
			case QUEST_SHORTCUT.EXAM:							return WorldMapScript.ECurrentMenu.TowerOfExam;
			case QUEST_SHORTCUT.CULVERT:						return WorldMapScript.ECurrentMenu.Culvert;
			
			case QUEST_SHORTCUT.SOUL_EXTRACT:					return WorldMapScript.ECurrentMenu.Craft_SoulExtract;
			
			case QUEST_SHORTCUT.GUILDARENA:						return WorldMapScript.ECurrentMenu.GuildWar;
			case QUEST_SHORTCUT.GUILDRAID:						return WorldMapScript.ECurrentMenu.GuildRaid;
			case QUEST_SHORTCUT.GOLDENCAT:						return WorldMapScript.ECurrentMenu.GoldenCat;
				
			case QUEST_SHORTCUT.GUERILLA:						return WorldMapScript.ECurrentMenu.Guerilla;
				
			default:											return WorldMapScript.ECurrentMenu.Town;
		}
	}

	public static PARTY_TYPE GetWorldBossPartyType( int Act )
	{
		// Acts 1 to 5 map to the five elemental world boss parties in this sequence; other acts
		// log a warning and return NONE.
		switch( Act )
		{
			case 1:					return PARTY_TYPE.WORLDBOSS_FIRE;
			case 2:					return PARTY_TYPE.WORLDBOSS_WATER;
			case 3:					return PARTY_TYPE.WORLDBOSS_FOREST;
			case 4:					return PARTY_TYPE.WORLDBOSS_DARK;
			case 5:					return PARTY_TYPE.WORLDBOSS_LIGHT;
			default:
				Debug.LogWarning( "Not Find WorldBoss PartyType Prop" );
				return PARTY_TYPE.NONE;
		}
	}	
	
	public static bool IstWorldBossParty( PARTY_TYPE type )
	{
		// True for the generic WORLDBOSS party and for all five elemental variants.
		switch( type )
		{
			case PARTY_TYPE.WORLDBOSS:
			case PARTY_TYPE.WORLDBOSS_FIRE:
			case PARTY_TYPE.WORLDBOSS_WATER:
			case PARTY_TYPE.WORLDBOSS_FOREST:
			case PARTY_TYPE.WORLDBOSS_DARK:
			case PARTY_TYPE.WORLDBOSS_LIGHT:
				return true;
			default:
				return false;
		}
	}	
	
	public static void ApplyCostume(GameObject originalInst, GameObject costumeInst)
	{
		// Apply Components
		{
			// Moves gameplay behaviour from the original character to its costume instance: the
			// costume's own skills and passive scripts are destroyed, then copies of the
			// original's components are added with their public fields. Object.Destroy takes
			// effect at the end of the frame, so toss_skill entries can still be read in the copy
			// loop below.
			PlayerController original_pc = originalInst.GetComponent<PlayerController>();
			Skill[] originals_skill = originalInst.GetComponents<Skill>();
			LeaderScript originalr_leader = originalInst.GetComponent<LeaderScript>();
			PassiveScript originalr_passive = originalInst.GetComponent<PassiveScript>();
			EffectController originalr_efcont = originalInst.GetComponent<EffectController>();
			PassiveStack originalr_PassiveStack = originalInst.GetComponent<PassiveStack>();
			AddStatus_WorldType originalr_WorldAddStatus = originalInst.GetComponent<AddStatus_WorldType>();
			
			PlayerController toss_pc = costumeInst.GetComponent<PlayerController>();
			Skill[] toss_skill = costumeInst.GetComponents<Skill>();
			LeaderScript tossr_leader = costumeInst.GetComponent<LeaderScript>();
			PassiveScript tossr_passive = costumeInst.GetComponent<PassiveScript>();
			EffectController tossr_efcont = costumeInst.GetComponent<EffectController>();
			PassiveStack tossr_PassiveStack = costumeInst.GetComponent<PassiveStack>();
			AddStatus_WorldType tossr_WorldAddStatus = costumeInst.GetComponent<AddStatus_WorldType>();
			
			//면역 상태 복사
			toss_pc.ImmuneFlags = original_pc.ImmuneFlags;
			
			//Destroy
			if(toss_skill != null)
			{
				for(int i=0; i<toss_skill.Length; ++i)
				{
					// Skills flagged bNoChangeCosutme stay on the costume; the copy loop refreshes
					// them with CapyValue instead of adding a copy.
					if(toss_skill[i].bNoChangeCosutme) continue;
					
					toss_skill[i].enabled = false;
					UnityEngine.Object.Destroy(toss_skill[i]);
				}
			}
			if(tossr_leader != null)		{ tossr_leader.enabled = false; UnityEngine.Object.Destroy(tossr_leader); }
			if(tossr_passive	!= null)	{ tossr_passive.enabled = false; UnityEngine.Object.Destroy(tossr_passive); }
			if(tossr_PassiveStack	!= null)	{ tossr_PassiveStack.enabled = false; UnityEngine.Object.Destroy(tossr_PassiveStack); }
			if(tossr_WorldAddStatus != null) {tossr_WorldAddStatus.enabled = false; UnityEngine.Object.Destroy(tossr_WorldAddStatus); }
			
			//Copy
			if(originals_skill != null)		
			{
				// toss_skill is indexed with the original's index, so both objects must carry the
				// same number of Skill components in matching order.
				for(int i=0; i<originals_skill.Length; ++i)
				{
					if(toss_skill[i].bNoChangeCosutme)
					{
						toss_skill[i].CapyValue(originals_skill[i].gameObject);
					}
					else
					{
						Skill skill = CopyComponent(originals_skill[i], costumeInst);
						// ApplyShootBone runs on each copied skill after its public fields have
						// been set from the original.
						skill.ApplyShootBone();
					}
				}
			}
			if(originalr_leader != null)		CopyComponent<LeaderScript>(originalr_leader, costumeInst );
			
			if(originalr_passive != null)	CopyComponent<PassiveScript>(originalr_passive, costumeInst );
			if(originalr_PassiveStack != null) CopyComponent<PassiveStack>(originalr_PassiveStack, costumeInst );
			
			// EffectController is not copied. The costume keeps its own and takes data from the
			// original's through ApplyCostumeEffectData, and only when both exist.
			if(originalr_efcont != null && tossr_efcont != null) {
				tossr_efcont.ApplyCostumeEffectData(originalr_efcont);
			}
			if(originalr_WorldAddStatus != null) CopyComponent<AddStatus_WorldType>(originalr_WorldAddStatus, costumeInst );
		}
	}	
	
	public static bool CheckProductTime(CProductData productData)
	{
		// Returns true when the product is outside its sale window: before openDate, or once
		// today's date is past closeDate. Now.Date is used for the close check, so a closeDate at
		// midnight keeps the whole close day inside the window. DateTime.Parse uses the current
		// culture and throws on bad text.
		DateTime openDate = System.DateTime.Parse(productData.openDate);
		
		if(DateTime.Compare(UserDataManager.Instance().Now, openDate) < 0)
		{
			return true;
		}
		
		DateTime closeDate = System.DateTime.Parse(productData.closeDate);
		
		if(DateTime.Compare(UserDataManager.Instance().Now.Date, closeDate) > 0)
		{
			return true;
		}
		
		return false;
	}
	
	public static bool CheckProductOpenDay(CProductData productData)
	{
		// openDay is a '/'-separated list of DayOfWeek numbers such as "0/6". The method returns
		// false when today's number is listed and true otherwise; a non-numeric entry makes
		// int.Parse throw.
		string[] aryDay = productData.openDay.Split('/');
		//System int에 Sunday : 0, Monday : 1, ... Saturday : 6 순으로 되어 있음
		int nNowDay = (int)(UserDataManager.Instance().Now.DayOfWeek);
		for(int i = 0; i < aryDay.Length; i++)
		{
			if(nNowDay == int.Parse(aryDay[i]))
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Wrapper with one public Date field, so LitJson writes and reads the timestamp as a JSON
	/// object.
	/// </summary>
	protected class DateTimeStorageInfo
	{
		public DateTime Date;
	}
	
	public static bool CheckAnotherDay(string dateTimeStorageKey)
	{
		// The key is the caller's key plus "_" plus the user's nfguid, so each account has its own
		// timestamps. A missing key counts as a new day; otherwise the stored date and
		// UserDataManager's Now are compared by year, month and day, ignoring the time.
		string storageKey = string.Format("{0}_{1}", dateTimeStorageKey, UserDataManager.Instance().userinfo.nfguid);
		if(!PlayerPrefsScript.HasKey(storageKey)) return true;
		
		string storageData = PlayerPrefsScript.GetString(storageKey, null);
		
		DateTimeStorageInfo storageInfo
			= JsonMapper.ToObject<DateTimeStorageInfo>(storageData);
		
		DateTime nowTime = UserDataManager.Instance().Now;
		
		int nowYear = nowTime.Year;
		int nowMonth = nowTime.Month;
		int nowDay = nowTime.Day;
		
		int storageYear = storageInfo.Date.Year;
		int storageMonth = storageInfo.Date.Month;
		int storageDay = storageInfo.Date.Day;
		
		if(nowYear == storageYear && nowMonth == storageMonth && nowDay == storageDay)
		{
			return false;
		}
		
		return true;
	}
	
	public static bool HasStoredDateTime( string dateTimeStorageKey )
	{
		string storageKey1 = string.Format("{0}_{1}", dateTimeStorageKey, UserDataManager.Instance().userinfo.nfguid);
		return PlayerPrefsScript.HasKey( storageKey1 );
	}
	
	/// <summary>
	/// 두 시간 비교
	/// -1 : storage1 < storage2
	/// 0 : storage1 == storage2
	/// 1 : storage1 > storage2
	/// </summary>
	/// <returns>The two stored date time.</returns>
	/// <param name="dateTimeStorageKey">Date time storage key.</param>
	public static int CompareTwoStoredDateTime( string dateTimeStorageKey1, string dateTimeStorageKey2 )
	{
		string storageKey1 = string.Format("{0}_{1}", dateTimeStorageKey1, UserDataManager.Instance().userinfo.nfguid);
		string storageKey2 = string.Format("{0}_{1}", dateTimeStorageKey2, UserDataManager.Instance().userinfo.nfguid);
		
		// A missing key ranks as later than a present one. Neither stored gives 0; only the second
		// stored gives 1; only the first stored gives -1. With both present, DateTime.CompareTo
		// returns -1, 0 or 1.
		if(!PlayerPrefsScript.HasKey(storageKey1 ) )
		{
			if( !PlayerPrefsScript.HasKey( storageKey2 ) ) return 0;
			return 1;
		}
		
		if(!PlayerPrefsScript.HasKey( storageKey2 ) ) return -1;
		
		string storageData1 = PlayerPrefsScript.GetString( storageKey1, null );
		DateTimeStorageInfo storageInfo1
			= JsonMapper.ToObject<DateTimeStorageInfo>(storageData1);
		
		string storageData2 = PlayerPrefsScript.GetString( storageKey2, null );
		DateTimeStorageInfo storageInfo2
			= JsonMapper.ToObject<DateTimeStorageInfo>(storageData2);
		
		return storageInfo1.Date.CompareTo(storageInfo2.Date);
	}
	
	public static void StoreNowDateTime(string dateTimeStorageKey)
	{
		string storageKey = string.Format("{0}_{1}", dateTimeStorageKey, UserDataManager.Instance().userinfo.nfguid);
		DateTimeStorageInfo storageInfo = new DateTimeStorageInfo();
		// Records UserDataManager's Now as JSON under the user-scoped key, which the CheckAnother
		// helpers and CompareTwoStoredDateTime read back.
		storageInfo.Date = UserDataManager.Instance().Now;
		string storageData = JsonMapper.ToJson(storageInfo);
		
		PlayerPrefsScript.SetString(storageKey, storageData);
	}
	
	public static void RemoveStoredDateTimeKey(string dateTimeStorageKey)
	{
		string storageKey = string.Format("{0}_{1}", dateTimeStorageKey, UserDataManager.Instance().userinfo.nfguid);
		
		PlayerPrefsScript.DeleteKey(storageKey);
	}
	
	public static bool CheckAnotherWeek(string dateTimeStorageKey)
	{
		string storageKey = string.Format("{0}_{1}", dateTimeStorageKey, UserDataManager.Instance().userinfo.nfguid);
		if(!PlayerPrefsScript.HasKey(storageKey)) return true;
		
		string storageData = PlayerPrefsScript.GetString(storageKey, null);
		
		DateTimeStorageInfo storageInfo
			= JsonMapper.ToObject<DateTimeStorageInfo>(storageData);
		
		DateTime nowTime = UserDataManager.Instance().Now;
		
		DayOfWeek day1;
		DayOfWeek day2;
		
		// Treats a week as running Monday to Sunday. The stored date is cut to midnight, and a
		// span of 7 days or more is always a new week. Otherwise the later date must fall on an
		// earlier weekday than the earlier date; Sunday is shifted from 0 to 7 so it sorts last.
		DateTime useTime = storageInfo.Date.Date;
		
		if(nowTime > useTime)
		{
			if((nowTime - useTime).Days >= 7) return true;
			day1 = useTime.DayOfWeek;
			day2 = nowTime.DayOfWeek;
		}
		else
		{
			if((useTime - nowTime).Days >= 7) return true;
			day1 = nowTime.DayOfWeek;
			day2 = useTime.DayOfWeek;
		}
		if(day1 == DayOfWeek.Sunday) day1 += 7;
		if(day2 == DayOfWeek.Sunday) day2 += 7;
		// Example: stored Saturday, now the following Monday, gives day1 6 > day2 1, so true.
		// Stored Monday, now Wednesday of the same week, gives 1 > 3, false.
		return day1 > day2;
	}
	
	public static bool CheckAnotherMonth(string dateTimeStorageKey)
	{
		string storageKey = string.Format("{0}_{1}", dateTimeStorageKey, UserDataManager.Instance().userinfo.nfguid);
		if(!PlayerPrefsScript.HasKey(storageKey)) return true;
		
		string storageData = PlayerPrefsScript.GetString(storageKey, null);
		
		DateTimeStorageInfo storageInfo
			= JsonMapper.ToObject<DateTimeStorageInfo>(storageData);
		
		DateTime nowTime = UserDataManager.Instance().Now;
		
		int nowYear = nowTime.Year;
		int nowMonth = nowTime.Month;
		
		int storageYear = storageInfo.Date.Year;
		int storageMonth = storageInfo.Date.Month;
			
		// A new month means a different year or month number, so the 31st and the 1st of the next
		// month already count as different months.
		if(nowYear == storageYear && nowMonth == storageMonth)
		{
			return false;
		}
		
		return true;
	}
	
	// Copy Components
	public static T CopyComponent<T>(T original, GameObject destination) where T : Component 
	{
		// Adds a component of original's runtime type, which may be a subclass of T, and copies
		// every public field by reflection. Properties and non-public fields keep the new
		// component's defaults. The result is cast back to T.
		Type    type	= original.GetType();
		
		Component copy = destination.AddComponent(type);
        
		FieldInfo[] fields = type.GetFields();
		
		foreach (FieldInfo field in fields) 
		{
		    field.SetValue(copy, field.GetValue(original));
		}
		
		return copy as T;
	}
	
	public static string MakeTimeSpanString(DateTime dateTime)
	{
		// Measures the time elapsed since dateTime against UserDataManager's Now and shows only
		// the largest non-zero unit, so 3 hours 20 minutes shows hours only. Every unit but days
		// gets a leading space. A future dateTime, or one under a second old, gives the empty
		// string with no Text_LastPlayTime wrapper.
		TimeSpan timeSpan = UserDataManager.Instance().Now - dateTime;
		string timeString = string.Empty;
		
		if(timeSpan.Days > 0)
		{
			timeString += Localization.Format("Text_Days", timeSpan.Days, Localization.Get("days") );
		}
		else if(timeSpan.Hours > 0)
		{
			timeString += " ";
			
			timeString += Localization.Format("Text_Hours", timeSpan.Hours, Localization.Get("hours") );
		}
		else if(timeSpan.Minutes > 0)
		{
			timeString += " ";
			
			timeString += Localization.Format("Text_Minutes", timeSpan.Minutes, Localization.Get("minutes") );
		}
		else if(timeSpan.Seconds > 0 && timeSpan.Days == 0 && timeSpan.Hours == 0)
		{
			timeString += " ";
			timeString += Localization.Format("Text_Seconds", timeSpan.Seconds, Localization.Get("seconds") );
		}
		
		if(timeString.Length > 0)
		{
			timeString = Localization.Format("Text_LastPlayTime", timeString );	
		}
		
		return timeString;
	}
	
	public static string MakeTimeSpanStringOnly(TimeSpan timeSpan)
	{
		// Same unit choice as MakeTimeSpanString for a given span, without the wrapper text.
		string timeString = string.Empty;
		
		if(timeSpan.Days > 0)
		{
			timeString += Localization.Format("Text_Days", timeSpan.Days, Localization.Get("days") );
		}
		else if(timeSpan.Hours > 0)
		{
			timeString += " ";
			
			timeString += Localization.Format("Text_Hours", timeSpan.Hours, Localization.Get("hours") );
		}
		else if(timeSpan.Minutes > 0)
		{
			timeString += " ";
			
			timeString += Localization.Format("Text_Minutes", timeSpan.Minutes, Localization.Get("minutes") );
		}
		else if(timeSpan.Seconds > 0 && timeSpan.Days == 0 && timeSpan.Hours == 0)
		{
			timeString += " ";
			timeString += Localization.Format("Text_Seconds", timeSpan.Seconds, Localization.Get("seconds") );
		}
		
		return timeString;
	}
	
	/// <summary>
	/// list 에서 count 개수만큼 리턴(cast는 T[] 로한다)
	/// </summary>
	/// <returns>The random index.</returns>
	/// <param name="list">List.</param>
	/// <param name="count">Count.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T[] GetRandomIndex<T>( List<T> list, int count)
	{
		// Draws count distinct elements without replacement by removing each pick from list, so
		// the caller's list loses them. count is capped at list.Count; for example 5 items with
		// count 3 returns 3 of them and leaves 2 in list.
		if(list.Count < count)
		{
			count = list.Count;
		}
		
		List<T> returnList = new List<T>();
		
		for(int i=0; i<count; ++i)
		{
			int listCount = list.Count;
			
			int index = UnityEngine.Random.Range(0, listCount);
			
			returnList.Add( list[index] );
			list.RemoveAt( index );
		}
		
		return returnList.ToArray();
	}
	
	/// <summary>
	/// list 에서 count 개수만큼 리턴
	/// </summary>
	/// <returns>The random index.</returns>
	/// <param name="list">List.</param>
	/// <param name="count">Count.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static List<T> GetRandomListIndex<T>( List<T> list, int count)
	{
		// Same draw as GetRandomIndex, returning the List itself instead of an array; the input
		// list is shortened the same way.
		if(list.Count < count)
		{
			count = list.Count;
		}
		
		List<T> returnList = new List<T>();
		
		for(int i=0; i<count; ++i)
		{
			int listCount = list.Count;
			
			int index = UnityEngine.Random.Range(0, listCount);
			
			returnList.Add( list[index] );
			list.RemoveAt( index );
		}
		
		return returnList;
	}

	public static string ToObjectPath(GameObject go)
	{
		// Walks up the parents, putting each name in front, so a Leaf under Root/Panel gives
		// "Root/Panel/Leaf/" with a trailing slash. A null object gives the empty string.
		string result = string.Empty;
		while (go != null)
		{
			result = go.name + "/" + result;
			go = (go.transform.parent == null) ? null : go.transform.parent.gameObject;
		}
		
		return result;
	}
	
	public static bool isTransceHeroVnum( string vnum ){
		
		// Decides from the last character only: a vnum ending in '3' or '4' returns true, and a
		// null or empty vnum returns false.
		if(string.IsNullOrEmpty(vnum) == true) {
			return false;
		}
		
		if(vnum.EndsWith("3") == true) {
			return true;
		}
		else if(vnum.EndsWith("4") == true) {
			return true;
		}
			
		return false;
	}
}
