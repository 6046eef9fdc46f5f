using UnityEngine;

/// <summary>
/// Transcendence result effect. It shows the transcended hero and hides its own object after
/// duration seconds, which the caller waits for before destroying it.
/// </summary>
public class transcendenceEffectScript : MonoBehaviour
{
	public HeroSlot heroSlot;
	public float duration = 3.0f;

	public void Initialize(CharacterInformation info)
	{
		if (heroSlot != null)
			heroSlot.Initialize(info);

		Invoke("OnEnd", duration);
	}

	void OnEnd()
	{
		gameObject.SetActive(false);
	}
}
