using UnityEngine;

/// <summary>
/// 오브젝트를 흔들어 주기 위한 스크립트
/// 여러 개의 타겟을 동시에 제어
/// 흔들림 강도가 커브에 따라 변화됨.
/// </summary>
public class ObjectShakeAdvanced : MonoBehaviour {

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
	/// 시작할 딜레이
	/// </summary>
	public float startDelay = 0.0f;

	/// <summary>
	/// 흔들릴 시간
	/// </summary>
	public float durationTime;

	/// <summary>
	/// 진동의 강도. 
	/// </summary>
	public float intensity;

	/// <summary>
	/// 흔들릴 때의 방향과 진동 수
	/// </summary>
	private Vector3 dirAndJitter = Vector3.one;

	/// <summary>
	/// 에이웨이크시 추가적 작동
	/// </summary>
	public bool isAwakePlay = true;

	/// <summary>
	/// 타겟 복수 형태로 변경
	/// </summary>
	public GameObject[] targetObjects;
	
	/// <summary>
	/// 원본 위치
	/// </summary>
	private Vector3[] originalLocalPositions;
	
	/// <summary>
	/// 흔들리고 있는가?
	/// </summary>
	private bool bOnShaked = false;

	/// <summary>
	/// 흔들림 강도 보정커브
	/// </summary>
	public AnimationCurve intensityCurve = new AnimationCurve();
	
	//
	// members
	//
	//-----------------------------------------------------------------------------------------------------
	private void OnAwake(){
		
		// 원본 복사
		if(targetObjects.Length == originalLocalPositions.Length){
			for(int i=0; i<targetObjects.Length; i++){
				if(targetObjects[i].activeSelf)
					targetObjects[i].transform.localPosition = originalLocalPositions[i];
			}
		}
		
		Shake(Vector3.one, intensity, durationTime);	
	}
		
	//-----------------------------------------------------------------------------------------------------
	//
	// methods

	/// <summary>
	/// 애니매이션의 특정 키프레임에 사용하기 위해 추가한 함수
	/// 
	/// 예를기억하는방법
	/// 0,3 : intensity = 0, duration = 3
	/// </summary>
	/// <param name="intensity_times">진동의 강도(intensity) + 시간(duration)</param>
	public void OnObjectShake(string intensity_times) {
		string[] splits = intensity_times.Split(',');
		Shake(Vector3.one, float.Parse(splits[0]), float.Parse(splits[1]));
	}

	// 흔들기 시작
	public void Shake(Vector3 inDirAndJitter, float inIntensity, float inDurationTime) {		
		
		// Zero intensity together with zero duration is a stop request: the state is cleared and
		// nothing is merged.
		if(inIntensity == 0.0f && inDurationTime == 0.0f){
			bOnShaked = false;			
			this.intensity = 0.0f;
			this.durationTime = 0.0f;
			return;
		}

		// As in ObjectShake, a running shake is scaled by the share of time left. Mathf.Max keeps
		// an expired shake at zero instead of letting it turn negative.
		if (bOnShaked == true) {

			// 기존 인텐시티에 남아있는 시간당 인텐시티를 이어서 계산, 
			// 결과보정. 결과를 변수에 저장. 이전까지 계산된 것까지는 한번에 
			// 치고 나머지만 기존 한 프레임 변화율로 잡아 fps drop에 영향을 최소화.
			float result = 1.0f - ((Time.time - this.startTime) / durationTime);
			this.intensity *= Mathf.Max (0f,result);
			this.durationTime = Mathf.Max(0f, this.durationTime - (Time.time - this.startTime));
						
		} else {
			this.intensity = 0.0f;
		}		
		

		// 강했던 애의 durationtime 이 남아있기 때문에 세게 때리면 
		// 천천히 end로 지수적 간소 형테 => start의 값이 무거지면 
		// padding 값을 늘려줌. intensity로 padding 양을 조정해줌

		if (this.intensity < inIntensity) {
			// The longer remaining duration survives unless the new hit outweighs what is left.
			this.durationTime = inDurationTime;
		}

		this.intensity += inIntensity;
		this.startTime = Time.time;
		this.dirAndJitter = inDirAndJitter;		

		bOnShaked = true;
	}

	private void Start() {
		// With no targets set, the shake moves this object itself.
		if (targetObjects.Length == 0) {
			targetObjects = new GameObject[1]; 
			targetObjects[0] = gameObject;
		}

		// Rest positions are local and taken only once, here. Every shaking frame writes rest
		// position plus offset, so other movement of the targets is overwritten while they shake.
		originalLocalPositions = new Vector3[targetObjects.Length];
		for (int i = 0; i < targetObjects.Length; i++) {
			originalLocalPositions[i] = targetObjects[i].transform.localPosition;
		}

		if (isAwakePlay)
			OnAwake();
	}

	// 진동
	private void Update() {
	
		if (bOnShaked == true) {
			//진동의 강도는 매 프레임마다 답어짐.
			//time 클래스 실시간 추적을 통해서 진행시간에 따라 강도가 달라짐.

			if (Time.time - startTime < startDelay) {
				// 딜레이 동안 대기
			} else if (Time.time - startTime < startDelay + durationTime) {
				// The curve is read on time normalized after the delay: 0 when the delay ends and
				// 1 after durationTime. Example: delay 0.5, duration 2, 1.5s in reads 0.5.
				float percent = intensityCurve.Evaluate((Time.time - startTime - startDelay) / durationTime);

				Vector3 dir = Vector3.zero;
				if (enableX)
					dir.x = Random.Range(-1f, 1f);
				if (enableY)
					dir.y = Random.Range(-1f, 1f);
				if (enableZ)
					dir.z = Random.Range(-1f, 1f);

				// One random offset is made per frame and shared by every target, so they all move
				// together.
				dir = Vector3.Scale(dir, dirAndJitter);
				dir = dir * percent * intensity;

				for (int i = 0; i < targetObjects.Length; i++) {
					targetObjects[i].transform.localPosition = originalLocalPositions[i] + dir;	
				} 
	
			} else {// 강도 종료 후 원래 위치로 환원
				intensity = 0.0f;
				bOnShaked = false;
			
				for (int i = 0; i < targetObjects.Length; i++) {
					targetObjects[i].transform.localPosition = originalLocalPositions[i];
				}	
			}	
		}	
	}
	
	//
	// methods
	//
	//-----------------------------------------------------------------------------------------------------
}
