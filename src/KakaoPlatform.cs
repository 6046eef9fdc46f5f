/*
 * Connects the game to a native Android login plugin and to REST endpoints authorized by that
 * plugin's token. Instance() starts native initialization, and almost every method checks the
 * bInitialized flag that OnInitialized sets. Login, logout, unlink and the message-block dialog
 * each follow one pattern: a coroutine sets a flag, calls the native class, then yields until a
 * native callback method changes that flag. REST calls go through RequestRestApiGet and
 * RequestRestApiPost, which wait on a BestHTTP request and pass the body text back; the typed
 * request methods parse that text with LitJson.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class KakaoPlatform : MonoBehaviour
{
	/// <summary>
	/// Template ids sent as template_id by RequestMessage.
	/// </summary>
	public const string TEMPLATE_INVITE = "246";
	public const string TEMPLATE_MESSAGE = "247";
	
	/// <summary>
	/// ToString() of these members becomes the friend_filter query value, so the member names are
	/// sent exactly as spelled.
	/// </summary>
	public enum FriendType
	{
		none,
		registered,
		invitable,
	}
	
	/// <summary>
	/// ToString() of these members is sent as receiver_id_type.
	/// </summary>
	public enum MessageReceiverType
	{
		user_id,
		uuid,
		chat_id,
	}
	
	/// <summary>
	/// Body of an HTTP 400 response; ShowBadRequest treats a code of 0 as nothing to show.
	/// </summary>
	public struct BadRequest
	{
		public int code;
		public string msg;
	}
	
	public class MeInfo
	{
		public long id;
		public string uuid;
		public long service_user_id;
		public int remaining_invite_count;
		public int remaining_group_msg_count;
		public Dictionary<string, string> properties;
		/// <summary>
		/// True only when properties holds msg_blocked with exactly the text "true"; null
		/// properties or a missing key give false.
		/// </summary>
		public bool IsMsgDiabled
		{
			get
			{
				bool ret = false;
				if (properties != null)
				{
					if (properties.ContainsKey("msg_blocked"))
					{
						ret = properties["msg_blocked"] == "true";
					}
				}
				return ret;
			}
		}
	}

	public class ProfileInfo
	{
		public string nickName;
		public string profileImageURL;
		public string thumbnailURL;
		public string countryISO;
	}
	
	public struct FriendInfo
	{
		public long id;
		public string uuid;
		public long service_user_id;
		public bool app_registered;
		public string profile_nickname;
		public string profile_thumbnail_image;
		public string talk_os;
		public bool allowed_msg;
	}
	
	public class FriendsInfo
	{
		public int total_count;
		public FriendInfo[] elements;
	}

	/// <summary>
	/// RequestMessage reports success only when result_code is 0.
	/// </summary>
	public struct MessageResult
	{
		public int result_code;
	}

	protected const string CLASS_NAME = "com.zalnevan.unityplugin.KakaoPlatform";

	private bool bInitialized = false;
	
	/// <summary>
	/// Shared wait flag for the login stages; every session callback clears it, and so do OnSuccess
	/// and OnNotSignedUp.
	/// </summary>
	private bool CheckSessionProcess = false;
	private bool SessionOpened = false;
	
	private bool bCompletedLogout = false;
	private bool bCompletedUnlink = false;

	private bool showMessageBlockDialog_process = false;

	protected static KakaoPlatform instance = null;
	/// <summary>
	/// Unlike the billing bridge, passes only the object's name to the native Initialize.
	/// Exceptions are logged, which leaves bInitialized false, and LoginProcess then keeps waiting.
	/// </summary>
	public static KakaoPlatform Instance()
	{
		if (instance == null)
		{
			GameObject go = new GameObject("KakaoPlatformObj");
			DontDestroyOnLoad(go);
			
			instance = go.AddComponent <KakaoPlatform>();
			
			try
			{
				using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
				{
					cls.CallStatic("Initialize", instance.name);
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		
		return instance;
	}
	
	/// <summary>
	/// json stays null unless the GET succeeds, because RequestRestApiGet only calls back on
	/// success; in that case onResponse receives null.
	/// </summary>
	public IEnumerator RequestMe(System.Action<MeInfo> onResponse)
	{
		string json = null;
		yield return StartCoroutine(RequestRestApiGet("https://game-kapi.kakao.com/v1/user/me", delegate(string s) { json = s; }));
		if (!string.IsNullOrEmpty(json))
		{
			Debug.Log(json);
			MeInfo info = JsonMapper.ToObject<KakaoPlatform.MeInfo>(json);
			onResponse(info);
		}
		else
		{
			onResponse(null);
		}
	}
	
	public IEnumerator RequestProfileInfo(System.Action<ProfileInfo> onProfile)
	{
		string json = null;
		yield return StartCoroutine(RequestRestApiGet("https://game-kapi.kakao.com/v1/api/talk/profile", delegate(string s) { json = s; }));
		if (!string.IsNullOrEmpty(json))
		{
			ProfileInfo info = JsonMapper.ToObject<ProfileInfo>(json);
			onProfile(info);
		}
		else
		{
			onProfile(null);
		}
	}

	public IEnumerator RequestFriends(FriendType type, int offset, int limit, System.Action<FriendsInfo> onFriends)
	{
		string json = null;
		// For example, registered, 0 and 100 give friend_filter=registered&offset=0&limit=100.
		string url = string.Format("https://game-kapi.kakao.com/v1/friends?friend_filter={0}&offset={1}&limit={2}", type.ToString(), offset, limit);
		yield return StartCoroutine(RequestRestApiGet(url, delegate(string s) { json = s; }));
		if (!string.IsNullOrEmpty(json))
		{
			FriendsInfo info = JsonMapper.ToObject<FriendsInfo>(json);
			onFriends(info);
		}
		else
		{
			onFriends(null);
		}
	}

	/// <summary>
	/// Posts the receiver and template as form fields. onResult is true only when a response body
	/// parses with result_code 0, and false for an empty or failed response.
	/// </summary>
	public IEnumerator RequestMessage(string receiverId, MessageReceiverType receiverType, string templateId, System.Action<bool> onResult)
	{
		string json = null;
		NetworkForm form = new NetworkForm();
		form.AddField("receiver_id", receiverId);
		form.AddField("receiver_id_type", receiverType.ToString());
		form.AddField("template_id", templateId);
		yield return StartCoroutine(RequestRestApiPost("https://game-kapi.kakao.com/v1/api/talk/message/send", form, delegate(string s) { json = s; }));
		if (!string.IsNullOrEmpty(json))
		{
			MessageResult result = JsonMapper.ToObject<MessageResult>(json);
			onResult(result.result_code == 0);
		}
		else
		{
			onResult(false);
		}
	}
	
	public bool Initialized
	{
		get
		{
			return bInitialized;
		}
	}

	void OnInitialized()
	{
		Debug.Log("[KakaoPlatform] OnInitialized");
		bInitialized = true;
	}

	/// <summary>
	/// Adds the bearer token and the KA header from the native side, with a 2 s connect timeout and
	/// a 10 s overall timeout. It yields until the state reaches Finished or beyond. onResponse is
	/// called only for a successful response; other responses go to ShowBadRequest, and error
	/// states are only logged.
	/// </summary>
	public IEnumerator RequestRestApiGet(string url, System.Action<string> onResponse)
	{
		var www = new BestHTTP.HTTPRequest(new System.Uri(url), BestHTTP.HTTPMethods.Get);
		// Both the token and the header are empty strings until the platform is initialized.
		www.SetHeader("Authorization", "Bearer " + GetAccessToken());
		www.AddHeader("KA", GetRestHeader());
		www.DisableCache = true;
		www.ConnectTimeout = System.TimeSpan.FromSeconds(2);
		www.Timeout = System.TimeSpan.FromSeconds(10);
		www.Send();

		while (www.State < BestHTTP.HTTPRequestStates.Finished)
		{
			yield return null;
		}

		if (BestHTTP.HTTPRequestStates.Finished == www.State)
		{
			if (www.Response.IsSuccess)
			{
				Debug.Log(string.Format("[KakaoRestApi] RestApi: {0} - {1}", url, www.Response.DataAsText.Length));
				onResponse(www.Response.DataAsText);
			}
			else
			{
				Debug.Log(string.Format("[KakaoRestApi] Failed to RestApi: {0} - {1}", url, www.Response.Message));
				yield return StartCoroutine(ShowBadRequest(www.Response));
			}
		}
		else
		{
			Debug.Log(string.Format("[KakaoRestApi] Failed to RestApi: {0} - {1}", url, www.State));
		}
		yield return null;
	}

	/// <summary>
	/// Acts only on status 400. If the body does not parse, or its code is 0, no dialog appears.
	/// Codes -501, -502 and -530 to -532 map to fixed text keys; any other code is shown as "code:
	/// msg", such as "-510: message". The coroutine waits for the dialog to close.
	/// </summary>
	public IEnumerator ShowBadRequest(BestHTTP.HTTPResponse Response)
	{
		if (Response.StatusCode == 400)
		{
			BadRequest info = new BadRequest();
			info.code = 0;
			info.msg = null;
			try
			{
				info = JsonMapper.ToObject<BadRequest>(Response.DataAsText);
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
			}
			
			if (info.code != 0)
			{
				string txt = string.Format("{0}: {1}", info.code, info.msg);

				switch (info.code)
				{
					case -501:
						txt = "Err_Kakao_NOT_EXIST_TALK_USER";
						break;

					case -502:
						txt = "Err_Kakao_NOT_FRIEND";
						break;

					case -530:
						txt = "Err_Kakao_MSG_DISABLED";
						break;

					case -531:
						txt = "Err_Kakao_SENDER_RECEIVER_MONTHLY";
						break;

					case -532:
						txt = "Err_Kakao_SENDER_DAILY";
						break;

					default: break;
				}

				System.Action<bool> callback = delegate(bool b)
				{
				};
				yield return MessageBox.ShowOk(txt, callback, "Text_OK", 20000, false, string.Empty, string.Empty, false);
			}
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Same flow as RequestRestApiGet, with the body built by form.MakeForm(true).
	/// </summary>
	public IEnumerator RequestRestApiPost(string url, NetworkForm form, System.Action<string> onResponse)
	{
		var www = new BestHTTP.HTTPRequest(new System.Uri(url), BestHTTP.HTTPMethods.Post);
		www.SetHeader("Authorization", "Bearer " + GetAccessToken());
		www.AddHeader("KA", GetRestHeader());
		www.DisableCache = true;
		www.SetFields(form.MakeForm(true));
		www.ConnectTimeout = System.TimeSpan.FromSeconds(2);
		www.Timeout = System.TimeSpan.FromSeconds(10);
		www.Send();

		while (www.State < BestHTTP.HTTPRequestStates.Finished)
		{
			yield return null;
		}

		if (BestHTTP.HTTPRequestStates.Finished == www.State)
		{
			if (www.Response.IsSuccess)
			{
				Debug.Log(string.Format("[KakaoRestApi] RestApi: {0} - {1}", url, www.Response.DataAsText.Length));
				onResponse(www.Response.DataAsText);
			}
			else
			{
				Debug.Log(string.Format("[KakaoRestApi] Failed to RestApi: {0} - {1}", url, www.Response.Message));
				yield return StartCoroutine(ShowBadRequest(www.Response));
			}
		}
		else
		{
			Debug.Log(string.Format("[KakaoRestApi] Failed to RestApi: {0} - {1}", url, www.State));
		}
		yield return null;
	}

	/// <summary>
	/// Waits for initialization, then skips straight to RequestMe when an existing session is
	/// valid. Otherwise CheckSessionAndOpenLogin returns whether a session is already open; if it
	/// is not, the coroutine waits for a session callback. After that it allows one more second for
	/// a late OnSessionOpened before reporting failure.
	/// </summary>
	public IEnumerator LoginProcess(System.Action<bool> onLoginResult)
	{
		Debug.Log("[KakaoLogin] Wait for initializing.");
		while (!bInitialized)
		{
			yield return null;
		}

		CheckSessionProcess = true;
		if (!CheckSession())
		{
			CheckSessionProcess = true;
			using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
			{
				SessionOpened = cls.CallStatic<bool>("CheckSessionAndOpenLogin");
			}
			if (SessionOpened)
			{
				CheckSessionProcess = false;
			}

			Debug.Log("[KakaoLogin] Wait for login processing.");
			while (CheckSessionProcess)
			{
				yield return null;
			}

			if (!SessionOpened)
			{
				yield return new WaitForSeconds(1f);
			}

			if (!SessionOpened)
			{
				Debug.LogError ("[KakaoLogin] Failed to open session!");
				onLoginResult(false);
				yield break;
			}
		}
		else
		{
			SessionOpened = true;
			CheckSessionProcess = false;
		}

		Debug.Log("[KakaoLogin] KAHeader: " + GetRestHeader());
		// Native RequestMe answers through OnSuccess, OnNotSignedUp or OnSessionClosed, and each
		// of them clears the flag. The coroutine reports true whichever of them arrives.
		CheckSessionProcess = true;
		RequestMe();
		while (CheckSessionProcess)
		{
			yield return null;
		}
		
		onLoginResult(true);
	}
	
	/// <summary>
	/// Returns false when the platform is uninitialized or the native call throws.
	/// </summary>
	public bool CheckSession()
	{
		bool ret = false;
		if (bInitialized)
		{
			Debug.Log("[KakaoPlatform] Check Session");
			try
			{
				using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
				{
					ret = cls.CallStatic<bool>("CheckSession"); 
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		return ret;
	}

	public bool IsCompletedLogout
	{
		get
		{
			return bCompletedLogout;
		}
	}
	
	/// <summary>
	/// When the platform is uninitialized, this marks logout complete at once, since no native
	/// callback will come.
	/// </summary>
	public void Logout()
	{
		if (bInitialized)
		{
			bCompletedLogout = false;
			using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
			{
				cls.CallStatic("Logout");
			}
		}
		else
		{
			bCompletedLogout = true;
		}
	}

	public bool IsCompletedUnlink
	{
		get
		{
			return bCompletedUnlink;
		}
	}
	
	public void Unlink()
	{
		if (bInitialized)
		{
			bCompletedUnlink = false;
			using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
			{
				cls.CallStatic("Unlink");
			}
		}
		else
		{
			bCompletedUnlink = true;
		}
	}
	
	/// <summary>
	/// Waits for OnCompleteLogout to set bCompletedLogout; without initialization it returns at
	/// once.
	/// </summary>
	public IEnumerator LogoutProcess()
	{
		if (bInitialized)
		{
			Logout();
			while (!IsCompletedLogout)
			{
				yield return null;
			}
		}
		yield return null;
	}

	/// <summary>
	/// Waits for OnUnlinkSuccess to set bCompletedUnlink.
	/// </summary>
	public IEnumerator UnlinkProcess()
	{
		if (bInitialized)
		{
			Unlink();
			while (!IsCompletedUnlink)
			{
				yield return null;
			}
		}
		yield return null;
	}
	
	/// <summary>
	/// Does nothing before initialization; the native result comes back only through the callback
	/// methods.
	/// </summary>
	public void RequestMe()
	{
		if (bInitialized)
		{
			using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
			{
				cls.CallStatic("RequestMe");
			}
		}
	}

	public string GetRestHeader()
	{
		string ret = string.Empty;
		if (bInitialized)
		{
			using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
			{
				ret = cls.CallStatic<string>("GetRestHeader");
			}
		}
		return ret;
	}
	
	public string GetAccessToken()
	{
		string ret = string.Empty;
		if (bInitialized)
		{
			using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
			{
				ret = cls.CallStatic<string>("GetAccessToken");
			}
		}
		return ret;
	}

	void OnSessionOpened()
	{
		Debug.Log("[KakaoPlatform] OnSessionOpened");
		CheckSessionProcess = false;
		SessionOpened = true;
	}
	
	void OnSessionOpenFailed()
	{
		Debug.Log("[KakaoPlatform] OnSessionOpenFailed");
		CheckSessionProcess = false;
		SessionOpened = false;
	}
	
	void OnCompleteLogout()
	{
		Debug.Log("[KakaoPlatform] OnCompleteLogout");
		CheckSessionProcess = false;
		SessionOpened = false;
		bCompletedLogout = true;
	}
	
	/// <summary>
	/// Shows the session-out dialog only when the loaded scene index is above 1 and no scene is
	/// loading. Pressing OK loads scene 1.
	/// </summary>
	void OnSessionClosed(string msg)
	{
		Debug.Log("[KakaoPlatform] OnSessionClosed " + msg);
		CheckSessionProcess = false;
		if (Application.loadedLevel > 1 && !Application.isLoadingLevel)
		{
			StartCoroutine(SessionOut());
		}
	}
	
	void OnNotSignedUp()
	{
		Debug.Log("[KakaoPlatform] OnNotSignedUp");
		CheckSessionProcess = false;
	}
	
	void OnSuccess(string profileStr)
	{
		Debug.Log("[KakaoPlatform] OnSuccess " + profileStr);
		CheckSessionProcess = false;
	}
	
	void OnUnlinkSuccess()
	{
		Debug.Log("[KakaoPlatform] OnUnlinkSuccess");
		CheckSessionProcess = false;
		SessionOpened = false;
		bCompletedUnlink = true;
	}
	
	IEnumerator SessionOut()
	{
		System.Action<bool> callbackOk = delegate(bool param)
		{
			Application.LoadLevel(1);
		};

		yield return MessageBox.ShowOk("Text_SessionOut", callbackOk, "Text_OK", 10000, false, string.Empty, string.Empty, false);
	}

	/// <summary>
	/// The flag is set inside the try, so if the native call throws it is cleared and the wait loop
	/// ends at once. Otherwise the coroutine waits for OnMessageBlockSuccess or
	/// OnMessageBlockFailed.
	/// </summary>
	public IEnumerator ShowMessageBlockDialog()
	{
		if (bInitialized == false)
		{
			yield break;
		}

		try
		{
			using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
			{
				showMessageBlockDialog_process = true;
				cls.CallStatic("showMessageBlockDIalog");
			}
		}
		catch (System.Exception ex)
		{
			showMessageBlockDialog_process = false;
			Debug.LogException(ex);
		}

		while (showMessageBlockDialog_process)
		{
			yield return null;
		}
	}

	void OnMessageBlockSuccess(string blocked)
	{
		Debug.Log("[KakaoPlatform] OnMessageBlockSuccess " + blocked);
		showMessageBlockDialog_process = false;
	}

	void OnMessageBlockFailed(string error)
	{
		Debug.Log("[KakaoPlatform] OnMessageBlockFailed " + error);
		showMessageBlockDialog_process = false;
	}

	void OnApplicationPause(bool pausedState)
	{
	}
}
