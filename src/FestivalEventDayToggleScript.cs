/*
 * Shows a festival day toggle as locked or open, with a "new" badge that is never shown while the
 * day is locked.
 */
using UnityEngine;

public class FestivalEventDayToggleScript : MonoBehaviour {
    public UIToggle Toggle;
    public GameObject LockObj;
    public GameObject NewIcon;

    public void Init(bool isOpen)
    {
        LockObj.gameObject.SetActive(!isOpen);
        NewIcon.gameObject.SetActive(false);
        Toggle.activeSprite.gameObject.SetActive(isOpen);
    }

    public void SetNewIcon(bool open)
    {
        // A locked day always keeps its badge hidden, whatever value is passed.
        if (LockObj.gameObject.activeSelf) { NewIcon.gameObject.SetActive(false); return; }
        NewIcon.gameObject.SetActive(open);
    }
}
