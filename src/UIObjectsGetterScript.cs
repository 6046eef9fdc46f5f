/*
 * Holds an array of GameObjects and reports whether it is empty and how many entries it has.
 */
using UnityEngine;

public class UIObjectsGetterScript : MonoBehaviour 
{
    public GameObject[] Objects;

    /// <summary>
    /// Treats a null array the same as an empty one.
    /// </summary>
    public bool IS_EMPTY
    {
        get
        {
            if (Objects == null) return true;
            if (Objects.Length <= 0) return true;

            return false;
        }
    }
    
    /// <summary>
    /// Returns 0 for a null or empty array, so callers need no null check.
    /// </summary>
    public int LENGHT
    {
        get
        {
            if (IS_EMPTY) return 0;
            return Objects.Length;
        }
    }
}
