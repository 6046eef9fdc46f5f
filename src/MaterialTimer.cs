/*
 * Drives a shader float, named _TimerValue followed by timerID, from 0 up to 1 on child mesh and
 * skinned mesh renderers and on this object's own renderer. Play records the start time. Update
 * raises elapsed time times speed to power, caps the result at 1, and restarts or halts once the
 * raw value passes 1.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/MaterialTimer")]
public class MaterialTimer : ObjectAnimator
{
	public float speed = 0.1f;
	public float power  = 1.0f;

	public int timerID = 0;

	int shaderTimerID = -1;
	float startTime;

	Component[] myMeshs0;
	Component[] myMeshs1;

	public override void Play()
	{
		startTime = Time.time;
		isPlaying = true;
		isStopRequest = false;
	}
	
	void OnEnable()
	{
		if( isPlayOnAwake == true )
		{
			Play();
		}
	}
	void OnDisable()
	{
		Stop();
	}

	
	void Start()
	{
		animation_type = ANIMATION_TYPES.MATERIAL_TIMER;
		// A timerID of 2 selects the property _TimerValue2.
		shaderTimerID = Shader.PropertyToID( "_TimerValue" + timerID.ToString() );

		myMeshs0 =  gameObject.GetComponentsInChildren(typeof(SkinnedMeshRenderer));
		myMeshs1 =  gameObject.GetComponentsInChildren(typeof(MeshRenderer));

		startTime = Time.time;

		// Writes the starting value before the first frame.
		Update();
	}

	void Update()
	{
		if( isPlaying == true )
		{

			float r = Time.time - startTime;
			r *= speed;

			float c = Mathf.Pow( r, power );
			c = Mathf.Min( c, 1 );
			
			foreach (SkinnedMeshRenderer t in myMeshs0)
			{
				t.material.SetFloat(shaderTimerID, c );
			}
			
			foreach (MeshRenderer t in myMeshs1)
			{
				t.material.SetFloat(shaderTimerID, c );
			}
			
			if( gameObject.renderer == true )
			{
				gameObject.renderer.material.SetFloat(shaderTimerID, c );
			}


			// Tests the value before power is applied, so with speed 0.5 a pass always lasts 2
			// seconds.
			if( r > 1 )
			{
				if( isLoop == true)
				{
					startTime = Time.time;
				}
				else
				{
					isPlaying = false;
				}
			}
		}
	}
}
