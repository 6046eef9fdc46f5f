/*
 * Opens a native web view at URL, placed by the anchors of the child UITexture "ViewRect", and
 * shows Subject on the child "TitleLabel". OnClose closes the view and destroys this object.
 */
using UnityEngine;
using LitJson;

public class WebViewScript : MonoBehaviour {

    public string URL;
    public string Subject;

	// Use this for initialization
	public void Start () {

        UITexture viewRect = null;
        if (UtilFunctions.GetChildComponentByName<UITexture>(this.gameObject, "ViewRect", out viewRect, false))
        {
            // The left and negated top offsets give the origin. The right and bottom offsets are
            // combined with the screen size for the remaining two arguments.
            PlatformScript.OpenWebView(URL, (int)viewRect.leftAnchor.absolute, -(int)viewRect.topAnchor.absolute, Screen.width + (int)(viewRect.rightAnchor.absolute) + 1, Screen.height - ((int)viewRect.bottomAnchor.absolute + 1));
        }

        UILabel titleLabel = null;
        if (UtilFunctions.GetChildComponentByName<UILabel>(this.gameObject, "TitleLabel", out titleLabel, false))
        {
            titleLabel.text = Subject;
        }
    }

    public void OnClose()
    {
        PlatformScript.CloseWebView();
        Destroy(this.gameObject);
    }
}
