/*
 * Moves this object in world space from startPosition to endPosition over durationTime, with
 * speedCurve shaping progress. At the end it restarts when looping; otherwise it stops and, with
 * isAutoDestruction, hands the object to a ParticleTerminator's PlzDestroy or destroys it
 * directly.
 */
using UnityEngine;

public class TransformMove : ObjectAnimator
{
	public AnimationCurve speedCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
	public float	lapsedTime;
	public float	durationTime = 1;
	public Vector3 	startPosition = Vector3.zero;
	public Vector3 	endPosition = Vector3.zero;
	public bool	 	isKeepStartPosition = false;
	public bool	 	isAutoDestruction = true;
	
	float startTime;

	void OnEnable()
	{
		if( isPlayOnAwake == true )
		{
			Play();
		}
	}

	public 	override void Play()
	{
		isStopRequest = false;
		isPlaying = true;
		lapsedTime = 0;
		startTime = Time.time;
		// Captured on each Play, so a run starts from wherever the object is.
		if( isKeepStartPosition == true )
		{
			startPosition = gameObject.transform.position;
		}
	}
	
	void Start()
	{
		Update();
	}
	
	void Update()
	{
		if( isPlaying == true )
		{
			lapsedTime = Time.time - startTime;
			float t = speedCurve.Evaluate(lapsedTime/durationTime);

			gameObject.transform.position = Vector3.Lerp( startPosition , endPosition, t );

			if( lapsedTime >= durationTime )
			{
				if( isLoop == true )
				{
					// Play would overwrite startPosition with the current position, which is
					// endPosition when isKeepStartPosition is set, so the saved start is put back.
					Vector3 loopStartPosition = startPosition;
					Play();
					startPosition = loopStartPosition;
				}
				else
				{
					Stop();
				
					if( isAutoDestruction == true )
					{
						ParticleTerminator h = gameObject.GetComponent<ParticleTerminator>();
						if( h != null)
							h.PlzDestroy();
						else
							Destroy(gameObject);
					}
				}
			}

		}
	}
}
