using UnityEngine;

/// <summary>
/// Press feedback that nudges the target by pressed on release and tweens it back after duration.
/// </summary>
public class ClickScale : MonoBehaviour
{
	public Transform tweenTarget;                  // The target to tween's position on.
	public Vector3 pressed = new Vector3(2f, -2f); // Pressed position
	public float duration = 0.2f;                  // Tweening duration

	private Vector3 mPos;
	private bool mStarted = false;

	
	void Start ()
	{
		if (!mStarted)
		{
			mStarted = true;
			if (tweenTarget == null) tweenTarget = transform;
			mPos = tweenTarget.localPosition;
		}
	}

	void OnDisable ()
	{
		if (mStarted && tweenTarget != null)
		{
			TweenPosition TweenPos = tweenTarget.GetComponent<TweenPosition>();
			
			if (TweenPos != null)
			{
				TweenPos.value = mPos;
				TweenPos.enabled = false;

			}
		}
	}

	void OnPress (bool isPressed)
	{
		if (enabled && !isPressed)
		{
			// OnPress can arrive before Start, and mPos must hold the rest position before any
			// tween.
			if (!mStarted) Start();

			//Mapで移動してない時のみクリック判定
			if(!DragScrollWorldMap.IsDragged)
			{
				TweenPosition.Begin(tweenTarget.gameObject, duration, mPos + pressed);
				Invoke("OnTimerSincePressed",duration);
			}
		}
	}

	void OnTimerSincePressed()
	{
		//If Mouse-move to drag-area during 0.2sec, position return to previous position
		TweenPosition.Begin(tweenTarget.gameObject, duration, mPos);
	}

}
