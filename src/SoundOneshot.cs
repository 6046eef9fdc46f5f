/*
 * Plays audioClips[idx] through SoundManager at this object's position.
 */
using UnityEngine;

public class SoundOneshot : MonoBehaviour {

	public AudioClip[] audioClips;

	public void PlaySound(int idx)
	{
		SoundManager.Instance().PlaySound(audioClips[idx], transform.position);
	}
}
