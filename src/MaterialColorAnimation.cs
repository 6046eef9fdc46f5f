/*
 * Fades the _Color of the MeshRenderers and SkinnedMeshRenderers found under this object at Start
 * between colorA and colorB, driven by a timer value. OnEnable starts the timer when isAutoStart
 * is set, and Start caches the renderers and the property ID. Update counts down the start delay,
 * advances the timer by the chosen TYPE and writes the colour. OnePlay runs one pass at a
 * temporary speed, which is restored when the pass ends.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/MaterialColorAnimation")]
public class MaterialColorAnimation : MonoBehaviour
{
	public Color colorA = Color.clear;
	public Color colorB = Color.white;
	public float speed = 0.1f;
	public float speed2 = 0.1f;
	
	public float power  = 1.0f;
	
	public float startDelay = 0;
	
	public float timerValue = 0;
	
	public bool isAutoStart = true;// Start 에서 자동으로 시작
	public bool isLoop = false;
	public TYPE type = TYPE.LINEAR;
	bool bTimerStarted = false;

	int colorID = -1;

	Component[] myMeshs0;
	Component[] myMeshs1;

	float orgSpeed = 0;
	bool bOneShotPlay = false;

	int step = 0;
	
	float bakStartDelay;//처음 startDelay값을 보관하고 있는다.
	
	public enum TYPE
	{
		LINEAR,// 시작에서 끝으로 좌표
		PINGPONG//왕복
	};

	
	/// <summary>
	/// Saves the configured speed in orgSpeed so Update can put it back when the pass ends.
	/// bakStartDelay is left as it is, so any delay still remaining applies.
	/// </summary>
	public void OnePlay(float speed)
	{
		bOneShotPlay = true;
		orgSpeed = this.speed;
		this.speed = speed;
		timerValue = 0;
		step = 0;
		bTimerStarted = true;
	}
	
	/// <summary>
	/// Reloads the delay countdown from startDelay. Because OnEnable calls this, each re-enable
	/// plays the delay again.
	/// </summary>
	public void TimerStart()
	{
		timerValue = 0;
		step = 0;
		bTimerStarted = true;

		bakStartDelay = startDelay;
	}
	
	void Start()
	{
		colorID = Shader.PropertyToID( "_Color" );

		myMeshs0 =  transform.GetComponentsInChildren(typeof(SkinnedMeshRenderer));
		myMeshs1 =  transform.GetComponentsInChildren(typeof(MeshRenderer));
	}

	void OnEnable()
	{
		if( isAutoStart == true )
		{
			TimerStart();
		}
	}
	
	void Update()
	{

		// The value is shaped before the timer advances, so the colour lags the timer by one
		// frame. With power 2, a timer of 0.5 gives 0.25, and clamping keeps overshoot inside
		// 0..1.
		float _ = Mathf.Pow( Mathf.Clamp(timerValue,0,1), power );

		if( bakStartDelay > 0 )//투명 딜레이 시간을 처리한다.
		{
			bakStartDelay -= Time.deltaTime;
		}
		else
		{
			if( 	bTimerStarted == true )
			{
				bool isEnd = false;
				if( type == TYPE.LINEAR )
				{
					timerValue += Time.deltaTime*speed;
					if( timerValue > 1)
					{
						isEnd = true;
					}
				}
				else if( type == TYPE.PINGPONG )
				{
					// PINGPONG rises at speed, then falls at speed2; a loop restarts from the
					// rising half.
					if( step == 0 )
					{
						timerValue += Time.deltaTime*speed;
						if( timerValue > 1)
						{
							step = 1;
							timerValue = 1;
						}
					}
					else if(step == 1 )
					{
						timerValue -= Time.deltaTime*speed2;
						if( timerValue < 0)
						{
							isEnd = true;
						}
					}
					
				}
				
				if( isEnd == true )
				{
					if( isLoop == true )
					{
						// Keeps the overshoot past the end point for looping. PINGPONG
						// restarts its rising half from 0.
						if( type == TYPE.PINGPONG )
						{
							step = 0;
							timerValue = 0;
						}
						else
							timerValue--;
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
		// Written every frame, even during the delay or after the timer halts, so the colour holds
		// at the last shaped value.
		Color c = Color.Lerp( colorA, colorB, _ );
		
		foreach (SkinnedMeshRenderer t in myMeshs0)
		{
			t.material.SetColor(colorID, c );
		}
		
		foreach (MeshRenderer t in myMeshs1)
		{
			t.material.SetColor(colorID, c );
		}

	}
	
}
