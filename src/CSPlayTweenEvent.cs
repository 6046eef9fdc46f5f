/*
 * Plays a list of NGUI tweeners when OnPlay is called, either forward from their start or in
 * reverse from their current values. It can activate each tweener's object first and deactivate
 * its own object afterward.
 */
using UnityEngine;

public class CSPlayTweenEvent : MonoBehaviour {

    public UITweener[] destTweener; // 실행시킴.
    public bool bReverse;

    // Turn
    public bool TurnOffSelf;        // 자신 끄기
    public bool TurnOnDest;         // 실행시 활성화

    public void OnPlay()
    {
        if (destTweener != null && destTweener.Length > 0) {
            foreach (UITweener tweener in destTweener) {
                // TurnOnDest
                if (TurnOnDest && !tweener.gameObject.activeSelf) {
                    tweener.gameObject.SetActive(true);
                }

                // 실행
                if (bReverse) {
                    // Making the current value the end point lets reverse play run from where the
                    // tween stands back to its start, with no jump to the end first.
                    tweener.SetEndToCurrentValue();
                    tweener.PlayReverse();
                }
                else {
                    tweener.ResetToBeginning();
                    tweener.PlayForward();
                }
            }

            // TurnOffSelf
            if (TurnOffSelf) {
                // Self-disable happens only when at least one tweener is set; a null or empty
                // array leaves this object active.
                this.gameObject.SetActive(false);
            }
        }
    }
}
