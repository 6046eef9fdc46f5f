using UnityEngine;

/// <summary>
/// 애니메이션 커브로 지정한 값에 의한 위치 이동 애니메이션을 처리하기 위한 클래스
/// 다수의 타겟을 가질 수 있음
/// </summary>
[AddComponentMenu("ZalneVan/Animation/Transform Curve Animation To Group")]
public class TransformCurveAnimationToGroup : MonoBehaviour {

	public enum ANIMATION_TYPE {
		LOCAL_POSITION,
		WORLD_POSITION,
		ROTATION,
		SCALE,
	}

	public enum PLAY_STYLE {
		ONCE,
		LOOP,
		PINGPONG,
	}

	/// <summary>
	/// Each element keeps its own clock, curve and targets, so the groups run independently of each
	/// other.
	/// </summary>
	[System.Serializable]
	public class GroupElement {

		/// <summary>
		/// 이 항목의 갭 식별용 이름
		/// </summary>
		public string name;

		/// <summary>
		/// 애니메이션 종류
		/// </summary>
		public ANIMATION_TYPE animationType;

		/// <summary>
		/// 재생 방식
		/// </summary>
		public PLAY_STYLE playStyle;

		/// <summary>
		/// 대상 오브젝트 들
		/// </summary>
		public GameObject[] targets;

		/// <summary>
		/// 애니메이션 시작 지점
		/// </summary>
		public Vector3 from = Vector3.zero;

		/// <summary>
		/// 애니메이션 끝 지점
		/// </summary>
		public Vector3 to = Vector3.zero;

		/// <summary>
		/// 시작 딜레이
		/// </summary>
		public float startDelay;

		/// <summary>
		/// timeScale 에 영향을 받는가?
		/// </summary>
		public bool ignoreTimeScale;

		/// <summary>
		/// 애니메이션 커브
		/// </summary>
		public AnimationCurve animationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

		/// <summary>
		/// 애니메이션 시간
		/// </summary>
		public float duration = 1.0f;
		
		/// <summary>
		/// 플레이 여부
		/// </summary>
		private bool isPlaying = false;

		/// <summary>
		/// 시작 시간
		/// </summary>
		private float startTime;

		/// <summary>
		/// 활성화 되었을 때 플레이 여부
		/// </summary>
		public bool isPlayOnAwake = true;
		
		/// <summary>
		/// Timing matches TransformCurveAnimation: the start pose is held through startDelay, then
		/// the curve is read at elapsed/duration.
		/// </summary>
		public void Update() {

			// 재생중이면 프로세스 진행
			if (isPlaying == false) {
				return;
			}
			
			// 기준 시간
			float now  = (ignoreTimeScale) ? (RealTime.time) : (Time.time);

			// 경과 시간 = 기준시간 - 시작 시간 - 딜레이
			float sub = now - startTime - startDelay;

			if (sub < 0.0f) {
				return;
			}

			// 재생 시간이 흘렀을 때
			if (duration <= sub) {

				// 플레이 타입 체크
				switch (playStyle) {

					// 종료 처리
				case PLAY_STYLE.ONCE:
					// 재생을 중지
					isPlaying = false;
					
					// 마지막 지점으로 바꿈
					float newValue = animationCurve.Evaluate(1.0f);
					// ONCE stops playback here; the group version has no auto-disable step.
					SetValue(from * (1.0f - newValue) + to * newValue);
					break;
				
					// 루핑 처리
				case PLAY_STYLE.LOOP:
					sub %= duration;
					startTime = now + sub;
					break;

					// 핑퐁 처리
				case PLAY_STYLE.PINGPONG:
					sub = Mathf.PingPong(sub, duration);
					break;
				}
			}
			
			// 진행시간 / 재생시간 = 애니메이션 커브에 대한 진행률
			float lerp = animationCurve.Evaluate(sub / duration);
			SetValue(from * (1 - lerp) + to * lerp);
		}
		
		/// <summary>
		/// 애니메이션 플레이
		/// </summary>
		public void Play() {

			// 시작 시간 셋
			startTime = (ignoreTimeScale) ? (RealTime.time) : (Time.time);

			// 플레이 중으로 전환
			isPlaying = true;

			// 시작 지점으로 변경
			float newValue = animationCurve.Evaluate(0.0f);
			// The curve at 0 is applied immediately, so every target jumps to the start pose when
			// Play is called.
			SetValue(from * (1.0f - newValue) + to * newValue);
		}

		/// <summary>
		/// 적용 대상에 값 바꿈
		/// </summary>
		/// <param name="n"></param>
		public void SetValue(Vector3 n) {

			// All targets receive the same absolute value; for the position types that puts them
			// at one point.
			switch (animationType) {
			case TransformCurveAnimationToGroup.ANIMATION_TYPE.LOCAL_POSITION:
				foreach (GameObject go in targets) {
					go.transform.localPosition = n;
				}
				break;

			case TransformCurveAnimationToGroup.ANIMATION_TYPE.WORLD_POSITION:
				foreach (GameObject go in targets) {
					go.transform.position = n;
				}
				break;

			case TransformCurveAnimationToGroup.ANIMATION_TYPE.ROTATION:
				foreach (GameObject go in targets) {
					go.transform.localRotation = Quaternion.Euler(n);
				}
				break;

			case TransformCurveAnimationToGroup.ANIMATION_TYPE.SCALE:
				foreach (GameObject go in targets) {
					go.transform.localScale = n;
				}
				break;
			}
		}
	}

	/// <summary>
	/// 그룹
	/// </summary>
	public GroupElement[] group;
	
	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {

		// 그룹 내 처리
		foreach (GroupElement ele in group) {
			ele.Update();
		}
	}

	/// <summary>
	/// 그룹의 이름으로 인덱스를 반환
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public int GetIndex(string name) {
		for (int i = 0; i < group.Length; ++i) {
			// The first element with a matching name wins; -1 is returned when none matches.
			if (name == group[i].name) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// 해당 이름의 그룹을 플레이,
	/// 해당 그룹이 없으면 무시
	/// </summary>
	/// <param name="name">플레이할 그룹의 이름</param>
	public void Play(string name) {
		// An unknown name yields -1, which Play(int) turns away.
		Play(GetIndex(name));
	}

	/// <summary>
	/// 인덱스로 그룹을 플레이
	/// </summary>
	/// <param name="idx"></param>
	public void Play(int idx) {

		// 허용하지 않는 인덱스일 경우 무시
		if (idx < 0) {
			return;
		}
		// Indices past the end are ignored too, so any int may be passed.
		if (group.Length <= idx) {
			return;
		}

		group[idx].Play();
	}

	/// <summary>
	/// 해당 클래스가 활성화 될 때
	/// </summary>
	private void OnEnable() {

		// 그룹 내 처리
		foreach (GroupElement ele in group) {
			// Every element with isPlayOnAwake restarts from its start pose each time this
			// component is enabled.
			if (ele.isPlayOnAwake) {
				ele.Play();
			}
		}
	}
}
