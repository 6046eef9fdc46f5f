/*
 * Shows one warehouse item as a selectable reward slot, with an optional request count and a click
 * callback bound separately through BindAction.
 */
using UnityEngine;

public class GuildWareHouseRewardItemSlot : MonoBehaviour
{
    public UnityEngine.GameObject spriteCheck = null;
    public RewardSlot rewardSlot = null;
    public UILabel itemRequestNum = null;

    /// <summary>
    /// id mirrors itemData.id from the last Initialize; the two stay 0 and null until then.
    /// </summary>
    private long id = 0;
    private GuildWareHouseItem itemData = null;

    public long ID
    {
        get
        {
            return id;
        }
    }

    public GuildWareHouseItem Data
    {
        get
        {
            return itemData;
        }
    }
    
    public void Initialize(GuildWareHouseItem item, int requestNumber)
    {
        itemData = item;
        id = itemData.id;

        var _button = base.gameObject.GetComponent<UIButton>();

        if (_button != null)
        {
            // Old click handlers are cleared when the slot is refilled, so BindAction must be
            // called after Initialize or its handler would be removed.
            _button.onClick.Clear();
        }

        UnSelect();
        UpdateSlot(item);

        // A count of 0 or less hides the label; for a count of 3, the localized pattern receives 3
        // as its first argument.
        if (requestNumber > 0)
        {
            itemRequestNum.gameObject.SetActive(true);
            itemRequestNum.text = string.Format(Localization.Get("Text_Request_Number")
                , requestNumber);
        }
        else
        {
            itemRequestNum.gameObject.SetActive(false);
        }
    }

    public void BindAction(EventDelegate.Callback callBack)
    {
        var button = this.gameObject.GetComponent<UIButton>();
        if (button == null)
        {
            return;
        }

        // Clearing first keeps exactly one callback on the button however often this is called.
        button.onClick.Clear();
        button.onClick.Add(new EventDelegate(callBack));
    }

    public void Select()
    {
        if (spriteCheck == null)
            return;

        spriteCheck.SetActive(true);
    }

    public void UnSelect()
    {
        if (spriteCheck == null)
            return;

        spriteCheck.SetActive(false);
    }

    private void UpdateSlot(GuildWareHouseItem item)
    {
        rewardSlot.Initialize(item.reward_type, item.reward_value0, item.reward_value1, item.reward_value2);
    }
}
