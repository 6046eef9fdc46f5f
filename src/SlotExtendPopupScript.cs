/*
 * A two-stage confirmation popup for buying more slots. Initialize shows either the question panel
 * or the completion panel, with the price and slot counts. The buttons set state to Ok or Cancel
 * for callers to read, and Start waits frame by frame while state is Wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using CSCommon.lang;

public class SlotExtendPopupScript : MonoBehaviour
{
	public enum POPUP_STATE
	{
		Wait,
		Ok,
		Cancel,
		/// <summary>
		/// INIT is another name for Wait and shares its value.
		/// </summary>
		INIT = Wait,
	};


	public enum POPUP_TYPE
	{
		QUESTION,
		COMPLETE
	};

	public POPUP_STATE state = POPUP_STATE.Wait;
	public POPUP_TYPE PopupType = POPUP_TYPE.QUESTION;

	public UILabel QusetionMainText;
	public UILabel CompleteMainText;

	public GameObject QusetionObject;
	public GameObject CompleteObject;

	// 질문
	public UILabel CurrnetSlotLabel;
	public UILabel OpenSlotLabel;
	public UILabel SlotPriceLabel;
	public GameObject PriceCashIcon;
	public GameObject PriceGoldIcon;

	// 결과
	public UILabel Complete_CurrnetSlotLabel;
	public UILabel Complete_OpenSlotLabel;


	// 열어 준비!
	public void Initialize(POPUP_TYPE type, bool IsPriceTypeCash, int Price, int CurrentSlotCnt, int OpenSlotCnt)
	{
		gameObject.SetActive(true);
		state = POPUP_STATE.Wait;
		
		PopupType = type;

		// The scale tween of whichever panel is shown is rewound and replayed each time the popup
		// opens.
		TweenScale scale = null;
		if (PopupType == POPUP_TYPE.QUESTION)
		{
			QusetionObject.SetActive(true);
			scale = QusetionObject.GetComponent<TweenScale>();
		}
		else if (PopupType == POPUP_TYPE.COMPLETE)
		{
			CompleteObject.SetActive(true);
			scale = CompleteObject.GetComponent<TweenScale>();
		}
		if (scale)
		{
			scale.ResetToBeginning();
			scale.PlayForward();
		}


		// 유료냐 무료냐
		if (QusetionMainText)
		{
			if (IsPriceTypeCash)
			{
				QusetionMainText.text = Localization.Get("Text_SlotHeroBuy_Cash");
				PriceCashIcon.SetActive(true);
				PriceGoldIcon.SetActive(false);
				
			}
			else
			{
				QusetionMainText.text = Localization.Get("Text_SlotHeroBuy_Gold");
				PriceCashIcon.SetActive(false);
				PriceGoldIcon.SetActive(true);
			}
		}
		
		if (CompleteMainText)
		{
			CompleteMainText.text = Localization.Get("Text_SlotHeroBuy_Complete");
		}
		
		CurrnetSlotLabel.text = CurrentSlotCnt.ToString();
		OpenSlotLabel.text = OpenSlotCnt.ToString();

		Complete_CurrnetSlotLabel.text = CurrentSlotCnt.ToString();
		Complete_OpenSlotLabel.text = OpenSlotCnt.ToString();
		// Formats the price with group separators and then turns any dots into commas, so a
		// culture that prints 12.345 shows 12,345.
		SlotPriceLabel.text = string.Format("{0:N0}",  Price).Replace('.', ',');
	}

	public void PressOK()
	{
		state = POPUP_STATE.Ok;

		// On a question, OK only hides the question panel and leaves the popup itself active; on a
		// completion, it hides the whole popup.
		if (PopupType == POPUP_TYPE.QUESTION)
		{
			QusetionObject.SetActive(false);
		}
		else if (PopupType == POPUP_TYPE.COMPLETE)
		{

			CompleteObject.SetActive(false);

			gameObject.SetActive(false);
		}
	}


	public void PressCancel()
	{
		// Cancel hides both panels and the popup, whichever type is shown.
		state = POPUP_STATE.Cancel;
		QusetionObject.SetActive(false);

		CompleteObject.SetActive(false);

		transform.gameObject.SetActive(false);
	}



	/// <summary>
	/// Keeps running while state is Wait and ends one frame after it changes; nothing inside acts
	/// on the answer.
	/// </summary>
	IEnumerator Start()
	{
		while (true)
		{
			if (state != SlotExtendPopupScript.POPUP_STATE.Wait)
				break;

			yield return null;
		}
		yield return null;
	}


	/// <summary>
	/// Disabling the popup while still waiting for an answer counts as a cancel. PressCancel sets
	/// Cancel before deactivating, so this does not repeat.
	/// </summary>
	void OnDisable()
	{
		if (state == SlotExtendPopupScript.POPUP_STATE.Wait)
		{
			PressCancel();
		}
		
	}
}
