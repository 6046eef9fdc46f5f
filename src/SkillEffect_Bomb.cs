/*
 * Shows CounterObject only for the last CountTime seconds of a duration passed to SetDuration.
 */
using UnityEngine;

public class SkillEffect_Bomb : MonoBehaviour 
{
    public GameObject CounterObject;
    public float CountTime = 3.0f;

    void SetDuration(float time)
    {
        CancelInvoke("ShowCounter");
        // For example, with a time of 10 and CountTime 3, the counter is hidden now and shown 7
        // seconds later. With a time of 3 or less, the delay is zero or below, so it is shown
        // without waiting.
        if (time > CountTime)
        {
            CounterObject.SetActive(false);
        }
        Invoke("ShowCounter", time - CountTime);
    }

    void ShowCounter()
    {
        if(CounterObject != null)
        {
            CounterObject.SetActive(true);
        }
    }
}
