/*
 * Sends a message named in the Inspector to a target object at one chosen lifecycle point: enable,
 * disable or start.
 */
using UnityEngine;

public class UIFunction : MonoBehaviour {

    public enum Method
    {
        /// <summary>
        /// With None, no lifecycle hook sends anything.
        /// </summary>
        None,
        OnEnable,
        OnDisable,
        Start,
    }

    public Method type;
    public GameObject target;
    public string functionName;

    void OnEnable()
    {
        if (type == Method.OnEnable)
            Do();
    }

    void OnDisable()
    {
        if (type == Method.OnDisable)
            Do();
    }

    void Start()
    {
        if (type == Method.Start)
            Do();
    }

    void Do()
    {
        // There is no message without a target, and a target lacking the method is ignored.
        if (target)
            target.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
    }
}
