/*
 * On a left mouse press, instantiates dragEffect under this object and keeps it at the pointer
 * while the button is held. On release, it asks the drag effect's ParticleTerminator to destroy it
 * and spawns endEffect once at the release point. Positions are converted from screen pixels into
 * UI root units.
 */
using UnityEngine;

public class TouchEffector : MonoBehaviour {
	public GameObject dragEffect;
	public GameObject endEffect;
	private GameObject effect = null;
    private bool mouseDowned;

    public Camera cam = null;
    private GameObject uiRoot;

    private bool inUISpace = true;
    void Start()
    {
        if (inUISpace)
        {
            // inUISpace is never changed from true, so uiRoot is always fetched here.
            uiRoot = UtilFunctions.GetUIRoot();
        }
        
    }

	void SetPositionAsMouse(GameObject o) {
        Vector3 pos = Input.mousePosition;

        float ow = uiRoot.GetComponent<UIRoot>().manualWidth;
        float oh = uiRoot.GetComponent<UIRoot>().manualHeight;

        float w = Screen.width;
        float h = Screen.height;

        float NGUIWidth = ow;
        float NGUIHeight = oh;

        // When the root does not fit width, the UI width comes from the screen aspect at
        // manualHeight: a 1920x1080 screen with manualHeight 720 gives a width of 1280.
        if (uiRoot.GetComponent<UIRoot>().fitWidth == false)
        {
            NGUIWidth = w * (oh / h);

        }
        else if (uiRoot.GetComponent<UIRoot>().fitHeight == false)
        {
            NGUIHeight = h * (ow / w);
        }

        // Screen pixels become UI-unit offsets from the centre: x 1440 on a 1920 screen with width
        // 1280 gives 320.
        pos.x = (pos.x / w - 0.5f) * NGUIWidth;
        pos.y = (pos.y / h - 0.5f) * NGUIHeight;

        o.transform.localPosition = pos;

        if (!o.activeSelf)
        {
            o.SetActive(true);
        }

	}

	void Update () {
		if(mouseDowned == false && Input.GetMouseButton(0)) {
			mouseDowned = true;
			effect = (GameObject)Instantiate(dragEffect);
			// Parented here, so the localPosition set by SetPositionAsMouse is relative to this
			// object.
			effect.transform.parent = gameObject.transform;

		} else if(mouseDowned && Input.GetMouseButton(0) == false) {
			mouseDowned = false;
			effect.GetComponent<ParticleTerminator>().PlzDestroy();
			effect = (GameObject)Instantiate(endEffect);
			effect.transform.parent = gameObject.transform;
			SetPositionAsMouse(effect);
			// The end effect is positioned once and is not tracked afterwards.
			effect = null;
		}

		if(effect) SetPositionAsMouse(effect);
	}
}
