/*
 * Plays a configured UI sound on request. Play_Toggle ignores its first call and plays on every
 * later one.
 */
using UnityEngine;

public class UISoundScript : MonoBehaviour {
    public UISoundManager.UISOUNDKEY KEY = UISoundManager.UISOUNDKEY.UI_BtTouch;
    public float Volume = 1f;
    protected bool bFristStart = true;

    public void Play()
    {
        UISoundManager.Instance().PlaySound(KEY, Vector3.zero, Volume);
    }

    public void Play_Toggle()
    {
        if (bFristStart)
            bFristStart = false;
        else
            UISoundManager.Instance().PlaySound(KEY, Vector3.zero, Volume);
    }
}
