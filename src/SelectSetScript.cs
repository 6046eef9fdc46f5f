using UnityEngine;
using CSDataLibrary;

/// <summary>
/// Keeps a single-choice selection over the set icons found under this object.
/// </summary>
public class SelectSetScript : MonoBehaviour 
{
    SelectSetIcon lastSelectedSetIcon;

    /// <summary>
    /// 檬扁拳窃
    /// </summary>
    public void Initialize()
    {
        // The true argument also picks up inactive children, so hidden icons get wired as well.
        SelectSetIcon[] icons = GetComponentsInChildren<SelectSetIcon>(true);

        foreach (SelectSetIcon icon in icons)
        {
            icon.Initialize(OnSelectSetIcon);
        }

        // Re-initializing forgets the previous choice, so TryGetSelectedSet reports false until a
        // new click.
        lastSelectedSetIcon = null;
    }

    /// <summary>
    /// 冠胶 葛电 颇傅俊 措茄 event 贸府.
    /// </summary>
    /// <param name="icon"></param>
    void OnSelectSetIcon(SelectSetIcon selectedIcon)
    {
        if (lastSelectedSetIcon != null)
        {
            lastSelectedSetIcon.Deselected();
        }

        lastSelectedSetIcon = selectedIcon;
    }

    /// <summary>
    /// 葛电 冠胶 醚妨阿惯.
    /// </summary>
    /// <param name="setType"></param>
    /// <returns></returns>
    public bool TryGetSelectedSet(out ITEM_SET setType)
    {
        // The out value is NONE whenever nothing is selected.
        setType = ITEM_SET.NONE;

        if (lastSelectedSetIcon == null)
        {
            return false;
        }

        setType = lastSelectedSetIcon.SetType;

        return true;
    }
}
