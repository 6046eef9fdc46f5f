using UnityEngine;

/// <summary>
/// 오브젝트를 흔들어 주기 위한 스크립트
/// </summary>
public class ObjectShake : MonoBehaviour {

	//-----------------------------------------------------------------------------------------------------
	//
	// members

	/// <summary>
	/// 시작 시간
	/// </summary>
	protected float startTime;

	/// <summary>
	/// x 흔들기 여부
	/// </summary>
	public bool enableX = true;

	
	/// <summary>
	/// y 흔들기 여부
	/// </summary>
	public bool enableY = true;

	/// <summary>
	/// z 흔들기 여부
	/// </summary>
	public bool enableZ = false;

	/// <summary>
	/// 로컬 셋팅 해 줄 것인가
	/// </summary>
	public bool isLocal = false;

	/// <summary>
	/// 시작할 딜레이
	/// </summary>
	private float startDelay = 0.0f;

	/// <summary>
	/// 흔들릴 시간
	/// </summary>
	private float durationTime;

	/// <summary>
	/// 진동의 강도. 
	/// </summary>
	private float intensity;

	/// <summary>
	/// 흔들릴 때의 방향과 진동 수
	/// </summary>
	private Vector3 dirAndJitter = Vector3.one;

	/// <summary>
	/// 원본 위치
	/// </summary>
	private Vector3 originalPosition = Vector3.zero;

	/// <summary>
	/// 흔들리고 있는가?
	/// </summary>
	private bool bOnShaked = false;

	//
	// members
	//
	//-----------------------------------------------------------------------------------------------------

	//-----------------------------------------------------------------------------------------------------
	//
	// methods

	/// <summary>
	/// 리셋 함수
	/// </summary>
	public void Reset() {
		bOnShaked = false;
		startTime = Time.time;
	}

	// activefalse 시 ready 상태로 전환.
	private void OnEanble() {
		Reset();
	}

	/// <summary>
	/// 애니매이션의 특정 키프레임에 사용하기 위해 추가한 함수
	/// 
	/// 예를기억하는방법
	/// 0,3 : intensity = 0, duration = 3
	/// </summary>
	/// <param name="intensity_times">진동의 강도(intensity) + 시간(duration)</param>
	public void OnObjectShake(string intensity_times) {
		// Expects "intensity,duration": "0.2,0.35" gives intensity 0.2 over 0.35 seconds. A string
		// with no comma fails on splits[1].
		string[] splits = intensity_times.Split(',');
		Shake(Vector3.one, float.Parse(splits[0]), float.Parse(splits[1]));
	}

	// 흔들기 시작
	public void Shake(Vector3 inDirAndJitter, float inIntensity, float inDurationTime) {
		// A running shake is folded into the new one. Its intensity is scaled by the share of time
		// left and its duration is cut to the time left. Example: intensity 1 over 2s, hit again
		// after 0.5s, leaves 0.75 over 1.5s.
		if (bOnShaked == true) {

			// 기존 인텐시티에 남아있는 시간당 인텐시티를 이어서 계산, 
			// 결과보정. 결과를 변수에 저장. 이전까지 계산된 것까지는 한번에 
			// 치고 나머지만 기존 한 프레임 변화율로 잡아 fps drop에 영향을 최소화.

			float result = 1.0f - ((Time.time - this.startTime) / durationTime);
			this.intensity *= result;

			this.durationTime = this.durationTime - (Time.time - this.startTime);
		} else {
			this.intensity = 0.0f;
		}

		// 강했던 애의 durationtime 이 남아있기 때문에 세게 때리면 
		// 천천히 end로 지수적 간소 형테 => start의 값이 무거지면 
		// padding 값을 늘려줌. intensity로 padding 양을 조정해줌

		if (this.intensity < inIntensity) {
			this.durationTime = inDurationTime;
		}

		this.intensity += inIntensity;
		this.startTime = Time.time;
		this.dirAndJitter = inDirAndJitter;

		// The rest position is taken only at the start of a fresh shake, so a hit during a shake
		// does not record a position that is already displaced.
		if (bOnShaked == false) {
			if (isLocal)
				originalPosition = transform.localPosition;
			else
				originalPosition = transform.position;
		}

		bOnShaked = true;
	}

	private void Start () {
		
	}

	// 진동
	private void Update () {

		// percent falls from 1 at the hit to 0 at durationTime. startDelay stays 0 here, so the
		// else branch runs once the duration has passed.
		if (bOnShaked == true) {

			//진동의 강도는 매 프레임마다 답어짐.
			//time 클래스 실시간 추적을 통해서 진행시간에 따라 강도가 달라짐.
			float percent = 1.0f - ((Time.time - startTime) / durationTime);

			// padding 값 만큼 지연. 즉 -padding, -padding + time 동안은 
			// 중심점 stay
			if (percent >= startDelay) {
				percent -= startDelay;

				Vector3 dir = Vector3.zero;
				if (enableX)
					dir.x = Random.Range(-1f, 1f);
				if (enableY)
					dir.y = Random.Range(-1f, 1f);
				if (enableZ)
					dir.z = Random.Range(-1f, 1f);

				// Each enabled axis gets its own random value in [-1, 1] every frame, scaled per
				// axis by dirAndJitter and then by the fading intensity.
				dir = Vector3.Scale(dir, dirAndJitter);
				dir = dir * percent * intensity;

				if (isLocal == false)
					transform.position = originalPosition + dir;
				else
					transform.localPosition = originalPosition + dir;

			} else { // 강도 종료 후 원래 위치로 환원
				// When time runs out, the object snaps back to the captured position and stays
				// still until the next Shake.
				bOnShaked = false;
				if (isLocal == false)
					transform.position = originalPosition;
				else
					transform.localPosition = originalPosition;
			}
		}	
	}
	
	//
	// methods
	//
	//-----------------------------------------------------------------------------------------------------
}
