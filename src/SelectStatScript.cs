/*
 * Builds a scrollable list of stat choices for an item type and tracks the one the player picked.
 * Initialize clones one template box per available stat and gives each box OnSelectStatOptionBox
 * as its click callback. That callback keeps a single box checked, and TryGetSelectedStat later
 * reads the stored box.
 */
using UnityEngine;
using CSDataLibrary;

public class SelectStatScript : MonoBehaviour 
{
    public GameObject StatOptionBoxBase;
    public UIGrid Grid;
    public UIScrollView ScrollView;

    SelectStatOptionBox lastSelectedStatOptionBox;

    /// <summary>
    /// 檬扁拳窃
    /// </summary>
    public void Initialize(ITEM_TYPE itemType, bool isOption)
    {
        ITEM_STAT[] statTypes = GameDataTable.Instance().GetAvailableItemStatInfo(itemType, isOption);

        foreach (ITEM_STAT statType in statTypes)
        {
            AddStat(statType);
        }
        Grid.Reposition();
        ScrollView.ResetPosition();

        lastSelectedStatOptionBox = null;
    }

    void AddStat(ITEM_STAT statType)
    {
        // The template is switched on only around the clone call and switched off afterwards, so
        // the template itself stays hidden.
        StatOptionBoxBase.gameObject.SetActive(true);
        GameObject option = UtilFunctions.MakeClone(StatOptionBoxBase);
        option.GetComponent<SelectStatOptionBox>().Initialize(statType, OnSelectStatOptionBox);
        StatOptionBoxBase.gameObject.SetActive(false);
    }

    /// <summary>
    /// 冠胶 葛电 颇傅俊 措茄 event 贸府.
    /// </summary>
    /// <param name="icon"></param>
    void OnSelectStatOptionBox(SelectStatOptionBox selectedStatOptionBox)
    {
        // A box calls this before showing its own check, so clearing the previous box first leaves
        // one check visible. Clicking the same box twice clears its check and then shows it again.
        if (lastSelectedStatOptionBox != null)
        {
            lastSelectedStatOptionBox.Deselected();
        }

        lastSelectedStatOptionBox = selectedStatOptionBox;
    }

    /// <summary>
    /// 葛电 冠胶 醚妨阿惯.
    /// </summary>
    /// <param name="setType"></param>
    /// <returns></returns>
    public bool TryGetSelectedStat(out ITEM_STAT statType)
    {
        // Until a box has been clicked this reports false with NONE.
        statType = ITEM_STAT.NONE;

        if (lastSelectedStatOptionBox == null)
        {
            return false;
        }

        statType = lastSelectedStatOptionBox.StatType;

        return true;
    }
}
