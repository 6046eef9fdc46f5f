/*
 * Keeps one lazily created singleton that lives across scene loads and maps string keys to
 * GameObjects; entries last only until the next level loads, when the whole map is emptied.
 */
using UnityEngine;
using System.Collections.Generic;

public class CHGlobalGO : MonoBehaviour {

    private static CHGlobalGO _instance;
    private Dictionary<string, GameObject> _global_go = new Dictionary<string, GameObject>();
   
    public static CHGlobalGO Instance()
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("CHGlobalGO");
            _instance = go.AddComponent<CHGlobalGO>();
            DontDestroyOnLoad(go);
        }
        return _instance;
    }

    //-----------------------------
    public GameObject GetGlobalGO(string key)
    {
        if(_global_go.ContainsKey(key))
        {
            return _global_go[key];
        }
        return null;
    }

    /// <summary>
    /// Adds a new key or overwrites an existing one, so setting the same key twice keeps only the
    /// latest GameObject.
    /// </summary>
    public void SetGlobalGO(string key, GameObject go)
    {
        if (_global_go.ContainsKey(key) == false)
        {
            _global_go.Add(key, go);
        }
        else
        {
            _global_go[key] = go;
        }
    }

    public void AllClearGlobalGO()
    {
        _global_go.Clear();
    }


    /// <summary>
    /// Unity calls this after each scene load.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        AllClearGlobalGO();
    }

}
