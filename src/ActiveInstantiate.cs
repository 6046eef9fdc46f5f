/*
 * Adds a child copy of each non-null prefab in objects under this game object, either at Start or,
 * when bWaitForMessage is set, only once SetStart is reached some other way.
 */
using UnityEngine;

public class ActiveInstantiate : MonoBehaviour
{
    public bool bWaitForMessage;
    public GameObject[] objects;

    void Start()
    {
        if (!bWaitForMessage)
        {
            SetStart();
        }
    }

    void SetStart()
    {
        foreach (GameObject CI in objects)
        {
            // Instantiate each of the game objects
            if (CI != null)
            {
                NGUITools.AddChild(this.gameObject, CI);
            }
        }
    }
}
