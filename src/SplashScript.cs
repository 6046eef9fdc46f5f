/*
 * Runs the startup splash sequence. Start is a coroutine that first loops until three platform
 * permissions are granted and the version-specific notice has been acknowledged, with
 * OnPermissionBoxOk releasing its wait. It then adjusts the music stream volume, plays a
 * full-screen movie, restores the volume, fades each splash image in and out over a matching
 * background color, and loads scene 1. RingerMode and MasterVolume read and write the device's
 * audio state through Android Java calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SplashScript : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key under which the acknowledged notice version is stored.
	/// </summary>
	const string permission_str = "permission_box_opened";
	/// <summary>
	/// Shown one at a time in array order. BGColors is read at the same index, so it needs at least
	/// as many entries as Images.
	/// </summary>
	public UITexture[] Images;
	public Color[] BGColors;
	/// <summary>
	/// Each fade or stay phase takes roughly this many seconds, because curTime advances by the
	/// frame time divided by the value.
	/// </summary>
	public float BGFADE_TIME = 0.2f;
	public float FADEIN_TIME = 0.2f;
	public float STAY_TIME = 0.5f;
	public float FADEOUT_TIME = 0.2f;
	private Color baseBackgroundColor = Color.black;
	int curIndex = 0;
	float curTime = 0;
	public GameObject overlay_permission_msgbox;
	Camera myCamera;

	bool permissionBoxOk;

	/// <summary>
	/// Start waits in a loop until this sets permissionBoxOk, so the notice only moves on after
	/// this runs. It also stores the current version ID, so IsPermissionBoxOpened returns true
	/// until the major or minor version changes.
	/// </summary>
	public void OnPermissionBoxOk()
	{
		permissionBoxOk = true;
		PlayerPrefsScript.SetString(permission_str, CUR_PERMISSION_ID);
		Debug.Log("OnPermissionOk");
		if( overlay_permission_msgbox != null )
		{
			overlay_permission_msgbox.SetActive(false);
		}
	}

	/// <summary>
	/// For example, Major 1 and Minor 3 give "1_3". A new major or minor version therefore no
	/// longer matches the stored value, and the notice is shown again.
	/// </summary>
	string CUR_PERMISSION_ID
	{
		get
		{
			return string.Format("{0}_{1}", GameVersion.Major, GameVersion.Minor);
		}
	}

	/// <summary>
	/// Returns true only when a stored value exists and equals the current version ID. A missing,
	/// empty or older value returns false.
	/// </summary>
	public bool IsPermissionBoxOpened()
	{
		string str = PlayerPrefsScript.GetString(permission_str, null);
		if( string.IsNullOrEmpty(str) )
		{
			return false;
		}

		if( str == CUR_PERMISSION_ID )
		{
			return true;
		}

		return false;
	}

	IEnumerator Start()
	{
		while(true)
		{
			Debug.Log("Permission check");
			bool isPermissionBoxOpend = IsPermissionBoxOpened ();
			string[] permissions = new string[] {
				"RECEIVE_SMS", "WRITE_EXTERNAL_STORAGE", "READ_PHONE_STATE"
			};
			bool bPermissionIsOK = true;
			List<string> need_permissions = new List<string>();
			foreach( string perm in permissions )
			{
				if( !PlatformScript.CheckSelfPermission(perm) )
				{
					Debug.Log(string.Format("{0} is denied.", perm));
					bPermissionIsOK = false;
					need_permissions.Add( perm );
				}
			}

			// The notice is shown when any permission is missing or the current version has not
			// been acknowledged. In the second case need_permissions can be empty when passed to
			// RequestPermission.
			if( !bPermissionIsOK || !IsPermissionBoxOpened() )
			{
				if( overlay_permission_msgbox != null )
				{
					permissionBoxOk = false;
					overlay_permission_msgbox.SetActive(true);
					UITweener[] tweeners = overlay_permission_msgbox.GetComponentsInChildren<UITweener>();
					foreach( UITweener tweener in tweeners )
					{
						// Resetting before PlayForward makes the notice's tweens replay from the
						// start each time it reopens.
						tweener.ResetToBeginning();
						tweener.PlayForward();
					}

					while( !permissionBoxOk )
					{
						yield return null;
					}
				}

				PlatformScript.RequestPermission(need_permissions.ToArray());
			}
			else
			{
				if( overlay_permission_msgbox != null )
				{
					overlay_permission_msgbox.SetActive(false);
				}

				break;
			}
			// Waits one frame, then rechecks every permission from scratch, so the loop exits only
			// once all are granted and the notice is acknowledged.
			yield return null;
		}

		int mode = RingerMode;
		float prev_volumne= MasterVolume;
		int mute = PlayerPrefsScript.GetInt("BGMMute", 0);
		Debug.Log("[SplashScript.Start] mode : " + RingerMode + ", prev_volume : " + prev_volumne + " mute : " + mute);
		// The music stream is silenced unless the ringer mode is exactly 2 and the saved mute flag
		// is 0. Otherwise the current volume is capped by the saved BGM level, which defaults to 0
		// when unset.
		if( mode != 2 || mute != 0)
		{
			MasterVolume = 0.0f;
		}
		else
		{
			//저장된 볼륨으로 조절.
			float vol = PlayerPrefsScript.GetFloat("BGM", 0);
			MasterVolume = Mathf.Min(MasterVolume, vol);

		}

		string splashName = string.Format("Midavex_W_1280 720.mp4");
		Debug.Log("[=] Movie: "+splashName);
		Handheld.PlayFullScreenMovie(splashName, Color.black, FullScreenMovieControlMode.Hidden);

		// The music volume stays changed for this fixed time after the movie call, then goes back
		// to the level read before the change.
		yield return new WaitForSeconds(2.2f);

		MasterVolume = prev_volumne;

		for(int i = 0 ; i < Images.Length ; ++i)
		{
			Images[i].gameObject.SetActive(false);
		}

		myCamera = GetComponentInChildren<Camera>();
		baseBackgroundColor = myCamera.backgroundColor;
		curIndex = 0;
		while( curIndex < Images.Length )
		{
			// The background fades only when the next color differs from the current one.
			// baseBackgroundColor then becomes the start color for the next comparison.
			if( baseBackgroundColor != BGColors[curIndex] )
			{
				//background color  fade
				curTime = 0;
				while(curTime <= 1.0f)
				{
					// Capping the step at 0.1 s keeps a long frame from skipping the fade. With
					// 0.2 s and 60 fps, each frame adds about 0.0167/0.2 ≈ 0.083, so the loop ends
					// after about 13 frames. Clamp01 keeps the last alpha at SinFactor(1) even
					// though curTime passes 1.
					curTime += Mathf.Min(0.1f, Time.deltaTime)/BGFADE_TIME;
					float alpha = UtilFunctions.SinFactor( Mathf.Clamp01(curTime));
					myCamera.backgroundColor = Color.Lerp(baseBackgroundColor, BGColors[curIndex], alpha);
					yield return null;
				}
				baseBackgroundColor = BGColors[curIndex];
			}

			Images[curIndex].gameObject.SetActive(true);
			//fade in
			curTime = 0;
			while( curTime <= 1.0f )
			{
				curTime += Mathf.Min(0.1f, Time.deltaTime)/FADEIN_TIME;
				float alpha =  UtilFunctions.SinFactor( Mathf.Clamp01(curTime));
				Images[curIndex].alpha = alpha;
				yield return null;
			}

			//stay
			curTime = 0;
			while( curTime <= 1.0f )
			{
				curTime += Mathf.Min(0.1f, Time.deltaTime)/STAY_TIME;
				yield return null;
			}

			//fade out
			curTime = 0;
			while( curTime <= 1.0f )
			{
				curTime += Mathf.Min(0.1f, Time.deltaTime)/FADEOUT_TIME;
				// This mirrors the fade-in, so alpha moves from 1 - SinFactor(0) toward 1 -
				// SinFactor(1).
				float alpha = 1.0f - UtilFunctions.SinFactor( Mathf.Clamp01(curTime));
				Images[curIndex].alpha = alpha;
				yield return null;
			}
			Images[curIndex].gameObject.SetActive(false);

			curIndex += 1;
		}

		// Runs after the last image has faded out. If Images is empty, it follows the movie wait
		// directly.
		Application.LoadLevel(1);
	}

	/// <summary>
	/// Walks from the Unity player activity to the AudioManager service and returns getRingerMode.
	/// If any step yields null, it logs and returns 2, which sends Start into its unmuted branch.
	/// </summary>
	protected int RingerMode
	{
		get
		{
			AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			if (unityClass == null)
			{
				Debug.LogError("[RingerMode]unityClass is null.");
				return 2;
			}

			AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject> ("currentActivity");
			if( activity == null )
			{
				Debug.LogError("[RingerMode]currentActivity is null.");
				return 2;
			}

			AndroidJavaClass contextClass = new AndroidJavaClass ("android.content.Context");
			if (contextClass == null) 
			{
				Debug.LogError("[RingerMode]contextClass is null.");
				return 2;
			}

			AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
			if (context == null)
			{
				Debug.LogError("[RingerMode]context is null");
				return 2;
			}

			string AUDIO_SERVICE = contextClass.GetStatic<string>("AUDIO_SERVICE");
			Debug.Log("[RingMode]AUDIO_SERVICE : " + AUDIO_SERVICE);
			AndroidJavaObject audioManager = context.Call <AndroidJavaObject>("getSystemService", AUDIO_SERVICE);
			if (audioManager == null)
			{
				Debug.LogError("[RingerMode]audioManager is null");
				return 2;
			}

			int ringerMode = audioManager.Call<int>("getRingerMode");
			Debug.Log("[RingMode]getRingerMode : " + ringerMode.ToString());
			return ringerMode;
		}
	}

	/// <summary>
	/// The getter returns the music stream's current volume divided by its maximum, for example 7 /
	/// 15 ≈ 0.467. If a lookup yields null, it returns 2.0f.
	/// </summary>
	protected float MasterVolume
	{
		get
		{
			AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			if (unityClass == null)
			{
				Debug.LogError("[MasterVolume.get]unityClass is null.");
				return 2.0f;
			}

			AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject> ("currentActivity");
			if( activity == null )
			{
				Debug.LogError("[MasterVolume.get]currentActivity is null.");
				return 2.0f;
			}

			AndroidJavaClass contextClass = new AndroidJavaClass ("android.content.Context");
			if (contextClass == null) 
			{
				Debug.LogError("[MasterVolume.get]contextClass is null.");
				return 2.0f;
			}

			AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
			if (context == null)
			{
				Debug.LogError("[MasterVolume.get]context is null");
				return 2.0f;
			}

			string AUDIO_SERVICE = contextClass.GetStatic<string>("AUDIO_SERVICE");
			Debug.Log("[MasterVolume]AUDIO_SERVICE : " + AUDIO_SERVICE);

			AndroidJavaClass audioClass = new AndroidJavaClass("android.media.AudioManager");
			if( audioClass == null )
			{
				Debug.LogError("[MasterVolume.get]audioClass is null");
			}
			AndroidJavaObject audioManager = context.Call <AndroidJavaObject>("getSystemService", AUDIO_SERVICE);
			if (audioManager == null)
			{
				Debug.LogError("[MasterVolume.get]audioManager is null");
				return 2.0f;
			}

			int STREAM_MUSIC = audioClass.GetStatic<int>("STREAM_MUSIC");
			Debug.Log("[MasterVolume.get] stream_music : " + STREAM_MUSIC);
			int streamMaxVolume = audioManager.Call<int>("getStreamMaxVolume", STREAM_MUSIC);
			int streamVolume = audioManager.Call<int>("getStreamVolume", STREAM_MUSIC);

			Debug.Log("[MasterVolume.get] streamMaxVolume : " + streamMaxVolume.ToString() + ", streamVolume : " + streamVolume);
			return (float)streamVolume / (float)streamMaxVolume;

		}

		set
		{
			AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			if (unityClass == null)
			{
				Debug.LogError("[RingerMode]unityClass is null.");
				return ;
			}

			AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject> ("currentActivity");
			if( activity == null )
			{
				Debug.LogError("[RingerMode]currentActivity is null.");
				return ;
			}

			AndroidJavaClass contextClass = new AndroidJavaClass ("android.content.Context");
			if (contextClass == null) 
			{
				Debug.LogError("[RingerMode]contextClass is null.");
				return ;
			}

			AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
			if (context == null)
			{
				Debug.LogError("[RingerMode]context is null");
				return ;
			}

			string AUDIO_SERVICE = contextClass.GetStatic<string>("AUDIO_SERVICE");

			AndroidJavaClass audioClass = new AndroidJavaClass("android.media.AudioManager");
			if( audioClass == null )
			{
				Debug.LogError("[MasterVolume]audioClass is null");
			}
			AndroidJavaObject audioManager = context.Call <AndroidJavaObject>("getSystemService", AUDIO_SERVICE);
			if (audioManager == null)
			{
				Debug.LogError("[RingerMode]audioManager is null");
				return ;
			}

			int STREAM_MUSIC = audioClass.GetStatic<int>("STREAM_MUSIC");
			Debug.Log("[MasterVolume.get] stream_music : " + STREAM_MUSIC);
			int streamMaxVolume = audioManager.Call<int>("getStreamMaxVolume", STREAM_MUSIC);
			Debug.Log("[MasterVolume.get] stream_music : " + STREAM_MUSIC);
			// Converts the fraction back to a stream step, for example 15 * 0.467 rounds to 7.
			// Flags 0 are passed to setStreamVolume.
			int volume = Mathf.RoundToInt(streamMaxVolume*value);
			audioManager.Call("setStreamVolume", STREAM_MUSIC, volume, 0);
			Debug.Log("[MsterVolume] setStreamVolume : " + volume);

		}
	}
}
