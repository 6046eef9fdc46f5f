/*
 * Builds and refreshes a hero stat panel. On the first Initialize call it clones StatBase once per
 * stat into a grid and stores each row in infos by stat name; later calls reuse those rows. Each
 * call writes the current values. When a second stat set is given, each row also shows the
 * compared value with an up or down marker and color. Stats where a character's STAT exceeds its
 * PureSTAT are tinted green, and up to three special rune effect lines are packed into the top
 * labels so that no empty line sits above a filled one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class HeroRuneStatScript : MonoBehaviour {
    public GameObject	StatBase;
    public UIGrid		grid;
    public UIScrollView	scrollView;
    public UILabel SpecialRuneEffect0;
    public UILabel SpecialRuneEffect1;
    public UILabel SpecialRuneEffect2;

    /// <summary>
    /// Handles for one cloned row. As a struct it is copied out of infos, but its fields are
    /// references, so setting label text or color through a copy still changes the shared row.
    /// </summary>
    protected struct StatInfo {
        public UILocalize statName;
        public UILabel	statValue;
        public UILabel	statResultValue;

        public GameObject BG;
    }

    /// <summary>
    /// Rows by stat key, filled once by AddStat. Reading a name that was never added throws
    /// KeyNotFoundException.
    /// </summary>
    Dictionary<string,StatInfo> infos = new Dictionary<string, StatInfo>();

    public Color upColor;
    public Color downColor;

    /// <summary>
    /// Turns a fraction into a whole percent, e.g. 0.25 gives 25 and 0.237 gives 24.
    /// Mathf.RoundToInt rounds an exact half to even, so 0.125 gives 12.
    /// </summary>
    protected int ToPercent(float value) {
        return Mathf.RoundToInt(value * 100);
    }

    public void Initialize( CharacterInformation info, CharacterStatInfo stat, CharacterStatInfo newStat ) {
        // Rows are created only once. The bool alternates, so every other row shows its BG stripe.
        // Reposition lays out the new children and ResetPosition moves the scroll view back to its
        // start.
        if(infos.Count == 0) {
            AddStat( "HP", true );
            AddStat( "ATK", false );
            AddStat( "DEF", true );
            AddStat( "CRI", false );
            AddStat( "CRIDMG", true );
            AddStat( "ACCURACY", false );
            AddStat( "RESIST", true );
            AddStat( "ATKSPEED", false );
            AddStat( "RECOVERY", true );
            AddStat( "MOVESPEED", false );

            grid.Reposition();
            scrollView.ResetPosition();
        }

        // With newStat, each row shows the old value and the new one. CRI, CRIDMG and RECOVERY are
        // fractions shown as percents, and the casts truncate ACCURACY and RESIST to int.
        if(newStat != null) {
            SetAbilityValue( "HP", stat.HP, newStat.HP );
            SetAbilityValue( "ATK", stat.ATK,  newStat.ATK );
            SetAbilityValue( "DEF", stat.DEF,  newStat.DEF );
            SetAbilityValue( "CRI", ToPercent(stat.CriRate), ToPercent(newStat.CriRate), "%" );
            SetAbilityValue( "CRIDMG", ToPercent(stat.CriDmgRate), ToPercent(newStat.CriDmgRate), "%" );
            SetAbilityValue( "ACCURACY", (int)stat.AccuracyRate, (int)newStat.AccuracyRate );
            SetAbilityValue( "RESIST",  (int)stat.ResistRate, (int)newStat.ResistRate );
            SetAbilityValue( "ATKSPEED",  stat.AtkSpeed, newStat.AtkSpeed );
            SetAbilityValue( "RECOVERY", ToPercent(stat.RecoveryRate), ToPercent(newStat.RecoveryRate), "%" );
            SetAbilityValue( "MOVESPEED", stat.MoveSpeed, newStat.MoveSpeed );
        }
        else {
            // Without newStat, the same value is passed twice and bNoCompare hides the result
            // label, so only the current value shows.
            SetAbilityValue( "HP", stat.HP, stat.HP, string.Empty, true);
            SetAbilityValue( "ATK", stat.ATK,  stat.ATK, string.Empty, true );
            SetAbilityValue( "DEF", stat.DEF,  stat.DEF, string.Empty, true );
            SetAbilityValue( "CRI", ToPercent(stat.CriRate), ToPercent(stat.CriRate), "%", true );
            SetAbilityValue( "CRIDMG", ToPercent(stat.CriDmgRate), ToPercent(stat.CriDmgRate),  "%", true );
            SetAbilityValue( "ACCURACY", (int)stat.AccuracyRate, (int)stat.AccuracyRate, string.Empty, true );
            SetAbilityValue( "RESIST",  (int)stat.ResistRate, (int)stat.ResistRate, string.Empty, true );
            SetAbilityValue( "ATKSPEED",  stat.AtkSpeed, stat.AtkSpeed, string.Empty, true );
            SetAbilityValue( "RECOVERY", ToPercent(stat.RecoveryRate), ToPercent(stat.RecoveryRate), "%", true );
            SetAbilityValue( "MOVESPEED", stat.MoveSpeed, stat.MoveSpeed, string.Empty, true );
        }

        // Resets each value label first; rows are reused, so a green tint from an earlier
        // character would otherwise remain.
        foreach(StatInfo statinfo in infos.Values) {
            statinfo.statValue.color = Color.white;
        }

        // A stat is tinted when STAT exceeds PureSTAT, e.g. PureSTAT.HP 1000 and STAT.HP 1200.
        // Only statValue is tinted; statResultValue keeps the color SetAbilityValue gave it.
        Color highlight = new Color( 0.5f , 1f, 0.5f );
        if(info.PureSTAT.HP < info.STAT.HP) {
            infos["HP"].statValue.color = highlight;
        }
        if(info.PureSTAT.ATK < info.STAT.ATK) {
            infos["ATK"].statValue.color = highlight;
        }
        if(info.PureSTAT.DEF < info.STAT.DEF) {
            infos["DEF"].statValue.color = highlight;
        }
        if(info.PureSTAT.CriRate < info.STAT.CriRate) {
            infos["CRI"].statValue.color = highlight;
        }
        if(info.PureSTAT.CriDmgRate < info.STAT.CriDmgRate) {
            infos["CRIDMG"].statValue.color = highlight;
        }
        if(info.PureSTAT.AccuracyRate < info.STAT.AccuracyRate) {
            infos["ACCURACY"].statValue.color = highlight;
        }
        if(info.PureSTAT.ResistRate < info.STAT.ResistRate) {
            infos["RESIST"].statValue.color = highlight;
        }
        if(info.PureSTAT.AtkSpeed < info.STAT.AtkSpeed) {
            infos["ATKSPEED"].statValue.color = highlight;
        }
        if(info.PureSTAT.RecoveryRate < info.STAT.RecoveryRate) {
            infos["RECOVERY"].statValue.color = highlight;
        }
        if(info.PureSTAT.MoveSpeed < info.STAT.MoveSpeed) {
            infos["MOVESPEED"].statValue.color = highlight;
        }

        // Packs effects from rune slots 0 to 2 into the labels in order, skipping empty ones. E.g.
        // if slot 0 has no effect and slots 1 and 2 do, slot 1 goes into label 0 and label 1 is
        // cleared. Then, since label 1 is empty, slot 2 goes into label 1 and label 2 is cleared.
        SetSpecialRuneEffectText( info, info.runeSlot0, SpecialRuneEffect0 );
        if(SpecialRuneEffect0.text != string.Empty) {
            SetSpecialRuneEffectText( info, info.runeSlot1, SpecialRuneEffect1 );
        } else {
            SetSpecialRuneEffectText( info, info.runeSlot1, SpecialRuneEffect0 );
            SpecialRuneEffect1.text = string.Empty;
        }
        if(SpecialRuneEffect0.text != string.Empty) {
            if(SpecialRuneEffect1.text != string.Empty) {
                SetSpecialRuneEffectText( info, info.runeSlot2, SpecialRuneEffect2 );
            } else {
                SetSpecialRuneEffectText( info, info.runeSlot2, SpecialRuneEffect1 );
                SpecialRuneEffect2.text = string.Empty;
            }
        } else {
            // Slots 0 and 1 both gave nothing here, so slot 2 goes into the first label and the
            // other two are cleared.
            SetSpecialRuneEffectText( info, info.runeSlot2, SpecialRuneEffect0 );
            SpecialRuneEffect1.text = string.Empty;
            SpecialRuneEffect2.text = string.Empty;
        }
    }

    /// <summary>
    /// Asks the character for the special stats of a single rune id and writes one line for the
    /// first positive stat in the order below. Later positive stats on the same rune are not shown,
    /// and empty text marks a rune with none. The localization key comes from the RUNE_STAT
    /// member's name, not the field name, so renaming a member changes which key is read.
    /// </summary>
    void SetSpecialRuneEffectText( CharacterInformation info, long runeId, UILabel label ) {

        CharacterSpecialRuneStatInfo statInfo = info.GetSpecialRuneStat( new long[] { runeId } );

        if(statInfo.SkillLevelUp > 0) {
            CSDataLibrary.RUNE_STAT type = CSDataLibrary.RUNE_STAT.SkillLevelUp;
            label.text = string.Format( "{0} {1}", Localization.Get("Text_Rune_RUNESTAT_" + type.ToString()), GameDataTable.Instance().GetRuneValueString( type, statInfo.SkillLevelUp, false ) );
        }
        else if(statInfo.CoolTimeDownRate1 > 0) {
            CSDataLibrary.RUNE_STAT type = CSDataLibrary.RUNE_STAT.CoolTimeDownRate;
            // The cast drops any fraction of the rate before GetRuneValueString formats it.
            label.text = string.Format( "{0} {1}", Localization.Get("Text_Rune_RUNESTAT_" + type.ToString()), GameDataTable.Instance().GetRuneValueString( type, (int)statInfo.CoolTimeDownRate1, false ) );
        }
        else if(statInfo.CoolTimeDownRate2 > 0) {
            CSDataLibrary.RUNE_STAT type = CSDataLibrary.RUNE_STAT.CoolTimeDownRate2;
            label.text = string.Format( "{0} {1}", Localization.Get("Text_Rune_RUNESTAT_" + type.ToString()), GameDataTable.Instance().GetRuneValueString( type, (int)statInfo.CoolTimeDownRate2, false ) );
        }
        else if(statInfo.ReflectionRate > 0) {
            CSDataLibrary.RUNE_STAT type = CSDataLibrary.RUNE_STAT.ReflectionRate;
            label.text = string.Format( "{0} {1}", Localization.Get("Text_Rune_RUNESTAT_" + type.ToString()), GameDataTable.Instance().GetRuneValueString( type, (int)statInfo.ReflectionRate, false ) );
        }
        else if(statInfo.BloodsuckingRate > 0) {
            CSDataLibrary.RUNE_STAT type = CSDataLibrary.RUNE_STAT.BloodsuckingRate;
            label.text = string.Format( "{0} {1}", Localization.Get("Text_Rune_RUNESTAT_" + type.ToString()), GameDataTable.Instance().GetRuneValueString( type, (int)statInfo.BloodsuckingRate, false ) );
        }
        else if(statInfo.KeyDropRate > 0) {
            CSDataLibrary.RUNE_STAT type = CSDataLibrary.RUNE_STAT.KEYDropRate;
            label.text = string.Format( "{0} {1}", Localization.Get("Text_Rune_RUNESTAT_" + type.ToString()), GameDataTable.Instance().GetRuneValueString( type, (int)statInfo.KeyDropRate, false ) );
        }
        else if(statInfo.CashDropRate > 0) {
            CSDataLibrary.RUNE_STAT type = CSDataLibrary.RUNE_STAT.CASHDropRate;
            label.text = string.Format( "{0} {1}", Localization.Get("Text_Rune_RUNESTAT_" + type.ToString()), GameDataTable.Instance().GetRuneValueString( type, (int)statInfo.CashDropRate, false ) );
        }
        else if(statInfo.ItemUpgradeRate > 0) {
            CSDataLibrary.RUNE_STAT type = CSDataLibrary.RUNE_STAT.ITEMUpgrade;
            label.text = string.Format( "{0} {1}", Localization.Get("Text_Rune_RUNESTAT_" + type.ToString()), GameDataTable.Instance().GetRuneValueString( type, (int)statInfo.ItemUpgradeRate, false ) );
        }
        else {
            label.text = string.Empty;
        }
    }

    /// <summary>
    /// Comparer&lt;T&gt;.Default needs T to be comparable. E.g. stat 100 and newStat 120 give
    /// upColor and a result of the localized up marker, a space, then 120. Equal values keep white
    /// and get no marker.
    /// </summary>
    public void SetAbilityValue<T>( string statName, T stat, T newStat, string post_fix = "", bool bNoCompare = false) {


        StatInfo info = infos[statName];

        Color dstColor = Color.white;
        string stat_up = Localization.Get("Text_Inv_Item_STATUP");
        string stat_down = Localization.Get("Text_Inv_Item_STATDOWN");
        string addStat = string.Empty;
        if(Comparer<T>.Default.Compare(stat, newStat) < 0) {
            dstColor = upColor;
            addStat = stat_up + " ";
        }
        else if(Comparer<T>.Default.Compare(stat,newStat) > 0) {
            dstColor = downColor;
            addStat = stat_down + " ";
        }

        info.statValue.text = stat.ToString() + post_fix;

        if(bNoCompare) {
            // The label is hidden, not cleared, so its old text and color stay until a later
            // compare call overwrites them.
            info.statResultValue.enabled = false;
        }
        else {
            info.statResultValue.enabled = true;
            info.statResultValue.text = addStat + newStat.ToString() + post_fix;
            info.statResultValue.color = dstColor;
        }
    }

    /// <summary>
    /// Clones the template row, binds its StatValue, AddValue and BG children, and localizes the
    /// name with the key Text_Inv_Item_ plus Name. The template is active only around the clone and
    /// is hidden again at the end, so it does not appear as a row itself.
    /// </summary>
    protected void AddStat( string Name, bool bBGOn ) {
        StatBase.gameObject.SetActive( true );
        GameObject gameObj = UtilFunctions.MakeClone( StatBase, false );
        StatInfo info = new StatInfo();

        info.statName = gameObj.GetComponent< UILocalize >();

        UILabel label = UtilFunctions.GetChildObjectByName( gameObj, "StatValue", false ).GetComponent< UILabel >();
        if ((bool)label)
        {
            info.statValue = label;
        }

        UILabel label1 = UtilFunctions.GetChildObjectByName(gameObj, "AddValue", false).GetComponent<UILabel>();
        if ((bool)label1)
        {
            info.statResultValue = label1;
        }

        GameObject BGObject = UtilFunctions.GetChildObjectByName(gameObj, "BG", false);
        if ((bool)BGObject)
        {
            info.BG = BGObject;
        }
        // The template needs a child named BG; otherwise info.BG is still null here.
        info.BG.SetActive(bBGOn);
        
        info.statName.key = "Text_Inv_Item_"+Name;
        // Applies the new key to the label at once.
        info.statName.SendMessage( "OnLocalize" );

        // Add throws on a duplicate name; the infos.Count check in Initialize keeps this from
        // running twice per stat.
        infos.Add(Name, info);

        StatBase.gameObject.SetActive( false );
    }
}
