/*
 * Shows a popup for a completed event mission. Initialize fills the title with the event kind name
 * and sets the message text. MoveTo hides the popup, closes a mail window if one is found under
 * the UI root, and then opens the event by its ID. A static IsDisplaying flag follows the popup's
 * active state through OnEnable and OnDisable.
 */
using UnityEngine;

public class EventCompleteScript : MonoBehaviour
{
    public UILabel TitleLabel;
    public UILabel DescriptionLabel;

    [HideInInspector]
    public EventCompleteInformation EventCompleteInformation;

    /// <summary>
    /// Shared by all instances, so it reflects whichever popup was most recently enabled or
    /// disabled.
    /// </summary>
    public static bool IsDisplaying { get; private set; }

    public void Initialize(EventCompleteInformation eventCompleteInformation)
    {
        EventCompleteInformation = eventCompleteInformation;

        if (TitleLabel)
        {
            TitleLabel.text = string.Format("{0} {1} - ", Localization.Get("Text_EVENT_ETC_MissionComplete_HeadlineMain"), EventUtility.GetEventKindName(EventCompleteInformation.EventKind));
        }
        if (DescriptionLabel)
        {
            DescriptionLabel.text = Localization.Get("Text_EVENT_ETC_MissionComplete_Message");
        }
    }

    void OnEnable()
    {
        IsDisplaying = true;
    }

    void OnDisable()
    {
        IsDisplaying = false;
    }

    public void MoveTo()
    {
        Close();

        MailScript mailScript = UtilFunctions.GetUIRoot().GetComponentInChildren<MailScript>();
        if (mailScript)
        {
            mailScript.OnClose();
        }

        if (EventCompleteInformation != null)
        {
            EventUtility.EventOpen(EventCompleteInformation.EventID, true);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
