/*
 * Shows a before-and-after comparison of a hero's awakening: two hero slots plus one row per stat,
 * each giving the old value, the new value and the gain. Initialize sets the title from the
 * result's awaken stage and copies the base hero's six item slots onto the result, so both sides
 * show the same equipment. It then fills both slots and writes each stat through SetAbilityValue.
 * The stat rows are cloned from a hidden template by AddStat on the first call only and kept in a
 * dictionary keyed by stat name, so later calls reuse them. OnClose only hides the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroAwakeCompareScript : MonoBehaviour
{
    public HeroSlot baseSlot;
	public HeroSlot resultSlot;

    public GameObject StatBase;

    public UILabel title;
    public UIGrid grid;
	public UIScrollView scrollView;

    /// <summary>
    /// Holds references to one row's widgets; because the fields are references, a copy of the
    /// struct read from the dictionary still edits the same labels.
    /// </summary>
    protected struct StatInfo
    {
        public UILocalize statName;

        public UILabel baseStatValue;
        public UILabel resultStatValue;
        public UILabel upStatValue;

        public GameObject BG;
    }
    /// <summary>
    /// Filled once by AddStat; the keys are the same stat names SetAbilityValue looks up, and a
    /// name missing here makes SetAbilityValue throw.
    /// </summary>
    private Dictionary<string, StatInfo> infos = new Dictionary<string, StatInfo>();

	public void Initialize(CharacterInformation baseInfo, CharacterInformation resultInfo)
	{
		// If either hero is null, nothing changes and the panel keeps its previous contents.
		if (baseInfo == null || resultInfo == null)
			return;


        // Only awaken stage 2 gets the second-awakening title; any other value, including 0, shows
        // the first.
        if(2 == resultInfo.proto.Awaken)
        {
            title.text = Localization.Get("Text_HeroAwake_Second");
        }
        else
        {
            title.text = Localization.Get("Text_HeroAwake_First");
        }

		// 각성 후 캐릭터 정보
		CharacterInformation info = null;
		// info is the same object as resultInfo, not a copy, so the item slot assignments below
		// change resultInfo itself, and the result slot shows the base hero's equipment.
		info = resultInfo;
		info.itemSlot0 = baseInfo.itemSlot0;
		info.itemSlot1 = baseInfo.itemSlot1;
		info.itemSlot2 = baseInfo.itemSlot2;
		info.itemSlot3 = baseInfo.itemSlot3;
		info.itemSlot4 = baseInfo.itemSlot4;
		info.itemSlot5 = baseInfo.itemSlot5;

		// 데이터 넣기
		baseSlot.Initialize(baseInfo);
		resultSlot.Initialize(info);
        

        // Rows are built only on the first Initialize. The flag alternates the row background so
        // the list is striped. Reposition and ResetPosition lay out the new rows and scroll back
        // to the start.
        if (infos.Count == 0)
        {
            AddStat("HP", true);
            AddStat("ATK", false);
            AddStat("DEF", true);
            AddStat("CRI", false);
            AddStat("CRIDMG", true);
            AddStat("ACCURACY", false);
            AddStat("RESIST", true);
            AddStat("ATK_SPEED", false);
            AddStat("RECOVERY", true);

            grid.Reposition();
			scrollView.ResetPosition();
        }

        CharacterStatInfo baseStatInfo = baseInfo.STAT;
        CharacterStatInfo resultStatInfo = info.STAT;
        // If either STAT is null, the rows keep whatever values they showed last.
        if(baseStatInfo != null && resultStatInfo != null)
        {
            SetAbilityValue<int>("HP", baseStatInfo.HP, resultStatInfo.HP, resultStatInfo.HP - baseStatInfo.HP);
            SetAbilityValue<int>("ATK", baseStatInfo.ATK, resultStatInfo.ATK, resultStatInfo.ATK - baseStatInfo.ATK);
            SetAbilityValue<int>("DEF", baseStatInfo.DEF, resultStatInfo.DEF, resultStatInfo.DEF - baseStatInfo.DEF);

            // Rates are multiplied by 100 and truncated before subtracting. For example, 0.155 and
            // 0.209 show as 15% and 20% with a gain of 5.
            SetAbilityValue<int>("CRI", (int)(baseStatInfo.CriRate * 100.0f), (int)(resultStatInfo.CriRate * 100.0f), (int)(resultStatInfo.CriRate * 100.0f) - (int)(baseStatInfo.CriRate * 100.0f), "%");
            SetAbilityValue<int>("CRIDMG", (int)(baseStatInfo.CriDmgRate * 100.0f), (int)(resultStatInfo.CriDmgRate * 100.0f), (int)(resultStatInfo.CriDmgRate * 100.0f) - (int)(baseStatInfo.CriDmgRate * 100.0f), "%");
            // Accuracy and resist are only truncated, with no scaling and no percent sign.
            SetAbilityValue<int>("ACCURACY", (int)baseStatInfo.AccuracyRate, (int)resultStatInfo.AccuracyRate, (int)resultStatInfo.AccuracyRate - (int)baseStatInfo.AccuracyRate);
            SetAbilityValue<int>("RESIST", (int)baseStatInfo.ResistRate, (int)resultStatInfo.ResistRate, (int)resultStatInfo.ResistRate - (int)baseStatInfo.ResistRate);

            // Attack speed stays a float and is printed with float's default ToString.
            SetAbilityValue<float>("ATK_SPEED", baseStatInfo.AtkSpeed, resultStatInfo.AtkSpeed, resultStatInfo.AtkSpeed - baseStatInfo.AtkSpeed);

            SetAbilityValue<int>("RECOVERY", (int)(baseStatInfo.RecoveryRate * 100.0f), (int)(resultStatInfo.RecoveryRate * 100.0f), (int)(resultStatInfo.RecoveryRate * 100.0f) - (int)(baseStatInfo.RecoveryRate * 100.0f), "%");
        }        
	}

    /// <summary>
    /// Writes one row. The gain label shows only when the default comparer ranks newStat above
    /// stat; an equal or lower value hides it. For example, HP 1200 to 1350 shows the localized
    /// prefix, a space and 150. post_fix is added to the base value and to the gain, but not to the
    /// result value.
    /// </summary>
    public void SetAbilityValue<T>(string statName, T stat, T newStat, T upStat, string post_fix = "")
    {
        // Throws KeyNotFoundException if no row was added under statName.
        StatInfo info = infos[statName];

        string transValue = Localization.Get("Text_Inv_Item_STATUP");
        string upStatValue = string.Empty;
        if (0 > Comparer<T>.Default.Compare(stat, newStat))
        {
            upStatValue = transValue + " ";
            info.upStatValue.enabled = true;
            info.upStatValue.text = upStatValue + upStat.ToString() + post_fix;
        }
        else
        {
            info.upStatValue.enabled = false;
        }
        info.baseStatValue.text = stat.ToString() + post_fix;
        info.resultStatValue.enabled = true;
        info.resultStatValue.text = newStat.ToString();
    }

    /// <summary>
    /// Clones the StatBase template into one row and finds its labels and background by child name.
    /// It sets the name label's localization key to Text_Inv_Item_ plus Name and registers the row
    /// under Name. Dictionary.Add throws if the same name is added twice.
    /// </summary>
    protected void AddStat(string Name, bool bBGOn)
    {
        // The template is switched on only while cloning and off again afterwards, so it never
        // shows among the rows.
        StatBase.SetActive(true);

        GameObject go = StatBase.MakeClone();

        StatInfo stat;
        stat = new StatInfo();
        stat.statName = go.GetComponent<UILocalize>();
        stat.baseStatValue = UtilFunctions.GetChildObjectByName(go, "BaseStatValue", false).GetComponent<UILabel>();
        stat.resultStatValue = UtilFunctions.GetChildObjectByName(go, "resultStatValue", false).GetComponent<UILabel>();
        stat.upStatValue = UtilFunctions.GetChildObjectByName(go, "UpStatValue", false).GetComponent<UILabel>();
        stat.BG = UtilFunctions.GetChildObjectByName(go, "BG", false);
        stat.BG.SetActive(bBGOn);

        stat.statName.key = "Text_Inv_Item_" + Name;
        // Setting the key alone does not change the text; the OnLocalize message makes the label
        // re-read it.
        stat.statName.SendMessage("OnLocalize");

        infos.Add(Name, stat);

        StatBase.SetActive(false);
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }
}
