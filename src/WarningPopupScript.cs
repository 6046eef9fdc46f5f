/*
 * Shows a localized warning or confirmation popup, with an optional price inserted into the text
 * and an optional title. The public state field holds the result: it stays Wait until PressOK or
 * PressCancel sets Ok or Cancel and hides the popup.
 */
using UnityEngine;
using System.Collections;

public class WarningPopupScript : MonoBehaviour
{
	public enum POPUP_STATE 
	{
		Wait,
		Ok,
		Cancel,
		/// <summary>
		/// None and NONE are aliases of Wait, so all three compare equal.
		/// </summary>
		None = Wait, NONE = Wait,
	}

	public POPUP_STATE state;

	public UILabel MainText;
	public UILabel TitleLabel;
	public TweenScale UITweenScale;

	/// <summary>
	/// A SellPrice of 0 shows the plain localized text, and a positive one formats it into the
	/// text. A negative price leaves MainText unchanged.
	/// </summary>
	public void Initialize ( string LocalKey, int SellPrice = 0, string title = null )
	{
		// 초기화
		state = POPUP_STATE.Wait;

		if( UITweenScale )
		{
			UITweenScale.ResetToBeginning();
			UITweenScale.enabled = true;
			UITweenScale.PlayForward();
		}

		if( TitleLabel )
		{
			// A null title falls back to the item-sell warning title key.
			TitleLabel.text = title != null? Localization.Get(title) : Localization.Get("Text_Itme_Sell_Warning_Title");
		}

		if( MainText )
		{
			if (SellPrice == 0)
				MainText.text = Localization.Get (LocalKey);
			else if (SellPrice > 0) 
				MainText.text = Localization.Format(LocalKey, SellPrice);
		}

		transform.gameObject.SetActive (true);
	}

	public void PressOK ()
	{
		state = POPUP_STATE.Ok;
		transform.gameObject.SetActive (false);
	}
	
	public void PressCancel ()
	{
		state = POPUP_STATE.Cancel;
		transform.gameObject.SetActive (false);
	}

	IEnumerator Start()
	{
		while (true) {
			// Polls once per frame until a button changes state, then waits one more frame.
			if (state != POPUP_STATE.Wait) {
				break;
			}
			yield return null;
		}

		yield return null;
	}
}
