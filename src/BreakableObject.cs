using UnityEngine;

/// <summary>
/// 통 같이 부서지는 오브젝트를 구현해 보았다!
/// </summary>
public class BreakableObject : MonoBehaviour {
	
	//-----------------------------------------------------------------------------------------------------
	//
	// consts

	/// <summary>
	/// 상태 플래그
	/// </summary>
	private enum OBJECT_STATE {
		DEFAULT,
		BREAKING,
		BROKE_OBJECT_HIDING,
		END
	}
	
	//
	// consts
	//
	//-----------------------------------------------------------------------------------------------------
	
	//-----------------------------------------------------------------------------------------------------
	//
	// members
	
	/// <summary>
	/// 부서지지 않은 안 쪽 오브젝트들
	/// </summary>
	public GameObject[] breakingObjects;
	
	/// <summary>
	/// 파괴된 이 후에도 남아있는 오브젝트
	/// </summary>
	public GameObject nonBreakableObject;
	
	/// <summary>
	/// 객체의 HP
	/// </summary>
	public int hp = 1;
	
	/// <summary>
	/// 파괴된 오브젝트의 높이
	/// </summary>
	public float brokeObjectHeight = 0.5f;
	
	/// <summary>
	/// 파괴된 후 사라지기 까지 남아있는 시간
	/// </summary>
	public float hidingTime = 3.0f;
	
	/// <summary>
	/// 이 오브젝트의 상태를 담는 변수
	/// </summary>
	private OBJECT_STATE state;
	
	/// <summary>
	/// 파괴되기 전의 원본 객체
	/// </summary>
	public GameObject baseObject;
	
	/// <summary>
	/// 애니메이션 컴포넌트 레퍼런스
	/// </summary>
	private Animation animationComponent;
	
	/// <summary>
	/// 파괴 된 후의 시간
	/// </summary>
	private float brokeTime;
	
	/// <summary>
	/// 오브젝트가 진동하는 객체
	///가비지 방지를 위해 캐시해 둠
	/// </summary>
	private ObjectShake objShake;

	//
	// members
	//
	//-----------------------------------------------------------------------------------------------------
	//
	// methods 
	
	private void OnDrawGizmos() {
		
		// 파괴 후 파편 높이 디버그 그리기
		Vector3 to = gameObject.transform.position;
		// Draws the sink distance upward from the object so brokeObjectHeight can be tuned in the
		// editor.
		to.y += brokeObjectHeight;
		Gizmos.DrawLine(gameObject.transform.position, to);
	}
	
	// Use this for initialization
	private void Start() {
		// Start sets the intact look, whatever the scene had saved: base on, pieces and remains
		// off.
		baseObject.SetActive(true);
		// 파괴될 오브젝트들 오브젝트들 비활성화
		foreach (GameObject go in breakingObjects) {
			go.SetActive(false);
		}
		
		// 파괴 되는 객체와 함께 비활성화된 상태
		// 파괴되는 시점에서 true로 전환
		nonBreakableObject.SetActive(false);
		
		// 참조 캐싱
		animationComponent = gameObject.GetComponent<Animation>();
		// ObjectShake is optional; without it, hits that do not break the object show no feedback.
		objShake = gameObject.GetComponent<ObjectShake>();
	}
	
	/// <summary>
	/// 이 오브젝트에 데미지 입힘
	/// </summary>
	public void OnDamage() {
		
		// 기본 상태가 아니면 무시
		if (state != OBJECT_STATE.DEFAULT) {
			// Hits during or after breaking are ignored, so hp can only drop while the object is
			// intact.
			return;
		}
		
		// 체력 감소
		--hp;
		
		// 체력이 남아있으면
		if (0 < hp) {
			// 흔들리는 오브젝트가 있으면 트리거 호출
			if (objShake) {
				// Uses ObjectShake's "intensity,duration" format: intensity 0.2 for 0.35 seconds.
				objShake.OnObjectShake("0.2,0.35");
			}
			// A hit that does not break ends here. With hp 3, two hits shake and the third breaks;
			// hp 1 breaks on the first hit.
			return;
		}
		
		// 부서지는 상태로 전환
		state = OBJECT_STATE.BREAKING;
		
		// 미리 만들어 놓은 원본 객체 비활성화
		baseObject.SetActive(false);
		
		// 파괴 될 자식 객체 활성화
		foreach (GameObject go in breakingObjects) {
			go.SetActive(true);
		}
		
		// 파괴 후에도 남아있을 객체 활성화
		nonBreakableObject.SetActive(true);
		
		// 파괴될 때 애니메이션 
		animationComponent.Play();
	}
	
	// Update is called once per frame
	private void Update() {
		
		// 상태에 따라
		switch (state) {
			
			// 부서지는 중이라면
		case OBJECT_STATE.BREAKING:
			// 애니메이션이 끝났으면 
			if (animationComponent.isPlaying == false) {
				// 파괴된 후 숨는 상태로 전환
				state = OBJECT_STATE.BROKE_OBJECT_HIDING;
				
				// 파괴 후 시간으로 시작 시간 박음
				brokeTime = Time.time;
			}
			break;
			
			// 숨는 상태라면
		case OBJECT_STATE.BROKE_OBJECT_HIDING:
			
			// 파괴 후 진행 시간
			float sub = Time.time - brokeTime;
			
			// 파괴된 후 바닥에 묻히는 것 처럼 보이기 위해 y축의 위치를 이동시킴
			// brokeObjectHeight 만큼 hidingTime 만큼의 시간으로 Lerp
			foreach (GameObject go in breakingObjects) {
				// Each frame sinks the pieces by height*(deltaTime/hidingTime), so they drop
				// brokeObjectHeight in total over hidingTime. 0.5 over 3s is about 0.17 per
				// second.
				Vector3 newPosition = go.transform.position;
				newPosition.y -= brokeObjectHeight * (Time.deltaTime / hidingTime);
				go.transform.position = newPosition;
			}
			
			// 숨는 시간이 지나면
			if (sub > hidingTime) {
				// 파괴 후 객체 비활성화
				foreach (GameObject go in breakingObjects) {
					// Only the pieces are hidden; nonBreakableObject stays on, and the END state
					// makes Update do nothing further.
					go.SetActive(false);
				}
				
				state = OBJECT_STATE.END;
			}
			break;
		}
	}
	
	//
	// methods
	//
	//-----------------------------------------------------------------------------------------------------
}
