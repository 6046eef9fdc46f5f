/*
 * Shows one item in itemSlot and restarts the tweens on this object. The two Initialize overloads
 * differ only in their input: a CItemDefine is first converted to a NewItemInformation that holds
 * its star rate, grade, item type and set type.
 */
using UnityEngine;
using CSDataLibrary;

public class CommonItemPopup : MonoBehaviour 
{
	public ItemSlot itemSlot;

    protected NewItemInformation currentItemInfo;
    
    protected void SetItemInfo(NewItemInformation itemInfo)
    {
        itemSlot.Initialize(itemInfo);
        PlayTweens();
    }
    
	/// <summary>
	/// 아이템 팝업 뷰
	/// </summary>
	/// <param name="itemInfo"></param>
	public void Initialize(CItemDefine itemInfo)
    {
		currentItemInfo = ConvertItemDefineToNewItemInfo( itemInfo );
        SetItemInfo(currentItemInfo);
        // SetItemInfo has already played the tweens; this call resets them and plays them again.
        PlayTweens();
    }

    public void Initialize(NewItemInformation itemInfo)
    {
        currentItemInfo = itemInfo;
        SetItemInfo(itemInfo);
        PlayTweens();
    }

    /// <summary>
    /// obj의 component중 UITweener를 찾아서 tween 활성화 시켜준다.
    /// </summary>
    protected void PlayTweens()
    {
        UITweener[] tweens = GetComponents<UITweener>();
        if (tweens != null)
        {
            foreach (UITweener tween in tweens)
            {
                tween.ResetToBeginning();
                tween.PlayForward();
            }
        }
    }
    
    #region Private

    private NewItemInformation ConvertItemDefineToNewItemInfo( CItemDefine itemDefine )
	{
		return new NewItemInformation()
		{
			star_rate = itemDefine.StarRate,
			grade = itemDefine.Grade,
			itemType = itemDefine.ItemType,
            set_type = itemDefine.SetType
		};
	}

    #endregion

        
    #region Button

    /// <summary>
    /// Destroys this object, while OnClose only hides it.
    /// </summary>
    public void OnDestroy()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }

    #endregion
}
