/*
 * Lays out one chapter's acts as a horizontal row of 3D maps and scrolls them with drag momentum,
 * snapping to whole act slots. Each frame, Update positions and fades the act maps from curScroll,
 * reads the drag state from railTouchScript, and eases curScroll toward destScroll once the
 * pointer is released. SCROLL_ACT converts between destScroll (a slot within the chapter) and an
 * act number using scrollPositions. Releasing the pointer pushes that act into the world info, and
 * UpdateWorldMap then swaps the background colour and the land effects. Initialize must run first,
 * because Update does nothing until it sets bInitialized.
 */
using UnityEngine;

/// <remarks>
/// 이 스크립트는 가상 스크롤 방식으로 월드맵을 제어합니다.
/// </remarks>
public class WorldMapGrid : MonoBehaviour
{
  public GameObject[] worldMapActs;// 맵
  public MeshRenderer backgroundRenderer;// 맵의 기본 배경
  public RewardSummaryScript ReawardSummary;// 보상 UI

  public WorldRailTouchScript railTouchScript;

  /// <summary>
  /// Maps each chapter to its acts, and each act to its zero-based slot in that chapter's row; for
  /// example, act 7 sits at slot 1 of chapter 2. Initialize rebuilds it, and SCROLL_ACT reads it in
  /// both directions.
  /// </summary>
  protected System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, int>> scrollPositions = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, int>>();

  /// <summary>
  /// Set at the end of Initialize; until then Update returns at once, so nothing scrolls before the
  /// acts and the chapter are set up.
  /// </summary>
  private bool bInitialized = false;
  /// <summary>
  /// Index of the act whose background and land effect UpdateWorldMap last applied; -1 means none,
  /// which skips stopping a previous effect.
  /// </summary>
  private int oldCurrentActIndex = 0;

  public float distance_side = 1f;// 월드맵들의 좌우 간격
  /// <remarks> 스케일처럼 움직이는 것일뿐 스케일을 바꾸지는 않는다.</remarks>
  public float scale_width = 0.25f;// 월드맵 스케일 축소 비율?
  /// <summary>
  /// Multiplier from the horizontal offset to the z offset, so acts further from the centre sit
  /// deeper.
  /// </summary>
  public float distance_depth = 0.025f;
  /// <summary>
  /// When true, InitActForChapter leaves every act object's active state as it is.
  /// </summary>
  public bool ignore_reposition_test = false;

  /// <remarks> 현재 스크롤 위치</remarks>
  protected float curScroll = 0f;
  /// <remarks> 목표 스크롤 위치</remarks>
  protected float destScroll = 0f;

  /// <remarks> 드래그 중인지 체크하는 플래그</remarks>
  protected bool bDrag;
  /// <remarks> 드래그로 월드맵 이동이 이루어졌는지 체크하는 플래그</remarks>
  protected bool bDragMove;
  /// <remarks> 현재 드래그로 움직이는 거리</remarks>
  protected float currentMoving = 0f;
  /// <remarks> 총 움직인 거리</remarks>
  protected float totalMoving = 0f;

  /// <remarks> 스크롤 가속도</remarks>
  protected float moving = 0f;
  public float scrollScale = 0.001f; // 스크롤이 움직이는 비율?
  public float accel = 0.85f; // 스크롤 가속도 값
  public float min_speed = 0.1f;// 최소 스크롤 속도

  /// <summary>
  /// Pointer position from the previous drag frame, used to take a per-frame x delta.
  /// </summary>
  protected Vector3 lastPosition = Vector3.zero;
  /// <summary>
  /// Direction of the last drag step that passed the speed threshold; it decides whether release
  /// rounds the slot down or up.
  /// </summary>
  protected bool bLastMoveToLeft = true;


  public void Initialize(bool bFirstEnter)
  {
    // Chapter 1 holds acts 1 to 5, and chapters 2 to 4 hold three acts each, with slots counting
    // from 0 inside each chapter.
    scrollPositions = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, int>>(){
            {
                1,
                new System.Collections.Generic.Dictionary<int, int>() {
                    {1, 0},
                    {2, 1},
                    {3, 2},
                    {4, 3},
                    {5, 4},
                }
            },
            {
                2,
                new System.Collections.Generic.Dictionary<int, int>() {
                    {6, 0},
                    {7, 1},
                    {8 ,2},
                }
            },
            {
                3,
                new System.Collections.Generic.Dictionary<int, int>() {
                    {9, 0},
                    {10, 1},
                    {11, 2},
                }
            },
            {
                4,
                new System.Collections.Generic.Dictionary<int, int>() {
                    {12, 0},
                    {13, 1},
                    {14, 2},
                }
            },
        };
        WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
        WorldInfoScript worldInfo = worldMap.GetWorldInfo();

        if (bFirstEnter)
        {
            // A stored act below 1, including the default 0, is raised to 1 so that it is a valid
            // act.
            int iLastAct = PlayerPrefsScript.GetInt("LastAct", 0);
      iLastAct = UnityEngine.Mathf.Max(1, iLastAct);
            DUNGEON_DIFFICULTY iLastDifficult = (DUNGEON_DIFFICULTY)PlayerPrefsScript.GetInt("LastDifficult", 0);
            if (worldInfo.ACT != iLastAct)
                worldInfo.SetAct(iLastAct);
            worldInfo.SetDiffcult(iLastDifficult, true);
        }
        else
        {
            // On a re-entry the act comes from the current scroll target instead of the saved
            // preferences.
            worldInfo.SetAct(SCROLL_ACT);
        }

        // The chapter has to be set before SetCurrentAct, because the SCROLL_ACT setter looks up
        // scrollPositions and the act range by worldInfo.CHAPTER.
        int chapter = GameDataTable.Instance().GetChapterFromAct(worldInfo.ACT);
        worldInfo.SetChapter(chapter);

        SetCurrentAct(worldInfo.ACT);

        // Containers get 1-based act numbers from their position in worldMapActs, so the array
        // order must match act order.
        int i = 1;
        // Old touch buttons are destroyed first, because each container.Initialize registers its
        // rails again through AddTouch.
        railTouchScript.Clear();
        foreach (GameObject go in worldMapActs)
        {
            WorldMapRailContainer container = go.GetComponent<WorldMapRailContainer>();
            if (container != null)
            {
                container.Initialize(i, worldInfo.DIFFICULT);

                StageInfo stageInfo = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, worldInfo.ACT, 1, worldInfo.DIFFICULT);

                if (stageInfo != null)
                {
                    if (container.LandEffect != null)
                    {
                        if (container.ACT == worldInfo.ACT)
                        {
                            container.PlayLandEffect();
                        }
                        else
                        {
                            container.StopLandEffect();
                        }
                    }
                }
            }
            i++;
        }
        GameObject uiRoot = UtilFunctions.GetUIRoot();
        WorldMapScript worldMapScript = uiRoot.GetComponent<WorldMapScript>();
        if (worldMapScript.GetWorldInfo().gameObject.activeSelf == false)
            worldMapScript.GetWorldInfo().gameObject.SetActive(true);

        // Jumps straight to the target slot with no easing on entry.
        curScroll = destScroll;
        Reposition();
        // Forces the next UpdateWorldMap to apply the background colour and land effect even if
        // the act index has not changed.
        oldCurrentActIndex = -1;

        UpdateWorldMap();

        if (!!worldInfo)
            worldInfo.RewardSummary.CalculatValue();
        // Runs as a coroutine so each new-stage message box can be awaited in turn.
        StartCoroutine(this.NewStageMsgs());

    this.bInitialized = true;
  }

  private System.Collections.IEnumerator NewStageMsgs()
  {
    // Walks every dungeon stage entry. For stage 1 of an act flagged as new, it shows a localized
    // message and waits for the box before continuing. The new flag is cleared on every stage
    // record found, whatever its stage number.
    WorldDungeonRewardData[] d = GameDataTable.Instance().GetAllDungeonInfo();
    foreach (WorldDungeonRewardData s in d)
    {
      StageInfo v = UserDataManager.Instance().GetStageInfo(s.world, s.act, s.stage, s.difficulty);
      if (v != null)
      {
        if (s.stage == 1 && v.bNewStage == true)
        {
          string actName = Localization.Get("Text_StageName_Act_" + s.act.ToString()); // 단지 string 형의 Text_StageName_Act_1를 string으로 반환하는 함수.
          string difficulty = Localization.Get("Text_Difficulty_" + s.difficulty.ToString()); // e.g. 지정된 언어 타입에 맞춰 "노말", "하드"와 같은 난이도 반환
          string newstage_msg = Localization.Get("Text_World_NewStage");
          newstage_msg = System.String.Format(newstage_msg, actName, difficulty);
          yield return MessageBox.ShowOk(newstage_msg, delegate(bool _)
          {
          });
        }
        v.bNewStage = false;
      }
    }
  }

  /// <summary>
  /// 차원회랑을 다른 Act로 이동했을 때 초기화를 해준다
  /// </summary>
  public void InitActForChapter()
  {
    WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
    WorldInfoScript worldInfo = worldMap.GetWorldInfo();

    int minAct = GameDataTable.Instance().GetStartActFromChapter(worldInfo.CHAPTER);
    int maxAct = GameDataTable.Instance().GetEndActFromChapter(worldInfo.CHAPTER);
    // Activates only the act objects whose 1-based index lies in the current chapter's act range
    // and deactivates the rest; null entries are skipped.
    if (!this.ignore_reposition_test)
    {
	    for (int i = 0; i < this.worldMapActs.Length; ++i)
	    {
	      GameObject go = this.worldMapActs[i];
	      if (go == null)
	      {
	        continue;
	      }

	      if (minAct <= i + 1 && i + 1 <= maxAct)
	      {
	        if (!go.activeSelf)
	        {
	          go.SetActive(true);
	        }
	      }
	      else if (go.activeSelf)
	      {
	        go.SetActive(false);
	      }
	    }
    }
  }

  /// <summary>
  /// Runs every frame from Update. It places each act of the chapter by its distance from curScroll
  /// and fades the act's shader value and its rails to match.
  /// </summary>
  public void Reposition()
  {
    InitActForChapter();

    WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
    WorldInfoScript worldInfo = worldMap.GetWorldInfo();

    int minAct = GameDataTable.Instance().GetStartActFromChapter(worldInfo.CHAPTER);
    int maxAct = GameDataTable.Instance().GetEndActFromChapter(worldInfo.CHAPTER);

    for (int i = minAct; i < maxAct + 1; i++)
    {
      int index = i - 1;
      GameObject mapGO = worldMapActs[index];

      // Offset in slots from the scroll position; for example, with chapter 2 (minAct 6),
      // curScroll 0.5 and distance_side 1, act 6 sits at -0.5 and act 7 at 0.5.
      float scrollPos = ((float)(i - minAct) - curScroll) * this.distance_side;  // 두번째 Act부터 발생
      // With distance_depth 0.025, an offset of 0.5 gives a z of 0.0125, pushing off-centre acts
      // back.
      float scale = Mathf.Abs(scrollPos * this.distance_depth);

      {
          mapGO.transform.localPosition = new Vector3(scrollPos, 0f, scale);
          MeshRenderer meshRenderer = mapGO.GetComponent<MeshRenderer>();

          if (meshRenderer)
          {
              Material material = meshRenderer.material;
              // Ranges from 0 at the centre to 1 at one slot away; at an offset of 0.5 it is 0.5,
              // and SetRailAlpha doubles that, so the rails are already fully transparent.
              float randering = Mathf.Clamp(System.Math.Abs(scrollPos) / distance_side, 0.0f, 1.0f);
              material.SetFloat("_TimerValue0", randering);

              WorldMapRailContainer container = worldMapActs[index].GetComponent<WorldMapRailContainer>();
              if (container != null)
              {
                  container.SetRailAlpha(randering);
              }
          }
      }
    }
  }

  protected void Update()
  {
    if (!this.bInitialized)
    {
      return;
    }

    // Layout is applied before DragCheck updates moving, so positions reflect last frame's scroll.
    this.Reposition();
    this.DragCheck();

    // Momentum is halved each frame while the scroll is past either end, damping overscroll.
    if (this.curScroll < 0)
      this.moving *= 0.5f;
    if (this.curScroll > worldMapActs.Length - 1)
      this.moving *= 0.5f;

    {
	    // Positive moving means the pointer went toward smaller x, so dragging left advances the
	    // scroll; a 20-pixel step with scrollScale 0.001 adds 0.02.
	    this.curScroll += moving * scrollScale;
	    // With accel 0.85, momentum decays to about 20% after ten frames once the drag stops
	    // feeding it.
	    this.moving *= this.accel;

	    if (this.bDrag == false)
	      ForceSnapMove();

	    UpdateWorldMap();
    }
  }

  /// <summary>
  /// Does work only when the world info's act differs from oldCurrentActIndex. It then stops the
  /// previous act's effect, recolours the background for the new act and difficulty, and plays the
  /// new act's effect unless that act is closed.
  /// </summary>
  protected void UpdateWorldMap()
  {
  	WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
    WorldInfoScript worldInfo = worldMap.GetWorldInfo();
    if (worldInfo != null)
    {
      int actIndex = worldInfo.ACT - 1;
      // 현재의 배경 색상을 변경
      if (this.backgroundRenderer != null && oldCurrentActIndex != actIndex)
      {
      	if (oldCurrentActIndex >= 0)
      	{
      		WorldMapRailContainer prevContainer = this.worldMapActs[oldCurrentActIndex].GetComponent<WorldMapRailContainer>();
	      	if (prevContainer != null)
	      	{
	      		if (prevContainer.LandEffect != null)
	      			prevContainer.StopLandEffect();
	      	}
      	}

        if (this.worldMapActs.Length > actIndex && this.worldMapActs[actIndex] != null)
        {
          WorldMapRailContainer container = this.worldMapActs[actIndex].GetComponentInChildren<WorldMapRailContainer>();
          if (container != null)
          {
            this.backgroundRenderer.material.color = container.GetBGColor(worldInfo.DIFFICULT);
          	if (container.LandEffect != null)
          	{
          		if (container.CLOSED == false)
          			container.PlayLandEffect();
          	}
          }
        }

      	oldCurrentActIndex = actIndex;
      }
    }
  }

  public bool CanOtherClick // 드래그 중일 때 다른 곳이 클릭되는 것을 방지하기 위함
  {
    get {
        // A drag counts as a click only while its total movement stays under 1/256 of the screen
        // width, about 5 pixels on a 1280-wide screen.
        return Mathf.Abs(totalMoving) < Screen.width * 0.00390625f;
    }
  }

  private void OnNoInput(bool bInput)
  {
    WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
    WorldInfoScript worldInfo = worldMap.GetWorldInfo();

    // Writing the current act back through SCROLL_ACT resets destScroll to that act's slot.
    SCROLL_ACT = worldInfo.ACT;
    this.bDrag = false;
    this.bDragMove = false;
  }

  /// <summary>
  /// Reads the press flag set by the touch script and turns pointer x deltas into scroll momentum.
  /// When there is no press, it snaps destScroll after a real drag and writes the act for
  /// destScroll into the world info.
  /// </summary>
  protected void DragCheck()
  {
    WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
    WorldInfoScript worldInfo = worldMap.GetWorldInfo();

    bool bPressed = this.railTouchScript.isPressed;
    // During a tutorial, the drag state and the world act are left untouched.
    if (TutorialScript.IsPlayingTutorial)
    {
      return;
    }

    if (bPressed)
    {
      if (!this.bDrag)
      {
        this.bDrag = true;
        this.lastPosition = Input.mousePosition;
				this.totalMoving = 0;
        this.bDragMove = false;
      }
      else if (this.bDrag)
      {
        this.moving = (this.lastPosition - Input.mousePosition).x;
        this.lastPosition = Input.mousePosition;
        this.totalMoving += this.moving;

        // A step only counts as a drag move above 3/256 of the screen width, 15 pixels on a
        // 1280-wide screen.
        float minSpeed = Screen.width * 0.01171875f;
        if (Mathf.Abs(this.moving) > minSpeed)
        {
          if (this.moving < 0)
            this.bLastMoveToLeft = true;
          else
            this.bLastMoveToLeft = false;

          this.bDragMove = true;
        }
      }
    }
    else if (!bPressed)
    {
      if (this.bDragMove)
      {
        // Truncation picks the slot: at curScroll 1.4, a last move toward smaller x gives (int)2.4
        // = 2, and the other direction gives 1.
        this.destScroll = (int)(this.curScroll + (this.bLastMoveToLeft ? 0f : 1f));
        this.destScroll = Mathf.Clamp(this.destScroll, 0f, (float)(this.worldMapActs.Length - 1));
      }

      this.bDrag = false;
      this.bDragMove = false;

      // This runs on every frame without a press, so the world act keeps following destScroll, and
      // UpdateWorldMap picks up the change.
      worldInfo.SetAct(SCROLL_ACT);
    }
  }

  /// <summary>
  /// Steps one act through the SCROLL_ACT setter, which clamps the act to the chapter range.
  /// </summary>
  public void OnGoLeft()
  {
    this.SCROLL_ACT = (this.SCROLL_ACT - 1);
  }
  public void OnGoRight()
  {
    this.SCROLL_ACT = (this.SCROLL_ACT + 1);
  }

  protected void ForceSnapMove()
  {
    // Frame-rate dependent easing: each call closes 10% of the remaining gap.
    this.curScroll = Mathf.Lerp(this.curScroll, destScroll, 0.1f);
  }

  public int GetCurrentAct()
  {
    return this.SCROLL_ACT;
  }

  /// <summary>
  /// 주어진 액트로 월드맵을 변경한다.
  /// </summary>
  /// <param name="destAct"></param>
  public void SetCurrentAct(int destAct)
  {
    WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
    WorldInfoScript worldInfo = worldMap.GetWorldInfo();
    SCROLL_ACT = destAct;
    worldInfo.SetAct(destAct);
  }

  /// <summary>
  /// The getter clamps destScroll to a whole slot in 0 to (maxAct - minAct), writes that back, and
  /// returns the act mapped to that slot. For example, chapter 2 with destScroll 1 gives act 7. If
  /// the chapter has no act at that slot, it throws.
  /// </summary>
  protected int SCROLL_ACT
  {
    get
    {
      WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
      WorldInfoScript worldInfo = worldMap.GetWorldInfo();

      var minAct = GameDataTable.Instance().GetStartActFromChapter(worldInfo.CHAPTER);
      var maxAct = GameDataTable.Instance().GetEndActFromChapter(worldInfo.CHAPTER);

      this.destScroll = Mathf.Clamp((int)this.destScroll, 0, maxAct - minAct);

      int roundedScroll = Mathf.RoundToInt(this.destScroll);

      var values = this.scrollPositions[worldInfo.CHAPTER];
      foreach (var kvp in values)
      {
        if (kvp.Value == roundedScroll)
        {
          return kvp.Key;
        }
      }

      throw new System.Exception("[SCROLL_ACT]Not found act from scroll");
    }
    set
    {
      WorldMapScript worldMap = UtilFunctions.GetWorldMapScript();
      WorldInfoScript worldInfo = worldMap.GetWorldInfo();
      var chapterPositions = this.scrollPositions[worldInfo.CHAPTER];
      var minAct = GameDataTable.Instance().GetStartActFromChapter(worldInfo.CHAPTER);
      var maxAct = GameDataTable.Instance().GetEndActFromChapter(worldInfo.CHAPTER);
      // The act is clamped into the chapter's range before the lookup; for example, chapter 1 with
      // value 3 gives destScroll 2. The act is also saved to preferences.
      var act = Mathf.Clamp(value, minAct, maxAct);

      destScroll = chapterPositions[act];

      PlayerPrefsScript.SetInt("Played_IntroWorld_ACT", act);
    }
  }
}
