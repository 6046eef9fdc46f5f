/*
 * Fills a rune drop popup from one rune table entry: the grade range, an icon for special or
 * typical runes, and one cloned slot for each rune type that can drop. OnClose destroys the whole
 * popup object.
 */
using UnityEngine;
using System.Collections.Generic;

public class RuneDropInfoScript : MonoBehaviour
{
	public UILabel	RuneGradeValue;
	public UILabel	RuneName;
	public UITexture RuneIcon;
	public RuneTypeInfoSlot	RuneTypeInfoBase;
	public UIScrollView	TypeScrollView;
	public UIGrid TypeGrid;

	public void Initialize(string runePerDataId)
	{
		// The id arrives as a string and is parsed with int.Parse, which throws on text that is
		// not a whole number.
		CRunePerData runeData = GameDataTable.Instance().GetRunePerData(int.Parse(runePerDataId));

		// runestate에 따른 것.
		RuneName.text = Localization.Get("Text_Rune");
		CSDataLibrary.RUNE_GRADE maxgrade = runeData.GetMaxGrade();
		CSDataLibrary.RUNE_GRADE mingrade = runeData.GetMinGrade();
		// Shows the range as the localized minimum grade, then " ~ ", then the localized maximum
		// grade.
		RuneGradeValue.text = Localization.Get("Text_Rune_RUNEGRADE_" + mingrade.ToString()) + " ~ " + Localization.Get("Text_Rune_RUNEGRADE_" + maxgrade.ToString());

		// 룬이 스페셜 인가에 따른 것.
		if (runeData.IsOnlySpecialRune())
		{
			RuneIcon.mainTexture = UtilFunctions.GetTextureLoader().GetIcon(RuneInformation.SPECIAL_ICON_PATH);
		}
		else
		{
			RuneIcon.mainTexture = UtilFunctions.GetTextureLoader().GetIcon(RuneInformation.TYPICAL_ICON_PATH);
		}


		// 룬 타입 리스트
		List<CSDataLibrary.RUNE_TYPE> pergeterlist = new List<CSDataLibrary.RUNE_TYPE>();

		// A type is listed only when its value is above zero, in order from Rune1 to Rune11. An
		// entry with values only for Rune2 and Rune7 therefore yields two slots, in that order.
		if (runeData.Rune1PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune1);
		}
		if (runeData.Rune2PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune2);
		}
		if (runeData.Rune3PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune3);
		}
		if (runeData.Rune4PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune4);
		}
		if (runeData.Rune5PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune5);
		}
		if (runeData.Rune6PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune6);
		}
		if (runeData.Rune7PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune7);
		}
		if (runeData.Rune8PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune8);
		}
		if (runeData.Rune9PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune9);
		}
		if (runeData.Rune10PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune10);
		}
		if (runeData.Rune11PerValue > 0)
		{
			pergeterlist.Add(CSDataLibrary.RUNE_TYPE.Rune11);
		}


		// The template is switched on only while it is cloned and switched off afterwards, so it
		// does not show as an extra row.
		RuneTypeInfoBase.gameObject.SetActive(true);

		foreach (CSDataLibrary.RUNE_TYPE type in pergeterlist)
		{
			GameObject clonedSlot = UtilFunctions.MakeClone(RuneTypeInfoBase.gameObject, false);

			RuneTypeInfoSlot typeSlot = clonedSlot.GetComponent<RuneTypeInfoSlot>();
			typeSlot.Initialize(type);
		}
		RuneTypeInfoBase.gameObject.SetActive(false);



		// The scroll view is reset and the grid is flagged to lay out the new slots.
		TypeScrollView.ResetPosition();
		TypeGrid.repositionNow = true;
	}

	public void OnClose()
	{
		Object.Destroy(gameObject);
	}
}
