/*
 * At startup, shrinks the listed anchor objects when the screen is narrower than the minimum
 * aspect ratio, then notifies them.
 */
using UnityEngine;

public class UIAutoResizer : MonoBehaviour 
{
    public GameObject[] resizeAnchor = null;

    //최소 비율
    public Vector2 minimumAspect = new Vector2(800f, 480f);

	void Start () 
    {
        int sw = Screen.width;
        int sh = Screen.height;
        float aspect = (float)sw / (float)sh;
        float minimumFloat = minimumAspect.x / minimumAspect.y;
        // For a 1024x768 screen the aspect is 1.333 against 800/480 = 1.667, so each anchor's
        // scale is multiplied by 0.8. Wider screens leave the anchors untouched.
        if (aspect < minimumFloat)
        {
            foreach (GameObject obj in resizeAnchor)
            {
                if (obj)
                {
                    obj.transform.localScale = obj.transform.localScale * (aspect / minimumFloat);
                    // OnSizeChange is broadcast to the anchor and all its children; objects
                    // without a handler are ignored.
                    obj.BroadcastMessage("OnSizeChange", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
	}
}
