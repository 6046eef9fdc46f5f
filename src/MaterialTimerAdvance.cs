/*
 * Animates a shader float, named _TimerValue followed by timerID, on child mesh and skinned mesh
 * renderers and on this object's own renderer. Start caches the renderers, optionally starts the
 * timer, and sets the value to 1 for FADE_OUT_IN. Update counts down startDelay, advances the
 * timer for FADE_IN or FADE_OUT_IN, and writes the value shaped by power. When a pass ends, the
 * object is destroyed, looped or halted, and OnePlay's temporary speed is restored.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/MaterialTimer")]
public class MaterialTimerAdvance : MonoBehaviour
{
	public float speed = 0.1f;
	public float speed2 = 0.1f;
	public float power  = 1.0f;
	public float startDelay = 0;
	public float timerValue = 0;
	public int timerID = 0;
	public bool isAutoStart = true;// Start 에서 자동으로 시작
	public bool isAutoDelete = true;// 종료되면 자동 삭제
	public bool isLoop = false;
	public TYPE type = TYPE.FADE_IN;
	bool bTimerStarted = false;
	
	int shaderTimerID = -1;
	
	Component[] myMeshs0;
	Component[] myMeshs1;

	float orgSpeed = 0;

	bool bOneShotPlay = false;
	
	public enum TYPE
	{
		FADE_IN,
		FADE_OUT,
		FADE_IN_OUT,
		FADE_OUT_IN
	};

	/// <summary>
	/// Keeps the configured speed in orgSpeed so the end of the pass restores it. step and
	/// startDelay are left unchanged.
	/// </summary>
	public void OnePlay(float speed)
	{
		bOneShotPlay = true;
		orgSpeed = this.speed;
		this.speed = speed;
		timerValue = 0;
		bTimerStarted = true;
	}

	public void TimerStart()
	{
		timerValue = 0;
		bTimerStarted = true;
	}
	
	void Start()
	{
		shaderTimerID = Shader.PropertyToID( "_TimerValue" + timerID.ToString() );

		myMeshs0 =  transform.GetComponentsInChildren(typeof(SkinnedMeshRenderer));
		myMeshs1 =  transform.GetComponentsInChildren(typeof(MeshRenderer));

		if( isAutoStart == true )
		{
			TimerStart();
		}

		// Runs after TimerStart, which zeroes the value, so FADE_OUT_IN begins its descent from 1.
		if( type == TYPE.FADE_OUT_IN )
		{
			timerValue = 1;
		}
	}
	int step = 0;

	void Update()
	{
		// Shaped before the timer moves, so the value written trails the timer by one frame.
		float _ = Mathf.Pow( Mathf.Clamp(timerValue,0,1), power );

		// startDelay itself is used up, so a later TimerStart or OnePlay runs with no delay.
		if( startDelay > 0 )
		{
			startDelay -= Time.deltaTime;
		}
		else if( 	bTimerStarted == true)
		{
			bool isEnd = false;
			if( type == TYPE.FADE_IN )
			{
				timerValue += Time.deltaTime*speed;
				if( timerValue > 1)
				{
					isEnd = true;
				}
			}
			else if( type == TYPE.FADE_OUT_IN )
			{
				if( step == 0 )
				{
					// speed governs the fall and speed2 the rise. With speed 0.5 and speed2 1, the
					// value falls for 2 s and then rises for 1 s.
					timerValue -= Time.deltaTime*speed;
					if( timerValue < 0)
					{
						step = 1;
						timerValue = 0;
					}
				}
				else if(step == 1 )
				{
					timerValue += Time.deltaTime*speed2;
					if( timerValue > 1)
					{
						isEnd = true;
					}
				}

			}
			
			if( isEnd == true )
			{
				if( isAutoDelete == true )
				{
					// This check comes before isLoop, so a looping timer with isAutoDelete is
					// still destroyed after one pass.
					Destroy (gameObject);
				}
				else
				{
					if( isLoop == true )
					{
						// Subtracting 1 keeps the overshoot, e.g. 1.02 becomes 0.02, so loops do
						// not drift. FADE_OUT_IN resets step so each loop fades out then in again.
						timerValue--;
						if( type == TYPE.FADE_OUT_IN )
						{
							step = 0;
							timerValue = 1;
						}
					}
					else
					{
						bTimerStarted = false;
					}

					if( bOneShotPlay == true )
					{
						bOneShotPlay = false;
						speed = orgSpeed;
					}
				}
			}
		}		
	
		foreach (SkinnedMeshRenderer t in myMeshs0)
		{
			t.material.SetFloat(shaderTimerID, _ );
		}
		
		foreach (MeshRenderer t in myMeshs1)
		{
			t.material.SetFloat(shaderTimerID, _ );
		}

		if( gameObject.renderer == true )
		{
			gameObject.renderer.material.SetFloat(shaderTimerID, _ );
		}
	}
}
