/*
 * Shows the Indicator object while the base skill coroutine runs and hides it once that coroutine
 * finishes.
 */
using UnityEngine;
using System.Collections;

public class AI_Tower : AI_Base
{
    public GameObject Indicator;

    protected override IEnumerator PlaySkill(int slotNo, float coolTime, AggroType aggroType)
    {
        if (Indicator)
            Indicator.SetActive(true);
        // The indicator is hidden only after this nested coroutine has completed.
        yield return StartCoroutine(base.PlaySkill(slotNo, coolTime, aggroType));
        if (Indicator)
            Indicator.SetActive(false);
        yield return null;
    }
}
