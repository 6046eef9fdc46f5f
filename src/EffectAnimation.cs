/*
 * Plays three clips named after the GameObject with the suffixes _Start, _Loop and _End in
 * sequence, looping the middle one until Stop is called.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Effect/Effect Animation")]
[RequireComponent (typeof(Animation))]
public class EffectAnimation : MonoBehaviour
{
	private enum STATE
	{
		IDLE,
		PLAYING_START,
		PLAYING_LOOP,
		REQUSET_STOP,
		STOPING,
	}
	
	private Animation ani;	
	
	private AnimationState aniState;
	
	private STATE state = STATE.IDLE;
	
	
	public void Play ()
	{
		aniState = ani.PlayQueued(name + "_Start");
		
		aniState.wrapMode = WrapMode.Once;
		
		state = STATE.PLAYING_START;
	}
	
	public void Stop()
	{
		if( state != STATE.PLAYING_START && state != STATE.PLAYING_LOOP )
		{
			return;
		}
		
		
		aniState.wrapMode = WrapMode.Once;
		
		state = STATE.REQUSET_STOP;
	}
	
	// Use this for initialization
	void Start ()
	{
		ani =GetComponent<Animation> ();
	}

	// Update is called once per frame
	void Update ()
	{
		// The state advances only when aniState compares equal to null, once the queued clip has
		// finished; a looping clip does not get there until Stop switches it to Once.
		if (aniState == null)
		{
			switch (state)
			{
				case STATE.PLAYING_START :
					state = STATE.PLAYING_LOOP;
					aniState = ani.PlayQueued(name + "_Loop");
					
					aniState.wrapMode = WrapMode.Loop;
					break;
				
				
				case STATE.PLAYING_LOOP :
				// A Stop during the start clip also lands here, so the loop clip is skipped and
				// _End follows directly.
				case STATE.REQUSET_STOP :
					state = STATE.STOPING;
					aniState = ani.PlayQueued(name + "_End");
					
					aniState.wrapMode = WrapMode.Once;
					break;
				
				case STATE.STOPING :
					state = STATE.IDLE;
					break;
			}
		}
	}
}
