/*
 * Shows a popup with an icon, title and description for one reward type. Initialize asks the
 * texture loader for the reward's icon and builds a localization key from the type and value.
 * Update then polls the loader each frame until the icon arrives and stops by clearing the stored
 * path.
 */
using UnityEngine;

using CSDataLibrary;
using LitJson;


public class CommonEtcPopup : MonoBehaviour
{
    public UITexture iconTexture;
    public UILabel title;
    public UILabel content;

    protected string icon_path = string.Empty;

    /// <summary>
    /// The two-argument form passes "0" as value1.
    /// </summary>
    public void Initialize(CSDataLibrary.REWARD_TYPE type, string value0)
    {
        Initialize(type, value0, "0");
    }

    public void Initialize(CSDataLibrary.REWARD_TYPE type, string value0, string value1)
    {        
        icon_path = GameDataTable.Instance().GetRewardIconPath(type, value0, value1);
        LoadFaceIcons iconLoader = UtilFunctions.GetTextureLoader();
        iconLoader.RequestIcon(icon_path);

        // Key prefix: gem types add the type and value0, runes replace it with a rune key, and
        // other types add just the type. Grinders ignore it and use the grinder's name with a
        // fixed description.
        string localize = "TextCommonEtc_";

        bool Grinder = false;
        string TitleGrinder = string.Empty;
        string ContentString = string.Empty;

        switch (type)
        {
            case CSDataLibrary.REWARD_TYPE.GEM_RED: 
            case CSDataLibrary.REWARD_TYPE.GEM_BLUE: 
            case CSDataLibrary.REWARD_TYPE.GEM_GREEN: 
            case CSDataLibrary.REWARD_TYPE.GEM_YELLOW: 
            case CSDataLibrary.REWARD_TYPE.GEM_GRAY: 
            case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
                localize += type + "_" + value0;
                break;
            case CSDataLibrary.REWARD_TYPE.GRINDER:
                Grinder = true;
                // value0 must be a numeric grinder id here, since int.Parse throws on any other
                // text.
                TitleGrinder += GameDataTable.Instance().GrinderName_Id(int.Parse(value0));
                ContentString = Localization.Get("Text_Grinder_PopupMain");
                break;
            case CSDataLibrary.REWARD_TYPE.RUNE:
                localize = string.Format("Text_Rune_{0}", value0);
                break;
            default:
                localize += type;
                break;
        }

        if (title != null)
        {
            if (Grinder)
            {
                title.text = TitleGrinder;
            }
            else
            {
                title.text = Localization.Get(localize);
            }
        }

        if (content != null)
        {
            if (Grinder)
                content.text = ContentString;
            else
                content.text = Localization.Get(localize + "_Content");
        }

        if (iconTexture != null)
        {
            // The old icon is cleared so that no earlier texture shows while the new one loads;
            // the direct Update call sets the icon at once if the loader already has it.
            iconTexture.mainTexture = null;
        }
        Update();
    }

    void Update()
    {
        if (!string.IsNullOrEmpty(icon_path))
        {
            LoadFaceIcons iconLoader = UtilFunctions.GetTextureLoader();
            Texture t = iconLoader.GetIcon(icon_path);
            if (t != null)
            {
                if (iconTexture != null)
                    iconTexture.mainTexture = t;
                // Clearing the path stops further polling once the texture is set.
                icon_path = string.Empty;
            }
        }
    }

    public void OnDestroy()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void OnClose()
    {
        UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_CancelBtTouch);
        // Only hides the popup; it is not destroyed here.
        gameObject.SetActive(false);
    }
}
