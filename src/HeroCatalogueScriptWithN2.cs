/*
 * Drives a hero catalogue screen that lists hero templates grouped by starting star rate, with a
 * separate tab for named heroes. It shows a 3D preview of the selected hero and keeps the main
 * camera aimed at that model. A filter toggle leads to ShowCurrentHeroes or
 * ShowCurrentNamedHeroes. Each fills heroGroups and calls InitCurrentHeroes, which clones title
 * and hero rows into the element view and selects the first hero. OnHero then updates the info
 * panels and starts ShowModel, which loads the prefab and replaces the model under heroSpot.
 * Update reads heroObject every frame to steer the camera rotation and field of view. Further
 * handlers close the screen, open a forum pad and request a test summon of the selected hero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CSDataLibrary;

public class HeroCatalogueScriptWithN2 : MonoBehaviour
{
	public GameObject heroSpot = null;
	public GameObject changeEffect = null;
	public GameObject forumPrefab = null;

	public GameObject viewTopLeft = null;
	public GameObject viewBottomRight = null;

	public UIScrollView heroScrollView = null;
	public GameObject titleBase = null;
	public float titleHeight = 0f;
	public GameObject heroBase = null;
	public float heroWidth = 0f;
	public float heroHeight = 0f;
	public int heroColumnSize = 0;

	public UIToggle[] toggles = null;

	public HeroSlot summaryInfo = null;
	public HeroCatalogueInformation HeroInformation = null;

	public CSUIElementView elementViewScript = null;

	public GameObject heroContainer = null;
	public GameObject HeroSkillInfoWindow = null;

	/// <summary>
	/// Keys are starting star rates 5 to 1 for the element tabs, or the single key 0 for the
	/// named-hero list; InitCurrentHeroes reads whichever set the last Show method built.
	/// </summary>
	protected System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<CSDataLibrary.CHeroData>> heroGroups = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<CSDataLibrary.CHeroData>>();

	/// <summary>
	/// Field of view the camera eases toward in Update; it starts at the camera's value and is kept
	/// within 10 to 25 while a hero is shown.
	/// </summary>
	private float targetFov = 0f;
	private GameObject heroObject = null;

	protected HeroSlot lastSlot = null;
	/// <summary>
	/// Template number of the model currently shown; 0 means none, and ShowModel skips loading when
	/// the number matches.
	/// </summary>
	private int lastModel = 0;
	private CharacterStatInfo lastStatInfo = null;
	private GameObject LoadingProgress = null;

	private bool bPlayingAnim = false;

	private GameObject lastUserForum = null;

	// 20160330 add for easy to summoning a new-character for test
	public GameObject summonHeroBtn;
	/// <summary>
	/// OnSummonPopup pre-fills these inputs, and OnSummon parses them.
	/// </summary>
	public GameObject summonPanel;
	public UIInput summonStarInput;
	public UIInput summonLevelInput;

	private GameObject TopLeft { get{ return viewTopLeft; }}
	private GameObject BottomRight { get{ return viewBottomRight; }}

	void Start()
	{
		Initialize();
	}

	public void Initialize() 
	{
		if(AssetBundleManager.Instance().devMode)
		{
			this.summonHeroBtn.SetActive(true);
		}

		this.targetFov = Camera.main.fieldOfView;

		// Turning the toggle on is left to its change event to build the list; if it is already
		// on, setting it again would not fire, so the Forest list is built directly.
		if (!this.toggles[1].value) {
			this.toggles[1].value = true;
		} else {
			ShowCurrentHeroes(PROPERTY_TYPE.Forest);
		}
	}

	public void OnToggleFilter(UIToggle toggle)
	{
		// Only the toggle being switched on acts; the one switching off in the same group is
		// ignored.
		if(toggle.value)
		{
			// The name's second underscore-separated part selects the list: "Named" in any case,
			// or a PROPERTY_TYPE name, for example a toggle named "Filter_Water" shows Water
			// heroes; a name that matches neither makes Enum.Parse throw.
			string[] splitName = toggle.name.Split(new char[]{'_'});
			if (string.Compare(splitName[1], "Named", true) == 0) {
				HeroSkillInfoWindow.SetActive(false);
				ShowCurrentNamedHeroes();
				return;
			}
			PROPERTY_TYPE filter = (PROPERTY_TYPE)System.Enum.Parse(typeof(PROPERTY_TYPE), splitName[1]);
			HeroSkillInfoWindow.SetActive(false);
			ShowCurrentHeroes(filter);
		}
	}

	/// <summary>
	/// Builds the per-star groups for one element, or for every element when the filter is _NONE.
	/// </summary>
	protected void ShowCurrentHeroes(PROPERTY_TYPE filter)
	{
		int childrenCount = this.heroContainer.transform.childCount;
		for(int index=0; index < childrenCount; ++index)
		{
			Transform child = this.heroContainer.transform.GetChild(index);
			// The two templates live in the container and must survive, since every row is cloned
			// from them.
			if(child.gameObject == this.heroBase || child.gameObject == this.titleBase)
			{
				continue;
			}
			child.gameObject.SetActive(false);
			Destroy(child.gameObject);
		}

		CHeroData[] heroes = GameDataTable.Instance().GetHeroInfos();
		List<CHeroData> availableHeroes = new List<CHeroData>();
		int available = 0;
		int total = 0;
		foreach(CHeroData data in heroes)
		{
			if(!data.Appearance)
			{
				continue;
			}
			++total;
			if(data.IS_NAMED) {
				continue;
			}

			// Only non-named, visible heroes that have level-1 stats for their starting star rate
			// are listed and counted.
			if((filter == PROPERTY_TYPE._NONE) || (filter == data.Prop))
			{
				CharacterStatInfo statInfo = GameDataTable.Instance().GetCharacterInfo(data.StartStarRate, data.vnum, 1);
				if(statInfo != null)
				{
					availableHeroes.Add(data);
					++available;
				}
			}
		}

		List<CHeroData> star5_heroes = new List<CHeroData>();
		List<CHeroData> star4_heroes = new List<CHeroData>();
		List<CHeroData> star3_heroes = new List<CHeroData>();
		List<CHeroData> star2_heroes = new List<CHeroData>();
		List<CHeroData> star1_heroes = new List<CHeroData>();

		this.heroGroups.Clear();
		this.heroGroups.Add(5, star5_heroes);
		this.heroGroups.Add(4, star4_heroes);
		this.heroGroups.Add(3, star3_heroes);
		this.heroGroups.Add(2, star2_heroes);
		this.heroGroups.Add(1, star1_heroes);

		foreach(CHeroData heroData in availableHeroes) {
			// Rates outside 1 to 5 go into no group, though they were counted in available above.
			switch (heroData.StartStarRate) {
			case 5:
				star5_heroes.Add(heroData);
				break;
			case 4:
				star4_heroes.Add(heroData);
				break;
			case 3:
				star3_heroes.Add(heroData);
				break;
			case 2:
				star2_heroes.Add(heroData);
				break;
			case 1:
				star1_heroes.Add(heroData);
				break;
			}
		}

		InitCurrentHeroes(false);

		GameObject countText = UtilFunctions.GetChildObjectByName(gameObject, "Count");
		if(countText)
		{
			countText.GetComponent<UILabel>().text = string.Format("{0}", available);
		}
	}

	/// <summary>
	/// Builds one list of every visible named hero with level-1 stats, stored under key 0.
	/// </summary>
	protected void ShowCurrentNamedHeroes()
	{
		int childrenCount = this.heroContainer.transform.childCount;
		for(int index=0; index < childrenCount; ++index)
		{
			Transform child = this.heroContainer.transform.GetChild(index);
			if(child.gameObject == this.heroBase || child.gameObject == this.titleBase)
			{
				continue;
			}
			child.gameObject.SetActive(false);
			Destroy(child.gameObject);
		}

		CHeroData[] heroes = GameDataTable.Instance().GetHeroInfos();
		List<CHeroData> availableHeroes = new List<CHeroData>();
		int available = 0;
		int total = 0;
		foreach(CHeroData data in heroes)
		{
			if(!data.Appearance)
			{
				continue;
			}
			++total;
			if(data.IS_NAMED) {
				CharacterStatInfo statInfo = GameDataTable.Instance().GetCharacterInfo(data.StartStarRate, data.vnum, 1);
				if(statInfo != null)
				{
					availableHeroes.Add(data);
					++available;
				}
			}
		}

		// Heroes are ordered Forest, Water, Fire, Light, Dark, then by template number within an
		// element; any other element ranks 0 and comes first. For example, a Fire hero (3) sorts
		// after a Water hero (2) whatever their numbers.
		availableHeroes.Sort((CHeroData a, CHeroData b) => {
			int propA = 0;
			int propB = 0;
			switch (a.Prop) {
			case PROPERTY_TYPE.Forest:	propA = 1; break;
			case PROPERTY_TYPE.Water:	propA = 2; break;
			case PROPERTY_TYPE.Fire:	propA = 3; break;
			case PROPERTY_TYPE.Light:	propA = 4; break;
			case PROPERTY_TYPE.Dark:	propA = 5; break;
			}
			switch (b.Prop) {
			case PROPERTY_TYPE.Forest:	propB = 1; break;
			case PROPERTY_TYPE.Water:	propB = 2; break;
			case PROPERTY_TYPE.Fire:	propB = 3; break;
			case PROPERTY_TYPE.Light:	propB = 4; break;
			case PROPERTY_TYPE.Dark:	propB = 5; break;
			}
			if (propA == propB) {
				return a.vnum.CompareTo(b.vnum);
			} else {
				return propA.CompareTo(propB);
			}
		});

		this.heroGroups.Clear();
		this.heroGroups.Add(0, availableHeroes);

		InitCurrentHeroes(true);

		GameObject countText = UtilFunctions.GetChildObjectByName(gameObject, "Count");
		if(countText)
		{
			countText.GetComponent<UILabel>().text = string.Format("{0}", availableHeroes.Count);
		}
	}

	/// <summary>
	/// Clears the element view, then lays out a title and hero rows for each non-empty group, top
	/// to bottom, and sizes each title's background to cover its group.
	/// </summary>
	protected void InitCurrentHeroes(bool forNamed)
	{
		int childrenCount = this.elementViewScript.transform.childCount;
		for(int index=0; index < childrenCount; ++index)
		{
			Transform child = this.elementViewScript.transform.GetChild(index);
			if(child.gameObject == this.titleBase || child.gameObject == this.heroBase)
			{
				continue;
			}
			child.gameObject.SetActive(false);
			Destroy(child.gameObject);
		}
		// Re-initialized after the old children are queued for destruction, so the layout starts
		// again from the top.
		this.elementViewScript.Initialize();

		// The templates are switched on while cloning so the copies are made from active objects,
		// and switched off again after the layout.
		this.titleBase.SetActive(true);
		this.heroBase.SetActive(true);
		float accumulatedLength = 0.0f;
		if (forNamed) {
			int group_idx = 0;
			System.Collections.Generic.List<CHeroData> heroes = this.heroGroups[group_idx];
			if (0 < heroes.Count)
			{
				HeroCatalogueTitleSlot slot = null;
				AddTitle(group_idx, out slot);
				AddHeroes(heroes.ToArray());

				// The absolute height is used, so the sign GetCurrentHeight returns does not
				// matter. For example, with 0 accumulated and 250 after the title and rows, the
				// background is 250 high; the 30-unit gap then makes the next group measure from
				// 280.
				float currentLength = (int)Mathf.Abs(this.elementViewScript.GetCurrentHeight());
				float heightBG = currentLength - accumulatedLength;
				slot.SetBGHeight((int)heightBG);
				accumulatedLength = currentLength;

				this.elementViewScript.AddHeight(30.0f);
				accumulatedLength = (int)Mathf.Abs(this.elementViewScript.GetCurrentHeight());
			}
		} else {
			// Groups are laid out from 5 stars down to 1, skipping empty ones.
			for(int group_idx=5; group_idx>=1; --group_idx)
			{
				System.Collections.Generic.List<CHeroData> heroes = this.heroGroups[group_idx];
				if(heroes.Count == 0)
				{
					continue;
				}
				HeroCatalogueTitleSlot slot = null;
				AddTitle(group_idx, out slot);
				AddHeroes(heroes.ToArray());

				float currentLength = (int)Mathf.Abs(this.elementViewScript.GetCurrentHeight());
				float heightBG = currentLength - accumulatedLength;
				slot.SetBGHeight((int)heightBG);
				accumulatedLength = currentLength;

				this.elementViewScript.AddHeight(30.0f);
				accumulatedLength = (int)Mathf.Abs(this.elementViewScript.GetCurrentHeight());
			}
		}

		this.heroBase.SetActive(false);
		this.titleBase.SetActive(false);

		this.elementViewScript.ApplyBounds();
		this.heroScrollView.ResetPosition();

		// The templates are inactive by now, and GetComponentInChildren skips inactive objects by
		// default, so this finds a cloned slot rather than the template.
		HeroSlot first_slot = this.heroContainer.GetComponentInChildren<HeroSlot>();
		if(first_slot != null)
		{
			OnHero(first_slot);
		}

		UIWidget widget = this.heroContainer.GetComponent<UIWidget>();
		// The container widget is given the full laid-out height so the scroll area matches the
		// content.
		widget.height = (int)Mathf.Abs(this.elementViewScript.GetCurrentHeight());
	}

	/// <summary>
	/// Each title is cloned from titleBase and placed as a page of its own, one titleHeight tall.
	/// </summary>
	protected void AddTitle(int group_idx, out HeroCatalogueTitleSlot script)
	{
		GameObject new_title = UtilFunctions.MakeClone(this.titleBase, false);
		script = new_title.GetComponent<HeroCatalogueTitleSlot>();
		script.Initialize(group_idx);

		this.elementViewScript.BeginPage();
		this.elementViewScript.AddChild(new_title);
		this.elementViewScript.AddHeight(this.titleHeight);
		this.elementViewScript.EndPage();
	}

	/// <summary>
	/// Clones one HeroSlot per hero and adds them in rows of heroColumnSize, each row a page
	/// heroHeight tall.
	/// </summary>
	protected void AddHeroes(CHeroData[] heroes)
	{
		int column_index = 0;
		GameObject[] columns = new GameObject[this.heroColumnSize];
		foreach(CHeroData data in heroes)
		{
			if(column_index == 0)
			{
				this.elementViewScript.BeginPage();
			}

			GameObject new_hero = UtilFunctions.MakeClone(this.heroBase, false);
			HeroSlot script = new_hero.GetComponent<HeroSlot>();
			int maxLevel = GameDataTable.Instance().GetMaxLevel(data.StartStarRate);
			int minLevel = GameDataTable.Instance().GetMinLevel(data.StartStarRate);
			// Passed as the slot's level; for example, a max of 30 and a min of 1 give 30.
			int level = maxLevel - minLevel + 1;

			// Templates whose number ends in 3 are shown at star rate 6 with the highest
			// transcendence listed for them; a highest value of 5 is lowered to 4. The skill
			// levels are set to the same number.
			if (data.vnum.ToString().EndsWith("3")) {
				CHeroTranscendenceData[] transcendences = GameDataTable.Instance().GetHeroTranscendence(data.vnum);
				int tLevel = 1;
				foreach (CHeroTranscendenceData tData in transcendences) {
					if (tLevel < tData.Transcendence) {
						tLevel = tData.Transcendence;
					}
				}
				if (tLevel == 5) {
					tLevel--;
				}
				CharacterInformation ci = new CharacterInformation();
				ci.vnum = data.vnum;
				ci.level = GameDataTable.Instance().GetStarMaxLevel(6, tLevel);
				ci.star_rate = 6;
				ci.trans_level = tLevel;
				SSkillLevelInfo skillInfo = GameDataTable.Instance().GetSkillSlotInfo(ci.vnum);
				ci.skill_level_0 = tLevel;
				ci.skill_max_level_0 = skillInfo.active_max_0;
				ci.skill_level_1 = tLevel;
				ci.skill_max_level_1 = skillInfo.active_max_1;
				ci.skill_level_2 = tLevel;
				ci.skill_max_level_2 = skillInfo.active_max_2;
				script.Initialize(ci);
			}
			else if (data.vnum.ToString().EndsWith("4")) {
				CharacterInformation ci = new CharacterInformation();
				ci.vnum = data.vnum;
				ci.level = GameDataTable.Instance().GetStarMaxLevel(6, 5);
				ci.star_rate = 6;
				ci.trans_level = 5;
				SSkillLevelInfo skillInfo = GameDataTable.Instance().GetSkillSlotInfo(ci.vnum);
				ci.skill_level_0 = 5;
				ci.skill_max_level_0 = skillInfo.active_max_0;
				ci.skill_level_1 = 5;
				ci.skill_max_level_1 = skillInfo.active_max_1;
				ci.skill_level_2 = 5;
				ci.skill_max_level_2 = skillInfo.active_max_2;
				script.Initialize(ci);
			}
			else {
				script.Initialize(data.vnum, level, data.StartStarRate, false, false, false, false, 0, 0, 0);
			}

			columns[column_index] = new_hero;
			++column_index;
			// A row is flushed when it fills or at the last hero. For example, 7 heroes in 3
			// columns give rows of 3, 3 and 1, and the short row's unused cells stay null.
			if(column_index >= this.heroColumnSize || (column_index < this.heroColumnSize && data == heroes.Last()))
			{
				this.elementViewScript.AddChild(columns, heroWidth);
				this.elementViewScript.AddHeight(heroHeight);
				this.elementViewScript.EndPage();
				column_index = 0;
				// A fresh array is needed because the old one was handed to the element view.
				columns = new GameObject[this.heroColumnSize];
			}
		}
	}

	void OnEnable()
	{
		UITweener[] tweens = GetComponents<UITweener>();
		foreach(UITweener tween in tweens)
		{
			tween.PlayForward();
		}
	}

	public void OnClose()
	{
		float duration = 0.0f;
		UITweener[] tweens = GetComponents<UITweener>();
		foreach( UITweener tween in tweens )
		{
			duration = Mathf.Max(duration, tween.duration);
			tween.PlayReverse();
		}

		// A pending close is cancelled so a repeated close restarts the timer; the panel closes
		// once the longest reversed tween has finished.
		if(IsInvoking("ClosePanel"))
			CancelInvoke("ClosePanel");
		Invoke("ClosePanel", duration);
	}

	void ClosePanel()
	{
		StartCoroutine(BackToWorldMap());
	}

	/// <summary>
	/// Called for a clicked slot and for the first slot after each layout; the selection marker
	/// moves from the previous slot to this one.
	/// </summary>
	public void OnHero(HeroSlot slot)
	{
		CharacterInformation ci = slot.GetCharacterInformation();
		CharacterStatInfo statInfo = ci.STAT;
		this.summaryInfo.Initialize(statInfo.No, statInfo.LEVEL, statInfo.STAR_RATE, false, false, false, false, 0, 0, 0);
		this.HeroInformation.SetStatInfo(statInfo, ci);
		if(this.lastSlot != null)
		{
			this.lastSlot.ShowSelectMarker(false);
		}
		slot.ShowSelectMarker(true);
		this.lastSlot = slot;

		StartCoroutine(ShowModel(statInfo));
	}

	public void OnRefresh()
	{
		if(heroObject)
		{
			Destroy(heroObject);
			heroObject = null;
			// Clearing lastModel stops ShowModel from skipping the reload of the same hero.
			lastModel = 0;
			StartCoroutine(ShowModel(lastStatInfo));
		}
	} 

	private void ShowLoadingProgress() {
		// At most one indicator exists; it is parented under the UI root and given the prefab's
		// local transform, because reparenting would alter it.
		if(LoadingProgress == null) {
			GameObject oPadPrefab_Resource = Resources.Load("LoadingProgress") as GameObject;
			LoadingProgress = Instantiate(oPadPrefab_Resource) as GameObject;

			GameObject oRoot = UtilFunctions.GetUIRoot();
			LoadingProgress.transform.parent = oRoot.transform;
			LoadingProgress.transform.localScale = oPadPrefab_Resource.transform.localScale;
			LoadingProgress.transform.localPosition = oPadPrefab_Resource.transform.localPosition;
			LoadingProgress.transform.localRotation = oPadPrefab_Resource.transform.localRotation;
		}
	}

	private void HideLoadingProgress() {
		if(LoadingProgress) {
			// The indicator is asked to remove itself, and the reference is dropped so the next
			// show creates a new one.
			LoadingProgress.SendMessage("SetDestroy", SendMessageOptions.DontRequireReceiver);
			LoadingProgress = null;
		}
	}

	private IEnumerator ShowModel(CharacterStatInfo info)
	{
		// A hero already shown is not loaded again and no loading indicator appears.
		if (info.No == lastModel) {
			yield break;
		}

		ShowLoadingProgress();


		// The number is recorded before the load finishes, so selecting the same hero again during
		// loading is ignored.
		lastModel = info.No;
		lastStatInfo = info;
		if(this.heroSpot != null)
		{
			GameObject prefab = null;
			yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(info.prefab_path, (GameObject inPrefab)=>{ prefab = inPrefab; }));

			// The previous model is found by the name "Hero" given below, sent OnDead and
			// destroyed before the new one appears.
			GameObject hero = UtilFunctions.GetChildObjectByName(this.heroSpot, "Hero");
			if(hero != null)
			{
				hero.SendMessage("OnDead", SendMessageOptions.DontRequireReceiver);
				Destroy(hero);
				hero = null;
			}
			if(this.changeEffect != null)
			{
				// The effect prefab's own position and rotation are used as an offset from the
				// hero spot.
				Instantiate(this.changeEffect, this.heroSpot.transform.position + this.changeEffect.transform.position, this.heroSpot.transform.rotation * this.changeEffect.transform.rotation);
			}
			if(prefab != null)
			{	//	load and instantiate heroModel.
				hero = Instantiate(prefab, this.heroSpot.transform.position, prefab.transform.rotation * this.heroSpot.transform.rotation) as GameObject;
				hero.transform.parent = this.heroSpot.transform;
				hero.AddComponent<SetupEnvironmentMaterial>();
				if(info.Job == JOB_TYPE.Boss) {
					hero.transform.localScale = Vector3.one * 0.6f;
				}
				// wait until done init.
				yield return null;

				// Any running touch animation state is reset, so a new touch can start on the new
				// model.
				bPlayingAnim = false;
				StopCoroutine("TouchAnim");

				hero.name = "Hero";
				hero.tag = "Player";
				hero.layer = LayerMask.NameToLayer("Player");
				heroObject = hero;
			}
		}

		HideLoadingProgress();
	} 

	private IEnumerator BackToWorldMap()
	{
		//초기는 클리어.. 
		UtilFunctions.GetLoadingProgress(0);

		GameObject Door_Inst = UtilFunctions.GetPageDoor();
		if(Door_Inst) {
			WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Town;

			Door_Inst.SetActive(true);
			Door_Inst.GetComponent<PageDoorScript>().MoveToWorldMap();
			Door_Inst.GetComponent<PageDoorScript>().Initialize(WORLD_TYPE.DUNGEON, 0, 0, DUNGEON_DIFFICULTY.EASY);
		}
		yield return null;
	}

	/// <summary>
	/// Maps the two UI anchor objects through the UI camera to screen space, then into main-camera
	/// world space. Both are placed at the hero's distance, or at 1 unit without a hero, and the
	/// box spans between them.
	/// </summary>
	private Bounds GetPreviewBounds()
	{
		Camera uiCamera = NGUITools.FindInParents<Camera>(gameObject);
		// caculate persepective height realize
		float z = heroObject != null ? Vector3.Distance(Camera.main.transform.position, heroObject.transform.position) : 1.0f;
		Vector3 topleft = Camera.main.ScreenToWorldPoint(uiCamera.WorldToScreenPoint(TopLeft.transform.position) + new Vector3(0.0f, 0.0f, z));
		Vector3 bottomright = Camera.main.ScreenToWorldPoint(uiCamera.WorldToScreenPoint(BottomRight.transform.position) + new Vector3(0.0f, 0.0f, z));
		return new Bounds(topleft + (bottomright-topleft)/2.0f, bottomright - topleft);
	}
	private void OnDrag(Vector2 delta)
	{
		if(heroObject)
		{
			// Horizontal drag turns the model about the world up axis by -delta.x degrees.
			heroObject.transform.Rotate(Vector3.up, -delta.x);
		}
	}

	public void OnTouchAnim()
	{
		// The flag blocks overlapping animations until TouchAnim finishes.
		if(bPlayingAnim) {
			return;
		}
		bPlayingAnim = true;
		StartCoroutine(TouchAnim());
	}
	/// <summary>
	/// Plays Victory01 and sends OnTalk once that state is reached. It then waits on 0.9 of the
	/// animation length, cross-fades to Idle over 0.1 seconds and waits for Idle before clearing
	/// the flag.
	/// </summary>
	private IEnumerator TouchAnim()
	{
		if(heroObject) {
			PlayerController pc = heroObject.GetComponent<PlayerController>();
			if(pc)
			{
				Animator animator = heroObject.GetComponent<Animator>();
				if(animator) {
					animator.Play("Victory01");
					yield return StartCoroutine(pc.WaitForAnimState("Victory01", float.MaxValue));
					heroObject.SendMessage("OnTalk", SendMessageOptions.DontRequireReceiver);
				}
				yield return StartCoroutine(pc.WaitForAnimLength(0.9f, float.MaxValue));

				//Play Idle Animation
				if(animator != null) {
					animator.CrossFade("Idle", 0.1f);
					yield return StartCoroutine(pc.WaitForAnimState("Idle", float.MaxValue));
				}
			}
		}

		bPlayingAnim = false;
	}

	void Update()
	{
		if(heroObject)
		{
			PlayerController pc = heroObject.GetComponent<PlayerController>();
			// HP is held at its maximum every frame while the model is shown.
			pc.characterInfo.HP = pc.characterInfo.HPMaximum;

			// The first renderer seeds the box, and the loop grows it to cover all skinned meshes.
			Bounds heroBounds = heroObject.GetComponentInChildren<SkinnedMeshRenderer>().bounds;
			foreach(SkinnedMeshRenderer skBounds in heroObject.GetComponentsInChildren<SkinnedMeshRenderer>())
			{
				heroBounds.Encapsulate(skBounds.bounds);
			}
			Bounds targetBounds = GetPreviewBounds();

			Vector3 centerTargetBounds = heroBounds.center - targetBounds.center;

			float z = Vector3.Distance(Camera.main.transform.position, targetBounds.center);
			// The camera turns toward the forward point at the preview's distance, moved by the
			// hero's offset from the preview centre, at a rate scaled by the frame time.
			Vector3 targetDirection = Camera.main.transform.forward * z + centerTargetBounds;

			//Auto Rotate Camera to direction for hero
			Camera.main.transform.rotation = Quaternion.Slerp(Camera.main.transform.rotation, Quaternion.LookRotation(targetDirection.normalized), Time.deltaTime);

			//Hero size is smaller than prepared preview bounds...
			float additionalFov = (heroBounds.size.magnitude - targetBounds.size.magnitude) * Mathf.Tan((Camera.main.fieldOfView / 2f) * Mathf.Deg2Rad);
			// The field of view grows while the hero's diagonal is larger than the preview's and
			// shrinks while smaller. The change adds up every frame until the clamp. For example,
			// at 20° the factor is tan(10°)≈0.176, so a diagonal of 3 against 2 adds about 0.176
			// each frame.
			targetFov += additionalFov;
			targetFov = Mathf.Clamp(targetFov, 10, 25);
		}
		// This runs even without a hero, so the camera keeps easing toward the last target.
		Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, targetFov, Time.deltaTime);

	}

	public void OnForum()
	{
		if (lastSlot == null) {
			return;
		}

		// Only one forum pad is kept; a new one replaces the previous pad.
		if (lastUserForum != null) {
			Destroy(lastUserForum);
		}

		GameObject oForumPad = Instantiate(forumPrefab) as GameObject;
		// The pad is parented under the UI root and then given the prefab's local transform, since
		// reparenting would alter it.
		oForumPad.transform.parent = UtilFunctions.GetUIRoot().transform;
		oForumPad.transform.localPosition = forumPrefab.transform.localPosition;
		oForumPad.transform.localScale = forumPrefab.transform.localScale;
		oForumPad.transform.localRotation = forumPrefab.transform.localRotation;
		UILoadManager.Instance().Open(oForumPad);

		UserForumScript script = oForumPad.GetComponent<UserForumScript>();
		script.Initialize(lastSlot.GetCharacterInformation().vnum);
		lastUserForum = oForumPad;
	}

	public void OnSummonPopup()
	{
		if (lastSlot == null) {
			return;
		}

		CharacterInformation info = lastSlot.GetCharacterInformation();
		if(info == null) {
			return;
		}

		this.summonPanel.SetActive(true);
		// The star input starts from the selected hero's star rate and the level input from 1.
		this.summonStarInput.value = info.star_rate.ToString();
		this.summonLevelInput.value = "1";
	}

	public void OnSummon()
	{
		// The panel closes first, so it closes even when the input is rejected below.
		summonPanel.SetActive(false);
		if (lastSlot == null) {
			return;
		}

		CharacterInformation info = lastSlot.GetCharacterInformation();
		if(info == null) {
			return;
		}

		string starRateStr = this.summonStarInput.value.Trim();
		string levelStr = this.summonLevelInput.value.Trim();
		if(string.IsNullOrEmpty(starRateStr)) {
			return;
		}
		if(string.IsNullOrEmpty(levelStr)) {
			return;
		}

		int starRate = 0;
		// Empty or non-numeric input ends the request without any message.
		if(!int.TryParse(starRateStr, out starRate)) {
			return;
		}

		int level = 0;
		if(!int.TryParse(levelStr, out level)) {
			return;
		}

		StartCoroutine(this.SummonHero(info.vnum, starRate, level));
	}

	private IEnumerator SummonHero(int vnum, int star, int level)
	{
		// The request result is ignored, and the character data is fetched again afterwards.
		yield return StartCoroutine(UserDataManager.Instance().TestSetup("hero", vnum.ToString(), star.ToString(), level.ToString(), string.Empty, (bool r) => {
		}));

		yield return StartCoroutine(UserDataManager.Instance().GetCharacterInfo(null));

		yield return null;
	}
}
