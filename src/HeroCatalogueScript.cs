/*
 * Drives a hero catalogue screen: it lists heroes from the game data table in grids, shows the
 * chosen hero as a 3D model, and controls the main camera around it. Start calls ShowAll; each
 * Show method filters and sorts stat infos, then InitializeViews splits them into grid views of
 * twelve and loads the first hero through ShowModel. Picking a slot calls OnHero, which reloads
 * the model, and ShowModel fills the skill buttons and icons that the skill-info handlers later
 * index into. Update culls off-screen grids every frame and moves the camera: it frames the hero,
 * or blends to SkillCamera during skills and preview. Preview mode spawns allies and monsters, and
 * OnExitPreview destroys them again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroCatalogueScript : MonoBehaviour
{
	public GameObject heroSpot;
	public GameObject changeEffect;

	public GameObject splitView;

	public GameObject viewTopLeft;
	public GameObject viewBottomRight;

	public GameObject previewTopLeft;
	public GameObject previewBottomRight;

	/// <summary>
	/// True between OnPreview and OnExitPreview; it picks the preview frame corners below and keeps
	/// Update on the skill-camera blend.
	/// </summary>
	bool bPreview;

	GameObject TopLeft { get { return bPreview ? previewTopLeft : viewTopLeft; } }
	GameObject BottomRight { get { return bPreview ? previewBottomRight : viewBottomRight; } }

	public CharacterSlot InfoSlot;

	public GameObject allyPrefab;
	public GameObject monsterPrefab;

	public GameObject previewLayout;
	public GameObject monsterSpot;

	public GameObject StageSelectPanel;
	public GameObject StageObject;

	public UIToggle zoomToogle;

	public UITexture[] SkillButtons;

	public Camera SkillCamera;
	public UIGrid SkillGrid;
	public UITexture[] SkillTextures;

	public SkillInfoScript SkillInfo;

	HeroCatalogueModifier modifier = new HeroCatalogueModifier();
	/// <summary>
	/// Field of view the main camera eases toward at the end of every Update.
	/// </summary>
	float targetFov;

	/// <summary>
	/// Vertical gap added below the previous grid's bottom edge when InitializeViews stacks the
	/// views.
	/// </summary>
	public float spacing;
	GameObject heroObject;
	List<CharacterGridScript> Grids;

	/// <summary>
	/// No of the hero now loaded; ShowModel returns early when asked for the same No, so callers
	/// set it to 0 to force a reload.
	/// </summary>
	int lastModel;
	Vector4 intiailizeViewPanel = Vector4.zero;
	CharacterStatInfo lastStatInfo;

	GameObject LoadingProgress;

	/// <summary>
	/// Maps the clicked icon to a skill description from the data table, using the order ShowModel
	/// gave the icons: active skills, then passive, then leader.
	/// </summary>
	public void OnSkillInfo(GameObject obj)
	{
		if (heroObject == null)
		{
			return;
		}
		var skills = GameDataTable.Instance().GetSkills(lastStatInfo.No);
		int index = -1;

		for (int i = 0; i < SkillTextures.Length; ++i)
		{
			if (obj == SkillTextures[i].gameObject)
			{
				index = i;
				break;
			}
		}

		// With 3 active skills and a passive, iLeader is 3 (the passive's slot) and iPassive is 4
		// (the leader's slot); with no passive, iLeader is 2 and the leader sits at index 3, right
		// after the actives.
		int iLeader = skills.passiveSkill != null ? skills.activeSkills.Count : skills.activeSkills.Count - 1;
		int iPassive = iLeader + 1;
		
		GameDataTable.CSkillDesc info = null;
		if (index < skills.activeSkills.Count)
		{
			info = skills.activeSkills[index];
		}
		else
		{
			if (index == iLeader && skills.passiveSkill != null)
			{
				info = skills.passiveSkill;
			}

			if (index == iPassive && skills.leaderSkill != null)
			{
				info = skills.leaderSkill;
			}
		}
		UtilFunctions.CreateSkillInfoPanel(info, 1);
	}

	/// <summary>
	/// Button i opens the description of the hero's i-th Skill component, matching how ShowModel
	/// set the button textures.
	/// </summary>
	public void OnActiveSkillInfo(GameObject obj)
	{
		if (heroObject == null)
		{
			return;
		}
		var skills = heroObject.GetComponents<Skill>();

		for (int i = 0; i < SkillButtons.Length; ++i)
		{
			if (obj == SkillButtons[i].gameObject)
			{
				UtilFunctions.CreateSkillInfoPanel(skills[i].GetSkillDesc(), 1);
				break;
			}
		}
	}

	/// <summary>
	/// Lists only heroes that are not awakened, each at its start star rate, and skips any the data
	/// table cannot resolve.
	/// </summary>
	public void ShowOriginals()
	{
		var infos = GameDataTable.Instance().GetHeroInfos();
		var materials = new List<CharacterStatInfo>();
		
		foreach (var info in infos)
		{
			if (info.IS_AWAKE) continue;
			
			var statInfo = GameDataTable.Instance().GetCharacterInfo(
				info.StartStarRate, info.vnum, 1, false);
			if (statInfo == null)
			{
				Debug.LogWarning("statInfo is null");
			}
			if (statInfo != null)
			{
				materials.Add(statInfo);
			}
		}
		
		// Orders by the second '_'-separated part of prefab_path, so "x_b_y" sorts before "x_c_y";
		// every path needs at least one '_'.
		materials.Sort((CharacterStatInfo a, CharacterStatInfo b)=>{
			if (a == null || b == null)
			{
				Debug.LogWarning("!!!");
			}
			string strCharA = a.prefab_path.Split( new char[] { '_' } )[ 1 ];
			string strCharB = b.prefab_path.Split( new char[] { '_' } )[ 1 ];
			
			return strCharA.CompareTo( strCharB );
		});
		
		StartCoroutine(InitializeViews(materials));

		//Update Claim count Label.
		var count = UtilFunctions.GetChildObjectByName(gameObject, "Count");
		if (count)
			count.GetComponent<UILabel>().text = string.Format("{0}", materials.Count);
	}
	
	/// <summary>
	/// Same as ShowOriginals but keeps only awakened heroes.
	/// </summary>
	public void ShowVariation()
	{
		var infos = GameDataTable.Instance().GetHeroInfos();
		var materials = new List<CharacterStatInfo>();
		
		foreach (var info in infos)
		{
			if (!info.IS_AWAKE) continue;

			var statInfo = GameDataTable.Instance().GetCharacterInfo(
				info.StartStarRate, info.vnum, 1, false);

			if (statInfo == null)
			{
				Debug.LogWarning("statInfo is null");
			}
			if (statInfo != null)
			{
				materials.Add(statInfo);
			}
		}
		
		materials.Sort( ( CharacterStatInfo a, CharacterStatInfo b )=>{
			if ( a == null || b == null )
			{
				Debug.LogWarning("!!!");
			}
			string strCharA = a.prefab_path.Split( new char[] { '_' } )[ 1 ];
			string strCharB = b.prefab_path.Split( new char[] { '_' } )[ 1 ];
			
			return strCharA.CompareTo( strCharB );
		});
		
		StartCoroutine(InitializeViews(materials));
		
		//Update Claim count Label.
		var count = UtilFunctions.GetChildObjectByName(gameObject, "Count");
		if (count)
			count.GetComponent<UILabel>().text = string.Format("{0}", materials.Count);
	}

	/// <summary>
	/// ShowAll's sort key; the value returned is the hero's No.
	/// </summary>
	int AllSortScore( CharacterStatInfo a )
	{
		int iScore = 0;
		CSDataLibrary.CHeroData dataHero = GameDataTable.Instance().GetHeroInfo( a.No );
		if ( dataHero.Awaken == 0 ) // original
		{
			iScore += 2000;
		}
		if ( dataHero.SkillEnable == true )
		{
			iScore += 1000;
		}
		iScore += (a.STAR_RATE * 100);
		iScore += ( (int)( a.Job ) * 10 );
		iScore = a.No;

		return iScore;
	}

	/// <summary>
	/// Lists every hero marked Appearance and orders it by AllSortScore.
	/// </summary>
	public void ShowAll()
	{
		var infos = GameDataTable.Instance().GetHeroInfos();
		var materials = new List<CharacterStatInfo>();
		
		foreach (var info in infos)
		{
			if (!info.Appearance) continue;
			
			var statInfo = GameDataTable.Instance().GetCharacterInfo(
				info.StartStarRate, info.vnum, 1, false);
			if (statInfo == null)
			{
				Debug.LogWarning("statInfo is null");
			}
			if (statInfo != null)
			{
				materials.Add(statInfo);
			}
		}

		materials.Sort( ( CharacterStatInfo a, CharacterStatInfo b )=>{
			// Subtracting a's score from b's sorts in descending order.
			return AllSortScore( b ) - AllSortScore( a );
		});

		StartCoroutine(InitializeViews(materials));

		//Update Claim count Label.
		var count = UtilFunctions.GetChildObjectByName(gameObject, "Count");
		if (count)
			count.GetComponent<UILabel>().text = string.Format("{0}", materials.Count);
	}

	void Start()
	{
		ShowAll();
	}
	
	/// <summary>
	/// Needs at least one material, since it reads materials[0] and loads that hero before building
	/// any grids.
	/// </summary>
	IEnumerator InitializeViews(List<CharacterStatInfo> materials)
	{
		var views = new List<GameObject>();
		var grids = new List<CharacterGridScript>();
		
		List<int> splitPoints = new List<int>();
		CharacterStatInfo last_mat = materials[0];
		
		yield return StartCoroutine(ShowModel(last_mat));
		
		{
			// split_count starts at 1 for element 0, and a split is recorded once 12 items have
			// been counted, so 30 heroes give split points 12 and 24.
			int split_count = 1;
			for (int i = 1; i < materials.Count; ++i)
			{
				var cur = materials[i];
				if (11 < split_count)
				{
					split_count = 0;
					splitPoints.Add(i);
					last_mat = cur;
				}
				++split_count;
			}
		}
		
		// Closes the last chunk at the list end, so 30 heroes end with split points 12, 24, 30 and
		// three views.
		if (splitPoints.Count == 0 || splitPoints[splitPoints.Count - 1] != materials.Count)
		{
			splitPoints.Add(materials.Count);
		}

		for (int i = 0; i < splitPoints.Count; ++i)
		{
			var current = splitView;
			if( i != 1 ) current = UtilFunctions.MakeClone(splitView);
			views.Add(current);
			grids.Add(current.GetComponentInChildren<CharacterGridScript>());
		}
		yield return null;

		// Original views are numbered up from 1, while a view whose first hero is awakened sets
		// the counter back to 1 before its title is formatted.
		int view_count = 1;
		int last_i = 0;
		for (int i = 0; i < views.Count; ++i)
		{
			var current = views[i];
			var viewMaterials = materials.GetRange(last_i, splitPoints[i] - last_i).ToArray();
			last_i = splitPoints[i];

			bool bOriginalView = !GameDataTable.Instance().GetHeroInfo(viewMaterials[0].No).IS_AWAKE;
			if (!bOriginalView) view_count = 1;

			var title = UtilFunctions.GetChildObjectByName(current, "ViewLabel").GetComponent<UILabel>();
			var count = UtilFunctions.GetChildObjectByName(current, "ViewCount").GetComponent<UILabel>();

			string viewForm = Localization.Get(bOriginalView ? "Text_OriginalView" : "Text_VariationView");
			title.text = string.Format(viewForm, view_count );
			count.text = viewMaterials.Length.ToString();
			// Each grid gets the slice from the previous split point up to this one, e.g. indices
			// 12 to 23 for the second view.
			current.BroadcastMessage("UpdateGrid", viewMaterials, SendMessageOptions.DontRequireReceiver);
			
			++view_count;
		}
		yield return null;
		
		// Runs a frame after the grids get their data, so GetBounds reflects the filled grids;
		// each view is placed below the one before it.
		for (int i = 1; i < views.Count; ++i)
		{
			var prev = views[i-1];
			var prevGrid = prev.GetComponentInChildren<CharacterGridScript>();
			var current = views[i];
			var bounds = prevGrid.GetBounds(false);
			current.transform.position = new Vector3(
				current.transform.position.x,
				bounds.min.y + spacing,
				current.transform.position.z);
		}
		
		// Published only once layout is done, so UpdateViews starts culling against final
		// positions.
		Grids = grids;

		var scrollView = splitView.GetComponentInParent<UIScrollView>();
		intiailizeViewPanel = scrollView.panel.finalClipRegion;
		var cam = NGUITools.FindInParents<Camera>(gameObject);
		var worldPoint = cam.WorldToScreenPoint(scrollView.transform.position);
		intiailizeViewPanel.x += worldPoint.x;
		intiailizeViewPanel.y += worldPoint.y;

		yield return null;
	}
	
	/// <summary>
	/// Activates a grid only while its bounds, projected to screen, overlap the screen's vertical
	/// range; a grid that reappears gets its arrow re-shown for the current hero.
	/// </summary>
	void UpdateViews()
	{
		var cam = NGUITools.FindInParents<Camera>(gameObject);
		float minY = 0.0f;
		float maxY = Screen.height;
		
		if (Grids != null)
		{
			foreach (var grid in Grids)
			{
				var bounds = grid.GetBounds(false);
				var min = cam.WorldToScreenPoint(bounds.min);
				var max = cam.WorldToScreenPoint(bounds.max);
					
				bool isVisible = ((min.y <= maxY) && (max.y >= minY));
				if (grid.gameObject.activeSelf != isVisible)
				{
					grid.gameObject.SetActive(isVisible);
					if (isVisible)
					{
						grid.gameObject.BroadcastMessage("HideArrow");
						grid.gameObject.BroadcastMessage("ShowArrowIf", lastModel);
					}
				}
			}
		}
	}
	
	void OnEnable()
	{
		var tweens = GetComponents<UITweener>();
		foreach (var tween in tweens)
			tween.PlayForward();
	}
	
	/// <summary>
	/// Plays the panel tweens backward and waits for the longest one before loading the world map;
	/// a pending close is cancelled first so repeated presses schedule only one.
	/// </summary>
	public void OnClose()
	{
		float waitTime = 0.0f;
		var tweens = GetComponents<UITweener>();
		foreach (var tween in tweens)
		{
			waitTime = Mathf.Max(waitTime, tween.duration);
			tween.PlayReverse();
		}

		if (IsInvoking("ClosePanel")) CancelInvoke("ClosePanel");
		Invoke("ClosePanel", waitTime);
	}

	void ClosePanel()
	{
		StartCoroutine(BackToWorldMap());
	}
	
	/// <summary>
	/// Moves the selection arrow to the clicked slot and stops any victory or attack-loop state
	/// before loading that hero.
	/// </summary>
	public void OnHero(CharacterSlot slot)
	{
		gameObject.BroadcastMessage("HideArrow");
		slot.ShowArrow();

		bPlayingAnim = false;
		bAttackMode = false;

		StartCoroutine(ShowModel(slot.StatInfo));
	}

	/// <summary>
	/// Zeroing lastModel makes ShowModel rebuild the same hero instead of returning early.
	/// </summary>
	public void OnRefresh()
	{
		if (heroObject)
		{
			Destroy(heroObject);
			heroObject = null;
			lastModel = 0;
			StartCoroutine(ShowModel(lastStatInfo));
		}
	}

	/// <summary>
	/// Creates at most one progress indicator under the UI root, copying the prefab's local
	/// transform; Hide sends it SetDestroy and forgets it.
	/// </summary>
	void ShowLoadingProgress()
	{
		if (LoadingProgress == null)
		{
			var prefab = Resources.Load("LoadingProgress") as GameObject;
			LoadingProgress = Instantiate(prefab) as GameObject;

			var root = UtilFunctions.GetUIRoot();
			LoadingProgress.transform.parent = root.transform;
			LoadingProgress.transform.localScale = prefab.transform.localScale;
			LoadingProgress.transform.localPosition = prefab.transform.localPosition;
			LoadingProgress.transform.localRotation = prefab.transform.localRotation;
		}
	}

	void HideLoadingProgress()
	{
		if (LoadingProgress)
		{
			LoadingProgress.SendMessage("SetDestroy", SendMessageOptions.DontRequireReceiver);
			LoadingProgress = null;
		}
	}
	
	/// <summary>
	/// Sets lastModel before loading starts, so a second request for the same hero during the load
	/// returns at once.
	/// </summary>
	IEnumerator ShowModel(CharacterStatInfo info)
	{
		if (info.No == lastModel) yield break;

		ShowLoadingProgress();

		if (InfoSlot)
		{
			InfoSlot.Initialize(info);
		}

		lastModel = info.No;
		lastStatInfo = info;
		if (heroSpot != null)
		{
			GameObject prefab = null;

			yield return StartCoroutine(AssetBundleManager.Instance().
				LoadHero(info.prefab_path, (GameObject inPrefab) => { prefab = inPrefab; }));

			// The old model is removed only after the new prefab has loaded, so the hero spot
			// stays filled while the load is in progress.
			var hero = UtilFunctions.GetChildObjectByName(heroSpot, "Hero");
			if (hero != null)
			{
				hero.SendMessage("OnDead", SendMessageOptions.DontRequireReceiver);
				Destroy(hero);
				hero = null;
			}
			if (changeEffect != null)
			{
				Instantiate(changeEffect,
				            heroSpot.transform.position + changeEffect.transform.position,
				            heroSpot.transform.rotation * changeEffect.transform.rotation);
			}
			if (prefab != null)
			{
				hero = Instantiate(prefab, heroSpot.transform.position, prefab.transform.rotation * heroSpot.transform.rotation) as GameObject;
				hero.transform.parent = heroSpot.transform;

				var se = hero.AddComponent<SetupEnvironmentMaterial>();

				// Boss models are shrunk to 0.6 of their size to fit the view.
				if (info.Job == CSDataLibrary.JOB_TYPE.Boss)
				{
					hero.transform.localScale = Vector3.one * 0.6f;
				}
				
				var pc = hero.GetComponent<PlayerController>();
				if (pc)
				{
					pc.characterInfo = info;
					var heroSkills = hero.GetComponents<Skill>();
					foreach (var skill in heroSkills)
					{
						// Each enabled skill gets its level 1 data for this hero, taken from the
						// data table.
						if (skill == null || !skill.enabled) continue;
						var data = GameDataTable.Instance().GetSkillLevelData(pc.characterInfo.No, skill.Slot, 1);
						if (data != null)
						{
							skill.ApplySkillData(data);
						}
					}
				}
				
				// Waits a frame before naming and tagging the model, then publishes it as
				// heroObject.
				yield return null;
				
				hero.name = "Hero";
				hero.tag = "Player";
				hero.layer = LayerMask.NameToLayer("Player");
				heroObject = hero;
				
				var skills = heroObject.GetComponents<Skill>();
				for (int i = 0; i < SkillButtons.Length; ++i)
				{
					var button = SkillButtons[i];
					button.gameObject.SetActive(i < skills.Length);
					if (button.gameObject.activeSelf)
					{
						button.mainTexture = skills[i].Icon;
					}
				}

				// Icon order here (active skills, then passive, then leader) is the order
				// OnSkillInfo relies on; surplus textures are hidden.
				var icons = new List<Texture>();
				foreach (var skill in skills)
				{
					icons.Add(skill.Icon);
				}

				var passive = hero.GetComponent<PassiveScript>();
				if (passive != null)
				{
					icons.Add(passive.Icon);
				}

				var leader = hero.GetComponent<LeaderScript>();
				if (leader != null)
				{
					icons.Add(leader.Icon);
				}

				for (int i = 0; i < SkillTextures.Length; ++i)
				{
					var texture = SkillTextures[i];
					texture.gameObject.SetActive(i < icons.Count);
					if (texture.gameObject.activeSelf)
					{
						texture.mainTexture = icons[i];
					}
				}

				if (SkillGrid)
				{
					SkillGrid.repositionNow = true;
				}
			}
		}

		HideLoadingProgress();
	}

	IEnumerator BackToWorldMap()
	{
		yield return StartCoroutine(AssetBundleManager.Instance().LoadScene("000_WorldMap/WorldMap",
		(ao)=>
		{
			ao.allowSceneActivation = true;
		}
		));
	}

	/// <summary>
	/// Draws in the editor the preview frame that GetPreviewBounds computes.
	/// </summary>
	void OnDrawGizmos()
	{
		var cam = NGUITools.FindInParents<Camera>(gameObject);
		float dist = heroObject != null ? Vector3.Distance(Camera.main.transform.position, heroObject.transform.position) : 1.0f;
		var min = Camera.main.ScreenToWorldPoint(cam.WorldToScreenPoint(TopLeft.transform.position) + new Vector3(0, 0, dist));
		var max = Camera.main.ScreenToWorldPoint(cam.WorldToScreenPoint(BottomRight.transform.position) + new Vector3(0, 0, dist));
		
		Gizmos.DrawLine(new Vector3(min.x, min.y, min.z), new Vector3(max.x, min.y, min.z));
		
		Gizmos.DrawLine(new Vector3(min.x, max.y, min.z), new Vector3(max.x, max.y, min.z));
		
		Gizmos.DrawLine(new Vector3(min.x, min.y, min.z), new Vector3(min.x, max.y, min.z));
		
		Gizmos.DrawLine(new Vector3(max.x, min.y, min.z), new Vector3(max.x, max.y, min.z));
	}
	
	/// <summary>
	/// Projects the two UI corner markers to screen space through the UI camera, then back into the
	/// world through the main camera at the hero's distance (or 1 without a hero), and builds a box
	/// from the two points.
	/// </summary>
	Bounds GetPreviewBounds()
	{
		var cam = NGUITools.FindInParents<Camera>(gameObject);
		float dist = heroObject != null ? Vector3.Distance(Camera.main.transform.position, heroObject.transform.position) : 1.0f;
		var min = Camera.main.ScreenToWorldPoint(cam.WorldToScreenPoint(TopLeft.transform.position) + new Vector3(0, 0, dist));
		var max = Camera.main.ScreenToWorldPoint(cam.WorldToScreenPoint(BottomRight.transform.position) + new Vector3(0, 0, dist));
		return new Bounds((min + max) / 2, max - min);
	}
	
	/// <summary>
	/// Horizontal drag spins the hero about the world up axis.
	/// </summary>
	void OnDrag(Vector2 delta)
	{
		if (heroObject)
		{
			heroObject.transform.Rotate(Vector3.up, -delta.x);
		}
	}

	bool bSkillCamera;
	float SkillCameraProgress;
	float SkillCameraSavedFov;
	Vector3 SkillCameraSavedPosition = Vector3.zero;
	Quaternion SkillCameraSavedRotation = Quaternion.identity;
	
	void Update()
	{
		UpdateViews();
		
		if (heroObject)
		{
			var pc = heroObject.GetComponent<PlayerController>();
			// Hero and preview units are restored to full HP every frame, so none of them dies in
			// the catalogue.
			pc.characterInfo.HP = pc.characterInfo.HPMaximum;
			for (int i = 0; i < monsters.Count; ++i)
			{
				var monster = monsters[i];
				if (monster == null) continue;
				var mpc = monster.GetComponent<PlayerController>();
				if (mpc)
				{
					mpc.characterInfo.HP = mpc.characterInfo.HPMaximum;
				}
			}
			
			if (pc)
			{
				if (pc.IsPlayingSkill || bPreview)
				{
					// Saves the main camera's pose once on entry, so the return blend can restore
					// it.
					if (!bSkillCamera)
					{
						SkillCameraProgress = 0.0f;
						SkillCameraSavedFov = Camera.main.fieldOfView;
						bSkillCamera = true;
						SkillCameraSavedPosition = Camera.main.transform.position;
						SkillCameraSavedRotation = Camera.main.transform.rotation;
					}
					
					if (bSkillCamera)
					{
						// Progress rises by 2 per second, reaching 1 in half a second; easing with
						// sin(p*pi/2) gives about 0.71 of the way at p = 0.5.
						SkillCameraProgress = Mathf.Clamp01(SkillCameraProgress + Time.deltaTime * 2.0f);
					}
					
					targetFov = SkillCamera.fieldOfView;
					Camera.main.transform.position = Vector3.Lerp(SkillCameraSavedPosition, SkillCamera.transform.position,
					                                              Mathf.Sin(SkillCameraProgress * Mathf.PI / 2));
					Camera.main.transform.rotation = Quaternion.Lerp(SkillCameraSavedRotation, SkillCamera.transform.rotation,
					                                                 Mathf.Sin(SkillCameraProgress * Mathf.PI / 2));
				}
				else
				{
					if (bSkillCamera)
					{
						// On exit the progress falls by 1 per second, so the camera takes a second
						// to return to the saved pose.
						SkillCameraProgress = Mathf.Clamp01(SkillCameraProgress - Time.deltaTime);
						if (SkillCameraProgress <= 0.0f)
						{
							bSkillCamera = false;
						}
						targetFov = SkillCameraSavedFov;
						Camera.main.transform.position = Vector3.Lerp(SkillCameraSavedPosition, SkillCamera.transform.position,
						                                              Mathf.Sin(SkillCameraProgress * Mathf.PI / 2));
						Camera.main.transform.rotation = Quaternion.Lerp(SkillCameraSavedRotation, SkillCamera.transform.rotation,
						                                                 Mathf.Sin(SkillCameraProgress * Mathf.PI / 2));
					}
					else if (heroObject != null)
					{
						// Expects at least one SkinnedMeshRenderer, because the first renderer
						// seeds the box that the others are merged into.
						var bounds = heroObject.GetComponentInChildren<SkinnedMeshRenderer>().bounds;
						foreach (var sm in heroObject.GetComponentsInChildren<SkinnedMeshRenderer>())
						{
							bounds.Encapsulate(sm.bounds);
						}
						
						if (bZoomMode)
						{
							var head = UtilFunctions.FindChild(heroObject, "Bip001 Head");
							
							if (head == null)
							{
								head = UtilFunctions.FindChild(heroObject, "Bip01 Head");
							}
							if (head)
							{
								var capsule = heroObject.GetComponent<CapsuleCollider>();
								// In zoom mode the framed box is a cube at the head bone, one
								// capsule diameter wide.
								bounds = new Bounds(head.transform.position, capsule.radius * Vector3.one * 2.0f);
							}
						}
						
						var previewBounds = GetPreviewBounds();
						float sizeDist = Vector3.Distance(Camera.main.transform.position, previewBounds.center);
						var offset = bounds.center - previewBounds.center;
						var destForward = Camera.main.transform.forward * sizeDist + offset;
						
						Camera.main.transform.rotation = Quaternion.Slerp(Camera.main.transform.rotation,
						                                                  Quaternion.LookRotation(destForward.normalized),
						                                                  Time.deltaTime);
						// Widens or narrows the target FOV by the gap between the hero box and the
						// preview frame, then clamps it to 5-15 degrees in zoom mode or 10-25
						// otherwise.
						targetFov += (bounds.size.magnitude - previewBounds.size.magnitude) * Mathf.Tan(Camera.main.fieldOfView / 2 * Mathf.Deg2Rad);
						if (bZoomMode)
						{
							targetFov = Mathf.Clamp(targetFov, 5.0f, 15.0f);
						}
						else
						{
							targetFov = Mathf.Clamp(targetFov, 10.0f, 25.0f);
						}
					}
				}
			}
		}
		
		Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, targetFov, Time.deltaTime);
	}
	
	/// <summary>
	/// Allies and monsters spawned for preview; Update keeps them at full HP and OnExitPreview
	/// destroys them.
	/// </summary>
	List<GameObject> monsters = new List<GameObject>();
	
	/// <summary>
	/// Does nothing if preview is already on. Otherwise it hides the main panel, spawns three
	/// allies at the hero and three monsters at monsterSpot, and attaches the modifier.
	/// </summary>
	public void OnPreview()
	{
		if (!bPreview)
		{
			float waitTime = 0.0f;
			
			var tweens = GetComponents<UITweener>();
			foreach (var tween in tweens)
			{
				waitTime = Mathf.Max(waitTime, tween.duration);
				tween.PlayReverse();
			}
			
			if (monsterPrefab && allyPrefab && heroObject)
			{
				for (int i = 0; i < 3; ++i)
				{
					var ally = Instantiate(allyPrefab, heroObject.transform.position, heroObject.transform.rotation) as GameObject;
					ally.tag = "Player";
					monsters.Add(ally);
				}
				for (int i = 0; i < 3; ++i)
				{
					var monster = Instantiate(monsterPrefab, monsterSpot.transform.position, monsterSpot.transform.rotation) as GameObject;
					monster.tag = "Monster";
					monsters.Add(monster);
				}
			}
			
			bPreview = true;
			bZoomMode = false;
			bAttackMode = false;

			if (heroObject != null)
			{
				var pc = heroObject.GetComponent<PlayerController>();
				// Removing the modifier before adding it keeps only one copy attached.
				pc.RemoveModifier(modifier);
				pc.AddModifier(modifier);
			}
			
			if (previewLayout)
			{
				previewLayout.SetActive(true);
				foreach (var tween in previewLayout.GetComponents<UITweener>())
					tween.PlayForward();
			}
		}
	}

	/// <summary>
	/// Destroys every Player-tagged object except the hero (which takes in the preview allies),
	/// then every tracked unit, and brings the main panel back.
	/// </summary>
	public void OnExitPreview()
	{
		if (heroObject)
		{
			var pc = heroObject.GetComponent<PlayerController>();
			pc.SetState(pc.BackToStart());
		}
		
		var players = GameObject.FindGameObjectsWithTag("Player");
		foreach (var player in players)
		{
			if (player != heroObject)
			{
				Destroy(player);
			}
		}
		
		for (int i = 0; i < monsters.Count; ++i)
		{
			var monster = monsters[i];
			if (monster)
			{
				Destroy(monster);
			}
		}
		
		monsters.Clear();
		
		bPreview = false;
		
		if (previewLayout)
		{
			foreach (var tween in previewLayout.GetComponents<UITweener>())
				tween.PlayReverse();
		}
		
		float waitTime = 0.0f;
		var tweens = GetComponents<UITweener>();
		foreach (var tween in tweens)
		{
			waitTime = Mathf.Max(waitTime, tween.duration);
			tween.PlayForward();
		}
	}

	/// <summary>
	/// Stored in the UI toggle itself, so setting it in code also updates the checkbox.
	/// </summary>
	bool bZoomMode
	{
		get { return zoomToogle.value; }
		set { zoomToogle.value = value; }
	}
	
	public void OnEvolution()
	{
		Debug.Log("OnEvolution");
	}

	string selectedStageName;

	/// <summary>
	/// Opens the stage list and clears the choice, so ChangeStage loads nothing unless a toggle is
	/// turned on afterwards.
	/// </summary>
	public void OnStageSelect()
	{
		if (StageSelectPanel)
		{
			StageSelectPanel.SetActive(true);
		}
		selectedStageName = null;
	}

	public void OnStageToggle(UIToggle toggle)
	{
		if (toggle.value)
		{
			selectedStageName = toggle.name;
			Debug.Log(selectedStageName);
		}
	}

	public void ChangeStage()
	{
		if (StageSelectPanel)
		{
			StageSelectPanel.SetActive(false);
		}
		if (!string.IsNullOrEmpty(selectedStageName))
		{
			StartCoroutine(LoadStagePrefab(selectedStageName));
		}
	}

	/// <summary>
	/// Matches the pressed button to SkillButtons by name and fires the Skill component at the same
	/// index; presses are ignored while a skill is still playing.
	/// </summary>
	public void OnSkillButton(UIButton button)
	{
		if (heroObject)
		{
			for (int i = 0; i < SkillButtons.Length; ++i)
			{
				if (SkillButtons[i].name == button.name)
				{
					var pc = heroObject.GetComponent<PlayerController>();
					if (pc && pc.IsPlayingSkill)
					break;

					var skills = heroObject.GetComponents<Skill>();
					skills[i].SetSkillTime(skills[i].Cost);
					skills[i].DoSkill(true);
					break;
				}
			}
		}
	}

	/// <summary>
	/// StageObject is replaced only if the theme prefab loaded; otherwise the current stage stays.
	/// </summary>
	IEnumerator LoadStagePrefab(string themeName)
	{
		ShowLoadingProgress();

		GameObject loadedPrefab = null;
		yield return StartCoroutine(AssetBundleManager.Instance().LoadThemePrefab(themeName, (GameObject prefab) => { loadedPrefab = prefab; }));
		
		if (loadedPrefab)
		{
			Destroy(StageObject);
			StageObject = Instantiate(loadedPrefab) as GameObject;
		}

		HideLoadingProgress();
	}

	bool bPlayingAnim = false;
	/// <summary>
	/// The flag blocks a second victory animation until TouchAnim resets it.
	/// </summary>
	public void OnPlayAnim() {
		if (!bPlayingAnim)
		{
			bAttackMode = false;
			bPlayingAnim = true;
			StartCoroutine(TouchAnim());
		}
	}

	bool bAttackMode = false;
	/// <summary>
	/// Acts as a toggle: the first press starts the attack loop, and the next press (or a press
	/// with no hero) reloads the model to reset its state.
	/// </summary>
	public void OnAttackOnly()
	{
		if (!bAttackMode && heroObject)
		{
			bAttackMode = true;
			StartCoroutine(AttackMode());
		}
		else
		{
			bAttackMode = false;
			
			lastModel = 0;
			StartCoroutine(ShowModel(lastStatInfo));
		}
	}

	IEnumerator AttackMode()
	{
		if (heroObject)
		{
			var pc = heroObject.GetComponent<PlayerController>();
			// Issues a new attack each time the controller leaves the Attack state, until
			// bAttackMode is cleared.
			while (bAttackMode)
			{
				pc.SetState(pc.Attack(null));
				while (pc.StateName == "Attack" && bAttackMode)
				{
					yield return null;
				}
			}
		}
		yield return null;
	}

	IEnumerator TouchAnim()
	{
		if (heroObject)
		{
			var pc = heroObject.GetComponent<PlayerController>();
			if (pc)
			{
				var animator = heroObject.GetComponent<Animator>();
				animator.CrossFade("Victory01", 0.1f);
				// Waits until Victory01 is playing and through 0.9 of its length, then fades back
				// to Idle.
				yield return StartCoroutine(pc.WaitForAnimState("Victory01", float.MaxValue));
				yield return StartCoroutine(pc.WaitForAnimLength(0.9f, float.MaxValue));
				if (animator != null)
				{
					animator.CrossFade("Idle", 0.1f);
				}
			}
		}
		bPlayingAnim = false;
	}

	public void OnGet_Cheat()
	{
		// Works only in dev mode; it requests the hero in InfoSlot and reports the result in a
		// message box.
		if (!AssetBundleManager.Instance().devMode) return;

		if (InfoSlot)
		{
			StartCoroutine(UserDataManager.Instance().TestGetHero(InfoSlot.StatInfo.No,
			  (bool r) =>
			  {
				if (r)
				{
					MessageBox.ShowOk("OK!", (_)=>{});
				}
				else
				{
					MessageBox.ShowOk("Error!", (_)=>{});
				}
			  }));
		}
	}
}
