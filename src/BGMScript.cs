/*
 * Plays its clip as background music on the first Start, and again each time the object is
 * re-enabled after that.
 */
using UnityEngine;

public class BGMScript : MonoBehaviour {

	public AudioClip  Clip;

	public bool Looping           = true;
	public float Volume           = 1.0f;

	/// <summary>
	/// Guards OnEnable, which Unity calls before the first Start, so the clip is not sent twice at
	/// startup.
	/// </summary>
	private bool bStarted   = false;

	// Use this for initialization
	void Start () {

		Play();
		bStarted = true;
	}

	void OnEnable () 
	{
		if( bStarted )
		{
			Play();
		}
	}

	private void Play()
	{
		if( Clip != null )
		{
			SoundManager.Instance().PlayBGM(Clip, Volume, Looping, true);
		}
	}

}
