using UnityEngine;
using System.Collections;

/// <summary>
/// Pop-up dialog. Results are reported through a coroutine that calls onSelected once with true for
/// retry/yes and false for quit/no or timeout.
/// </summary>
public class MessageBox : MonoBehaviour
{
    /// <summary>
    /// The prefab is cached after the first Resources.Load and shared by all three Show methods.
    /// </summary>
    static GameObject messageBoxPrefab = null;

    public enum PopupType
    {
        POPUP_OK        = 0
        ,POPUP_YESNO    = 1
    }

    public GameObject messageLabel;
    public GameObject retryButton;
    public GameObject quitButton;

	public GameObject iconModeObject;
	public GameObject iconModeMessage;
	public UILabel iconModeIconName;
	public UITexture icon;

    protected bool bHero = false;
    protected string icon_path;

    private System.Action<bool> retryAction = null;

    /// <summary>
    /// Counts dialogs still awaiting a choice. It is raised when waiting starts and lowered once a
    /// choice or timeout ends it.
    /// </summary>
    public static int waitCount = 0;

    static public Coroutine ShowYesNo(string localizeKey, System.Action<bool> delegatefunc, string noText = null, string yesText = null, bool bNoLocalization = false, string iconPath = "", string iconName = "", bool bHero = false, int depth = 10000, int sfxID = -1)
    {
        if (messageBoxPrefab == null)
        {
            messageBoxPrefab = Resources.Load<GameObject>("MessagePopup");
        }

        var root = UtilFunctions.GetUIRoot();

        // While a summon screen is present, the dialog is parented under its panel instead of the
        // UI root. Later checks win, so the critical summon screen takes priority over eleven, and
        // eleven over card.
        var cardUI = root.GetComponentInChildren<SummonCardScript>();
        if (cardUI != null)
        {
            root = cardUI.UiPanel;
        }

        var eleven = GameObject.FindObjectOfType<ElevenSummonScript>();
        if (eleven != null)
        {
            root = eleven.UiPanel;

            // The eleven-summon cards are hidden while the dialog is open; WaitForSelect unhides
            // them after the choice.
            eleven.HideCards();
        }

        var critical = Object.FindObjectOfType<CriticalSummonScript>();
        if (critical != null)
        {
            root = critical.UiPanel;
        }

        var go = Instantiate(messageBoxPrefab) as GameObject;
        go.transform.parent = root.transform;
        go.transform.localPosition = messageBoxPrefab.transform.localPosition;
        go.transform.localScale = messageBoxPrefab.transform.localScale;

        // The dialog takes the summon panel's layer so that panel's camera renders it.
        if (cardUI != null || eleven != null || critical != null)
        {
            go.layer = root.layer;
        }

        go.GetComponent<UIPanel>().depth = depth;

        var retryscript = go.GetComponent<MessageBox>();

        retryscript.SetMessage(localizeKey, noText, yesText, bNoLocalization, iconPath, iconName, bHero);

		UISoundManager.Instance().PlaySound(sfxID >= 0 ? (UISoundManager.UISOUNDKEY)sfxID : UISoundManager.UISOUNDKEY.UI_PopUpOn, Vector3.zero);
        // The coroutine runs on the dialog itself. OnRetry/OnQuit destroy the dialog, but the wait
        // loop ends in the same frame, and onSelected is still called.
        return retryscript.StartCoroutine(WaitForSelect(retryscript, delegatefunc));
    }

    static public Coroutine ShowOk(string localizeKey, System.Action<bool> delegatefunc, string okText = null, int resourcePriority = 10000, bool noLocalization = false, string iconPath = "", string iconName = "", bool bHero = false)
    {
        if (messageBoxPrefab == null)
        {
            messageBoxPrefab = Resources.Load<GameObject>("MessagePopup");
        }

        var root = UtilFunctions.GetUIRoot();

        var cardUI = root.GetComponentInChildren<SummonCardScript>();
        if (cardUI != null)
        {
            root = cardUI.UiPanel;
        }

        var eleven = GameObject.FindObjectOfType<ElevenSummonScript>();
        if (eleven != null)
        {
            root = eleven.UiPanel;

            eleven.HideCards();
        }

        var critical = Object.FindObjectOfType<CriticalSummonScript>();
        if (critical != null)
        {
            root = critical.UiPanel;
        }

        var go = Instantiate(messageBoxPrefab) as GameObject;
        go.transform.parent = root.transform;
        go.transform.localPosition = messageBoxPrefab.transform.localPosition;
        go.transform.localScale = messageBoxPrefab.transform.localScale;

        if (cardUI != null || eleven != null || critical != null)
        {
            go.layer = root.layer;
        }

        go.GetComponent<UIPanel>().depth = resourcePriority;

        var retryscript = go.GetComponent<MessageBox>();

        retryscript.SetMessage(localizeKey, okText, null, noLocalization, iconPath, iconName, bHero);

        // OK mode hides the retry button and leaves only quitButton, so ShowOk always reports
        // false.
        retryscript.SetQuitMode();
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_PopUpOn, Vector3.zero);
        return retryscript.StartCoroutine(WaitForSelect(retryscript, delegatefunc));
    }

    static public Coroutine ShowYesNoWithTimer(string localizeKey, System.Action<bool> onSelected, float waitSeconds, string noText = null, string yesText = null, bool bNoLocalization = false, string iconPath = "", string iconName = "", bool bHero = false, int depth = 10000)
    {
        if (messageBoxPrefab == null)
        {
            messageBoxPrefab = Resources.Load<GameObject>("MessagePopup");
        }

        var root = UtilFunctions.GetUIRoot();

        var cardUI = root.GetComponentInChildren<SummonCardScript>();
        if (cardUI != null)
        {
            root = cardUI.UiPanel;
        }

        var eleven = GameObject.FindObjectOfType<ElevenSummonScript>();
        if (eleven != null)
        {
            root = eleven.UiPanel;

            eleven.HideCards();
        }

        var critical = Object.FindObjectOfType<CriticalSummonScript>();
        if (critical != null)
        {
            root = critical.UiPanel;
        }

        var go = Instantiate(messageBoxPrefab) as GameObject;
        go.transform.parent = root.transform;
        go.transform.localPosition = messageBoxPrefab.transform.localPosition;
        go.transform.localScale = messageBoxPrefab.transform.localScale;

        if (cardUI != null || eleven != null || critical != null)
        {
            go.layer = root.layer;
        }

        go.GetComponent<UIPanel>().depth = depth;

        var retryscript = go.GetComponent<MessageBox>();

        retryscript.SetMessage(localizeKey, noText, yesText, bNoLocalization, iconPath, iconName, bHero);
        
        UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_PopUpOn, Vector3.zero);
        return retryscript.StartCoroutine(WaitForSelectOrTimerExpired(retryscript, onSelected, waitSeconds));
    }

    static IEnumerator WaitForSelect(MessageBox comp, System.Action<bool> onSelected)
    {
        waitCount++;

        bool isOk = false;
        bool bSelected = false;

        comp.SetSelectAction((bool bOk) =>
        {
            isOk = bOk;
            bSelected = true;
        });

         while (!bSelected)
         {
             yield return null;
         }

        waitCount--;

        // The sound keys are reversed in relation to the result: true plays the cancel sound and
        // false plays the OK sound.
        if (isOk)
        {
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_CancelBtTouch, Vector3.zero);
        }
        else
        {
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_OkBtTouch, Vector3.zero);
        }

        var ElevenSummonScript = GameObject.FindObjectOfType<ElevenSummonScript>();

        if (ElevenSummonScript != null)
        {
            ElevenSummonScript.UnhideCards();
        }

        onSelected(isOk);
    }

    static IEnumerator WaitForSelectOrTimerExpired(MessageBox comp, System.Action<bool> onSelected, float waitSeconds)
    {
        waitCount++;

        bool isOk = false;
        bool bSelected = false;

        comp.SetSelectAction((bool bOk) =>
        {
            isOk = bOk;
            bSelected = true;
        });

        while (!bSelected)
        {
            yield return null;

            // When the timer runs out the dialog is closed as if quit was chosen, which reports
            // false. The countdown starts after the first frame yielded.
            if (waitSeconds <= 0.0f)
            {
                comp.OnQuit();
            }
            else
            {
                waitSeconds -= Time.deltaTime;
            }
        }

        waitCount--;

        if (isOk)
        {
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_CancelBtTouch, Vector3.zero);
        }
        else
        {
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_OkBtTouch, Vector3.zero);
        }

        var ElevenSummonScript = GameObject.FindObjectOfType<ElevenSummonScript>();

        if (ElevenSummonScript != null)
        {
            ElevenSummonScript.UnhideCards();
        }

        onSelected(isOk);
    }

    public void SetMessage(string messageKey, string noText = null, string yesText = null, bool bNoLocalization = false, string icon_path = "", string icon_name = "", bool bHero = false)
    {
		GameObject obj = messageLabel;

		// A non-empty icon path switches to icon mode, where the message goes to iconModeMessage.
		// The texture is requested now and assigned each frame in Update once it has loaded.
		if (!string.IsNullOrEmpty(icon_path))
		{
			messageLabel.SetActive(false);
			iconModeObject.SetActive(true);
			obj = iconModeMessage;

            this.icon_path = icon_path;
			iconModeIconName.text = icon_name;

            LoadFaceIcons canvas = UtilFunctions.GetTextureLoader();
            if (bHero)
            {
                canvas.RequestHeroFace(icon_path);
            }
            else
            {
                canvas.RequestIcon(icon_path);
            }

            this.bHero = bHero;
		}
		else
		{
			messageLabel.SetActive(true);
			iconModeObject.SetActive(false);
		}

        // A key with no localization entry is treated as literal text, and that text goes through
        // ConvertPostposition before display.
        if(!Localization.Exists(messageKey))
        {
            bNoLocalization = true;

            messageKey = KoreanConvertUtil.ConvertPostposition(messageKey);
        }

        if (!bNoLocalization)
        {
			UILocalize local = obj.GetComponent<UILocalize>();
            local.enabled = true;

			local.value = messageKey;

			local.SendMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);

        }
        else
        {
			UILocalize local = obj.GetComponent<UILocalize>();
            local.enabled = false;

			UILabel label = obj.GetComponent<UILabel>();
            label.text = messageKey;
        }

        // Null or empty button texts keep the prefab's default labels. The UILocalize component
        // may be on the button or on one of its children.
        if (!string.IsNullOrEmpty(noText))
        {
            UILocalize retryloacl = quitButton.GetComponent<UILocalize>();

            if (retryloacl == null)
                retryloacl = quitButton.GetComponentInChildren<UILocalize>();

            retryloacl.value = noText;
            retryloacl.SendMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
        }

        if (!string.IsNullOrEmpty(yesText))
        {
            UILocalize retryloacl = retryButton.GetComponent<UILocalize>();

            if (retryloacl == null)
                retryloacl = retryButton.GetComponentInChildren<UILocalize>();

            retryloacl.value = yesText;
            retryloacl.SendMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void SetSelectAction(System.Action<bool> doRetry)
    {
        retryAction = doRetry;
    }

    public void SetQuitMode()
    {
        retryButton.SetActive(false);
        quitButton.SetActive(true);
    }

    /// <summary>
    /// SetSelectAction must have been called first; the Show methods ensure this before any button
    /// can be pressed.
    /// </summary>
    public void OnRetry()
    {
        retryAction(true);
        Destroy(gameObject);
    }

    public void OnQuit()
    {
        retryAction(false);
        Destroy(gameObject);
    }

	void Update()
	{
		if(iconModeObject != null && iconModeObject.activeSelf)
		{
            LoadFaceIcons canvas = UtilFunctions.GetTextureLoader();

            Texture t = null;
            // The loader lookup must match the kind of request made in SetMessage: icon or hero
            // face.
            if (!bHero)
            {
                t = canvas.GetIcon(icon_path);
            }
            else
            {
                t = canvas.GetFace(icon_path);
            }

			icon.mainTexture = t;
		}
	}
}
