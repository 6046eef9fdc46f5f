using UnityEngine;

[AddComponentMenu("ZalneVan/Animation/Object Starter As Group")]
public class ObjectStarterAsGroup : MonoBehaviour {

	[System.Serializable]
	public class GroupElement {
		
		/// <summary>
		/// 그룹의 이름
		/// </summary>
		public string name;

		/// <summary>
		/// 시작 딜레이 시간
		/// </summary>
		public float startDelay;

		/// <summary>
		/// 그룹 내 활성화/비활성화 시킬 대상들
		/// </summary>
		public GameObject[] targets;

		/// <summary>
		/// 지금 활성화되어 있는가?
		/// </summary>
		private bool isEnable;

		/// <summary>
		/// 시작 시간
		/// </summary>
		private float startTime;

		/// <summary>
		/// 지속 시간
		/// </summary>
		public float duration = 1.0f;

		public void Start() {
			if (startDelay <= 0.0f) {
				foreach (GameObject go in targets) {
					go.SetActive(false);
				}
			}
		}

		public void Update() {

			// 시간 계산
			float now = Time.time;
			// startTime stays zero until SetActive is called, so before that the delay is measured
			// from Time.time zero.
			float sub = now - startTime - startDelay;

			if (sub < 0.0f) {
				return;
			}

			// 활성화
			if (false == isEnable && (duration <= 0.0f || sub < duration)) {
				foreach (GameObject go in targets) {
					go.SetActive(true);
				}
				isEnable = true;
			}

			// 비활성화
			if (0.0f < duration) {
				// A duration of zero or less leaves the targets on once they have been activated.
				if (isEnable && duration <= sub) {
					isEnable = false;
					foreach (GameObject go in targets) {
						go.SetActive(false);
					}
				}
			}
		}
		
		
		/*
			그룹 내 대상들을 활성화
		 */
		public void SetActive() {

			// 시간 리셋
			startTime = Time.time;
			// Marking the group as enabled here keeps Update from activating the targets a second
			// time.
			isEnable = true;

			// 활성화
			foreach (GameObject go in targets) {
				go.SetActive(true);
			}
		}
	} // end of class GroupElement

	/// <summary>
	/// 그룹 내의 객체들
	/// </summary>
	public GroupElement[] group;

	void OnEnable () {
	}
	
	// Use this for initialization
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
		foreach (GroupElement grp in group) {
			grp.Update();
		}
	}
	
	/// <summary>
	/// 그룹의 이름으로 인덱스를 반환
	/// </summary>
	/// <param name="name"></param>
	/// <returns></returns>
	public int GetIndex(string name) {
		for (int i = 0; i < group.Length; ++i) {
			// Returns the first group with a matching name, or -1 when none matches.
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
		// An unknown name gives -1, which Play(int) ignores.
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
		if (group.Length <= idx) {
			return;
		}
	}
}
