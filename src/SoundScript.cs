/*
 * Plays Clip when the object starts and on each later re-enable. Looping clips go through a
 * SoundManager handle that OnDisable stops, while one-shots play at the current position and run
 * out.
 */
using UnityEngine;

public class SoundScript : MonoBehaviour
{
	public float Volume = 1.0f;
	public AudioClip Clip;
	public bool Looping;
	bool bStarted = false;
	int handle = -1;
	
	void Start()
	{
		Play();
		bStarted = true;
	}
	
	void OnEnable()
	{
		// bStarted skips the first OnEnable, which comes before Start.
		if (bStarted)
		{
			Play();
		}
	}

	void OnDisable()
	{
		if (handle != -1)
		{
			SoundManager.Instance().StopSound(gameObject, handle);
			handle = -1;
		}
	}

	void Play()
	{
		if (Clip)
		{
			if (Looping)
			{
				handle = SoundManager.Instance().PlaySound( Clip, this.gameObject, Volume, Looping);
			}
			else
				SoundManager.Instance().PlaySound( Clip, transform.position, Volume );
		}
	}
}
