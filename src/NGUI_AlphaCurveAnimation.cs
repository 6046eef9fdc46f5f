/*
 * Play stamps the start from game time or RealTime and applies the curve's start value. Update
 * turns the elapsed time after startDelay into a curve point and writes it through SetValue, which
 * blends between from and to. At the end, ONCE stops, writes the end value, can deactivate target
 * and sends OnFinishNotifyFunc. LOOP wraps the time and PINGPONG folds it. OnNextPlay runs the
 * ONCE finish straight away.
 */
using UnityEngine;

/// <summary>
/// Plays an AnimationCurve into alpha, on the UIRect of target if it has one, otherwise on its
/// renderer's material colour. PINGPONG plays the curve forward and back without end.
/// </summary>
public class NGUI_AlphaCurveAnimation : MonoBehaviour {

    public enum PLAY_STYLE
    {
        /// <summary>
        /// 1회.
        /// </summary>
        ONCE,
        LOOP,
        PINGPONG,
    }
    
    public AnimationCurve animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
	
	public PLAY_STYLE playStyle;

	public float duration = 1;
	
	public bool isPlayOnAwake = true;

	public GameObject target = null;

    public float from = 0;
    public float to = 1;

	public float startDelay = 0;

	public bool ignoreTimeScale;


	public bool isAutoDisable;

	public GameObject OnFinishNotifyObject;
	public string OnFinishNotifyFunc;

	void Play() {
        startTime = ignoreTimeScale ? RealTime.time : Time.time;
        isPlaying = true;
        SetValue(animationCurve.Evaluate(0));
	}

    bool isPlaying = false;

	/// <summary>
	/// Defaults target to this object before Play, because SetValue reads its components from
	/// target.
	/// </summary>
	void OnEnable() { if(target == null)target = gameObject;
        if (isPlayOnAwake) Play();		
	}

    void SetValue(float v)
    {
        // Maps the curve output into the from..to range: from 0.2, to 1 and v 0.5 give 0.6.
        v = to * v + from * (1 - v);

        // A UIRect takes precedence, and the renderer's material is used only when there is none.
        // Reading Renderer.material gives the renderer its own material instance.
        UIRect uir = target.GetComponent<UIRect>();
        Material m = null;
        if (uir == null)
        {
            Renderer r = target.GetComponent<Renderer>();
            if (r != null)
            {
                m = r.material;
            }
        }

        if (uir != null && uir != null)
        {
            uir.alpha = v;
        }
        if (m != null)
        {
            m.color = new Color(m.color.r, m.color.g, m.color.b, v);
        }
    }

    void Start()
    {
        
    }

    float startTime = 0;

    void Update()
    {
        
        if (!isPlaying) return;
        float curTime = ignoreTimeScale ? RealTime.time : Time.time;

		// Elapsed time after the delay. Nothing is written while still inside startDelay.
		float durationTime = curTime - startTime - startDelay;
		if(durationTime < 0) return;
		
		if(durationTime >= duration) {
			
			switch(playStyle) {
			case PLAY_STYLE.ONCE:
                isPlaying = false;

                SetValue(animationCurve.Evaluate(1));

                if (isAutoDisable)
                {
                    target.SetActive(false);
                };

				if(OnFinishNotifyObject) {
                    OnFinishNotifyObject.SendMessage(OnFinishNotifyFunc,
                        SendMessageOptions.DontRequireReceiver);
				}
    

				break;
			case PLAY_STYLE.LOOP:
				// Wraps the elapsed time into one cycle for this frame's sample: duration 1 with
				// 1.2 s elapsed samples the curve at 0.2.
				durationTime = durationTime % duration;
				startTime = curTime + durationTime;
				break;
			case PLAY_STYLE.PINGPONG:
				// Mathf.PingPong folds time back and forth between 0 and duration, so 1.3 s with
				// duration 1 samples at 0.7. startTime is never reset here, so it runs until
				// stopped.
				durationTime = Mathf.PingPong(durationTime, duration);
				break;
			
			}
		}
		
        // This is also reached after ONCE completes, so the final frame samples the curve at or
        // past 1.
        float atvalue = animationCurve.Evaluate(durationTime / duration);

        // Clamped to 0..1 before the from/to blend, so curve overshoot cannot push alpha outside
        // from..to.
        SetValue(Mathf.Clamp(atvalue, 0, 1));
    }

	/// <summary>
	/// Ends playback at once with the same finishing steps as ONCE: end value, optional
	/// deactivation and the finish message.
	/// </summary>
	public void OnNextPlay() 
	{
		isPlaying = false;


		SetValue(animationCurve.Evaluate(1));

		if(isAutoDisable) target.SetActive(false);
		if(OnFinishNotifyObject) {
			OnFinishNotifyObject.SendMessage(OnFinishNotifyFunc, SendMessageOptions.DontRequireReceiver);
		}
	}
}
