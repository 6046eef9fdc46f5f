/*
 * Shows a hero's stats as rows of value and increase, where the increase is total stats minus pure
 * stats. OnOpen toggles the panel, reads the selected hero ID from a WorldInventoryScript among
 * the parents and builds the rows once from the statLabel template. GetAbilityUpDown caches each
 * row's value and increase labels in values, and the SetAbilityValue methods look rows up there.
 * OnSeletedHeroID refreshes the display for a new hero while the panel is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using CSDataLibrary;

public class HeroDetailStatInfoScript : MonoBehaviour {
	protected UILocalize HP;
	protected UILocalize ATK;
	protected UILocalize DEF;
	protected UILocalize CRITICAL;
	protected UILocalize CRITICAL_DMG;
	protected UILocalize RESIST;
	protected UILocalize ACCURACY;
	protected UILocalize ATK_SPEED;
	protected UILocalize RECOVERY;
	protected UILocalize MOVE_SPEED;
	protected UILocalize IGNORE_DEF;
	protected UILocalize STUN_RATE;

	public UIGrid statGrid;
	public GameObject statLabel;
	public TweenScale Tween;

	public bool SpecialMode = false;

	/// <summary>
	/// The value and increase labels under one stat row.
	/// </summary>
	protected class Parameter
	{
		public UILabel value;
		public UILabel increase;
	}

	protected long curHeroID;

	protected bool bTextInit = false;

	protected Dictionary<UILocalize, Parameter> values = new Dictionary<UILocalize, Parameter>();

	/// <summary>
	/// Ignored while the panel is hidden; OnOpen reads the current selection when it opens.
	/// </summary>
	public void OnSeletedHeroID(long heroID)
	{
		if (!gameObject.activeSelf)
			return;
		curHeroID = heroID;
		ShowInformation();
	}

	public void OnOpen()
	{
		// Opening an already active panel closes it instead.
		if(gameObject.activeSelf)
		{
			OnClose();
			return;
		}

		if(Tween != null)
			Tween.PlayForward();

		curHeroID = this.GetComponentInParent<WorldInventoryScript>().SelectedCharacterID;

		// The stat rows are cloned from statLabel only on the first open; HP reuses the template
		// itself. IGNORE_DEF and STUN_RATE are created only in SpecialMode, otherwise they stay null.
		if(!bTextInit) {
			GetAbilityUpDown(HP = statLabel.GetComponent<UILocalize>());

			GetAbilityUpDown(ATK = MakeAbilityLabel(statLabel));
			GetAbilityUpDown(DEF = MakeAbilityLabel(statLabel));

			GetAbilityUpDown(CRITICAL = MakeAbilityLabel(statLabel));
			GetAbilityUpDown(CRITICAL_DMG = MakeAbilityLabel(statLabel));

			GetAbilityUpDown(RESIST = MakeAbilityLabel(statLabel));
			GetAbilityUpDown(ACCURACY = MakeAbilityLabel(statLabel));

			GetAbilityUpDown(ATK_SPEED = MakeAbilityLabel(statLabel));
			GetAbilityUpDown(RECOVERY = MakeAbilityLabel(statLabel));
			GetAbilityUpDown(MOVE_SPEED = MakeAbilityLabel(statLabel));

			HP.key = "Text_HP";
			ATK.key = "Text_ATK";
			DEF.key = "Text_DEF";
			CRITICAL.key = "Text_CRITICAL";
			CRITICAL_DMG.key = "Text_CRITICAL_DMG";
			RESIST.key = "Text_RESIST";
			ACCURACY.key = "Text_ACCURACY";
			ATK_SPEED.key = "Text_ATK_SPEED";
			RECOVERY.key = "Text_RECOVERY";
			MOVE_SPEED.key = "Text_MOVE_SPEED";

			if(SpecialMode) {
				GetAbilityUpDown(IGNORE_DEF = MakeAbilityLabel(statLabel));
				GetAbilityUpDown(STUN_RATE = MakeAbilityLabel(statLabel));
				IGNORE_DEF.key = Localization.Get("Text_IGNORE_DEF");
				STUN_RATE.key = Localization.Get("Text_STUN_RATE");
			}

			bTextInit = true;
		}

		// New rows exist after the first open, so the grid is asked to lay out again.
		statGrid.repositionNow = true;

		gameObject.SetActive(true);
		ShowInformation();
	}

	/// <summary>
	/// Clones the template under the same parent with the same world position and scale; statGrid
	/// handles the final layout.
	/// </summary>
	protected UILocalize MakeAbilityLabel(GameObject originalLabel)
	{
		GameObject label = GameObject.Instantiate(originalLabel) as GameObject;
		label.transform.parent = originalLabel.transform.parent;
		label.transform.position = originalLabel.transform.position;

		label.transform.localScale = originalLabel.transform.localScale;

		return label.GetComponent<UILocalize>();
	}

	/// <summary>
	/// Each row needs children named "value" and "increase". A row already cached is skipped, so a
	/// repeat call adds nothing.
	/// </summary>
	public void GetAbilityUpDown(UILocalize label)
	{
		if(values.ContainsKey(label)) 
			return;

		UILabel valueLabel = label.transform.FindChild("value").GetComponent<UILabel>();
		UILabel increaseLabel = label.transform.FindChild("increase").GetComponent<UILabel>();

		Parameter param = new Parameter();
		param.value = valueLabel;
		param.increase = increaseLabel;

		values.Add(label, param);
	}

	public void ShowInformation()
	{
		// Both lookups index charInfo by curHeroID, so that ID must be present.
		CharacterStatInfo raw_stat = UserDataManager.Instance().charInfo[curHeroID].PureSTAT;
		CharacterStatInfo total_stat = UserDataManager.Instance().charInfo[curHeroID].STAT;

		SetAbilityValueINT(HP, raw_stat.HPMaximum, total_stat.HPMaximum);

		SetAbilityValueINT(ATK, raw_stat.ATK, total_stat.ATK);
		SetAbilityValueINT(DEF, raw_stat.DEF, total_stat.DEF);

		// Rates are scaled to percent and rounded, so a CriRate of 0.153 shows as "+15%". RESIST
		// and ACCURACY are rounded without scaling.
		SetAbilityValueINT(CRITICAL, Mathf.RoundToInt(raw_stat.CriRate * 100), Mathf.RoundToInt(total_stat.CriRate * 100), "+", "%");
		SetAbilityValueINT(CRITICAL_DMG, Mathf.RoundToInt(raw_stat.CriDmgRate * 100), Mathf.RoundToInt(total_stat.CriDmgRate * 100), "+", "%");

		SetAbilityValueINT(RESIST, Mathf.RoundToInt(raw_stat.ResistRate), Mathf.RoundToInt(total_stat.ResistRate));
		SetAbilityValueINT(ACCURACY, Mathf.RoundToInt(raw_stat.AccuracyRate), Mathf.RoundToInt(total_stat.AccuracyRate));

		SetAbilityValueFLOAT(ATK_SPEED, raw_stat.AtkSpeed, total_stat.AtkSpeed);
		SetAbilityValueINT(RECOVERY, Mathf.RoundToInt(raw_stat.RecoveryRate * 100), Mathf.RoundToInt(total_stat.RecoveryRate * 100), "+", "%");
		SetAbilityValueFLOAT(MOVE_SPEED, raw_stat.MoveSpeed, total_stat.MoveSpeed);

		if(SpecialMode) {
			SetAbilityValueINT(IGNORE_DEF, Mathf.RoundToInt(raw_stat.ignoreDefRate * 100), Mathf.RoundToInt(total_stat.ignoreDefRate * 100), "+", "%");
			SetAbilityValueINT(STUN_RATE, Mathf.RoundToInt(raw_stat.stunRate * 100), Mathf.RoundToInt(total_stat.stunRate * 100), "+", "%");
		}
	}

	/// <summary>
	/// Null labels are skipped, which covers the SpecialMode rows when they were never created. The
	/// increase shows only for a positive gap: 120 over 100 shows "▲20", and an equal or lower
	/// value hides it.
	/// </summary>
	public void SetAbilityValueINT(UILocalize localLabel, int pure_stat, int stat, string pre_fix = "", string post_fix = "")
	{
		if (localLabel == null)
			return;
		Parameter param = values[localLabel];

		param.value.text = pre_fix + stat.ToString() + post_fix;
		
		int increase = stat - pure_stat;

		if(increase > 0) {
			param.increase.text = "▲" + increase.ToString() + post_fix;
			param.increase.gameObject.SetActive(true);
		} else {
			param.increase.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Works like the integer version, but the increase uses two decimals, so 1.2 over 1.0 shows
	/// "▲0.20".
	/// </summary>
	public void SetAbilityValueFLOAT(UILocalize localLabel, float pure_stat, float stat, string pre_fix = "", string post_fix = "")
	{
		if (localLabel == null)
			return;

		Parameter param = values[localLabel];

		param.value.text = pre_fix + stat.ToString() + post_fix;
		
		float increase = stat - pure_stat;
		
		if(increase > 0) {
			string str = string.Format("{0:F2}", increase);
			param.increase.text = "▲" + str + post_fix;
			param.increase.gameObject.SetActive(true);
		} else {
			param.increase.gameObject.SetActive(false);
		}
	}

	public void OnClose()
	{
		StartCoroutine(CloseProcess());
	}

	/// <summary>
	/// Waits 0.2 s for the reverse tween and then hides the panel. StartCoroutine needs an active
	/// object, so OnClose must be called while the panel is shown.
	/// </summary>
	protected IEnumerator CloseProcess()
	{
		if(Tween != null)
			Tween.PlayReverse();
		
		yield return new WaitForSeconds(0.2f);
		
		gameObject.SetActive(false);
	}
}
