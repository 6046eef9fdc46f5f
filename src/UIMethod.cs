/*
 * Gives UI events public methods for hiding, destroying and showing this GameObject.
 */
using UnityEngine;

public class UIMethod : MonoBehaviour {

    public void DoHide()
    {
        gameObject.SetActive(false);
    }

    public void DoDestroy()
    {
        Destroy(gameObject);
    }

    public void DoShow()
    {
        gameObject.SetActive(true);
    }
}
