/*
 * Base for the animators: it holds the shared play flags, and its Play does nothing. Stop ends
 * playback at once, or, when isUntilEnd is set, only raises isStopRequest and leaves the subclass
 * to finish.
 */
using UnityEngine;

public class ObjectAnimator : MonoBehaviour
{
	protected bool isPlaying = false;
	protected bool isStopRequest = false;// 각종 코루틴이 끝나야만 Stop한다.
	protected ANIMATION_TYPES animation_type = ANIMATION_TYPES.NONE;

	public bool isLoop = false;
	public bool isDisableStop = false;
	public bool isUntilEnd = true; //코루틴이 끝날때까지 기다림
	public bool isPlayOnAwake = true;

	protected enum ANIMATION_TYPES
	{
		NONE,
		MATERIAL_TIMER,
		MATERIAL_COLOR
	}

	public virtual void Play()
	{
		
	}
	
	public virtual void Stop()
	{
		if( isUntilEnd == true )
		{
			isStopRequest = true;
		}
		else
		{
			isPlaying = false;
		}
	}
	public bool IsPlaying()
	{
		return isPlaying;
	}
}
