/*
 * Manages the end of an effect object. PlzDestroy, called directly, from TransformMove, or when
 * durationTime runs out, stops the child particle systems and animators, hides disableObjects and
 * may spawn TerminateEffect. Each Update, DestoryProcess checks whether any particle system, or
 * animator not flagged isDisableStop, still plays. Once none does and the longest trail time has
 * passed, it destroys the object or deactivates it for reuse. Play reactivates everything for
 * another run.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/Particle Terminator")]
public class ParticleTerminator : MonoBehaviour
{
	public float durationTime;
	public bool isAutoDestruct = true;
	public bool isImmediateDestruct = false;
	public GameObject TerminateEffect = null;
	public GameObject[] disableObjects;

	float trailTime = 0f;
	float lapsedTime = 0;
	float curDurationTime;

	ParticleSystem[] ps;
	ObjectAnimator[] oa;

	bool isWaitingEnd = false;
	bool isEnded = false;

	bool bUpdateDurationTime;

	// Use this for initialization
	void Start ()
	{
		TrailRenderer[] t = GetComponentsInChildren<TrailRenderer>();
		foreach( TrailRenderer t1 in t )
		{
			// Keeps the longest child trail time, so the object waits for its trails to fade.
			trailTime = Mathf.Max( t1.time , trailTime );
		}

		oa = gameObject.GetComponentsInChildren<ObjectAnimator>();
		ps = gameObject.GetComponentsInChildren<ParticleSystem>();

		// With durationTime at 0 or below, no countdown runs, and the object ends only through
		// PlzDestroy or when its children stop.
		if( durationTime > 0 )
		{
			SetDuration(durationTime);

		}
	}

	public void PlzDestroy()
	{
		if( isImmediateDestruct == true )
		{
			Destroy( gameObject);
			return;
		}

		// isWaitingEnd makes repeated calls do nothing until Play or the reuse reset clears it.
		if( isWaitingEnd == false )
		{
			foreach(GameObject t in disableObjects)
			{
				t.SetActive(false);
			}

			if( TerminateEffect )
			{
				GameObject obj = Instantiate( TerminateEffect, transform.position , transform.rotation ) as GameObject;
				obj.SetActive(true);
			}
			if( ps != null )
			{
				foreach( ParticleSystem t in ps )
				{
					if( t != null )
					{
						t.Stop();
					}
				}
			}
			if( oa != null )
			{
				foreach( ObjectAnimator t in oa )
				{
					if( t != null )
					{
						if( t.isDisableStop == false )
						    t.Stop();
					}
				}
			}

			isWaitingEnd = true;
			lapsedTime = Time.time;
		}
	}

	void SetDuration(float duration)
	{
		if( duration == 0 )
		{
			bUpdateDurationTime = false;
			PlzDestroy();
		}
		else
		{
			bUpdateDurationTime = true;
			// Only extends the countdown; a duration shorter than the current one is ignored.
			if( curDurationTime < duration )
			{
				curDurationTime = duration;
			}
		}
	}

	public void Play()
	{
		gameObject.SetActive(true);
		foreach(GameObject t in disableObjects)
		{
			t.SetActive(true);
		}

		lapsedTime = 0;
		isEnded = false;
		isWaitingEnd = false;
		isEnded = false;

		if( ps != null )
		{
			foreach( ParticleSystem t in ps )
			{
				if( t != null )
				{
				    t.Play();
				}
			}
		}
		if( oa != null )
		{
			foreach( ObjectAnimator t in oa )
			{
				if( t != null )
				{
					if( t.isDisableStop == false )
						t.Play();
				}
			}
		}
	}

	void DestoryProcess()
	{
		if( isEnded == false )
		{
			isEnded = true;//종료 상태로 가정 1개라도 플레이 되는것이 발견되면 false

			// Does not wait for PlzDestroy, so if everything has already stopped, the object ends
			// anyway.
			foreach( ParticleSystem t in ps )
			{
				if( t != null )
				{
					if( t.isPlaying == true )
					{
						isEnded = false;
						return;
					}
				}
			}

			foreach( ObjectAnimator t in oa )
			{
				if( t != null )
				{
					if( t.IsPlaying() == true && t.isDisableStop == false  )
					{
						isEnded = false;
						return;
					}
				}
			}

			// With trailTime 1.5, the end waits until 1.5 s after lapsedTime. With no trails,
			// lapsedTime simply follows the current time.
			if( isEnded == true && trailTime > 0 )
			{
				if( (Time.time -lapsedTime) <= trailTime )
				{
					isEnded = false;
				}
			}
			else
			{
				lapsedTime = Time.time;
			}
		}
		
		if( isEnded == true )
		{
			if( isAutoDestruct == true )
			{
				Destroy(gameObject);
			}
			else
			{
				// Deactivates the object and resets the flags so Play can reuse it. disableObjects
				// are re-enabled while the parent is inactive.
				gameObject.SetActive(false);
				foreach(GameObject t in disableObjects)
				{
					t.SetActive(true);
				}
				
				lapsedTime = 0;
				isEnded = false;
				isWaitingEnd = false;
				isEnded = false;
			} 
		}

		return;
	}


	// Update is called once per frame
	void Update ()
	{
		// Runs before the countdown, so a PlzDestroy triggered by the countdown is first checked
		// on the next frame.
		DestoryProcess();

		if( bUpdateDurationTime == true )
		{
			curDurationTime -= Time.deltaTime;
			if( curDurationTime < 0 )
			{
				bUpdateDurationTime = false;

				PlzDestroy();
			}
		}
	}
}
