/*
 * Plays this object's tweens forward when it is enabled. ClosePanel reverses them and deactivates
 * the object after the longest duration; repeated calls restart that timer.
 */
using UnityEngine;

public class PanelUtil : MonoBehaviour {

	public void OnEnable () {
        UITweener [] tweeners = GetComponents<UITweener>();
        foreach(UITweener tweener in tweeners)
        {
            tweener.PlayForward();
        }
	}

    public void ClosePanel()
    {
        float finishTime = 0;

        UITweener[] tweeners = GetComponents<UITweener>();
        foreach (UITweener tweener in tweeners)
        {
            tweener.PlayReverse();
            finishTime = Mathf.Max(tweener.duration, finishTime);
        }
        // Cancelling first avoids two pending hides, so only the latest close timing is used.
        if (IsInvoking("hidePanel"))
        {
            CancelInvoke("hidePanel");
        }
        Invoke("hidePanel", finishTime);
    }

    void hidePanel()
    {
        gameObject.SetActive(false);
    }
}
