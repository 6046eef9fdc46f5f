/*
 * Shows a localized prompt box and reports through a callback whether the user confirmed or
 * cancelled. Initialize returns the running coroutine so a caller can yield until a choice is
 * made. OnOk and OnCancel, wired to the buttons, set the flags that WaitForSelect checks every
 * frame.
 */
using UnityEngine;
using System.Collections;
using CSFramework;
using CSFramework.Define;

public class InputBoxScript : MonoBehaviour
{
	public UIInput Input;
	public UILabel TitleLabel;
	public UILabel InputLabel;
	public UILabel MiddleLabel;
	protected System.Action<bool> retryAction;
	protected bool bOk;
	protected bool bSelected;

	public Coroutine Initialize(System.Action<bool> onSelected, string titleKey = "", string inputKey = "", string MiddleKey = "")
	{
		if (!this.gameObject.activeSelf)
		{
			this.gameObject.SetActive(true);
		}
		TitleLabel.text = Localization.Get(titleKey);
		InputLabel.text = Localization.Get(inputKey);
		MiddleLabel.text = Localization.Get(MiddleKey);
		return StartCoroutine(this.WaitForSelect(onSelected));
	}

	protected IEnumerator WaitForSelect(System.Action<bool> onSelected)
	{
		// The flags are reset at the start so that a choice from an earlier showing does not end
		// this wait at once.
		bOk = false;
		bSelected = false;
		while (!this.bSelected)
			yield return null;

		if (this.bOk)
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_CancelBtTouch, Vector3.zero, 1);
		else
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_OkBtTouch, Vector3.zero, 1);

		onSelected(this.bOk);
		gameObject.SetActive(false);
	}

	public void OnOk()
	{
		bOk = true;
		bSelected = true;
	}

	public void OnCancel()
	{
		bOk = false;
		bSelected = true;
	}
};
