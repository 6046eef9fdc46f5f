using UnityEngine;
using System;

public class AnalyticsScript : MonoBehaviour {

	int FPS;
	int frameCount;
	int FPSWarningCount;
	float lastTime;

	float LastReportedTime;
	int LastReportedFPS;

	private static AnalyticsScript instance = null;
	public static AnalyticsScript Instance() {
		if(instance == null) {
			GameObject obj = new GameObject("AnalyticsObject");
			obj.AddComponent<AnalyticsScript>();
			DontDestroyOnLoad(obj);
		}
		return instance;
	}

	// Use this for initialization
	void Awake () {
		if(instance) {
			Destroy(this.gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this.gameObject);
	}
	
	void Start () {
	}

	public int FrameRate { get { return FPS; } }

	// Update is called once per frame
	void LateUpdate () {

		// count the FPS
		frameCount++;

		if (Time.unscaledTime - lastTime >= 1.0f) //1 second update
		{
			if( !AssetBundleManager.Instance().devMode || !Console.is_show) {
				FPS = frameCount;
			}
			frameCount = 0;
			lastTime = Time.unscaledTime;

			if(FPS < Mathf.RoundToInt(Application.targetFrameRate * 0.8f)) {
				//if lower than 80% of the target frame rate, count sample
				if(AssetBundleManager.Instance().ProcessingCount == 0) {
					FPSWarningCount++;
				}
			} else {
				//count the good sample
				FPSWarningCount--;
			}
			if(5 <= FPSWarningCount) {//sample is in low fps for 5 seconds
				OnLowFramerate();
				FPSWarningCount = 0;
			}
		}
	}

	void OnLowFramerate() {
		if(Time.unscaledTime - LastReportedTime < 20.0f && LastReportedFPS < FPS) {//no more report in 20 seconds
			return;
		}

#if !UNITY_EDITOR
		if(AssetBundleManager.Instance().devMode && Console.is_show) {
			//no report when play in devMode and console is showing
			LastReportedTime = Time.unscaledTime;
			return;
		}
#endif

		LastReportedFPS = FPS;
		LastReportedTime = Time.unscaledTime;
		Debug.LogWarning(string.Format("[FPS] Low FPS {0} : {1}x{2} {3}Hz ({4} dpi)", FPS, Screen.width, Screen.height, Application.targetFrameRate, Screen.dpi));
	}
}
