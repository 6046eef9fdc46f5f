/*
 * Binds one grinder entry to a slot widget. Initialize fills the name, icon, lock marker and new
 * marker from a GrinderInformation, or blanks the slot and zeroes UID when given null. An icon
 * that is not loaded yet is requested once, and Update reapplies the loader's current texture
 * every frame so the icon appears once it arrives. A slot can also copy another slot's data, and
 * OnItemPopup spawns a popup under the UI root.
 */
using UnityEngine;
using StageHelper;
using Protocol;
using ClientCommon;
using AssetBundles;

public class GrinderSlot : SlotBase
{
    protected GrinderInformation myInfo;
    public GameObject itemLock;
    public GameObject itemPopupPrefab;
    public GameObject newSprite;

    public GrinderInformation CurrentInfo
    {
        get
        {
            return myInfo;
        }
    }

    /// <summary>
    /// A direct cast: null passes through to the blanking branch, while a non-null argument of
    /// another type throws InvalidCastException.
    /// </summary>
    public override void Initialize(BaseInformation arg)
    {
        GrinderInformation item = (GrinderInformation)arg;
        myInfo = item;

        ShowSelectMarker(false);

        if (item == null)
        {
            UID = 0;
            if (displayName != null)
                displayName.text = string.Empty;
            if(portrait!=null)
                portrait.enabled = false;
            if (star != null)
                star.enabled = false;
            if (level != null)
                level.enabled = false;

            return;
        }
        UID = item.id;

        if (portrait != null)
        {
            portrait.enabled = true;
            Texture texture = UtilFunctions.GetTextureLoader().GetIcon(item.IconPath);
            portrait.mainTexture = texture;
            // GetIcon gives null while the icon is not cached; this request pairs with the
            // per-frame refresh in Update.
            if (texture == null)
                UtilFunctions.GetTextureLoader().RequestIcon(item.IconPath);
        }
        if (displayName != null)
        {
            displayName.enabled = true;
            displayName.text = item.GRINDER_NAME;
        }
        if (itemLock != null)
        {
            SetItemLock(CurrentInfo.is_lock);
        }
        if (newSprite)
        {
            newSprite.SetActive(item.bNewItem);
        }
    }

    /// <summary>
    /// Copies another slot's data. A null slot blanks this one the same way and drops its stored
    /// info, and a slot holding null info reaches the blanking branch of the other overload.
    /// </summary>
    public void Initialize(GrinderSlot slot)
    {
        if (slot == null)
        {
            UID = 0;
            if (displayName != null)
                displayName.text = string.Empty;
            if (portrait != null)
                portrait.enabled = false;
            if (star != null)
                star.enabled = false;
            if (level != null)
                level.enabled = false;

            if (myInfo != null)
                myInfo = null;

            return;
        }

        Initialize(slot.myInfo);
    }

    public void SetItemLock(bool bActive)
    {
        if (itemLock != null)
            itemLock.gameObject.SetActive(bActive);
    }

    public void OnClose()
    {
        this.gameObject.SetActive(false);
    }

    void Update()
    {        
        if (portrait != null && myInfo != null)
        {
            Texture texture = UtilFunctions.GetTextureLoader().GetIcon(myInfo.IconPath);
            portrait.mainTexture = texture;
        }
    }

    public void OnItemPopup()
    {
        if (null == itemPopupPrefab)
        {
            return;
        }

        GrinderInformation info = this.CurrentInfo;
        GameObject go = UtilFunctions.MakeClone(itemPopupPrefab, false);
        go.SetActive(true);

        UtilFunctions.SetParent(go, UtilFunctions.GetUIRoot());
    }
};
