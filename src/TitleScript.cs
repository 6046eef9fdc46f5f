/*
 * Runs the title screen from launch until the player enters the game world. Start launches
 * StartUp, which runs CheckGameVersion, InitializeProcess and LoginProcess in order; each step is
 * waited on with yield. CheckGameVersion covers platform setup, the app version check and the
 * bundle download, and InitializeProcess loads localization, data tables and icons. LoginProcess
 * polls bPushed, which the button callbacks set, and bGuestMode, set by those same callbacks,
 * decides whether platform login runs. After a successful server login, IntoTheWorld sets
 * bNextTravel, so Update fades in the black overlay while assets are swapped and the first scene
 * is chosen.
 */
using System;
using System.Collections;
using UnityEngine;

public class TitleScript : MonoBehaviour
{
	public GameObject BlackUITexture;
	public GameObject RotationTarget;
	public GameObject statusLabel;
	public GameObject startLabel;
	public GameObject firstLoginButton;
	public GameObject nicknameBox;
	public GameObject UnregistaerBtn;
	public GameObject LogBtn;
	public GameObject TermObj;
	public UITweener fadeTweener;

	public GameObject GuestLoginButton;
	public GameObject TestIDLoginButton;
	public GameObject TestIDInputObject;

	/// <summary>
	/// Set once the world transition begins. Update fades the black overlay while it is true,
	/// StartUp returns early if it is already set, and StartCheckUnregister clears it.
	/// </summary>
	private bool bNextTravel = false;
	/// <summary>
	/// Set when the player ignores a required app update, which also skips the bundle download and
	/// its progress UI.
	/// </summary>
	private bool bIgnoreAPKDownload = false;

	/// <summary>
	/// LoginProcess polls this flag and clears it at the start of each attempt. The start, guest
	/// and test ID callbacks set it.
	/// </summary>
	private bool bPushed = false;
	private bool bGuestMode = false;

	private UIToggle term1;
	private UIToggle term2;

	/// <summary>
	/// When true, testID is sent to the server login instead of null.
	/// </summary>
	protected bool bTestIDLogin = false;
	protected string testID = string.Empty;


	/// <summary>
	/// Awake runs before Start, so the key, the bundle cleanup and the menu reset are all in place
	/// before StartUp touches bundles or the network.
	/// </summary>
	private void Awake()
	{
		NetworkUtilFunctions.CryptKey = "CRYPT_KEY_PLACEHOLDER_32_CHARS__";

		AssetBundleManager.Instance().CleanUp();

		WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Town;

		// The measurement plugin is initialised only for this one store code.
		if(AssetBundleManager.Instance().storeCd == "google")
		{
			this.MATInitialize();
		}

		// The guest and test ID controls start hidden. Of the code shown, only OnTestIDButton
		// shows the input object again.
		if(GuestLoginButton)
			GuestLoginButton.SetActive(false);
		if(TestIDLoginButton)
			TestIDLoginButton.SetActive(false);
		if(TestIDInputObject)
			TestIDInputObject.SetActive(false);
	}

	/// <summary>
	/// Calls a static Initialize(false) on an Android Java class. Any exception from the call is
	/// logged and swallowed, so Awake still finishes.
	/// </summary>
	private void MATInitialize()
	{
		UnityEngine.Debug.Log("[MATInitialize]");
		string classPath = "com.zalnevan.unityplugin.Measurement";
		try {
			using (AndroidJavaClass pluginClass = new AndroidJavaClass(classPath))
			{
				pluginClass.CallStatic("Initialize", false);      
			}
		}
		catch(System.Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
		}
	}

	private void Start()
	{
		// Deactivating first stops the leftover scenario player at once, because Destroy only
		// takes effect at the end of the frame.
		GameObject scenarioPlayer = GameObject.Find("ScenarioPlayer");
		if(scenarioPlayer != null)
		{
			scenarioPlayer.SetActive(false);
			UnityEngine.Object.Destroy(scenarioPlayer);
		}

		if(this.fadeTweener != null)
		{
			fadeTweener.gameObject.SetActive(true);
		}

		OptionScript.ApplyOption();

		StartCoroutine(StartUp());

		if(LogBtn)
			LogBtn.SetActive (false);
	}

	void Update()
	{
		if(bNextTravel && BlackUITexture != null)
		{
			UITexture black = BlackUITexture.GetComponent<UITexture>();
			if(black)
			{
				Color blackColor = black.color;
				// Alpha grows by deltaTime each frame, so the overlay goes from clear to opaque in
				// about one second. Clamp01 then holds it at 1.
				blackColor.a = Mathf.Clamp01(blackColor.a + Time.deltaTime);
				black.color = blackColor;
			}
		}

		if(RotationTarget)
		{
			// Turns the target about its up axis at half a degree per second.
			RotationTarget.transform.Rotate(Vector3.up, Time.deltaTime * 0.5f);
		}
	}

	private IEnumerator IntoTheWorld(bool bFirstLogin)
	{
		bool bDoScenario = false;
		// The intro scenario plays only when the data table has this pre-scene dungeon scenario
		// and this is the first login.
		if(GameDataTable.Instance().HasScenario(WORLD_TYPE.DUNGEON, DUNGEON_DIFFICULTY.EASY, 0, 1, CScenarioClipData.SCENE_TYPE.PRE))
		{
			bDoScenario = bFirstLogin;
			UnityEngine.Debug.Log("First Login:" + bFirstLogin);
		}

		// Setting this flag starts the fade in Update before the unload and preload work below.
		this.bNextTravel = true;

		// The order is to unload all prefabs, unload unused assets, then load preloads. The enter
		// panel fetched below comes from that preload set.
		UtilFunctions.GetPrefabLoadManager().UnloadAll();
		yield return StartCoroutine(AssetBundleManager.Instance().UnloadUnusedAssets(true));
		yield return StartCoroutine(UtilFunctions.GetPrefabLoadManager().LoadPreloadings());

		GameObject enterPanel = UtilFunctions.GetPrefabLoadManager().GetAsset(WorldMapScript.startEnterAssetName);
		EnterStageScript stageEnterScript = enterPanel.GetComponent<EnterStageScript>();
		if(bDoScenario)
		{
			stageEnterScript.DoScenario(WORLD_TYPE.DUNGEON, 0, 1, DUNGEON_DIFFICULTY.EASY, CScenarioClipData.SCENE_TYPE.PRE);
			// Records that the intro has been played.
			PlayerPrefsScript.SetInt("Played_Intro", 1);
		}
		else
		{
			//start game at the town.
			stageEnterScript.ToWorld();
		}

		yield return null;
	}

	private IEnumerator StartUp() 
	{
		yield return StartCoroutine(AssetBundleManager.Instance().UnloadUnusedAssets());
		// If a world transition has already started, the login flow is skipped.
		if(bNextTravel) { yield break; }

		if(fadeTweener != null)
		{
			fadeTweener.enabled = true;
		}

		//로그인 처리를 시작한다.
		//버전과 인터넷 처리
		yield return StartCoroutine(this.CheckGameVersion());
	}

	private IEnumerator CheckGameVersion()
	{
		statusLabel.SetActive(true);

		yield return StartCoroutine(PlatformScript.Initialize());

		UnityEngine.Debug.Log("[Platform] AccountName: " + PlatformScript.AccountName);

		bool bNeedUpdate = false;
		// CheckVersion reports through its callback, and bNeedUpdate is read only after that
		// coroutine ends.
		yield return StartCoroutine(UserDataManager.Instance().CheckVersion((bool b) =>
		                                                                    {
			bNeedUpdate = b;
		}
		                                                                   ));

		TweenAlpha statusAlpha = statusLabel.GetComponent<TweenAlpha>();
		if(!bNeedUpdate)
		{
			statusAlpha.PlayReverse();
			yield return new WaitForSeconds(statusAlpha.duration);

			UnityEngine.Debug.Log("version alright!");
		}
		else
		{
			UnityEngine.Debug.Log("[need native update]");

			while(true)
			{
				bool bOk = true;

				// In dev mode the dialog also offers Ignore. bOk is the inverse of the callback
				// result, and when it ends false the update is skipped. Outside dev mode only OK
				// is shown, so bOk stays true.
				if(AssetBundleManager.Instance().devMode)
				{
					yield return MessageBox.ShowYesNo("Text_UpdateAPK",
					                                  (bool b) => {
						bOk = !b;
					},
					                                  "Text_OK",
					                                  "Text_Ignore");
				}
				else
				{
					yield return MessageBox.ShowOk("Text_UpdateAPK",
					                               (bool b) => { }
					                               );
				}

				if(!bOk)
				{
					this.bIgnoreAPKDownload = true;
					UnityEngine.Debug.Log("Ignore apk download.");
					break;
				}

				// Opens the download link and resets the term agreement, so LoginProcess shows the
				// terms box again on the next launch.
				PlatformScript.IntentUri(AssetBundleManager.Instance().apkUrl);
				PlayerPrefsScript.SetInt("TERM_AGREE", 0);
				
				// Quit is retried every second, and this coroutine never continues past this loop.
				while(true) 
				{
					yield return new WaitForSeconds(1);
					Application.Quit();
				}
			}
		}

		GameObject downloadResource = null;

		// A failed download shows an error box and runs the whole check again. A successful
		// download, or an ignored update, breaks out.
		while(true)
		{
			statusLabel.GetComponent<UILocalize>().value = Localization.Get("Text_CheckAndDownload");
			statusAlpha.PlayForward();
			yield return new WaitForSeconds(statusAlpha.duration);

			//manifest 번들의 경우 다운로드 하지 않으두 내부에서 bundle을 생성한다.
			yield return StartCoroutine(AssetBundleManager.Instance().GetBuildVersion());

			if(this.bIgnoreAPKDownload == false)
			{
				// The progress UI is created once and reused across retries. Setting parent keeps
				// the world position, so the prefab's local position, rotation and scale are
				// copied afterwards.
				if(downloadResource == null)
				{
					GameObject loadedResource = Resources.Load<GameObject>("PageDoor/DownloadProgress");
					downloadResource = UtilFunctions.MakeClone(loadedResource);
					downloadResource.transform.parent = GameObject.Find("UI Root (2D)").transform;
					downloadResource.transform.localPosition = loadedResource.transform.localPosition;
					downloadResource.transform.localRotation = loadedResource.transform.localRotation;
					downloadResource.transform.localScale = loadedResource.transform.localScale;
					downloadResource.SetActive(false);
				}

				DownloadProgressScript downloadScript = downloadResource.GetComponent<DownloadProgressScript>();

				bool bSuccess = false;
				// The progress callback shows the UI on its first report. i is zero-based and is
				// shown as i + 1, so the third of 10 bundles shows 3 of 10.
				yield return StartCoroutine(AssetBundleManager.Instance().CheckAndDownloadBundles((bool Success) =>
				                                                                                  {
					bSuccess = Success;
				},
				                                                                                  (float progress, int i, int total, bool bigDownload) =>
				                                                                                  {
					downloadResource.SetActive(true);
					if(bigDownload) 
					{
						downloadScript.SetWebtoonMode();
					}

					downloadScript.UpdateDownload(progress, i + 1, total);
				}
				                                                                                  ));

				if(bSuccess == false) //통신오류로 인해 실패했을 경우
				{
					yield return MessageBox.ShowOk("Error_NetworkUnknown",
					                               (bool b) => { }
					                               );

					continue;
				}

				downloadScript.EndDownload();
			}

			break;
		}

		// Waits until the progress object is inactive. If it was never shown, or was never
		// created, this passes at once.
		while(downloadResource != null)
		{
			if(downloadResource.activeSelf == false) { break; }
			yield return null;
		}

		yield return null;

		// Bundle startup has to come before InitializeProcess, which loads its tables from
		// bundles.
		yield return StartCoroutine(AssetBundleManager.Instance().Startup());
		yield return StartCoroutine(this.InitializeProcess());
		yield return StartCoroutine(this.LoginProcess());
	}

	private IEnumerator InitializeProcess()
	{
		TweenAlpha statusAlpha = statusLabel.GetComponent<TweenAlpha>();
		statusAlpha.PlayReverse();
		yield return new WaitForSeconds(statusAlpha.duration);
		statusLabel.GetComponent<UILocalize>().value = Localization.Get("Text_Initialize");
		statusAlpha.PlayForward();

		yield return null;	//이미 이전 UI에서 뿌려진 카드들을 클린업하여 렌더링 제거	
		// Kept true across the localization and table loading below, and cleared again at the end.
		GameDataTable.PreventInitialize = true;

		//로컬라이제이션 테이블을 획득한다. 
		UnityEngine.Debug.Log("Load Localization Table");
		yield return null;
		// The localization prefab is instantiated only to run InitializeLocalization and is then
		// destroyed. Its bundle is unloaded right after.
		yield return StartCoroutine(AssetBundleManager.Instance().LoadLocalizationTable((GameObject prefab) =>
		                                                                                {
			GameObject go = Instantiate(prefab) as GameObject;
			LocalizationTable table = go.GetComponent<LocalizationTable>();
			table.InitializeLocalization();
			UnityEngine.Object.Destroy(go);
		}
		                                                                               ));

		//데이터 테이블 번들을 획득한다.
		yield return StartCoroutine(AssetBundleManager.Instance().UnloadLocalizationTableBundle());
		UnityEngine.Debug.Log("Load Localization Table Done");

		UnityEngine.Debug.Log("Load Game Data Table");
		yield return null;
		yield return StartCoroutine(AssetBundleManager.Instance().LoadGameDataTableBundle());
		yield return StartCoroutine(GameDataTable.Instance().InitializeAllAsync((float progress) =>
		                                                                        {
			// Progress runs from 0 to 1 and the cast truncates it, so 0.456 shows as "Loading...
			// 45%".
			this.statusLabel.GetComponent<UILabel>().text = string.Format("Loading... {0}%", (int)(progress*100));
		}
		                                                                       ));
		yield return StartCoroutine(AssetBundleManager.Instance().UnloadGameDataTableBundle());
		UnityEngine.Debug.Log("Loaded Game Data Table Done");

		yield return StartCoroutine(AssetBundleManager.Instance().PreLoadIconAssets());
		UnityEngine.Debug.Log("Loaded Icon Done");

		GameDataTable.PreventInitialize = false;

		yield return null;
	}

	private IEnumerator LoginProcess()
	{
		TweenAlpha statusAlpha = statusLabel.GetComponent<TweenAlpha>();
		statusAlpha.PlayReverse();
		yield return new WaitForSeconds(statusAlpha.duration);

		// Each pass is one login attempt. A guest cancel or a failed platform login restarts at
		// once, and a failed server login restarts after logging out.
		while(true)
		{
			this.bPushed = false;

			//카카오 로그인을 체크한다
			bool SessionOpened = false;
			// An open session shows the start label, otherwise the first-login button appears.
			// Both are hidden once the player commits.
			SessionOpened = KakaoPlatform.Instance().CheckSession();
			if (SessionOpened)
			{
				startLabel.SetActive(true);
			}
			else
			{
				firstLoginButton.SetActive(true);
			}

			if(this.TermObj != null)
			{
				// The terms box stays up until both term toggles are on, which stores 1 under this
				// key.
				int agree_term = PlayerPrefsScript.GetInt("TERM_AGREE", 0);
				if(agree_term == 0)
					this.TermObj.SetActive(true);
			}

			// Waits for one of the UI callbacks to set bPushed.
			while(!bPushed)
			{
				yield return null;
			}

			if(this.bGuestMode)
			{
				// 게스트 모드라면 취소 여부를 확인한다.
				bool bGuestCancel = false;
				yield return MessageBox.ShowYesNo("Text_AskGuestMode",
				                                  (bool b) => {
					bGuestCancel = b;
				}
				                                  );
				// A true result cancels guest mode and shows the buttons again.
				if(bGuestCancel)
				{
					continue;
				}
			}

			startLabel.SetActive(false);
			firstLoginButton.SetActive(false);

			if(this.bGuestMode == false)
			{
				bool bKakaoLogin = false;
				yield return StartCoroutine(KakaoPlatform.Instance().LoginProcess((bool bSuccess) =>
				                                                                  {
					bKakaoLogin = bSuccess;
				}
				                                                                 ));
				if(bKakaoLogin == false)
				{
					continue;	// 카카오 로그인에 실패하면 다시 로그인한다.
				}
			}
		
			statusLabel.GetComponent<UILocalize>().value = Localization.Get("Text_TryLogin");
			statusAlpha.PlayForward();
			yield return new WaitForSeconds(statusAlpha.duration);

			bool bLogged = false;
			// Sends the device name. The test ID is sent only after InputTestIDOK has accepted
			// one.
			yield return StartCoroutine(UserDataManager.Instance().Login(SystemInfo.deviceName, this.bGuestMode, bTestIDLogin ? testID : null,
			                                                             (bool IsLogged) =>
			                                                             {
				UnityEngine.Debug.Log("bLogged " + IsLogged);
				bLogged = IsLogged;
			}));

			statusAlpha.PlayReverse();
			yield return new WaitForSeconds(statusAlpha.duration);

			if(bLogged)
			{
				// 인포스토어 인앱 초기화	
				switch(AssetBundleManager.Instance().storeCd)
				{
				case "onestore":
					// 원스토어는 동기화니까..
					break;
				default:
					while(IabPlatform.Instance().IsInitializing){
						yield return null;
					}
					break;
				}

				UserInfo userInfo = UserDataManager.Instance().userinfo;
				bool bFirstLogin = false;
				// An empty username marks the first login. The nickname box is shown, and the loop
				// waits until SetNickname hides it after the server accepts a name.
				if(string.IsNullOrEmpty(userInfo.username))
				{
					bFirstLogin = true;
					nicknameBox.SetActive(true);
					while(nicknameBox.activeSelf)
					{
						yield return null;
					}
				}

				UtilFunctions.StoreNowDateTime(Constants.LOGIN_TIMESTAMP_KEY);
				yield return StartCoroutine(this.IntoTheWorld(bFirstLogin));
				break;
			}
			else
			{
// 게스트모드에서 세션이 닫히는 문제가 있어 수정
				if(!this.bGuestMode)
				{
					yield return StartCoroutine(KakaoPlatform.Instance().LogoutProcess());
				}
			}
		}
	}

	public void OnPushStart()
	{
		// Button callback for a normal start, which requires platform login.
		this.bGuestMode = false;
		this.bPushed = true;
	}

	public void OnNickname()
	{
		// Reads the label text rather than the input value. While nothing is typed, the label
		// holds the localized prompt, which SetNickname treats as no input.
		string nickname = nicknameBox.GetComponentInChildren<UIInput>().label.text;
		StartCoroutine(this.SetNickname(nickname));
	}

	private IEnumerator SetNickname(string nickname)
	{
		if(nickname == Localization.Get("Text_InputNickname"))
		{
			yield return MessageBox.ShowOk("Text_TypeNickname",
			                               (bool r) => {					
				// nop	
			}
			                               );
		}
		else
		{
			bool bSucceed = false;
			yield return StartCoroutine(UserDataManager.Instance().SetNickname(nickname, (bool succeed) => { bSucceed = succeed; }));

			// If the server refuses the name, the box stays open for another try.
			if(bSucceed) {
				nicknameBox.SetActive(false);
			}
		}
	}

	public void OnUnRegister()
	{
		this.StartCoroutine(this.StartCheckUnregister());
	}

	private IEnumerator StartCheckUnregister()
	{
		bool bOk = false;
		// A true result confirms. The button labels are passed in the order cancel, then
		// unregister.
		yield return MessageBox.ShowYesNo("Text_UnregisterConfirm", r => {
			bOk = r;
		}, "Text_Cancel", "Text_Unregister");

		if(!bOk)
		{
			yield break;
		}

		// Clearing this flag stops the fade in Update.
		this.bNextTravel = false;
		bool isSuccess = false;
		yield return StartCoroutine(UserDataManager.Instance().Unregister((bool success) => { isSuccess = success; }));

		// 게스트 모드라면 로그아웃절차를 생략한다.
		if(!UserDataManager.Instance().userinfo.GuestMode)
		{
			yield return StartCoroutine(KakaoPlatform.Instance().LogoutProcess());
		}

		if(isSuccess)
		{
			PlayerPrefsScript.DeleteAll ();
			Application.Quit ();
		}
	}

	public void OnToggleTermButton1(UIToggle toggle)
	{
		// Each toggle callback stores its own toggle. The terms close and the agreement is saved
		// only after both have been reported and both are on.
		this.term1 = toggle;
		if(this.term2 != null && this.term1.value && this.term2.value) {
			if(this.TermObj)
			{
				this.TermObj.SetActive(false);
				PlayerPrefsScript.SetInt("TERM_AGREE", 1);
			}
		}
	}

	public void OnToggleTermButton2(UIToggle toggle)
	{
		// Mirrors OnToggleTermButton1 with the roles of the two toggles swapped.
		this.term2 = toggle;
		if(this.term1 != null && this.term1.value && this.term2.value) {
			if(this.TermObj)
			{
				this.TermObj.SetActive(false);
				PlayerPrefsScript.SetInt("TERM_AGREE", 1);
			}
		}
	}

	public void OnTermLink()
	{
		Application.OpenURL("https://cs.studio.example/policy/terms?companyCd=PUBLISHER&langCd=ko");
	}

	public void OnPrivacyLink()
	{
		Application.OpenURL("https://cs.studio.example/policy/privacy?companyCd=PUBLISHER&langCd=ko");
	}

	public void OnPushGuestStart()
	{
		// Guest start skips platform login, though LoginProcess first asks the player to confirm
		// guest mode.
		this.bGuestMode = true;
		this.bPushed = true;
	}

	public void OnTestIDButton()
	{
		this.TestIDInputObject.SetActive(true);
	}

	public void InputTestIDOK(UIInput textInput)
	{
		string id = textInput.value;
		// IDs shorter than 5 characters are rejected, so "abcd" fails and "abcde" passes.
		if(string.IsNullOrEmpty(id) || id.Length < 5)
		{
			MessageBox.ShowOk("Test id length is greater 4.(minumum 5.)", r => { }, null, 10000, true);
			return;
		}

		this.bTestIDLogin = true;
		this.testID = id;
		this.bPushed = true;
		// Guest mode is set so that platform login is skipped, and bPushed wakes LoginProcess,
		// which then asks for guest confirmation.
		this.bGuestMode = true;
		this.TestIDInputObject.SetActive(false);
	}
}
