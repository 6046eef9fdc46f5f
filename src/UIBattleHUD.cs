/*
 * Runs the battle heads-up display as a Unity MonoBehaviour. Start resolves the battle script,
 * builds the sorted hero list with selection markers and skill buttons, sets up the zone, arena,
 * world boss and golden cat panels, and restores the speed, auto-skill and free-camera toggles
 * from PlayerPrefsScript. Each Update, unless paused or already auto-retrying, refreshes the
 * timer, background darkening, portraits, HP bars, floating numbers, DPS and arena buff text. It
 * then either runs the active skill interaction or handles touch picking, drag targeting and
 * camera dragging. Other components push events in through public methods such as OnDamage,
 * OnNewCharacter, ShowSkillDesc and SetSkillInteraction. Shared state lives in pickingObject,
 * bPickDragMode, CurrentSkillInteractionObject, choiceTargets and the characters list, whose
 * indices line up with selectionMarkers and skillButtons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using SettingData;

public class UIBattleHUD : MonoBehaviour
{
	/// <summary>
	/// Static, so it outlives this HUD instance; GiveupGame skips the DungeonLeave request while it
	/// is true and clears it in the world boss and general branches.
	/// </summary>
	public static bool bScenarioGame = false;
	public EnterStageScript enterStageScript;
	/// <summary>
	/// FadeGamePanel enables only the TweenAlpha components on this object whose tweenGroup equals
	/// the requested group; with no panel assigned that method returns early.
	/// </summary>
	public GameObject gamePanel; // 페이드인 해야하는 패널 그룹의 최상위이다. 

	public GameObject selectDragObject;

	/// <summary>
	/// UpdatePickupSelection swaps the drag, attack and heal marker/line pairs into TargetMarker
	/// and TargetLine according to what is under the finger: open ground, a monster, or an ally
	/// when the dragged hero is a healer.
	/// </summary>
	public GameObject dragTargetMarker;
	public GameObject dragTargetLine;
	public GameObject attackTargetMarker;
	public GameObject attackTargetLine;
	public GameObject healTargetMarker;
	public GameObject healTargetLine;

	public GameObject skillContainer;
	public GameObject skillDragTarget;
	public GameObject autoSkillButton;
	public GameObject autoSkillButtonLock;		// 하드모드 진입시 활성
	public GameObject speedButton;
	public GameObject freeCameraButton;
	public GameObject BlackBoard;				// 스테이지 배경 테스쳐 페이드 인/아웃 이펙트
	public GameObject ResultBoardFront;			// 결과 전 화면 페이드 아웃 이펙트용
	public GameObject ResultBoardBack;			// 결과 전 화면 페이드 아웃 이펙트용
	public GameObject ReadyLabel;
	public GameObject StartLabel;
	public GameObject optionPrefab;
	public GameObject chatPrefab;
	public GameObject optionLockObj;
	/// <summary>
	/// InitCharacters clones this once per hero, parents the clone to that hero and scales it by
	/// the hero's move_radius; the clones go into selectionMarkers in the same order as characters.
	/// </summary>
	public GameObject selectionMarkerPrefab;
	public GameObject allyMarkerPrefab;
	public GameObject enemyMarkerPrefab;
	public GameObject allyMarkerPrefab_beyond;
	public GameObject enemyMarkerPrefab_beyond;
	public GameObject eliteEnemyMarkerPrefab;
	public GameObject bossMarkerPrefab;
	public GameObject locationMarkerPrefab;
	public GameObject monsterMarkerPrefab;
	public GameObject playerMakerPrefab;
	/// <summary>
	/// UpdateMonsterStatus instantiates one copy for the current boss aggro target and sends it
	/// SetDuration 0 when the target changes or the boss is gone.
	/// </summary>
	public GameObject BossAggroMarkerPrefab;
	/// <summary>
	/// SetWarningMarker and SetWarningLine show these for a given time. HideWarningMarker and
	/// HideWarningLine then animate them out, and the Close methods deactivate them half a second
	/// later.
	/// </summary>
	public GameObject skillWarningMarker;
	public GameObject skillWarningLine;
	public GameObject stageProgressContainer;
	public UILabel playTime;
	public UISprite sandglass;
	public GameObject pauseMenu;
	public GameObject skillCancelPrefab;

	public GameObject boxObject;
	public GameObject GoldencatCoinContainer;
	public UITweener GoldencatCoinTween;
	public UITweener GoldencatPlayTimeTween;
	public UILabel GoldencatCoinLabel;
	public GameObject appreanceCatObject;

	public UILabel Coin;

	// 캐릭터를 드래그 하면 나오는 DragTexture
	public UITexture DragRect;

	public GameObject ThinkBox;

	public GameObject SkillInfoPanel; // 스킬 이름과 설명이 출력되는 곳

	#region Auto Stop Panel
	public GameObject autoStopButton;
	#endregion

	/// <summary>
	/// Captured in Start before any warning line is drawn. SetWarningLine restores it first on
	/// every call because StartScaleXOut leaves the x scale at zero.
	/// </summary>
	private Vector3 skillWarningLine_OriginalScale;

	// 스킬버튼 프리팹
	public GameObject skillButton;

	// 마우스 한개로 대기웨이브->전투웨이브 진행 표시 및 웨이브 진입
	public GameObject zonePanel;
	/// <summary>
	/// Chosen by stage zone count: a stage with N zones uses element N-1, so the array needs at
	/// least as many entries as the largest zone count. Start hides every other background.
	/// </summary>
	public ZoneInfoPanel[] zoneInfoPanels;
	/// <summary>
	/// Icons of the chosen ZoneInfoPanel, one per zone. Stays null in world boss battles, where
	/// Start skips the zone setup and GameStart returns before reading it.
	/// </summary>
	protected GameObject[] zoneIcons;

	// 아레나 웨이브 8강에서의 uI
	public GameObject ArenaZone;
	public ArenaInfoScript ArenaZone2;

	/// <summary>
	/// False for world boss battles; Start, Update, FadeGamePanel and GiveupGame check it before
	/// using the zone panel.
	/// </summary>
	private bool drawZonePanel = false;

	public Shader CharacterAlphaShader;
	public Shader CharacterShader;
	public Shader CharacterOutlineShader;

	public GameObject DragTimePlane;
	/// <summary>
	/// Offset in a 720-pixel-tall reference space, added to the touch point when the pick ray is
	/// cast in drag mode. With the default (0,50,0) on a 1440-pixel-tall screen, the ray starts 100
	/// pixels above the touch.
	/// </summary>
	public Vector3 FingerAdjustValue = new Vector3(0, 50, 0);
	/// <summary>
	/// While non-null, UpdatePickupSelection skips all picking and Update keeps camera dragging
	/// off.
	/// </summary>
	private GameObject curDragObject = null;

	/// <summary>
	/// Created on first use by OpenOptionMenu and reused afterwards.
	/// </summary>
	private GameObject optionPanel = null;
	private GameObject chatPanel = null;
	public GameObject mailPanel;
	public GameObject MailNotify;
	/// <summary>
	/// At most one ground destination marker exists; a new ground drag destroys the previous marker
	/// before spawning another.
	/// </summary>
	private GameObject locationMarker = null;
	/// <summary>
	/// Hero objects sorted by characterInfo.PLACE_INDEX. Indices into this list are the indices
	/// used for selectionMarkers, skillButtons and GetSelectedPC.
	/// </summary>
	List<GameObject> characters = null;

	#region Selection Markers
	private List<GameObject> selectionMarkers = new List<GameObject>();
	#endregion

	/// <summary>
	/// Until Initialize_AutoButton finishes, OnClickedAutoSkill and OnClickedSpeedMode return at
	/// once, so the toggle values it assigns are not written back to PlayerPrefsScript.
	/// </summary>
	private bool initializedAutoButton = false;
	/// <summary>
	/// OpenPauseMenu unlocks all of these and relocks all of them when repeat battle is
	/// tutorial-locked. It addresses element 1 directly for world boss and friend battles, so at
	/// least two entries are expected.
	/// </summary>
	public GameObject[] BattleMenuLocks;
	public GameObject battleResultPrefab = null; // 배틀결과 프리팹 저장 변수
	protected GameObject battleResultInst = null; // 배틀결과 프리팹 인스턴스 변수

	#region Damage Record - START
	public GameObject battleDPSContainer;
	/// <summary>
	/// Filled by position in Battle.Current.Players; a player whose index has no label gets no DPS
	/// line.
	/// </summary>
	public UILabel[] battleDPSLabels = new UILabel[4];
	public DamageMetorScript BattleDPSMetor;
	// 글로벌 공격력 상승 버프를 남은 시간동안 HUD에 텍스트 출력합니다.
	public UILabel GlobalAttackUpLabel = null;
	public CHMeterLabelComponent meterArenaOwner;
	public CHMeterLabelComponent meterArenaEnemy;
	public GameObject WorldBossPanel;
	public UILabel damageLabel_WorldBoss;
	public UILabel rankLabel_WorldBoss;
	public UIWorldBossDamageMeter worldBossDamageMeter;
	public UIWorldBossImmuneInfo worldBossImmuneInfo;
	/// <summary>
	/// Rank-to-damage table from BATTLE_INFO.WorldBossScoreTable. worldBossRankIndex is the last
	/// rank key the player's damage passed, or -1 before the first pass, and
	/// nextworldBossRankDamage is the damage needed to pass the next key.
	/// </summary>
	Dictionary<long, long> worldBossRank = null;
	int worldBossRankIndex = -1;
	long nextworldBossRankDamage = 0;
	#endregion - END

	private EllipisText skillEllipisText = null;
	Dictionary<int, int> arenaCurHP = new Dictionary<int, int>();
	Dictionary<int, int> arenaEnemyCurHP = new Dictionary<int, int>();

	/// <summary>
	/// Reads fall back to dragTargetLine until something is assigned. Assigning a different object
	/// hides the previous one and gives the new one the current bShowTargetMarker visibility, so
	/// switching between attack, heal and ground lines leaves only one visible.
	/// </summary>
	protected GameObject TargetLine
	{
		get { return targetLine != null ? targetLine : dragTargetLine; }
		set
		{
			if (targetLine != value)
			{
				if (targetLine)
					targetLine.SetActive(false);
				targetLine = value;
				targetLine.SetActive(bShowTargetMarker);
			}
		}
	}

	/// <summary>
	/// Same fallback and swap rules as TargetLine, with dragTargetMarker as the default.
	/// </summary>
	protected GameObject TargetMarker
	{
		get { return targetMarker != null ? targetMarker : dragTargetMarker; }
		set
		{
			if (targetMarker != value)
			{
				if (targetMarker)
					targetMarker.SetActive(false);
				targetMarker = value;
				targetMarker.SetActive(bShowTargetMarker);
			}
		}
	}
	GameObject targetLine = null;
	GameObject targetMarker = null;
	Battle battleScript = null;

	/// <summary>
	/// Set by OnSkillButton; makes IsDragSelecting report true while a skill button is held.
	/// </summary>
	bool bSkillButtonPressed = false;
	Camera uiCamera = null;
	/// <summary>
	/// Tag of the target the think box was last opened for. ShowThinkBox rebuilds the box only when
	/// it is hidden or this tag differs, so moving between two monsters does not restart its
	/// tweens.
	/// </summary>
	string LastThinkBoxTag = string.Empty;
	PlayerController LastPC = null;
	/// <summary>
	/// Last arena global attack mode seen by UpdateGlobalAttackUp; a different value plays the
	/// ArenaEffect object once.
	/// </summary>
	protected int prev_arena_globalMode;
	/// <summary>
	/// Displayed coin count, target coin count, and the growing interpolation weight used by
	/// UpdateGoldencatCoin.
	/// </summary>
	protected int goldencat_CurrentCoins;
	protected int goldencat_Coins;
	protected float goldencat_UpdateT;
	/// <summary>
	/// Cached SkillMenuDisplay preference. 0 shows skill buttons only for the selected hero; any
	/// other value shows one button per hero. Update rebuilds the buttons when the preference
	/// changes.
	/// </summary>
	int displayType;
	/// <summary>
	/// Character index the skill buttons were last built for in display mode 0.
	/// </summary>
	int lastPCIndex = -1;
	/// <summary>
	/// Mouse state recorded on frames where camera input was not processed. While it is true,
	/// Update does not call UpdateCameraInput, so a press that began during a drag or skill
	/// interaction cannot become a camera drag before it is released.
	/// </summary>
	bool bLastCamUpdateButtonDown = false;
	Vector3 firstCameraInput = Vector3.zero;
	Vector3 lastCameraInput = Vector3.zero;
	/// <summary>
	/// True once a press has become a camera drag; UpdateCameraInput needs a second held frame
	/// before it can become true.
	/// </summary>
	bool bCameraInput = false;
	List<GameObject> skillButtons = new List<GameObject>();
	/// <summary>
	/// Visibility that ShowTargetMarker applies to both TargetLine and TargetMarker, and that their
	/// setters copy onto newly assigned objects.
	/// </summary>
	bool bShowTargetMarker = false;
	/// <summary>
	/// Object under the pointer when the button went down; cleared on release. Drives selection
	/// markers, GetSelectedControllers and drag targeting.
	/// </summary>
	GameObject pickingObject = null;
	/// <summary>
	/// Target currently tinted white and stripped of its markers during a drag. It is restored to
	/// red, with its markers shown, when the pointer moves elsewhere.
	/// </summary>
	GameObject lastTargetObject = null;
	/// <summary>
	/// pickTime and pickMousePosition record when and where the press happened; drag mode starts
	/// after the pointer moves more than 10 pixels from pickMousePosition.
	/// </summary>
	float pickTime;
	Vector3 pickMousePosition = Vector3.zero;
	/// <summary>
	/// Units SetChoiceMaterial highlighted as valid targets. While the list is non-empty, floating
	/// damage numbers are hidden, and so are the HP bars of units outside the list.
	/// </summary>
	public List<GameObject> choiceTargets = new List<GameObject>();
	/// <summary>
	/// While true, Update returns at once and the PauseGame coroutine keeps Time.timeScale at 0.
	/// </summary>
	bool bPauseMenu = false;
	/// <summary>
	/// Time.time when a message was last shown; UpdateSkillDesc starts hiding the panel 3 seconds
	/// later.
	/// </summary>
	float showSkillDescTime;
	public GameObject PartyPrefab;
	public GameObject hpBar;
	public GameObject monsterHPBar;
	public GameObject bossHPBar;
	public UILabel damageObject;
	public UILabel healObject;
	public UILabel enemyDamageObject;
	public UILabel criticalDamageObject;
	public GameObject physResistObject;
	public GameObject magicResistObject;
	public GameObject physImmuneObject;
	public GameObject magicMissObject;
	public GameObject bossContainer;
	/// <summary>
	/// Boss container HP segment sprites, skill gauge and tracked boss controllers. OnNewCharacter
	/// sets them up for the first boss and UpdateMonsterStatus reads them.
	/// </summary>
	UISprite[] bossHP;
	UISprite bossSkillGauge;
	List<PlayerController> bossPC;
	/// <summary>
	/// Target the spawned boss aggro marker follows, and that marker; both are cleared together
	/// when the boss's aggro target changes.
	/// </summary>
	GameObject bossCurrentAggroTarget;
	GameObject bossCurrentAggroMarker;
	[HideInInspector]
	public UILabel worldBossCrazyLabel;

	/// <summary>
	/// Restores the speed and auto-skill toggles for this battle. Both buttons are shown first,
	/// then hidden by the battle's AllowSpeedMode, AllowAuto and ForceAutoMode flags. Speed comes
	/// from the world name plus _SpeedMode preference and auto from battleScript.IsAutoMode.
	/// initializedAutoButton is set last so the toggle callbacks ignore these programmatic changes.
	/// </summary>
	private void Initialize_AutoButton()
	{
		var stage_info = UserDataManager.Instance().GetStageInfo(battleScript.BATTLE_INFO.world, battleScript.BATTLE_INFO.Act, battleScript.BATTLE_INFO.Stage, battleScript.BATTLE_INFO.difficult);
		bool bClearStage = stage_info != null && stage_info.clear;

		bClearStage = true;		// 가속모드 기본적으로 적용

		speedButton.SetActive(true);
		autoSkillButton.SetActive(true);
		autoSkillButtonLock.SetActive(false);

		if (battleScript && !battleScript.AllowSpeedMode)
		{
			speedButton.SetActive(false);
		}
		if (battleScript && !battleScript.AllowAuto)
		{
			autoSkillButton.SetActive(false);
		}
		if (battleScript && battleScript.ForceAutoMode)
		{
			autoSkillButton.SetActive(false);
		}

		// The speed toggle is restored only when its button survived the battle flags. A stored 1
		// turns it on in ARENA_OFFENSE; in other worlds it follows bClearStage.
		if (speedButton.activeSelf)
		{
			bool bToggle = false;
			string BATTLE_SPEED_MODE = battleScript.BATTLE_INFO.world.ToString() + "_SpeedMode";

			if (PlayerPrefsScript.GetInt(BATTLE_SPEED_MODE, 0) == 1)
			{
				if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE)
				{
					bToggle = true;
				}
				else
				{
					bToggle = bClearStage;
				}
			}

			if (battleScript != null && battleScript.BATTLE_INFO != null)
			{
				// For WORLD act 0 stage 1 in zone 1, speed mode is forced off and the stored
				// preference is reset to 0, so it also starts off on later runs.
				if (battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLD && battleScript.BATTLE_INFO.Act == 0 && battleScript.BATTLE_INFO.Stage == 1 && Battle.Zone == 1)
				{
					bToggle = false; 
					PlayerPrefsScript.SetInt(BATTLE_SPEED_MODE, 0);
				}
			}

			var speedToggle = speedButton.GetComponentInChildren<UIToggle>();
			if (speedToggle)
			{
				speedToggle.value = bToggle;
			}
		}
		if (autoSkillButton)
		{
			var bAuto = false;
			if (battleScript)
			{
				bAuto = battleScript.IsAutoMode;

				if (battleScript != null && battleScript.BATTLE_INFO != null)
				{
					if (battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLD && battleScript.BATTLE_INFO.Act == 0 && battleScript.BATTLE_INFO.Stage == 1 && Battle.Zone == 1)
					{
						// The same first-stage rule for auto skill: its per-world _AutoSkill
						// preference is cleared and the toggle starts off.
						string BATTLE_SPEED_MODE = battleScript.BATTLE_INFO.world.ToString() + "_AutoSkill";
						PlayerPrefsScript.SetInt(BATTLE_SPEED_MODE, 0);

						bAuto = false;
					}
				}
			}
			var autoToggle = autoSkillButton.GetComponentInChildren<UIToggle>();
			if (autoToggle)
			{
				autoToggle.value = bAuto;
			}

			// HARD 모드로 진입하면 자동 선택 기능을 잠근다.
			if (battleScript.BATTLE_INFO.world == WORLD_TYPE.EXAM)
			{
				// In EXAM battles on HARD the lock overlay covers the auto button;
				// OnClickedAutoSkill also refuses the toggle there.
				if (battleScript.BATTLE_INFO.difficult == DUNGEON_DIFFICULTY.HARD)
				{
					autoSkillButtonLock.SetActive(true);
				}
			}
		}
		initializedAutoButton = true;
	}

	/// <summary>
	/// Returns the position of the touch with fingerId 0 when any touches exist. Falls back to
	/// Input.mousePosition when there are no touches or none has fingerId 0.
	/// </summary>
	private Vector3 getMousePosition()
	{
		if (0 < Input.touches.Length)
		{
			foreach (var t in Input.touches)
			{
				if (t.fingerId == 0)
				{
					return t.position;
				}
			}
		}
		return Input.mousePosition;
	}
	/// <summary>
	/// Unlike getMousePosition, this reports false when touches exist but none has fingerId 0; with
	/// no touches it reads the left mouse button.
	/// </summary>
	private bool getMouseButton()
	{
		if (0 < Input.touches.Length)
		{
			foreach (var t in Input.touches)
			{
				if (t.fingerId == 0)
				{
					return true;
				}
			}
			return false;
		}
		return Input.GetMouseButton(0);
	}

	public bool IsSelected(GameObject obj)
	{
		return this.pickingObject == obj;
	}

	public void OnSkillButton(GameObject target, bool pressed)
	{
		bSkillButtonPressed = pressed;
	}

	/// <summary>
	/// True while a skill button is held, while curDragObject is set, or while the picked object is
	/// tagged Player.
	/// </summary>
	public bool IsDragSelecting { get { return bSkillButtonPressed || (this.curDragObject != null || (null != this.pickingObject && this.pickingObject.CompareTag("Player"))); } }

	/// <summary>
	/// Coroutine used when a character's face texture is missing; it loads the icon by path and
	/// yields one frame.
	/// </summary>
	private IEnumerator SetThumbnail(UITexture faceTex, string faceName)
	{
		faceTex.mainTexture = AssetBundleManager.Instance().GetIcon(faceName);
		yield return null;
	}

	/// <summary>
	/// Counts the zones that still have wave data from the current zone on, then shows only the
	/// current zone's icon. Example: 5 icons, Battle.Zone 2, and data for zones 3 and 4 but not 5.
	/// zoneCount stops at 4, icons 0-3 pass the first check, and only icon 1 (zone 2) stays active.
	/// </summary>
	public void ExpressZone()
	{
		if (zoneIcons != null)
		{
			GameDataTable data = GameDataTable.Instance();
			int zoneCount = Battle.Zone;
			for (; zoneCount < zoneIcons.Length; zoneCount++)
			{
				if (null == data.GetWaveData(battleScript.BATTLE_INFO.world, battleScript.BATTLE_INFO.Act, battleScript.BATTLE_INFO.Stage, zoneCount + 1, battleScript.BATTLE_INFO.difficult))
					break;
			}
			for (int i = 0; i < zoneIcons.Length; i++)
			{
				var icon = zoneIcons[i];
				icon.SetActive(i < zoneCount);
				if (icon.activeSelf)
				{
					icon.SetActive(i + 1 == Battle.Zone);
				}
			}
			Debug.Log("Total zone: " + zoneCount);
		}
	}

	/// <summary>
	/// Shows the think bubble at the dragged hero's HP point. It uses an attack sprite, or a heal
	/// sprite when the target shares the hero's MemberTag. The bubble is mirrored (x scale -1) when
	/// that point lies right of screen center, and its tweens restart on each rebuild.
	/// </summary>
	void ShowThinkBox(PlayerController pc, GameObject target)
	{
		if (ThinkBox)
		{
			if (!ThinkBox.activeSelf || this.LastThinkBoxTag != target.tag)
			{
				ThinkBox.SetActive(true);
				UISprite tagSpr = null;
				if (UtilFunctions.GetChildComponentByName<UISprite>(ThinkBox, "Marker", out tagSpr))
				{
					string spriteName = "BattleUI_Attack03";
					if (target.CompareTag(pc.MemberTag))
					{
						spriteName = "BattleUI_Heal03";
					}
					tagSpr.spriteName = spriteName;
				}

				var pos = GetHPScreenPoint(pc);
				ThinkBox.transform.localScale = new Vector3(pos.x > Screen.width / 2 ? -1 : 1, 1, 1);
				ThinkBox.transform.position = uiCamera.ScreenToWorldPoint(pos);

				foreach (var tw in ThinkBox.GetComponentsInChildren<UITweener>())
				{
					tw.ResetToBeginning();
					tw.PlayForward();
				}

				this.LastThinkBoxTag = target.tag;
				this.LastPC = pc;
			}
		}
	}

	/// <summary>
	/// Keeps an open think box on the last hero's HP point each frame, with the same mirroring rule
	/// as ShowThinkBox.
	/// </summary>
	void UpdateThinkBox()
	{
		if (this.LastPC && ThinkBox && ThinkBox.activeSelf)
		{
			var pos = GetHPScreenPoint(this.LastPC);
			ThinkBox.transform.localScale = new Vector3(pos.x > Screen.width / 2 ? -1 : 1, 1, 1);
			ThinkBox.transform.position = uiCamera.ScreenToWorldPoint(pos);
		}
	}

	void HideThinkBox()
	{
		if (ThinkBox)
		{
			ThinkBox.SetActive(false);
		}
	}

	/// <summary>
	/// Builds the sorted character list, one selection marker per hero (none under ForceAutoMode),
	/// the skill-interaction material lists and the skill buttons. Falls back to every object
	/// tagged Player when the battle has no Players array. Each marker is scaled by the hero's
	/// move_radius and its particle start size by twice that: move_radius 1.5 gives scale x1.5 and
	/// start size x3.
	/// </summary>
	void InitCharacters()
	{
		GameObject[] chars = battleScript.Players;
		if (null == chars || 0 == chars.Length)
		{
			chars = UtilFunctions.GetPlayers("Player");
		}
		characters = new List<GameObject>(chars);

		// Sorted by ascending PLACE_INDEX; every entry must carry a PlayerController or the
		// comparison throws.
		characters.Sort((GameObject x, GameObject y) => { return x.GetComponent<PlayerController>().characterInfo.PLACE_INDEX - y.GetComponent<PlayerController>().characterInfo.PLACE_INDEX; });

		if (battleScript == null || !battleScript.ForceAutoMode)
		{
			for (int i = 0; i < characters.Count; i++)
			{
				PlayerController pc = characters[i].GetComponent<PlayerController>();
				GameObject new_marker = Instantiate(selectionMarkerPrefab) as GameObject;
				new_marker.transform.parent = pc.transform;
				new_marker.transform.localPosition = selectionMarkerPrefab.transform.localPosition;
				new_marker.transform.localRotation = selectionMarkerPrefab.transform.localRotation;
				new_marker.transform.localScale = selectionMarkerPrefab.transform.localScale * pc.move_radius;
				foreach (var ps in new_marker.GetComponents<ParticleSystem>())
				{
					ps.startSize *= pc.move_radius * 2;
				}
				selectionMarkers.Add(new_marker);
			}
		}

		InitSkillInteraction();

		// 원정대 스킬 인터페이스 표시 모드
		displayType = PlayerPrefsScript.GetInt("SkillMenuDisplay", 1);
		// In mode 0 the buttons are built for GetSelectedPC(), which returns 9 when nothing is
		// picked. That matches no index when there are fewer than ten heroes, so no button is
		// built until a hero is picked.
		SetSkillDisplayMode(displayType == 0 ? GetSelectedPC() : -1);
		lastPCIndex = GetSelectedPC();
	}

	// Use this for initialization
	void Start()
	{
		// Order matters: uiCamera and battleScript are resolved before InitCharacters, which reads
		// battleScript.Players and builds the skill buttons whose count is later given to
		// skillEllipisText. uiCamera is the camera found among hpBar's parents; HP bars, the think
		// box and portraits convert screen points through it.
		uiCamera = NGUITools.FindInParents<Camera>(hpBar);

		battleScript = UtilFunctions.GetBattleScript();

		if (skillWarningLine)
		{
			skillWarningLine_OriginalScale = skillWarningLine.transform.localScale;
		}


		// Overrides the field initializer. A stored 0 (the default) fades full HP bars and 2 hides
		// bars outside skill interaction, as applied in UpdateMonsterStatus.
		HPBarDisplay = PlayerPrefsScript.GetInt("HPBarDisplay", 0);

		InitCharacters();

		if (freeCameraButton)
		{
			int toggleValue = PlayerPrefsScript.GetInt("freecam", 0) == 0 ? 0 : 1;
			var freecamToggle = freeCameraButton.GetComponentInChildren<UIToggle>();
			if (freecamToggle)
			{
				freecamToggle.value = toggleValue == 1;
			}
		}

		drawZonePanel = battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS ? false : true;

		if (drawZonePanel)
		{
			// 나머지 zone 패널들을 꺼준다.
			for (int i = 0; i < zoneInfoPanels.Length; i++)
				zoneInfoPanels[i].zoneBG.SetActive(false);

			// TestGame battles skip the table lookups and use the first zone panel's icons with
			// its background hidden.
			if (!battleScript.TestGame)
			{

				// Arena-style worlds use the ArenaInfoScript panel and ARENATWO uses the
				// label-based ArenaZone panel. All other worlds read the zone count and stage name
				// from GameDataTable.
				if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE || battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA || battleScript.BATTLE_INFO.world == WORLD_TYPE.FRIEND_BATTLE)
				{
					ZonePanelArenaSetting_New(battleScript.BATTLE_INFO.world);
				}
				else if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENATWO)
				{
					ZonePanelArenaSetting();
				}
			    else
			    {   
					var Data = GameDataTable.Instance();
					int zoneTotalCount = 0;
					// Guild practice battles look up the GUILDRAID tables with the same act, stage
					// and difficulty.
					if (battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE || battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
					{
						zoneTotalCount = Data.GetZoneCount(WORLD_TYPE.GUILDRAID, battleScript.BATTLE_INFO.Act, battleScript.BATTLE_INFO.Stage, battleScript.BATTLE_INFO.difficult);
					}
					else
					{
						zoneTotalCount = Data.GetZoneCount(battleScript.BATTLE_INFO.world, battleScript.BATTLE_INFO.Act, battleScript.BATTLE_INFO.Stage, battleScript.BATTLE_INFO.difficult);
					}
			        
					// A zone count of 0 leaves zoneIcons null and every zone background hidden.
					if (0 < zoneTotalCount)
			        {
			            ZoneInfoPanel zip = zoneInfoPanels[zoneTotalCount - 1];
			            this.zoneIcons = zip.zoneIcons;
			            if (zip.zoneBG)
			            {
			                string stageNameKey = string.Empty;
			                if (battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE || battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
			                {
								stageNameKey = GameDataTable.Instance().GetStageName(WORLD_TYPE.GUILDRAID, battleScript.BATTLE_INFO.Act, battleScript.BATTLE_INFO.Stage, battleScript.BATTLE_INFO.difficult);
			                }
			                else
			                {
								stageNameKey = GameDataTable.Instance().GetStageName(battleScript.BATTLE_INFO.world, battleScript.BATTLE_INFO.Act, battleScript.BATTLE_INFO.Stage, battleScript.BATTLE_INFO.difficult);
			                }
			                if (!string.IsNullOrEmpty(stageNameKey))
			                {
			                    UILabel stage, subject;
			                    if (UtilFunctions.GetChildComponentByName<UILabel>(zip.zoneBG, "Stage", out stage, true))
			                    {
			                        if (battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLD)
			                        {
										// Only WORLD stages show an act-stage label (act 2 stage 5
										// gives 2-5); other worlds clear it.
										stage.text = string.Format("{0}-{1}", battleScript.BATTLE_INFO.Act, battleScript.BATTLE_INFO.Stage);
			                        }
			                        else
			                        {
			                            stage.text = string.Empty;
			                        }
			                    }
			                    if (UtilFunctions.GetChildComponentByName<UILabel>(zip.zoneBG, "Subject", out subject, true))
			                    {
			                        subject.text = Localization.Get(stageNameKey);
			                    }
			                }
			            }
			            for (int i = 0; i < zoneInfoPanels.Length; i++)
			            {
			                zoneInfoPanels[i].zoneBG.SetActive(i == zoneTotalCount - 1);
			            }
			        }
			    }
			}
			else
			{
				ZoneInfoPanel zip = zoneInfoPanels[0];
				this.zoneIcons = zip.zoneIcons;
				zoneInfoPanels[0].zoneBG.SetActive(false);
			}

			// Entering past the first zone shows the zone icons at once and jumps the zone panel
			// tweens to their end state instead of animating them.
			if (battleScript && 1 < Battle.Zone)
			{
				ExpressZone();
				if (zonePanel) // 상점에서 바로 파티편성에 들어갔을때 zonePanel이 컨테이너만 있고 내용물은 없는 경우가 있다.
				{
					// 다 채워지고 끝
					foreach (var tween in zonePanel.GetComponents<UITweener>())
					{
						tween.tweenFactor = 1f;
						tween.Sample(tween.tweenFactor, true);
					}
				}
			}
		}
		// 자동 버튼 초기화
		Initialize_AutoButton();

		// Adds entries with Dictionary.Add, which throws on a repeated key, so this has to run
		// only once per component.
		InitializeStatusTextureMap();
		// 길드레이드, 길드아레나에서는 일시정지 버튼을 잠궈준다.
		var GuildRaid = battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDRAID;
		var Guild = battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA;
		// The lock overlay covers the pause button in guild raid and guild arena; there,
		// OpenPauseMenu shows a tooltip instead of pausing.
		optionLockObj.SetActive(GuildRaid || Guild);

		if (this.battleScript.BATTLE_INFO.world == WORLD_TYPE.GOLDENCAT)
		{
			if (this.GoldencatCoinContainer != null)
			{
				this.GoldencatCoinContainer.SetActive(true);
			}

			UpdateGoldencatCoin();
		}

		// The chat panel is created once, under the UI root with the prefab's local transform, and
		// only when a ChatManager exists; otherwise OpenChatMenu falls back to a tooltip.
		if (chatPrefab != null && chatPanel == null && ChatManager.Instance() != null)
		{
			chatPanel = GameObject.Instantiate(chatPrefab) as GameObject;
			chatPanel.name = "ChatInst";
			chatPanel.SetActive(true);
			chatPanel.transform.parent = UtilFunctions.GetUIRoot().transform;
			chatPanel.transform.localScale = chatPrefab.transform.localScale;
			chatPanel.transform.localPosition = chatPrefab.transform.localPosition;
			chatPanel.transform.localRotation = chatPrefab.transform.localRotation;

			chatPanel.GetComponent<ChatScript>().StartUp();
		}
		SetBlackBoard(true);

		// The auto stop button shows for non-arena battles beyond act 0 while AutoBattle is 0, and
		// for ARENA_OFFENSE while ArenaBattleList is 0. AutoBattleStopProcess sets those
		// preferences to 1.
		if (!battleScript.ArenaMode && PlayerPrefsScript.GetInt("AutoBattle", 0) == 0 && battleScript.BATTLE_INFO.Act > 0)
		{
			SetAutoStopButton(true);
		}
		else if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE && PlayerPrefsScript.GetInt("ArenaBattleList", 0) == 0)
		{
			SetAutoStopButton(true);
		}
		else
		{
			SetAutoStopButton(false);
		}

		if (BattleDPSMetor)
		{
			BattleDPSMetor.Initialize();
		}

		bool isWorldBoss = battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS;

		WorldBossPanel.gameObject.SetActive(isWorldBoss);
		damageLabel_WorldBoss.gameObject.transform.parent.gameObject.SetActive(isWorldBoss);
		if (isWorldBoss)
		{
			// Rank table used by GetNextRank_WorldBoss; the regular DPS meter is hidden in favour
			// of the world boss panels.
			worldBossRank = battleScript.BATTLE_INFO.WorldBossScoreTable;
			SetWorldbossDamageMeter();

			if (BattleDPSMetor)
			{
				BattleDPSMetor.gameObject.SetActive(false);
			}

		}

		// The panel gets an EllipisText component if it has none. It is told the number of skill
		// buttons built by InitCharacters, and width processing is turned off for world boss
		// battles.
		skillEllipisText = SkillInfoPanel.GetComponent<EllipisText>();

		if (skillEllipisText == null)
		{
			skillEllipisText = SkillInfoPanel.AddComponent<EllipisText>();
		}

		if (skillEllipisText != null)
		{
			skillEllipisText.SkillCount = skillButtons.Count;
			skillEllipisText.IsProcessWidth = true;

			if (battleScript != null)
			{
				skillEllipisText.IsProcessWidth = (battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS) ? false : true;
			}
		}
	}

	#region Arena HUD
	/// <summary>
	/// Fills ArenaInfoScript with the local user's name and level ('TestUser' and level 0 without
	/// user info) and with the opponent from EnterBattleInfo. An opponent level below 1 falls back
	/// to the user's own level. An empty opponent name logs a warning and returns without calling
	/// Init; with no EnterBattleInfo at all, Init gets an empty name and level 0.
	/// </summary>
	protected void ZonePanelArenaSetting_New(WORLD_TYPE worldType)
	{
		ArenaZone.gameObject.transform.parent.gameObject.SetActive(false);
		if (ArenaZone2 == null) return;

		ArenaZone2.gameObject.SetActive(true);
		string UserName = string.Empty;
		int UserLV = 0;
		if (UserDataManager.Instance().userinfo != null)
		{
			UserName = UserDataManager.Instance().userinfo.username;
			UserLV = UserDataManager.Instance().userinfo.level;
		}
		else
		{
			UserName = "TestUser";
		}

		string targetName = string.Empty;
		int targetLV = 0;
		EnterBattleInfo parentObject = UtilFunctions.GetBattleInfo();
		if (parentObject != null)
		{
			targetName = parentObject.arenaOpponentName;
			if (parentObject.arenaOpponentLV < 1)
			{
				targetLV = UserDataManager.Instance().userinfo.level;
			}
			else
			{
				targetLV = parentObject.arenaOpponentLV;
			}

			if (string.IsNullOrEmpty(targetName))
			{
				targetName = "TargetName Find fail";
				Debug.LogWarning("UIBattleHUD : ZonePanelArenaSetting Func Wrning");
				return;
			}
		}
		ArenaZone2.Init(UserName, UserLV, targetName, targetLV, worldType);
	}

	/// <summary>
	/// Label-based arena header. MyName gets the user name or 'TestUser'. TargetName gets the
	/// opponent name from EnterBattleInfo, or a failure text plus a logged warning when that name
	/// is empty.
	/// </summary>
	protected void ZonePanelArenaSetting()
	{
		if (ArenaZone == null) return;

		ArenaZone.SetActive(true);

		UILabel myName, targetName;
		if (UtilFunctions.GetChildComponentByName<UILabel>(ArenaZone, "MyName", out myName, true))
		{
			if (UserDataManager.Instance().userinfo != null)
			{
				string UserName = UserDataManager.Instance().userinfo.username;
				myName.text = UserName;
			}
			else
			{
				myName.text = "TestUser";
			}
		}

		if (UtilFunctions.GetChildComponentByName<UILabel>(ArenaZone, "TargetName", out targetName, true))
		{
			string opponentName = null;
			EnterBattleInfo parentObject = UtilFunctions.GetBattleInfo();
			if (parentObject != null)
			{
				var pt = parentObject.GetComponent<EnterBattleInfo>();
				opponentName = pt.arenaOpponentName;

				if (string.IsNullOrEmpty(opponentName))
				{
					targetName.text = "TargetName Find fail";
					Debug.LogWarning("UIBattleHUD : ZonePanelArenaSetting Func Wrning");
					return;
				}

				targetName.text = opponentName;
			}
		}
	}
	#endregion

	#region GlobalAttackUpLabel

	/// <summary>
	/// Runs every frame. Outside arena mode it hides the label and returns. In arena mode it shows
	/// either the remaining buff time or the countdown to the next mode with buff percentages,
	/// plays ArenaEffect when the mode number changes, and feeds both damage meters.
	/// </summary>
	private void UpdateGlobalAttackUp()
	{
		if (battleScript.ArenaMode == false)
		{
			GlobalAttackUpLabel.gameObject.SetActive(false);
			return;
		}

		if (battleScript.GlobalAttackRemainTime > 0.0f)
		{
			// The int cast binds before the division, so 125.7 seconds becomes 125 and shows as 2
			// minutes 5 seconds.
			ArenaZone2.AttackTime.text = string.Format(Localization.Get("Text_Arena_AttackUpRemain"),
				(int)battleScript.GlobalAttackRemainTime / 60, (int)battleScript.GlobalAttackRemainTime % 60);
		}
		else
		{
			int NextAttackModiMin = (int)battleScript.GlobalAttackModiRemainTime / 60;
			int NextAttackModiSec = (int)battleScript.GlobalAttackModiRemainTime % 60;
			NextAttackModiMin = Mathf.Max(0, NextAttackModiMin);
			NextAttackModiSec = Mathf.Max(0, NextAttackModiSec);

			// Rates become percentages: GlobalAttackRate 1.25 shows 25 and GlobalHealRate 0.8
			// shows 20. Negative countdown parts are clamped to 0 above.
			ArenaZone2.AttackTime.text = string.Format(Localization.Get("Text_Arena_AttackUpLabel"),
				battleScript.CurrentGlobalAttackMode,
				NextAttackModiMin, NextAttackModiSec,
				(battleScript.GlobalAttackRate - 1.0f) * 100.0f,		// 버프 공격력
				(1.0f - battleScript.GlobalHealRate) * 100.0f);			// 버프 치료력


			if (prev_arena_globalMode != battleScript.CurrentGlobalAttackMode)
			{
				GameObject ef = GameObject.Find("ArenaEffect");
				if (ef != null)
					ef.SendMessage("Play", SendMessageOptions.DontRequireReceiver);
				prev_arena_globalMode = battleScript.CurrentGlobalAttackMode;
			}
		}

		if (meterArenaEnemy != null)
		{
			meterArenaEnemy.SetDestMeter(battleScript.ArenaEnemyDeals);
		}
		if (meterArenaOwner != null)
		{
			meterArenaOwner.SetDestMeter(battleScript.ArenaOwnerDeals);
		}

	}
	#endregion

	#region Goldencat Coin
	/// <summary>
	/// Eases the label toward goldencat_Coins. Each frame the displayed count moves by
	/// goldencat_UpdateT of the remaining gap, and that weight grows by deltaTime. Example: from
	/// 100 toward 200 with weight 0.1 the label shows 110, and once the weight reaches 1 it lands
	/// on the target. SetGoldencatCoin resets the weight to 0.
	/// </summary>
	private void UpdateGoldencatCoin()
	{
		if (battleScript.BATTLE_INFO.world == WORLD_TYPE.GOLDENCAT && this.GoldencatCoinLabel != null)
		{
			int toCoin = Mathf.RoundToInt(this.goldencat_CurrentCoins + (this.goldencat_Coins - this.goldencat_CurrentCoins) * this.goldencat_UpdateT);
			toCoin = Mathf.Min(toCoin, this.goldencat_Coins);
			this.GoldencatCoinLabel.text = toCoin.ToString();

			this.goldencat_CurrentCoins = toCoin;
			this.goldencat_UpdateT += Time.deltaTime;
		}
	}

	/// <summary>
	/// Sets a new target and restarts both the easing and the coin pop tween.
	/// </summary>
	private void SetGoldencatCoin(int coin)
	{
		this.goldencat_Coins = coin;
		this.goldencat_UpdateT = 0.0f;

		if (this.GoldencatCoinTween != null)
		{
			this.GoldencatCoinTween.ResetToBeginning();
			this.GoldencatCoinTween.PlayForward();
		}
	}

	/// <summary>
	/// Starts the play-time warning tween the first time; later calls do nothing while the tween
	/// stays enabled.
	/// </summary>
	private void SetGoldencatTimeWarn()
	{
		if (this.GoldencatPlayTimeTween != null && !this.GoldencatPlayTimeTween.enabled)
		{
			this.GoldencatPlayTimeTween.enabled = true;
			this.GoldencatPlayTimeTween.ResetToBeginning();
			this.GoldencatPlayTimeTween.PlayForward();
		}
	}
	#endregion


	/// <summary>
	/// Fade-in rotates the texture 180 degrees, plays the tween forward on scaled time and
	/// deactivates the board after 1 second. Fade-out rotates it back and plays in reverse on
	/// unscaled time, so it still runs while Time.timeScale is 0.
	/// </summary>
	public void SetBlackBoard(bool fadeIn)
	{
		if (BlackBoard != null)
		{
			BlackBoard.SetActive(true);
			UITexture chkTexture = BlackBoard.GetComponentInChildren<UITexture>();
			if (chkTexture != null)
			{
				Debug.Log(string.Format("[SetBlackBoard:{2}] {0}:{1}", chkTexture.material, chkTexture.shader, fadeIn));

				// The material is passed through null and back, so the UITexture setter sees two
				// changes rather than an assignment of the same value.
				Material mat = chkTexture.material;
				chkTexture.material = null;
				chkTexture.material = mat;
			}

			UITweener tw = BlackBoard.GetComponentInChildren<UITweener>();
			if (tw)
			{
				if (fadeIn)
				{
					tw.transform.rotation = Quaternion.Euler(0, 0, 180); // restart_image 한장때문에 일단 화면에서 안보이게 했다.
					tw.ignoreTimeScale = false;
					tw.PlayForward();
				}
				else
				{
					tw.transform.rotation = Quaternion.Euler(0, 0, 0); // restart_image 한장때문에 일단 화면에서 안보이게 했다.
					tw.ignoreTimeScale = true;
					tw.PlayReverse();
				}
			}

			if (fadeIn)
			{
				// Cancelling first keeps only one pending HideBlackboard when fades overlap.
				this.CancelInvoke("HideBlackboard");
				this.Invoke("HideBlackboard", 1.0f);
			}
		}
	}
	void HideBlackboard()
	{
		if (BlackBoard)
			BlackBoard.SetActive(false);
	}

	/// <summary>
	/// Markers are parented to the hero objects rather than to this HUD, so they are destroyed
	/// explicitly here.
	/// </summary>
	void OnDestroy()
	{
		foreach (var o in this.selectionMarkers)
		{
			Destroy(o);
		}
		this.selectionMarkers.Clear();
	}

	/// <summary>
	/// Moves that slot's marker back under the HUD and hides it, so it no longer follows, or gets
	/// destroyed with, the character it was attached to. Out-of-range or null slots are ignored.
	/// </summary>
	public void ResetSelectionMarker(int _slot)
	{
		if (selectionMarkers.Count > _slot && null != this.selectionMarkers[_slot])
		{
			this.selectionMarkers[_slot].transform.parent = this.gameObject.transform;
			this.selectionMarkers[_slot].SetActive(false);
		}
	}

	// Update is called once per frame
	void Update()
	{
		// The pause and auto-retry checks come first, so nothing below runs during a pause or
		// after the 20-minute loss has been sent.
		if (bPauseMenu) return; // 일시정지 상태일때는 Update()를 진행하지 않는다.

		if (bAutoRetry)
		{
			return;
		}

		// 전투가 20분을 넘기면 자동으로 패배 처리한다.
		if (PlayerPrefsScript.GetInt("AutoBattle", 0) == 0 && PlayerPrefsScript.GetInt("RetryAfter20Min", 0) == 0 &&
			battleScript != null && battleScript.IsPlaying && battleScript.PlayTime >= 1200)
		{
			// Set before the result is sent, so later frames return at the top and the LOSE result
			// is sent only once. The check runs only while AutoBattle and RetryAfter20Min are both
			// 0.
			bAutoRetry = true;
			battleScript.TestGame = true;
			GameObject uiRoot = GameObject.FindGameObjectWithTag("UIRoot");
			if (uiRoot)
				uiRoot.SendMessage("ShowResult", ResultScript.eRESULT.LOSE, SendMessageOptions.DontRequireReceiver);
		}

		// 원정대 스킬 인터페이스 표시 모드
		int nDisplayType = PlayerPrefsScript.GetInt("SkillMenuDisplay", 1);

		// A changed SkillMenuDisplay preference rebuilds the buttons at once. With the preference
		// unchanged, mode 0 rebuilds only when the pick moves to another hero; losing the
		// selection keeps the last hero's buttons.
		if (this.displayType != nDisplayType)
		{
			this.displayType = nDisplayType;
			this.lastPCIndex = this.GetSelectedPC();

			SetSkillDisplayMode(this.displayType == 0 ? this.GetSelectedPC() : -1);
		}
		else
		{
			if (this.displayType == 0)
			{
				int pcIndex = this.GetSelectedPC();

				if (this.lastPCIndex != pcIndex)
				{
					List<int> pcIndices = this.GetSelectedControllers();

					if (pcIndices.Count == 0)
					{
						// 아무런 조치도 하지 않는다.
					}
					else
					{
						this.lastPCIndex = pcIndex;
						SetSkillDisplayMode(this.lastPCIndex);
					}
				}
			}
		}

		// The display updaters run before the interaction check, so HP bars, portraits and damage
		// numbers keep moving during a skill interaction.
		UpdateStageProgress();
		UpdateSkillRange();
		UpdatePortrait();
		UpdateSlotStatus();
		UpdateMonsterStatus();
		UpdateDamageInfos();
		UpdateGoldencatCoin();
		UpdateGlobalAttackUp();
		UpdateThinkBox();
		UpdateDPS();

		// During a skill interaction the skill buttons, stage progress and zone panel are hidden
		// and camera input is reset. The current button state is recorded so this press cannot
		// start a camera drag afterwards.
		if (UpdateSkillInteraction())
		{
			if (skillContainer)
			{
				skillContainer.SetActive(false);
			}
			// 보드 숨기기
			if (stageProgressContainer)
			{
				stageProgressContainer.SetActive(false);
			}
			if (zonePanel && drawZonePanel)
			{
				zonePanel.SetActive(false);
			}
			UpdateSelectionMarker();

			this.bCameraInput = false;
			this.bLastCamUpdateButtonDown = Input.GetMouseButton(0);
		}
		else
		{
			// While a hero is being drag-aimed the same panels stay hidden; otherwise they are
			// shown.
			if (skillContainer)
			{
				skillContainer.SetActive(!bPickDragMode);
			}
			// 보드 나타내기
			if (stageProgressContainer)
			{
				stageProgressContainer.SetActive(!bPickDragMode);
			}
			if (zonePanel && drawZonePanel)
			{
				zonePanel.SetActive(!bPickDragMode);
			}

			// Outside play only the selection markers update; description timing, picking and
			// camera input stop.
			if (battleScript && !battleScript.IsPlaying)
			{
				UpdateSelectionMarker();
				return;
			}

			UpdateSkillDesc();
			UpdateSelectionMarker();
			UpdatePickupSelection();

			// Camera input runs only when no hero drag is active and the button was up on the last
			// recorded frame. Otherwise the press is recorded, and it has to be released before
			// camera input resumes.
			if (!this.bPickDragMode && null == this.curDragObject)
				if (!this.bLastCamUpdateButtonDown)
					this.UpdateCameraInput();
				else
				{
					this.bCameraInput = false;
					this.bLastCamUpdateButtonDown = Input.GetMouseButton(0);
				}
			else
			{
				this.bCameraInput = false;
				this.bLastCamUpdateButtonDown = Input.GetMouseButton(0);
			}
		}
	}
	
    public bool IsFreeCam
	{
		get
		{
			return PlayerPrefsScript.GetInt("freecam", 0) == 1;
		}
	}

	/// <summary>
	/// Handles two modes: with free camera the drag delta is sent to the main camera as
	/// CameraControl; without it a selection rectangle is drawn in DragRect. A drag starts on the
	/// second held frame, because the first press only stores the position while lastCameraInput is
	/// still zero; free camera also needs more than 10 pixels of movement. Vector3.zero doubles as
	/// "no previous input", so a press exactly at the screen origin reads as no position.
	/// </summary>
	void UpdateCameraInput()
	{
		if (this.getMouseButton())
		{
			if (!this.bCameraInput)
			{
				Vector3 mousePosition = this.getMousePosition();
				if (this.lastCameraInput != Vector3.zero && ((bool)this.DragRect && !this.IsFreeCam || IsFreeCam && 10f < (this.lastCameraInput - mousePosition).magnitude))
					this.bCameraInput = true;

				this.firstCameraInput = mousePosition;
				this.lastCameraInput = mousePosition;
			}
		}
		else
		{
			// Releasing hides the rectangle (outside free camera) and resets both stored points to
			// zero.
			if (this.bCameraInput && !this.IsFreeCam)
				if ((bool)this.DragRect)
					this.DragRect.gameObject.SetActive(false);

			this.bCameraInput = false;
			this.firstCameraInput = Vector3.zero;
			this.lastCameraInput = Vector3.zero;
		}

		if (this.bCameraInput)
		{
			Vector3 mousePosition = this.getMousePosition();
			Vector3 delta = mousePosition - this.lastCameraInput;

			if (this.IsFreeCam)
			{
				// With RequireReceiver, Unity logs an error if the main camera has no
				// CameraControl handler.
				Camera.main.SendMessage("CameraControl", delta, SendMessageOptions.RequireReceiver);

				if (battleScript && battleScript.IsPlaying)
				{
					// Each dragging frame renews the same slow-motion request while the battle is
					// playing.
					battleScript.SetSlomo(0.2f, 0.1f);
				}
			}
			else if ((bool)this.DragRect)
			{
				// Coordinates are scaled to a 720-pixel-tall reference with the origin at screen
				// center. Example on 1920x1080: rate 1.5, and points (300,600) and (600,300)
				// become (200,400) and (400,200). The rectangle is 200x200 with corner (200-640,
				// 200-360) = (-440,-160).
				float rate_debug = (float)Screen.height / 720F;

				Vector3 f = this.firstCameraInput / rate_debug, l = this.lastCameraInput / rate_debug;
				Vector3 minP = Vector3.Min(f, l), maxP = Vector3.Max(f, l);
				Vector3 v = maxP - minP;

				float scWidth = Screen.width / rate_debug;
				float scHeight = Screen.height / rate_debug;

				this.DragRect.SetRect(minP.x - scWidth / 2, minP.y - scHeight / 2, v.x, v.y);
				this.DragRect.gameObject.SetActive(true);

				if (battleScript && battleScript.IsPlaying)
				{
					// Slow motion starts only once the pointer is more than 10 pixels from where
					// the rectangle began.
					if (10f < (this.firstCameraInput - mousePosition).magnitude)
					{
						battleScript.SetSlomo(0.2f, 0.1f);
					}
				}
			}

			this.lastCameraInput = mousePosition;
		}
	}

	#region Skill UI Interface

	/// <summary>
	/// Rebuilds the skill buttons: every sibling of the skillButton template is destroyed, the
	/// template itself becomes the first button, and clones follow. charIdx -1 builds one button
	/// per character in list order. Any other value builds a single button for that character, so
	/// skillButtons[0] then maps to characters[charIdx]. Unity defers Destroy to the end of the
	/// frame, so the old clones still exist until then.
	/// </summary>
	private void SetSkillDisplayMode(int charIdx = -1)
	{
		if (this.skillButton != null)
		{
			this.skillButtons.Clear();

			// Only direct siblings of the template are destroyed; deeper transforms returned by
			// GetComponentsInChildren fail the parent check.
			foreach (var child in this.skillButton.transform.parent.GetComponentsInChildren<Transform>())
				if (this.skillButton != child.gameObject && this.skillButton.transform.parent == child.parent)
					GameObject.Destroy(child.gameObject);

			this.skillButton.SetActive(true);

			for (int i = 0; i < this.characters.Count; i++)
			{
				if (charIdx != -1)
					if (charIdx != i)
						continue;

				GameObject skButton = this.skillButton;
				if (0 < this.skillButtons.Count)
					skButton = UtilFunctions.MakeClone(skButton, false);
				// Names carry the zero-padded character index, e.g. Skill02 for the third hero.
				skButton.name = string.Format("Skill{0:D2}", i);
				this.skillButtons.Add(skButton);
			}

			// The template is hidden again; if it was reused as the first button, the loop below
			// reactivates it.
			this.skillButton.SetActive(false);
			EnterBattleInfo battleInfo = UtilFunctions.GetBattleInfo();

			for (int i = 0; i < this.skillButtons.Count; i++)
			{
				int charIndex = i;

				if (charIdx != -1) charIndex = charIdx;

				GameObject skButton = this.skillButtons[i];

				// In world boss battles, the face of the next hero for slot i is looked up under
				// the key (1, i) and handed to SetNextHeroFace.
				if (battleInfo != null && battleInfo.world == WORLD_TYPE.WORLDBOSS)
				{
					if (battleInfo.nextPartyFace != null)
					{
						KeyValuePair<int, int> kvp = new KeyValuePair<int, int>(1, i);


						if (battleInfo.nextPartyFace.ContainsKey(kvp) == true)
						{
							string heroface = battleInfo.nextPartyFace[kvp];

							skButton.GetComponent<SkillButton>().SetNextHeroFace(heroface);
						}
					}
				}

				skButton.SetActive(true);
				// Init receives the PlayerController through SendMessage; a button without an Init
				// handler is left as it is.
				skButton.SendMessage("Init", this.characters[charIndex].GetComponent<PlayerController>(), SendMessageOptions.DontRequireReceiver);
			}


			//  UIGrid가 만들어지자마자 제대로 초기화 되지 않는 문제가 있어 강제로 재조정한다.
			this.skillButton.transform.parent.GetComponent<UIGrid>().repositionNow = true;
		}
	}

	#endregion

	/// <summary>
	/// Returns the index of the single picked character, or 9 when no entry or several entries
	/// match. Callers compare the result with characters.Count, so with fewer than ten heroes 9
	/// selects no one.
	/// </summary>
	private int GetSelectedPC()
	{
		List<int> pcIndices = GetSelectedControllers();

		if (pcIndices.Count == 1)
		{
			return pcIndices[0];
		};

		return 9;
	}

	/// <summary>
	/// Returns every index whose entry is the picked object. With no pick, or with a pick that is
	/// not a listed hero, the list is empty.
	/// </summary>
	private List<int> GetSelectedControllers()
	{
		List<int> controllers = new List<int>();

		for (int i = 0; i < characters.Count; i++)
		{
			GameObject character = characters[i];
			if (character == pickingObject)
			{
				controllers.Add(i);
			}
		}

		return controllers;
	}

	/// <summary>
	/// 스테이지 남은 시간을 표시하고 진행률을 모래시계에 반영한다.
	/// </summary>
	private void UpdateStageProgress()
	{
		// Formats the remaining battle time and fills the sandglass against a 90-second scale;
		// 75.4 seconds shows 01:15 and a fill of about 0.84. Arena worlds send the text to
		// ArenaZone2 instead; since playTime.text is not written there, UpdateTime is reached
		// whenever that label's text differs from the new value.
		float timeScale = 90.0f; // 배틀 시간은 1분 30초
		float remain = Battle.GetRemainTime();
		int minutes = (int)(remain / 60.0f), seconds = (int)(remain % 60.0f);
		string timeText = string.Format("{0:D2}:{1:D2}", minutes, seconds);

		if (this.playTime != null && this.playTime.text != timeText)
		{
			if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE || battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA || battleScript.BATTLE_INFO.world == WORLD_TYPE.FRIEND_BATTLE)
			{
				ArenaZone2.UpdateTime(timeText);
			}
			else
			{
				this.playTime.text = timeText;
			}
		}

		if (sandglass != null)
		{
			sandglass.fillAmount = remain / timeScale;
		}
	}

	/// <summary>
	/// 특정 캐릭터 선택 마커를 화면에 표시
	/// </summary>
	private void UpdateSelectionMarker()
	{
		// Shows only the picked hero's marker, and tells each skill button through OnSelection
		// whether its index is the picked one. Under ForceAutoMode no markers were built, so it
		// returns. If the markers list is shorter than characters, a warning is logged and those
		// indices are skipped.
		if (battleScript != null && battleScript.ForceAutoMode)
		{
			return;
		}
		
		for (int i = 0; i < this.characters.Count; i++)
		{
			bool active_tag = this.pickingObject == this.characters[i];

			if (i >= this.selectionMarkers.Count)
			{
				Debug.LogWarning("[UpdateSelectionMarker] selectionMarkers.Count < characters.Count");
				continue;
			}

			GameObject sel_marker = this.selectionMarkers[i];
			if (sel_marker)
			{
				sel_marker.SetActive(active_tag);
			}

			if (i < this.skillButtons.Count)
			{
				this.skillButtons[i].SendMessage("OnSelection", active_tag, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Saved HP bar display mode, loaded in Start. 0 fades bars that are full and unchanged, 2
	/// shows bars only during skill interaction, and other values keep bars visible.
	/// </summary>
	public int HPBarDisplay = 1;

	/// <summary>
	/// Applies visibility to whichever line and marker are current, which are the drag pair until
	/// another pair is assigned.
	/// </summary>
	void ShowTargetMarker(bool bEnable)
	{
		this.bShowTargetMarker = bEnable;
		this.TargetLine.SetActive(this.bShowTargetMarker);
		this.TargetMarker.SetActive(this.bShowTargetMarker);
	}

	/// <summary>
	/// Backing store for bPickDragMode.
	/// </summary>
	bool bPickDragModeValue;
	/// <summary>
	/// Every assignment forwards the value to battleScript.SetDragSlomo; only a real change
	/// recolours units and toggles the target marker. Candidates are the monsters, plus the players
	/// when the selected hero is a healer. Assigning false goes through SetChoiceMaterial's restore
	/// branch and ends drag highlighting.
	/// </summary>
	bool bPickDragMode
	{
		get { return this.bPickDragModeValue; }
		set
		{
			if (battleScript)
				battleScript.SetDragSlomo(value);

			if (this.bPickDragModeValue != value)
			{
				GameObject[] change_targets = UtilFunctions.GetPlayers("Monster");
				GameObject curSelectObject = null;
				int pcIndex = this.GetSelectedPC();

				// With fewer than ten heroes, GetSelectedPC's 9 fails this check, leaving no
				// selected object and monster-only targets.
				if (pcIndex < this.characters.Count)
				{
					curSelectObject = this.characters[pcIndex];
				}

				if (null == curSelectObject || !curSelectObject.GetComponent<PlayerController>().bHealer)
				{
					// 힐러가 아닌 이상 같은편은 변화대상이 아니다.
				}
				else
				{
					change_targets = UtilFunctions.JoinArray<GameObject>(change_targets, UtilFunctions.GetPlayers("Player"));
				}

				this.SetChoiceMaterial(value, change_targets);
				ShowTargetMarker(value);
			}
			this.bPickDragModeValue = value;
		}
	}

	/// <summary>
	/// 아군캐릭터에 드래그했는지 여부를 알려준다.
	/// </summary>
	/// <returns></returns>
	public bool PickDragMode { get { return this.bPickDragMode; } }

	public GameObject PickObject { get { return this.pickingObject; } }

	/// <summary>
	/// Handles three cases. Enabled with a target list: the selected hero and the interaction owner
	/// get a white outline, other listed units an outline, and unlisted units a 40% alpha shader,
	/// tinted yellow for players and red for monsters; listed units go into choiceTargets and keep
	/// their markers. Enabled without a list: players get the red alpha shader and monsters a red
	/// outline. Disabled: bodies return to CharacterShader in black, living units get their markers
	/// back and choiceTargets is cleared. In the first and last cases, units flagged
	/// heroChoiceNotApply keep their shaders.
	/// </summary>
	private void SetChoiceMaterial(bool bEnable, GameObject[] targets = null)
	{
		GameObject[] players = UtilFunctions.GetPlayers("Player");
		GameObject[] monsters = UtilFunctions.GetPlayers("Monster");

		GameObject[] units = UtilFunctions.JoinArray<GameObject>(players, monsters);

		List<GameObject> listpl = null;

		if (null != targets && bEnable)
		{
			listpl = new List<GameObject>(targets);
			this.choiceTargets.Clear();

			GameObject curSelectObject = null;
			int pcIndex = this.GetSelectedPC();

			if (pcIndex < this.characters.Count)
			{
				curSelectObject = this.characters[pcIndex];
			}

			foreach (var unit in units)
			{
				var pc = unit.GetComponent<PlayerController>();
				var ec = unit.GetComponent<EffectController>();
				// Dead, invisible or EffectController-less units are left untouched, markers
				// included.
				if (pc && !pc.IsInvisible && ec && !pc.IsDead)
				{
					if (!pc.heroChoiceNotApply) // 비선택 되었으면 쉐이더를 변경하지 않음.
					{
						foreach (var meshes in ec.skinnedMeshes)
						{
							if ((this.CurrentSkillInteractionObject && this.CurrentSkillInteractionObject.gameObject == unit)
								|| curSelectObject == unit)
							{
								// 현재 선택된 대상의 경우에는 특별한이펙트를 넣어준다.
								meshes.material.shader = CharacterOutlineShader;
								meshes.material.color = Color.white;
							}
							else
							{
								meshes.material.shader = listpl.Contains(unit) ? CharacterOutlineShader : this.CharacterAlphaShader;
								meshes.material.color = unit.CompareTag("Player") ? Color.yellow : Color.red;
								if (meshes.material.shader == this.CharacterAlphaShader)
								{
									Color matcolor = meshes.material.color;
									// The 0.4 alpha applies only to bodies on the alpha shader, so
									// non-candidates read as faded.
									matcolor.a = 0.4f;
									meshes.material.color = matcolor;
								}
							}
						}
					}

					if (listpl.Contains(unit))
					{
						this.choiceTargets.Add(unit);
						// 마커 활성화
						if (pc.Marker)
						{
							pc.Marker.SetActive(true);
						}
						if (pc.floorCondition)
						{
							pc.floorCondition.SetActive(true);
						}
					}
					else
					{
						// 마커 비활성화
						if (pc.Marker)
						{
							pc.Marker.SetActive(false);
						}
						if (pc.floorCondition)
						{
							pc.floorCondition.SetActive(false);
						}
					}
				}
			}
		}
		else
		{
			if (bEnable)
			{
				foreach (var unit in players)
				{
					var pc = unit.GetComponent<PlayerController>();
					var ec = unit.GetComponent<EffectController>();
					if (pc && !pc.IsDead && !pc.IsInvisible && ec)
					{
						foreach (var meshes in ec.skinnedMeshes)
						{
							meshes.material.shader = this.CharacterAlphaShader;
							meshes.material.color = Color.red;
							if (meshes.material.shader == this.CharacterAlphaShader)
							{
								Color matcolor = meshes.material.color;
								matcolor.a = 0.4f;
								meshes.material.color = matcolor;
							}
						}
					}
				}

				foreach (var unit in UtilFunctions.GetPlayers("Monster"))
				{
					var pc = unit.GetComponent<PlayerController>();
					var ec = unit.GetComponent<EffectController>();
					if (pc && !pc.IsDead && !pc.IsInvisible && ec)
					{
						foreach (var meshes in ec.skinnedMeshes)
						{
							meshes.material.shader = this.CharacterOutlineShader;
							meshes.material.color = Color.red;
							if (meshes.material.shader == this.CharacterAlphaShader)
							{
								Color matcolor = meshes.material.color;
								matcolor.a = 0.4f;
								meshes.material.color = matcolor;
							}
						}
					}
				}
			}
			else
			{
				foreach (var unit in units)
				{
					var pc = unit.GetComponent<PlayerController>();
					var ec = unit.GetComponent<EffectController>();
					if (pc && !pc.IsInvisible && ec)
					{
						// 원본 쉐이더를 보존할 방법이 없는 관계로 상속/확장에 대한 원칙을 무시
						if (!pc.heroChoiceNotApply) // 비선택 되었으면 쉐이더를 변경하지 않음.
						{
							foreach (var meshes in ec.skinnedMeshes)
							{
								// Only bodies with a _Color property that are not already black
								// are reset, which skips meshes restored by an earlier call.
								if (meshes.material.HasProperty("_Color") && meshes.material.color != Color.black)
								{
									meshes.material.shader = this.CharacterShader;
									meshes.material.color = Color.black;
								}
							}
						}

						// Dead units are left without their markers.
						if (!pc.IsDead)
						{
							// 마커 활성화
							if (pc.Marker != null)
							{
								pc.Marker.SetActive(true);
							}
							if (pc.floorCondition != null)
							{
								pc.floorCondition.SetActive(true);
							}
						}
					}
				}
				this.choiceTargets.Clear();
			}
		}
	}

	/// <summary>
	/// Per-frame picking. It finds the unit under the pointer by screen distance plus a resized
	/// bounds test, falling back to a physics raycast that can return ground. The left button then
	/// drives a press, hold and release cycle: the press records the picked object, holding an ally
	/// and moving over 10 pixels enters drag mode with target markers, and releasing in drag mode
	/// orders the hero to attack, heal or move. Everything is skipped under ForceAutoMode or while
	/// curDragObject is set.
	/// </summary>
	private void UpdatePickupSelection()
	{
		var battleInfo = UtilFunctions.GetBattleInfo();
		if (battleScript != null)
		{
			if (battleScript.ForceAutoMode)
			{
				return;
			}
		}

		if (this.curDragObject == null) // 최초 터치 상황이 아닐 때만 작동
		{
			int layerMask = -1; // 현재 무시하는 레이어가 하나도 없고
			// The & 31 keeps each shift inside the 32 layer bits: NameToLayer returns -1 for a
			// missing layer, and -1 & 31 is 31, so that case clears bit 31.
			layerMask &= ~((1 << (LayerMask.NameToLayer("Ignore Raycast") & 31)) | (1 << (LayerMask.NameToLayer("UI") & 31))); // Ignore Raycast, UI는 피해간다
			// A non-healer dragging a hero ignores the Player layer, so allies cannot become its
			// target; healers keep that layer.
			if (this.pickingObject != null && this.bPickDragMode && this.pickingObject.GetComponent<PlayerController>() && !this.pickingObject.GetComponent<PlayerController>().bHealer)
			{
				int pickingMask = 1 << LayerMask.NameToLayer("Player");
				layerMask &= ~pickingMask; // 팀 플레이어는 대상에서 제외한다.
			}

			GameObject hitobject = null;
			Vector3 hitpoint = Vector3.zero;
			Ray worldray = Camera.main.ScreenPointToRay(Input.mousePosition);

			// In drag mode the ray is cast from the finger point shifted by FingerAdjustValue
			// scaled to screen height; the nearest-unit distances below still use the raw mouse
			// position.
			if (bPickDragMode)
			{
				float scale = Screen.height / 720.0f;
				worldray = Camera.main.ScreenPointToRay(Input.mousePosition + this.FingerAdjustValue * scale);
			}

			// This local array shadows the characters field. It holds monsters while dragging and
			// players otherwise; a dragging healer also gets its own team.
			GameObject[] characters = UtilFunctions.GetPlayers(bPickDragMode ? "Monster" : "Player"); // 픽드래그를 했으면 적군에 대해서만 본다.

			if (bPickDragMode && this.pickingObject && this.pickingObject.GetComponent<PlayerController>().bHealer)
			{
				GameObject[] ownTeam = UtilFunctions.GetPlayers("Player");
				characters = UtilFunctions.JoinArray<GameObject>(ownTeam, characters);
			}

			// First pass: the candidate nearest the pointer on screen. It skips units without a
			// collider, the picked object itself, units missing from battleScript.Players when not
			// dragging, units on masked layers, dead or invisible units, and charmed allies.
			if (0 < characters.Length)
			{
				int mayHitIndex = -1;
				float nearest = float.MaxValue;
				for (int i = 0; i < characters.Length; i++)
				{
					if (null == characters[i].collider)
						continue;

					if (characters[i] == this.pickingObject)
						continue;

					if (!bPickDragMode && battleScript && !battleScript.Players.Contains(characters[i]))
						continue;

					if (0 == (layerMask & (1 << characters[i].layer)))
						continue;

					float f = Vector3.Distance(Camera.main.WorldToScreenPoint(characters[i].collider.transform.position), Input.mousePosition);
					if (f < nearest)
					{
						PlayerController pc = characters[i].collider.gameObject.GetComponent<PlayerController>();
						if (pc && !pc.IsDead && !pc.IsInvisible)
						{
							if ( pc.Status[Skill.EffectType.Charmed].isActive && pc.CompareTag("Player"))
								continue;

							mayHitIndex = i;
							nearest = f;
						}
					}
				}

				// The nearest candidate counts only if the ray crosses its collider bounds
				// narrowed to pick_radius in x and z at full height; pick_radius 2 gives a column
				// 2 units wide centred on the bounds.
				if (-1 != mayHitIndex)
				{
					PlayerController pc = characters[mayHitIndex].GetComponent<PlayerController>();
					if (pc != null)
					{
						var target_heightclip = characters[mayHitIndex].collider.bounds;
						target_heightclip.size = new Vector3(pc.pick_radius, target_heightclip.size.y, pc.pick_radius);
						if (target_heightclip.IntersectRay(worldray))
						{
							hitobject = characters[mayHitIndex].collider.gameObject;
							hitpoint = characters[mayHitIndex].transform.position;
						}
					}
				}
			}

			// 플레이어의 네모난 크기로 지형과 충돌감지가 제대로 안되는 문제가 있었음
			if (null == hitobject)
			{
				// Fallback: every collider hit on unmasked layers, choosing the valid unit nearest
				// on screen with the same filters as the first pass.
				RaycastHit[] hits = Physics.RaycastAll(worldray, Camera.main.farClipPlane, layerMask);
				if (0 < hits.Length)
				{
					int mayHitIndex = -1;
					float nearest = float.MaxValue;
					for (int i = 0; i < hits.Length; i++)
					{
						if (!bPickDragMode && battleScript && !battleScript.Players.Contains(hits[i].collider.gameObject))
							continue;

						float f = Vector3.Distance(Camera.main.WorldToScreenPoint(hits[i].collider.transform.position), Input.mousePosition);
						if (f < nearest)
						{
							if (hits[i].collider.gameObject == pickingObject)
								continue;

							PlayerController pc = hits[i].collider.gameObject.GetComponent<PlayerController>();
							if (pc && !pc.IsDead && !pc.IsInvisible)
							{
								if (pc.Status[Skill.EffectType.Charmed].isActive && pc.CompareTag("Player"))
									continue;
								mayHitIndex = i;
								nearest = f;
							}
						}
					}
					// With no valid unit, the first hit is used, which may be ground. RaycastAll
					// does not sort its results, so that is not necessarily the closest hit. Its
					// hit point becomes the move destination.
					if (-1 == mayHitIndex) { mayHitIndex = 0; }
					hitobject = hits[mayHitIndex].collider.gameObject;
					hitpoint = hits[mayHitIndex].point;
				}
			}

			// On press: remember the object, the real time and the position, and leave drag mode.
			if (Input.GetMouseButtonDown(0)) // 스와이프 시작 위치 잡기
			{
				this.pickingObject = hitobject;
				this.pickTime = Time.realtimeSinceStartup;
				this.pickMousePosition = Input.mousePosition;

				this.bPickDragMode = false;
			}
			else if (Input.GetMouseButton(0))
			{
				// Drag mode starts only for an ally picked outside skill interaction, once the
				// pointer is more than 10 pixels from the press point.
				if (this.pickingObject != null && this.pickingObject.CompareTag("Player") && this.CurrentSkillInteractionObject == null) // 캐릭터 이동 드래그는 아군만
				{
					if ((Input.mousePosition - this.pickMousePosition).magnitude > 10)
					{
						this.bPickDragMode = true;
					}
				}

				// hitobject가 NULL인 경우가 있어서 방어적으로 코딩을 해주었다.

				if (this.bPickDragMode && hitobject)
				{
					// Monster target: attack bubble and markers. When the target changes, the
					// previous target is tinted red with its markers shown again, and the new one
					// turns white with its markers hidden.
					if (hitobject && hitobject.CompareTag("Monster"))
					{
						this.ShowThinkBox(this.pickingObject.GetComponent<PlayerController>(), hitobject);
						// 스킬사용 표시 화살표
						this.TargetMarker = attackTargetMarker;
						this.TargetLine = attackTargetLine;
						this.TargetMarker.transform.position = hitobject.transform.position;

						if (this.lastTargetObject != hitobject)
						{
							// 이전 타겟 대상의 색을 되돌린다
							if (this.lastTargetObject != null)
							{
								var pc = this.lastTargetObject.GetComponent<PlayerController>();
								if (pc && pc.Marker)
								{
									pc.Marker.SetActive(true);
								}
								if (pc && pc.floorCondition)
								{
									pc.floorCondition.SetActive(true);
								}

								foreach (var renderer in this.lastTargetObject.GetComponentsInChildren<SkinnedMeshRenderer>())
								{
									renderer.material.color = Color.red;
								}
							}

							// 갱신
							this.lastTargetObject = hitobject;
							foreach (var renderer in hitobject.GetComponentsInChildren<SkinnedMeshRenderer>())
							{
								renderer.material.color = Color.white;
							}

							var lastpc = this.lastTargetObject.GetComponent<PlayerController>();
							if (lastpc && lastpc.Marker)
							{
								lastpc.Marker.SetActive(false);
							}
							if (lastpc && lastpc.floorCondition)
							{
								lastpc.floorCondition.SetActive(false);
							}
						}
					}
					else if (hitobject && hitobject.CompareTag("Player") && this.pickingObject.GetComponent<PlayerController>().bHealer)
					{
						// Ally target while dragging a healer: heal marker, previous target
						// restored, and the new ally's markers hidden. Unlike the monster branch,
						// this runs every frame, even for the same ally.
						this.ShowThinkBox(this.pickingObject.GetComponent<PlayerController>(), hitobject);
						// 스킬사용 표시 화살표
						this.TargetMarker = healTargetMarker;
						this.TargetLine = healTargetLine;
						this.TargetMarker.transform.position = hitobject.transform.position;

						if (this.lastTargetObject)
						{
							var pc = this.lastTargetObject.GetComponent<PlayerController>();
							if (pc && pc.Marker)
							{
								pc.Marker.SetActive(true);
							}
							if (pc && pc.floorCondition)
							{
								pc.floorCondition.SetActive(true);
							}

							foreach (var renderer in this.lastTargetObject.GetComponentsInChildren<SkinnedMeshRenderer>())
							{
								renderer.material.color = Color.red;
							}
							this.lastTargetObject = null;
						}
						this.lastTargetObject = hitobject;

						var lastpc = this.lastTargetObject.GetComponent<PlayerController>();
						if (lastpc && lastpc.Marker)
						{
							lastpc.Marker.SetActive(false);
						}
						if (lastpc && lastpc.floorCondition)
						{
							lastpc.floorCondition.SetActive(false);
						}
					}
					else
					{
						// Anything else, usually ground: hide the bubble, place the drag marker
						// just above the hit point, and restore any previous target.
						this.HideThinkBox();
						// 스킬사용 표시 화살표
						this.TargetMarker = dragTargetMarker;
						this.TargetLine = dragTargetLine;
						this.TargetMarker.transform.position = hitpoint + new Vector3(0, 0.01f, 0);

						if (this.lastTargetObject)
						{
							var pc = this.lastTargetObject.GetComponent<PlayerController>();
							if (pc && pc.Marker)
							{
								pc.Marker.SetActive(true);
							}
							if (pc && pc.floorCondition)
							{
								pc.floorCondition.SetActive(true);
							}

							foreach (var renderer in this.lastTargetObject.GetComponentsInChildren<SkinnedMeshRenderer>())
							{
								renderer.material.color = Color.red;
							}
							this.lastTargetObject = null;
						}
					}

					// Stretches the current line from the dragged hero to the marker.
					UpdateTargetLine(this.TargetLine, this.pickingObject, hitobject);
				}
			}
			else if (Input.GetMouseButtonUp(0))
			{
				// 순간적인 터치는 무시한다.
				if (!(this.bPickDragMode) && Time.realtimeSinceStartup - this.pickTime > 0.3f)
				{
					this.pickingObject = null;
				}

				// Release after a drag: the hero receives OnMove, then the target type decides the
				// order. A monster gets a marker sized by its move_radius and becomes the hero's
				// attack target. Dropping on the hero itself does nothing. A healer dropped on an
				// ally targets that ally with a cyan marker. Anything else becomes a ground
				// destination.
				if (this.pickingObject != null && this.bPickDragMode)
				{
					if (this.pickingObject)
					{
						this.pickingObject.SendMessage("OnMove", SendMessageOptions.DontRequireReceiver);
					}


					if (hitobject && hitobject.CompareTag("Monster"))
					{
						if (this.monsterMarkerPrefab != null)
						{
							GameObject mkObj = GameObject.Instantiate(this.monsterMarkerPrefab, hitobject.transform.position, monsterMarkerPrefab.transform.rotation) as GameObject;
							mkObj.transform.parent = hitobject.transform;
							mkObj.transform.localPosition = monsterMarkerPrefab.transform.localPosition;
							mkObj.transform.localScale = monsterMarkerPrefab.transform.localScale * hitobject.GetComponent<PlayerController>().move_radius;
							mkObj.GetComponent<ParticleSystem>().startSize = hitobject.GetComponent<PlayerController>().move_radius * 2.0f;
						}
						if (this.pickingObject)
						{
							var pc = this.pickingObject.GetComponent<PlayerController>();
							if (pc)
								pc.SelectTarget(hitobject, false);
						}
					}
					else if (hitobject == this.pickingObject && hitobject.CompareTag("Player"))
					{
					} // 아군캐릭터 선택은 지원하지 않는다.
					else if (hitobject && hitobject.CompareTag("Player") && this.pickingObject.CompareTag("Player") && this.pickingObject.GetComponent<PlayerController>().bHealer)
					{
						// Player 마커
						if (this.playerMakerPrefab != null)
						{
							GameObject mkObj = GameObject.Instantiate(this.playerMakerPrefab, hitobject.transform.position, monsterMarkerPrefab.transform.rotation) as GameObject;
							mkObj.transform.parent = hitobject.transform;
							mkObj.transform.localPosition = playerMakerPrefab.transform.localPosition;
							mkObj.transform.localScale = playerMakerPrefab.transform.localScale;
							mkObj.GetComponent<ParticleSystem>().startSize = hitobject.GetComponent<PlayerController>().skinCollider.radius * 2.0f;
							mkObj.renderer.material.color = Color.cyan;
						}

						if (this.pickingObject)
						{
							var pc = this.pickingObject.GetComponent<PlayerController>();
							if (pc && pc.bHealer)
								pc.SelectTarget(hitobject, false);
						}
					}
					else if (hitobject && hitobject.tag != "Player" && this.bPickDragMode)
					{
						// Ground 마커
						if (this.locationMarkerPrefab != null)
						{
							if (locationMarker)
							{
								Destroy(locationMarker);
								locationMarker = null;
							}
							this.locationMarker = GameObject.Instantiate(this.locationMarkerPrefab, hitpoint + locationMarkerPrefab.transform.localPosition, locationMarkerPrefab.transform.rotation) as GameObject;
						}

						// 목적지 캐싱을 남긴다. 
						if (this.pickingObject)
						{
							var pc = this.pickingObject.GetComponent<PlayerController>();
							if (pc)
							{
								// StayMode takes the drag flag, which is true on this path, and
								// the destination is clamped by MoveManager.LimitPosition when the
								// battle has a MoveManager.
								pc.StayMode = this.bPickDragMode;

								if (battleScript)
								{
									var moveMgr = battleScript.GetComponent<MoveManager>();
									if (moveMgr)
									{
										hitpoint = moveMgr.LimitPosition(hitpoint);
									}
								}

								pc.SelectTargetPos(hitpoint, false);
							}
						}
					}
				}

				// Every release clears the pick and drag mode and hides the bubble, whatever the
				// branches above did.
				this.pickingObject = null;
				this.bPickDragMode = false;
				this.HideThinkBox();
			}

			// Every portrait is marked to fade each frame, and SpawnPortrait revives the one for
			// the hovered target, so only the current target's portrait stays visible while
			// dragging.
			this.SetAllDestroyPortraits();

			if (this.bPickDragMode && hitobject != null)
			{
				this.SpawnPortrait(hitobject);
			}
		}
	}

	/// <summary>
	/// Places the line halfway between the owner and the current marker and stretches its local y
	/// to the distance divided by the parent's world y scale. It then points the line along the
	/// owner-marker direction and sets the texture tiling to keep the line's aspect. Example: owner
	/// at (0,0,0), marker at (0,0,4), parent scale 1, x scale 0.5 and x tiling 1 give y scale 4 and
	/// y tiling 8.
	/// </summary>
	void UpdateTargetLine(GameObject targetObject, GameObject ownerObject, GameObject pickObject)
	{
		Vector3 bottomPos = ownerObject.transform.position;
		Vector3 topPos = this.TargetMarker.transform.position;
		Vector3 middlePos = bottomPos + (topPos - bottomPos) / 2;

		// 화살표 UI 조정
		targetObject.transform.position = middlePos + new Vector3(0, 0.001f, 0);

		Vector3 scale = targetObject.transform.localScale;
		scale.y = (topPos - bottomPos).magnitude / targetObject.transform.parent.lossyScale.y;
		targetObject.transform.localScale = scale;

		targetObject.transform.rotation = Quaternion.LookRotation(bottomPos - topPos) * Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f));

		var tscale = targetObject.renderer.material.mainTextureScale;
		tscale.y = targetObject.transform.localScale.y / targetObject.transform.localScale.x * tscale.x;
		targetObject.renderer.material.mainTextureScale = tscale;

		this.TargetMarker.transform.rotation = Quaternion.LookRotation(bottomPos - topPos) * Quaternion.Euler(new Vector3(90.0f, 180.0f, 0.0f));
	}

	#region In Game Control

	/// <summary>
	/// Guild raid and guild arena only get a tooltip. Otherwise, during play, it sets bPauseMenu,
	/// shows the menu with its tweens restarted and starts PauseGame. Then it sets the menu locks:
	/// all unlocked, all locked when repeat battle is tutorial-locked, element 1 locked in world
	/// boss battles, and element 1's parent hidden in friend battles.
	/// </summary>
	public void OpenPauseMenu()
	{
		// 길드 컨텐츠의 경우에는 열 수가 없도록 명시적으로 표현해준다.
		if (battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDRAID)
		{
			UtilFunctions.CreateTooltipBox(optionLockObj.transform.position, Localization.Get("Text_BattleMenu_GuildRaid"), true, true, 0, 1f, 5f);
		}
		else if (battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA)
		{
			UtilFunctions.CreateTooltipBox(optionLockObj.transform.position, Localization.Get("Text_BattleMenu_GuildArena"), true, true, 0, 1f, 5f);
		}
		else
		{
			if (battleScript && !battleScript.IsPlaying) return;

			bPauseMenu = true;

			pauseMenu.SetActive(true);
			var twArray = pauseMenu.GetComponentsInChildren<UITweener>();
			foreach (var tw in twArray)
			{
				tw.ResetToBeginning();
				tw.PlayForward();
			}

			StartCoroutine(PauseGame());

			if (BattleMenuLocks.Length > 0)
			{
				// 잠금해제하고 시작.
				for (int i = 0; i < BattleMenuLocks.Length; i++)
					BattleMenuLocks[i].SetActive(false);

				// 반복 전투 잠금 처리
				string reason = null;
				if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.REPEAT_BATTLE, out reason))
				{
					for (int i = 0; i < BattleMenuLocks.Length; i++)
						BattleMenuLocks[i].SetActive(true);
				}

				// 월드보스 잠금 처리.
				if (battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
				{
					BattleMenuLocks[1].SetActive(true);
				}

				if (battleScript.BATTLE_INFO.world == WORLD_TYPE.FRIEND_BATTLE)
                {
                    BattleMenuLocks[1].gameObject.transform.parent.gameObject.SetActive(false);
                }
			}
		}
	}

	public void OnOptionMenu()
	{
		this.OpenOptionMenu();
	}

	public void ClosePauseMenu()
	{
		pauseMenu.SetActive(false);
		bPauseMenu = false;
	}

	/// <summary>
	/// Holds Time.timeScale at 0 every frame while bPauseMenu is true, then restores the value
	/// saved when the coroutine started, so any time scale change made during the pause is undone.
	/// </summary>
	IEnumerator PauseGame()
	{
		float savedTimeScale = Time.timeScale;
		while (bPauseMenu)
		{
			Time.timeScale = 0.0f;
			yield return null;
		}

		Time.timeScale = savedTimeScale;
		yield return null;
	}

	/// <summary>
	/// 일시정지 버튼을 누르면 나타나는 팝업의 포기버튼 처리
	/// </summary>
	public void OnGiveupButton(GameObject button = null)
	{
		// A locked repeat battle blocks giving up only when the press came from a button, whose
		// position places the tooltip; a null button goes straight to the confirmation.
		string reason = null;
		if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.REPEAT_BATTLE, out reason) && button != null)
		{
			//잠금상태에서는 잠금 표시를 하고 메시지 출력
			UtilFunctions.CreateTooltipBox(button.transform.position, reason, false, false, 0, 1f, 5f);
			return;
		}

		StartCoroutine(GiveupGame());
	}

	/// <summary>
	/// Shows the ground warning for the given seconds, with the particle size set to the diameter
	/// (radius*2). A repeat call restarts the hide timer instead of stacking timers.
	/// </summary>
	public void SetWarningMarker(Vector3 pos, float radius, float times)
	{
		if (skillWarningMarker != null)
		{
			skillWarningMarker.SetActive(true);
			skillWarningMarker.transform.position = pos + new Vector3(0, 0.01f, 0);
			skillWarningMarker.GetComponent<ParticleSystem>().startSize = radius * 2;

			if (IsInvoking("HideWarningMarker"))
			{
				CancelInvoke("HideWarningMarker");
			}
			Invoke("HideWarningMarker", times);
		}
	}

	/// <summary>
	/// Stops emitting and deactivates the marker 0.5 seconds later; particles already emitted live
	/// on until then.
	/// </summary>
	public void HideWarningMarker()
	{
		if (skillWarningMarker != null)
		{
			skillWarningMarker.GetComponent<ParticleSystem>().Stop();

			if (IsInvoking("CloseWarningMarker"))
			{
				CancelInvoke("CloseWarningMarker");
			}
			Invoke("CloseWarningMarker", 0.5f);
		}
	}

	/// <summary>
	/// Draws the warning line from s to e for the given seconds. Any running scale-out is stopped
	/// and any pending close cancelled, then the original scale is restored and the line is
	/// centred, stretched along y to the distance, and rotated. If a hide is still pending the line
	/// was already visible, so only the timer is reset; otherwise the line scales in from zero
	/// width.
	/// </summary>
	public void SetWarningLine(Vector3 s, Vector3 e, float times)
	{
		if (skillWarningLine != null)
		{
			if (warningLineScaleOut != null)
			{
				StopCoroutine(warningLineScaleOut);
				warningLineScaleOut = null;
			}
			CancelInvoke("CloseWarningLine");
			skillWarningLine.SetActive(true);
			skillWarningLine.transform.localScale = skillWarningLine_OriginalScale;

			Vector3 middlePos = s + (e - s) / 2;
			skillWarningLine.transform.position = middlePos + new Vector3(0, 0.001f, 0);

			Vector3 scale = skillWarningLine.transform.localScale;
			scale.y = (e - s).magnitude / skillWarningLine.transform.parent.lossyScale.y;
			skillWarningLine.transform.localScale = scale;

			skillWarningLine.transform.rotation = Quaternion.LookRotation(s - e) * Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f));
			var tscale = skillWarningLine.renderer.material.mainTextureScale;
			// Texture tiling in y follows the line's world-space aspect, so the pattern keeps its
			// proportions as the line stretches.
			tscale.y = skillWarningLine.transform.lossyScale.y / skillWarningLine.transform.lossyScale.x;
			skillWarningLine.renderer.material.mainTextureScale = tscale;

			if (IsInvoking("HideWarningLine"))
			{
				// 만약 아직 surface down 중이라면 
				CancelInvoke("HideWarningLine");
			}
			else
			{
				StartCoroutine(StartScaleXIn(skillWarningLine));
			}


			Invoke("HideWarningLine", times);
		}
	}

	/// <summary>
	/// Lerps the warning line's first material colour from black to the colour it had when the
	/// coroutine began. Time grows by twice deltaTime, so the fade takes about half a second.
	/// </summary>
	IEnumerator StartFadeIn(Renderer renderer)
	{
		var goalColor = skillWarningLine.renderer.materials[0].color;

		float time = 0;
		while (time < 1.0f)
		{
			skillWarningLine.renderer.materials[0].color = Color.Lerp(Color.black, goalColor, time);
			time += 2 * Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// The same half-second lerp from black, applied to the line's main material.
	/// </summary>
	IEnumerator StartFadeOut(Renderer renderer)
	{
		var goalColor = skillWarningLine.renderer.material.color;

		float time = 0;
		while (time < 1.0f)
		{
			skillWarningLine.renderer.material.color = Color.Lerp(Color.black, goalColor, time);
			time += 2 * Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Grows the x scale from 0 toward its starting value over about 0.25 seconds, with time
	/// growing by four times deltaTime.
	/// </summary>
	IEnumerator StartScaleXIn(GameObject obj)
	{
		float time = 0;
		Vector3 original_scale = obj.transform.localScale;
		Vector3 start_scale = original_scale;
		start_scale.x = 0;

		while (time < 1.0f)
		{
			Vector3 current = Vector3.Lerp(start_scale, original_scale, time);
			obj.transform.localScale = current;

			time += 4 * Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Shrinks the x scale to 0 over about 0.25 seconds and then deactivates the object. Time is
	/// advanced before sampling, so the last step reaches 0 through Lerp's clamp.
	/// </summary>
	IEnumerator StartScaleXOut(GameObject obj)
	{
		float time = 0;
		Vector3 original_scale = obj.transform.localScale;
		Vector3 end_scale = original_scale;
		end_scale.x = 0;

		while (time < 1.0f)
		{
			time += 4 * Time.deltaTime;
			Vector3 current = Vector3.Lerp(original_scale, end_scale, time);
			obj.transform.localScale = current;
			yield return null;
		}
		obj.SetActive(false);
	}

	/// <summary>
	/// Cancels any pending automatic hide and starts the scale-out, keeping a reference so
	/// SetWarningLine can stop it. The line is deactivated 0.5 seconds later.
	/// </summary>
	public void HideWarningLine()
	{
		if (IsInvoking("HideWarningLine"))
		{
			CancelInvoke("HideWarningLine");
		}
		if (skillWarningLine != null)
		{
			warningLineScaleOut = StartScaleXOut(skillWarningLine);
			StartCoroutine(warningLineScaleOut);
		}

		Invoke("CloseWarningLine", 0.5f);

	}

	void CloseWarningLine()
	{
		skillWarningLine.SetActive(false);
	}

	void CloseWarningMarker()
	{
		skillWarningMarker.SetActive(false);
	}

	/// <summary>
	/// Set once the 20-minute limit has sent a loss; from then on Update returns at once.
	/// </summary>
	bool bAutoRetry = false;
	IEnumerator warningLineScaleOut = null;

	/// <summary>
	/// Asks for confirmation; bSuccess takes the negated callback value, as in
	/// AutoBattleStopProcess. On success it ends the level, records AutoBattle 1 and the tower
	/// difficulty, sends the leave request for this world, and returns to the world map through the
	/// page door.
	/// </summary>
	IEnumerator GiveupGame()
	{
		bool bSuccess = false;
		yield return MessageBox.ShowYesNo("Ask_Giveup", delegate(bool yes)
		{
			bSuccess = !yes;
		}, "Text_Giveup", "Text_Cancel");

		if (bSuccess)
		{
			ClosePauseMenu();
			if (drawZonePanel)
			{
				zonePanel.gameObject.SetActive(false);
			}


			// SetLevelEnded를 한번이라도 호출하지 않으면
			// 게임 오버 애니메이션 후에 무한 로딩에 빠지는 현상이 있어서 바로 호출함.
			if (battleScript)
			{
				battleScript.SendMessage("SetLevelEnded", SendMessageOptions.DontRequireReceiver);
			}

			// No yield separates ClosePauseMenu from this line. A PauseGame loop started by
			// OpenPauseMenu therefore still sees true on its next check and keeps Time.timeScale
			// at 0 until the flag is cleared after the leave requests, while Update also returns
			// early.
			bPauseMenu = true;

			PlayerPrefsScript.SetInt("AutoBattle", 1);
			// Tower battles remember HARD or NORMAL as TowerLastDifficult; other difficulties
			// leave the stored value unchanged.
			if (battleScript.BATTLE_INFO.world == WORLD_TYPE.EXAM)
			{
				// 타워는 HARD와 NORMAL만 저장한다
				if (battleScript.BATTLE_INFO.difficult == DUNGEON_DIFFICULTY.HARD || battleScript.BATTLE_INFO.difficult == DUNGEON_DIFFICULTY.NORMAL)
				{
					PlayerPrefsScript.SetInt("TowerLastDifficult", (int)battleScript.BATTLE_INFO.difficult);
				}
			}


			// Arena surrender sends the battle report JSON through LeaveArena, and world boss uses
			// LeaveWorldBoss with the act. Other worlds call DungeonLeave unless this is a
			// scenario game or guild practice.
			if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE)
			{
				string resultString = BattleReportTableScript.Instance().ToJson();
				yield return StartCoroutine(UserDataManager.Instance().LeaveArena(0, delegate(RewardInformation reward, ArenaResultInfomation resultInfo)
				{
					return;
				}, null, resultString));
			}
			else if (battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
			{
				yield return StartCoroutine(UserDataManager.Instance().LeaveWorldBoss(
					DungeonLeaveReason.SURRENDER,
					null,
					battleScript.BATTLE_INFO.Act
				));

				bScenarioGame = false;
			}
			else
			{
				if (false == bScenarioGame &&
					battleScript.BATTLE_INFO.world != WORLD_TYPE.GUILDPRACTICE && battleScript.BATTLE_INFO.world != WORLD_TYPE.GUILDPRACTICE_CONTINUE)
				{
					yield return StartCoroutine(UserDataManager.Instance().DungeonLeave(DungeonLeaveReason.SURRENDER, null, delegate (DungeonFinishInfo inInfo)
					{
						return;
					}));
				}
				bScenarioGame = false;
			}
			yield return null;

			bPauseMenu = false;

			// Once the requests finish, loading, world map state and the page door are set up for
			// the same world, act, stage and difficulty.
			UtilFunctions.GetLoadingProgress(0);
			WorldMapScript.SetWorldMapForDungeon(battleScript.BATTLE_INFO.world);

			GameObject Door_Inst = UtilFunctions.GetPageDoor();
			if (Door_Inst)
			{
				Door_Inst.SetActive(true);
				Door_Inst.GetComponent<PageDoorScript>().MoveToWorldMap();
				Door_Inst.GetComponent<PageDoorScript>().Initialize(
					battleScript.BATTLE_INFO.world,
					battleScript.BATTLE_INFO.Act,
					battleScript.BATTLE_INFO.Stage,
					battleScript.BATTLE_INFO.difficult);
			}
		}
	}

	/// <summary>
	/// Lazily instantiates the option panel under the UI camera with the prefab's local transform,
	/// then opens it.
	/// </summary>
	public void OpenOptionMenu()
	{
		if (this.optionPanel == null)
		{
			Camera cam = this.uiCamera;
			this.optionPanel = GameObject.Instantiate(this.optionPrefab) as GameObject;
			this.optionPanel.transform.parent = cam.transform;
			this.optionPanel.transform.localScale = this.optionPrefab.transform.localScale;
			this.optionPanel.transform.localPosition = this.optionPrefab.transform.localPosition;
			this.optionPanel.transform.localRotation = this.optionPrefab.transform.localRotation;
		}

		this.optionPanel.GetComponent<OptionScript>().OpenOptionMenu();
	}

	/// <summary>
	/// Without a chat panel, a tooltip is placed at chatBtn, which must then be non-null.
	/// </summary>
	public void OpenChatMenu(GameObject chatBtn = null)
	{
		if (chatPanel != null)
		{
			chatPanel.GetComponent<ChatScript>().Open(chatBtn);
		}
		else
		{
			UtilFunctions.CreateTooltipBox(chatBtn.transform.position, Localization.Get("Text_PrologueNotChat"), true, true, 0, 1f, 5f);
		}
	}


	#endregion
	/// <summary>
	/// Enables the gamePanel fades for one group and drives the zone panel along with them. Group 0
	/// in zone 1 fades the zone panel in, group 1 in zone 3 fades it out, and other combinations
	/// leave it alone.
	/// </summary>
	private void FadeGamePanel(int group)
	{
		// 패널이 연결 되어 있지 않으면 무시한다.
		if (gamePanel == null) return;

		var twArray = gamePanel.GetComponents<TweenAlpha>();
		foreach (var tw in twArray)
		{
			if (tw.tweenGroup == group)
				tw.enabled = true;
		}

		// 웨이브 패널도 같이 페이드되도록 해준다.
		if (drawZonePanel && zonePanel != null && battleScript)
		{
			foreach (var tw in zonePanel.GetComponents<TweenAlpha>())
			{
				if (0 == group && 1 == Battle.Zone) // 처음 시작할 때
				{
					tw.PlayForward();
				}
				else if (1 == group && 3 == Battle.Zone) // 전투웨이브
				{
					tw.PlayReverse();
				}
			}
		}
	}

	/// <summary>
	/// Arena-style worlds hide the play time label and pass both sides' maximum HP to ArenaZone2;
	/// other worlds show the label.
	/// </summary>
	private void GameReady()
	{
		if (battleScript)
		{
			if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE || battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA || battleScript.BATTLE_INFO.world == WORLD_TYPE.FRIEND_BATTLE)
			{
				playTime.gameObject.SetActive(false);

				int LocalMaxHP = battleScript.GetBattleHP(false);
				int EnemyMaxHP = battleScript.GetBattleHP(true);

				ArenaZone2.SetMaxHP(LocalMaxHP, EnemyMaxHP);
			}
			else
			{
				playTime.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Shows the start label. For worlds with zone icons, it also activates the current zone's icon
	/// and sends it SetStart. Arena, arena defence and world boss worlds return first, which
	/// matters in world boss battles, where zoneIcons stays null.
	/// </summary>
	private void GameStart()
	{
		if (StartLabel)
		{
			StartLabel.SetActive(true);

			// 시전타워 수호전, 결투장, 아레나, 아레나 수비덱 수호전 스테이지 구성
			if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_DEFENCE_DECK || battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE || battleScript.BATTLE_INFO.world == WORLD_TYPE.FRIEND_BATTLE || battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENATWO || battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA || battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
			{
				return;
			}
			for (int i = 0; i < this.zoneIcons.Length; i++)
			{
				var icon = zoneIcons[i];
				if (i + 1 == Battle.Zone)
				{
					if (!icon.activeSelf)
					{
						icon.SetActive(true);
					}
					icon.SendMessage("SetStart", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	/// <summary>
	/// 스킬 이름과 스킬 설명 출력
	/// </summary>
	private void ShowMessage(PlayerController pc, string message)
	{
		// Opens the skill info panel and plays its tweens forward. It shortens the text through
		// EllipisText and shows the speaker's face, loading it by path when the texture is
		// missing. It also cancels any pending close and restarts the 3-second timer read by
		// UpdateSkillDesc.
		if (SkillInfoPanel)
		{
			SkillInfoPanel.SetActive(true);
			var twArray = SkillInfoPanel.GetComponentsInChildren<UITweener>();
			foreach (var tw in twArray)
			{
				tw.PlayForward();
			}

			if (skillEllipisText != null)
			{ skillEllipisText.ProcessEllipsisText(message); }

			UITexture faceTex;
			if (UtilFunctions.GetChildComponentByName<UITexture>(SkillInfoPanel, "FaceTexture", out faceTex) && pc)
			{
				faceTex.mainTexture = pc.characterInfo.face;
				if (faceTex.mainTexture == null)
				{
					StartCoroutine(SetThumbnail(faceTex, pc.characterInfo.face_path));
				}
			}
			this.CancelInvoke("CloseSkillDesc"); // 숨김요청 취소
			showSkillDescTime = Time.time;
		}
	}


	/// <summary>
	/// In world boss battles only skills whose owner is a boss are shown. The name and description
	/// are joined with NGUI colour tags.
	/// </summary>
	public void ShowSkillDesc(Skill skill)
	{
		if (battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
		{
			if (skill.Owner.Boss)
				ShowMessage(skill.Owner, string.Format("[F1CF7F]{0}[FFFFFF] {1}", skill.GetName(), skill.GetDesc()));
		}
		else
		{
			ShowMessage(skill.Owner, string.Format("[F1CF7F]{0}[FFFFFF] {1}", skill.GetName(), skill.GetDesc()));
		}

	}

	/// <summary>
	/// 특정 캐릭터의 '메시지' 출력
	/// </summary>
	public void ShowWarningMessage(PlayerController pc)
	{
		// Only Player-tagged characters get a warning, and none in world boss battles; the
		// localized name fills the warning text.
		if (pc.tag != "Player") return; // 적군은 출력하지 않음

		if (battleScript.BATTLE_INFO.world != WORLD_TYPE.WORLDBOSS)
		{
			string name = Localization.Get(pc.characterInfo.NAME);

			ShowMessage(pc, Localization.Format("Text_WarningMessage", name));
		}
	}
	/// <summary>
	/// 특정 캐릭터의 '사망' 출력
	/// </summary>
	public void ShowDeadMessage(PlayerController pc)
	{
		// Only Player-tagged characters. If the dead hero owns the running skill interaction, it
		// is cancelled first, so no choice reaches its skill.
		if (pc.tag != "Player") return; // 적군은 출력하지 않음

		// 캐릭터가 사망했다면 스킬 선택 인터페이스는 끈다.
		if (CurrentSkillInteractionObject && CurrentSkillInteractionObject.gameObject == pc.gameObject)
			CancelSkillInteraction();


		string name = Localization.Get(pc.characterInfo.NAME);

		ShowMessage(pc, Localization.Format("Text_DeadMessage", name));
	}

	/// <summary>
	/// 스킬에 대한 설명을 3초간 출력
	/// </summary>
	void UpdateSkillDesc()
	{
		// While an interaction is active the timer is kept fresh, so the panel stays open.
		// Otherwise hiding starts 3 seconds after the last message, unless a close is already
		// scheduled.
		if (SkillInfoPanel && CurrentSkillInteractionObject)
		{
			showSkillDescTime = Time.time; // 선택창에 있는 동안은 타이머를 연장시킨다
		}


		if ((Time.time - showSkillDescTime > 3.0f) && !IsInvoking("CloseSkillDesc"))
		{
			HideSkillDesc(); // 3초 후에 닫힌다.
		}
	}

	/// <summary>
	/// Plays every panel tween in reverse and deactivates the panel after the longest duration;
	/// tweens of 0.2 and 0.5 seconds close it after 0.5 seconds.
	/// </summary>
	public void HideSkillDesc()
	{
		if (SkillInfoPanel)
		{
			float maxDuration = 0.0f;
			var twArray = SkillInfoPanel.GetComponentsInChildren<UITweener>();
			foreach (var tw in twArray)
			{
				maxDuration = Mathf.Max(maxDuration, tw.duration); // 가장 큰 duration을 찾아서
				tw.PlayReverse();
			}

			Invoke("CloseSkillDesc", maxDuration); // 그 시간동안 기다린 뒤에 끄도록 한다.
		}
	}

	public void CloseSkillDesc()
	{
		if (SkillInfoPanel)
		{
			SkillInfoPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the box object and writes the count into its label when it has one.
	/// </summary>
	private void OpenBox(int totalCount)
	{
		if (boxObject)
		{
			boxObject.SetActive(true);
			var mark = boxObject.GetComponent<UILabel>();
			if (null != mark)
			{
				mark.text = totalCount.ToString();
			}
		}
	}

	/// <summary>
	/// Shows the golden cat and schedules TutorEventTimer_Cat one second later.
	/// </summary>
	private void OnAppearanceCat()
	{
		if (this.appreanceCatObject != null)
		{
			appreanceCatObject.SetActive(true);
			// 등장 1초 후 튜토리얼 메시지 발송
			Invoke("TutorEventTimer_Cat", 1f);
		}
	}

	// 등장 타이머에 의해 호출 되는 함수 (튜토리얼 조건이 완성됨)
	private void TutorEventTimer_Cat()
	{
		// Sends the golden cat tutorial event only when AutoBattle is not 0.
		if( PlayerPrefsScript.GetInt("AutoBattle", 0) == 0)	{	return;	}

		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_GOLDENCAT_APPEAR);
	}

	/// <summary>
	/// Refuses a restart under tutorial lock when pressed from a button, and with a message for
	/// arena offense, friend battle and world boss. Otherwise it ends the level and opens the party
	/// panel for the same stage.
	/// </summary>
	public void OnRestartButton(GameObject button = null)
	{
		string reason = null;
		if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.REPEAT_BATTLE, out reason) && button != null)
		{
			//잠금상태에서는 잠금 표시를 하고 메시지 출력
			UtilFunctions.CreateTooltipBox(button.transform.position, reason, false, false, 0, 1f, 5f);
			return;
		}

		if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE)
		{
			MessageBox.ShowOk(Localization.Get("Text_ArenaNotReplay"), delegate(bool r) { }, null, 10000);
			return;
		}

		if (battleScript.BATTLE_INFO.world == WORLD_TYPE.FRIEND_BATTLE)
		{
			MessageBox.ShowOk(Localization.Get("Text_FriendNotReplay"), delegate(bool r) { }, null, 10000);
			return;
		}

		if (battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
		{
			MessageBox.ShowOk(Localization.Get("Text_WorldBossNotReplay"), delegate(bool r) { }, null, 10000);
			return;
		}


		if (this.PartyPrefab == null)
		{
			Debug.LogWarning("PartyPrefab Not Find");
			return;
		}

		// SetLevelEnded를 한번이라도 호출하지 않으면
		// 게임 오버 애니메이션 후에 무한 로딩에 빠지는 현상이 있어서 바로 호출함.
		if (battleScript)
		{
			battleScript.SendMessage("SetLevelEnded", SendMessageOptions.DontRequireReceiver);
		}

		this.OpenPartyPanel(
			battleScript.BATTLE_INFO.world
			, battleScript.BATTLE_INFO.Act
			, battleScript.BATTLE_INFO.Stage
			, battleScript.BATTLE_INFO.difficult);
	}

	/// <summary>
	/// Refuses when the hero roster is full or a guerilla stage is closed. Otherwise it
	/// instantiates the party panel beside the pause menu, registers it with UILoadManager, and
	/// initializes it; tower HARD also passes the battle's ignore_uids. Finally it brings the panel
	/// to the front and stores AutoBattle 1.
	/// </summary>
	public void OpenPartyPanel(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult)
	{
		// 히어로가 가득 찬 경우에는 파티편성을 할 수 없도록 해야 한다.
		if (UserDataManager.Instance().HasHeroFull)
		{
			MessageBox.ShowOk("Text_HeroFull_Message", delegate(bool _) { }, "Text_OK", 10000);
			return;
		}

		if (world == WORLD_TYPE.GUERILLA && !UserDataManager.Instance().IS_GUERILLA)
		{
			MessageBox.ShowOk("Text_Guerilla_Closed", delegate(bool _) { }, "Text_OK", 10000);
			return;
		}

		GameObject obj = InstantiateToOthers(this.PartyPrefab);
		PartyScript pscript = obj.GetComponent<PartyScript>();

		UILoadManager.Instance().Open(pscript.gameObject);
		if (world == WORLD_TYPE.EXAM && difficult == DUNGEON_DIFFICULTY.HARD)
			pscript.Initialize(world, act, stage, difficult, null, battleScript.BATTLE_INFO.ignore_uids, null, null);
		else
			pscript.Initialize(world, act, stage, difficult);

		pscript.BringToFront(); // 파티화면을 재도전 파티보다 위에 보이게 한다.

		PlayerPrefsScript.SetInt("AutoBattle", 1);
	}

	/// <summary>
	/// Instantiates original as a sibling of pauseMenu with the prefab's local transform, and
	/// activates it.
	/// </summary>
	private GameObject InstantiateToOthers(GameObject original)
	{
		Transform parent = this.pauseMenu.transform.parent;
		GameObject obj = GameObject.Instantiate(original) as GameObject;
		obj.transform.parent = parent;
		obj.transform.localPosition = original.transform.localPosition;
		obj.transform.localScale = original.transform.localScale;
		obj.transform.localRotation = original.transform.localRotation;
		obj.SetActive(true);
		return obj;
	}

	#region Auto Stop Panel
	public void OnAutoBattleStop()
	{
		this.StartCoroutine(AutoBattleStopProcess());
	}

	/// <summary>
	/// Arena offense and other battles ask with their own messages. A confirmed stop hides the
	/// button and stores 1 in ArenaBattleList or AutoBattle, which keeps Start from showing the
	/// button again.
	/// </summary>
	IEnumerator AutoBattleStopProcess()
	{
		bool bAutoStop = false;

		if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE)
		{
			yield return MessageBox.ShowYesNo("Text_ArenaAutoBattle_Stop", delegate(bool r)
			{
				bAutoStop = !r;
			});

			if (bAutoStop)
			{
				SetAutoStopButton(false);
				PlayerPrefsScript.SetInt("ArenaBattleList", 1);
			}
		}
		else
		{
			yield return MessageBox.ShowYesNo("Text_AutoBattle_Stop", delegate(bool r)
			{
				bAutoStop = !r;
			});

			if (bAutoStop)
			{
				SetAutoStopButton(false);
				PlayerPrefsScript.SetInt("AutoBattle", 1);
			}
		}
	}

	/// <summary>
	/// Showing activates the container. Hiding a visible container that has a StopButton child
	/// deactivates only that child and leaves the container active.
	/// </summary>
	public void SetAutoStopButton(bool bActive)
	{
		if (autoStopButton != null)
		{
			GameObject StopButton = UtilFunctions.FindChild(autoStopButton, "StopButton", false);
			// 오토모드 OFF 팝업으로 인해 튜토리얼이 보이지 않는 경우가 있어 아래의 예외 조건을 추가함.
			if (autoStopButton.activeSelf == true && bActive == false && StopButton != null)
			{
				StopButton.SetActive(false);
			}
			else
			{
				autoStopButton.SetActive(bActive);
			}
		}
	}
	#endregion

	#region Mail
	/// <summary>
	/// Requires mailPanel to carry a MailScript.
	/// </summary>
	public void OpenMailMenu()
	{
		this.mailPanel.GetComponent<MailScript>().OpenMailMenu();
	}

	/// <summary>
	/// Shows the notification only while new mail is flagged.
	/// </summary>
	public void CloseMailMenu()
	{
		if (MailNotify)
		{
			MailNotify.SetActive(UserDataManager.Instance().hasNewMailEvent);
		}
	}
	#endregion

	#region Result
	/// <summary>
	/// Shows the front result board and runs every child tween forward from 0, or backward from 1
	/// when bReverse is set.
	/// </summary>
	public void PlayBlackBoard(bool bReverse = false)
	{
		// 결과창 이전에 화면이 까매질 때, 필요한 태그를 찾아낸다.
		var showObject = ResultBoardFront;
		if (null != showObject)
		{
			showObject.SetActive(true);

			var twArray = showObject.GetComponentsInChildren<UITweener>();
			foreach (var tw in twArray)
			{
				if (bReverse)
				{
					tw.tweenFactor = 1.0f;
					tw.PlayReverse();
				}
				else
				{
					tw.tweenFactor = 0.0f;
					tw.PlayForward();
				}
			}
		}
	}

	// 시간이 지나가면 ResultScript를 보이게 한다.
	void ShowResult(ResultScript.eRESULT eWin)
	{
		// Matches the ShowResult message that Update sends to the UIRoot-tagged object after 20
		// minutes. It clones the result prefab under the UI root with the prefab's local transform
		// and initializes it with the outcome.
		battleResultInst = UtilFunctions.MakeClone(battleResultPrefab, true);
		battleResultInst.transform.parent = UtilFunctions.GetUIRoot().transform;
		battleResultInst.transform.localPosition = battleResultPrefab.transform.localPosition;
		battleResultInst.transform.localScale = battleResultPrefab.transform.localScale;
		battleResultInst.transform.localRotation = battleResultPrefab.transform.localRotation;

		battleResultInst.GetComponent<ResultScript>().Initialize(eWin);
	}
	#endregion

	#region Battle Stop
	/// <summary>
	/// Guild raid battles return first. Otherwise, regaining focus opens the pause menu when the
	/// battle is playing, it is not already paused, chat is closed, and AutoBattle is 1.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
		if (battleScript != null && battleScript.BATTLE_INFO != null)
		{
			if (battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDRAID)
			{
				// 길드 레이드 초대 등으로 인해서 focus out이 발생할 수 있으므로 
				// Pause를 걸지 않는다.
				return;
			}
		}

		bool bChatOpend = ChatScript.IsOpened;

		if (hasFocus && !bPauseMenu && battleScript && battleScript.IsPlaying && (bChatOpend == false) &&
			PlayerPrefsScript.GetInt("AutoBattle", 0) == 1
			)
		{
			OpenPauseMenu();
		}
	}
	#endregion

	/// <summary>
	/// While Battle.bShowDPS is set, clears the labels each frame and writes one line per player
	/// index. Healers show their character number and heal total, others their damage, zero-padded:
	/// No 42 with 12345 damage gives 00042 - 0012345.
	/// </summary>
	void UpdateDPS()
	{
		if (this.battleDPSContainer == null || Battle.Current == null || Battle.Current.Players == null)
		{
			return;
		}

		if (Battle.bShowDPS)
		{
			this.battleDPSContainer.SetActive(true);
			for (int i = 0; i < this.battleDPSLabels.Length; i++)
				if (this.battleDPSLabels[i] != null)
					this.battleDPSLabels[i].text = string.Empty;

			GameObject[] pcs = Battle.Current.Players;

			for (int i = 0; i < pcs.Length; i++)
			{
				var characterObject = pcs[i];
				if (characterObject == null)
					continue;

				PlayerController pcController = characterObject.GetComponent<PlayerController>();
				var dpsInfo = BattleReportTableScript.Instance().GetBattleInfo(pcController.characterInfo.Id, pcController.Friend || pcController.characterInfo.scenarioHero, true, Battle.Current.PlayTime);

				if (dpsInfo != null && i < battleDPSLabels.Length &&
					this.battleDPSLabels[i] != null)
				{
					if (pcController.bHealer)
					{
						this.battleDPSLabels[i].text = string.Format("{0:D5} - {1:D7}", pcController.characterInfo.No, dpsInfo.Heal);
					}
					else
					{
						this.battleDPSLabels[i].text = string.Format("{0:D5} - {1:D7}", pcController.characterInfo.No, dpsInfo.Damage);
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves worldBossRankIndex up the rank table while _damage exceeds the next threshold, and
	/// reports whether it moved. The first call starts at the bottom key: count when the table has
	/// 100 entries or fewer, else (count - 100) * 100. Keys above 100 step down by 100 and keys of
	/// 100 or below by 1, ending at 1, and every key visited must exist. Example: 105 entries start
	/// at key 500; damage above the values at 500 and 400 but not 300 leaves the index at 400, with
	/// key 300's damage next. After rank 1 the method returns false.
	/// </summary>
	bool GetNextRank_WorldBoss(long _damage)
	{
		if (this.worldBossRank == null || worldBossRank.Count == 0 || this.worldBossRankIndex == 1) return false;

		bool bResult = false;

		int nFindIndex = 0;
		if (this.worldBossRankIndex < 0)
		{
			int count = this.worldBossRank.Count;
			if (count > 100)
			{
				nFindIndex = (count - 100) * 100; // 순위표의 데미지는 100개씩 나누어 저장 되어 있다. 
			}
			else
			{
				nFindIndex = count;
			}
			this.nextworldBossRankDamage = this.worldBossRank[nFindIndex];
		}
		else
		{
			nFindIndex = this.worldBossRankIndex;
		}

		while (true)
		{
			if (this.nextworldBossRankDamage < _damage)
			{
				bResult = true;
				this.worldBossRankIndex = nFindIndex;
				if (nFindIndex > 100)
				{
					nFindIndex -= 100;
				}
				else if (nFindIndex > 1)
				{
					nFindIndex--;
				}
				else
				{
					nFindIndex = 1;
					break;
				}
				this.nextworldBossRankDamage = this.worldBossRank[nFindIndex];
			}
			else
			{
				break;
			}
		}
		return bResult;
	}

	/// <summary>
	/// Writes the damage. On a rank change it shows the rank label at full alpha with its
	/// TweenAlpha set from 1 to 0, and schedules HideWorldBossRankLabel after 1 second; a new rank
	/// within that second cancels the pending fade.
	/// </summary>
	public void SetDamage_WorldBoss(long _damage)
	{
		this.damageLabel_WorldBoss.text = _damage.ToString();
		if (GetNextRank_WorldBoss(_damage))
		{
			TweenAlpha tw = this.rankLabel_WorldBoss.GetComponent<TweenAlpha>(); // 순위표시
			tw.ResetToBeginning();
			tw.from = 1;
			tw.to = 0;
			this.CancelInvoke("HideWorldBossRankLabel");
			this.rankLabel_WorldBoss.color = Color.white;
			this.rankLabel_WorldBoss.gameObject.SetActive(true);
			this.rankLabel_WorldBoss.text = string.Format("{0}등 진입!", this.worldBossRankIndex);
			this.Invoke("HideWorldBossRankLabel", 1.0f);
		}
	}

	/// <summary>
	/// Plays the rank label's alpha tween forward, fading it out.
	/// </summary>
	void HideWorldBossRankLabel()
	{
		TweenAlpha tw = this.rankLabel_WorldBoss.GetComponent<TweenAlpha>();
		tw.PlayForward();
	}

	// 세부 정보 채우기
	public void SetWorldbossDamageMeter()
	{
		worldBossDamageMeter.Init(battleScript.BATTLE_INFO.WorldBossParties, 6);
	}

	/// <summary>
	/// watch Mode에서 캐릭터 사망시 다른 캐릭터로 치환하기 위한 코드
	/// </summary>
	/// <param name="_index">Place index의 slot 번째 순서에 해당되는 인덱스</param>
	public void ResetPlayer(int _index, GameObject pc, string nextHeroFace)
	{
		// Swaps in a replacement character: removes the entry at _index if present, appends pc,
		// and re-sorts by PLACE_INDEX with null entries first. It then reloads the skill button at
		// _index, which must exist in skillButtons.
		if (characters.Count > _index)
		{
			characters.RemoveAt(_index);
		}
		characters.Add(pc);

		characters.Sort((GameObject x, GameObject y) =>
		{
			if (x == null && y == null)
			{
				return 0;
			}
			else if (x == null)
			{
				return -1;
			}
			else if (y == null)
			{
				return 1;
			}
			else
			{
				return x.GetComponent<PlayerController>().characterInfo.PLACE_INDEX - y.GetComponent<PlayerController>().characterInfo.PLACE_INDEX;
			}
		});

		ReloadHero(_index, pc, nextHeroFace);
	}

	/// <summary>
	/// A visible button swaps its hero and plays its TweenRotation; a hidden one is activated and
	/// has its skills reloaded.
	/// </summary>
	private void ReloadHero(int _index, GameObject pc, string nextHeroFace)
	{
		if (skillButtons[_index].activeSelf)
		{
			skillButtons[_index].GetComponent<SkillButton>().ReloadHero(pc, nextHeroFace);
			skillButtons[_index].GetComponent<TweenRotation>().enabled = true;

			skillButtons[_index].GetComponent<TweenRotation>().PlayForward();
		}
		else
		{
			skillButtons[_index].SetActive(true);
			skillButtons[_index].GetComponent<SkillButton>().ReloadSkills(pc, nextHeroFace);
		}
	}

	/// <summary>
	/// 죽었어도 살아있는 아군(부활)의 상태일 때 표시 목적의 테두리를 보이게 한다.
	/// </summary>
	/// <param name="_index"></param>
	/// <param name="_on"></param>
	public void SetUnbeatable(int _index, bool _on)
	{
		// Toggles the revive frame on that slot's button, only when the button exists and is
		// visible.
		if (skillButtons.Count > _index && skillButtons[_index].activeSelf)
		{
			skillButtons[_index].GetComponent<SkillButton>().SetReviveFx(_on);
		}
	}

	/// <summary>
	/// Out-of-range indices are ignored.
	/// </summary>
	public void OnSkillUsingFx(int _index, int _slot)
	{
		if (skillButtons.Count > _index)
		{
			skillButtons[_index].GetComponent<SkillButton>().OnSkillUsingFx(_slot);
		}
	}

	public void SetBattleCurHP(bool bEnemy, int _hp)
	{
		ArenaZone2.UpdateHP(bEnemy, _hp);
	}
	/// <summary>
	/// Maps each buff and debuff type to a sprite name built from its icon number (AttackPointUp
	/// with 3 gives Buff_003, Curse with 35 gives Debuff_035). It also indexes StatusEffectInfos by
	/// type, skipping entries of type None. A type listed twice, in these arrays or in
	/// StatusEffectInfos, makes Add throw.
	/// </summary>
	protected void InitializeStatusTextureMap()
	{
		// 이펙트가 추가되면 텍스쳐도 이곳에 추가해 주어야 한다.

		foreach (var buff in BuffIcons)
			this.StatusTextureMap.Add(buff.Type, string.Format("Buff_{0:D3}", buff.Icon));
		foreach (var debuff in DebuffIcons)
			this.StatusTextureMap.Add(debuff.Type, string.Format("Debuff_{0:D3}", debuff.Icon));

		for (int i = 0; i < this.StatusEffectInfos.Length; i++)
		{
			if (this.StatusEffectInfos[i].Type == Skill.EffectType.None)
			{
				continue;
			}
			this.EffectInfos.Add(this.StatusEffectInfos[i].Type, this.StatusEffectInfos[i]);
		}
	}

	/// <summary>
	/// The number appears 20 reference pixels above the target's HP point; SpawnDamageInfo picks
	/// the template.
	/// </summary>
	public void OnDamage(PlayerController target, int amount, bool critical)
	{
		this.SpawnDamageInfo(target.gameObject, GetInfoWorldPoint(target), true, amount, critical);
	}

	/// <summary>
	/// Spawns the cancel effect on a living target during play, facing the main camera's pitch and
	/// yaw with roll removed, and tells it which object to follow.
	/// </summary>
	public void OnSkillCancel(PlayerController target)
	{
		if (!target.IsDead && battleScript && battleScript.IsPlaying && skillCancelPrefab != null)
		{
			Vector3 angle = Camera.main.transform.rotation.eulerAngles;
			angle.z = 0;

			GameObject obj = Instantiate(skillCancelPrefab, target.transform.position, Quaternion.Euler(angle)) as GameObject;
			obj.SendMessage("SetTarget", target.gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The clone shows 20 reference pixels below the HP point for one second, outlined black on
	/// monsters and white otherwise. OnImmune, OnMagicResist and OnMagicMiss follow the same
	/// pattern with their own templates.
	/// </summary>
	public void OnPhysResist(PlayerController target)
	{
		if (!target.IsDead && physResistObject)
		{
			var obj = UtilFunctions.MakeClone(physResistObject, false);
			obj.transform.position = GetInfoWorldPoint(target, -20);
			obj.GetComponent<UILabel>().effectColor = target.CompareTag("Monster") ? Color.black : Color.white;
			obj.SetActive(true);
			Destroy(obj, 1);
		}
	}

	public void OnImmune(PlayerController target, ImmuneType flag)
	{
		if (!target.IsDead && physImmuneObject)
		{
			var obj = UtilFunctions.MakeClone(physImmuneObject, false);
			obj.transform.position = GetInfoWorldPoint(target, -20);
			obj.GetComponent<UILabel>().effectColor = target.CompareTag("Monster") ? Color.black : Color.white;
			obj.SetActive(true);
			Destroy(obj, 1);
		}
	}

	public void OnMagicResist(PlayerController target)
	{
		if (!target.IsDead && magicResistObject)
		{
			var obj = UtilFunctions.MakeClone(magicResistObject, false);
			obj.transform.position = GetInfoWorldPoint(target, -20);
			obj.GetComponent<UILabel>().effectColor = target.CompareTag("Monster") ? Color.black : Color.white;
			obj.SetActive(true);
			Destroy(obj, 1);
		}
	}

	public void OnMagicMiss(PlayerController target)
	{
		if (!target.IsDead && magicMissObject)
		{
			var obj = UtilFunctions.MakeClone(magicMissObject, false);
			obj.transform.position = GetInfoWorldPoint(target, -20);
			obj.GetComponent<UILabel>().effectColor = target.CompareTag("Monster") ? Color.black : Color.white;
			obj.SetActive(true);
			Destroy(obj, 1);
		}
	}

	/// <summary>
	/// Heals go through SpawnDamageInfo with bDamage false, so they use healObject and a leading
	/// plus sign.
	/// </summary>
	public void OnHeal(PlayerController target, int amount)
	{
		this.SpawnDamageInfo(target.gameObject, GetInfoWorldPoint(target), false, amount, false);
	}

	#region Damage Info
	/// <summary>
	/// Pooled floating number. IsActive holds for one second after time, and SpawnDamageInfo reuses
	/// inactive entries whose damage, enemy and critical flags match.
	/// </summary>
	protected class DamageInfo
	{
		public UILabel text;
		public bool bDamage, bEnemy, bCritical;
		public float time;

		public DamageInfo()
		{
		}

		public bool IsActive { get { return Time.time - this.time <= 1f; } }
	}

	#endregion

	#region Damage, Heal
	/// <summary>
	/// Reuses an inactive pooled label with the same damage, enemy and critical flags; otherwise it
	/// clones a new one and keeps it in damageInfos, which only grows. Templates: critical damage
	/// uses criticalDamageObject, other damage enemyDamageObject on monsters or damageObject on
	/// allies, and heals healObject. Text: critical damage gets a plus sign and a Critical line,
	/// monster damage the bare number, ally damage a minus sign, and heals a plus sign.
	/// </summary>
	public void SpawnDamageInfo(GameObject target, Vector3 pos, bool bDamage, int amount, bool is_critical)
	{
		bool bEnemy = target.CompareTag("Monster");

		DamageInfo info = this.damageInfos.Find(delegate(DamageInfo i) { return !i.IsActive && i.bDamage == bDamage && i.bEnemy == bEnemy && i.bCritical == is_critical; });
		if (info == null)
		{
			UILabel template;
			if (is_critical)
			{
				template = this.criticalDamageObject;
			}
			else
			{
				template = bEnemy ? this.enemyDamageObject : this.damageObject;
			}
			info = new DamageInfo() { text = UtilFunctions.MakeClone(bDamage ? template.gameObject : this.healObject.gameObject, false).GetComponent<UILabel>(), bDamage = bDamage, bCritical = is_critical, bEnemy = bEnemy };
			this.damageInfos.Add(info);
		}

		info.time = Time.time;
		info.text.gameObject.transform.position = pos;
		info.text.gameObject.SetActive(true);


		if (bDamage && is_critical)
		{
			info.text.text = string.Format("+{0}\nCritical!", amount);
		}
		else
		{
			info.text.text = bDamage ? (bEnemy ? amount.ToString() : "-" + amount.ToString()) : "+" + amount.ToString(); // 적 공격은 양수로 표시한다.
		}
	}

	/// <summary>
	/// Animates the pooled labels, hiding live ones while choiceTargets is non-empty. Alpha stays 1
	/// for 0.3 seconds, then drops linearly (0.5 at 0.8 seconds). Scale is 1 + sin(min(4t,1)*pi),
	/// peaking at 2 at 0.125 seconds and back to 1 at 0.25. Labels rise 0.2 units per second and
	/// are hidden after one second, at alpha 0.3.
	/// </summary>
	public void UpdateDamageInfos()
	{
		for (int i = 0; i < this.damageInfos.Count; i++)
		{
			var info = this.damageInfos[i];
			if (info.IsActive && info.text)
			{
				info.text.gameObject.SetActive(0 == choiceTargets.Count);
			}
			if (info.text.gameObject.activeSelf)
			{
				var t = Time.time - info.time;

				info.text.alpha = 1.0f - Mathf.Clamp01((t - 0.3f));

				info.text.transform.position += Vector3.up * Time.deltaTime * 0.2f;
				info.text.transform.localScale = Vector3.one + Vector3.one * Mathf.Sin(Mathf.Clamp01(t * 4.0f) * Mathf.PI);

				if (!info.IsActive)
				{
					info.text.gameObject.SetActive(false);
				}
			}
		}
	}
	#endregion
	#region Status
	/// <summary>
	/// Pairs an effect type with the icon number that InitializeStatusTextureMap formats into a
	/// sprite name.
	/// </summary>
	public struct SStatusIcon
	{
		public Skill.EffectType Type;
		public int Icon;

		public SStatusIcon(Skill.EffectType inType, int inIcon)
		{
			Type = inType;
			Icon = inIcon;
		}
	}

	/// <summary>
	/// Inspector-set marker and body objects for one effect type, indexed into EffectInfos by
	/// InitializeStatusTextureMap.
	/// </summary>
	[System.Serializable]
	public struct StatusEffectInfo
	{
		public Skill.EffectType Type;
		public GameObject Marker;
		public GameObject Body;
	}

	public StatusEffectInfo[] StatusEffectInfos;
	public Dictionary<Skill.EffectType, StatusEffectInfo> EffectInfos = new Dictionary<Skill.EffectType, StatusEffectInfo>();

	/// <summary>
	/// Icon numbers become the three-digit suffix of Buff_ sprite names. Buff and debuff numbers
	/// can repeat because they are formatted with different prefixes.
	/// </summary>
	public UIBattleHUD.SStatusIcon[] BuffIcons = new UIBattleHUD.SStatusIcon[]
	{
		new UIBattleHUD.SStatusIcon( Skill.EffectType.DotHeal, 1),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.TakeHealUp, 2),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.AttackPointUp, 3),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.HitRateUp, 5),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.DefPointUp, 6),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.DamageAbsorb, 7),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.ResistUp, 8),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.MoveSpeedUp, 9),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.SkillCostUp, 10),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Invincibility, 11),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.InvincibilityHealth, 12),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.DamageReflection, 13),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.AttackSpeedUp, 15),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.StatusBarrier, 16),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.FixMinHp, 18),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Shield, 19),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.CriticalUp, 20),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.ExchangeDamage, 33),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.StatusReflection, 34),
	};

	public UIBattleHUD.SStatusIcon[] DebuffIcons = new UIBattleHUD.SStatusIcon[]
	{
		new UIBattleHUD.SStatusIcon( Skill.EffectType.DefPointDown, 3),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.AttackPointDown, 4),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.HitRateDown, 5),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.MoveSpeedDown, 6),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Addicted, 7),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.ResistDown, 8),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Hold, 9),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.NotAdd, 10),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.NotHeal, 11),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Charmed, 14),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Fear, 15),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Silence, 16),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Blind, 17),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Bleed, 18),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.AttackSpeedDown, 19),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Stun, 20),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Poison, 21),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.AirHold, 22),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.TakeHealDown, 23),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Frost, 24),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Stone, 25),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Sleep, 26),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Venom, 27),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.CriticalDown, 28),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.SkillCostDown, 29),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Bomb, 30),
		new UIBattleHUD.SStatusIcon( Skill.EffectType.Curse, 35),
	};

	/// <summary>
	/// Filled once by InitializeStatusTextureMap and shared by reference with every HPBarInfo
	/// created afterwards.
	/// </summary>
	public Dictionary<Skill.EffectType, string> StatusTextureMap = new Dictionary<Skill.EffectType, string>();

	#endregion

	#region In Game UI
	protected List<DamageInfo> damageInfos = new List<DamageInfo>();
	/// <summary>
	/// Widths of the boss HP segment and skill gauge sprites at setup; these are the full widths
	/// UpdateMonsterStatus scales down.
	/// </summary>
	int initialBossHPWidth;
	int initialSkillGaugeWidth;

	/// <summary>
	/// Handles for one character's floating HP bar, looked up by child name, plus its status icon
	/// slots. The three private lists run in parallel per slot: icon object, cached effect type,
	/// and cached exInfo. statusObjectsProgress joins them when the bar mirrors its icons into the
	/// boss progress grid.
	/// </summary>
	public class HPBarInfo
	{
		public GameObject Panel;
		public UIWidget uiSpr; 
		public UISprite HPBar;
		public UISprite[] HPBars;
		public UISprite SPBar;
		public UILabel LevelLabel;
		public UIGrid StatusGrid;
		public UISprite PropertySpr;
		public GameObject StatusBase;
		public GameObject AggroMarker;

		[System.NonSerialized]
		public UIGrid StatusProgressGrid;
		[System.NonSerialized]
		public GameObject StatusProgress;
		[System.NonSerialized]
		public bool bossHPProgress;
		public float LastTime;

		[System.NonSerialized]
		public List<GameObject> statusObjectsProgress;
		List<GameObject> statusObjects = new List<GameObject>();
		List<Skill.EffectType> statusTypes = new List<Skill.EffectType>();
		List<int> statusTypesExInfo = new List<int>();
		Dictionary<Skill.EffectType, string> StatusTextureMap = null;

		/// <summary>
		/// The panel is activated while children are looked up and deactivated at the end;
		/// UpdateMonsterStatus decides its visibility each frame. beyond and beyond2 choose the
		/// frame sprite and level frame variant, and limitBreak 10 or other positive values pick
		/// different level frame sprites. LastTime starts at float.MinValue, so a full, unchanged
		/// bar in fade mode starts fully transparent.
		/// </summary>
		public HPBarInfo(GameObject panel, Dictionary<Skill.EffectType, string> InStatusTextureMap,bool beyond = false, bool beyond2=false,int limitBreak =0)
		{
			this.Panel = panel;
			this.Panel.SetActive(true);

			this.uiSpr = this.Panel.GetComponent<UIWidget>();

			var hpbar = UtilFunctions.GetChildObjectByName(this.Panel, "HPBar");
			if (hpbar){
				UISprite tmpsprite = hpbar.GetComponent<UISprite>();
				if (tmpsprite != null)
				{
					if (beyond2)
					{
						if (tmpsprite != null)
						{
							tmpsprite.spriteName = "stage_hero_hp_fr02";
						}
					}
					else
					{
						if (tmpsprite != null)
						{
							tmpsprite.spriteName = "stage_hero_hp_fr";
						}
					}
				}
				// HP바가 여러개면 여러개일 것이고 그렇지 않을 수도 있다.
				if (!UtilFunctions.GetChildComponentByName<UISprite>(hpbar, "HP", out this.HPBar))
				{
					// Without a single HP child, children HP1 to HP4 are collected in order,
					// stopping at the first missing one.
					List<UISprite> hpbars = new List<UISprite>();
					for (int i = 0; i < 4; i++)
					{
						UISprite outsprt;
						if (!UtilFunctions.GetChildComponentByName<UISprite>(hpbar, string.Format("HP{0}", i + 1), out outsprt))
						{
							break;
						}
						hpbars.Add(outsprt);
					}
					this.HPBars = hpbars.ToArray();
				}
				UtilFunctions.GetChildComponentByName<UISprite>(hpbar, "SP", out this.SPBar);
			}

			UtilFunctions.GetChildComponentByName<UIGrid>(this.Panel, "Grid", out this.StatusGrid);
			this.StatusBase = UtilFunctions.FindChild(this.Panel, "Status");
			if (StatusBase)
			{
				StatusBase.SetActive(false);
			}

			GameObject outobj = null;

			if (beyond2)
			{
				outobj = UtilFunctions.FindChild(panel, "LevelFrameBeyond02", true);
			}
			else if (beyond)
			{
				outobj = UtilFunctions.FindChild(panel, "LevelFrameBeyond", true);
			}
			else
			{
				outobj = UtilFunctions.FindChild(panel, "LevelFrame", true);
			}

			// Without the wanted level frame, the panel itself is searched for the Level and
			// Property children.
			if (outobj == null)
			{
				outobj = panel;
			}
			else
			{
				outobj.SetActive(true);
			}
			if (limitBreak > 0)
			{
				UISprite uispt = outobj.GetComponent<UISprite>();
				if (uispt)
				{
					if (limitBreak == 10)
					{
						uispt.spriteName = "stage_hero_lev_beyond04";
					}
					else
					{
						uispt.spriteName = "stage_hero_lev_beyond03";
					}
				}
			}
			
			UtilFunctions.GetChildComponentByName<UILabel>(outobj, "Level", out this.LevelLabel);
			UtilFunctions.GetChildComponentByName<UISprite>(outobj, "Property", out this.PropertySpr);

			this.AggroMarker = UtilFunctions.GetChildObjectByName(this.Panel, "AggroMarker");
			if (this.AggroMarker)
			{
				this.AggroMarker.SetActive(false);
			}

			this.Panel.SetActive(false);
			this.LastTime = float.MinValue;
			this.StatusTextureMap = InStatusTextureMap;
		}

		/// <summary>
		/// Syncs the icon slots with statusList by position. Each slot reuses its icon or clones
		/// StatusBase, and swaps the sprite when the effect type changes (for Addicted, when the
		/// exInfo bits change). It mirrors activity, shows a rounded amount only for Shield, and
		/// plays the blink tween while under 2 seconds remain. Slots beyond the list are hidden,
		/// and the grid is repositioned only when an icon was created, shown or hidden.
		/// </summary>
		public void UpdateStatus(List<StatusEffectManager.Status> statusList)
		{
			bool changed = false;

			for (int slot = 0; slot < statusList.Count; slot++)
			{
				// 초기화
				var status = statusList[slot];
				GameObject statObject = null;
				StatusEffectManager.Status cshStatus = default(StatusEffectManager.Status);
				Skill.EffectType cshStatusType = Skill.EffectType.None;
				int cshStatusTypeEx = 0;

				GameObject statObjectBossProgress = null;

				if (slot < this.statusObjects.Count)
				{
					statObject = this.statusObjects[slot];
					cshStatusType = this.statusTypes[slot];
					cshStatusTypeEx = this.statusTypesExInfo[slot];

					if (bossHPProgress)
					{
						statObjectBossProgress = this.statusObjectsProgress[slot];
					}
				}
				if (null == statObject)
				{
					statObject = UtilFunctions.MakeClone(StatusBase, false);
					changed = true;

					if (bossHPProgress)
					{
						statObjectBossProgress = UtilFunctions.MakeClone(StatusProgress, false);
					}
				}

				// null일 수 있으므로 가드해줌.
				if (statObject == null)
				{
					continue;
				}

				bool bActiveChanged = false;
				if (status.type == cshStatusType)
				{
					// 중독의 경우 exInfo에 따라 아이콘이 바뀌기 때문에
					// 아이콘을 교체할 수 있도록 해주어야 한다
					if (Skill.EffectType.Addicted == status.type)
					{
						// Addicted picks its icon by exInfo: bit 1 first, then bit 2, then
						// neither. Example: cached exInfo 0 and new exInfo 1 mark a change, and
						// the sprite becomes Debuff_007_1.
						if (0 != (status.exInfo & 1))
						{
							if (0 == (cshStatusTypeEx & 1))
								bActiveChanged = true;
						}
						else if (0 != (status.exInfo & 2))
						{
							if (0 == (cshStatusTypeEx & 2))
								bActiveChanged = true;
						}
						else
						{
							if (0 != cshStatusTypeEx) // exInfo가 0임
								bActiveChanged = true;
						}
					}

				}
				else
				{
					bActiveChanged = true;
				}

				if (bActiveChanged)
				{
					var statTexture = statObject.GetComponent<UISprite>();
					if (statTexture != null && this.StatusTextureMap.ContainsKey(status.type))
					{
						statTexture.color = Color.white;
						if (status.type == Skill.EffectType.Addicted)
						{
							if (0 != (status.exInfo & 1))
							{
								statTexture.spriteName = "Debuff_007_1";
							}
							else if (0 != (status.exInfo & 2))
							{
								statTexture.spriteName = "Debuff_007_2";
							}
							else
							{
								statTexture.spriteName = "Debuff_007";
							}
						}
						else
						{
							statTexture.spriteName = this.StatusTextureMap[status.type];
						}
					}

					if (bossHPProgress)
					{
						var statTexture_Boss = statObjectBossProgress.GetComponent<UISprite>();
						if (statTexture_Boss != null && this.StatusTextureMap.ContainsKey(status.type))
						{
							statTexture_Boss.color = Color.white;
							if (status.type == Skill.EffectType.Addicted)
							{
								if (0 != (status.exInfo & 1))
								{
									statTexture_Boss.spriteName = "Debuff_007_1";
								}
								else if (0 != (status.exInfo & 2))
								{
									statTexture_Boss.spriteName = "Debuff_007_2";
								}
								else
								{
									statTexture_Boss.spriteName = "Debuff_007";
								}
							}
							else
							{
								statTexture_Boss.spriteName = this.StatusTextureMap[status.type];
							}
						}
					}


					cshStatusType = status.type;
					cshStatusTypeEx = status.exInfo;
				}

				if (statObject.activeSelf != status.isActive)
				{
					changed = true;
					statObject.SetActive(status.isActive);

					if (bossHPProgress)
					{
						statObjectBossProgress.SetActive(status.isActive);
					}
				}

				if (statObject.activeSelf)
				{
					UILabel statLabel;
					if (UtilFunctions.GetChildComponentByName<UILabel>(statObject, "Label", out statLabel))
					{
						if (status.type == Skill.EffectType.Shield)
						{
							statLabel.enabled = true;
							statLabel.text = Mathf.RoundToInt(status.Amount).ToString();
						}
						else
						{
							statLabel.enabled = false;
						}
					}
					var statTween = statObject.GetComponent<UITweener>();

					if (statTween != null)
					{
						// 상태이상창 갱신시 출렁거리는 문제가 있어서 남은 시간이 2초 이상일때는 알림을 표시하지 않는다.
						bool enable_statTween = (status.duration < 2.0f);

						if (statTween.enabled != enable_statTween)
						{
							// 2배속시 tweenFactor가 0.5로 표시되는 버그가 있어서 Sample 함수와 함께 처리한다.
							statTween.tweenFactor = 0.0f;
							statTween.Sample(statTween.tweenFactor, false);

							statTween.enabled = enable_statTween;
						}
					}
				}

				if (bossHPProgress)
				{
					UILabel statLabel_Boss;
					if (UtilFunctions.GetChildComponentByName<UILabel>(statObjectBossProgress, "Label", out statLabel_Boss))
					{
						if (status.type == Skill.EffectType.Shield)
						{
							statLabel_Boss.enabled = true;
							statLabel_Boss.text = Mathf.RoundToInt(status.Amount).ToString();
						}
						else
						{
							statLabel_Boss.enabled = false;
						}
					}
					var statTween_Boss = statObjectBossProgress.GetComponent<UITweener>();

					if (statTween_Boss != null)
					{
						bool enable_statTween = (status.duration < 2.0f);

						if (statTween_Boss.enabled != enable_statTween)
						{
							statTween_Boss.tweenFactor = 0.0f;
							statTween_Boss.Sample(statTween_Boss.tweenFactor, false);

							statTween_Boss.enabled = enable_statTween;
						}
					}
				}

				if (slot < this.statusObjects.Count)
				{
					this.statusObjects[slot] = statObject;
					this.statusTypes[slot] = cshStatusType;
					this.statusTypesExInfo[slot] = cshStatusTypeEx;

					if (bossHPProgress)
					{
						this.statusObjectsProgress[slot] = statObjectBossProgress;
					}
				}
				else
				{
					this.statusObjects.Add(statObject);
					this.statusTypes.Add(cshStatusType);
					this.statusTypesExInfo.Add(cshStatusTypeEx);

					if (bossHPProgress)
					{
						this.statusObjectsProgress.Add(statObjectBossProgress);
					}
				}
			}
			// 사라진 항목들 처리(보이는 것이 활성화 되어 있다면 그것을 비활성화시킴)
			for (int slot = statusList.Count; slot < this.statusObjects.Count; slot++)
			{
				if (this.statusObjects[slot].activeSelf)
				{
					changed = true;
					this.statusObjects[slot].SetActive(false);

					if (bossHPProgress)
					{
						this.statusObjectsProgress[slot].SetActive(false);
					}
				}
			}

			// 재배열
			if (changed && this.StatusGrid != null)
			{
				this.StatusGrid.repositionNow = true;

				if (bossHPProgress)
				{
					this.StatusProgressGrid.repositionNow = true;
				}
			}
		}
	}

	/// <summary>
	/// One HPBarInfo per living character, added by OnNewCharacter and removed, along with its
	/// panel, by OnDeadCharacter.
	/// </summary>
	private Dictionary<PlayerController, HPBarInfo> characterBars = new Dictionary<PlayerController, HPBarInfo>();
	/// <summary>
	/// Creates the floating bar for a new character: allies use hpBar, monsters monsterHPBar, and
	/// bosses or monsters with an AI_Base use bossHPBar. Duplicates and dead characters are
	/// ignored, and characterInfo.Type must be 1 to 5 to index the property colours. The first boss
	/// also fills bossContainer with its face, property icon, level, name, stars, HP segments and
	/// skill gauge. For AI bosses it places the status grid that shows the bar's icons or a
	/// mirrored copy of them.
	/// </summary>
	public void OnNewCharacter(PlayerController pc)
	{
		if (this.characterBars.ContainsKey(pc))
		{
			return;
		}

		if (pc == null || pc.IsDead)
		{
			return;
		}
		bool enemy = pc.CompareTag("Monster");
		bool bBeyond = pc.bBeyond;
		bool bBeyond2 = pc.bBeyond2;

		bool bIsMonsterBoss = pc.Boss;
		AI_Base aiBase = pc.GetComponent<AI_Base>();
		if (aiBase != null)
		{
			bIsMonsterBoss = true;
		}

		var hpbar = UtilFunctions.MakeClone(
		enemy ?
		(bIsMonsterBoss
		? this.bossHPBar
		: this.monsterHPBar)
		: this.hpBar, false);
        HPBarInfo info = new HPBarInfo(hpbar, StatusTextureMap, bBeyond, bBeyond2, pc.characterInfo.LIMITBREAK);

		Color[] TypeColor = new Color[]
		{
			new Color(0/255.0f, 114/255.0f, 154/255.0f),
			new Color(179/255.0f, 55/255.0f, 30/255.0f),
			new Color(101/255.0f, 146/255.0f, 13/255.0f),
			new Color(222/255.0f, 175/255.0f, 10/255.0f),
			new Color(103/255.0f, 56/255.0f, 140/255.0f),
		};

		int typenum = (int)pc.characterInfo.Type - 1;
		if (info.PropertySpr)
		{
			info.PropertySpr.color = TypeColor[typenum];
		}
		if (info.LevelLabel)
		{
			info.LevelLabel.text = pc.characterInfo.LEVEL.ToString();
		}


		// A boss SP bar stays visible only with an AI_Base and at least one skill.
		if (pc.Boss)
		{
			// 보스에게 AI가 없는 경우에는 SP바를 표시하지 않는다.
			if (null != info.SPBar)
				info.SPBar.gameObject.SetActive(null != pc.GetComponent<AI_Base>());

			if (info.SPBar && info.SPBar.gameObject.activeSelf)
			{
				// 몬스터 보스의 기술 수가 0이면 강제로 SPBar를 끈다
				if (pc.Skills == null || pc.Skills.Length == 0 || null == pc.GetComponent<AI_Base>())
				{
					info.SPBar.gameObject.SetActive(false);
				}
			}
			if (bossPC == null)
				bossPC = new List<PlayerController>();
			bossPC.Add(pc);

			// Only the first boss fills the container; later bosses are just added to bossPC and
			// share its HP segments.
			if (bossContainer && !bossContainer.activeSelf)
			{
				bossContainer.SetActive(true);

				UITexture face;
				if (UtilFunctions.GetChildComponentByName<UITexture>(bossContainer, "Face", out face))
				{
					face.mainTexture = pc.characterInfo.face;
					if (face.mainTexture == null)
					{
						StartCoroutine(SetThumbnail(face, pc.characterInfo.face_path));
					}
				}

				// Prop_01 to Prop_05 stay enabled only for the matching Type number.
				for (int i = 0; i < 5; i++)
				{
					UISprite type;
					if (UtilFunctions.GetChildComponentByName<UISprite>(bossContainer, string.Format("Prop_{0:D2}", i + 1), out type))
					{
						type.enabled = (i + 1 == (int)pc.characterInfo.Type);
					}
				}

				UILabel level;
				if (UtilFunctions.GetChildComponentByName<UILabel>(bossContainer, "Level", out level))
				{
					level.text = string.Format("Lv.{0}", pc.characterInfo.LEVEL);
				}

				UILabel nameLabel;
				if (UtilFunctions.GetChildComponentByName<UILabel>(bossContainer, "Name", out nameLabel))
				{
					nameLabel.text = Localization.Get(pc.characterInfo.NAME);
				}

				var star = UtilFunctions.FindChild(bossContainer, "StarRate");
				if (star)
				{
					var Star_a = UtilFunctions.FindChild(star, "Star_a", true);
					// One Star_a clone per star rate, then Reposition lays them out.
					for (int i = 0; i < pc.characterInfo.STAR_RATE; i++)
					{
						GameObject obj = UtilFunctions.MakeClone(Star_a, false);
						obj.SetActive(true);
					}
					star.SendMessage("Reposition", SendMessageOptions.DontRequireReceiver);
				}
				var hpbarsList = new List<UISprite>();
				for (int i = 0; i < 4; i++)
				{
					UISprite hpsprtmp;
					if (!UtilFunctions.GetChildComponentByName<UISprite>(bossContainer, string.Format("HP{0}", i + 1), out hpsprtmp))
					{
						break;
					}
					// Each segment found overwrites this value, so the last one's width is kept.
					this.initialBossHPWidth = hpsprtmp.width;
					hpbarsList.Add(hpsprtmp);
				}
				this.bossHP = hpbarsList.ToArray();
				UtilFunctions.GetChildComponentByName<UISprite>(bossContainer, "SkillGauge", out this.bossSkillGauge);
				if (bossSkillGauge)
				{
					this.initialSkillGaugeWidth = this.bossSkillGauge.width;
				}

				UIGrid grid;
				if (UtilFunctions.GetChildComponentByName<UIGrid>(bossContainer, "Grid", out grid))
				{
					if (null != aiBase)
					{
						if (null != battleScript && battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
						{
							grid.gameObject.SetActive(true);

							grid.gameObject.transform.localPosition = new Vector3(97, -102);
							UtilFunctions.GetChildComponentByName<UILabel>(bossContainer, "crazyLevel", out this.worldBossCrazyLabel, true);
							worldBossCrazyLabel.gameObject.SetActive(false);
						}
						else
						{
							grid.gameObject.SetActive(true);
							grid.gameObject.transform.localPosition = new Vector3(211.6f, -71.4f);
						}

						// DisableHPBar bosses show their status icons in the container grid
						// instead of on the floating bar. Other AI bosses keep the bar's icons and
						// mirror them into the grid through bossHPProgress.
						if (aiBase.DisableHPBar)
						{
							if (grid.gameObject.activeSelf)
							{
								info.StatusGrid = grid;
								info.StatusBase = UtilFunctions.FindChild(info.StatusGrid.gameObject, "Status", true);
								if (null != info.StatusBase)
									info.StatusBase.SetActive(false);
							}
						}
						else
						{
							if (grid.gameObject.activeSelf)
							{
								info.StatusProgressGrid = grid;
								info.StatusProgress = UtilFunctions.FindChild(info.StatusProgressGrid.gameObject, "Status", true);
								if (null != info.StatusProgress)
									info.StatusProgress.SetActive(false);

								info.bossHPProgress = true;
								info.statusObjectsProgress = new List<GameObject>();
							}
						}
					}
				}
			}
		}
		this.characterBars.Add(pc, info);
	}
	/// <summary>
	/// Destroys the bar panel and forgets the character; a second call does nothing.
	/// </summary>
	public void OnDeadCharacter(PlayerController pc)
	{
		if (this.characterBars.ContainsKey(pc))
		{
			Destroy(this.characterBars[pc].Panel);
			this.characterBars.Remove(pc);
		}
	}

	/// <summary>
	/// lastRate is the latest average boss HP, currentRate the displayed value easing toward it,
	/// and lastRateTime the real time of the last change.
	/// </summary>
	float lastRate = 1.0f;
	float currentRate = 1.0f;
	float lastRateTime = 0.0f;
	/// <summary>
	/// Updates the boss container bars, then every floating HP bar. Boss HP and skill gauge are
	/// averages over bossPC, and dead bosses count as 0: with two bosses, one dead and the other at
	/// 0.6, the average is 0.3. The displayed value reaches a new rate within 0.5 real seconds, or
	/// snaps to it while a boss is recovering.
	/// </summary>
	private void UpdateMonsterStatus()
	{
		AI_Base gmc = null;
		if (bossPC != null && bossHP != null)
		{
			float gauge = 0.0f;
			float rate = 0.0f;
			bool recovery = false;

			for (int i = 0; i < bossPC.Count; i++)
			{
				PlayerController boss = bossPC[i];
				if (boss == null || boss.IsDead)
				{
					continue;
				}

				rate += boss.HPRate;
				if (boss.IsRecovery())
				{
					recovery = true;
				}

				AI_Base aibase = bossPC[i].GetComponent<AI_Base>();
				if (aibase != null)
				{
					gauge += aibase.SkillReadyAmount;
					gmc = aibase;
				}
			}

			if (bossSkillGauge != null)
			{
				bossSkillGauge.width = Mathf.RoundToInt(Mathf.Lerp(0, this.initialSkillGaugeWidth, gauge / bossPC.Count));
			}

			rate = rate / bossPC.Count;

			if (lastRate != rate)
			{
				lastRate = rate;
				lastRateTime = Time.realtimeSinceStartup;

				// At zero average HP the boss face dims to alpha 0.3.
				if (lastRate == 0.0f)
				{
					UITexture face;
					if (UtilFunctions.GetChildComponentByName<UITexture>(this.bossContainer, "Face", out face))
					{
						face.alpha = 0.3f;
					}
				}
			}

			float fCurrentRate = 0.0f;

			if (recovery)
			{
				fCurrentRate = lastRate;
			}
			else
			{
				fCurrentRate = Mathf.Lerp(currentRate, lastRate, (Time.realtimeSinceStartup - lastRateTime) * 2.0f);
			}

			// Segments fill in order. With 4 segments and a displayed rate of 0.6, the per-segment
			// values are 2.4, 1.4, 0.4 and -0.6, giving full, full, 40% width, and a hidden last
			// segment. Alpha rises as the width climbs from minWidth to twice minWidth.
			for (int i = 0; i < bossHP.Length; i++)
			{
				float realrate = (fCurrentRate - (1.0f / bossHP.Length * i)) / (1.0f / bossHP.Length);
				int width = Mathf.RoundToInt(Mathf.Lerp(0, this.initialBossHPWidth, realrate));

				bossHP[i].width = width;
				bossHP[i].alpha = Mathf.Clamp01((float)(width - bossHP[i].minWidth) / (float)bossHP[i].minWidth);

				bossHP[i].gameObject.SetActive(0f < realrate);
			}

			currentRate = fCurrentRate;
		}

		Camera cam = uiCamera;
		var keys = new PlayerController[this.characterBars.Keys.Count];
		this.characterBars.Keys.CopyTo(keys, 0);
		foreach (var cKey in keys) 
		{
			var pc = cKey;
			if (pc == null)
			{
				continue;
			}

			var info = this.characterBars[cKey];
			bool barStatusActive = pc.Status.IsActive;

			// GuildRaid
			if (info.AggroMarker)
			{
				// gmc is the last AI boss found above, and the marker shows on the character it is
				// aggroing. A bar that has an aggro marker is also forced active here.
				info.AggroMarker.SetActive(gmc != null && gmc.AggroTarget == pc.gameObject);

				// 전투 도중 HP바가 보이지 않는 현상이 있음.
				if (!info.Panel.activeSelf)
				{
					info.Panel.SetActive(true);
				}
			}

			// 월드보스 어그로
			if (this.bossCurrentAggroMarker)
			{
				PlayerController p = null;
				if (gmc)
				{
					p = gmc.GetComponent<PlayerController>();
				}

				// The world boss aggro marker is released, with SetDuration 0, when there is no AI
				// boss or tracked target, the boss is dead, or its aggro target changed. A new
				// marker is then spawned below for the current target, with its P or M child
				// matching the target's tag.
				if (null == gmc || null == this.bossCurrentAggroTarget ||
					null == p || p.IsDead ||
					gmc.AggroTarget != this.bossCurrentAggroTarget)
				{
					this.bossCurrentAggroMarker.SendMessage("SetDuration", 0, SendMessageOptions.DontRequireReceiver);

					this.bossCurrentAggroMarker = null;
					this.bossCurrentAggroTarget = null;
				}
			}

			if (gmc && gmc.AggroTarget && BossAggroMarkerPrefab && null == this.bossCurrentAggroTarget)
			{
				this.bossCurrentAggroTarget = gmc.AggroTarget;

				this.bossCurrentAggroMarker = Instantiate(this.BossAggroMarkerPrefab) as GameObject;
				this.bossCurrentAggroMarker.SendMessage("SetTarget", this.bossCurrentAggroTarget, SendMessageOptions.DontRequireReceiver);

				// 이곳에서 기호를 할당해 준다.
				var pmk = UtilFunctions.FindChild(this.bossCurrentAggroMarker, "P", true);
				var mmk = UtilFunctions.FindChild(this.bossCurrentAggroMarker, "M", true);

				if (pmk)
				{
					pmk.SetActive(this.bossCurrentAggroTarget.CompareTag("Player"));
				}
				if (mmk)
				{
					mmk.SetActive(this.bossCurrentAggroTarget.CompareTag("Monster"));
				}
			}

			// Bosses count as having an active status, which keeps their bars from fading.
			if (pc && pc.Boss)
			{
				barStatusActive = true;
			}

			// Mode 2 hides bars outside interaction, and characters whose AI_Base has DisableHPBar
			// hide theirs outside interaction; status icons still update while bars are hidden.
			info.Panel.SetActive(this.HPBarDisplay != 2 || null != this.CurrentSkillInteractionObject);
			if (null == this.CurrentSkillInteractionObject)
			{
				if (null != pc.GetComponent<AI_Base>() && pc.GetComponent<AI_Base>().DisableHPBar)
				{
					info.Panel.SetActive(false);
				}
			}

			var statusList = pc.Status.GetStatusList();
			info.UpdateStatus(statusList);

			if (info.Panel.activeSelf)	
			{
				float rate = (float)pc.characterInfo.HP / (float)pc.characterInfo.HPMaximum;

				var hpbar = info.HPBar;
				if (hpbar != null)
				{
					// A changed fill, HP below full, or an active interaction shows the bar at
					// full alpha and restarts the fade timer. A full, unchanged bar in mode 0
					// without active status keeps alpha 1 for 3.5 seconds, then fades over one
					// second; 4 seconds after the last change the alpha is sin(pi/4), about 0.71.
					if (hpbar.fillAmount != rate || 1f > rate || null != CurrentSkillInteractionObject) // 변화가 생기거나 체력이 가득 차지 않았다면 즉시 나타나게 한다.
					{
						hpbar.fillAmount = rate;
						info.uiSpr.alpha = 1;
						info.LastTime = Time.time;
					}
					else
					{
						info.uiSpr.alpha = (this.HPBarDisplay == 0 && !barStatusActive) ? Mathf.Sin(Mathf.Clamp01(4.5f - (Time.time - info.LastTime)) * (0.5f * Mathf.PI)) : 1;
					}
				}
				else if (info.HPBars != null)
				{
					// Multi-segment bars fill in order with the same per-segment formula as the
					// boss container.
					for (int i = 0; i < info.HPBars.Length; i++)
						info.HPBars[i].fillAmount = Mathf.Clamp01((rate - (1.0f / info.HPBars.Length * i)) / (1.0f / info.HPBars.Length));
				}

				// SP를 표시해준다.
				if (info.SPBar && 0 < pc.Skills.Length)
				{
					// SP fill is the first skill's charge, 1 - RemainTime/Cost clamped; 3 seconds
					// left on a 12-second cost gives 0.75. AI characters use SkillReadyAmount
					// instead and keep full alpha.
					float amount = 1.0f - Mathf.Clamp01(pc.Skills[0].RemainTime / pc.Skills[0].Cost);

					AI_Base ai = pc.GetComponent<AI_Base>();
					if (ai)
					{
						amount = ai.SkillReadyAmount;
						info.uiSpr.alpha = 1f;
					}

					if (info.SPBar.gameObject.activeSelf && info.SPBar.fillAmount != amount)
					{
						info.SPBar.fillAmount = amount;
						info.LastTime = Time.time;
					}
				}

				// 선택 대상이 아닌 캐릭터의 HP바는 숨긴다.
				if ((this.CurrentSkillObject && this.CurrentSkillObject.gameObject != pc.gameObject && 0 < choiceTargets.Count && !choiceTargets.Contains(pc.gameObject))
					|| (this.PickDragMode && this.pickingObject != pc.gameObject && !choiceTargets.Contains(pc.gameObject)
					|| (this.CurrentSkillObject && this.CurrentSkillObject != pc.gameObject && 0 < choiceTargets.Count && !choiceTargets.Contains(pc.gameObject))))
				{
					// While a skill or a hero drag is being aimed, bars of characters outside
					// choiceTargets are hidden, except for the skill owner and the dragged hero.
					info.Panel.SetActive(false);
				}
								
				Vector3 hashmat = GetHPScreenPoint(pc);
				info.Panel.transform.position = cam.ScreenToWorldPoint(hashmat);
			}
		}
	}

	/// <summary>
	/// Offsets the HP screen point by add_y reference pixels (20 becomes 30 pixels on a
	/// 1080-pixel-tall screen), then converts it through the UI camera.
	/// </summary>
	private Vector3 GetInfoWorldPoint(PlayerController target, float add_y = 20f)
	{
		Camera cam = uiCamera;
		Vector3 info = GetHPScreenPoint(target);
		info.y = info.y + add_y * ((float)Screen.height / 720F);
		info.z = 0;
		return cam.ScreenToWorldPoint(info);
	}

	/// <summary>
	/// Projects the point above the character's land position, at RealHPBarHeight times its world y
	/// scale. It then clamps the result in 720-high reference pixels: y between 50 and 650, and x
	/// at least 45 from both edges. On 1920x1080 that means y from 75 to 975 and x from 67.5 to
	/// 1852.5.
	/// </summary>
	private static Vector3 GetHPScreenPoint(PlayerController pc)
	{
		// 높이 증가분 추가 (화면 상단에 있을 때 배치 오류가 있음)
		Vector3 hashmat = Camera.main.WorldToScreenPoint(pc.LandPosition + Vector3.up * pc.RealHPBarHeight * pc.transform.lossyScale.y);
		hashmat.z = 0;

		float rate = (float)Screen.height / 720.0f;
		if (hashmat.y / rate > 650.0f)
		{
			hashmat.y = 650.0f * rate;
		}
		if (hashmat.y / rate < 50.0f)
		{
			hashmat.y = 50.0f * rate;
		}

		float lim = (float)45 * rate;
		if (hashmat.x < lim)
		{
			hashmat.x = lim; // HP표시 툴팁이 화면 밖으로 나가는 경우가 있었다.
		}
		if (hashmat.x >= Screen.width - lim)
		{
			hashmat.x = Screen.width - lim; // HP표시 툴팁이 화면 밖으로 나가는 경우가 있었다.
		}
		return hashmat;
	}

	/// <summary>
	/// Scans the monsters for the first living boss that has an AI_Base and stops there.
	/// </summary>
	private void UpdateSlotStatus()
	{
		AI_Base bossAI = null;
		GameObject[] monsters = UtilFunctions.GetPlayers("Monster");
		for (int i = 0; i < monsters.Length; i++)
		{
			if (null == monsters[i])
				continue;

			PlayerController pc = monsters[i].GetComponent<PlayerController>();
			if (null == pc || pc.IsDead || !pc.Boss)
				continue;

			bossAI = monsters[i].GetComponent<AI_Base>();
			if (bossAI)
				break;
		}
	}
	#endregion
	#region SlotInfo
	/// <summary>
	/// Looks up its widgets by child name. HP, SP and Level must exist because their components are
	/// read directly, and the Job child must hold the five job icons.
	/// </summary>
	public class SlotInfo
	{
		public GameObject Panel;
		public UISprite HP, SP;
		public UILabel Level;
		public GameObject Healer, Ranged, Support, Melee, Tanker;
		public GameObject Leader;
		public GameObject Friend;
		public SlotInfo(GameObject panel)
		{
			this.Panel = panel;
			this.HP = UtilFunctions.GetChildObjectByName(this.Panel, "HP").GetComponent<UISprite>();
			this.SP = UtilFunctions.GetChildObjectByName(this.Panel, "SP").GetComponent<UISprite>();
			this.Level = UtilFunctions.GetChildObjectByName(this.Panel, "Level").GetComponent<UILabel>();
			var jobParent = UtilFunctions.GetChildObjectByName(this.Panel, "Job");
			this.Healer = UtilFunctions.GetChildObjectByName(jobParent, "Healer");
			this.Ranged = UtilFunctions.GetChildObjectByName(jobParent, "Ranged");
			this.Support = UtilFunctions.GetChildObjectByName(jobParent, "Support");
			this.Melee = UtilFunctions.GetChildObjectByName(jobParent, "Melee");
			this.Tanker = UtilFunctions.GetChildObjectByName(jobParent, "Tanker");
			this.Leader = UtilFunctions.GetChildObjectByName(this.Panel, "Leader");
			this.Friend = UtilFunctions.GetChildObjectByName(this.Panel, "Friend");
		}

		/// <summary>
		/// Shows the one job icon matching the character's job, plus the leader and friend badges.
		/// </summary>
		public void SetInfo(PlayerController pc)
		{
			this.Healer.SetActive(false);
			this.Ranged.SetActive(false);
			this.Support.SetActive(false);
			this.Melee.SetActive(false);
			this.Tanker.SetActive(false);

			// 직업에 따라 스프라이트를 보여준다.
			switch (pc.characterInfo.Job)
			{
				case CSDataLibrary.JOB_TYPE.Healer: Healer.SetActive(true); break;
				case CSDataLibrary.JOB_TYPE.Ranged: Ranged.SetActive(true); break;
				case CSDataLibrary.JOB_TYPE.Support: Support.SetActive(true); break;
				case CSDataLibrary.JOB_TYPE.Melee: Melee.SetActive(true); break;
				case CSDataLibrary.JOB_TYPE.Tanker: Tanker.SetActive(true); break;
			}
			Leader.SetActive(pc.Leader);
			Friend.SetActive(pc.Friend);
		}
	}
	#endregion 
	/// <summary>
	/// One layout per zone count: a background and its zone icons.
	/// </summary>
	[System.Serializable]
	public struct ZoneInfoPanel
	{
		public GameObject zoneBG;
		public GameObject[] zoneIcons;
	}

	#region Portrait
	private delegate void PortraitTouchDelegate(GameObject obj);

	/// <summary>
	/// State of one floating portrait. CurrentTime runs from 0 to 0.2 real seconds and sets its
	/// alpha. bDestroy makes it fade out, bDestroyAtEndFade removes it once faded, and bSelected
	/// makes it grow while fading. PrevLineTarget and NextLineTarget form the chain drawn by
	/// SetPortraitLines, and bButtonMode marks portraits with an enabled collider.
	/// </summary>
	private class PortraitInfo
	{
		public GameObject portrait;
		public Vector3 screenPos;
		public Vector3 currentPos;
		public GameObject target;
		public float CurrentTime;
		public bool bDestroy;
		public bool bDestroyAtEndFade;
		public bool bSelected;
		public PortraitTouchDelegate delegateFunc;
		public Vector3 original_scale;
		public GameObject LineObject;
		public PortraitInfo PrevLineTarget;
		public PortraitInfo NextLineTarget;
		public bool bLineSet;
		public bool bButtonMode;

		public PortraitInfo()
		{
		}
	}

	public GameObject portrait_template;
	public GameObject portrait_line;
	/// <summary>
	/// While true, fading portraits are still positioned and the line chain is rebuilt every frame;
	/// releasing the button with selections then ends the interaction.
	/// </summary>
	bool portrait_line_mode = false;
	public float portrait_height = 1f;
	public float portrait_dragmode_height = 1f;
	public Color[] PortraitColors = new Color[]
	{
		new Color(0.9529412f, 1f, 0.1764706f),
		new Color(1f, 0.3529412f, 0.3529412f),
	};
	/// <summary>
	/// Keyed by the character the portrait belongs to.
	/// </summary>
	Dictionary<GameObject, PortraitInfo> portraits = new Dictionary<GameObject, PortraitInfo>();
	/// <summary>
	/// Portraits ordered by screen x. An empty list asks the next UpdatePortrait to re-sort, which
	/// SpawnPortrait and UpdatePortrait trigger by clearing it.
	/// </summary>
	List<PortraitInfo> sorted_portrait_infos = new List<PortraitInfo>(100);
	/// <summary>
	/// Real time of the previous UpdatePortrait, used for fade steps that ignore timeScale.
	/// </summary>
	float PrevRealTime;
	float move_height = 0.03351563f;

	/// <summary>
	/// An existing portrait is revived: its fade-out and selection are cleared, its line hidden,
	/// and every chain link reset for recalculation. A new one is cloned from portrait_template
	/// with the character's face, gets its collider enabled in button mode, and gets a hidden line
	/// object. Its frame sprite number is replaced by the character's Type, e.g. Frame01 with Type
	/// 3 becomes Frame03. Characters without a PlayerController are ignored.
	/// </summary>
	private void SpawnPortrait(GameObject character, bool enableCollider = false, PortraitTouchDelegate func = null)
	{
		if (portraits.ContainsKey(character))
		{
			portraits[character].bDestroy = false;
			portraits[character].bDestroyAtEndFade = false;
			portraits[character].bSelected = false;
			portraits[character].LineObject.SetActive(false);

			// 라인 연결은 다시 계산한다.
			foreach (var p in portraits)
			{
				p.Value.bLineSet = false;
				p.Value.PrevLineTarget = null;
				p.Value.NextLineTarget = null;
			}
			return;
		}

		PlayerController pc = character.GetComponent<PlayerController>();
		if (pc == null)
		{
			return;
		}

		PortraitInfo info = new PortraitInfo();
		info.portrait = Instantiate(portrait_template) as GameObject;
		info.portrait.transform.parent = portrait_template.transform.parent;
		info.portrait.transform.localScale = portrait_template.transform.localScale;
		info.target = character;
		info.original_scale = info.portrait.transform.localScale;
		info.portrait.SetActive(true);

		GameObject face = UtilFunctions.GetChildObjectByName(info.portrait, "Face");
		face.GetComponent<UITexture>().mainTexture = AssetBundleManager.Instance().GetIcon(pc.characterInfo.face_path);

		info.screenPos = GetPortraitScreenPos(character, enableCollider);
		info.currentPos = info.screenPos;
		info.delegateFunc = func;

		if (enableCollider)
		{
			info.portrait.GetComponentInChildren<BoxCollider>().enabled = true;
			info.bButtonMode = enableCollider;
		}

		// 속성에 맞는 테두리를 보여준다.
		UISprite faceFrame;
		if (UtilFunctions.GetChildComponentByName<UISprite>(info.portrait, "FaceFrame", out faceFrame) && faceFrame && faceFrame.spriteName.LastIndexOf("01") != -1)
		{
			faceFrame.spriteName = string.Format("{0}{1:D2}", faceFrame.spriteName.Remove(faceFrame.spriteName.LastIndexOf("01")), (int)pc.characterInfo.Type);
		}

		info.CurrentTime = 0;

		info.LineObject = Instantiate(portrait_line) as GameObject;
		info.LineObject.transform.parent = portrait_line.transform.parent;
		info.LineObject.transform.localScale = portrait_line.transform.localScale;
		info.LineObject.SetActive(false);

		portraits.Add(character, info);
		sorted_portrait_infos.Clear();
	}

	/// <summary>
	/// Destroys the portrait and line objects and removes the entry, so it must not be called while
	/// portraits is being iterated.
	/// </summary>
	private void DestroyPortrait(GameObject portrait_object)
	{
		if (portraits.ContainsKey(portrait_object))
		{
			Destroy(portraits[portrait_object].portrait);
			Destroy(portraits[portrait_object].LineObject);
			portraits[portrait_object].portrait = null;
			portraits[portrait_object].LineObject = null;
			portraits.Remove(portrait_object);
		}
	}

	/// <summary>
	/// bDestroyAtEndFade is updated on every call. The rest runs only when the portrait starts
	/// fading: it records the selection, hides the line, and when there is a previous link splices
	/// the portrait out of the chain by linking its neighbours; a new tail hides its line.
	/// </summary>
	private void SetDestroyPortrait(GameObject portrait_object, bool bSelected, bool bDestroyAtEndFade = true)
	{
		if (portraits.ContainsKey(portrait_object))
		{
			PortraitInfo info = portraits[portrait_object];
			info.bDestroyAtEndFade = bDestroyAtEndFade;

			if (!info.bDestroy)
			{
				info.bDestroy = true;
				info.bSelected = bSelected;
				info.LineObject.SetActive(false);

				// 앞뒤 초상화를 서로 이어준다.
				if (info.PrevLineTarget != null)
				{
					PortraitInfo prev = info.PrevLineTarget;
					PortraitInfo next = info.NextLineTarget;
					prev.NextLineTarget = next;
					if (next == null)
					{
						prev.LineObject.SetActive(false);
					}
					else
					{
						next.PrevLineTarget = prev;
					}
				}
			}
		}
	}

	/// <summary>
	/// Marks every portrait to fade and to be destroyed when its fade ends.
	/// </summary>
	private void SetAllDestroyPortraits()
	{
		foreach (var p in portraits)
		{
			SetDestroyPortrait(p.Value.target, false, true);
		}
	}

	/// <summary>
	/// Forwards the portrait root, which is the parent of the pressed collider object, to
	/// OnSelectPortrait.
	/// </summary>
	private void OnPressPortrait(GameObject obj)
	{
		Debug.Log("[Portrait] OnPressPortrait " + obj);
		if (obj != null && obj.transform.parent != null)
		{
			OnSelectPortrait(obj.transform.parent.gameObject);
		}
	}

	/// <summary>
	/// 무얼 하고 있든 업데이터는 영속적이다.
	/// </summary>
	private void UpdatePortrait()
	{
		// Runs every frame on real time, so fades ignore slow motion and pause. Each portrait
		// follows its character's HP point and fades in or out over 0.2 seconds (alpha 0.5 after
		// 0.1 seconds). Portraits are sorted by screen x, and at most one fully faded portrait is
		// destroyed per frame. A press outside the UI picks a portrait by raycast or, failing
		// that, a skill interaction target.
		if (PrevRealTime == 0)
			PrevRealTime = Time.realtimeSinceStartup;

		foreach (var p in portraits)
		{
			PortraitInfo info = p.Value;
			PlayerController pc = info.target.GetComponent<PlayerController>();
			if (null == pc)
				continue;

			info.screenPos = GetPortraitScreenPos(info.target, info.bButtonMode);

			if (info.bDestroy)
			{
				info.CurrentTime -= Time.realtimeSinceStartup - PrevRealTime;
				info.bDestroy = true;
			}
			else if (pc.IsDead)
			{
				info.CurrentTime -= Time.realtimeSinceStartup - PrevRealTime;
				info.bDestroy = true;
			}
			else
			{
				info.CurrentTime += Time.realtimeSinceStartup - PrevRealTime;
			}

			info.CurrentTime = Mathf.Clamp(info.CurrentTime, 0, 0.2f);

			//　팝업창 타입
			var alpha = info.CurrentTime / 0.2f;

			info.portrait.GetComponent<UIPanel>().alpha = alpha;

			if (info.bSelected) // 선택일 때는 커지면서 사라진다.
			{
				// Scale goes from 1x at alpha 1 to 2x at alpha 0 (1.5x at alpha 0.5), and the
				// collider is switched off so a selected portrait cannot be picked again.
				info.portrait.transform.localScale = Vector3.Lerp(info.original_scale, info.original_scale * 2f, 1 - alpha);
				BoxCollider chk = info.portrait.GetComponentInChildren<BoxCollider>();
				chk.enabled = false;
			}
		}


		if (this.sorted_portrait_infos.Count == 0)
		{
			this.sorted_portrait_infos.Clear();
			this.sorted_portrait_infos.AddRange(portraits.Values);
			sorted_portrait_infos.Sort(delegate(PortraitInfo x, PortraitInfo y)
			{
				if (x.screenPos.x == y.screenPos.x)
				{
					return 0;
				}
				return (x.screenPos.x < y.screenPos.x ? -1 : 1);
			});
		}

		foreach (PortraitInfo info in this.sorted_portrait_infos)
		{
			if (info.bDestroy && !this.portrait_line_mode) { continue; }

			Vector3 screenpos_ =  uiCamera.ScreenToWorldPoint(info.screenPos);
			// Z comes from the character's world position rather than from the UI camera
			// conversion.
			screenpos_.z = info.target.transform.position.z;
			info.portrait.transform.position = screenpos_ ;
		}

		PrevRealTime = Time.realtimeSinceStartup;

		// The loop stops after one destruction because the list is cleared inside it, and a
		// foreach cannot continue past that.
		foreach (var info in sorted_portrait_infos)
		{
			if (info.bDestroy && info.CurrentTime == 0 && info.bDestroyAtEndFade)
			{
				DestroyPortrait(info.target);
				sorted_portrait_infos.Clear();
				break;
			}
		}

		if (this.portrait_line_mode)
		{
			this.sorted_portrait_infos.Clear();
			this.sorted_portrait_infos.AddRange(portraits.Values);
			this.SetPortraitLines(this.sorted_portrait_infos);
		}

		// Only presses not over NGUI widgets pick in the world, testing the Player and Monster
		// layers.
		if (UICamera.isOverUI == false && Input.GetMouseButton(0))
		{
			int layerMask = 1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("Monster");

			Ray worldray = Camera.main.ScreenPointToRay(Input.mousePosition);

			RaycastHit[] hits = Physics.RaycastAll(worldray, Camera.main.farClipPlane, layerMask);

			if( 0 < hits.Length)
			{
				float nearest =float.MaxValue;
				GameObject mayHint = null;
				for(int i=0; i< hits.Length; ++i)
				{
					GameObject l_go = hits[i].collider.gameObject;

					// 초상화가 있는 캐릭터만 보고, 이미 선택된 초상화는 관여하지 않도록 한다.
					if (portraits.ContainsKey(l_go) == false)
						continue;

					// Characters whose portrait is already selected are skipped.
					if (portraits[l_go].bSelected == true)
						continue;
					
					float f = Vector3.Distance(Camera.main.WorldToScreenPoint(hits[i].collider.transform.position), Input.mousePosition);
					
					if( f < nearest)
					{
						PlayerController pc = hits[i].collider.gameObject.GetComponent<PlayerController>();
						if( pc != null	)
						{
							nearest = f;
							mayHint = pc.gameObject;
						}
					}
				}
				
				// 캐릭터를 선택한 경우. 가장 가까운 캐릭터의 초상화로 선택을 배정한다.
				if( mayHint != null)
				{
					OnSelectPortrait(portraits[mayHint].portrait);
				}
				// 캐릭터 선택에 실패한 상황에서 스킬 인터랙션 모드일 때.
				else if(  null == mayHint && CurrentSkillInteractionObject != null )
				{
					// If no portrait owner was hit during an interaction, the nearest visible
					// character allowed by the skill's target type is chosen. Self skills skip the
					// owner's team and Team skills skip the enemy team.
					nearest = float.MaxValue;
					mayHint = null;
					for(int i=0; i< hits.Length; ++i)
					{
						GameObject l_go = hits[i].collider.gameObject;
						
						if( portraits.ContainsKey(l_go))
						{	
							continue;
						}
						
						if( (CurrentSkillObject.Target == Skill.TargetType.Self) && l_go.CompareTag(CurrentSkillObject.Owner.MemberTag) )
							continue;
						
						if( CurrentSkillObject.Target == Skill.TargetType.Team && l_go.CompareTag(CurrentSkillObject.Owner.EnemyTag) )
							continue;
						
						float f = Vector3.Distance(Camera.main.WorldToScreenPoint(hits[i].collider.transform.position), Input.mousePosition);

						if( f < nearest)
						{
							PlayerController pc = hits[i].collider.gameObject.GetComponent<PlayerController>();
							if( pc && !pc.IsInvisible)
							{
								nearest = f;
								mayHint = pc.gameObject;
							}
						}
					}
					
					// 스킬 인터액션에 따른 대상 강제 지정 케이스
					if(  mayHint != null)
					{
						// SelectedSkillInteraction acts only for Character interactions.
						SelectedSkillInteraction(mayHint);
					}
				}
			}
		}
		else if (CurrentSkillInteractionObject && portrait_line_mode && 1 <= this.skillSelectionObjects.Count && Input.GetMouseButtonUp(0))
		{
			// A release in line mode with at least one selection completes the interaction.
			this.EndSkillInteraction();
		}
	}

	private Vector3 GetPortraitScreenPos(GameObject character, bool bColliderMode = true)
	{
		PlayerController pc = character.GetComponent<PlayerController>();
		return GetHPScreenPoint(pc); // 초상화는 HP바 위치에 있으면 된다.
	}

	/// <summary>
	/// Pushes a portrait away from each earlier entry in sorted_info that is closer than max_move,
	/// which is the diagonal of move_height plus 0.001. The push runs along their separation, or +x
	/// when they coincide, with y scaled by the screen aspect. Button portraits are capped at 1 -
	/// move_height*aspect in y and others at 0.8.
	/// </summary>
	private void CheckCollidePortrait(PortraitInfo info, List<PortraitInfo> sorted_info)
	{
		// aspect ratio
		float asp = (float)Screen.width / (float)Screen.height;

		Vector3 pos1 = info.screenPos;

		float max_move = 0;
		max_move = (new Vector2(0.0f, 0.0f) - new Vector2(this.move_height, this.move_height)).magnitude + 0.001f;
		foreach (var i in sorted_info)
		{
			if (i == info)
				break;
			if (!this.portrait_line_mode && i.bDestroy) { continue; }

			Vector3 pos2 = i.screenPos;

			float diff = (pos2 - pos1).magnitude;

			if (max_move - diff > 0.001f)
			{
				Vector3 normal = new Vector3(1, 0, 0).normalized;
				if (diff > 0)
				{
					normal = (pos1 - pos2).normalized;
				}

				Vector3 move = normal * max_move;
				move.y = move.y * asp;

				Vector3 result = i.screenPos + move;
				pos1 = result;
				info.screenPos = pos1;
			}
		}
		if (info.bButtonMode)
		{
			if (info.screenPos.y > 1.0f - this.move_height * asp)
			{
				info.screenPos.y = 1.0f - this.move_height * asp;
			}
		}
		else
		{
			if (info.screenPos.y > 0.8f)
			{
				info.screenPos.y = 0.8f;
			}
		}
	}



	/// <summary>
	/// Builds a chain from the first portrait, each link going to the nearest portrait that has no
	/// outgoing link yet. It then draws a two-point LineRenderer at z 1 for each non-fading
	/// portrait with a next target. Fewer than two portraits draw nothing.
	/// </summary>
	private void SetPortraitLines(List<PortraitInfo> infos)
	{
		if (infos.Count <= 1) return;

		PortraitInfo node = infos[0], node2;
		while (null != node)
		{
			node2 = this.GetNearestPortraitForLine(node, infos);

			if (!node.bLineSet)
			{
				node.NextLineTarget = node2;
				if (null != node2)
				{
					node2.PrevLineTarget = node;
				}
				node.bLineSet = true;
			}

			if (null == node.NextLineTarget)
			{
				node.LineObject.SetActive(false);
			}

			node = node2;
		}

		foreach (PortraitInfo info in infos)
		{
			if (null == info.NextLineTarget) continue;
			if (info.bDestroy) { continue; }

			Vector3 start = uiCamera.ViewportToWorldPoint(info.currentPos);
			start.z = 1;
			Vector3 end = uiCamera.ViewportToWorldPoint(info.NextLineTarget.currentPos);
			end.z = 1;

			LineRenderer line = info.LineObject.GetComponent<LineRenderer>();
			line.SetVertexCount(2);
			line.SetPosition(0, start);
			line.SetPosition(1, end);
			info.LineObject.SetActive(true);
		}
	}

	/// <summary>
	/// Returns the nearest portrait that has no outgoing link. Returns null when info itself is
	/// fading, since that check then skips every candidate.
	/// </summary>
	private PortraitInfo GetNearestPortraitForLine(PortraitInfo info, List<PortraitInfo> infos) // 최단거리 연결 방식
	{
		PortraitInfo result = null;
		float distance = Mathf.Infinity;
		foreach (var i in infos)
		{
			if (info == i) continue;

			if (info.bDestroy) { continue; }

			if (null == i.NextLineTarget)
			{
				float dis = (i.screenPos - info.screenPos).magnitude;
				if (dis < distance && i.NextLineTarget == null) // 이미 선정된 초상화는 재지정하지 않는다
				{
					distance = dis;
					result = i;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Disables the clicked portrait's collider and calls its delegate with the character, e.g.
	/// SelectedSkillInteraction for interaction portraits.
	/// </summary>
	private void OnSelectPortrait(GameObject game_obj)
	{
		foreach (var i in this.portraits)
		{
			if (i.Value.portrait == game_obj)
			{
				var box_co = game_obj.GetComponentInChildren<BoxCollider>();
				if (null != box_co)
				{
					box_co.enabled = false;
				}

				if (i.Value.delegateFunc != null)
				{
					i.Value.delegateFunc(i.Value.target);
				}
			}
		}
	}

	/// <summary>
	/// Counts portraits that are not fading; UpdateSkillInteractionTargetPoint ends the interaction
	/// when this reaches zero.
	/// </summary>
	private int GetPortraitCount()
	{
		int count = 0;
		foreach (var i in this.portraits)
		{
			if (!i.Value.bDestroy)
			{
				count++;
			}
		}

		return count;
	}
	#endregion

	#region Skill Interaction
	public GameObject skillInteractionPullEffect;
	/// <summary>
	/// Real-time limits in seconds for each interaction kind, measured from
	/// SkillInteractionStartTime.
	/// </summary>
	protected float SkillInteractionCoolTime_Pull = 10f;
	protected float SkillInteractionCoolTime_Target_Point = 10f;
	protected float SkillInteractionCoolTime_Land_Point = 10f;
	protected float SkillInteractionCoolTime_Sliding = 10f;
	public GameObject LeaderSkill;
	public GameObject SkillCancelButton;
	float SkillInteractionStartTime;
	bool bSkillInteractionSlidingPressed = false;
	/// <summary>
	/// Skill awaiting a target. While it is non-null an interaction is active, which hides the HUD
	/// and keeps HP bars visible; every end or cancel path resets it to null.
	/// </summary>
	Skill CurrentSkillInteractionObject = null;
	List<GameObject> skillSelectionObjects = new List<GameObject>();
	List<GameObject> skillTargets = new List<GameObject>();
	public GameObject DefaultSkillLandMarker;
	public GameObject linkTexture;
	bool bSkillInteractionPointPressed = false;
	GameObject skillLandMarker = null;
	bool bSkillInteractionPull = false;
	GameObject skillInteractionPull_Eff = null;
	public GameObject skillInteractionDestBG;
	public GameObject[] skillInterractionDestOtherBG;
	/// <summary>
	/// Renderer.materials returns per-renderer instances, so these lists hold the materials
	/// actually drawn. The colour list keeps each other-background material's original colour at
	/// the same index for restoring.
	/// </summary>
	List<Material> skillInteractionBGMaterials = new List<Material>();
	List<Material> skillInteractionOtherBGMaterials = new List<Material>();
	List<Color> skillInteractionOtherBGMaterialColors = new List<Color>();
	/// <summary>
	/// Blackout state machine: focus-in ramps the darkness up, wait holds it, and focus-out ramps
	/// it down. fLastFactor is the current strength from 0 to 1, and LastCurrentPosition is the
	/// ground-level centre sent to the shader.
	/// </summary>
	bool bSkillBGMtlUpdate = false;
	float SkillBGMtlStartRealTime;
	bool bSkillInteractionUpdateMode = false;
	bool bFocusInTiming = false;
	bool bWaitTiming = false;
	bool bFocusOutTiming = false;
	float fLastFactor;
	Vector3 LastCurrentPosition = Vector3.zero;
	Vector3 LastCurrentForward = Vector3.forward;

	public Skill CurrentSkillObject { get { return CurrentSkillInteractionObject; } }

	/// <summary>
	/// Collects the destination background's materials and the materials of the other backgrounds,
	/// with their original colours, plus every MeshRenderer on the Background layer not already in
	/// the first list. FindObjectsOfType returns only active objects, so meshes enabled later are
	/// not dimmed. Called from InitCharacters.
	/// </summary>
	private void InitSkillInteraction()
	{
		if (skillInteractionBGMaterials != null && skillInteractionDestBG != null)
		{
			skillInteractionBGMaterials.Clear();
			MeshRenderer destRenderer = skillInteractionDestBG.GetComponent<MeshRenderer>();
			if (destRenderer != null)
			{
				foreach (var mat in destRenderer.materials)
				{
					skillInteractionBGMaterials.Add(mat);
				}
			}
		}

		if (skillInteractionOtherBGMaterials != null && skillInterractionDestOtherBG != null)
		{
			skillInteractionOtherBGMaterials.Clear();
			skillInteractionOtherBGMaterialColors.Clear();

			foreach (var bg in skillInterractionDestOtherBG)
			{
				if (bg == null || bg.renderer == null)
					continue;

				foreach (var mat in bg.renderer.materials)
				{
					skillInteractionOtherBGMaterials.Add(mat);
					skillInteractionOtherBGMaterialColors.Add(mat.HasProperty("_Color") ? mat.color : Color.white);
				}
			}

			// 배경 레이어의 나머지 메쉬들도 어둡게 처리할 대상에 넣는다.
			MeshRenderer[] renderers = FindObjectsOfType<MeshRenderer>();
			if (renderers != null)
			{
				int bgLayer = LayerMask.NameToLayer("Background");
				for (int i = 0; i < renderers.Length; i++)
				{
					MeshRenderer mr = renderers[i];
					if (null == mr || mr.gameObject == skillInteractionDestBG)
						continue;

					if (mr.gameObject.layer != bgLayer)
						continue;

					foreach (var mat in mr.materials)
					{
						if (skillInteractionBGMaterials.Contains(mat))
							continue;

						skillInteractionOtherBGMaterials.Add(mat);
						skillInteractionOtherBGMaterialColors.Add(mat.HasProperty("_Color") ? mat.color : Color.white);
					}
				}
			}
		}
	}

	/// <summary>
	/// Ignored before initialization. The toggle is forced off when CAN_AUTO_B2XMODE is false, or
	/// in tower HARD, where a tooltip is also shown. Otherwise it marks the cached stage info as
	/// cleared and stores the toggle in the per-world _AutoSkill preference.
	/// </summary>
	public void OnClickedAutoSkill(UIToggle toggle)
	{
		if (!initializedAutoButton)
			return;

		if (battleScript != null && !battleScript.CAN_AUTO_B2XMODE)
		{
			toggle.value = false;
			return;
		}

		if (battleScript.BATTLE_INFO.world == WORLD_TYPE.EXAM && battleScript.BATTLE_INFO.difficult == DUNGEON_DIFFICULTY.HARD)
		{
			toggle.value = false;
			UtilFunctions.CreateTooltipBox(toggle.transform.position, Localization.Get("Text_TowerHard_LockedAutoMode"), false, false, 0, 1f, 5f);
			return;
		}

		var stage_info = UserDataManager.Instance().GetStageInfo(battleScript.BATTLE_INFO.world, battleScript.BATTLE_INFO.Act, battleScript.BATTLE_INFO.Stage, battleScript.BATTLE_INFO.difficult);
		string key = battleScript.BATTLE_INFO.world.ToString() + "_AutoSkill";

		// 자동 모드는 기본적으로 허용한다.
		if (stage_info != null)
			stage_info.clear = true;

		PlayerPrefsScript.SetInt(key, toggle.value ? 1 : 0);
	}

	/// <summary>
	/// Same guards and storage as OnClickedAutoSkill, without the tower rule, for the per-world
	/// _SpeedMode preference.
	/// </summary>
	public void OnClickedSpeedMode(UIToggle toggle)
	{
		if (!initializedAutoButton)
			return;

		if (battleScript != null && !battleScript.CAN_AUTO_B2XMODE)
		{
			toggle.value = false;
			return;
		}

		var stage_info = UserDataManager.Instance().GetStageInfo(battleScript.BATTLE_INFO.world, battleScript.BATTLE_INFO.Act, battleScript.BATTLE_INFO.Stage, battleScript.BATTLE_INFO.difficult);
		string key = battleScript.BATTLE_INFO.world.ToString() + "_SpeedMode";

		// 가속 모드는 기본적으로 허용한다.
		if (stage_info != null)
			stage_info.clear = true;

		PlayerPrefsScript.SetInt(key, toggle.value ? 1 : 0);
	}

	/// <summary>
	/// Outside play the toggle snaps back to the stored freecam value instead of saving a new one.
	/// </summary>
	public void OnClickedFreeCamera(UIToggle toggle)
	{
		if (battleScript != null && battleScript.IsPlaying)
		{
			PlayerPrefsScript.SetInt("freecam", toggle.value ? 1 : 0);
		}
		else
		{
			toggle.value = PlayerPrefsScript.GetInt("freecam", 0) == 1;
		}
	}

	/// <summary>
	/// Ignored while another interaction is active. For a skill that is not yet playing:
	/// interaction type None ends at once and sends an empty selection. Other types slow time
	/// through SetSlomo, spawn portraits and highlights, put the camera into interaction mode and
	/// show the description. For a skill already playing only update mode is set, which
	/// UpdateSkillInteraction cancels when another hero is picked.
	/// </summary>
	public void SetSkillInteraction(Skill skillComponent)
	{
		if (CurrentSkillInteractionObject != null)
			return;

		CurrentSkillInteractionObject = skillComponent;

		if (!CurrentSkillInteractionObject.IsPlaying)
		{
			skillSelectionObjects.Clear();
			skillTargets.Clear();

			if (skillComponent.Interaction != Skill.InteractionType.None)
			{
				battleScript.SetSlomo(0.05f, 10f);
				SkillInteractionStartTime = Time.realtimeSinceStartup;

				GameObject[] targets = SpawnSkillInteractionUI();
				SetChoiceMaterial(true, targets);

				Camera.main.SendMessage("StartInteractionMode");
				if (SkillCancelButton)
				{
					SkillCancelButton.SetActive(true);
				}

				ShowSkillDesc(skillComponent);
				bSkillInteractionUpdateMode = false;
			}
			else
			{
				EndSkillInteraction();
			}
		}
		else
		{
			bSkillInteractionUpdateMode = true;
		}
	}

	/// <summary>
	/// For Character interactions, records the choice, marks its portrait selected, then ends the
	/// interaction. EndSkillInteraction's SetAllDestroyPortraits sets bDestroyAtEndFade back to
	/// true while bSelected stays true, so the chosen portrait grows while fading and is then
	/// removed.
	/// </summary>
	private void SelectedSkillInteraction(GameObject obj)
	{
		if (CurrentSkillInteractionObject != null && CurrentSkillInteractionObject.Interaction == Skill.InteractionType.Character)
		{
			skillSelectionObjects.Add(obj);
			SetDestroyPortrait(obj, true, false);
			EndSkillInteraction();
		}
	}

	/// <summary>
	/// Candidate targets are monsters for Enemy skills, players otherwise, and both for All.
	/// Character interactions get a clickable portrait on every candidate that is alive, not stoned
	/// and visible. Returns null when skillDragTarget is unset, which sends SetChoiceMaterial down
	/// its no-list branch.
	/// </summary>
	private GameObject[] SpawnSkillInteractionUI()
	{
		if (skillDragTarget == null)
			return null;

		bool bEnemyTarget = CurrentSkillInteractionObject.Target == Skill.TargetType.Enemy;
		GameObject[] targets = UtilFunctions.GetPlayers(bEnemyTarget ? "Monster" : "Player");

		if (CurrentSkillInteractionObject.Target == Skill.TargetType.All)
		{
			GameObject[] monsters = UtilFunctions.GetPlayers("Monster");
			GameObject[] all = new GameObject[targets.Length + monsters.Length];
			targets.CopyTo(all, 0);
			monsters.CopyTo(all, targets.Length);
			targets = all;
		}

		skillSelectionObjects.Clear();
		SpawnSkillRange();

		if (CurrentSkillInteractionObject.Interaction == Skill.InteractionType.Character)
		{
			foreach (var target in targets)
			{
				PlayerController pc = target.GetComponent<PlayerController>();
				if (pc == null)
					continue;

				if (pc.IsDead || pc.IsStone || pc.IsInvisible)
					continue;

				SpawnPortrait(target, true, SelectedSkillInteraction);
			}
		}

		return targets;
	}

	/// <summary>
	/// Starts the focus-in phase centred on the skill's ground position even when a blackout is
	/// already running, whereas StartBlackout leaves a running one alone.
	/// </summary>
	private void SpawnSkillRange()
	{
		bSkillBGMtlUpdate = true;
		SkillBGMtlStartRealTime = Time.realtimeSinceStartup;
		bFocusInTiming = true;
		bWaitTiming = false;
		bFocusOutTiming = false;
		fLastFactor = 0f;

		LastCurrentPosition = CurrentSkillInteractionObject.transform.position;
		LastCurrentForward = CurrentSkillInteractionObject.transform.forward;
		LastCurrentPosition.y = 0f;
		LastCurrentForward.y = 0f;
	}

	public void StartBlackout(Skill focusSkillObject)
	{
		if (!bSkillBGMtlUpdate)
		{
			bSkillBGMtlUpdate = true;
			SkillBGMtlStartRealTime = Time.realtimeSinceStartup;
			bFocusInTiming = true;
			bWaitTiming = false;
			bFocusOutTiming = false;
			fLastFactor = 0f;

			LastCurrentPosition = focusSkillObject.transform.position;
			LastCurrentForward = focusSkillObject.transform.forward;
			LastCurrentPosition.y = 0f;
			LastCurrentForward.y = 0f;
		}
	}

	/// <summary>
	/// Resets the destination shader parameters, restores the original colours and starts the
	/// 0.1-second focus-out.
	/// </summary>
	public void EndBlackout(Skill focusSkillObject)
	{
		foreach (var mat in skillInteractionBGMaterials)
		{
			mat.SetFloat("_RADIUS", 20f);
			mat.SetVector("_CenterPosition", new Vector3(0f, 0f, 0f));
			mat.SetFloat("_CenterAlpha", 1f);
		}

		for (int i = 0; i < skillInteractionOtherBGMaterials.Count && i < skillInteractionOtherBGMaterialColors.Count; i++)
		{
			Material mat = skillInteractionOtherBGMaterials[i];
			Color original = skillInteractionOtherBGMaterialColors[i];
			if (mat.HasProperty("_Color"))
			{
				mat.color = original;
			}
		}

		bFocusInTiming = false;
		bWaitTiming = false;
		bFocusOutTiming = true;
		SkillBGMtlStartRealTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Focus-in eases the factor up over 0.5 seconds with a sine and after 1 second moves to wait,
	/// which lasts 2 seconds. The factor then holds until focus-out eases it down over 0.1 seconds
	/// with a cosine, which also stops the updates. Darkness is 1 - 0.7 * factor: 0.25 seconds into
	/// focus-in the factor is sin(pi/4), about 0.71, giving darkness about 0.5 and _CenterAlpha
	/// about 0.94. Colour alpha keeps its original value.
	/// </summary>
	private void UpdateSkillRange()
	{
		if (!bSkillBGMtlUpdate)
			return;

		if (bFocusInTiming)
		{
			fLastFactor = Mathf.Min(1f, (Time.realtimeSinceStartup - SkillBGMtlStartRealTime) * 2f);
			fLastFactor = Mathf.Sin(fLastFactor * Mathf.PI * 0.5f);
			if (Time.realtimeSinceStartup - SkillBGMtlStartRealTime >= 1f)
			{
				bFocusInTiming = false;
				bWaitTiming = true;
				SkillBGMtlStartRealTime = Time.realtimeSinceStartup;
			}
		}
		else if (bWaitTiming)
		{
			if (Time.realtimeSinceStartup - SkillBGMtlStartRealTime >= 2f)
			{
				bWaitTiming = false;
				SkillBGMtlStartRealTime = Time.realtimeSinceStartup;
			}
		}
		else if (bFocusOutTiming)
		{
			fLastFactor = Mathf.Min(1f, (Time.realtimeSinceStartup - SkillBGMtlStartRealTime) / 0.1f);
			fLastFactor = Mathf.Cos(fLastFactor * Mathf.PI * 0.5f);
			if (Time.realtimeSinceStartup - SkillBGMtlStartRealTime >= 0.1f)
			{
				bSkillBGMtlUpdate = false;
			}
		}

		float darkness = 1f - 0.7f * fLastFactor;

		foreach (var mat in skillInteractionBGMaterials)
		{
			mat.SetFloat("_RADIUS", 1f);
			mat.SetVector("_CenterPosition", LastCurrentPosition);
			mat.SetFloat("_CenterAlpha", 2f - fLastFactor * 1.5f);
		}

		for (int i = 0; i < skillInteractionOtherBGMaterials.Count && i < skillInteractionOtherBGMaterialColors.Count; i++)
		{
			Material mat = skillInteractionOtherBGMaterials[i];
			Color original = skillInteractionOtherBGMaterialColors[i];
			if (mat.HasProperty("_Color"))
			{
				Color color = original * darkness;
				color.a = original.a;
				mat.color = color;
			}
		}
	}

	/// <summary>
	/// For UseCinematicSlomo skills the immediate reset in EndBlackout is skipped, but focus-out
	/// still runs. Every call hides the cancel button.
	/// </summary>
	private void EndSkillRange()
	{
		if (CurrentSkillObject == null || !CurrentSkillObject.UseCinematicSlomo)
		{
			EndBlackout(CurrentSkillObject);
		}

		if (SkillCancelButton)
		{
			SkillCancelButton.SetActive(false);
		}

		bFocusInTiming = false;
		bWaitTiming = false;
		bFocusOutTiming = true;
		SkillBGMtlStartRealTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Ends a Character interaction after 10 real seconds, unless the owner is under tutorial
	/// control with skills allowed. It ends at once when no non-fading portrait remains.
	/// </summary>
	private void UpdateSkillInteractionTargetPoint()
	{
		bool bTimeout = SkillInteractionStartTime + SkillInteractionCoolTime_Target_Point < Time.realtimeSinceStartup;

		// 튜토리얼에서 스킬을 허용한 경우에는 시간 제한을 두지 않는다.
		if (CurrentSkillObject.Owner.bTutorialControl && CurrentSkillObject.Owner.bTutorialAllowSkill)
		{
			bTimeout = false;
		}

		bTimeout |= GetPortraitCount() == 0;

		if (bTimeout)
		{
			EndSkillInteraction();
		}
	}

	/// <summary>
	/// Tears down without passing any selection to the skill. It removes the pull effect, fades the
	/// portraits, restores time, leaves line mode, ends the blackout and highlighting, hides the
	/// description and leaves camera interaction mode.
	/// </summary>
	public void CancelSkillInteraction()
	{
		if (skillInteractionPull_Eff)
		{
			Destroy(skillInteractionPull_Eff);
			skillInteractionPull_Eff = null;
		}
		bSkillInteractionPull = false;

		SetAllDestroyPortraits();
		battleScript.SetSlomo(1f, 0.1f, true);
		CurrentSkillInteractionObject = null;
		portrait_line_mode = false;
		EndSkillRange();
		SetChoiceMaterial(false);
		HideSkillDesc();
		Camera.main.SendMessage("EndInteractionMode");
	}

	/// <summary>
	/// Requires an active interaction. The gathered selections, possibly none, are handed to the
	/// skill before the reference is cleared; then the same teardown as a cancel runs, except that
	/// the description stays.
	/// </summary>
	private void EndSkillInteraction()
	{
		SetAllDestroyPortraits();
		CurrentSkillInteractionObject.SelectedSkillInteraction(skillSelectionObjects.ToArray());
		battleScript.SetSlomo(1f, 0.1f, true);
		CurrentSkillInteractionObject = null;
		portrait_line_mode = false;
		EndSkillRange();
		SetChoiceMaterial(false);
		Camera.main.SendMessage("EndInteractionMode");
	}

	/// <summary>
	/// A press arms the slide. A release after that, or the 10-second timeout, clears the
	/// interaction, restores time and highlighting, and leaves camera interaction mode.
	/// </summary>
	private void UpdateSkillInteractionSliding()
	{
		bool bTimeout = SkillInteractionStartTime + SkillInteractionCoolTime_Sliding < Time.realtimeSinceStartup;

		if (Input.GetMouseButton(0) && !bSkillInteractionSlidingPressed)
		{
			bSkillInteractionSlidingPressed = true;
		}
		else if (!Input.GetMouseButton(0) || bTimeout)
		{
			if (bSkillInteractionSlidingPressed || bTimeout)
			{
				bSkillInteractionSlidingPressed = false;

				CurrentSkillInteractionObject = null;
				battleScript.SetSlomo(1f, 0.1f, true);
				SetChoiceMaterial(false);
				Camera.main.SendMessage("EndInteractionMode");
			}
		}
	}

	/// <summary>
	/// Spawns the default land marker 3 units ahead of the skill on the ground, sized to the
	/// skill's range. The first pressed frame arms it, and later frames move it to where the
	/// pointer ray meets the ground plane, clamped by GroundSize. The else branch parses as
	/// (released and armed) or timeout, and tears everything down.
	/// </summary>
	private void UpdateSkillInteractionPoint()
	{
		bool bTimeout = SkillInteractionStartTime + SkillInteractionCoolTime_Land_Point < Time.realtimeSinceStartup;

		GameObject landMarkerPrefab = DefaultSkillLandMarker;
		if (landMarkerPrefab != null && skillLandMarker == null)
		{
			skillLandMarker = Instantiate(landMarkerPrefab) as GameObject;
			skillLandMarker.transform.localScale = landMarkerPrefab.transform.localScale;
			skillLandMarker.transform.localRotation = landMarkerPrefab.transform.localRotation;

			Vector3 startPos = CurrentSkillInteractionObject.transform.position + CurrentSkillInteractionObject.transform.forward * 3f;
			startPos.y = 0f;
			skillLandMarker.transform.position = startPos;
			skillLandMarker.SendMessage("SetSize", CurrentSkillInteractionObject.Range, SendMessageOptions.DontRequireReceiver);
		}

		if (Input.GetMouseButton(0) && !bTimeout)
		{
			Vector3 hitPos;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			bool bHit = UtilFunctions.LinePlaneIntersection(out hitPos, ray.origin, ray.direction, Vector3.up, Vector3.zero);
			if (bHit && skillLandMarker)
			{
				if (!bSkillInteractionPointPressed)
				{
					bSkillInteractionPointPressed = true;
				}
				else
				{
					skillLandMarker.transform.position = UtilFunctions.LimitRange(battleScript.GroundSize, Vector3.zero, hitPos);
				}
			}
		}
		else if (!Input.GetMouseButton(0) && bSkillInteractionPointPressed || bTimeout)
		{
			CurrentSkillInteractionObject = null;
			battleScript.SetSlomo(1f, 0.1f, true);
			bSkillInteractionPointPressed = false;

			if (skillLandMarker != null)
			{
				Destroy(skillLandMarker);
				skillLandMarker = null;
			}

			Camera.main.SendMessage("EndInteractionMode");
			EndSkillRange();
			SetChoiceMaterial(false);
		}
	}

	/// <summary>
	/// Needs the pointer ray to hit the ground plane. Creates the pull effect once at the skill. On
	/// held frames after the first, it pulls from the skill toward a point 5 units along the
	/// direction from the owner's land position to the pointer, and it copies the effect's
	/// TargetDirection into LastCurrentForward.
	/// </summary>
	private void UpdateSkillInteractionPull()
	{
		Vector3 hitPos = Vector3.zero;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		if (!UtilFunctions.LinePlaneIntersection(out hitPos, ray.origin, ray.direction, Vector3.up, Vector3.zero))
			return;

		SkillInteractionPull pull = null;
		if (skillInteractionPull_Eff == null && skillInteractionPullEffect != null)
		{
			skillInteractionPull_Eff = Instantiate(skillInteractionPullEffect) as GameObject;
			skillInteractionPull_Eff.transform.position = CurrentSkillInteractionObject.transform.position;
			pull = skillInteractionPull_Eff.GetComponent<SkillInteractionPull>();
			if (pull != null)
			{
				pull.StartInteraction(CurrentSkillInteractionObject.gameObject);
			}
		}
		else
		{
			pull = skillInteractionPull_Eff.GetComponent<SkillInteractionPull>();
			skillInteractionPull_Eff.transform.position = CurrentSkillInteractionObject.transform.position;
		}

		if (Input.GetMouseButton(0))
		{
			if (!bSkillInteractionPull)
			{
				bSkillInteractionPull = true;
			}
			else
			{
				Vector3 dir = (hitPos - CurrentSkillInteractionObject.GetComponent<PlayerController>().LandPosition).normalized;
				Vector3 start = CurrentSkillInteractionObject.transform.position;
				Vector3 end = CurrentSkillInteractionObject.transform.position + dir * 5f;
				if (pull != null)
				{
					pull.Pull(start, end);
				}
			}
		}

		if (pull != null)
		{
			LastCurrentForward = pull.TargetDirection;
		}
	}

	/// <summary>
	/// Returns whether an interaction is active, which makes Update hide the HUD and skip picking.
	/// Picking a different hero drops an interaction that is in update mode. Character interactions
	/// also check their timeout, and an interaction that ends on that frame still returns true.
	/// </summary>
	private bool UpdateSkillInteraction()
	{
		List<int> pcIndices = GetSelectedControllers();
		if (pcIndices.Count == 1)
		{
			GameObject selected = characters[pcIndices[0]];
			if (selected)
			{
				PlayerController pc = selected.GetComponent<PlayerController>();
				// 다른 캐릭터를 선택하면 진행 중이던 스킬 인터랙션을 해제한다.
				if (bSkillInteractionUpdateMode && CurrentSkillInteractionObject != null && pc != CurrentSkillInteractionObject.Owner)
				{
					CurrentSkillInteractionObject = null;
					if (skillInteractionPull_Eff)
					{
						Destroy(skillInteractionPull_Eff);
						skillInteractionPull_Eff = null;
					}
					bSkillInteractionPull = false;
					bSkillInteractionUpdateMode = false;
				}
			}
		}

		bool bInteraction = false;
		if (CurrentSkillInteractionObject != null)
		{
			if (CurrentSkillInteractionObject.Interaction == Skill.InteractionType.Character)
			{
				UpdateSkillInteractionTargetPoint();
			}
			bInteraction = true;
		}
		return bInteraction;
	}
	#endregion
}
