/*
 * Tracks which events should show a "new" flag, persisted as JSON in PlayerPrefsScript under
 * EVENT_NEW_IDS. The lazily created singleton loads or creates the map in its constructor. It then
 * prunes entries whose event is gone from GameDataTable or has ended. Events enter the map only
 * through SetEventNewFromAddEvent, and the other setters only flip IsNew on tracked entries,
 * writing each change back straight away. IsEventNew checks IsNew against the current end date.
 */
using System;
using System.Collections.Generic;
using LitJson;

public sealed class CachedEventNew
{
    #region INSTANCE

    static CachedEventNew cachedInstance = null;
    
    CachedEventNew()
    {
        Initialize();
    }

    #endregion

    #region PROPERTY

    public Dictionary<string, Data> Exists
    {
        get;
        private set;
    }

    #endregion

    #region PUBLIC_STATIC

    public static CachedEventNew Ins
    {
        get
        {
            if (cachedInstance == null)
            {
                cachedInstance = new CachedEventNew();
            }
            return cachedInstance;
        }
    }
    #endregion

    #region PUBLIC

    public void Initialize()
    {
        string eventNewIdStringDatas = PlayerPrefsScript.GetString("EVENT_NEW_IDS", string.Empty);
        // When nothing is stored, an empty map is created and saved at once, so later reads find a
        // value.
        if (string.IsNullOrEmpty(eventNewIdStringDatas))
        {
            Exists = new Dictionary<string, Data>();
            Write();
        }
        else
        {
            Exists = JsonMapper.ToObject<Dictionary<string, Data>>(eventNewIdStringDatas);
        }
        UpdateEventNewAll();
    }

    public void UpdateEventNewAll()
    {
        bool isUpdate = false;
        DateTime now = UserDataManager.Instance().Now;
        List<string> deleteKeys = new List<string>();
        foreach (var item in Exists)
        {
            EventInfoData eventInfoData = GameDataTable.Instance().GetEventInfoData(item.Key);
            if(eventInfoData == null)
            {
                deleteKeys.Add(item.Key);
                isUpdate = true;
                continue;
            }
            Data data = item.Value;
            // The end date is refreshed from the table, but this alone does not set isUpdate. It
            // is persisted only if some entry is also removed or a later Write runs.
            item.Value.EndDateTime = eventInfoData.EventEndDate;
            if (now >= data.GetEndDateTime())
            {
                deleteKeys.Add(item.Key);
                isUpdate = true;
                continue;
            }
        }
        // Removal waits until after the loop because changing a Dictionary while enumerating it
        // throws.
        for (int i = 0; i < deleteKeys.Count; i++)
        {
            Exists.Remove(deleteKeys[i]);
        }
        if (isUpdate)
        {
            Write();
        }
    }
    public void SetEventNewFromAddEvent(string eventID)
    {
        EventInfoData eventDt = GameDataTable.Instance().GetEventInfoData(eventID);
        // Duplicates and events unknown to the table are ignored, so this path adds an event once
        // and never resets it to new.
        if (eventDt != null && !Exists.ContainsKey(eventID))
        {
            Data newData = new Data();
            newData.EndDateTime = eventDt.EventEndDate;
            newData.IsNew = true;
            Exists.Add(eventID, newData);
            Write();
        }
    }
    public void SetEventNewFromComplete(string eventID)
    {
        if (Exists.ContainsKey(eventID))
        {
            Exists[eventID].IsNew = true;
            Write();
        }
    }
    public void SetEventNewFromFinishAndNotReward(string eventID)
    {
        if (Exists.ContainsKey(eventID))
        {
            Exists[eventID].IsNew = true;
            Write();
        }
    }
    public void SetEventNewFromChance(string eventID)
    {
        if (Exists.ContainsKey(eventID))
        {
            Exists[eventID].IsNew = true;
            Write();
        }
    }
    public void UnsetEventNewFromClick(string eventID)
    {
        if (Exists.ContainsKey(eventID))
        {
            Exists[eventID].IsNew = false;
            Write();
        }
    }
    public void UnsetEventNewFromClick()
    {
        // Iterating while flagging works because only the Data objects change, not the dictionary
        // itself. Write runs once per entry.
        foreach (var item in Exists)
        {
            UnsetEventNewFromClick(item.Key);
        }
    }
    public void Write()
    {
        if (Exists != null)
            PlayerPrefsScript.SetString("EVENT_NEW_IDS", JsonMapper.ToJson(Exists));
    }
    public bool IsEventNew()
    {
        bool isNew = false;
        DateTime now = UserDataManager.Instance().Now;
        // Returns true on the first entry that is still flagged and not yet ended. An empty map
        // returns false.
        foreach (var item in Exists)
        {
            Data data = item.Value;
            if (data.IsNew && now < data.GetEndDateTime())
            {
                isNew = true;
                break;
            }
        }
        return isNew;
    }
    public bool IsEventNew(string eventID)
    {
        if (Exists.ContainsKey(eventID))
        {
            Data data = Exists[eventID];
            DateTime now = UserDataManager.Instance().Now;
            return data.IsNew && now < data.GetEndDateTime();
        }
        return false;
    }
    #endregion

    #region PUBLIC_CLASS

    public class Data
    {
        public string EndDateTime;
        public bool IsNew;
        public List<string> TriggerNew;

        public DateTime GetEndDateTime()
        {
            // Convert.ToDateTime parses with the current culture, so the stored string must be in
            // a format it accepts.
            return Convert.ToDateTime(EndDateTime);
        }
    }
    #endregion
}
