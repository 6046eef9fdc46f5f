using UnityEngine;
using System;
using System.Collections;

public class BugReportScript : MonoBehaviour
{
	public UITexture CapturedScreen;
	public GameObject ReportPanel;
	public UIWidget ButtonWidget;
	public UIInput MessageInput;
    private bool isProcessing;

    private byte[] savedShot;        // 스크린샷

    private float SavedTimeScale;

	// Use this for initialization
	void Start ()
	{
        // Outside dev mode the object removes itself, so none of the report UI exists in release
        // play.
        if (!AssetBundleManager.Instance().devMode)
        {
            Destroy(gameObject);
            return;
        }

		// 이 스크립트는 게임 전체에서 사용됨
		DontDestroyOnLoad(gameObject);
		StartCoroutine(ReattachRoot());
	}

	// 화면이 넘어 갈 때마다 ReattachRoot 코루틴을 실행함
	void OnLevelWasLoaded()
	{
		StartCoroutine(ReattachRoot());
	}

	// 현재 담겨 있는 UI Anchor 부분을 리셋 시킴
	// 지금 Root는 이미 다른 신에 넘어 온 상황임
	IEnumerator ReattachRoot()
	{
		// 버튼을 누르지 않으면 루트는 이미 조작 불가능
		yield return new WaitForEndOfFrame();

		// 현재 다시 루트를 불러온다.
		ButtonWidget.SetAnchor((GameObject)null);
	}

    public void OnBugReport()
	{
        // One capture or send at a time; the flag is cleared when LoadAndReport finishes, or after
        // SendReport gets a response.
        if (isProcessing) return;
        isProcessing = true;

        // 이 시점의 게임 진행 시간 백업
        SavedTimeScale = Time.timeScale;

        string localPath = string.Format("{0}/report.png", Application.persistentDataPath);
        StartCoroutine(LoadAndReport(localPath));
    }

    void Update()
    {
        // 버그 리포트 패널이 열려 있으면 게임 진행 시간을 0으로 만들어주기
        if (ReportPanel != null && ReportPanel.activeSelf)
        {
            // Set again every frame while the panel is active, so anything else that changes the
            // time scale cannot resume play.
            Time.timeScale = 0.0f;
        }
    }

    #region Button Response Methods
    public void OnCancel()
    {
        // 처리 중일 때는 Cancel 버튼도 금지
        if (isProcessing) return;

        if (MessageInput != null)
            MessageInput.value = string.Empty;
        if (ReportPanel != null)
            ReportPanel.SetActive(false);

        // 백업해둔 값으로 원상 복귀
        Time.timeScale = SavedTimeScale;
    }

    public void OnSend()
    {
        // 처리가 중일 때는 재전송 금지
        if (isProcessing) return;

        // An empty message sends nothing and leaves the panel open.
        if (!string.IsNullOrEmpty(MessageInput.value))
        {
            isProcessing = true;
            StartCoroutine(SendReport(MessageInput.value, savedShot));
        }
    }
    #endregion

	IEnumerator SendReport(string message, byte[] shotData = null)
	{
		GameObject progress = UtilFunctions.GetLoadingProgress(0);

		// 버그 리포트 웹서비스에 보낼 폼을 만든다.
		WWWForm form = new WWWForm();
		form.AddField("username", PlatformScript.AccountName);
		form.AddField("os", SystemInfo.operatingSystem);
		form.AddField("platform", SystemInfo.deviceUniqueIdentifier);
        form.AddField("build", GameVersion.MakeString());

		// screenshot
		if (shotData != null)
		{
			form.AddBinaryData("screenshot", shotData, "screenshot.jpeg", "image/jpeg");
            shotData = null;
		}

		string title = "No Title";
		string description = "no description";

        GameObject debugConsole = GameObject.Find("DebugConsole");
        if (debugConsole != null)
        {
            Console console = debugConsole.GetComponent<Console>();
            if (console != null)
            {
                form.AddField("log", console.log);
            }
        }

		if (message != null)
		{
			// message
			string[] log = message.Split('\n');
			// The first line becomes the summary; the description joins all lines with the
			// newlines removed, so "crash\nafter boss" gives "crashafter boss".
			title = log[0];
			description = String.Concat(log);
		}

		form.AddField("summary", title);
		form.AddField("description", description);

		// fogbugz code 전송
		WWW www = new WWW(AssetBundleManager.Instance().reporterUrl, form);
		yield return www;

		// WWW 통신에 성공했다
		if (www.isDone && string.IsNullOrEmpty(www.error) && www.text == "true")
		{
			Debug.Log("Success to send bug report.");
		}
		else
		{
			Debug.LogWarning("Failed to send bug report. " + www.text);
		}

		www.Dispose();
		www = null;

        // Cleared before OnCancel, because OnCancel returns early while processing and would
        // otherwise leave the panel open and time stopped.
        isProcessing = false;
        // 취소 누른 것과 마찬가지로 처리해준다.
        OnCancel();
		progress.SendMessage("SetDestroy");

        yield return null;
	}

    IEnumerator LoadAndReport(string shotPath)
    {
        savedShot = null;
        if (!string.IsNullOrEmpty(shotPath))
        {
            // Pixels can only be read after the frame has finished rendering, so the capture waits
            // for end of frame before ReadPixels.
            yield return new WaitForEndOfFrame();

            Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();
            // Texture 연결은 이 스크립트를 호출한 이벤트 콜백함수가 정리해줄 것으로 기대함

            if (CapturedScreen != null)
            {
                CapturedScreen.mainTexture = tex;
                CapturedScreen.MakePixelPerfect();
                CapturedScreen.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
                // Fixes the preview height at 259 and derives the width from the screen's aspect
                // ratio.
                CapturedScreen.height = 259;
            }

            // 전송을 위해 byte[]로 전환해서 따로 캐슁해 둔다.
            savedShot = tex.EncodeToJPG();
        }

        if (ReportPanel)
            ReportPanel.SetActive(true);

        isProcessing = false;
    }
	
	#region Helper Classes
	class ReportInfo
	{
		public string uuid;
		public string version;
		public string nickname;
		public string log;
	}
	#endregion
}
