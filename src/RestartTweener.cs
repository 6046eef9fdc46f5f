/*
 * Rewinds and replays every UITweener on this object each time it is enabled.
 */
using UnityEngine;

public class RestartTweener : MonoBehaviour {

	void OnEnable () {

        UITweener[] tweeners = GetComponents<UITweener>();

        foreach(var tweener in tweeners)
        {
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }
	}
}
