/*
 * Drives a hero multi-sell panel. DataInput toggles a hero in or out of SelectHeros, redraws
 * Inventory_doc from that list and shows a price and count the caller has already computed. The
 * sell, exit and hero-slot handlers forward to a WorldInventoryScript, which is looked up among
 * the parents on first use if not set. Clear empties both the list and the inventory view, and
 * Initialize resets the labels and shows the sell button blocker.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class HeroSelectSellScript : MonoBehaviour {

    public UILabel price;
    public UILabel SellCount;
    public WorldInventoryScript heroInventoryScript;

    public GameObject DisableSellBtn;
    public UILabel CurrentHeroLabel;
    public HeroInventoryDoc Inventory_doc;

   protected Stack<CharacterInformation> SelectHeros_n = new Stack<CharacterInformation>();
   protected List<CharacterInformation> SelectHeros = new List<CharacterInformation>();

    public void Initialize() {

        DisableSellBtn.SetActive( true );

        price.text = UtilFunctions.GetMoneyUnit(0);
        SellCount.text = Localization.Format("Text_SelectSell_HeroCount", 0);
        CurrentHeroLabel.text = string.Empty; ;

        // This runs after the first label writes, so price ends as plain "0" rather than the
        // money-unit form.
        Clear();
        price.text = "0";
        SetSellCount(0);

        Inventory_doc.Initialize( SelectHeros.ToArray(), false, false );
    }

    public void Clear() {
        SelectHeros.Clear();
        Inventory_doc.Clear();
    }

    protected void SetSellCount(int count) {
        SellCount.text = Localization.Format("Text_SelectSell_HeroCount", count);
    }

    //Data Input
    public void DataInput(CharacterInformation info, int HerosPrice, int GoodCnt)
    {
        // The blocker depends only on the caller's totals; both zero means there is nothing to
        // sell.
        if (HerosPrice == 0 && GoodCnt == 0) {
            DisableSellBtn.SetActive( true );
        }
        else {
            DisableSellBtn.SetActive( false );
        }

        bool remove_data = false;
        // Choosing a hero already in the list deselects it. Contains and Remove use default
        // equality, which is by reference unless CharacterInformation overrides Equals.
        if(SelectHeros.Contains(info)) {
            remove_data = true;
            SelectHeros.Remove(info);
            Inventory_doc.Initialize( SelectHeros.ToArray(), false, false );
        }
        else {
            SelectHeros.Add(info);
            Inventory_doc.Initialize( SelectHeros.ToArray(), false, false );
        }

        // After a removal the label is cleared instead of naming another hero still selected.
        if(remove_data) {
            CurrentHeroLabel.text = string.Empty;
        }
        else {
            CurrentHeroLabel.text = Localization.Get( info.proto.NAME );
        }

        
        price.text = UtilFunctions.GetMoneyUnit(HerosPrice);
        SetSellCount(GoodCnt);


    }

   
    public void PressSaleBtn()
    {
        // The inventory script is looked up once and cached. If none is found, the press is logged
        // and ignored.
        if(heroInventoryScript == null) {
            heroInventoryScript = GetComponentInParent<WorldInventoryScript>();
            if( null == heroInventoryScript) {
                Debug.LogError("PressSaleBtn : Not Find heroInventoryScript");
                return;
            }
        }

        heroInventoryScript.OnSell();
    }

    public void PressExitBtn()
    {
        if (heroInventoryScript == null) {
            heroInventoryScript = GetComponentInParent<WorldInventoryScript>();
            if (null == heroInventoryScript) {
                Debug.LogError("PressSaleBtn : Not Find heroInventoryScript");
                return;
            }
        }

        // Leaving select-sell mode also drops the current selection.
        heroInventoryScript.OffSelectSell(false);
        Clear();
    }

    public void OnHero( HeroSlot slot) {
        CharacterInformation info = slot.GetCharacterInformation();
        // Slots without a character are ignored.
        if(info != null) {
            if(heroInventoryScript == null) {
                heroInventoryScript = GetComponentInParent<WorldInventoryScript>();
                if( null == heroInventoryScript) {
                    Debug.LogError("OnHero : Not Find heroInventoryScript");
                    return;
                }
            }
            heroInventoryScript.OnHero(slot);
        }
    }
}
