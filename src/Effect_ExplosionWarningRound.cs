using UnityEngine;

/// <summary>
/// Warning circle under a bomb; it removes itself once lifeTime seconds have passed.
/// </summary>
public class Effect_ExplosionWarningRound : MonoBehaviour
{
	public float lifeTime = 1.0f;

	protected float startTime;

	void Start()
	{
		startTime = Time.time;
	}

	void Update()
	{
		if (Time.time - startTime >= lifeTime)
		{
			Destroy(gameObject);
		}
	}
}
