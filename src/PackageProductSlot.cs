/*
 * Shows the price of one package product on its button and sends the buy click to the enclosing
 * purchase popup. The price comes from the first table entry for ProductType. The label is
 * refreshed at Start and again when the popup overwrites ProductType. If no parent popup is
 * assigned, the nearest PackagePurchasePopupScript up the hierarchy is used.
 */
using UnityEngine;

public class PackageProductSlot : MonoBehaviour 
{
	public PackagePurchasePopupScript ParentPopupScript;
	
	public UILabel PriceLabel;
	public CProductData.PRODUCT_TYPE ProductType;
	public string PriceLabelOverwriteText_IOS;
	public string PriceLabelOverwriteText_Android;

	private void Start () 
	{
		SetPriceLabel();
		if (ParentPopupScript == null)
		{
			ParentPopupScript = GetComponentInParent<PackagePurchasePopupScript>();
		}
	}
	
	private void SetPriceLabel()
	{
		CProductData[] info = GameDataTable.Instance().FindProductByProductType(ProductType);
		// When no product matches the type, the label keeps its previous text.
		if (info.Length > 0)
		{
			CProductData productInfo = info[0];
			
			string overwiteText = string.IsNullOrEmpty(PriceLabelOverwriteText_IOS) == false ? PriceLabelOverwriteText_Android : "Text_Common_Package_BuyButtonText_Android";
			// The localized format string receives the Android purchase price converted by
			// GetMoneyUnit as its argument.
			PriceLabel.text = string.Format(Localization.Get(overwiteText), UtilFunctions.GetMoneyUnit(productInfo.moneyBuy_Android));
		}
	}
	
	public void AfterResetProductType()
	{
		SetPriceLabel();
	}
	
	public void OnBuy()
	{
		ParentPopupScript.OnBuy(ProductType);
	}
}
