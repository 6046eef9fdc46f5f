using UnityEngine;

/// <summary>
/// 애니메이션 커브로 지정한 값에 의한 위치 이동 애니메이션을 처리하기 위한 클래스 
/// </summary>
[AddComponentMenu("ZalneVan/Animation/Transform Curve Animation")]
public class TransformCurveAnimation : MonoBehaviour {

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

	public enum DISABLE_TYPE {
		NONE,			// 자동으로 꺼지지 않음
		ONLY_TARGET,	// 적용한 타겟만 꺼짐
		ONLY_SELF,		// 이 스크립트가 붙어있는 오브젝트만 꺼짐
		SELF_AND_TARGET,// 스크립트, 타겟 둘다 꺼짐
	}

	// 대상 오브젝트
	public GameObject target;

	// 애니메이션 종류
	public ANIMATION_TYPE animationType;

	// 재생 방식
	public PLAY_STYLE playStyle;

	// 애니메이션 시작 딜레이
	public float startDelay;

	// timeScale 에 영향을 받는가?
	public bool ignoreTimeScale;
	// 애니메이션 종료 후 오브젝트/스크립트 비활성화 여부
	public DISABLE_TYPE isAutoDisable;
	// 애니메이션 시작 지점
	public Vector3 from = Vector3.zero;

	// 애니메이션 끝 지점
	public Vector3 to = Vector3.zero;

	// 애니메이션 커브
	public AnimationCurve animationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

	// 애니메이션 시간
	public float duration = 1.0f;

	// 플레이 여부
	private bool isPlaying = false;

	// 시작 시간
	private float startTime;

	// 활성화 되었을 때 플레이 여부
	public bool isPlayOnAwake = true;

	/// <summary>
	/// The curve's value at 0 is applied at once, so the target holds its start pose through
	/// startDelay.
	/// </summary>
	private void Play() {

		// 시작 시간 셋
		startTime = (ignoreTimeScale) ? (RealTime.time) : (Time.time);

		// 플레이 중으로 전환
		isPlaying = true;

		// 시작 지점으로 변경
		float newValue = animationCurve.Evaluate(0.0f);
		// A curve value c mixes the ends as from*(1-c)+to*c. From (0,0,0) to (10,0,0) with c 0.25
		// gives (2.5,0,0); values outside 0..1 overshoot.
		SetValue(from * (1.0f - newValue) + to * newValue);
	}

	private void OnEnable() {

		// The target falls back to this object before Play runs. With isPlayOnAwake set, every
		// re-enable replays from the start.
		if (target == null) {
			target = gameObject;
		}

		if (isPlayOnAwake) {
			Play();
		}
	}

	// Use this for initialization
	void Start () {
	
	}

	private void SetValue(Vector3 n) {

		switch (animationType) {

		case ANIMATION_TYPE.ROTATION:
			// For ROTATION the vector is read as local Euler angles in degrees.
			target.transform.localRotation = Quaternion.Euler(n);
			break;

		case ANIMATION_TYPE.LOCAL_POSITION:
			target.transform.localPosition = n;
			break;

		case ANIMATION_TYPE.WORLD_POSITION:
			target.transform.position = n;
			break;

		case ANIMATION_TYPE.SCALE:
			target.transform.localScale = n;
			break;
		}
	}

	// Update is called once per frame
	void Update () {

		// 재생중이면 프로세스 진행
		if (isPlaying == false) {
			return;
		}
		
		// 기준 시간
		float now  = (ignoreTimeScale) ? (RealTime.time) : (Time.time);

		// 경과 시간 = 기준시간 - 시작 시간 - 딜레이
		float sub = now - startTime - startDelay;

		// Nothing moves during the delay; the start pose set by Play holds. The start and current
		// times come from the same clock, chosen by ignoreTimeScale.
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
				SetValue(from * (1.0f - newValue) + to * newValue);

				// 애니메이션이 종료된 시점에 오브젝트를 비활성화 해야 한다면
				switch (isAutoDisable) {

				// 비활성화 하지 않음
				case DISABLE_TYPE.NONE:
					break;
					
				// 타겟만 비활성화
				case DISABLE_TYPE.ONLY_TARGET:
					target.SetActive(false);
					break;

				// 자기 자신만 비활성화
				case DISABLE_TYPE.ONLY_SELF:
					// ONLY_SELF and SELF_AND_TARGET disable this object, which also stops its
					// Update.
					gameObject.SetActive(false);
					break;

				// 타겟 & 자기 모두 비활성화
				case DISABLE_TYPE.SELF_AND_TARGET:
					gameObject.SetActive(false);
					target.SetActive(false);
					break;
				}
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
		// Progress is the time elapsed after the delay divided by duration. Example: 0.5s into a
		// 2s run reads the curve at 0.25.
		SetValue(from * (1 - lerp) + to * lerp);
	}
}
