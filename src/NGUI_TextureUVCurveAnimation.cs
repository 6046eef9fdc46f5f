using UnityEngine;

/// <summary>
/// Moves the UV offset of target from from to to along an AnimationCurve. PINGPONG plays it
/// forward and back without end.
/// </summary>
public class NGUI_TextureUVCurveAnimation : MonoBehaviour {
    //원 기능은 거의 NGUI_AlphaCurveAnimation과 동일. 다만 그것은 TweenAlpha를 만들다가 도저히 이펙트 기능이 부족해서 만들었던 것이니까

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

    public UITexture target;
    public Vector2 from = Vector2.zero;
    public Vector2 to = Vector2.zero;

	public float startDelay = 0;
    
	void Play() {
        startTime = Time.time;
        isPlaying = true;
        float n =animationCurve.Evaluate(0);
        // Shows the curve start value on the same frame that play begins.
        SetValue(from * (1 - n) + to * n);
	}

    bool isPlaying = false;

	void OnEnable() {
        if (isPlayOnAwake) Play();		
	}

    void SetValue(Vector2 n)
    {
        Rect r = target.uvRect;
        // Only the offset is changed; the UV width and height stay as they are.
        r.x = n.x;
        r.y = n.y;
        target.uvRect = r;
    }

    float startTime = 0;

    void Update()
    {
        if (!isPlaying) return;
        float curTime = Time.time;

        float durationTime = curTime - startTime - startDelay;
        if (durationTime < 0) return;

        if (durationTime >= duration)
        {

            switch (playStyle)
            {
                case PLAY_STYLE.ONCE:
                    isPlaying = false;
                    float nn = animationCurve.Evaluate(1);
                    SetValue(from * (1 - nn) + to * nn);

                    break;
                case PLAY_STYLE.LOOP:
                    durationTime = durationTime % duration;
                    // The loop's startTime is set ahead of curTime, not behind it.
                    startTime = curTime + durationTime;
                    break;
                case PLAY_STYLE.PINGPONG:
                    durationTime = Mathf.PingPong(durationTime, duration);
                    break;

            }
        }

        // For ONCE, this also runs on the finishing frame and overwrites the end value with the
        // curve at time at or above 1.
        float n = animationCurve.Evaluate(durationTime / duration);
        SetValue(from * (1 - n) + to * n);
    }


}
