/*
 * Runs a lucky-number board event screen. Initialize hides every label and loads the event's table
 * entry, then fetches the player's progress from the server. Next, in a fixed order, it builds
 * card data, fills the info panel, and builds or refreshes the card slots. The progress data is
 * shared state: each reward_remap entry becomes one card (an empty value means unopened), trigger
 * entries drive the mission list, and the "CHANCE" key supplies the remaining and used counts.
 * OpenCard requests a slot's reward and flips the card; when the board completes it plays a
 * four-second ceremony and re-runs initialization.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class EventLuckyNumberScript : MonoBehaviour
{
    /// <summary>
    /// Cached table entry, filled lazily by EventInfoTableData or set directly by InitProcess.
    /// </summary>
    private EventInfoData infoData;
    private string EventID;
    /// <summary>
    /// Remaining chances, taken from the "CHANCE" key; OpenCard refuses to open a card while this
    /// is zero or less.
    /// </summary>
    private int KeyChanceCount;
    /// <summary>
    /// First counted from already opened cards in EventDataSorting, then replaced by the server's
    /// used value when a "CHANCE" key exists, and incremented locally after each open to detect
    /// board completion.
    /// </summary>
    private int UsedKeyCount;

    /// <summary>
    /// Looks the entry up once and caches it; returns null with a warning while EventID is still
    /// unset.
    /// </summary>
    public EventInfoData EventInfoTableData
    {
        get
        {
            if (infoData == null)
            {
                if (string.IsNullOrEmpty(EventID))
                {
                    Debug.LogWarning("BOARD EVENT ID NULL");
                    return null;
                }
                infoData = GameDataTable.Instance().GetEventInfoData(EventID);
            }
            return infoData;
        }
    }

    public EventProgressData EventProgressData { get; private set; }

    // UI Def clear
    public UILabel Title;
    public UILabel DateTitle;
    public UILabel DateLabel;

    public UILabel InfoTitle;
    public UILabel InfoDesc;

    public UILabel ChanceTitle;
    public UILabel ChanceCount;

    public UILabel[] ChanceDescs;
    public UILabel[] ChanceCounts;

    public UILabel MyChanceUsedCount;
    public UILabel MyChanceUsedDesc;

    public UILabel MyChanceRemainCount;
    public UILabel MyChanceRemainDesc;

    // UI Def BOARD
    public EventLuckyNumberSlotScript SlotBase;
    public UIGrid grid;
    public UIScrollView scrollView;

    public GameObject CeremonyEffectObject;

    #region logic value
    protected EVENT_KIND eventKind;
    /// <summary>
    /// Blocks a second reward request while one is in flight; set and cleared only inside
    /// GetRewardCard.
    /// </summary>
    protected bool IsOpeningCard;
    #endregion

    #region logic Data
    /// <summary>
    /// Sorted keys of the progress trigger map; index i feeds both ChanceDescs[i] and
    /// ChanceCounts[i].
    /// </summary>
    protected List<string> TriggerIDs = new List<string>();
    /// <summary>
    /// One entry per board slot in reward_remap enumeration order; an empty string marks an
    /// unopened card, otherwise the value is the reward ID.
    /// </summary>
    protected List<string> CardsData = new List<string>();
    protected List<EventLuckyNumberSlotScript> Slots = new List<EventLuckyNumberSlotScript>();

    /// <summary>
    /// The cap is checked before each add with "&gt;", so up to 51 entries are stored: at 50 the
    /// check passes and the 51st is added, and at 51 the loop breaks.
    /// </summary>
    protected int MAX_CARD_COUNT = 50;
    #endregion

    /// <summary>
    /// Also called from GetRewardCard to rebuild after a completed board, so existing slots are
    /// reused unless ClearData ran first.
    /// </summary>
    public void Initialize(string eventID)
    {
        EventID = eventID;
        StartCoroutine(InitProcess());
    }

    /// <summary>
    /// The steps must run in this order: progress data has to arrive before EventDataSorting reads
    /// reward_remap, and CardRefresh needs CardsData already filled.
    /// </summary>
    public IEnumerator InitProcess()
    {
        // event base clear
        Title.gameObject.SetActive(false);
        DateTitle.gameObject.SetActive(false);
        DateLabel.gameObject.SetActive(false);
        InfoTitle.gameObject.SetActive(false);
        InfoDesc.gameObject.SetActive(false);
        ChanceTitle.gameObject.SetActive(false);
        ChanceCount.gameObject.SetActive(false);
        for (int i = 0; i < ChanceDescs.Length; i++)
            ChanceDescs[i].gameObject.SetActive(false);
        for (int i = 0; i < ChanceCounts.Length; i++)
            ChanceCounts[i].gameObject.SetActive(false);
        MyChanceUsedCount.gameObject.SetActive(false);
        MyChanceUsedDesc.gameObject.SetActive(false);
        MyChanceRemainCount.gameObject.SetActive(false);
        MyChanceRemainDesc.gameObject.SetActive(false);

        // event value init
        infoData = GameDataTable.Instance().GetEventInfoData(EventID);
        // Reloads the entry directly instead of through the lazy property, so every initialization
        // picks up the current table entry.
        eventKind = infoData.EventKind;

        // event data clear
        yield return StartCoroutine(UserDataManager.Instance().GetEventProgress(EventID,
        (bool success, EventProgressData data) => { EventProgressData = data; }));
        
        // Runs only after the progress callback has assigned EventProgressData.
        yield return StartCoroutine(EventDataSorting());     
        yield return StartCoroutine(InfoRefresh());
        yield return StartCoroutine(CardRefresh());
        yield return null;
    }

    public IEnumerator InfoRefresh()
    {
        Title.text = EventUtility.GetEventKindName(eventKind);
        Title.gameObject.SetActive(true);
        DateTitle.text = Localization.Get("Text_EVENT_ETC_OpenDate");
        DateTitle.gameObject.SetActive(true);

        // Both dates are parsed from table strings and shown as "start~" and "end" on two lines.
        System.DateTime startDateTime = System.Convert.ToDateTime(EventInfoTableData.EventStartDate);
        System.DateTime endDateTime = System.Convert.ToDateTime(EventInfoTableData.EventEndDate);
        DateLabel.text = string.Format("{0}~\n{1}", startDateTime, endDateTime);
        DateLabel.gameObject.SetActive(true);

        InfoTitle.text = Localization.Get("Text_EVENT_ETC_Rule2");
        InfoTitle.gameObject.SetActive(true);
        InfoDesc.text = EventUtility.GetEventKindRule(eventKind);
        InfoDesc.gameObject.SetActive(true);

        ChanceTitle.text = Localization.Get("Text_EVENT_BOARD_CHANCE_TITLE");
        ChanceTitle.gameObject.SetActive(true);
        ChanceCount.text = Localization.Get("Text_EVENT_ETC_Get");
        ChanceCount.gameObject.SetActive(true);

        //trigger
        var dataTable = EventProgressData.trigger;
        if (dataTable == null)
        {
            Debug.LogWarning("event_data is null");
            yield break;
        }

        TriggerIDs.Clear();
        // Keys are copied into a list and sorted with the default string comparer, so the label
        // order does not depend on the map's enumeration order.
        var iter = dataTable.Keys.GetEnumerator();
        while (iter.MoveNext())
        {
            TriggerIDs.Add(iter.Current);
        }
        TriggerIDs.Sort();

        // A mismatch is only logged; both loops below stop at whichever runs out first, labels or
        // IDs.
        if (TriggerIDs.Count != ChanceDescs.Length)
        {
            Debug.LogWarning("Event Mission Is Over");
        }

        // uiRefresh
        for (int i = 0; i < ChanceDescs.Length && i < TriggerIDs.Count; i++)
        {
            // Val2 of the trigger is shown as the number of chances it grants.
            EventTriggerData triggerData = GameDataTable.Instance().GetEventTriggerData(EventID, TriggerIDs[i]);
            string summary = EventUtility.GetEventTypeStringSummary(triggerData);
            string count = Localization.Format("Text_EVENT_ETC_KEYTYPE_GetChance", triggerData.Val2);
            ChanceDescs[i].text = summary + count;
            ChanceDescs[i].gameObject.SetActive(true);
        }

        //uiRefresh
        for (int i = 0; i < ChanceCounts.Length && i < TriggerIDs.Count; i++)
        {
            EventTriggerData triggerData = GameDataTable.Instance().GetEventTriggerData(EventID, TriggerIDs[i]);
            EventTriggerProgressData TableData = dataTable[TriggerIDs[i]];
            // For example, DAILY with RepeatLimit 3, repeat 1 and clear 2 formats 1, 3, 2. A limit
            // of -1 or below shows only the clear count. A limit of 0, or any other RepeatType,
            // matches no branch, yet the label is still shown with whatever text it had.
            if (triggerData.RepeatType == "DAILY" && triggerData.RepeatLimit > 0)
            {
                ChanceCounts[i].text = Localization.Format("Text_EVENT_ETC_RepatTypeCount00", TableData.repeat, triggerData.RepeatLimit, TableData.clear);
            }
            else if (triggerData.RepeatType == "DAILY" && triggerData.RepeatLimit <= -1)
            {
                ChanceCounts[i].text = TableData.clear.ToString();
            }
            else if (triggerData.RepeatType == "REPEAT" && triggerData.RepeatLimit > 0)
            {
                ChanceCounts[i].text = Localization.Format("Text_EVENT_ETC_RepatTypeCount01", TableData.repeat, triggerData.RepeatLimit);
            }
            else if (triggerData.RepeatType == "REPEAT" && triggerData.RepeatLimit <= -1)
            {
                ChanceCounts[i].text = TableData.clear.ToString();
            }
            ChanceCounts[i].gameObject.SetActive(true);
        }

        MyChanceUsedDesc.text = Localization.Get("Text_EVENT_ETC_UsedChance");
        MyChanceUsedDesc.gameObject.SetActive(true);

        MyChanceRemainDesc.text = Localization.Get("Text_EVENT_ETC_RemainChance");
        MyChanceRemainDesc.gameObject.SetActive(true);
        yield return null;
    }

    public IEnumerator EventDataSorting()
    {
        // Counters and card list are reset so repeated initializations do not accumulate.
        CardsData.Clear();

        UsedKeyCount = 0;
        KeyChanceCount = 0;

        // With no progress data, CardsData stays empty and no slots are created.
        if (EventProgressData != null)
        {
            var iter = EventProgressData.reward_remap.GetEnumerator();
            while (iter.MoveNext())
            {
                var data = iter.Current;

                if (CardsData.Count > MAX_CARD_COUNT)
                {
                    Debug.LogWarning("Card Count over!");
                    break;
                }

                if (string.IsNullOrEmpty(data.Value) == true)
                {
                    CardsData.Add(string.Empty);
                }
                else
                {
                    CardsData.Add(data.Value);
                    // A non-empty value means the card was already opened, so it counts as a used
                    // chance.
                    ++UsedKeyCount;
                }
            }
        }

        // KeyCheck may overwrite both counters with the server's "CHANCE" values.
        yield return StartCoroutine(KeyCheck());

        yield return null;
    }

    public IEnumerator KeyCheck()
    {
        var keys = EventProgressData.key;
        var iter = keys.GetEnumerator();
        while (iter.MoveNext())
        {
            var data = iter.Current;

            // Only the first "CHANCE" entry is read; without one, KeyChanceCount stays 0 and
            // UsedKeyCount keeps the card-derived count.
            if (data.Key == "CHANCE")
            {
                KeyChanceCount = data.Value.count;
                UsedKeyCount = data.Value.used;
                break;
            }
        }
        
        MyChanceRemainCount.text = Localization.Format("Text_EVENT_ETC_GetCount", KeyChanceCount);
        MyChanceRemainCount.gameObject.SetActive(true);

        MyChanceUsedCount.text = Localization.Format("Text_EVENT_ETC_GetCount", UsedKeyCount);
        MyChanceUsedCount.gameObject.SetActive(true);

        yield return null;
    }

    public IEnumerator CardRefresh()
    {
        // if no slots yet, make cards
        if (Slots.Count == 0)
        {
            // SlotBase is a template: it is activated so clones start active, then hidden again.
            // Indices are 1-based, so the first clone becomes BOARD_01.
            SlotBase.gameObject.SetActive(true);
            for (int i=0; i<CardsData.Count; ++i)
            {
                int idx = i + 1;
                GameObject card = UtilFunctions.MakeClone(SlotBase.gameObject, false);
                EventLuckyNumberSlotScript script = card.GetComponent<EventLuckyNumberSlotScript>();
                script.Initialize(idx, EventID, CardsData[i]);
                Slots.Add(script);
            }
            SlotBase.gameObject.SetActive(false);
        }
        else
        {
            // The refresh path reuses the existing slots and reads only as many CardsData entries
            // as there are slots.
            for (int i=0; i<Slots.Count; ++i)
            {
                int idx = i + 1;

                if (CardsData[i] != null)
                {
                    Slots[i].Initialize(idx, EventID, CardsData[i]);
                }
                else
                {
                    Slots[i].Initialize(idx, EventID, string.Empty);
                }
            }
        }
        
        // Repositioning the grid and resetting the scroll view lays out newly created or refreshed
        // cards from the top.
        grid.Reposition();
        grid.repositionNow = true;
        scrollView.ResetPosition();

        yield return null;
    }

    /// <summary>
    /// Checks run in order: already opened, then no chances left (shows a message), then a request
    /// still pending.
    /// </summary>
    public void OpenCard(EventLuckyNumberSlotScript slot)
    {
        if (slot.ISOpend)
        {
            Debug.LogWarning(slot.name + " Is Opend");
            return;
        }

        if (KeyChanceCount <= 0)
        {
            MessageBox.ShowOk("Text_EVENT_ETC_NotEnoughChance",
                    ok => {
                    });
            return;
        }

        if (IsOpeningCard)
            return;

        StartCoroutine(GetRewardCard(slot));
    }

    IEnumerator GetRewardCard(EventLuckyNumberSlotScript slot)
    {
        IsOpeningCard = true;
        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        bool isSuccess = false;

        // The callback stores both the success flag and the new progress data; on failure the
        // loading indicator is removed and the guard flag cleared.
        yield return StartCoroutine(UserDataManager.Instance().GetEventReward(EventID, slot.BoardID,
        (bool success, EventProgressData data) => { isSuccess = success; EventProgressData = data; }));

        if (!isSuccess)
        {
            loading.SendMessage("SetDestroy");
            IsOpeningCard = false;
            yield break;
        }

        // The server's updated reward_remap gives the reward ID won for this slot's BoardID.
        string GetRewardData = EventProgressData.reward_remap[slot.BoardID];

        loading.SendMessage("SetDestroy");

        slot.CardOpen(GetRewardData);
        // Example: with 10 cards, UsedKeyCount going from 9 to 10 gives 10 % 10 == 0, so the board
        // counts as complete. A server-side reset flag also triggers it.
        UsedKeyCount++;

        int ResetMaxCard = 0;
        if (CardsData != null)
        {
            ResetMaxCard = CardsData.Count;
        }
        bool ResetCard = false;
        if (EventProgressData.reward_remap_rest || (UsedKeyCount != 0 && (UsedKeyCount % ResetMaxCard) == 0))
        {
            ResetCard = true;
        }

        // ResetCard is already decided, so KeyCheck replacing UsedKeyCount here only updates the
        // labels.
        yield return StartCoroutine(KeyCheck());

        if (ResetCard)
        {
            yield return StartCoroutine(PlayFinalBingoComplete_co());

            // Slots are destroyed only on a server reset, so Initialize re-clones them; otherwise
            // the existing slots are reinitialized in place.
            if (EventProgressData.reward_remap_rest)
            {
                ClearData();
            }

            // Initialize starts a new coroutine without waiting for it, so IsOpeningCard is
            // cleared before the rebuild finishes.
            Initialize(EventID);
        }
        IsOpeningCard = false;
        yield return null;
    }

    protected IEnumerator PlayFinalBingoComplete_co()
    {
        StartCeremony();

        // The ceremony effect stays visible for a fixed four seconds.
        yield return new WaitForSeconds(4.0f);

        StopCeremony();
    }

    protected void StartCeremony()
    {
        CeremonyEffectObject.SetActive(true);
    }

    protected void StopCeremony()
    {
        CeremonyEffectObject.SetActive(false);

        // The reset notice appears only when the server reports a board reset.
        if (EventProgressData.reward_remap_rest)
        {
            MessageBox.ShowOk("Text_EVENT_ETC_BOARD_Reset",
                            ok => {
                            });
        }
    }

    /// <summary>
    /// Destroying the clones and emptying Slots makes the next CardRefresh create fresh slots.
    /// </summary>
    protected void ClearData()
    {
        TriggerIDs.Clear();
        CardsData.Clear();
        for (int i = 0; i < Slots.Count; ++i)
        {
            if (Slots[i] != null)
                Destroy(Slots[i].gameObject);
        }
        Slots.Clear();
    }

    /// <summary>
    /// Clears the board before asking the world map root to close it; if no WorldMapScript is on
    /// the root, only the clearing happens.
    /// </summary>
    public void OnClose()
    {
        ClearData();
        WorldMapScript script = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if (script)
        {
            script.CloseEventBoard();
        }
    }
}
