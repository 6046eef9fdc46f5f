/*
 * Exposes Android platform services to a Unity game through static methods that use
 * AndroidJavaClass and AndroidJavaObject. These cover display size, battery state, SDK level,
 * memory, clipboard, permissions and install referrer, and they launch view or install intents.
 * Most calls catch exceptions, log them and return a default value. Initialize runs screen,
 * clipboard and push setup in that order. Push state is kept in static fields that the GCM
 * callbacks and SetPushEnable share with the "PushEnable" preference. Hero stats are written into
 * a native table and into checkLogDic by AddHeroStat, checked later by IsEqaulHeroStat or
 * IsEqaulHeroStatPlaying, and cleared by RelaseHeroStat.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System.Runtime.InteropServices;
using Snappy;
using LitJson;


public class PlatformScript : MonoBehaviour
{
	public static bool bGooglePlayInitialized = false;
	public static string AccountName = null;
	/// <summary>
	/// Holds the latest push registration id. InitializePushNotification resets it to empty, then
	/// fills it either straight from GCM or later through the registered callback.
	/// </summary>
	protected static string pushToken = null;
	
	/// <summary>
	/// Turns a null or empty token into string.Empty, so callers never receive null.
	/// </summary>
	public static string PushToken {
		get { 
			if( string.IsNullOrEmpty(pushToken) )
			{
				return string.Empty;
			}
			return pushToken; 
		}
	}
	
	
	#region DllImport
	/// <summary>
	/// Returns a pointer to a native character buffer. C copies the text out of it and then hands
	/// the pointer to ReleaseCharArray.
	/// </summary>
	[DllImport("SYRILIOClient")]
	private static extern IntPtr GetDeviceBatteryInfo();
	[DllImport("SYRILIOClient")]
	private static extern void ReleaseCharArray(IntPtr ptr);
	#endregion
	
	
	/// <summary>
	/// Initialize all platforms
	/// </summary>
	/// <returns></returns>
	public static System.Collections.IEnumerator Initialize()
	{
        // Calls the singletons first so they exist before the platform setup steps below run.
        KakaoPlatform.Instance();
        IabPlatform.Instance();
        CSAnalyzer.Initialize();
				
		// A failed step is only logged and setup goes on. InitializeClipboard and
		// InitializePushNotification return true whenever they don't throw, so in practice only
		// the screen-info warning can appear.
		if( false == InitializeScreenInfo() ) 	Debug.LogWarning ("[Platform] Failed to Initialize screen info");

		if( false == PlatformScript.InitializeClipboard () ) 	Debug.LogWarning ("[Platform] Failed to initialize clipboard");
		
		if( false == PlatformScript.InitializePushNotification () ) Debug.LogWarning ("[Platform] Failed to regist push notification");
		
		// Yields twice, so a caller that waits on this coroutine resumes no sooner than two frames
		// after it starts.
		yield return null;
		yield return null;
	}

	/// <summary>
	/// Guards IsBatteryCharging and GetBatteryInfo. Initialize never calls InitializeBatteryInfo,
	/// so it must be called on its own before those methods return real values.
	/// </summary>
	public static bool bInitializedBatteryInfo = false;
	private static AndroidJavaObject BatteryStatusObject = null;

	/// <summary>
	/// Extra keys and status constants are read from android.os.BatteryManager during
	/// initialization, so later lookups use the platform's own values rather than copies of them.
	/// </summary>
	private static string	ID_BatteryExtraLevel = null;
	private static string	ID_BatteryExtraScale = null;
	private static string	ID_BatteryExtraStatus = null;
	private static int		ID_BatteryStatusCharing = 0;
	private static int		ID_BatteryStatusFull = 0;
	public static bool InitializeBatteryInfo()
	{
	    try
		{
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

			AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
			AndroidJavaClass intentFilterClass = new AndroidJavaClass("android.content.IntentFilter");
			AndroidJavaObject intent = new AndroidJavaObject ("android.content.IntentFilter", new object[] { intentClass.GetStatic<string>("ACTION_BATTERY_CHANGED")} );
			// Registering with a null receiver returns the current sticky ACTION_BATTERY_CHANGED
			// Intent without installing a listener. Later reads come from this stored Intent.
			AndroidJavaObject batteryStatus = currentActivity.Call<AndroidJavaObject>("registerReceiver", new object[] { null, intent } );
			
			// BatteryManager ID
			AndroidJavaClass batteryManager = new AndroidJavaClass("android.os.BatteryManager");
			ID_BatteryExtraLevel = batteryManager.GetStatic<string>("EXTRA_LEVEL");
			ID_BatteryExtraScale = batteryManager.GetStatic<string>("EXTRA_SCALE");
			ID_BatteryExtraStatus = batteryManager.GetStatic<string>("EXTRA_STATUS");

			ID_BatteryStatusCharing = batteryManager.GetStatic<int>("BATTERY_STATUS_CHARGING");
			ID_BatteryStatusFull = batteryManager.GetStatic<int>("BATTERY_STATUS_FULL");
			
			// The flag becomes true only after every JNI lookup above has succeeded. Any exception
			// falls through to the code that sets it back to false.
			BatteryStatusObject = batteryStatus;
			bInitializedBatteryInfo = true;

			// Both results are thrown away. Because these calls run inside the try, a JNI failure
			// in them is caught here and the flag is reset to false.
			IsBatteryCharging ();
			GetBatteryInfo ();

			return true;
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}
		
		bInitializedBatteryInfo = false;
		
		return false;
	}

	public static bool IsBatteryCharging()
	{
		if( false == bInitializedBatteryInfo )
		return false;
		
		if( BatteryStatusObject != null )
		{
			// getIntExtra returns -1 when the extra is missing. Both the charging and the full
			// status count as charging.
			int status = BatteryStatusObject.Call<int>("getIntExtra", new object[]{ ID_BatteryExtraStatus, -1 } );
			return ( status == ID_BatteryStatusCharing || status == ID_BatteryStatusFull );
		}
		
		return false; 
	}

	public static float GetBatteryInfo()
	{
		if( false == bInitializedBatteryInfo )
			return 0.0f;
		
		if( BatteryStatusObject != null )
		{
			// The result is a fraction, not a percent: level 45 with scale 100 gives 0.45. If both
			// extras are missing, -1/-1 gives 1.0.
			int level = BatteryStatusObject.Call<int>("getIntExtra", new object[]{ ID_BatteryExtraLevel, -1 } );
			int scale = BatteryStatusObject.Call<int>("getIntExtra", new object[]{ ID_BatteryExtraScale, -1 } );
			
			return ((float)level / (float)scale );
		}
		
		return 0.0f; 
	}
	
	/// <summary>
	/// Filled by InitializeScreenInfo and swapped so that width is the longer side. A value of 0
	/// makes the getters fall back to Screen.
	/// </summary>
	private static int NativeWidth = 0;
	private static int NativeHeight = 0;
	
	/// <summary>
	/// Falls back to Screen.width, and logs the fallback, whenever screen info wasn't initialized
	/// or the stored width is 0.
	/// </summary>
	public static int GetNativeWidth() 
	{
		int result = 0;
		
		if( true == bInitializeScreenInfo && NativeWidth != 0 )
		{
			result = NativeWidth;
		}
		else
		{
			Debug.Log ("[PlatformScript] Failed to get native screen width.");
			result = Screen.width;
		}
		
		return result;
	}
	
	public static int GetNativeHeight() 
	{
		int result = 0;
		
		if( true == bInitializeScreenInfo && NativeHeight != 0 )
		{
			result = NativeHeight;
		}
		else
		{
			Debug.Log ("[PlatformScript] Failed to get native screen height.");
			result = Screen.height;
		}
		
		return result;
	}
	
	public static bool bInitializeScreenInfo = false;
	
	/// <summary>
	/// Resets the flag first, so a re-run that fails reports false. getRealMetrics reports the full
	/// physical display, and each using block disposes its JNI reference.
	/// </summary>
	public static bool InitializeScreenInfo()
	{
		bInitializeScreenInfo = false;

		try
		{
			using( AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer") )
			using( AndroidJavaClass displayMetricsClass = new AndroidJavaClass("android.util.DisplayMetrics") )
			using( AndroidJavaObject displayMetrics = new AndroidJavaObject("android.util.DisplayMetrics") )
			using( AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity") )
			using( AndroidJavaObject windowManager = currentActivity.Call<AndroidJavaObject>("getWindowManager") )
			using( AndroidJavaObject defaultDisplay = windowManager.Call<AndroidJavaObject>("getDefaultDisplay") )
			{
				defaultDisplay.Call("getRealMetrics", new object[]{ displayMetrics });

				NativeHeight = displayMetrics.Get<int>("heightPixels");
				NativeWidth = displayMetrics.Get<int>("widthPixels");
				
				bInitializeScreenInfo = true;
			}
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}
		
		// Swaps the sides so width is always the longer one. For example, 1080x2340 becomes
		// 2340x1080, and the swap is logged under "res".
		if( true == bInitializeScreenInfo && NativeWidth < NativeHeight )
		{
			Debug.Log ("[Platform] Width <-> height");
			int temp = NativeHeight;
			NativeHeight = NativeWidth;
			NativeWidth = temp;
			UserDataManager.Instance().WriteLog(string.Format("[ResSwap] {0} x {1}", NativeWidth, NativeHeight), "res");
		}


		
		return bInitializeScreenInfo;
	}
	
	
	
	/// <summary>
	/// One cached web view is reused by every OpenWebView call until CloseWebView destroys it.
	/// </summary>
	private static WebViewObject webViewObject = null;
	public static void OpenWebView( string url, int left, int top, int right, int bottom )
	{
		Debug.Log( string.Format("[OpenWebView] {0}, {1}x{2}, {3}x{4}", url, left, top, right, bottom ));

		// Created lazily on the first call. The three callbacks passed to Init only log the
		// messages they receive.
		if( webViewObject == null )
		{
			webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
			webViewObject.Init(
				(msg) => {
					Debug.Log( string.Format( "CallFromJS[{0}]", msg ) );
				},
				false,
				"Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53",
				(msg) => {
					Debug.Log( string.Format( "CallOnError[{0}]", msg ) );
				},
				(msg) => {
					Debug.Log( string.Format( "CallOnLoaded[{0}]", msg ) );
				},
				true
			);
		}
		
		// Left and top are used directly as margins. Right and bottom are inclusive pixel
		// coordinates turned into distances from the screen edge: with Screen.width 1920 and right
		// 1819, the right margin is 1920-1820 = 100.
		webViewObject.SetMargins(left, top, Screen.width-(right+1), Screen.height-(bottom+1));
		webViewObject.LoadURL(url);
		webViewObject.SetVisibility(true);
	}
	
	public static void CloseWebView()
	{
		// Hides the view, destroys its GameObject and clears the field, so the next OpenWebView
		// builds a fresh view.
		if( webViewObject != null )
		{
			webViewObject.SetVisibility(false);
			Destroy( webViewObject.gameObject );
			webViewObject = null;
		}
	}



	
	
	private static string[] senderIDs = new string[]{};
	private static bool bInitializedPushNotification = false;

	public static bool InitializePushNotification()
	{
		// The sender id comes from AssetBundleManager's pushId. The array is kept so SetPushEnable
		// can pass it to Register later.
		senderIDs = new string[]{ AssetBundleManager.Instance ().pushId };
		GCM.Initialize ();

		if( 0 < senderIDs.Length )
		Debug.Log( "[GCM] SenderID: " + senderIDs[0] );

		
		// Set callback method.
		GCM.SetErrorCallback (errorId => {
			Debug.LogError( "[GCM] " + errorId );
		});
		
		// A payload that has a "message" key is shown as a toast, and the whole table is logged as
		// JSON.
		GCM.SetMessageCallback( table => {
			// Show message using toast.
			if( table.ContainsKey( "message" ) )
			GCM.ShowToast( table["message"] as string );
			Debug.Log( "[GCM] Message: " + Json.Serialize(table) );
		});
		
		GCM.SetRegisteredCallback( registrationId => {
			// Stores the id that arrives asynchronously after Register and also writes it to the
			// "gcm" log.
			pushToken = registrationId;
			Debug.Log( "[GCM] Registerted: " + registrationId );
			UserDataManager.Instance ().WriteLog (registrationId, "gcm");
		});
		
		GCM.SetUnregisteredCallback ( registrationId => {
			Debug.Log( "[GCM] Unregistered: " + registrationId );
		});    
		
		GCM.SetDeleteMessagesCallback(total => {
			Debug.Log( "[GCM] DeleteMessages: " + total );
		});



		// Get registration ID.
		pushToken = string.Empty;
		
		// The preference defaults to 1, which means push stays on unless it was turned off.
		bool bPushEnable = ( 1 == PlayerPrefsScript.GetInt( "PushEnable", 1 ) ) ? true : false;
		// When the device is not registered and the preference is off, it stays unregistered and
		// the token stays empty. When it is already registered, the id is read directly whatever
		// the preference says.
		if( false == GCM.IsRegistered() ) 
		{
			// Not registered.
			if( true == bPushEnable )
			{
				GCM.Register (senderIDs);
			}
		}
		else
		{
			// Registered.
			pushToken = GCM.GetRegistrationId();
		}
		
		// Set even while a Register call is still pending. SetPushEnable does nothing until this
		// flag is true.
		bInitializedPushNotification = true;
		return true;
	}

	/// <summary>
	/// Keyed by (hero No, camp), where AddHeroStat uses camp 0 for "Player" and 1 for "Monster".
	/// Each value holds the stat text recorded for that pair, with later records appended.
	/// </summary>
	private static Dictionary<KeyValuePair<int,int>, string> checkLogDic = new Dictionary<KeyValuePair<int, int>, string>();

	

	/// <summary>
	/// Does nothing before push initialization or when the saved preference already equals bEnable.
	/// Otherwise it saves the new value and then unregisters or registers with the senderIDs set
	/// during initialization.
	/// </summary>
	public static void SetPushEnable( bool bEnable )
	{
		Debug.Log ("[PlatformScript] SetPushEnable " + bEnable);
		
		if( false == bInitializedPushNotification )
		return;
		
		bool bPushEnable = ( 1 == PlayerPrefsScript.GetInt( "PushEnable", 1 ) ) ? true : false;
		if( bPushEnable == bEnable )
		return;
		
		PlayerPrefsScript.SetInt( "PushEnable", bEnable ? 1 : 0 );
		
		
		
		if( bEnable == false )
		{
			if( GCM.IsRegistered() == true )
			GCM.Unregister ();
		}
		else if( true == bEnable	&& GCM.IsRegistered() == false )
		{
			GCM.Register (senderIDs);
		}
	}
	
	/// <summary>
	/// 안드로이드 버전을 얻어옴.
	/// </summary>
	/// <returns>The s d k version.</returns>
	public static int GetSDKVersion()
	{
		int version = 0;
		try
		{
			using (AndroidJavaClass buildClass = new AndroidJavaClass("android.os.Build$VERSION"))
			{
				int intValue = buildClass.GetStatic<int>("SDK_INT");
				version = intValue;
			}
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}
		return version;
	}

	/// <summary>
	/// Saves the last path seen in preferences. When Unity returns an empty path, the saved one is
	/// used instead. The result is written back on every call, so if both are empty, empty is
	/// returned and stored.
	/// </summary>
	public static string GetPersistentDataPath ()
	{
		string path = Application.persistentDataPath;
		string prefPath = PlayerPrefsScript.GetString ("persistentDataPath", path);
		
		if (string.IsNullOrEmpty (path))
		{
			Debug.LogError( "[PlatformScript] persistentDataPath is empty! -> " + prefPath );
			path = prefPath;
		}
		
		PlayerPrefsScript.SetString ("persistentDataPath", path);
		
		return path;
	}

	/// <summary>
	/// Asks the Java plugin to set itself up. It returns true even when that call threw.
	/// </summary>
	public static bool InitializeClipboard()
	{
		try
		{
			using (AndroidJavaClass lPlugin = new AndroidJavaClass("com.zalnevan.unityplugin.SystemPlatform"))
			{
				lPlugin.CallStatic ("Initialize");
			}
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}

		return true;
	}

	/// <summary>
	/// Passes the label and text to the plugin. Failures are only logged.
	/// </summary>
	public static void SetClipboard( string label, string value )
	{
		try
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.zalnevan.unityplugin.SystemPlatform"))
			{
				plugin.CallStatic ("SetClipboard", label, value);
			}
		}

		catch(Exception e)
		{
            Debug.LogException(e);
		}
	}

	/// <summary>
	/// Returns string.Empty when the plugin call throws. Otherwise it returns whatever the plugin
	/// gives back.
	/// </summary>
	public static string GetClipboard ()
	{
		string value = string.Empty;
		
		try
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.zalnevan.unityplugin.SystemPlatform"))
			{
				value = plugin.CallStatic<string> ("GetClipboard");
			}
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}
		return value;
	}

	/// <summary>
	/// Asks the Java plugin for GetClientKey first. Only if that throws does it log the error and
	/// try the native GetDeviceBatteryInfo entry. It returns string.Empty when both fail.
	/// </summary>
	public static string C()
	{
		string value = string.Empty;
		
		try
		{
			UserDataManager.Instance ().WriteLog ("==Try Start Step01==", "Error_JAVA_BatteryInfo");
			using (AndroidJavaClass lPlugin = new AndroidJavaClass("com.zalnevan.unityplugin.SystemPlatform"))
			{
                value = lPlugin.CallStatic<string>("GetClientKey");
			}

		}
		catch(Exception e)
		{
            Debug.LogException(e);
			UserDataManager.Instance ().WriteLog (e.ToString(),"Error_JAVA_BatteryInfo");
			UserDataManager.Instance ().WriteLog ("==Try Start Step02==", "Error_ANSI_BatteryInfo");
			try
			{
				IntPtr ptr = GetDeviceBatteryInfo();
				// Copies exactly 32 bytes into a managed string before the native buffer is
				// released. After ReleaseCharArray the pointer must not be read.
				value = Marshal.PtrToStringAnsi( ptr, 32 );
				ReleaseCharArray( ptr );
			}
			catch(Exception e2)
			{
                Debug.LogException(e2);
				UserDataManager.Instance ().WriteLog (e2.ToString(),"Error_ANSI_BatteryInfo");
			}
		}
		return value;
	}


	
	
	

    /// <summary>
    /// The only instance member. It logs the screen size and focus state whenever the app gains or
    /// loses focus.
    /// </summary>
    public void OnApplicationFocus(bool focusStatus)
    {
        Debug.Log(string.Format("[OnApplicationFocus] {0} x {1} : {2}", Screen.width, Screen.height, focusStatus));
    }

	/// <summary>
	/// Builds an ACTION_VIEW Intent for the parsed URI and starts it from the current Unity
	/// activity. Errors are only logged.
	/// </summary>
	public static void IntentUri( string uri ) 
	{
		Debug.Log ("[IntentUri] " + uri );

		try
		{
			// create the UriBuilder
			AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
			// create the intent
			AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
			AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
			
			// setAction and setData return the Intent itself, which is why Call<AndroidJavaObject>
			// is used.
			intentObject.Call<AndroidJavaObject>("setAction",intentClass.GetStatic<string>("ACTION_VIEW"));
			intentObject.Call<AndroidJavaObject>("setData",uriClass.CallStatic<AndroidJavaObject>("parse",uri));
			// get the current activity
			AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");
			// start the activity
			currentActivity.Call ("startActivity", intentObject);
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}
	}

	/// <summary>
	/// Filled field by field from the plugin's memory object. All fields stay 0 or false when that
	/// call fails.
	/// </summary>
	public struct MemoryInfo
	{
		public long availMem;
		public long totalMem;
		public long threshold;
		public bool lowMemory;
	}

	public static void InstallApk( string path ) 
	{
		path = "file://" + path;

		Debug.Log ("[InstallApk] " + path );
		
		try
		{
			// create the UriBuilder
			AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
			// create the intent
			AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
			AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
			
			intentObject.Call<AndroidJavaObject>("setAction",intentClass.GetStatic<string>("ACTION_VIEW"));
			// FLAG_ACTIVITY_NEW_TASK is set, and the data is typed as an Android package archive
			// so the system hands it to the package installer.
			intentObject.Call<AndroidJavaObject>("setFlags", intentClass.GetStatic<int>("FLAG_ACTIVITY_NEW_TASK"));
			intentObject.Call<AndroidJavaObject>("setDataAndType",
				uriClass.CallStatic<AndroidJavaObject>("parse",path),"application/vnd.android.package-archive");
			// get the current activity
			AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");
			// start the activity
			currentActivity.Call ("startActivity", intentObject);
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}
	}

	/// <summary>
	/// Looks in three places in order: the activity's static DeepLink, the saved "referrer"
	/// preference, then the plugin receiver's referrerString. Only a value from the last source is
	/// saved back to preferences.
	/// </summary>
	public static string GetInstallReferrer()
	{
		string referrer = null;

		// This first lookup is not inside a try, so a JNI failure here reaches the caller.
		using( AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer") )
		using( AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity"))
		{
			referrer = currentActivity.GetStatic<string>("DeepLink");
		}
		
		if( string.IsNullOrEmpty(referrer) )
		{
			referrer = PlayerPrefsScript.GetString ("referrer", null);
		}

		if( false == string.IsNullOrEmpty(referrer) )
		{
			return referrer;
		}

		// Library referrer
		try 
		{
			using( AndroidJavaClass inr = new AndroidJavaClass ("com.zalnevan.unityplugin.InstallReferrerReceiver") )
			{
				referrer = inr.GetStatic<string>("referrerString");
			}
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}

		if( false == string.IsNullOrEmpty(referrer) )
		{
			PlayerPrefsScript.SetString("referrer", referrer);
		}

		return referrer;
	}

	/// <summary>
	/// Returns -1 when the plugin call fails.
	/// </summary>
	public static int GetPackageSignatureCode()
	{
		int rv = -1;
		try 
		{
			using (AndroidJavaClass px = new AndroidJavaClass("com.zalnevan.unityplugin.SystemPlatform"))
			{
				rv = px.CallStatic<int>("GetSignature");
			}
			
		} catch(Exception e) 
		{
            Debug.LogException(e);
		}
		return rv;
	}

	public static MemoryInfo GetMemoryInfo ()
	{
		MemoryInfo info;
		info = new MemoryInfo ();
		try 
		{
			using (AndroidJavaClass px = new AndroidJavaClass("com.zalnevan.unityplugin.SystemPlatform"))
			{
				AndroidJavaObject obj = px.CallStatic<AndroidJavaObject>("GetMemoryInfo");
				info.availMem = obj.Get<long>("availMem");
				info.totalMem = obj.Get<long>("totalMem");
				info.threshold = obj.Get<long>("threshold");
				info.lowMemory = obj.Get<bool>("lowMemory");
			}
			
		} catch(Exception e) 
		{
            Debug.LogException(e);
		}

		return info;
	}

	/// <summary>
	/// Returns 0 when the plugin call fails.
	/// </summary>
	public static long GetTickCount ()
	{
		long result = 0;
		try 
		{
			using (AndroidJavaClass px = new AndroidJavaClass("com.zalnevan.unityplugin.SystemPlatform"))
			{
				result = px.CallStatic<long>("GetTickCount");
			}
			
		} catch(Exception e) 
		{
            Debug.LogException(e);
		}
		return result;
	}
	
	/// <summary>
	/// Records a hero's stats in the native table through add and keeps matching text in
	/// checkLogDic. Monsters are recorded only in the four arena world types, while players are
	/// recorded in every world type.
	/// </summary>
	public static void AddHeroStat(string tag, WORLD_TYPE type, CharacterStatInfo info)
	{
		switch( type )
		{
		case WORLD_TYPE.ARENA_DEFENCE_DECK:
		case WORLD_TYPE.ARENA_OFFENSE:
		case WORLD_TYPE.GUILDARENA:
		case WORLD_TYPE.GUILDARENA_DEFENCE_DECK:
			if( tag.Equals("Monster") ) 
			{
				add( 1, info.No, info.ATK, info.DEF, info.HP, info.HPMaximum, info.CriRate, info.CriDmgRate, info.AccuracyRate, info.ResistRate, info.AtkSpeed);

				var kp = new KeyValuePair<int,int>(info.No, 1);
				// A repeated (No, camp) key gets an "ADDLOG" entry appended directly to the
				// existing text with no separator, so earlier records are kept.
				if( checkLogDic.ContainsKey( kp ) )
				{
					string addLog = string.Format("ADDLOG CAMP [{0}] ID [{1}] ATK [{2}] DEF [{3}] HP [{4}] MAXHP [{5}] CriRate [{6}] CriDmgRate [{7}] AccuracyRate [{8}] ResistRate [{9}] AtkSpeed [{10}]", 
					                              1, info.No, info.ATK, info.DEF, info.HP, info.HPMaximum, info.CriRate, info.CriDmgRate, info.AccuracyRate, info.ResistRate, info.AtkSpeed);
					checkLogDic[kp] += addLog;
				}
				else
				{
					string addLog = string.Format("CAMP [{0}] ID [{1}] ATK [{2}] DEF [{3}] HP [{4}] MAXHP [{5}] CriRate [{6}] CriDmgRate [{7}] AccuracyRate [{8}] ResistRate [{9}] AtkSpeed [{10}]", 
					                              1, info.No, info.ATK, info.DEF, info.HP, info.HPMaximum, info.CriRate, info.CriDmgRate, info.AccuracyRate, info.ResistRate, info.AtkSpeed);
					checkLogDic.Add( kp, addLog );
				}
			}
			break;
		}

		if( tag.Equals("Player") ) 
		{
			add( 0, info.No, info.ATK, info.DEF, info.HP, info.HPMaximum, info.CriRate, info.CriDmgRate, info.AccuracyRate, info.ResistRate, info.AtkSpeed);
			
			var kp = new KeyValuePair<int,int>(info.No, 0);
			if( checkLogDic.ContainsKey( kp ) )
			{
				string addLog = string.Format("ADDLOG CAMP [{0}] ID [{1}] ATK [{2}] DEF [{3}] HP [{4}] MAXHP [{5}] CriRate [{6}] CriDmgRate [{7}] AccuracyRate [{8}] ResistRate [{9}] AtkSpeed [{10}]", 
				                              0, info.No, info.ATK, info.DEF, info.HP, info.HPMaximum, info.CriRate, info.CriDmgRate, info.AccuracyRate, info.ResistRate, info.AtkSpeed);
				checkLogDic[kp] += addLog;
			}
			else
			{
				string addLog = string.Format("CAMP [{0}] ID [{1}] ATK [{2}] DEF [{3}] HP [{4}] MAXHP [{5}] CriRate [{6}] CriDmgRate [{7}] AccuracyRate [{8}] ResistRate [{9}] AtkSpeed [{10}]", 
				                              0, info.No, info.ATK, info.DEF, info.HP, info.HPMaximum, info.CriRate, info.CriDmgRate, info.AccuracyRate, info.ResistRate, info.AtkSpeed);
				checkLogDic.Add( kp, addLog );
			}
		}
	}

	/// <summary>
	/// Compares each stored character against the native table using the same camp ids as
	/// AddHeroStat. A non-zero isEqaulStat code is a mismatch and is reported through result, and a
	/// null result skips all reporting.
	/// </summary>
	public static void IsEqaulHeroStat(WORLD_TYPE type, UserPlayData userPlayData, Action<string> result)
	{
		Action<string, List<UserPlayData.UserPlayCharacter>> CheckStat = (string tag, List<UserPlayData.UserPlayCharacter> lstCharacter) => {
			// An empty list is reported as "Empty Data" for that tag, and no comparison is made.
			if( lstCharacter.Count <= 0 ) 
			{
				if( null != result )
				{
					result(string.Format("Hero Stat.. Empty Data {0}", tag));
				}
				return;
			}
			
			int identity = 1;
			
			if( tag.Equals("Player") ) identity = 0;
			
			for( int i = 0; i < lstCharacter.Count; i++ )
			{
				UserPlayData.UserPlayCharacter ch = lstCharacter[i];
				if( ch == null ) continue;
				
				// The rate values are converted with Convert.ToSingle to fit the native float
				// parameters.
				int equal = isEqaulStat(identity, ch.vnum, ch.atk, ch.def, ch.hp, ch.hp_maximum, Convert.ToSingle(ch.cri_rate), Convert.ToSingle(ch.cri_dmgrate), Convert.ToSingle(ch.accuracy_rate), Convert.ToSingle(ch.resist_rate), Convert.ToSingle(ch.atk_speed));
				if( equal != 0 )
				{
					if( null != result )
					{
						result(string.Format("EqaulStat - {0}", equal));
						result(string.Format("=> Equal HeroStat Failed.. Indentity [{0}] ID [{1}]", tag, ch.vnum));
					}
				}
			}
		};

		if( userPlayData == null ) return;
		
		// Arena world types check opponents as camp 1 as well as the player's characters. All
		// other types check only the player's characters.
		switch( type )
		{
		case WORLD_TYPE.ARENA_DEFENCE_DECK:
		case WORLD_TYPE.ARENA_OFFENSE:
		case WORLD_TYPE.GUILDARENA:
		case WORLD_TYPE.GUILDARENA_DEFENCE_DECK:
			{
				CheckStat("Player", userPlayData.characters);
				CheckStat("Opponents", userPlayData.opponents);
			} 
			break;
		default:
			{
				CheckStat("Player", userPlayData.characters);
			}
			break;
		}
	}

	/// <summary>
	/// Checks live PlayerController stats against the native table. Tags other than Player or
	/// Monster get identity -1, which never matches a camp recorded by AddHeroStat.
	/// </summary>
	public static void IsEqaulHeroStatPlaying(GameObject[] userPlayData, WORLD_TYPE type)
	{ 
		if( userPlayData == null || userPlayData.Length == 0 )
		{
			return;
		}

		string errorString = string.Empty;

		for(int i = 0; i < userPlayData.Length; ++i)
		{
			GameObject obj = userPlayData[i];

			if(obj == null) 
				continue;
			
			PlayerController pc = obj.GetComponent<PlayerController>();
			int identity = -1;
			
			if( pc.tag.Equals("Player") ) identity = 0;
			else if( pc.tag.Equals("Monster") ) identity = 1;
			
			int equal = isEqaulStat(identity, pc.characterInfo.No, pc.characterInfo.ATK, pc.characterInfo.DEF, pc.characterInfo.HP, pc.characterInfo.HPMaximum, Convert.ToSingle(pc.characterInfo.CriRate), Convert.ToSingle(pc.characterInfo.CriDmgRate), Convert.ToSingle(pc.characterInfo.AccuracyRate), Convert.ToSingle(pc.characterInfo.ResistRate), Convert.ToSingle(pc.characterInfo.AtkSpeed));
			if( equal != 0 )
			{
				errorString += string.Format("EqaulStat - {0}", equal);
				// Any mismatch sets Battle.playCheck and adds the world type and current stats to
				// errorString. The text says NO_KEY when checkLogDic has no record for that (No,
				// identity) pair.
				Battle.playCheck = true;
				
				var kp = new KeyValuePair<int,int>(pc.characterInfo.No, identity);
				
				if( checkLogDic.ContainsKey( kp ) )
				{
					errorString += string.Format("World - {0}", type);
					errorString += string.Format("DIFF STAT ID [{0}] TAG [{1}] ATK [{2}] DEF [{3}] HP [{4}] MAXHP [{5}] CriRate [{6}] CriDmgRate [{7}] AccuracyRate [{8}] ResistRate [{9}] AtkSpeed [{10}]", 
						pc.characterInfo.No, identity, pc.characterInfo.ATK, pc.characterInfo.DEF, pc.characterInfo.HP, pc.characterInfo.HPMaximum, pc.characterInfo.CriRate, pc.characterInfo.CriDmgRate, pc.characterInfo.AccuracyRate, pc.characterInfo.ResistRate, pc.characterInfo.AtkSpeed);
				}
				else
				{
					errorString += string.Format("World - {0}", type);
					errorString += string.Format("NO_KEY DIFF STAT ID [{0}] TAG [{1}] ATK [{2}] DEF [{3}] HP [{4}] MAXHP [{5}] CriRate [{6}] CriDmgRate [{7}] AccuracyRate [{8}] ResistRate [{9}] AtkSpeed [{10}]", 
						pc.characterInfo.No, identity, pc.characterInfo.ATK, pc.characterInfo.DEF, pc.characterInfo.HP, pc.characterInfo.HPMaximum, pc.characterInfo.CriRate, pc.characterInfo.CriDmgRate, pc.characterInfo.AccuracyRate, pc.characterInfo.ResistRate, pc.characterInfo.AtkSpeed);
				}
			}
		}

		// When at least one mismatch was found, every checkLogDic entry is added and the whole
		// text is written as a single log.
		if( false == string.IsNullOrEmpty (errorString) )
		{
			List<KeyValuePair<int, int>> keys = new List<KeyValuePair<int, int>>(checkLogDic.Keys);

			int count = keys.Count;
			for(int i = 0; i < count; ++i)
			{
				errorString += string.Format("\nkey1 - {0}, key2 - {1}, Text - {2}", keys[i].Key, keys[i].Value, checkLogDic[ keys[i] ] );
			}
			
			UserDataManager.Instance().WriteLog( errorString, "Hero StatEqual Playing" );
		}
	}
	
	/// <summary>
	/// Clears both the text log and the native table, so the two stay in step before heroes are
	/// recorded again.
	/// </summary>
	public static void RelaseHeroStat()
	{
		checkLogDic.Clear ();

		release();
	}
	
	
	/// <summary>
	/// Prefixes the short name, so "CAMERA" becomes "android.permission.CAMERA". Returns false if
	/// the plugin call fails.
	/// </summary>
	public static bool CheckSelfPermission(string permission)
	{
		try
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.zalnevan.unityplugin.SystemPlatform"))
			{
				string permissionName = string.Format ("android.permission.{0}", permission);
				return plugin.CallStatic<bool> ("CheckSelfPermission", permissionName);
			}
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}
		return false;
	}

	/// <summary>
	/// Uses the same "android.permission." prefix and returns false if the plugin call fails.
	/// </summary>
	public static bool ShouldShowRequestPermissionRationale(string permission)
	{
		try
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.zalnevan.unityplugin.SystemPlatform"))
			{
				string permissionName = string.Format ("android.permission.{0}", permission);
				return plugin.CallStatic<bool> ("ShouldShowRequestPermissionRationale", permissionName);
			}
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}
		return false;
	}
	
	public static void RequestPermission( string[] permissions )
	{
		try
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.zalnevan.unityplugin.SystemPlatform"))
			{
				// Builds the full permission names in the same order as the input and sends them
				// to the plugin in one request.
				string[] requestPermissions = new string[permissions.Length];
				
				for(int i = 0; i < permissions.Length; ++i)
				{
					string permissionName = string.Format ("android.permission.{0}", permissions[i]);
					requestPermissions[i] = permissionName;	
				}
				
				plugin.CallStatic ("RequestPermission", requestPermissions);
			}
		}
		catch(Exception e)
		{
            Debug.LogException(e);
		}
	}

    #region DllImport
    /// <summary>
    /// The native add, isEqaulStat and release calls share the (camp, key) pairing used with
    /// checkLogDic. Argument order and types must match the native signatures exactly.
    /// </summary>
    [DllImport("SYRILIOClient", EntryPoint = "add")]
    private static extern void add(int camp, int key, int _atk, int _def, int _hp, int _hpMax, float _criRate, float _criDmgRate, float _accuracyRate, float _resisRate, float _atkSpeed);

    [DllImport("SYRILIOClient", EntryPoint = "isEqaulStat")]
    private static extern int isEqaulStat(int camp, int key, int _atk, int _def, int _hp, int _hpMax, float _criRate, float _criDmgRate, float _accuracyRate, float _resisRate, float _atkSpeed);

    [DllImport("SYRILIOClient", EntryPoint = "release")]
    private static extern void release();
    #endregion
}
