using UnityEngine;
using CSDataLibrary;

public class SelectStatOptionBox : MonoBehaviour
{
    /// <summary>
    /// 棵记狼 烙矫 舅 鞘夸茄 forcus . -> 萨肺靛配后 蝶肺 郴妻具 窍搁 沥仿 悼累.. -> 器飘啊 歹 冕促.
    /// </summary>
    public UILabel StatName;
    /// <summary>
    /// Check marks this box as the chosen one; only one box is checked at a time through the parent
    /// script.
    /// </summary>
    public GameObject Check;


    public ITEM_STAT StatType { get; private set; }

    /// <summary>
    /// 颇傅狼 葛电 颇傅贱
    /// </summary>
    /// <param name="icon">EVENT秦寸 颇傅</param>
    public delegate void OnSelectStat(SelectStatOptionBox icon);
    event OnSelectStat onSelect;

    /// <summary>
    /// 初扁拳
    /// </summary>
    /// <param name="onSelect"></param>
    public void Initialize(ITEM_STAT statType, OnSelectStat onSelect)
    {
        StatType = statType;
        // Display text comes from the localization key "Text_Item_ITEMSTAT_" plus the enum name.
        StatName.text = GetLocalStatName(statType);

        Check.SetActive(false);

        this.onSelect += onSelect;
    }

    public void OnClick()
    {
        // Notifying first lets the parent uncheck the old box before this one shows its check.
        onSelect(this);
        Check.SetActive(true);
    }

    public void Deselected()
    {
        Check.SetActive(false);
    }

    public static string GetLocalStatName(ITEM_STAT statType)
    {
        string statKey = statType.ToString();
        // Stats whose enum name ends in "percent", in any case, get a trailing "%" on the
        // localized text.
        string localText = Localization.Get(string.Format("Text_Item_ITEMSTAT_{0}", statKey));

        // 郴钒耐矫老 楷捞胶鸥老阑 啊柳 肮荐啊 乐澜, 楷捞胶鸥lv.??? ->不抚啊瘤 chars.txt 备泅阑 「措傅馆
        if (statKey.ToLower().EndsWith("percent"))
            localText = string.Format("{0}%", localText);

        return localText;
    }
}
