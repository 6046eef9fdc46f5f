/*
 * Builds a cheat request for a development build from the picks of its ItemCheatSortScript groups
 * and an item level, sends it through UserDataManager, and reloads the items. Initalize destroys
 * the panel outside devMode. OpenButton shows the panel and restores each group's saved pick.
 * BuildCheat gathers the four keys and starts CheatProcess.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ItemCheatScript : MonoBehaviour
{
	public GameObject MainObject;
	public GameObject OpenBtn;

	public ItemCheatSortScript[] ItemSortScripts;
	public HeroEquipmentScript heroequipmentScript;
	public UILabel	itemlevelLabel;

	public int	currentItemLevel;
	
	public void Initalize()
	{
		if( AssetBundleManager.Instance().devMode == false)
		{
			gameObject.SetActive( false);
			Destroy( gameObject);
			return;
		}
		
		if(OpenBtn)
			OpenBtn.SetActive(true);
		
		if(MainObject)
			MainObject.SetActive(false);	
	
		currentItemLevel = 1;
		itemlevelLabel.text = "LV. " + 1;
	}
	
	public void OpenButton()
	{
		if(MainObject)
			MainObject.SetActive(true);
		
		if(ItemSortScripts.Length > 0)
		{
			foreach(ItemCheatSortScript item in ItemSortScripts)
			{
				item.Initialize();
			}
		}
	}

	public void ExitButton()
	{
		if(MainObject)
			MainObject.SetActive(false);

		if(heroequipmentScript)
		{
			heroequipmentScript.AccessRefreshItem();
		}
	}
	
	public void BuildCheat(GameObject btn)
    {
		if(ItemSortScripts.Length == 0)
		{
			Debug.LogError("ItemSortScript Null");
			return;
		}
		
		// Fixed slot order is set, item, grade, star, which is the order TestSetup receives them;
		// if two groups share a type, the later one overwrites the earlier.
		string[] cheatKey = new string[]{ string.Empty, string.Empty, string.Empty, string.Empty};
		
		foreach(ItemCheatSortScript item in ItemSortScripts)
		{
			switch(item.SortType)
			{
			case ItemCheatSortScript.SORTTYPE.SET:
				cheatKey[0] = item.CheatKeyString;
				break;
			case ItemCheatSortScript.SORTTYPE.ITEM:
				cheatKey[1] = item.CheatKeyString;
				break;
			case ItemCheatSortScript.SORTTYPE.GRADE:
				cheatKey[2] = item.CheatKeyString;
				break;
			case ItemCheatSortScript.SORTTYPE.STAR:
				cheatKey[3] = item.CheatKeyString;
				break;
			}
		}
		
		// A type with no group, or a group whose CheatKeyString is empty, stops the build before
		// any request is sent.
		foreach(string str in cheatKey)
		{
			if(string.IsNullOrEmpty(str))
			{
				Debug.LogError("Cheat Key Null Or Empty!!");
				return;
			}
		}

        // The level goes into the cheat name; e.g. level 3 gives "itembuild3".
        StartCoroutine(CheatProcess("itembuild" + currentItemLevel.ToString(), cheatKey));
    }

    public void OnLevelButton()
    {
        currentItemLevel++;

        // Cycles through 1 to 10; pressing at 10 wraps back to 1.
        if (currentItemLevel > 10)
            currentItemLevel = 1;

        itemlevelLabel.text = "LV. " + currentItemLevel;
	}

    IEnumerator CheatProcess(string cheat, string[] cheatKey)
    {
        // A loading indicator stays up until the items have been fetched again, then SendMessage
        // removes it.
        var progress = UtilFunctions.GetLoadingProgress(0);

        // The result callback is empty, so GetItems runs whatever TestSetup reports.
        yield return StartCoroutine(UserDataManager.Instance().TestSetup(cheat, cheatKey[0], cheatKey[1], cheatKey[2], cheatKey[3], result =>
        {
        }));

        yield return StartCoroutine(UserDataManager.Instance().GetItems());

        progress.SendMessage("SetDestroy");

        yield return MessageBox.ShowOk("Cheatting! Go to lobby or retry login!!!", result =>
        {
        }, null);
    }
}
