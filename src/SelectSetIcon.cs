using UnityEngine;
using CSDataLibrary;

/// <summary>
/// One selectable set entry; the parent script keeps at most one of these showing its selected
/// frame.
/// </summary>
public class SelectSetIcon : MonoBehaviour {
    public UISprite SetIcon;
    public UILabel SetName;
    public GameObject SelectedFrame;
    public ITEM_SET SetType;

    /// <summary>
    /// 颇傅狼 葛电 颇傅贱
    /// </summary>
    /// <param name="icon">EVENT秦寸 颇傅</param>
    public delegate void OnSelectSet(SelectSetIcon icon);
    event OnSelectSet onSelect;

    /// <summary>
    /// 檬扁拳利栏肺 沥焊狼 檬扁拳 沁阑锭 内靛肺 OnClick费狼 充捞鳖瘤 肺流芒焊绊 局聪皋捞记俊击 蝶扼具 沁促.
    /// </summary>
    /// <param name="onSelect"></param>
    public void Initialize(OnSelectSet onSelect)
    {
        SelectedFrame.SetActive(false);

        // Handlers are added, not replaced, so calling Initialize twice makes each click notify
        // twice.
        this.onSelect += onSelect;
    }

    public void OnClick()
    {
        // The callback runs before the frame turns on, so the parent can clear the previous
        // selection first without hiding this one.
        onSelect(this);
        SelectedFrame.SetActive(true);
    }

    public void Deselected()
    {
        SelectedFrame.SetActive(false);
    }
}
