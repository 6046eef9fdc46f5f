/*
 * Fills a rune-sell panel. With no rune, it hides the slot, shows a prompt to pick one and shows
 * the DisableSellBtn overlay. With a rune, it shows the slot instead. In both cases it sets the
 * title, a grouped price and a localized count.
 */
using UnityEngine;

public class HeroRuneSellScript : MonoBehaviour {
    public RuneSlot RuneSlot;
    public UILabel Price;
    public UILabel SellCount;
    public UILabel RuneEmptyLabel;
    public GameObject DisableSellBtn;
    public UILabel TitleLabel;

    public void Initialize(RuneInformation target, int GoodsPrice, int GoodsCnt) {
        if(null == target) {
            RuneEmptyLabel.gameObject.SetActive(true);
            RuneEmptyLabel.text = Localization.Get( "Text_Rune_SelectRuneToSell" );
            RuneSlot.gameObject.SetActive( false );

        } else {
            RuneEmptyLabel.gameObject.SetActive(false);
            RuneSlot.gameObject.SetActive(true);
            RuneSlot.Initialize(target);
        }

        TitleLabel.text = Localization.Get( "Text_SellRuneTitle" );

        if(RuneEmptyLabel.gameObject.activeSelf) {
            DisableSellBtn.SetActive( true );
        }
        else {
            DisableSellBtn.SetActive( false );
        }

        // N0 groups thousands, and any '.' separator becomes ',', so a culture that writes
        // 1.234.567 still shows 1,234,567.
        Price.text = string.Format("{0:N0}", GoodsPrice).Replace( '.', ',' );
        SellCount.text = Localization.Format("Text_Rune_Sell_Count", GoodsCnt);

    }
}
