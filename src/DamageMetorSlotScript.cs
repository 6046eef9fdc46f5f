/*
 * Draws one row of the combat meter: a colored bar plus a label for one member's figures or for
 * the total. Either Initialize overload hides all property sprites, shows the one matching the
 * property type and makes it the slider's foreground, then writes the numbered name and sets
 * bInit. DamageMetorScript then writes Damage, DPS, Heal and HPS on each pass and calls DataUpdate
 * to show them with a percentage. The total row instead passes its sums to the three-argument
 * DataUpdate.
 */
using UnityEngine;
using CSDataLibrary;

public class DamageMetorSlotScript : MonoBehaviour
{
    public PROPERTY_TYPE Herotype;
    public UISlider Slider;
    public UILabel NameLabel;
    public UILabel CountLabel;
    public UISprite GraySprite;
    public UISprite BlackSprite;
    public UISprite LightSprite;
    public UISprite RedSpirte;
    public UISprite BlueSpirte;
    public UISprite GreenSpirte;

    /// <summary>
    /// Member keys copied in Initialize; DamageMetorScript reads them to look up this row's report
    /// figures.
    /// </summary>
    public DamageMetorScript.DamagemetorInfo DamageInfo;
    /// <summary>
    /// Read by DamageMetorScript to skip rows that were never assigned a member.
    /// </summary>
    public bool bInit = false;
    /// <summary>
    /// Written by DamageMetorScript on each update pass before DataUpdate shows them; Heal and HPS
    /// are written only in heal mode.
    /// </summary>
    public int Damage;
    public int DPS;
    public int Heal;
    public int HPS;
    public void Initialize(int Number, DamageMetorScript.DamagemetorInfo Info)
    {
        GraySprite.gameObject.SetActive(false);
        BlackSprite.gameObject.SetActive(false);
        RedSpirte.gameObject.SetActive(false);
        LightSprite.gameObject.SetActive(false);
        RedSpirte.gameObject.SetActive(false);
        BlueSpirte.gameObject.SetActive(false);
        GreenSpirte.gameObject.SetActive(false);

        DamageInfo = Info;
        // A property with no case here shows no bar sprite and leaves the slider's foreground as
        // it was.
        switch (DamageInfo.HeorType)
        {
            case (PROPERTY_TYPE.None):
                {
                    GraySprite.gameObject.SetActive(true);
                    Slider.foregroundWidget = GraySprite;
                    break;
                }
            case (PROPERTY_TYPE.Dark):
                {
                    BlackSprite.gameObject.SetActive(true);
                    Slider.foregroundWidget = BlackSprite;
                    break;
                }
            case (PROPERTY_TYPE.Fire):
                {
                    RedSpirte.gameObject.SetActive(true);
                    Slider.foregroundWidget = RedSpirte;
                    break;
                }
            case (PROPERTY_TYPE.Forest):
                {
                    GreenSpirte.gameObject.SetActive(true);
                    Slider.foregroundWidget = GreenSpirte;
                    break;
                }
            case (PROPERTY_TYPE.Light):
                {
                    LightSprite.gameObject.SetActive(true);
                    Slider.foregroundWidget = LightSprite;
                    break;
                }
            case (PROPERTY_TYPE.Water):
                {
                    BlueSpirte.gameObject.SetActive(true);
                    Slider.foregroundWidget = BlueSpirte;
                    break;
                }
        }
        // The stored name is used as a localization key, so the label reads, for example, "2. "
        // followed by the translated hero name.
        NameLabel.text = Number + ". " + Localization.Get(DamageInfo.name);
        bInit = true;
    }

    public void Initialize(int Number, PROPERTY_TYPE type, string name)
    {
        GraySprite.gameObject.SetActive(false);
        BlackSprite.gameObject.SetActive(false);
        RedSpirte.gameObject.SetActive(false);
        LightSprite.gameObject.SetActive(false);
        RedSpirte.gameObject.SetActive(false);
        BlueSpirte.gameObject.SetActive(false);
        GreenSpirte.gameObject.SetActive(false);
        // Same property-to-sprite mapping as the other overload, but the type is passed in
        // directly.
        switch (type)
        {
            case (PROPERTY_TYPE.None):
                {
                    GraySprite.gameObject.SetActive(true);
                    Slider.foregroundWidget = GraySprite;
                    break;
                }
            case (PROPERTY_TYPE.Dark):
                {
                    BlackSprite.gameObject.SetActive(true);
                    Slider.foregroundWidget = BlackSprite;
                    break;
                }
            case (PROPERTY_TYPE.Fire):
                {
                    RedSpirte.gameObject.SetActive(true);
                    Slider.foregroundWidget = RedSpirte;
                    break;
                }
            case (PROPERTY_TYPE.Forest):
                {
                    GreenSpirte.gameObject.SetActive(true);
                    Slider.foregroundWidget = GreenSpirte;
                    break;
                }
            case (PROPERTY_TYPE.Light):
                {
                    LightSprite.gameObject.SetActive(true);
                    Slider.foregroundWidget = LightSprite;
                    break;
                }
            case (PROPERTY_TYPE.Water):
                {
                    BlueSpirte.gameObject.SetActive(true);
                    Slider.foregroundWidget = BlueSpirte;
                    break;
                }
        }
        // The name is shown as given, without localization.
        NameLabel.text = Number + ". " + name;
        bInit = true;
    }

    /// <summary>
    /// Shows the stored damage fields when bDamageMode is true and the heal fields otherwise; the
    /// percentage is truncated in the text and scaled to 0..1 for the bar, so 37.8 reads "37%" with
    /// the bar at 0.378.
    /// </summary>
    public void DataUpdate(float Persent, bool bDamageMode = true)
    {
        if (bDamageMode)
        {
            CountLabel.text = string.Format("{0} ({1}, {2}%)", Damage, DPS, (int)(Persent));
            Slider.value = Persent * 0.01f;
        }
        else
        {
            CountLabel.text = string.Format("{0} ({1}, {2}%)", Heal, HPS, (int)(Persent));
            Slider.value = Persent * 0.01f;
        }
           
    }

    /// <summary>
    /// Used for the total row, whose figures are passed in rather than stored in the fields.
    /// </summary>
    public void DataUpdate(int Total,int PS, float Persent)
    {
        CountLabel.text = string.Format("{0} ({1}, {2}%)", Total, PS, (int)(Persent));
        Slider.value = Persent * 0.01f;
    }
}
