/*
 * Fades a UITexture's alpha. Normally it goes from 1 to 0 over 1/Speed seconds and then disables
 * itself; with Reverse it rises from 0.1 to 1 and keeps running.
 */
using UnityEngine;

public class StartFadeScript : MonoBehaviour
{
	public float Speed = 10.0f;
	public bool Reverse;

	private UITexture texture;
	private float StartTime;

	void Awake()
	{
		texture = GetComponent<UITexture>();
	}
	
	void Start()
	{
		Play();
	}
	
	public float Play()
	{
		StartTime = Time.time;
		enabled = true;

		if (Reverse)
			texture.alpha = 0.1f;

		// Returns the fade length, e.g. Speed 10 gives 0.1 seconds.
		return (1.0f / this.Speed);
	}

	// Update is called once per frame
	void Update()
	{
		float time = (Time.time - StartTime) * Speed;
		if (texture)
		{
			if (Reverse)
				texture.alpha = Mathf.Max( 0.1f, Mathf.Clamp01(time));
			else
				texture.alpha = 1 - Mathf.Clamp01(time);
		}
		if (1.0f < time && false == Reverse)
			enabled = false;
	}

	public bool CompleteFadeOut()
	{
		return texture.alpha >= 1.0f;
	}

	public bool CompleteFadeIn()
	{
		return texture.alpha <= 0.0f;
	}
}
