/*
 * Fills one rune type row by setting the type on a fresh RuneInformation and copying its icon
 * sprite name, name and description into whichever of the three widgets are assigned.
 */
using UnityEngine;
using CSCommon.lang;

public class RuneTypeInfoSlot : MonoBehaviour
{
	public UISprite	TypeIcon;
	public UILabel	TypeLabel;
	public UILabel	TypeDescLabel;


	// 준비하기
	// 슬롯에 띄워줄 손잡이.
	public void Initialize(CSDataLibrary.RUNE_TYPE type)
	{
		RuneInformation info = new RuneInformation();
		info.itemType = type;

		// 각각 값 가져오기
		if (TypeIcon)
		{
			TypeIcon.spriteName = info.TYPE_ICON_PATH;
			TypeIcon.MakePixelPerfect();
		}
		if (TypeLabel)
		{
			TypeLabel.text = info.RUNE_TYPE_NAME;
		}
		if (TypeDescLabel)
		{
			TypeDescLabel.text = info.RUNE_TYPE_DESC;
		}
	}
}
