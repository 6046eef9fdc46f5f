/*
 * Fills one product slot from a server product entry and the local product table. It sets the
 * name, icon, reward count, remaining stock coloured by how low it is, and a private copy of the
 * product's winner list. The gacha screen's slot pool calls Initialize again on reuse, so each
 * call overwrites every value it sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldGachaSlot : MonoBehaviour {

	public UITexture ProductIcon;
	public UILabel ProductName;
	public UILabel ProductAmount;
	public UILabel RemainProductCount;

	int neneIndex = -1;
	int productSortType = -1;

	List<WorldGachaProductInformation.WinnerData> winnerInfos = null;

	public void Initialize(int gachaId, int neneIndex, WorldGachaProductInformation productInfo)
	{
		var productData = GameDataTable.Instance().GetWorldGachaProductData(gachaId, productInfo.shop_type);

		ProductName.text = Localization.Get(productData.productName);

		var loader = UtilFunctions.GetTextureLoader();

		if (!string.IsNullOrEmpty(productData.productIcon))
		{
			ProductIcon.mainTexture = loader.GetIcon(productData.productIcon);
		}

		ProductAmount.text = string.Format("X{0}", productData.rewardCount);

		RemainProductCount.text = string.Format("{0}", productInfo.count);
		// Stock of 3 or less is red, 4 to 30 is magenta and more is black; for example, 12 shows
		// magenta.
		if (productInfo.count <= 3)
		{
			RemainProductCount.color = Color.red;
		}
		else if (productInfo.count <= 30)
		{
			RemainProductCount.color = Color.magenta;
		}
		else
		{
			RemainProductCount.color = Color.black;
		}

		this.neneIndex = neneIndex;
		productSortType = productData.shopType;

		// A new list is built either way, so later changes to productInfo.list do not reach this
		// slot and winnerInfos is never null.
		winnerInfos = null == productInfo.list ? new List<WorldGachaProductInformation.WinnerData>() : new List<WorldGachaProductInformation.WinnerData>(productInfo.list);
	}

	/// <summary>
	/// Each text is cut to one line with an ellipsis, and the lines are joined with newlines. It
	/// stops at the label's original maxLineCount, and a maxLineCount of 0 means no limit.
	/// </summary>
	void SetMultiLineEllipisText(UILabel label, List<string> texts)
	{
		label.text = string.Empty;

		var originMaxLineCount = label.maxLineCount;

		label.maxLineCount = 1;
		label.overflowEllipsis = true;

		string totalStr = string.Empty;
		int lineCount = 0;
		foreach (var text in texts)
		{
			label.text = text;
			label.ProcessText();

			if (lineCount == 0)
				totalStr = label.processedText;
			else
				totalStr = string.Format("{0}\n{1}", totalStr, label.processedText);

			++lineCount;

			if (originMaxLineCount > 0 && lineCount >= originMaxLineCount)
				break;
		}

		label.maxLineCount = originMaxLineCount;
		label.text = totalStr;
	}
}
