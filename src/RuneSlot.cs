/*
 * Shows one rune in a slot. Initialize takes a RuneInformation and, for null, blanks the slot,
 * showing the empty label and the normal background. Otherwise it fills in the name, description,
 * icon, the new and lock marks, the enhance or promote button, the background chosen by special
 * status, the grade text, the level and the stat lines. A second Initialize builds a rune from
 * grade, type and level alone and sends it down the same path. UpdateOptionStat reads myInfo, so
 * Initialize sets it first. ShowPopUp opens a popup for the current rune.
 */
using CSDataLibrary;
using UnityEngine;

public class RuneSlot : SlotBase 
{
	public UILabel mainStat;
	public UILabel mainStatValue;
	public UILabel opt1Stat;
	public UILabel opt1Value;	
	public UILabel opt1Value_01;	
	public UILabel opt2Stat;
	public UILabel opt2Value;
	public UILabel opt2Value_01;
	public UILabel opt3Stat;
	public UILabel opt3Value;
	public UILabel opt3Value_01;
	public UILabel opt4Stat;
	public UILabel opt4Value;
	public UILabel opt4Value_01;
	
	public UILabel EmptyLabel;
	public UILabel RuneDescLabel;
	public UILabel TypeLabel;
	public GameObject newSprite;
	public GameObject lockSprite;
	public GameObject EnhanceBtn;
	public GameObject PromoteBtn;
	public GameObject BgForNormalRune;
	public GameObject BgForSpecialRune;
	public GameObject RunePopUpPrefab;
	public int TextureSize = 0;

	private RuneInformation myInfo;
	public RuneInformation CurrentInfo
	{
		get { return myInfo; }
	}

	public override void Initialize(BaseInformation arg)
	{
		// The cast throws if arg is another BaseInformation subtype; a null arg stays null and
		// takes the empty-slot branch.
		RuneInformation info = (RuneInformation)arg;
		myInfo = info;

		if (info == null)
		{
			this.UID = 0L;

			// 레벨
			if (level != null)
				level.gameObject.SetActive(false);
			// 이름
			if (displayName != null)
				displayName.enabled = false;

			if (EmptyLabel != null)
				EmptyLabel.enabled = true;

			if (RuneDescLabel != null)
				RuneDescLabel.enabled = false;

			// 아이콘
			if (portrait != null)
				portrait.enabled = false;

			// 별
			if (star != null)
				star.enabled = false;

			if (mainStat)
				mainStat.enabled = false;
			if (mainStatValue)
				mainStatValue.enabled = false;
			if (opt1Stat)
				opt1Stat.enabled = false;
			if (opt1Value)
				opt1Value.enabled = false;
			if (opt2Stat)
				opt2Stat.enabled = false;
			if (opt2Value)
				opt2Value.enabled = false;
			if (opt3Stat)
				opt3Stat.enabled = false;
			if (opt3Value)
				opt3Value.enabled = false;
			if (opt4Stat)
				opt4Stat.enabled = false;
			if (opt4Value)
				opt4Value.enabled = false;

			if (newSprite)
				newSprite.SetActive(false);
			if (lockSprite)
				lockSprite.SetActive(false);

			if (EnhanceBtn)
				EnhanceBtn.SetActive(false);
			if (PromoteBtn)
				PromoteBtn.SetActive(false);

			if (BgForNormalRune)
				BgForNormalRune.SetActive (true);
			
			if (BgForSpecialRune)
				BgForSpecialRune.SetActive (false);
			
			if (TypeLabel)
				TypeLabel.enabled = false;

			return;
		}

		this.UID = info.id;

		if (displayName != null)
		{
			displayName.text = info.RUNE_NAME;
            displayName.enabled = true;
        }

		if (EmptyLabel != null)
		{
			EmptyLabel.enabled = false;
		}
		if (RuneDescLabel != null)
		{
			RuneDescLabel.text = info.RUNE_TYPE_DESC;
			RuneDescLabel.enabled = true;
		}

		// 아이콘
		if (portrait != null )
		{
			portrait.enabled = true;

			// A cached icon is used at once. If none is loaded, the portrait gets null for now and
			// a load of the icon is requested.
			Texture tex = UtilFunctions.GetTextureLoader().GetIcon(info.ICON_PATH);
			portrait.mainTexture = tex;
			if(tex == null)
				UtilFunctions.GetTextureLoader().RequestIcon(info.ICON_PATH);
			portrait.MakePixelPerfect();
			// A nonzero TextureSize replaces the pixel-perfect size with a square, e.g. 64 gives
			// 64 by 64.
			if(TextureSize != 0)
				portrait.SetDimensions(TextureSize, TextureSize);
		}

		if (newSprite)
			newSprite.SetActive(info.bNewItem);

		if(lockSprite)
			lockSprite.SetActive(info.is_lock);

		if (EnhanceBtn != null)
		{
			// With LEVEL below MAX_LEVEL only Enhance shows, and at MAX_LEVEL only Promote shows;
			// above it neither shows.
			EnhanceBtn.SetActive( info.LEVEL < info.MAX_LEVEL );
		}

		if (PromoteBtn != null)
		{
			PromoteBtn.SetActive(info.LEVEL == info.MAX_LEVEL );
		}

		if (info.IS_SPECIAL_RUNE)
		{
			if (BgForNormalRune)
				BgForNormalRune.SetActive (false);

			if (BgForSpecialRune)
				BgForSpecialRune.SetActive (true);
		}
		else
		{
			if (BgForNormalRune)
				BgForNormalRune.SetActive (true);

			if (BgForSpecialRune)
				BgForSpecialRune.SetActive (false);
		}
		
		if(TypeLabel)
		{
			// The grade text comes from a localization key built from the enum name, so each grade
			// needs a matching key.
			TypeLabel.text = Localization.Get("Text_Rune_RUNEGRADE_"+info.grade.ToString());
			TypeLabel.enabled = true;
		}

		SetLevel(info.LEVEL);

		UpdateOptionStat();
	}

	public void Initialize(RUNE_GRADE grade, RUNE_TYPE type, int level)
	{
		RuneInformation info = new RuneInformation();
		info.itemType = type;
		info.grade = grade;
		info.level = level;

		// With main_stat NONE, UpdateOptionStat leaves the main stat labels as they were, while
		// option stats set to NONE hide their lines.
		info.main_stat = RUNE_STAT.NONE;
		info.opt1_stat = RUNE_STAT.NONE;
		info.opt2_stat = RUNE_STAT.NONE;
		info.opt3_stat = RUNE_STAT.NONE;

		Initialize(info);
	}

	// bPreviewMode - true : 레벨업 했을 때의 레벨을 보여줌
	public void SetLevel(int level, bool bPreviewMode = false)
	{
		// 레벨
		if (this.level != null)
		{
			this.level.gameObject.SetActive(true);

			// Level 3 is shown as "MAX"; any other value is shown as its number.
			if(level == 3)
				this.level.text = "MAX";
			else
				this.level.text = level.ToString();

			if (bPreviewMode)
			{
				this.level.color = Color.green;
			}
		}
	}

	private void UpdateOptionStat ()
	{
		if (myInfo == null)
			return;

		if (myInfo.main_stat != RUNE_STAT.NONE) 
		{
			if (mainStat && mainStatValue)
			{
				mainStat.enabled = true;
				mainStatValue.enabled = true;
				mainStat.text = Localization.Get("Text_Rune_RUNESTAT_" + myInfo.main_stat.ToString ());
				mainStatValue.text = string.Format ("{0}", myInfo.MAIN_VALUE_STR);
			}
		}

		// Labels are stored as stat/value pairs, so option i uses stats[i*2] and stats[i*2+1];
		// e.g. i = 2 reads opt3Stat and opt3Value.
		UILabel [] stats = new UILabel[] { opt1Stat, opt1Value, opt2Stat, opt2Value, opt3Stat, opt3Value, opt4Stat, opt4Value };
		RUNE_STAT[] statsArray = {myInfo.opt1_stat, myInfo.opt2_stat, myInfo.opt3_stat, myInfo.opt4_stat };
		string[] value = { myInfo.OPT1_VALUE_STR, myInfo.OPT2_VALUE_STR, myInfo.OPT3_VALUE_STR, myInfo.OPT4_VALUE_STR };

		for (int i = 0; i < statsArray.Length; i++)
		{
			UILabel Stat = stats[i * 2];
			UILabel Value = stats[i * 2 + 1];
			RUNE_STAT stat = statsArray[i];
			string realvalue = value[i];
			// If either label of a pair is unassigned, the pair is skipped and both keep their
			// earlier state.
			if(Stat == null || Value == null) continue;

			if(stat == RUNE_STAT.NONE)
			{
				Stat.enabled = false;
				Value.enabled = false;
			}
			else
			{
				Stat.enabled = true;
				Value.enabled = true;
				Stat.text = Localization.Get("Text_Rune_RUNESTAT_" + stat.ToString());
				Value.text = realvalue;
			}
		}
	}

	public void ShowPopUp()
	{
		if (RunePopUpPrefab)
		{
			var rune = CurrentInfo;
			
			// The popup is cloned, parented under the UI root and raised 1000 in depth. The prefab
			// must carry a CommonRunePopup component.
			GameObject popupObj = UtilFunctions.MakeClone(RunePopUpPrefab, false);
			popupObj.SetActive(true);
			UtilFunctions.SetParent(popupObj, UtilFunctions.GetUIRoot());

			CommonRunePopup popup = popupObj.GetComponent<CommonRunePopup>();
			popup.Initialize(rune);

			NGUITools.AdjustDepth(popup.gameObject, 1000);
		}		
	}
}
