/*
 * Popup listing guild members who requested a warehouse reward, used either to pick who receives
 * it or to file a request. The first Initialize overload makes member slots clickable and shows
 * the random and confirm buttons. The second overload clears slot clicks and shows only the
 * request button. In pick mode, OnClickMemberSlot tracks one selected slot. OnConfirm or
 * OnRandomConfirm fill selectMemberList and ask for confirmation before passing the list and item
 * to the stored callback and destroying the popup, while OnRequest passes only the item id to its
 * own callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CSProtocol;
using CSCommonlib;
using CSDataLibrary;

public class GuildWareHouseGivePopup : MonoBehaviour
{
    public UIScrollView TypeScrollView;
    public UIGrid TypeGrid;
    public UILabel itemName;
    public UILabel confirmButtonName;
    public GameObject noRequestLabel;

    public GuildWareHouseRequestedMemberSlot baseSlot;
    public UIButton cancleButton;
    public UIButton randomButton;
    public UIButton confirmButton;
    public UIButton requestButton;

    /// <summary>
    /// Set by either Initialize overload. callBack is only set in pick mode and requestCallBack
    /// only in request mode, and each handler returns early when its own callback is null.
    /// </summary>
    GuildWareHouseRequestedItemInfo requestedItem = null;
    GuildWareHouseRequestedMemberSlot selectMember = null;

    /// <summary>
    /// Members handed to callBack: one selected id, or every requester for a random pick.
    /// </summary>
    List<long> selectMemberList = new List<long>();


    System.Action<List<long>, GuildWareHouseRequestedItemInfo> callBack = null;
    System.Action<long> requestCallBack = null;

    public void Initialize(GuildWareHouseRequestedItemInfo info, System.Action<List<long>, GuildWareHouseRequestedItemInfo> targetCallBack)
    {
        requestedItem = info;
        callBack = targetCallBack;

        if (itemName != null)
        {
            var iteminfo = info.iteminfo;
            string rewardText = UtilFunctions.GetRewardTextSimplicity(iteminfo.reward_type, "Text_GuildTender_RewardInfo_{0}", iteminfo.reward_value0, iteminfo.reward_value1, iteminfo.reward_value2);
            itemName.text = rewardText;
        }

        // The template is activated so its clones start active, then hidden again once the list is
        // built.
        baseSlot.gameObject.SetActive(true);

        for(int i = 0; i<requestedItem.memberInfo.Count; i++)
        {
            var memberInfo = requestedItem.memberInfo[i];
            // Null entries in the member list get no slot.
            if (memberInfo == null)
                continue;

            GameObject newSlot = UtilFunctions.MakeClone(baseSlot.gameObject);
            GuildWareHouseRequestedMemberSlot slot = newSlot.GetComponent<GuildWareHouseRequestedMemberSlot>();
            slot.Initialize(memberInfo);

            UIButton button = slot.GetComponent<UIButton>();
            if (button != null)
            {
                // Existing click handlers are cleared so each slot only calls OnClickMemberSlot.
                button.onClick.Clear();
                button.onClick.Add(new EventDelegate(OnClickMemberSlot));
            }
        }
        baseSlot.gameObject.SetActive(false);

        TypeScrollView.ResetPosition();
        TypeGrid.repositionNow = true;

        // Confirm stays disabled until a member is selected.
        confirmButton.isEnabled = false;

        // The cancel button sits at a different x in each mode to line up with the buttons shown
        // there.
        cancleButton.transform.localPosition = new Vector3(-140.0f, -195.0f, 0.0f);
        randomButton.gameObject.SetActive(true);
        confirmButton.gameObject.SetActive(true);
        requestButton.gameObject.SetActive(false);
        noRequestLabel.SetActive(false);
    }

    public void Initialize(GuildWareHouseRequestedItemInfo info, System.Action<long> Callback_OK)
    {
        requestedItem = info;
        requestCallBack = Callback_OK;

        if (itemName != null)
        {
            var iteminfo = info.iteminfo;
            string rewardText = UtilFunctions.GetRewardTextSimplicity(iteminfo.reward_type, "Text_GuildTender_RewardInfo_{0}", iteminfo.reward_value0, iteminfo.reward_value1, iteminfo.reward_value2);
            itemName.text = rewardText;
        }

        baseSlot.gameObject.SetActive(true);

        for (int i = 0; i < requestedItem.memberInfo.Count; i++)
        {
            var memberInfo = requestedItem.memberInfo[i];
            if (memberInfo == null)
                continue;

            GameObject newSlot = UtilFunctions.MakeClone(baseSlot.gameObject);
            GuildWareHouseRequestedMemberSlot slot = newSlot.GetComponent<GuildWareHouseRequestedMemberSlot>();
            slot.Initialize(memberInfo);

            UIButton button = slot.GetComponent<UIButton>();
            if (button != null)
            {
                // Clicks are cleared in request mode, so the member slots are display only.
                button.onClick.Clear();
            }
        }
        baseSlot.gameObject.SetActive(false);

        TypeScrollView.ResetPosition();
        TypeGrid.repositionNow = true;

        confirmButton.isEnabled = false;

        cancleButton.transform.localPosition = new Vector3(-86.0f, -195.0f, 0.0f);
        randomButton.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(false);
        requestButton.gameObject.SetActive(true);

        confirmButtonName.text = Localization.Get("Text_RewardItemRequest");

        // With at least one requester, the no request label is hidden.
        if (requestedItem.memberInfo.Count > 0)
        {
            noRequestLabel.SetActive(false);    
        }
    }

    /// <summary>
    /// Clicking the selected slot again deselects it and re-enables random, while clicking another
    /// slot moves the selection. Confirm is enabled exactly while a member is selected, and random
    /// exactly while none is.
    /// </summary>
    public void OnClickMemberSlot()
    {
        if (UIButton.current == null)
            return;

        GuildWareHouseRequestedMemberSlot newMember = UIButton.current.GetComponent<GuildWareHouseRequestedMemberSlot>();
        if (newMember == null)
            return;

        if (selectMember != null)
        {
            if (selectMember.ID == newMember.ID)
            {
                selectMember.UnSelect();
                selectMember = null;
                confirmButton.isEnabled = false;
                randomButton.isEnabled = true;
            }
            else if (selectMember.ID != newMember.ID)
            {
                selectMember.UnSelect();
                selectMember = newMember;
                newMember.Select();
                confirmButton.isEnabled = true;
                randomButton.isEnabled = false;
            }
        }
        else
        {
            selectMember = newMember;
            newMember.Select();
            confirmButton.isEnabled = true;
            randomButton.isEnabled = false;
        }
    }

    public void OnClose()
    {
        Destroy(gameObject);
    }

    public void OnConfirm()
    {
        if (callBack == null || selectMember == null)
            return;

        selectMemberList.Clear();
        selectMemberList.Add(selectMember.ID);
        StartCoroutine(ConfirmIE(false));
    }

    public IEnumerator ConfirmIE(bool bRandom)
    {
        var bOK = false;

        // For a random pick the localization key is passed as is; for a single pick the localized
        // text is formatted with the selected member's name.
        string message = bRandom ? "Text_GuildWareHouse_Reward_RandomPopup" : string.Format(Localization.Get("Text_GuildWareHouse_Reward_Popup"), selectMember.GetName);
        // bOK is the inverse of the box's result, so the callback runs and the popup closes when
        // it reports false.
        yield return MessageBox.ShowYesNo(message,
                                        click => bOK = !click);


        if (bOK)
        {
            callBack.Invoke(selectMemberList, requestedItem);
            OnClose();
        }
    }

    public void OnRandomConfirm()
    {
        if (callBack == null)
            return;
        
        selectMemberList.Clear();
        // Adds the nfguid of every requester, in list order.
        for(int i = 0; i<requestedItem.memberInfo.Count; i++)
        {
            selectMemberList.Add(requestedItem.memberInfo[i].nfguid);
        }

        StartCoroutine(ConfirmIE(true));
    }

    public void OnRequest()
    {
        if (requestCallBack == null)
            return;

        // Hands over only the item id, then destroys the popup.
        requestCallBack.Invoke(requestedItem.iteminfo.id);
        OnClose();
    }
}
