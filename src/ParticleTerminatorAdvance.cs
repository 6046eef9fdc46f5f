/*
 * Destroys this effect object once it has finished. With DURATION, PlzDestroy runs after duration
 * seconds from Start, hiding mesh renderers and turning off particle looping; PLAY_END relies on
 * the systems stopping or on an outside PlzDestroy call. Update requires every particle system to
 * be stopped and, if trails exist, trailTime seconds counted from PlzDestroy.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/Particle Terminator Advance")]
public class ParticleTerminatorAdvance : MonoBehaviour
{
	public enum TERMINATE_TYPE
	{
		DURATION,
		PLAY_END
	}

	public TERMINATE_TYPE terminateType = TERMINATE_TYPE.PLAY_END;


	ParticleSystem[] ps;
	TrailRenderer[] tr;
	MeshRenderer[] mr;
	bool isWaitingToEnd;
	bool isEnded;
	/// <summary>
	/// Starts at the lowest float, so Max takes any trail's time.
	/// </summary>
	float trailTime = -1f * float.MaxValue;
	float lapsedTime;
	/// <summary>
	/// Captured in Start, when the component begins running.
	/// </summary>
	float startTime;
	public float duration = 1;

	void Start()
	{
		startTime = Time.time;
		tr = GetComponentsInChildren<TrailRenderer>();
		foreach( TrailRenderer t in tr )
		{
			trailTime = Mathf.Max( t.time , trailTime );
		}
		
		ps = gameObject.GetComponentsInChildren<ParticleSystem>();
		mr = gameObject.GetComponentsInChildren<MeshRenderer>();
	}

	public void PlzDestroy()
	{
		if( isWaitingToEnd == false )
		{
			foreach( MeshRenderer t in mr )
			{
				t.enabled = false;
			}
			foreach( ParticleSystem t in ps )
			{
				t.loop = false;
			}
			isWaitingToEnd = true;
		}
	}

	void Update()
	{
		if( terminateType == TERMINATE_TYPE.DURATION && Time.time > startTime+duration )
		{
			PlzDestroy();
		}


		if( isEnded == false )
		{
			isEnded = true;

			// When trails exist, the end can come only after PlzDestroy sets isWaitingToEnd and
			// lapsedTime passes the longest trail time.
			if( tr.Length > 0 )
			{
				isEnded = false;
				if( isWaitingToEnd == true )
				{
					lapsedTime += Time.deltaTime;
					if( lapsedTime > trailTime  )
					{
						isEnded = true;
					}
				}
			}

			// Any system still playing keeps the object alive, even after the trail wait is over.
			if( ps.Length > 0)
			{
				foreach( ParticleSystem t in ps )
				{
					if( t != null )
					{
						if( t.isPlaying == true )
						{
							isEnded = false;
							break;
						}
					}
				}
			}
		}

		if( isEnded == true )
		{
			Destroy(gameObject);
		}
	}
}
