/*
 * Deactivates its own GameObject when an OnTouch message reaches it.
 */
using UnityEngine;

public class RankUpObj : MonoBehaviour {

    void OnTouch()
    {
        gameObject.SetActive(false);
    }
}
