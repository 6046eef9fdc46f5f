using UnityEngine;

public class SetRootMoveSpeed : MonoBehaviour {

	// 참조할 애니메이터
	private Animator animator;
	
	// 이동 속도 평준화
	public float speed = 1.0f;

	// 초기화
	private void Awake() {
		animator = GetComponent<Animator>();
	}

	// 매 프레임 호출 애니메이션에 의한 이동 변경
	private void OnAnimatorMove() {
		// Defining OnAnimatorMove takes over root motion; only position is applied, scaled by
		// speed.
		transform.position += animator.deltaPosition * speed;
	}
}
