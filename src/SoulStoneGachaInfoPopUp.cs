using UnityEngine;

/// <summary>
/// Popup listing what a soul stone shop product can give.
/// </summary>
public class SoulStoneGachaInfoPopUp : MonoBehaviour
{
    public UILabel InfoLabel;

    public void Initialize(CProductData.PRODUCT_TYPE productType)
    {
        gameObject.SetActive(true);
        if (InfoLabel != null)
        {
            InfoLabel.text = Localization.Get("Text_ShopProduct_" + productType + "_GachaInfo");
        }
    }

    public void OnCancel()
    {
        gameObject.SetActive(false);
    }
}
