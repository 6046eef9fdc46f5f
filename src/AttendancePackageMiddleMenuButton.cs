/*
 * Fills one attendance-package entry from a CProductData and a purchased flag: a localized name
 * keyed by product id, an icon, and a purchase marker shown only while unpurchased. Clicking opens
 * the package panel for a purchased product; otherwise it starts a coroutine that shows the
 * purchase popup.
 */
using UnityEngine;
using System;

public class AttendancePackageMiddleMenuButton : MonoBehaviour {
    
    public GameObject CanPurchaseObj;
    public UILabel ProductName;
    public UISprite ProductIcon;
    
    CProductData productData;
    bool purchased;
    
	[NonSerialized]
    public PackagePurchasePopupScript.PackagePopupSettings popupInfo;
    
    public void Initialize(CProductData productData, bool purchased)
    {
        this.productData = productData;
        this.purchased = purchased;
        this.ProductName.text = Localization.Get(string.Format("Text_Attendance_{0}_Package", (object)productData.id));
        // A null or empty iconName falls back to a sprite name derived from the product type and
        // the icon's atlas.
        var spriteName = string.IsNullOrEmpty(productData.iconName) ? UtilFunctions.GetRewardSpriteName(productData.productType, this.ProductIcon.atlas.ToString()) : productData.iconName;
		this.ProductIcon.spriteName = spriteName;
        this.ProductIcon.MakePixelPerfect();
        this.CanPurchaseObj.SetActive(!purchased);
    }
    
    public bool IsPurchased
    {
        get { return purchased; }
    }
    
    public void OnButtonClicked()
    {
        if (IsPurchased)
        {
            UtilFunctions.CreateAttendancePackagePopUpPanel(this.productData.productType);
        }
        else
        {
		    // The settings object is created once and reused, and IgnorePopupCheck is set true on
		    // every click either way.
		    if(popupInfo == null)
		    {
			    popupInfo = new PackagePurchasePopupScript.PackagePopupSettings() {
				    AssetName = UtilFunctions.attendancePackagePurchaseAssetName,
			        IgnorePopupCheck = true
			    };
		    }	
		    else
			    popupInfo.IgnorePopupCheck = true;
		
		    StartCoroutine(PackagePurchasePopupScript.CreateAndShowPopup(popupInfo));		
        }
    }
    
}
