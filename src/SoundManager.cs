/*
 * Keeps one persistent audio manager. Background music plays on its own AudioSource and fades out
 * before each change. One-shot effects reuse a pool of spawned AudioSource objects, while looping
 * effects attach an AudioSource to the caller's object and return an integer handle for StopSound.
 * Volumes and mutes are read from PlayerPrefsScript on every access, and each setter calls
 * UpdateVolume to rescale the music and the handle-tracked sources.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(AudioSource))]
public class SoundManager : MonoBehaviour
{
	static SoundManager instance = null;
	
	private const float MinDistance = 12;
	private const float MaxDistance = 18.5f;
	private const float FadeTime = 1;

	public float BGMVolume
	{
		get { return PlayerPrefsScript.GetFloat("BGM", 0.45f); }
		set { PlayerPrefsScript.SetFloat("BGM", value); UpdateVolume(); }
	}
	
	public float SFXVolume
	{
		get { return PlayerPrefsScript.GetFloat("SFX", 1); }
		set { PlayerPrefsScript.SetFloat("SFX", value); UpdateVolume(); }
	}
	
	public bool BGMMute
	{
		get { return 1 == PlayerPrefsScript.GetInt("BGMMute", 0); }
		set { PlayerPrefsScript.SetInt("BGMMute", value ? 1 : 0); UpdateVolume(); }
	}
	
	public bool SFXMute
	{
		get { return 1 == PlayerPrefsScript.GetInt("SFXMute", 0); }
		set { PlayerPrefsScript.SetInt("SFXMute", value ? 1 : 0); UpdateVolume(); }
	}

	private bool InStopProcess = false;

	private struct SoundSourceInfo
	{
		public AudioSource source;
		public float volume;
	}

	/// <summary>
	/// Slots for handle-based looping sounds; a handle is an index into this list, and a slot
	/// becomes reusable once its source is destroyed.
	/// </summary>
	List<SoundSourceInfo> sources = new List<SoundSourceInfo>();

	/// <summary>
	/// Pool for one-shot effects, reused while idle; OnLevelWasLoaded empties the list.
	/// </summary>
	List<GameObject> instanceObjects = new List<GameObject>();

	/// <summary>
	/// Per-track scale for the music, multiplied with realBGMVolume; e.g. BGM 0.45 with a track at
	/// 0.8 gives 0.36.
	/// </summary>
	private float original_volume = 1;

	protected float realBGMVolume { get { return BGMMute ? 0 : BGMVolume; } }
	protected float realSFXVolume { get { return SFXMute ? 0 : SFXVolume; } }

	public static SoundManager Instance()
	{
		// Finds or creates the object named SoundManagerObject and takes its component.
		if( SoundManager.instance == null ) {
			GameObject go = GameObject.Find("SoundManagerObject");
			if( go == null ) {
				go = new GameObject("SoundManagerObject");
				SoundManager.instance = go.AddComponent<SoundManager>();
			}
			SoundManager.instance = go.GetComponent<SoundManager>();
		}

		return SoundManager.instance;
	}

	void Awake()
	{
		// The first instance survives scene loads; any later copy destroys its own object.
		if( SoundManager.instance == null ) {
			SoundManager.instance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
		}
	}

	void OnLevelWasLoaded()
	{
		instanceObjects.Clear();
	}

	// Background Music
	public void	PlayBGM( AudioClip clip, float original_volume, bool bLooping = true, bool isUnLoad = true )
	{
		Debug.Log( "PlayBGM: " + clip.name );
		StartCoroutine( PlayMusic( clip, original_volume, bLooping, isUnLoad));
	}
	
	// Background Music
	public void StopBGM()
	{
		Debug.Log( "StopBGM" );
		StartCoroutine (StopMusic (true));
	}

	public void PlaySound( AudioClip clip, Vector3 pos, float volume = 1, bool b2DSound = false )
	{
		if( clip == null || realSFXVolume == 0 ) {
			return;
		}

		GameObject go = null;

		// Picks the last idle pooled source, unless an idle one already holds this clip, which
		// wins at once; e.g. with idle B holding x and idle C holding y, both clip y and clip z
		// get C.
		for( int i = 0 ; i < instanceObjects.Count; i ++ ) {
			if( false == instanceObjects[i].audio.isPlaying ) {
				go = instanceObjects[i];
				if( instanceObjects[i].audio.clip == clip ) {
					break;
				}
			}
		}

		// With no idle source a new one is added, named from the pool size, e.g. Sound03.
		if( go == null ) {
			go = new GameObject(string.Format("Sound{0:D2}", instanceObjects.Count));
			go.AddComponent<AudioSource>();
			go.audio.playOnAwake = false;
			go.audio.loop = false;
			instanceObjects.Add(go);
		}

		go.audio.clip = clip;
		// 3D sounds fade linearly between 12 and 18.5 units.
		if( !b2DSound ) {
			go.transform.position = pos;
			go.audio.rolloffMode = AudioRolloffMode.Linear;
			go.audio.minDistance = MinDistance;
			go.audio.maxDistance = MaxDistance;
		}
		go.audio.volume = realSFXVolume * volume;
		go.audio.Play();
	}

	public int PlaySound( AudioClip clip, GameObject transform, float volume, bool bLooping )
	{
		// Returns -1 without adding a source when effects are muted or at zero, or the clip or
		// target is missing.
		if (realSFXVolume == 0 || transform == null|| clip == null) {
			return -1;
		}

		AudioSource source = transform.AddComponent<AudioSource> ();
		source.clip = clip;
		source.loop = bLooping;
		source.volume = realSFXVolume * volume;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.minDistance = MinDistance;
		source.maxDistance = MaxDistance;
		source.Play ();

		// The handle is the first slot whose source has been destroyed, or else a new slot at the
		// end.
		int free = sources.Count;
		for (int i = 0; i < sources.Count; ++i)
		{
			if (null == sources[i].source || null == sources[i].source.gameObject)
			{
				free = i;
				break;
			}
		}

		SoundSourceInfo info = new SoundSourceInfo ();
		info.source = source;
		info.volume = volume;
		if (free == sources.Count)
			sources.Add (info);
		else
			sources[free] = info;

		return free;
	}

	public void StopSound(GameObject transform, int handle)
	{
		// Stops only when the handle's source still lives on the given object, then removes the
		// component and frees the slot.
		if (0 <= handle && handle < sources.Count)
		{
			SoundSourceInfo info = sources[handle];
			if (null != info.source && info.source.gameObject == transform)
			{
				info.source.Stop();
				Destroy(info.source);
				info.source = null;
				sources[handle] = info;
			}
		}
	}

	void UpdateVolume()
	{
		// Music is rescaled only while it plays; pooled one-shot sources are not in sources and
		// keep their volume.
		if( audio.isPlaying ) {
			audio.volume = realBGMVolume * original_volume;
		}

		for (int i = 0; i < sources.Count; ++i)
		{
			SoundSourceInfo info = sources[i];
			if (null != info.source)
			{
				info.source.volume = realSFXVolume * info.volume;
			}
		}
	}
	
	IEnumerator PlayMusic( AudioClip clip, float original_volume, bool bLooping, bool isUnLoad )
	{
		// While a fade-out is already running, this waits for it instead of starting a second one.
		if( false == InStopProcess ) {
			yield return StartCoroutine( StopMusic (isUnLoad) );
		}
		else {
			while( InStopProcess ) {
				yield return null;
			}
		}


		this.original_volume = original_volume;
		audio.volume = realBGMVolume * original_volume;
		audio.clip = clip;
		audio.loop = bLooping;
		Debug.Log( "PlayMusic " + clip.name );
		audio.Play();
	}
	
	// Background Music
	IEnumerator StopMusic(bool isUnLoad)
	{
		// When nothing plays, the coroutine ends at once and InStopProcess is left untouched.
		if( audio.isPlaying ) {
			InStopProcess = true;
			float maxVolume = BGMVolume;
			float curVolume = audio.volume;
			
			while( curVolume > 0 ) {
				// Each frame lowers the level by BGMVolume times the shorter of fixedDeltaTime and
				// the frame time, over FadeTime; e.g. BGM 0.45 with 1/60 s frames and a 0.02 fixed
				// step gives 0.0075, a fade of about one second.
				curVolume = Mathf.Clamp01(curVolume - (maxVolume * Mathf.Min(Time.fixedDeltaTime, Time.unscaledDeltaTime)/FadeTime));
				audio.volume = original_volume * curVolume;
				yield return null;
			}

			if (audio.clip)
			{
				Debug.Log("StopMusic " + audio.clip.name);
			}
			else
			{
				Debug.Log("StopMusic null");
			}
			
			audio.Stop();
			audio.clip = null;
			
			// InStopProcess stays set until unloading finishes, so a waiting PlayMusic starts only
			// after it.
			if( isUnLoad ) {
				yield return Resources.UnloadUnusedAssets();
			}

			InStopProcess = false;
		}
	}
}
