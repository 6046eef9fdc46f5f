using UnityEngine;


/// <summary>
/// 오브젝트들의 스위칭 타이밍을 조정하기 위한 스크립트
/// </summary>
public class ObjectStarter : MonoBehaviour {

	//-----------------------------------------------------------------------------------------------------
	//
	// members

	// 시작 딜레이
	public float[] startTimes;

	// 종료 딜레이
	public float[] durationTimes;
	
	// 오브젝트 병렬 리스트
	public GameObject[] subs;

	// 참조 시간
	private float myTime;

	// 한계 시간
	public float endTime = 6.5f;

	// 참조 시간 업데이트 여부
	private bool bUpdate = true;

	public System.Collections.Generic.List<EventDelegate> onCompleted = new System.Collections.Generic.List<EventDelegate>();
	
	//
	// members
	//
	//-----------------------------------------------------------------------------------------------------

	//-----------------------------------------------------------------------------------------------------
	//
	// methods 

	private void OnEnable() {
		// 참조시간 리셋
		myTime = Time.time;

		// 초기화 갯수만큼 동려되지
		for (int i = 0; i < subs.Length; i++) {
			// subs and startTimes are parallel arrays; only indices present in both are touched
			// here.
			if (startTimes.Length <= i)
				break;
			// Entries with a positive start time, other than this object, are hidden so Update can
			// reveal them on time. A start time of zero leaves the entry as it is.
			if (subs[i] != gameObject && 0 < startTimes[i])
				if (subs[i])
					subs[i].SetActive(false);
		}

		bUpdate = true;
	}

	// Use this for initialization
	void Start() {

	}

	// Update is called once per frame
	void Update() {
		if (bUpdate == false)
			return;

		// 시작 시간 타이밍에 SetActive(true);
		for (int i = 0; i < subs.Length; i++) {
			if (subs[i] == null)
				continue;
			if (startTimes.Length <= i)
				break;
			if (subs[i].activeSelf == false)
				if (subs[i])
					if (startTimes[i] + myTime < Time.time) {
						// Times count from the last OnEnable: a sub with start time 1 turns on
						// once more than 1s has passed.
						if (durationTimes.Length <= i || durationTimes[i] <= 0 || Time.time <= durationTimes[i] + myTime)
							subs[i].SetActive(true);
					}
		}

		// 한계 시간 타이밍에 잔여 SetActive(false);
		if (endTime != 0) {
			// An endTime of 0 turns this cut-off off. Otherwise, once endTime has passed, the
			// completion callbacks run and every sub is switched off.
			if (endTime + myTime < Time.time) {
				bUpdate = false;
				EventDelegate.Execute(onCompleted);

				// 모든 놈들 Off;
				foreach (GameObject sub in subs) {
					if (sub)
						sub.SetActive(false);
				}
			}
		}

		// 종료 시간 타이밍에 SetActive(false);
		for (int i = 0; i < subs.Length; i++) {

			if (subs[i] == null)
				continue;

			if (durationTimes.Length <= i)
				break;

			// Durations also count from enable, not from activation. Start 1 with duration 3 shows
			// the sub from 1s to 3s; zero or less keeps it on.
			if (0 < durationTimes[i])
				if (subs[i].activeSelf == true)
					if (durationTimes[i] + myTime < Time.time)
						subs[i].SetActive(false);
		}
	}

	/// <summary>
	/// 스킵 이펙트
	/// </summary>
	public void SkipEffect() {
		bUpdate = false;
		EventDelegate.Execute(onCompleted);
		// 모든 놈들 Off;
		foreach (GameObject sub in subs) {
			if (sub)
				sub.SetActive(false);
		}
	}

	/// <summary>
	/// 특정 타임 오브젝트 강제 활성화
	/// EffectCircle 구조용으로 작성.
	/// </summary>
	/// <param name="_index">
	/// 배열 인덱스
	/// </param>
	/// <param name="enable">
	/// 사용 여부.
	/// </param>
	public void EnableEffect(int _index, bool enable) {
		if (subs.Length > _index) {
			// After this call Update no longer runs the timeline until the next OnEnable.
			subs[_index].SetActive(enable);
		}
		// oncomplete 가 진행되지 않음을 인식하여 update를 중지
		bUpdate = false;
	}

	public void EnableEffect() {

		// The completion callbacks run before the subs are turned on.
		EventDelegate.Execute(onCompleted);
		
		// 모든 놈들 On;
		foreach (GameObject sub in subs) {
			if (sub)
				sub.SetActive(true);
		}
	}
	
	//
	// methods
	//
	//-----------------------------------------------------------------------------------------------------
}
