/*
 * Shows a popup of radio toggles, one per filter localization key, and returns a coroutine that
 * waits until OnOK is called, then passes the chosen index to the response callback and hides the
 * popup. OnSelect reads the chosen index from the toggle's name, so toggle names must keep the
 * index-prefixed form set in Initialize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupFilterScript : MonoBehaviour
{
    public GameObject radioBase;
    public UIGrid grid;
	public UIScrollView scroll;
	public GameObject goContainer;

    protected int selected_toggle;
    private bool bOK;

    protected List<GameObject> toggle_lists = new List<GameObject>();

    public Coroutine Initialize(string[] filters, int defaultSelect, System.Action<int> response)
    {
        // Caps the starting index at filters.Length: defaultSelect 5 with 3 filters gives 3.
        selected_toggle = Mathf.Min(defaultSelect, filters.Length);
        gameObject.SetActive(true);

        // Toggles are rebuilt only when the count changes; with the same count, existing toggles
        // are kept and their labels and values reset.
        if (toggle_lists.Count != filters.Length)
        {
            foreach (GameObject go in toggle_lists)
            {
                NGUITools.Destroy(go);
            }
            toggle_lists.Clear();
            radioBase.SetActive(true);

            int id = 0;
            foreach (string filter in filters)
            {
                GameObject toggle = UtilFunctions.MakeClone(radioBase);
                toggle.name = string.Format("{0}_toggle", id);

                UILocalize localize = toggle.GetComponentInChildren<UILocalize>();
                localize.key = filter;
                localize.SendMessage("OnLocalize");

                toggle_lists.Add(toggle);

                if (defaultSelect == id)
                {
                    toggle.GetComponent<UIToggle>().value = true;
                }
                id++;
            }
            radioBase.SetActive(false);
        }
        else
        {
            int id = 0;
            foreach (GameObject toggle in toggle_lists)
            {
                UILocalize localize = toggle.GetComponentInChildren<UILocalize>();
                localize.key = filters[id];
                localize.SendMessage("OnLocalize");

                if (defaultSelect == id)
                {
                    toggle.GetComponent<UIToggle>().value = true;
                }
                else
                {
                    toggle.GetComponent<UIToggle>().value = false;
                }
                id++;
            }
        }

        // Reset before the coroutine starts, so an OK from an earlier opening does not end this
        // wait at once.
        bOK = false;
		grid.Reposition();
		scroll.ResetPosition();

		// The open animation restarts from its first frame each time the popup is shown.
		UITweener tweener = goContainer.GetComponent<UITweener>();
		tweener.ResetToBeginning();
		tweener.PlayForward();
		
        return StartCoroutine(WaitForSelect(response));
    }

    public void OnSelect(UIToggle toggle)
    {
        if (toggle.value)
        {   
            // Parses the leading number of a name like 3_toggle; only a toggle turning on changes
            // the selection.
            string[] split = toggle.name.Split('_');
            selected_toggle = int.Parse(split[0]);
        }
    }

    public void OnOK()
    {
        bOK = true;
    }

    IEnumerator WaitForSelect(System.Action<int> response)
    {
        while (!bOK)
        {
            yield return null;
        }
        response(selected_toggle);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Hiding the object stops its running coroutines, so after OnClose the response is never
    /// called.
    /// </summary>
    public void OnClose()
    {
        gameObject.SetActive(false);
    }
}
