/*
 * Holds a lazily created singleton that survives scene loads and carries global flags; the only
 * flag is arena auto mode, which starts on.
 */
using UnityEngine;

public class CHGlobalSettings : MonoBehaviour {

	private static CHGlobalSettings _instance;

    // Arena Settings......
    public bool ARENA_AUTOMODE = true;

    public static CHGlobalSettings Instance()
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("CHGlobalSettings");
            _instance = go.AddComponent<CHGlobalSettings>();
            DontDestroyOnLoad(go);
        }
        return _instance;
    }
	
}
