/*
 * Watches child particle systems and trail renderers and, once all have finished, destroys the
 * object or deactivates it and restores its settings for reuse. Stop, called directly or after
 * SetDuration's delay, spawns an optional terminating effect and turns looping off so the
 * particles can run out.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/Effect Terminator")]
public class EffectPlayer : MonoBehaviour
{
	public bool isAutoDestruction = true;
	
	public GameObject terminateEffect;

	private ParticleSystem[] ps;

	private bool[] psLoop;
	
	private TrailRenderer[] tr;

	/// <summary>
	/// Starts at float.MinValue so that Max over the trails gives the longest trail time.
	/// </summary>
	private float trailTime = float.MinValue;

	bool isWaitingToEnd = false;
	
	bool isEnded = false;
	
	float lapsedTime = 0.0f;

	public void Stop()
	{
		CancelInvoke("Stop");
		
		// Repeated calls, including an Invoke arriving after a manual Stop, do nothing more until
		// the object is reset.
		if( !isWaitingToEnd )
		{
			// target effect
			if( terminateEffect )
			{
				GameObject ef = Instantiate
					(
						terminateEffect,
						transform.position,
						transform.rotation
					) as GameObject;

				ef.SetActive(true);
			}
			
			// loop
			if( ps != null )
			{
				foreach( ParticleSystem p in ps )
				{
					if( p )
					{
						p.loop = false;
					}
				}
			}
			
			isWaitingToEnd = true;
		}
	}
	
	private void SetDuration( float duration )
	{
		CancelInvoke("Stop");
		
		Invoke( "Stop", duration );
	}
	
	void Start()
	{
		tr = GetComponentsInChildren<TrailRenderer>();

		foreach (var cand in tr)
		{
			trailTime = Mathf.Max (cand.time, trailTime);
		}

		ps = gameObject.GetComponentsInChildren<ParticleSystem>();

		psLoop = new bool[ps.Length];
		for (int i = 0; i < ps.Length; i++)
		{
			if (ps[i]) psLoop[i] = ps[i].loop;
		}
	}
	
	public void Play ()
	{
		gameObject.SetActive(true);
	}
	
	void Update()
	{
		if (!isEnded)
		{
			isEnded = true;
			
			// When trails exist, the effect cannot end until Stop has been called and the longest
			// trail time has passed since then.
			if (tr.Length > 0)
			{
				isEnded = false;

				if (isWaitingToEnd)
				{
					lapsedTime += Time.deltaTime;
					
					if (lapsedTime > trailTime)
					{
						isEnded = true;
					}
				}
			}
			
			if (ps.Length > 0)
			{
				foreach (ParticleSystem p in ps)
				{
					if (p)
					{
						if (p.isPlaying)
						{
							isEnded = false;
							break;
						}
					}
				}
			}
		}
		
		if (isEnded)
		{
			if (isAutoDestruction == true)
			{
				Destroy(gameObject);
			}
			else
			{
				gameObject.SetActive(false);
				
				lapsedTime = 0.0f;

				trailTime = float.MinValue;

				foreach (var cand in tr)
				{
					if (cand) trailTime = Mathf.Max (cand.time, trailTime);
				}

				// The looping flags recorded in Start are put back so a later activation plays as
				// authored.
				for (int i = 0; i < ps.Length; i++)
				{
					if (ps[i]) ps[i].loop = psLoop[i];
				}

				isEnded = false;

				isWaitingToEnd = false;
				
				isEnded = false;			
			}
		}
	}
}
