/*
 * Shows one guild auction item. Initialize clears the selection, tender and warehouse markers,
 * stores the item and redraws its markers, icon and name. The click callback is bound from outside
 * through BindAction, which replaces any earlier handler, and Select and UnSelect toggle only the
 * selection marker.
 */
using UnityEngine;

public class GuildAuctionItemSlot : MonoBehaviour
{
    public GameObject spriteTender;
    public GameObject spriteSendWareHouse;
    public GameObject spriteSelect;
    public UISprite   spriteItem;
    public UILabel    uiLabelItemName;

    private GuildAuctionItem baseData;

    public long ID { get { return baseData.id; } }
    public bool IsSendGuildWareHouse { get { return baseData.isSendWareHouse; } }
    public bool IsTender { get { return baseData.isTender; } }

    public string[] GetTenderNickNames()
    { 
        // Returns an empty array rather than null when no item is bound.
        if(baseData==null)
            return new string[0];
        return baseData.tenderConditionNameList.ToArray();
    }

    public GuildAuctionItem BaseData { get { return baseData; } }

    public void Initialize(GuildAuctionItem item)
    {
        Clear();

        baseData = item;
        UpdateSlot();
    }

    public void BindAction(EventDelegate.Callback callBack)
    {
        UIButton button = gameObject.GetComponent<UIButton>();

        if (button == null)
        {
            return;
        }

        button.onClick.Clear();
        button.onClick.Add(new EventDelegate(callBack));
    }

    public void Select()
    {
        spriteSelect.gameObject.SetActive(true);
    }

    public void UnSelect()
    {
        spriteSelect.gameObject.SetActive(false);
    }

    private void EnableTenderMark(bool isEnable)
    {
        spriteTender.gameObject.SetActive(isEnable);
    }

    private void EnableGuildWareHouse(bool isEnable)
    {
        spriteSendWareHouse.gameObject.SetActive(isEnable);
    }

    void Clear()
    {
        baseData = null;
        UnSelect();
        EnableTenderMark(false);
        EnableGuildWareHouse(false);
    }

    void UpdateSlot()
    {
        if (baseData == null)
        {
            return;
        }

        EnableGuildWareHouse(baseData.isSendWareHouse);
        EnableTenderMark(baseData.isTender);

        // The widget's current size is the box the icon must fit; MakePixelPerfect then resizes
        // the sprite to its native size, whose ratio is compared with the box.
        int w = spriteItem.width;
        int h = spriteItem.height;
        spriteItem.spriteName = UtilFunctions.GetRewardSpriteName(baseData.reward,baseData.value0,baseData.value1,spriteItem.atlas.ToString());      
        spriteItem.MakePixelPerfect();

        var scale = GetComponent<UIWidget>();

        float origin_ratio = spriteItem.width / (float)spriteItem.height;
        float new_ratio = w / (float)h;

        // Height is always forced back to the box height, and a sprite narrower than the box keeps
        // its ratio by shrinking the width. Example: box 100x100 (ratio 1) and native 50x100
        // (ratio 0.5) gives width round(100 * 0.5) = 50. A wider sprite, such as 200x100, just
        // gets width 100.
        if (origin_ratio < new_ratio) 
        {
            spriteItem.width = Mathf.RoundToInt(w * (origin_ratio / new_ratio));
        }
        else
        {
            spriteItem.width = w;
        }
        spriteItem.height = h;

        uiLabelItemName.text = UtilFunctions.GetRewardTextSimplicity(baseData.reward, "Text_GuildTender_RewardInfo_{0}", baseData.value0, baseData.value1, baseData.value2);
    }
}
