/*
 * Keeps struct values by string key up to a limit, evicting the lowest-scoring entry when full.
 * Each key has two parallel entries: the value in dict, and its times, access count and priority
 * in infoDict. Every add or remove touches both. SetCache evicts before it inserts, and GetCache
 * refreshes access statistics. Subclasses hook CacheIn and CacheOut to react as values enter and
 * leave, and AllowCacheOut can pin values against eviction.
 */
using UnityEngine;
using System.Collections.Generic;

public class Cache<T> where T : struct
{
    #region FIELD

    /// <summary>
    /// Info is a class, so entries here can be changed in place through the indexer.
    /// </summary>
    protected Dictionary<string, Info> infoDict = new Dictionary<string, Info>();
    protected Dictionary<string, T> dict = new Dictionary<string, T>();

    #endregion

    #region INITIALIZE

    public Cache(int limit)
    {
        Limit = limit;
    }

    #endregion

    #region PROPERTY

    public int Limit { get; protected set; }

    #endregion

    #region PUBLIC

    public bool IsCached(string Key)
    {
        return dict.ContainsKey(Key);
    }

    public T GetCache(string Key)
    {
        // A miss returns default(T) rather than failing, so a zero-valued struct can't be told
        // from a miss without IsCached.
        if (dict.ContainsKey(Key))
        {
            var info = infoDict[Key];
            info.accessCount++;
            info.lastAccessTime = Time.unscaledTime;
            infoDict[Key] = info;
            return dict[Key];
        }
        else
        {
            return default(T);
        }
    }

    public void Clear()
    {
        foreach (T value in dict.Values)
        {
            CacheOut(value);
        }
        dict.Clear();
        infoDict.Clear();
    }

    public void SetCache(string Key, T Value, float inPriority = 1f)
    {
        // Each pass evicts one entry. If a pass removes nothing because AllowCacheOut pins every
        // value, the loop stops and the insert still goes ahead past the limit.
        while (IsCacheFull())
        {
            int countBefore = dict.Count;
            RemoveCacheOne();
            if (dict.Count == countBefore)
            {
                break;
            }
        }

        var info = new Info();
        info.cachedTime = Time.unscaledTime;
        info.lastAccessTime = Time.unscaledTime;
        info.accessCount = 1;
        info.priority = inPriority;
        // An existing key is overwritten, and its statistics restart at one access.
        infoDict[Key] = info;
        dict[Key] = Value;

        CacheIn(Value);
    }

    public void UnsetCache(string Key)
    {
        if (infoDict.ContainsKey(Key))
        {
            CacheOut(dict[Key]);
            dict.Remove(Key);
            infoDict.Remove(Key);
        }
    }

    public void UpdateCache(string Key, float inPriority)
    {
        if (infoDict.ContainsKey(Key))
        {
            infoDict[Key].lastAccessTime = Time.unscaledTime;
            infoDict[Key].priority = inPriority;
        }
    }
    #endregion

    #region PRIVATE

    private void RemoveCacheOne()
    {
        string key = null;
        float lowestScore = float.MaxValue;

        foreach (var data in infoDict)
        {
            if (!AllowCacheOut(dict[data.Key]))
            {
                continue;
            }
            var elapsed = Time.unscaledTime - data.Value.lastAccessTime;
            // The score falls as idle time per access grows. Idle 10 s over 4 accesses gives
            // 1/(1+2.5) ≈ 0.29, and idle 2 s over 1 access gives 1/3 ≈ 0.33, so at equal priority
            // the first is evicted.
            var score = 1.0f / (1.0f + Mathf.Max(0.0001f, elapsed) / data.Value.accessCount);
            score *= data.Value.priority;

            if (string.IsNullOrEmpty(key) || lowestScore > score)
            {
                key = data.Key;
                lowestScore = score;
            }
        }

        if (!string.IsNullOrEmpty(key))
        {
            if (AllowCacheOut(dict[key]))
            {
                CacheOut(dict[key]);
                dict.Remove(key);
                infoDict.Remove(key);
            }
        }
    }
    #endregion

    #region PROTECTED

    protected virtual void CacheIn(T value)
    {
    }

    protected virtual void CacheOut(T value)
    {
    }

    /// <summary>
    /// A subclass may redefine fullness, but SetCache loops until this turns false or nothing more can be evicted.
    /// </summary>
    protected virtual bool IsCacheFull()
    {
        return Limit <= dict.Count;
    }

    protected virtual bool AllowCacheOut(T value)
    {
        return true;
    }
    #endregion

    #region PROTECTED_CLASS

    protected class Info
    {
        public float cachedTime;
        public float lastAccessTime;
        public int accessCount;
        public float priority;
    }
    #endregion
}
