/*
 * Plays a configured UI sound when NGUI sends OnClick, but only while this component and a
 * UIButton or UIToggle on the same object are enabled.
 */
using UnityEngine;

public class UIButtonClickSound : MonoBehaviour {
    public UISoundManager.UISOUNDKEY KEY = UISoundManager.UISOUNDKEY.UI_BtTouch;
    public float Volume = 1f;
    protected bool bFristStart = true;

    private bool canPlay
    {
        get
        {
            if (!enabled) return false;
            UIButton button = GetComponent<UIButton>();
            UIToggle toggle = GetComponent<UIToggle>();

            return (button != null && button.enabled) || (toggle != null && toggle.enabled);
        }
    }

    void OnClick()
    {
        if (canPlay) Play();
    }

    public void Play()
    {
        // Passing Vector3.zero makes the manager place the sound at the main camera.
        UISoundManager.Instance().PlaySound(KEY, Vector3.zero, Volume);
    }
}
