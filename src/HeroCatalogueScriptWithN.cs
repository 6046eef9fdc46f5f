/*
 * Builds a paged hero catalogue. Each Show method filters the game's hero table, turns each entry
 * into stat info at its start star rate, sorts the list and passes it to InitializeViews, which
 * clones page and slot templates into grids and selects the first slot. Selecting a slot runs
 * ShowModel, which loads that hero's prefab under heroSpot and keeps it in heroObject. Each frame
 * Update hides pages outside the screen height and, while a model exists, turns the main camera
 * and eases its field of view to fit the model between the two corner markers. Closing reverses
 * the panel tweens and then loads the world map scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Random = UnityEngine.Random;

using CSDataLibrary;

public class HeroCatalogueScriptWithN : MonoBehaviour
{
	/// <summary>
	/// Slots per page; must be positive, since InitializeViews divides by it.
	/// </summary>
	public int MaxCountPerPage = 10;

	public GameObject heroSpot;
	public GameObject changeEffect;

	public GameObject viewTopLeft;
	public GameObject viewBottomRight;

	public UILabel amountLabel;
	public UIScrollView heroScrollView;
	public UIGrid splitGrid;
	public GameObject splitBase;
	public GameObject heroBase;

	public HeroSlot summaryInfo;

	/// <summary>
	/// Field of view the main camera eases toward; Update adjusts it only while a model is shown.
	/// </summary>
	float targetFov;
	public float spacing;

	/// <summary>
	/// Page clones from the last InitializeViews run; the next run destroys them, and UpdateViews
	/// scans them every frame.
	/// </summary>
	List<GameObject> pages = new List<GameObject>();

	protected GameObject TopLeft {
		get { return viewTopLeft; }
	}

	protected GameObject BottomRight {
		get { return viewBottomRight; }
	}

	/// <summary>
	/// Lists heroes whose IS_AWAKE flag is false, each at its start star rate and level 1, sorted
	/// by prefab path.
	/// </summary>
	public void ShowOriginals()
	{
		CSDataLibrary.CHeroData[] HeroInfos = GameDataTable.Instance().GetHeroInfos();
		List<CharacterStatInfo> heroInfos = new List<CharacterStatInfo>();

		foreach(CSDataLibrary.CHeroData heroData in HeroInfos) {
			if(heroData.IS_AWAKE) continue;

			CharacterStatInfo statInfo = GameDataTable.Instance().GetCharacterInfo(heroData.StartStarRate, heroData.vnum, 1, false);
			if(statInfo == null) Debug.LogWarning("statInfo is null");

			if(statInfo != null) heroInfos.Add(statInfo);
		}
		// Compares the text between the first and second underscore of prefab_path, so "x_b_y"
		// sorts by "b"; each path needs at least one underscore.
		heroInfos.Sort(delegate(CharacterStatInfo a, CharacterStatInfo b){
			if(a == null || b == null) Debug.LogWarning("!!!");
			string str_A = a.prefab_path.Split(new char[]{'_'})[1];
			string str_B = b.prefab_path.Split(new char[]{'_'})[1];
			return str_A.CompareTo(str_B);
		});

		StartCoroutine(InitializeViews(heroInfos));

		// The count label is optional and is filled only if a child named "Count" exists.
		GameObject count = UtilFunctions.GetChildObjectByName(this.gameObject, "Count");
		if(count) {
			count.GetComponent<UILabel>().text = string.Format("{0}", heroInfos.Count);
		}
	}

	/// <summary>
	/// Same steps as ShowOriginals, but keeps only heroes whose IS_AWAKE flag is true.
	/// </summary>
	public void ShowVariation()
	{
		CSDataLibrary.CHeroData[] HeroInfos = GameDataTable.Instance().GetHeroInfos();
		List<CharacterStatInfo> heroInfos = new List<CharacterStatInfo>();
		foreach(CSDataLibrary.CHeroData heroData in HeroInfos) {
			if(heroData.IS_AWAKE == false) continue;

			CharacterStatInfo statInfo = GameDataTable.Instance().GetCharacterInfo(heroData.StartStarRate, heroData.vnum, 1, false);
			if(statInfo == null) Debug.LogWarning("statInfo is null");

			if(statInfo != null) heroInfos.Add(statInfo);
		}
		heroInfos.Sort(delegate(CharacterStatInfo a, CharacterStatInfo b){
			if(a == null || b == null) Debug.LogWarning("!!!");
			string str_A = a.prefab_path.Split(new char[]{'_'})[1];
			string str_B = b.prefab_path.Split(new char[]{'_'})[1];
			return str_A.CompareTo(str_B);
		});

		StartCoroutine(InitializeViews(heroInfos));

		GameObject count = UtilFunctions.GetChildObjectByName(this.gameObject, "Count");
		if(count) {
			count.GetComponent<UILabel>().text = string.Format("{0}", heroInfos.Count);
		}
	}

	int AllSortScore(CharacterStatInfo a) {
		int ret = 0;

		CSDataLibrary.CHeroData data = GameDataTable.Instance().GetHeroInfo(a.No);
		if(data.Awaken == 0) ret += 2000;
		if(data.SkillEnable) ret += 1000;

		ret += a.STAR_RATE * 100;
		ret += (int)a.Job * 10;
		ret = a.No;

		return ret;
	}

	/// <summary>
	/// Lists heroes whose Appearance flag is set; Start calls this, so the catalogue opens on this
	/// list.
	/// </summary>
	public void ShowAll()
	{
		CSDataLibrary.CHeroData[] HeroInfos = GameDataTable.Instance().GetHeroInfos();
		List<CharacterStatInfo> heroInfos = new List<CharacterStatInfo>();
		foreach(CSDataLibrary.CHeroData heroData in HeroInfos) {
			if(heroData.Appearance == false) continue;

			CharacterStatInfo statInfo = GameDataTable.Instance().GetCharacterInfo(heroData.StartStarRate, heroData.vnum, 1, false);
			if(statInfo == null) Debug.LogWarning("statInfo is null");

			if(statInfo != null) heroInfos.Add(statInfo);
		}
		// Subtracting a's score from b's gives descending order.
		heroInfos.Sort(delegate(CharacterStatInfo a, CharacterStatInfo b) {
			return AllSortScore(b) - AllSortScore(a);
		});

		StartCoroutine(InitializeViews(heroInfos));

		GameObject count = UtilFunctions.GetChildObjectByName(this.gameObject, "Count");
		if(count) {
			count.GetComponent<UILabel>().text = string.Format("{0}", heroInfos.Count);
		}
	}

	void Start()
	{
		ShowAll();
	}

	/// <summary>
	/// Rebuilds every page on the coroutine's first step; the single yield at the end only finishes
	/// it. Page count rounds up: 23 heroes at 10 per page give 23/10 = 2, plus 1 for the remainder,
	/// so 3 pages.
	/// </summary>
	IEnumerator InitializeViews(List<CharacterStatInfo> materials)
	{
		int MaxPage = materials.Count / MaxCountPerPage;
		if(materials.Count % MaxCountPerPage > 0) MaxPage++;

		// Destroy takes effect only at the end of the frame, so old pages are also hidden and
		// renamed at once to keep them out of the new layout.
		foreach(GameObject page in pages) {
			GameObject.Destroy(page);
			page.SetActive(false);
			page.name = "Deleted";
		}
		pages.Clear();

		// The templates are active only while cloning, so the clones start active; both are
		// deactivated again afterwards.
		splitBase.SetActive(true);
		HeroSlot firstSlot = null;
		for(int page = 0; page < MaxPage; ++page) {
			GameObject pageInst = UtilFunctions.MakeClone(this.splitBase);
			pageInst.name = "Split" + page;
			pageInst.transform.position = Vector3.zero;
			pages.Add(pageInst);

			// Only the last page can be short: with 23 heroes, page 2 holds 23 - 20 = 3.
			int remain_count = MaxCountPerPage;
			if(materials.Count < page * MaxCountPerPage + MaxCountPerPage) {
				remain_count = materials.Count - (page * MaxCountPerPage);
			}

			UIGrid heroGrid = pageInst.GetComponentInChildren<UIGrid>();
			heroBase.gameObject.SetActive(true);
			for(int hero_idx = 0; hero_idx < remain_count; ++hero_idx) {
				int real_idx = (page * MaxCountPerPage) + hero_idx;
				CharacterStatInfo hero = materials[real_idx];

				GameObject heroInst = UtilFunctions.MakeClone(heroBase.gameObject);
				HeroSlot heroSlot = heroInst.GetComponent<HeroSlot>();

				heroInst.transform.parent = heroGrid.transform;
				heroSlot.Initialize(hero.No, hero.LEVEL, hero.STAR_RATE, false, false, false, false, 0, 0, 0);
				heroSlot.name = "Hero" + real_idx;

				if(firstSlot == null){
					firstSlot = heroSlot;
				}
			}
			heroBase.gameObject.SetActive(false);
			heroGrid.Reposition();
		}
		// Selects the first hero shown; with an empty list firstSlot stays null and nothing is
		// selected.
		if(firstSlot != null) this.OnHero(firstSlot);

		splitBase.SetActive(false);
		heroBase.gameObject.SetActive(false);

		// Each page clone was placed at the origin, so the split grid lays them out here.
		splitGrid.Reposition();
		heroScrollView.ResetPosition();

		yield return null;
	}

	/// <summary>
	/// Deactivates pages whose screen bounds lie wholly below 0 or above Screen.height and
	/// activates the rest. Hidden pages stay in the list, so a page scrolled back into view is
	/// shown again on a later frame.
	/// </summary>
	void UpdateViews()
	{
		Camera uiCamera = NGUITools.FindInParents<Camera>(gameObject);

		float heightMin = 0;
		float heightMax = Screen.height;

		if (pages != null) {
			foreach (GameObject heroContainer in pages) {
				UIWidget widget = heroContainer.GetComponent<UIWidget>();
				Bounds heroContainerBounds = widget.CalculateBounds();
				// Keeps the widget's extents but moves the centre to the page's screen position as
				// seen by the UI camera.
				heroContainerBounds.center = uiCamera.WorldToScreenPoint(heroContainer.transform.position);
				
				// Set active
				if (heroContainerBounds.max.y <= heightMin || heroContainerBounds.min.y >= heightMax) {
					heroContainer.SetActive(false);
				} else {
					heroContainer.SetActive(true);
				}
			}
		}

	}

	void OnEnable()
	{
		foreach(UITweener tweener in GetComponents<UITweener>())
		{
			tweener.PlayForward();
		}
	}

	/// <summary>
	/// Reverses every tween on the panel and schedules ClosePanel after the longest tween duration.
	/// A pending ClosePanel is cancelled first, so repeated calls leave only one scheduled.
	/// </summary>
	public void OnClose()
	{
		float delay = 0;
		foreach(UITweener tweener in GetComponents<UITweener>())
		{
			delay = Mathf.Max(delay, tweener.duration);
			tweener.PlayReverse();
		}

		if(IsInvoking("ClosePanel")){
			CancelInvoke("ClosePanel");
		}

		Invoke("ClosePanel", delay);
	}

	void ClosePanel()
	{
		StartCoroutine(BackToWorldMap());
	}

	/// <summary>
	/// Looks up stats for the slot's star rate, vnum and level, shows them in the summary slot,
	/// moves the selection marker from the previous slot to this one and starts loading the model.
	/// </summary>
	public void OnHero(HeroSlot slot)
	{
		CharacterInformation info = slot.GetCharacterInformation();

		CharacterStatInfo statInfo = GameDataTable.Instance().GetCharacterInfo(info.star_rate, info.vnum, info.level, false);
		summaryInfo.Initialize(statInfo.No, statInfo.LEVEL, statInfo.STAR_RATE, false, false, false, false, 0, 0, 0);

		if(lastSlot != null){
			lastSlot.ShowSelectMarker(false);
		}
		slot.ShowSelectMarker(true);
		lastSlot = slot;

		StartCoroutine(ShowModel(statInfo));
	}

	/// <summary>
	/// Reloads the current model. Resetting lastModel lets ShowModel pass its same-hero check.
	/// Nothing happens while no model is shown.
	/// </summary>
	public void OnRefresh()
	{
		if(heroObject) {
			GameObject.Destroy(heroObject);
			heroObject = null;
			lastModel = 0;

			StartCoroutine(ShowModel(lastStatInfo));
		}
	}

	protected GameObject heroObject;
	protected HeroSlot lastSlot;
	protected int lastModel;
	protected CharacterStatInfo lastStatInfo;

	/// <summary>
	/// Loading indicator instance. ShowLoadingProgress reuses it while it is set, and
	/// HideLoadingProgress clears it.
	/// </summary>
	protected GameObject LoadingProgress;
	void ShowLoadingProgress()
	{
		if(LoadingProgress == null) {
			GameObject progress = Resources.Load("LoadingProgress") as GameObject;
			LoadingProgress = GameObject.Instantiate(progress) as GameObject; 

			GameObject root = UtilFunctions.GetUIRoot();
			LoadingProgress.transform.parent = root.transform;
			// Copies the prefab's local transform after parenting under the UI root, so the
			// indicator keeps its authored placement.
			LoadingProgress.transform.localScale = progress.transform.localScale;
			LoadingProgress.transform.localPosition = progress.transform.localPosition;
			LoadingProgress.transform.localRotation = progress.transform.localRotation;
		}
	}

	void HideLoadingProgress()
	{
		if(LoadingProgress) {
			// The indicator removes itself through its SetDestroy handler; with RequireReceiver,
			// Unity logs an error if nothing handles the message.
			LoadingProgress.SendMessage("SetDestroy", SendMessageOptions.RequireReceiver);
			LoadingProgress = null;
		}
	}

	/// <summary>
	/// Returns at once for the hero already shown. lastModel is set before the asynchronous load,
	/// so another request for the same hero during loading also returns early.
	/// </summary>
	IEnumerator ShowModel(CharacterStatInfo info)
	{
		if(info.No == lastModel) yield break;

		ShowLoadingProgress();
		lastModel = info.No;
		lastStatInfo = info;

		if(heroSpot != null) {
			GameObject prefab = null;
			// Waits for the asset bundle load; the callback stores the prefab, which may stay
			// null.
			yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(info.prefab_path, (inPrefab) => {
				prefab = inPrefab;
			}));

			// The previous model is the child named "Hero"; it receives OnDead before it is
			// destroyed.
			GameObject hero = UtilFunctions.GetChildObjectByName(heroSpot, "Hero");
			if(hero != null) {
				hero.SendMessage("OnDead", SendMessageOptions.RequireReceiver);
				GameObject.Destroy(hero);
				hero = null;
			}

			if(changeEffect != null) {
				// The effect's own position and rotation act as an offset from heroSpot.
				GameObject change = GameObject.Instantiate(
					changeEffect,
					heroSpot.transform.position + changeEffect.transform.position,
					heroSpot.transform.rotation * changeEffect.transform.rotation
					) as GameObject;
			}

			if(prefab != null) {
				hero = GameObject.Instantiate(prefab, heroSpot.transform.position, prefab.transform.rotation * heroSpot.transform.rotation) as GameObject;
				hero.transform.parent = heroSpot.transform;
				hero.AddComponent<SetupEnvironmentMaterial>();

				if(info.Job == JOB_TYPE.Boss)
					hero.transform.localScale = Vector3.one * 0.6f;

				// Waits one frame before naming, tagging and layering the model and storing it in
				// heroObject.
				yield return null;
			
				hero.name = "Hero";
				hero.tag = "Player";
				hero.layer = LayerMask.NameToLayer("Player");

				heroObject = hero;
			}
		}


		// Reached even when heroSpot or the prefab is missing, so the indicator is removed in
		// those cases as well.
		HideLoadingProgress();
	}

	IEnumerator BackToWorldMap()
	{
		yield return StartCoroutine(AssetBundleManager.Instance().LoadScene(
			"000_WorldMap/WorldMap",
			delegate(AsyncOperation ao) {
				ao.allowSceneActivation = true;
			}
		));
	}

	/// <summary>
	/// Projects the two UI corner markers into world space at the model's distance from the main
	/// camera (1 with no model) and returns the box between them, centred at min plus half the
	/// difference.
	/// </summary>
	Bounds GetPreviewBounds()
	{
		Camera uiCamera = NGUITools.FindInParents<Camera>(gameObject);
		float distance = (heroObject != null) ? Vector3.Distance(Camera.main.transform.position, heroObject.transform.position) : 1;
		Vector3 minBound = Camera.main.ScreenToWorldPoint(
			uiCamera.WorldToScreenPoint(TopLeft.transform.position) + new Vector3(0, 0, distance)
		);
		Vector3 maxBound = Camera.main.ScreenToWorldPoint(
			uiCamera.WorldToScreenPoint(BottomRight.transform.position) + new Vector3(0, 0, distance)
		);

		return new Bounds(minBound + (maxBound - minBound) / 2, maxBound - minBound);
	}

	void OnDrag(Vector2 delta)
	{
		if(heroObject) {
			// Turns the model about its up axis by minus the horizontal drag, in degrees.
			heroObject.transform.Rotate(Vector3.up, -delta.x);
		}
	}

	/// <summary>
	/// Blocks overlapping touches until TouchAnim finishes.
	/// </summary>
	bool bPlayingAnim = false;
	public void OnTouchAnim()
	{
		if(bPlayingAnim) return;
		bPlayingAnim = true;

		StartCoroutine(TouchAnim());
	}

	/// <summary>
	/// Plays Victory01 and returns to Idle only when the model has a PlayerController; bPlayingAnim
	/// is cleared on every path.
	/// </summary>
	IEnumerator TouchAnim()
	{
		if(heroObject) {
			PlayerController pc = heroObject.GetComponent<PlayerController>();

			if(pc) {
				Animator animator = heroObject.GetComponent<Animator>();

				animator.CrossFade("Victory01", 0.1f);

				yield return StartCoroutine(pc.WaitForAnimState("Victory01", float.MaxValue));
				yield return StartCoroutine(pc.WaitForAnimLength(0.9f, float.MaxValue));

				// OnRefresh or a new selection can destroy the model during the waits, so the
				// Animator is checked again.
				if(animator != null)
					animator.CrossFade("Idle", 0.1f);
			}
		}

		bPlayingAnim = false;
	}

	void Update()
	{
		UpdateViews();

		if(heroObject) {
			PlayerController controller = heroObject.GetComponent<PlayerController>();
			// Keeps the preview model at full HP. This needs a PlayerController and at least one
			// SkinnedMeshRenderer on the model.
			controller.characterInfo.HP = controller.characterInfo.HPMaximum;

			// Starts from one renderer's bounds and grows them to enclose every skinned mesh.
			Bounds selectedBound = heroObject.GetComponentInChildren<SkinnedMeshRenderer>().bounds;
			foreach(SkinnedMeshRenderer meshRenderer in heroObject.GetComponentsInChildren<SkinnedMeshRenderer>()) {
				selectedBound.Encapsulate(meshRenderer.bounds);
			}
			Bounds bounds = GetPreviewBounds();

			// delta is the model centre's offset from the preview centre; the camera turns toward
			// its forward point at that distance shifted by delta, blended by Time.deltaTime.
			Vector3 delta = selectedBound.center - bounds.center;
			float distance = Vector3.Distance(Camera.main.transform.position, bounds.center);
			
			Vector3 position = Camera.main.transform.forward * distance + delta;
			Camera.main.transform.rotation = Quaternion.Slerp(
				Camera.main.transform.rotation,
				Quaternion.LookRotation(position.normalized),
				Time.deltaTime
			);

			// The FOV target grows when the model's bound diagonal exceeds the preview area's and
			// shrinks otherwise, scaled by tan of half the current FOV. At FOV 20, a diagonal 1
			// unit larger adds about 0.18 per frame. The result is clamped to 10–25.
			targetFov += (selectedBound.size.magnitude - bounds.size.magnitude) * Mathf.Tan(Camera.main.fieldOfView / 2 * Mathf.Deg2Rad);
			targetFov = Mathf.Clamp(targetFov, 10, 25);
		}

		// Eases toward targetFov every frame, with or without a model.
		Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, targetFov, Time.deltaTime);
	}
}
