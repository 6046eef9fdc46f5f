/*
 * Turns on the effect container and restarts the start object by hiding it, then showing it again
 * 0.01 seconds later through Invoke.
 */
using UnityEngine;

public class ArenaEffectScript : MonoBehaviour
{
	public GameObject ArenaEffectContainer;
	public GameObject ArenaEffectStartObject;

	public void Play()
	{
		ArenaEffectContainer.SetActive(true);
		ArenaEffectStartObject.SetActive(false);
		Invoke("StartTimer", 0.01f);
	}

	private void StartTimer()
	{
		ArenaEffectStartObject.SetActive(true);
	}
}
