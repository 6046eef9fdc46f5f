/*
 * Fades the alpha of every UIWidget under this object upward from 0 over animationTime seconds.
 * Play records the start time and raises the playing flag. Update then passes the elapsed fraction
 * to Process each frame until the time has passed. OnEnable either starts playback
 * (bAutomaticPlay) or writes alpha 0, and Start writes alpha 0 again after the first enable.
 */
using UnityEngine;

public class NGUIColorController : MonoBehaviour {

	//이것의 주목적은 NGUI에서 대량 페이드인 아웃을 하기 위해 만든 것이다.

    public enum STATE
    {
        NONE,
        FADE_IN,
        FADE_OUT
    }

    public bool bAutomaticPlay;

    public STATE state = STATE.FADE_IN;

	public float animationTime = 0.5f;

    bool isPlaying = false;
    UIWidget[] uiWidgets = null;
  
    public bool IsPlaying()
    {
        return isPlaying;
    }
	
	/// <summary>
	/// Starts at float.MinValue, so the start time reads as long past until Play sets it.
	/// </summary>
	float animationStartTime = float.MinValue;

    public void Play(STATE state, float animationTime)
    {
		this.animationTime = animationTime;
        this.state = state;
		animationStartTime = Time.time;
        isPlaying = true;
    }

    void OnEnable()
    {
        if (bAutomaticPlay)
        {
            Play(state, animationTime);
        }
        else
        {
            Process(0);
        }
    }

    void Start()
    {
        Process(0);
    }

    /// <summary>
    /// The child widgets are cached on the first call, so widgets added later are never picked up.
    /// Alpha is written only in the FADE_IN state; in other states the call only fills the cache. v
    /// is not clamped.
    /// </summary>
    void Process(float v)
    {
        if (uiWidgets == null)
        {
            uiWidgets = gameObject.GetComponentsInChildren<UIWidget>();
        }
        switch (state)
        {
            case STATE.FADE_IN:
                foreach (UIWidget tui in uiWidgets)
                {
                    Color c = tui.color;
                    c.a = v;
                    tui.color = c;
                }
                break;

        }
    }

	/// <summary>
	/// Update is called every frame, if the MonoBehaviour is enabled.
	/// </summary>
	void Update ()
    {
        if (isPlaying)
        {
            // Passes the elapsed fraction: with animationTime 0.5 and 0.25 s since Play, alpha
            // becomes 0.5. The last frame can pass a value above 1 before playback stops.
            Process((Time.time - animationStartTime) / animationTime);

            if (Time.time > animationStartTime + animationTime)
            {
                isPlaying = false;
            }
        }
	}
}
