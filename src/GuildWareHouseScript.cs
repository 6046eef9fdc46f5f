/*
 * Runs a guild warehouse window. It loads the guild's members and the warehouse items through
 * UserDataManager, clones one slot per member and per item, and lets the guild owner give selected
 * items to members, while other members request items. Initialize clears the state, shows the
 * window and starts ProcessGuildWareHouseItems, which rebuilds the member slots, reloads the
 * requested-item list and redraws the item grid. lstSelectItem holds the owner's current picks and
 * lstRequestedItem holds the items with their requesting members; the give, request and popup
 * handlers all read them. Each warehouse coroutine that talks to the server, apart from
 * ProcessGuildMember, first runs ProcessCheckInspection and closes the window during inspection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildWareHouseScript : MonoBehaviour
{
    #region Variables.
    public CSUIElementViewGrid guildMemberGrid;
    public CSUIElementViewGrid itemGrid;

    public GuildMemberSlot memberslotBase;
    public GuildWareHouseRewardItemSlot itemslotBase;
    public GuildWareHouseGivePopup givePopupPrefab;

    public GameObject closeBtn;

    public UILabel labelSelectItemCount;
    public UILabel labelMaxItemCount;
    public UILabel labelSelecItemName;
    public GameObject itemStatusRoot;

    public UILabel labelNotice;
    public GameObject guildMemberNotice;

    /// <summary>
    /// One cloned slot per guild member. The slots are destroyed and rebuilt on every member
    /// reload, so references into this list go stale after a reload.
    /// </summary>
    private List<GuildMemberSlot> lstMemberSlot = new List<GuildMemberSlot>();
    private List<GuildWareHouseRewardItemSlot> lstItemSlot = new List<GuildWareHouseRewardItemSlot>();

    /// <summary>
    /// Warehouse items, each with the members who requested it. It is replaced by whichever server
    /// callback assigns it last.
    /// </summary>
    private List<GuildWareHouseRequestedItemInfo> lstRequestedItem = new List<GuildWareHouseRequestedItemInfo>();
    /// <summary>
    /// The owner's picks as (id, display name) pairs. Giving is allowed only while it holds at
    /// least one entry.
    /// </summary>
    private List<KeyValuePair<long, string>> lstSelectItem = new List<KeyValuePair<long, string>>();         // item ID.

    /// <summary>
    /// True only when the guild's owner guid equals the local user's guid. It is set in
    /// ProcessGuildMember.
    /// </summary>
    private bool isGuildManager = false;
    #endregion Variables.

    #region Mono Functions.
    private void Start()
    {
        // The binder clears onClick before adding, so calling Start again binds one handler rather
        // than stacking duplicates. A missing object or UIButton is ignored.
        Action<GameObject, EventDelegate.Callback> BindButtonAction = (GameObject obj, EventDelegate.Callback callBack) =>
        {
            if (obj == null)
                return;

            UIButton button = obj.GetComponent<UIButton>();
            if (button == null)
                return;

            button.onClick.Clear();
            button.onClick.Add(new EventDelegate(callBack));
        };

        BindButtonAction(closeBtn, OnClickClose);
    }
    #endregion Mono Functions.

    #region Functions.
    public void Initialize()
    {
        // Clear runs before the object is activated, so stale slots from an earlier opening never
        // show.
        Clear();

        // The object must be active here, because Unity does not start coroutines on an inactive
        // GameObject and RequestGuildWareHouseItems below starts one.
        this.gameObject.SetActive(true);

        itemStatusRoot.SetActive(false);
        guildMemberNotice.SetActive(false);
        labelNotice.gameObject.SetActive(false);

        RequestGuildWareHouseItems();
    }

    private IEnumerator UpdateGuildMember(GuildInfo data)
    {
        // Rebuilds the member list from scratch. The template slot is active only while clones are
        // made, so the clones start active; it is hidden again afterwards.
        ClearSlot(lstMemberSlot);

        guildMemberGrid.Initialize();
        memberslotBase.gameObject.SetActive(true);

        var myGuid = UserDataManager.Instance().userinfo.nfguid;
        // Order: null entries first, then the local user, then prev_raid_damge from high to low.
        // For example, damages of 500 and 900 and the user's own 100 sort as user, 900, 500.
        data.guild_members.Sort((GuildMemberInformation x, GuildMemberInformation y) =>
        {
            if (x == null && y == null) return 0;
            else if (x == null) return -1;
            else if (y == null) return 1;
            else
            {
                if (x.nfguid == myGuid) return -1;
                if (y.nfguid == myGuid) return 1;

                if (x.prev_raid_damge > y.prev_raid_damge)
                    return -1;
                else if (x.prev_raid_damge < y.prev_raid_damge)
                    return 1;
                else
                    return 0;
            }
        });

        for (int i = 0; i < data.guild_members.Count; i++)
        {
            var newItem = UtilFunctions.MakeClone(memberslotBase.gameObject, false);

            GuildMemberSlot slot = newItem.GetComponent<GuildMemberSlot>();
            slot.Initialize_GuildWareHouse(data, data.guild_members[i]);
            // The reward button is hidden by default and is shown and bound only for the owner.
            // The owner's button then calls OnClickRewardGiving with this slot.
            slot.memberRewardBtn.gameObject.SetActive(false);

            if (isGuildManager)
            {
                slot.memberRewardBtn.gameObject.SetActive(true);
                slot.BindRewardBtnAction(OnClickRewardGiving);
                slot.SetRewardBtnName(Localization.Get("Text_GuildWareHouse_Reward"));
            }
            lstMemberSlot.Add(slot);
        }

        memberslotBase.gameObject.SetActive(false);

        // The grid is repositioned after all clones exist, so the scroll view starts at the top of
        // the full list.
        guildMemberGrid.Reposition();
        guildMemberGrid.scrollView.ResetPosition();
        
        yield return null;
    }

    private void RequestGuildWareHouseItems()
    {
        StartCoroutine(ProcessGuildWareHouseItems());
    }

    private IEnumerator RequestGuildMember()
    {
        // RequestGuildMember waits for ProcessGuildMember to finish, so callers can rely on
        // lstMemberSlot and isGuildManager being updated afterwards.
        long myGuildId = UserDataManager.Instance().userinfo.guildId;
        yield return StartCoroutine(ProcessGuildMember(myGuildId));
    }

    private void UpdateLabelItem(UILabel label, string format, object value)
    {
        // An inactive label keeps its old text, because the update is skipped rather than
        // deferred.
        if (!label.gameObject.activeSelf)
            return;

        label.text = string.Format(format, value);
    }

    private void EnableGuildMemberRewardButton(bool isEnable)
    {
        for (int i = 0; i < lstMemberSlot.Count; i++)
        {
            GuildMemberSlot slot = lstMemberSlot[i];
            slot.EnableRewardBtn(isEnable);
        }
    }

    #region Button Actions.
    /// <summary>
    /// For members who are not the owner, a click opens the request popup for the item. For the
    /// owner, a click toggles the item in lstSelectItem by id and updates the name label.
    /// </summary>
    private void OnClickSelectItem()
    {
        if (UIButton.current == null)
            return;

        GuildWareHouseRewardItemSlot slot = UIButton.current.gameObject.GetComponent<GuildWareHouseRewardItemSlot>();
        if (slot == null)
            return;

        if (!isGuildManager)
        {
            OnClickRequestedItem(slot.ID);
            return;
        }

        bool bAdd = true;
        foreach (var s in lstSelectItem)
        {
            if (s.Key == slot.ID)
            {
                bAdd = false;
                break;
            }
        }

        if (bAdd)
        {
            slot.Select();

            string rewardName = UtilFunctions.GetRewardTextSimplicity(slot.Data.reward_type, "Text_GuildTender_RewardInfo_{0}", slot.Data.reward_value0, slot.Data.reward_value1, slot.Data.reward_value2);
            AddItemID(slot.ID, rewardName);

            UpdateLabelItem(labelSelecItemName, "{0}", rewardName);
        }
        else
        {
            slot.UnSelect();
            DeleteItemId(slot.ID);
            UpdateLabelItem(labelSelecItemName, "{0}", Localization.Get("Text_GuildWareHouse_SelectItem_Notice"));
        }

        // Member reward buttons are enabled only while at least one item is selected.
        var isEnable = lstSelectItem.Count > 0 ? true : false;
        EnableGuildMemberRewardButton(isEnable);
    }

    private void OnClickRewardGiving(GuildMemberSlot slot)
    {
        // Nothing happens unless the slot has a member and at least one item is selected.
        if (!IsSelectProcess(slot, lstSelectItem.Count))
            return;

        List<long> lstGuid = new List<long>();
        lstGuid.Add(slot.GuildMember.nfguid);

        StartCoroutine(ProcessGuildWareHouseMemberRewardGiving(lstGuid, GuildWareItemType.Select));
    }

    /// <summary>
    /// Passed to the server with the give request. Select is a member-slot give of the owner's
    /// picks, Request is a single-member give from the popup, and Random gives to several members
    /// from the popup.
    /// </summary>
    public enum GuildWareItemType
    {
        Select,
        Request,
        Random,
    }

    private void OnClickRewardRequestGiving(GuildMemberSlot slot, GuildWareItemType type)
    {
        if (!IsSelectProcess(slot, lstSelectItem.Count))
            return;

        List<long> lstGuid = new List<long>();
        lstGuid.Add(slot.GuildMember.nfguid);

        StartCoroutine(ProcessGuildWareHouseMemberRewardGiving(lstGuid, type));
    }

    /// <summary>
    /// Callback of the give popup. A single member id goes through the Request path. Several ids go
    /// through the Random path only if every id matches a loaded member slot; if any id is missing,
    /// nothing is sent.
    /// </summary>
    private void OnClickRewardRandomGiving(List<long> lstMemberIds, GuildWareHouseRequestedItemInfo requestedItemInfo)
    {
        if (lstMemberIds.Count <= 0)
            return;

        if (lstMemberIds.Count > 1)
        {
            bool isValid = true;
            for (int i = 0; i < lstMemberIds.Count; i++)
            {
                // The loop does not stop at the first miss, but any miss leaves isValid false.
                var memberSlot = lstMemberSlot.Find(d => d.GuildMember.nfguid == lstMemberIds[i]);
                if (memberSlot == null)
                {
                    isValid = false;
                    continue;
                }
            }

            if (isValid)
            {
                var rewardName = UtilFunctions.GetRewardTextSimplicity(requestedItemInfo.iteminfo.reward_type, "Text_GuildTender_RewardInfo_{0}", requestedItemInfo.iteminfo.reward_value0, requestedItemInfo.iteminfo.reward_value1, requestedItemInfo.iteminfo.reward_value2);
                // The current leader selection is replaced with just the requested item before the
                // random hand-out.
                lstSelectItem.Clear();
                AddItemID(requestedItemInfo.iteminfo.id, rewardName);

                StartCoroutine(ProcessGuildWareHouseMemberRewardGiving(lstMemberIds, GuildWareItemType.Random));
            }
        }
        else
        {
            var memberSlot = lstMemberSlot.Find(d => d.GuildMember.nfguid == lstMemberIds[0]);
            if (memberSlot != null)
            {
                // The selection is replaced by only the popup's item before the single-member
                // give, so IsSelectProcess sees a count of one.
                lstSelectItem.Clear();

                var rewardName = UtilFunctions.GetRewardTextSimplicity(requestedItemInfo.iteminfo.reward_type, "Text_GuildTender_RewardInfo_{0}", requestedItemInfo.iteminfo.reward_value0, requestedItemInfo.iteminfo.reward_value1, requestedItemInfo.iteminfo.reward_value2);
                AddItemID(requestedItemInfo.iteminfo.id, rewardName);

                OnClickRewardRequestGiving(memberSlot, GuildWareItemType.Request);
            }
        }
    }

    public void OnClickRewardItemRequest(long id)
    {
        StartCoroutine(ProcessRewardItemRequestFromMember(id));
    }

    public void OnClickRequestedItemSlot(GameObject go)
    {
        // Clones the give popup under the UI root and copies the template's local transform, so
        // the clone sits where the template was laid out.
        Action<GuildWareHouseRequestedItemInfo, Action<List<long>, GuildWareHouseRequestedItemInfo>> OpenPopup =
            (GuildWareHouseRequestedItemInfo info, Action<List<long>, GuildWareHouseRequestedItemInfo> action) =>
        {
            if (givePopupPrefab != null)
            {
                GameObject popup = UtilFunctions.MakeClone(givePopupPrefab.gameObject, false);
                popup.SetActive(true);

                popup.transform.parent = UtilFunctions.GetUIRoot().transform;
                popup.transform.localPosition = givePopupPrefab.transform.localPosition;
                popup.transform.localRotation = givePopupPrefab.transform.localRotation;
                popup.transform.localScale = givePopupPrefab.transform.localScale;

                GuildWareHouseGivePopup popScript = popup.GetComponent<GuildWareHouseGivePopup>();
                popScript.Initialize(info, action);
            }
        };

        if (UIButton.current == null)
            return;

        // The clicked object must carry a LobbyRewardIcon, and its Id must match an item in
        // lstRequestedItem; otherwise no popup opens.
        var slot = go.GetComponent<LobbyRewardIcon>();
        if (slot == null)
            return;

        var requestedItemInfo = FindRequestedItem(slot.Id);
        if (requestedItemInfo == null)
            return;

        // The popup gets OnClickRewardRandomGiving here, so the popup returns the member ids
        // chosen for the item.
        OpenPopup(requestedItemInfo, OnClickRewardRandomGiving);
    }

    /// <summary>
    /// Used by members who are not the owner. The same popup is opened, but its callback is
    /// OnClickRewardItemRequest, which sends a request for the item id.
    /// </summary>
    public void OnClickRequestedItem(long id)
    {
        var requestedItemInfo = FindRequestedItem(id);
        if (requestedItemInfo == null)
            return;

        if (givePopupPrefab != null)
        {
            GameObject popup = UtilFunctions.MakeClone(givePopupPrefab.gameObject, false);
            popup.SetActive(true);

            popup.transform.parent = UtilFunctions.GetUIRoot().transform;
            popup.transform.localPosition = givePopupPrefab.transform.localPosition;
            popup.transform.localRotation = givePopupPrefab.transform.localRotation;
            popup.transform.localScale = givePopupPrefab.transform.localScale;

            GuildWareHouseGivePopup popScript = popup.GetComponent<GuildWareHouseGivePopup>();
            popScript.Initialize(requestedItemInfo, OnClickRewardItemRequest);
        }
    }

    public bool GetGuildName(long _guid, out string memberName)
    {
        // Looks up the loaded member slot by guid. It returns true with the slot's object name, or
        // false with an empty string when no slot matches.
        var memberSlot = lstMemberSlot.Find(d => d.GuildMember.nfguid == _guid);
        if (memberSlot != null)
        {
            memberName = memberSlot.name;
            return true;
        }

        memberName = string.Empty;
        return false;
    }

    private void OnClickClose()
    {
        // Deactivating the object also stops this component's running coroutines. Closing from
        // inside a coroutine therefore ends the other coroutines on the window.
        this.Clear();
        this.gameObject.SetActive(false);
    }
    #endregion Button Actions.

    #region Server Processors.
    private IEnumerator ProcessGuildMember(long myGuildId)
    {        
        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        var detailInfo = default(GuildInfo);

        // detailInfo stays null unless the callback delivers guild info.
        yield return StartCoroutine(UserDataManager.Instance().GetGuildInfo(myGuildId, (GuildInfo info) =>
        {
            detailInfo = info;
        }));

        // If no guild info arrives, the loading indicator created above is destroyed and the
        // coroutine ends.
        if (detailInfo == null)
        {
            loading.SendMessage("SetDestroy");
            yield break;
        }
        // Ownership must be known before UpdateGuildMember, because it decides whether reward
        // buttons are shown and bound.
        isGuildManager = (detailInfo.owner == UserDataManager.Instance().userinfo.nfguid) ? true : false;

        yield return StartCoroutine(UpdateGuildMember(detailInfo));
        loading.SendMessage("SetDestroy");
    }

    private IEnumerator ProcessGuildWareHouseItems()
    {
        bool isStartProcess = false;
        // The inspection check runs before any loading indicator is created, so closing on
        // inspection leaves no indicator to destroy.
        yield return StartCoroutine(ProcessCheckInspection((bool b) =>
        {
            isStartProcess = b;
        }));

        if (isStartProcess)
        {
            OnClickClose();
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        // Members load first because the request marking below walks lstMemberSlot and uses
        // isGuildManager.
        yield return StartCoroutine(RequestGuildMember());
        lstRequestedItem.Clear();

        yield return StartCoroutine(UserDataManager.Instance().GetGuildWareHouseItems(r =>
        {
            lstRequestedItem = r;
        }));
        // This second load assigns lstRequestedItem again, so the marking and the item grid use
        // the list it delivers.
        yield return StartCoroutine(ProcessGuilMembersRewardItemRequestedList());
        
        if (lstRequestedItem.Count > 0)
        {
            for (int slot = 0; slot < lstMemberSlot.Count; slot++)
            {
                var memberSlot = lstMemberSlot[slot];
                if (memberSlot == null)
                    continue;

                // Each member's request slot is reset, then set once for each item whose
                // requesters include that member, in list order. For example, a member listed
                // under items 0 and 2 gets null, then item 0, then item 2.
                memberSlot.SetRequestRewardItemSlot(null, false);

                for (int rewardSlot = 0; rewardSlot < lstRequestedItem.Count; rewardSlot++)
                {
                    var findMemberinfo = lstRequestedItem[rewardSlot].memberInfo.Find(d => d.nfguid == memberSlot.GuildMember.nfguid);
                    if(findMemberinfo == null)
                        continue;

                    memberSlot.SetRequestRewardItemSlot(lstRequestedItem[rewardSlot].iteminfo, isGuildManager);
                }
            }
        }

        UpdateWareHouseItems(lstRequestedItem);

        loading.SendMessage("SetDestroy");
    }

    private IEnumerator ProcessGuildWareHouseMemberRewardGiving(List<long> lstGuid, GuildWareItemType type)
    {
        bool isStartProcess = false;
        yield return StartCoroutine(ProcessCheckInspection((bool b) =>
        {
            isStartProcess = b;
        }));

        if (isStartProcess)
        {
            OnClickClose();
            yield break;
        }

        // 선물하는 행위는 조건에 따라 선물하는 팝업이 떠야함...
        if (type == GuildWareItemType.Select) // 멤버 슬롯 선물.
        {
            var bOK = false;
            var memberSlot = lstMemberSlot.Find(d => d.GuildMember.nfguid == lstGuid[0]);
            // The confirm text shows the recipient's name and the number of selected items. It
            // expects lstGuid[0] to be a loaded member.
            var confirmPopupText = String.Format(Localization.Get("Text_GuildWareHouse_Reward_Confirm"), memberSlot.GuildMember.name, lstSelectItem.Count);

            // The give continues only when the callback's flag is false, because bOK is set to its
            // negation.
            yield return MessageBox.ShowYesNo(confirmPopupText, (bool b) => { bOK = !b; });

            if (!bOK)
                yield break;
        }

        bool isRewardGiving = false;
        yield return StartCoroutine(UserDataManager.Instance().RequestGuildWareHouseMemberRewardGiving(lstGuid, lstSelectItem, type, (bool r) => { isRewardGiving = r; }));

        // On a failed give, an error is shown and the members are reloaded. The reward buttons are
        // then re-enabled from the kept selection, because the rebuilt slots come back with
        // default button state.
        if (!isRewardGiving)
        {
            yield return MessageBox.ShowOk("ERR_LEAVE_TARGET", (bool b) => { }, "Text_OK");

            // 정보를 다시 받아와야 한다.
            var myGuildId = UserDataManager.Instance().userinfo.guildId;
            yield return StartCoroutine(ProcessGuildMember(myGuildId));

            var _isEnableButton = lstSelectItem.Count > 0 ? true : false;
            EnableGuildMemberRewardButton(_isEnableButton);

            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        // A successful give reloads the whole warehouse, which runs its own inspection check and
        // its own loading indicator. The selection is cleared only after that reload.
        yield return StartCoroutine(ProcessGuildWareHouseItems());
        
        lstSelectItem.Clear();
        EnableGuildMemberRewardButton(false);

        loading.SendMessage("SetDestroy");
    }

    private IEnumerator ProcessGuilMembersRewardItemRequestedList()
    {
        bool isStartProcess = false;
        yield return StartCoroutine(ProcessCheckInspection((bool b) =>
        {
            isStartProcess = b;
        }));

        if (isStartProcess)
        {
            OnClickClose();
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        
        // Overwrites lstRequestedItem with the members' requests. Callers that read the list must
        // wait for this coroutine.
        yield return StartCoroutine(UserDataManager.Instance().GuildWareHouseRequestedItemsFromMember(r =>
        {
            lstRequestedItem = r;
        }));

        loading.SendMessage("SetDestroy");
    }

    private IEnumerator ProcessRewardItemRequestFromMember(long selectItemID)
    {
        bool isStartProcess = false;
        yield return StartCoroutine(ProcessCheckInspection((bool b) =>
        {
            isStartProcess = b;
        }));

        if (isStartProcess)
        {
            OnClickClose();
            yield break;
        }

        // A member who already appears among the item's requesters gets a duplicate notice, and no
        // request is sent.
        bool isDuplicateRequest = IsRequestedMember(FindRequestedItem(selectItemID), UserDataManager.Instance().userinfo.nfguid);
        if (isDuplicateRequest)
        {
            // message.
            yield return MessageBox.ShowOk(Localization.Get("Text_GuildWareHouse_DuplicateRequest"), (bool b) => { }, "Text_OK");
            yield break;
        }

        // Expects selectItemID to be in lstRequestedItem, because .iteminfo is read straight from
        // the lookup.
        var item = FindRequestedItem(selectItemID).iteminfo;
        var rewardText = UtilFunctions.GetRewardTextSimplicity(item.reward_type, "Text_GuildTender_RewardInfo_{0}", item.reward_value0, item.reward_value1, item.reward_value2);

        var bOK = false;
        var confirmPopupText = String.Format(Localization.Get("Text_GuildWareHouse_RewardItemRequest_Confirm"), rewardText);

        yield return MessageBox.ShowYesNo(confirmPopupText, (bool b) => { bOK = !b; });

        if (!bOK)
            yield break;

        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        bool isCheck = false;

        yield return StartCoroutine(UserDataManager.Instance().GuildWareHouseRewardItemRequestFromMember(selectItemID, r =>
        {
            isCheck = r;
        }));

        // The item slot is unselected whether or not the request succeeded.
        var itemSlot = lstItemSlot.Find(d => d.ID == selectItemID);
        if (itemSlot != null)
            itemSlot.UnSelect();

        // On a failed request, all state is cleared and the warehouse is reloaded. On success,
        // only the selection is cleared and the lists are not refreshed.
        if (!isCheck)
        {
            this.Clear();
            this.RequestGuildWareHouseItems();

            loading.SendMessage("SetDestroy");
            yield break;
        }

        lstSelectItem.Clear();
        loading.SendMessage("SetDestroy");
    }

    /// <summary>
    /// Reports true to the callback only while IS_GUILD_WAREHOUSE_INSPECTION is set, and only after
    /// the notice box has been shown. Callers close the window on true.
    /// </summary>
    private IEnumerator ProcessCheckInspection(Action<bool> callback)
    {
        var bValue = false;

        if (UserDataManager.Instance().IS_GUILD_WAREHOUSE_INSPECTION)
        {
            bValue = true;
            yield return MessageBox.ShowOk("Text_GuildWareHouse_Invalid_Open_WareHouse", (bool b) => { }, "Text_OK");
        }

        if (callback != null)
        {
            callback(bValue);
        }
    }
    #endregion Server Processors.

    #region Utility Functions.
    private void UpdateWareHouseItems(List<GuildWareHouseRequestedItemInfo> wareHouseItem)
    {
        this.ClearSlot(lstItemSlot);

        itemStatusRoot.gameObject.SetActive(true);
        guildMemberNotice.gameObject.SetActive(false);
        labelNotice.gameObject.SetActive(false);
        // The selection-name row is reactivated on every redraw, so UpdateLabelItem can write to
        // labelSelecItemName afterwards.
        labelSelecItemName.parent.gameObject.SetActive(true);

        // With no items, only the empty notice shows and the status row is hidden. With items, one
        // slot is cloned per item, showing the item's requester count.
        if (wareHouseItem == null || wareHouseItem.Count <= 0)
        {
            // noting!!!
            labelNotice.gameObject.SetActive(true);
            itemStatusRoot.gameObject.SetActive(false);
        }
        else
        {
            itemGrid.Initialize();
            itemslotBase.gameObject.SetActive(true);

            for (int i = 0; i < wareHouseItem.Count; i++)
            {
                var newItem = UtilFunctions.MakeClone(itemslotBase.gameObject, false);

                GuildWareHouseRewardItemSlot slot = newItem.GetComponent<GuildWareHouseRewardItemSlot>();
                slot.Initialize(wareHouseItem[i].iteminfo, wareHouseItem[i].memberInfo.Count);

                // 길드장 아이템 선택 처리.
                slot.BindAction(OnClickSelectItem);

                lstItemSlot.Add(slot);
            }

            UpdateLabelItem(labelSelectItemCount, "{0}", lstItemSlot.Count);
            // The maximum shown is the fixed value 30; it does not come from the server.
            UpdateLabelItem(labelMaxItemCount, "/{0}", 30);

            itemslotBase.gameObject.SetActive(false);

            itemGrid.Reposition();
            itemGrid.scrollView.ResetPosition();
        }
    }

    private void Clear()
    {
        lstSelectItem.Clear();
        lstRequestedItem.Clear();

        this.ClearSlot(lstMemberSlot);
        this.ClearSlot(lstItemSlot);

        UpdateLabelItem(labelSelectItemCount, "{0}", 0);
        UpdateLabelItem(labelMaxItemCount, "/{0}", 0);

        // The localized notice itself is used as the format string, with 0 filling any {0}
        // placeholder it contains.
        UpdateLabelItem(labelSelecItemName, Localization.Get("Text_GuildWareHouse_SelectItem_Notice"), 0);
    }

    /// <summary>
    /// Each slot is deactivated before Destroy so it disappears this frame, because Unity removes
    /// destroyed objects only at the end of the frame.
    /// </summary>
    private void ClearSlot<T>(List<T> lst) where T : MonoBehaviour
    {
        for (int i = 0; i < lst.Count; i++)
        {
            lst[i].gameObject.SetActive(false);
            Destroy(lst[i].gameObject);
        }
        lst.Clear();
    }

    private void AddItemID(long id, string name)
    {
        KeyValuePair<long, string> addValue = new KeyValuePair<long, string>(id, name);

        // Duplicates are matched on the whole (id, name) pair, so one id with a different name
        // would be added again.
        if (lstSelectItem.Contains(addValue))
            return;
        
        lstSelectItem.Add(addValue);
    }

    private void DeleteItemId(long id)
    {
        foreach (var item in lstSelectItem)
        {
            if (item.Key == id)
            {
                // The break is required: removing from the list and then continuing the foreach
                // would throw on the next iteration.
                lstSelectItem.Remove(item);
                break;
            }
        }
    }

    private GuildWareHouseRequestedItemInfo FindRequestedItem(long itemID)
    {
        // Returns null for a null or empty list or when no item has the id.
        if (lstRequestedItem == null || lstRequestedItem.Count <= 0)
            return null;

        return lstRequestedItem.Find(d => d.iteminfo.id == itemID);
    }

    private bool IsRequestedMember(GuildWareHouseRequestedItemInfo target, long memberID)
    {
        if (target == null)
            return false;

        // False for a null target; otherwise true when any requester's guid matches memberID.
        return target.memberInfo.Find(d => d.nfguid == memberID) == null ? false : true;
    }

    private bool IsSelectProcess(GuildMemberSlot slot, int selectCount)
    {
        if (slot == null || slot.GuildMember == null)
            return false;

        if (selectCount <= 0) // 선택한 아이템이 없다.
            return false;

        return true;
    }
    #endregion Utility Functions.
    #endregion Functions.
}
