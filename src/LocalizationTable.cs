/*
 * Loads every localization text asset into the Localization system as UTF-8 CSV data and then
 * destroys its own GameObject. Call it once per object.
 */
using UnityEngine;
using CSDataLibrary;
using System.Collections.Generic;

public class LocalizationTable : MonoBehaviour {
	public TextAsset CharacterName;
	public TextAsset SkillDesc;
	public TextAsset StageName;
	public TextAsset Item;
	public TextAsset Rune;
	public TextAsset Etc;
	public TextAsset Scenario;
	public TextAsset Tips;
	public TextAsset Quest;
	public TextAsset ShopProduct;
    public TextAsset Tutor;
	public TextAsset HeroTalkBox;
	public TextAsset Help;
	public TextAsset Transcendence;
	public TextAsset ShopProduct_IOS;

	public void InitializeLocalization()
	{
		var all = new List<string>();
		all.Add(CharacterName.ToString());
		all.Add(SkillDesc.ToString());
		all.Add(StageName.ToString());
		all.Add(Item.ToString());
		all.Add(Rune.ToString());
		all.Add(Etc.ToString());
		all.Add(Scenario.ToString());
		all.Add(Tips.ToString());
        all.Add(Quest.ToString());

		// Exactly one shop product table is loaded: the iOS one when IsIOSDev is set, otherwise
		// the default one.
		if (!AssetBundleManager.Instance().IsIOSDev)
			all.Add(ShopProduct.ToString());
		else
			all.Add(ShopProduct_IOS.ToString());

        all.Add(Tutor.ToString());
		all.Add(HeroTalkBox.ToString());
		all.Add(Help.ToString());
		all.Add(Transcendence.ToString());

		// Each table is converted to UTF-8 bytes and passed to Localization.LoadCSV in the order
		// it was added to the list.
		foreach (string str in all)
		{
			if (str == null) continue;
			byte[] Buffer = System.Text.Encoding.UTF8.GetBytes(str.ToCharArray());
			Localization.LoadCSV(Buffer, true);
		}

		// Destroying the object releases this component and its text asset references after
		// loading.
		Destroy(gameObject);
	}
}
