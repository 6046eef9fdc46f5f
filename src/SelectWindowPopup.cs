/*
 * A list popup with one cloned toggle per string. Choosing an entry reports its index once through
 * the delegate, and then the popup closes; when there is an open/close tween, it first plays in
 * reverse.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectWindowPopup : MonoBehaviour
{
	public UILabel title;

	public UIToggle toggleBase;
	public List<UIToggle> toggles;

	public UITweener opencloseTween;

	public UIScrollView scrollView;
	public UIGrid uiGrid;

	public delegate void SELECT_DELEGATE(int Index);

	protected SELECT_DELEGATE eventFunc;
	protected bool bFirstInitialized;

	public void Initialize(string title, string[] lists, int defaultIndex, SELECT_DELEGATE eventFunc)
	{
		bFirstInitialized = false;
		this.title.text = title;
		this.eventFunc = eventFunc;

		toggles = new List<UIToggle>(lists.Length);
		toggleBase.gameObject.SetActive(true);
		foreach(string list in lists)
		{
			GameObject obj = UtilFunctions.MakeClone(toggleBase.gameObject, false);
			UIToggle toggle = obj.GetComponent<UIToggle>();
			UILabel label = obj.GetComponentInChildren<UILabel>();
			label.text = list;
			toggles.Add(toggle);
		}
		toggleBase.gameObject.SetActive(false);

		// A default index at or beyond the count leaves every toggle off.
		if (defaultIndex < toggles.Count)
		{
			toggles[defaultIndex].value = true;
		}

		if (opencloseTween != null)
		{
			opencloseTween.PlayForward();
		}

		uiGrid.Reposition();
		scrollView.ResetPosition();
	}


	public void OnSelect(UIToggle toggle)
	{
		if (toggle.value == true)
		{
			// The first toggle that turns on after Initialize is skipped. The delegate is cleared
			// after one call, so at most one index is reported per Initialize.
			if (!bFirstInitialized)
			{
				bFirstInitialized = true;
				return;
			}

			if (eventFunc != null)
			{
				// FindIndex gives the toggle's position in the cloned list, or -1 if it is not
				// there.
				eventFunc(toggles.FindIndex(inToggle => inToggle == toggle));
				eventFunc = null;
			}

			if (opencloseTween != null)
			{
				opencloseTween.PlayReverse();
				Invoke("InvokeClose", opencloseTween.duration);
			}
			else
				InvokeClose();
		}
	}

	void InvokeClose()
	{
		// Only the clones are destroyed and the template is skipped; the popup hides itself
		// afterwards.
		foreach (UIToggle toggle in toggles)
		{
			if (toggle == toggleBase)
			{

			}
			else
			{
				Destroy(toggle.gameObject);
				toggle.gameObject.SetActive(false);
			}
		}

		toggles.Clear();

		gameObject.SetActive(false);
	}
}
