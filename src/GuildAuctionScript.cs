/*
 * Runs the guild auction panel. Open shows the panel, clears it and starts a coroutine that asks
 * UserDataManager for the auction state; OnUpdateAll then stores the ticket and warehouse counters
 * and rebuilds one cloned item slot per auction item. Clicking an item slot runs SelectProcess,
 * which marks it, fills the tenderer list and enables the tender and warehouse buttons according
 * to IsTender and IsSendWareHouse. Those buttons send a request for selectItemID, and each reply
 * rebuilds every slot, so the acted-on item is looked up again by id and reselected. The counters,
 * selectItemID and both slot lists are shared by all these steps and reset by Clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuildAuctionScript : MonoBehaviour
{
	public CSUIElementViewGrid auctionItemGrid;
	public CSUIElementViewGrid tenderGrid;

	public GuildAuctionItemSlot auctionItemSlotBase;
	public GuildAuctionTendererSlot auctionTendererSlotBase;

    public GameObject closeBtn;
    public GameObject sendBtn;
    public GameObject tenderBtn;

    public GameObject activateLayer;       
    public GameObject deactivateLayer;    
    
	public UILabel Label_AbleTenderCount;
	public UILabel Label_RemainTime;

    /// <summary>
    /// Id of the selected item; starts at -1. Apart from Clear, which resets it to 0, it is set
    /// only in SelectAuctionItem, after the buttons are updated.
    /// </summary>
    private long selectItemID = -1;
    private bool isGuildManager;
    private int tenderTicketCount;
    private int guildWareHouseCount;
    private int sendWareHouseCount;

    /// <summary>
    /// Cloned slots owned by this panel; every rebuild destroys them and clears the list.
    /// </summary>
    private List<GuildAuctionItemSlot> lstAuctionItemSlot       = new List<GuildAuctionItemSlot>();
    private List<GuildAuctionTendererSlot> lstAuctionTendererSlot = new List<GuildAuctionTendererSlot>();
    
    void Start()
    {
        // Replaces any existing click handlers, so binding twice never stacks callbacks; a missing
        // object or UIButton is skipped.
        Action<GameObject, EventDelegate.Callback> BinaAction = delegate(GameObject obj, EventDelegate.Callback callBack)
        { 
            if(obj==null)
                return;
            UIButton buButton = obj.GetComponent<UIButton>();

            if (buButton == null)
            {
                return;
            }

            buButton.onClick.Clear();
            buButton.onClick.Add(new EventDelegate(callBack));                    
        };

        BinaAction(closeBtn,OnClickClose);
        BinaAction(sendBtn, OnClickSendWareHouse);
        BinaAction(tenderBtn, OnClickTender);  
    }

    public void Open(bool isGuildManager)
    {
        gameObject.SetActive(true);
        Clear();

        // The warehouse button is shown only to guild managers, and both buttons stay disabled
        // until an item is selected.
        this.isGuildManager = isGuildManager;   
        sendBtn.gameObject.SetActive(this.isGuildManager);
        AllEnableButtons(false);
        StartCoroutine(UpdateGuildAuctionProcess());               
    }

    IEnumerator UpdateGuildAuctionProcess()
    {
        // The loading indicator is created before the request and destroyed with SetDestroy on
        // both exits; a null reply leaves the panel cleared and empty.
        GameObject loading = UtilFunctions.GetLoadingProgress();
        GuildAuctionInfo auctioninfo = null;

        yield return StartCoroutine(UserDataManager.Instance().OpenGuildAuction((GuildAuctionInfo r) =>
        {
            auctioninfo = r;
        }));
                
        if (auctioninfo==null)
        {                        
            loading.SendMessage("SetDestroy");
            yield break;
        }
        loading.SendMessage("SetDestroy");        
        OnUpdateAll(auctioninfo);
    }

    IEnumerator RequestTenderItem(long id)
    {
        GameObject loading = UtilFunctions.GetLoadingProgress();
        GuildAuctionInfo auctioninfo = null;

        yield return StartCoroutine(UserDataManager.Instance().RequestGuildTenderItem(id, (GuildAuctionInfo r) =>
        {
            auctioninfo = r;
        }));

        // On a null reply or a missing slot, the loading indicator is destroyed before this
        // returns.
        if (auctioninfo == null)
        {
            loading.SendMessage("SetDestroy");
            yield break;
        }

        // OnUpdateAll destroys and recreates every slot, so old slot references are stale and the
        // item is found again by id.
        OnUpdateAll(auctioninfo);
        GuildAuctionItemSlot findSlot = FindAuctionItemSlot(id);
        if(findSlot==null)
        {
            Debug.LogError(string.Format("Not Find Item ID [{0}]", id));
            loading.SendMessage("SetDestroy");
            yield break;
        }

        SelectAuctionItem(findSlot.BaseData);
        SelectMark(findSlot,true);
        loading.SendMessage("SetDestroy");        
    }

    IEnumerator RequestSendGuildWareHouseItem(long id)
    {
        // With 30 or more items already in the guild warehouse, the request is refused with a
        // message box and nothing is sent.
        if (guildWareHouseCount >= 30 )
        {
            MessageBox.ShowOk("TEXT_DUNGEON_NOTENTER", delegate(bool ok)
            {                
            });
            yield break;
        }

        bool bOK = false;

        string sendWareHousePopString = string.Format("현재 {0}개 보내기 가능",sendWareHouseCount);
        // The request goes ahead only when the dialog's callback reports false; the flag is read
        // after the dialog's return value is yielded.
        yield return MessageBox.ShowYesNo(sendWareHousePopString, delegate (bool b)
        {
            bOK = !b;            
        });

        if (!bOK)
        {
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress();
        GuildAuctionInfo auctioninfo = null;

        yield return StartCoroutine(UserDataManager.Instance().RequestSendGuildWareHouseItem(id, (GuildAuctionInfo r) =>
        {
            auctioninfo = r;
        }));

        if (auctioninfo == null)
        {
            loading.SendMessage("SetDestroy");
            yield break;
        }

        OnUpdateAll(auctioninfo);
        GuildAuctionItemSlot findSlot = FindAuctionItemSlot(id);
        if (findSlot == null)
        {
            Debug.LogError(string.Format("Not Find Item ID [{0}]", id));
            loading.SendMessage("SetDestroy");
            yield break;
        }

        SelectAuctionItem(findSlot.BaseData);
        SelectMark(findSlot, true);
        loading.SendMessage("SetDestroy");        
    }

    IEnumerator SelectProcess()
    {
        // UIButton.current is the button whose click started this; it is still set because
        // StartCoroutine runs this body synchronously up to the first yield.
        if (UIButton.current == null)
        {          
            yield break;
        }

        GuildAuctionItemSlot itemSlot = UIButton.current.gameObject.GetComponent<GuildAuctionItemSlot>();

        if (itemSlot == null)
        {          
            yield break;
        }
        
        // The previous selection's marker is cleared before any confirmation.
        GuildAuctionItemSlot findItemSlot = FindAuctionItemSlot(selectItemID);
        if ( findItemSlot != null)
        {
            SelectMark(findItemSlot,false);
        }

        // A manager picking an item that already has a tender must confirm; if the callback
        // reports true, the selection stops here and selectItemID keeps the old id.
        if (isGuildManager && itemSlot.BaseData.isTender)
        {
            bool bOK = false;
            yield return MessageBox.ShowYesNo("Text_Costume_NotEnoughSoulCoin", delegate (bool b)
            {
                bOK = !b;
            });

            if (!bOK)
            {
                yield break;
            }
        }

        SelectAuctionItem(itemSlot.BaseData);
        SelectMark(itemSlot, true);
        
        Debug.Log(string.Format("OnSelect Item ID [{0}]", itemSlot.ID));
    }

    // 이벤트 처리
    void OnClickClose()
    {        
        gameObject.SetActive(false);
        Debug.Log("GuildAuction Close");
    }

    void OnClickSendWareHouse()
    {        
        StartCoroutine(RequestSendGuildWareHouseItem(selectItemID));
        Debug.Log("Sending wareHouse!");
    }

    void OnClickTender()
    {        
        StartCoroutine(RequestTenderItem(selectItemID));
        Debug.Log("Tender Item!");
    }

    void OnSelectItem()
    {        
        StartCoroutine(SelectProcess());       
    }
    
    // 함수

    void OnUpdateAll(GuildAuctionInfo auctioninfo)
    {
        Clear();

        // The counters must be stored before the button checks below, which read them; the slot
        // lookup there also needs the rebuilt list.
        tenderTicketCount   = auctioninfo.tenderTicketCount;
        guildWareHouseCount = auctioninfo.guildWareHouseCount;
        sendWareHouseCount  = auctioninfo.sendWareHouseCount;
        OnUpdateAuctionItem(auctioninfo.guildAuctionItems);
        OnUpdateAbleTenderCount();  
      
        GuildAuctionItem item = FindAuctionItemData(selectItemID);
        EnableTenderButton(IsTender(item));
        EnableWareHouseSendButton(IsSendWareHouse(item));
        
    }

    void OnUpdateAbleTenderCount()
    {
        if (Label_AbleTenderCount == null)
        {
            return;
        }
        // Shows remaining tickets over a fixed 3; for example, 2 tickets gives 2/3.
        Label_AbleTenderCount.text ="" + tenderTicketCount + "/" + 3 ;                               
    }

    void OnUpdateAuctionItem(List<GuildAuctionItem>  itemList )
    {     
        foreach (var itemSlot in lstAuctionItemSlot)
        {
            // SetActive(false) hides each old slot at once, since Destroy takes effect only at the
            // end of the frame.
            itemSlot.gameObject.SetActive(false);
            Destroy(itemSlot.gameObject);
        }
        lstAuctionItemSlot.Clear();

        auctionItemGrid.Initialize();
        // The template is active only while clones are made and is hidden again afterwards so it
        // does not appear in the grid.
        auctionItemSlotBase.gameObject.SetActive(true);

        for (int begin = 0; begin < itemList.Count; ++begin)
        {
            GameObject go = UtilFunctions.MakeClone(auctionItemSlotBase.gameObject,false);
            GuildAuctionItemSlot slot = go.GetComponent<GuildAuctionItemSlot>();
            slot.Initialize(itemList[begin]);
            // Every slot shares OnSelectItem, which finds the clicked slot through
            // UIButton.current.
            slot.BindAction(OnSelectItem);
            lstAuctionItemSlot.Add(slot);
        }

        auctionItemSlotBase.gameObject.SetActive(false);
        auctionItemGrid.Reposition();
        auctionItemGrid.scrollView.ResetPosition();
    } 

	void OnUpdateTenderNickName(string[] tenderNickNames)
    {
        foreach (var slot in lstAuctionTendererSlot)
        {
            slot.gameObject.SetActive(false);
            Destroy(slot.gameObject);
        }
        lstAuctionTendererSlot.Clear();

        tenderGrid.Initialize();
        auctionTendererSlotBase.gameObject.SetActive(true);

        for (int begin = 0; begin < tenderNickNames.Length ; ++begin)
        {
            GameObject go = UtilFunctions.MakeClone(auctionTendererSlotBase.gameObject, false);
            GuildAuctionTendererSlot slot = go.GetComponent<GuildAuctionTendererSlot>();
            slot.SetName(tenderNickNames[begin]);            
            lstAuctionTendererSlot.Add(slot);
        }

        auctionTendererSlotBase.gameObject.SetActive(false);
        tenderGrid.Reposition();
        tenderGrid.scrollView.ResetPosition();
    } 

    void AllEnableButtons(bool isEnable)
    {
        EnableWareHouseSendButton(isEnable);
        EnableTenderButton(isEnable); 
    }

    void EnableWareHouseSendButton(bool isEnable)
    { 
       UIButton btn = sendBtn.GetComponent<UIButton>();   
       btn.isEnabled = isEnable;
    }

    void EnableTenderButton(bool isEnable)
    {       
       UIButton btn = tenderBtn.GetComponent<UIButton>();
       btn.isEnabled = isEnable;
    }

    /// <summary>
    /// Sending is allowed only for a manager, with a warehouse count above 0, for an existing item
    /// not yet sent. Example: a manager with count 5 and an unsent item gets true; count 0 gets
    /// false.
    /// </summary>
    bool IsSendWareHouse(GuildAuctionItem item)
    { 
        if(isGuildManager == false)
        {
            return false;
        }

        if (guildWareHouseCount <= 0 )
        {
            return false;
        }

        if (item == null)
        {
            return false;
        }

        if (item.isSendWareHouse == true )
        {
            return false;     
        }

        return true;
    }

    /// <summary>
    /// Tendering needs at least one ticket and an existing item that is neither tendered nor sent
    /// to the warehouse; this check applies to managers and others alike.
    /// </summary>
    bool IsTender(GuildAuctionItem item)
    { 
        if (tenderTicketCount <= 0 )
        {
            return false;
        }

        if (item == null)
        {
            return false;
        }

        if (item.isTender == true || item.isSendWareHouse == true)
        {
            return false;
        }

        return true;
    }

    void SelectAuctionItem(GuildAuctionItem auctionItem)
    { 
       // Both buttons are disabled first and then re-enabled only where the checks pass; the
       // tenderer list is rebuilt from the item's own name list.
       AllEnableButtons(false);        
       EnableTenderButton(IsTender(auctionItem));
       EnableWareHouseSendButton(IsSendWareHouse(auctionItem));
       string[] tenderNickNames = auctionItem.tenderConditionNameList.ToArray();    
       OnUpdateTenderNickName(tenderNickNames);     
       selectItemID = auctionItem.id;
    }

    GuildAuctionItemSlot FindAuctionItemSlot(long id)
    {
        // Returns the first slot whose item id matches, or null when the list is empty or nothing
        // matches.
        if (lstAuctionItemSlot.Count <= 0)
        {
            return null;
        }

        GuildAuctionItemSlot guildSlot = lstAuctionItemSlot.Find(data => (data.ID == id));

        if (guildSlot == null)
        {
            return null;
        }

        return guildSlot;
    }

    GuildAuctionItem FindAuctionItemData(long id)
    {
        GuildAuctionItemSlot findSlot = FindAuctionItemSlot(id);
        if (findSlot == null)
        {
            return null;
        }
        return findSlot.BaseData;
    }

    void SelectMark(GuildAuctionItemSlot slot,bool isShow)
    { 
        // Items already tendered or sent to the warehouse are left untouched: their selection
        // marker is neither shown nor hidden here.
        if (slot.BaseData.isTender || slot.BaseData.isSendWareHouse)
        {       
            return;
        }

        if (isShow)
        {
            slot.Select();
        }
        else
        {
            slot.UnSelect();
        }
    }

    void Clear()
    { 
       // Resets every counter and selectItemID to 0 and destroys all item and tenderer slots; Open
       // and OnUpdateAll both start from this empty state.
       tenderTicketCount = 0;
       guildWareHouseCount = 0;
       sendWareHouseCount = 0;
       selectItemID = 0;

       foreach (var itemSlot in lstAuctionItemSlot)
       {
           itemSlot.gameObject.SetActive(false);
           Destroy(itemSlot.gameObject);
       }
       lstAuctionItemSlot.Clear();

       foreach(var slot in lstAuctionTendererSlot) 
       {
           slot.gameObject.SetActive(false);
           Destroy(slot.gameObject);
       }
       lstAuctionTendererSlot.Clear();

    } 
}
