/*
 * Plays short UI sounds from a key-to-clip table and stores the UI volume and mute settings in
 * PlayerPrefsScript. One instance is found or loaded on first use and kept across scene loads.
 * Awake copies the inspector list Infos into AudioClips, and no sound plays before that copy has
 * run. One PlaySound overload reuses idle child AudioSources from a pool. The other adds an
 * AudioSource to the caller's object and records it so that later volume changes reach it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UISoundManager : MonoBehaviour 
{
	private const float MinDistance = 1;
	private const float MaxDistance = 20;

	private struct SoundSourceInfo
	{
		public AudioSource source;
		public float volume;
	}

    public enum UISOUNDKEY
    {
		UI_BEGINS = 0,

		//Common
		UI_BtTouch,
		UI_PopUpOn,
		UI_CancelBtTouch,

		//Hero View
		UI_OkBtTouch,
		UI_BackBtTouch,
		UI_ChangeHero,
		UI_LockHero,
		UI_SlotOn,
		UI_SlotOff,
		UI_HeroBuildUp,
		UI_FillBar,			// 강화 게이지바
		UI_Preferment,
		UI_Awaken,

		//Item View
		UI_ItemBuildUp,
		UI_Craftsmanship,

		//Summon View
		UI_Call,
		UI_Congratulation,
		UI_SendFriendship,

		//Shop View
		UI_ShopUIOnOff,
		UI_NomalSummon,
		UI_RareSummon,
		UI_ShopBuy,
		UI_Refresh,

		//Other UIs
		UI_DropGold,
		UI_Run,
		UI_ControlTouch,
		UI_TargetMove,
		UI_AutoSkill,
		UI_SpeedDouble,
		UI_TreasureBox,
		UI_Winner,
		UI_Loser,

		UI_GetGold,
		UI_TimeCheck,
		UI_HeroLevelUp,
		UI_LevelUpCongratulation,

		UI_END,
    }

    public Camera MainCamera
    {
        get
        {
            return this.Maincam;
        }
        set
        {
            this.Maincam = value;
        }
    }

    public float UIVolume
    {
        get {
            return PlayerPrefsScript.GetFloat("UIVolume", 1);
        }
        set {
            PlayerPrefsScript.SetFloat("UIVolume", value);
            UpdateVolume();
        }
    }

    /// <summary>
    /// Mute is stored as 1 or 0. While it is set, realUIVolume is 0, and setting it rescales the
    /// recorded sources.
    /// </summary>
    public bool UIVoluemMute
    {
        get {
            return (1 == PlayerPrefsScript.GetInt("UIVolumeMute", 0)) ? true : false;
        }
        set {
            PlayerPrefsScript.SetInt("UIVolumeMute", (value) ? 1 : 0);
            UpdateVolume();
        }
    }

    /// <summary>
    /// Effective volume is 0 while muted; otherwise it is the stored UIVolume, which defaults to 1.
    /// </summary>
    protected float realUIVolume
    {
        get {
            return (UIVoluemMute) ? 0 : UIVolume;
        }
    }

    public UISoundInfo[] Infos = new UISoundInfo[36];
	public Dictionary<UISOUNDKEY, AudioClip> AudioClips = new Dictionary<UISOUNDKEY, AudioClip>();

    protected Camera Maincam;
    protected bool bAudioSorting = false;

    private static UISoundManager instance = null;
    /// <summary>
    /// An object already in the scene is found by name before the prefab is loaded from Resources,
    /// and the component found is cached in instance.
    /// </summary>
    public static UISoundManager Instance()
    {
        if (instance == null)
        {
            var obj = GameObject.Find("UISoundManagerObject");

            if (obj == null)
            {
                GameObject prefab = Resources.Load<GameObject>("UISoundManagerObject");
                obj = UtilFunctions.MakeClone(prefab, true);
                obj.name = "UISoundManagerObject";
            }

            instance = obj.GetComponent<UISoundManager>();
        }

        return instance;
    }

    private void Awake()
    {
        AudioClipsSort();
        //need keep the sound on scene change
        DontDestroyOnLoad(this.gameObject);
        CheckOtherSounds();
    }

	void OnLevelwasLoaded() {
		AudioClipsSort();
		instanceObjects.Clear();
		CheckOtherSounds();
	}

    protected void CheckOtherSounds()
    {
    }

    void AudioClipsSort()
    {
        // Later entries with the same key overwrite earlier ones, and entries without a clip are
        // skipped.
        for (int i = 0; i < Infos.Length; i++)
        {
            if (Infos[i].clip == null) continue;

            AudioClips[Infos[i].key] = Infos[i].clip;
        }
        bAudioSorting = true;
    }

    public void PlaySound(UISOUNDKEY key, Vector3 pos = default(Vector3), float volume = 1)
    {
        // At zero effective volume, nothing is created or played.
        if (!bAudioSorting || realUIVolume == 0) return;

        if (!AudioClips.ContainsKey(key))
        {
            Debug.LogWarning("Not found ui sound! " + key);
            return;
        }

        if (AudioClips[key] == null)
        {
            Debug.LogWarning("Not found ui " + key );
            return;
        }

    	GameObject objAudio = null;
        // The scan stops at the first destroyed entry. Each idle source becomes the candidate, and
        // one that already holds this clip ends the search; otherwise the last idle source before
        // the stop is used.
        for (int i = 0; i < instanceObjects.Count; ++i)
        {
			if (instanceObjects[i] == null)
				break;

            if (!instanceObjects[i].audio.isPlaying)
            {
               	objAudio = instanceObjects[i];
		        if(instanceObjects[i].audio.clip == AudioClips[key])
			        break;
		    }
        }

        // Create Instance Object
        if( objAudio == null)
        {
            // Names follow the pool size, e.g. the fourth source created is UISound03.
            objAudio = new GameObject(string.Format("UISound{0:D2}", instanceObjects.Count));
            objAudio.AddComponent<AudioSource>();
            objAudio.audio.playOnAwake = false;
            objAudio.audio.loop = false;
            objAudio.transform.parent = this.gameObject.transform;
            instanceObjects.Add(objAudio);
        }

        objAudio.audio.clip = AudioClips[key];
        Vector3 _pos = pos;
        // A zero position stands for none given, and the sound then plays at the main camera when
        // one is set and active.
        if (Vector3.zero == _pos && MainCamera != null && MainCamera.gameObject.activeSelf)
            _pos = MainCamera.transform.position;
        objAudio.transform.position = _pos;
        objAudio.audio.rolloffMode = AudioRolloffMode.Linear;
        objAudio.audio.minDistance = MinDistance;
        objAudio.audio.maxDistance = MaxDistance;
        // Example: UIVolume 0.5 and volume 0.8 give 0.4.
        objAudio.audio.volume = realUIVolume * volume;
        objAudio.audio.Play();
    }

	private List<GameObject> instanceObjects = new List<GameObject>();

	private List<SoundSourceInfo> sources = new List<SoundSourceInfo>();
    /// <summary>
    /// Returns the slot index in sources, or -1 when nothing plays. A new AudioSource is added to
    /// the given object on every call.
    /// </summary>
    public int PlaySound(UISOUNDKEY key, GameObject transform, float volume = 1)
    {
        if (!bAudioSorting || realUIVolume == 0) return -1;

        if (!AudioClips.ContainsKey(key) || AudioClips[key] == null)
        {
            Debug.LogWarning("Not found ui sound! " + key);
            return -1;
        }
            
		var source = transform.AddComponent<AudioSource>();

		source.clip = AudioClips[key];
		source.volume = realUIVolume * volume;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.minDistance = MinDistance;
        source.maxDistance = MaxDistance;
		source.Play();
		
		int index = sources.Count;
		// Reuses the first slot whose source has been destroyed, or else appends. E.g. with slots
		// 0 to 2 and slot 1 destroyed, the new source takes index 1.
		for(int i = 0; i < sources.Count; ++i) {
			if (null == sources[i].source || null == sources[i].source.gameObject)
			{
				index = i;
				break;
			}
		}

		// The caller's volume is kept unscaled so that UpdateVolume can reapply it against a new
		// UI volume.
		var info = new SoundSourceInfo() { source = source, volume = volume};
		if (index == sources.Count)
			sources.Add(info);
		else
			sources[index] = info;

		return index;
    }

    void UpdateVolume()
    {
		// Only sources recorded by the GameObject overload are rescaled; pooled sources keep the
		// volume they started with.
		for(int i = 0; i < sources.Count; ++i) {
			var info = sources[i];
			if(info.source != null)
				info.source.volume = realUIVolume * info.volume;
		}

    }

    [System.Serializable]
    public class UISoundInfo
    {
        public UISOUNDKEY key;
        public AudioClip clip;
    }
}
