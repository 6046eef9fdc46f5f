/*
 * One selector group of the item cheat panel; SortType decides whether it picks an item kind, a
 * set, a grade or a star count. Toggles are matched by their GameObject name against enum names,
 * or against digits for STAR. OnToggle turns the chosen name into the short CheatKeyString that
 * ItemCheatScript collects. Each pick is saved through PlayerPrefsScript under a per-type key and
 * restored by Initialize, which also refreshes the Selected markers.
 */
using UnityEngine;

public class ItemCheatSortScript : MonoBehaviour 
{

	/// <summary>
	/// At the default NONE, Initialize loads nothing and OnToggle sets no key, and BuildCheat does
	/// not use the group.
	/// </summary>
	public enum SORTTYPE
	{
		ITEM,
		SET,
		GRADE,
		STAR,
		NONE,
		
	};
	public SORTTYPE SortType = SORTTYPE.NONE;
	
	public enum SORT_ITEM
	{
		SWORD,
		PLATE,
		ROBE,
		ORB,
		NECKLACE,
		RING,
		NONE,
	};
	public SORT_ITEM ItemKey = SORT_ITEM.NONE;
	
	public enum SORT_SET
	{
		ATK,
		DEF,
		CRIDMG,
		STUN,
		HP,
		CRIRATE,
		IGNOREDEF,
		RECOVERY,
		NONE,
	};
	public SORT_SET SetKey = SORT_SET.NONE;
	
	public enum SORT_GRADE
	{
		NORMAL,
		MAGIC,
		RARE,
		HEROIC,
		LEGNED,
		NONE,
	};
	public SORT_GRADE GradeKey = SORT_GRADE.NONE;
	
	public int Star;
	
	/// <summary>
	/// Markers are shown or hidden by comparing their names with KeyName, so they must carry the
	/// same names as the toggles.
	/// </summary>
	public GameObject[] Selected;
	public UIToggle[] Toggles;
	
	public string KeyName;
	
	public string CheatKeyString;
	
	/// <summary>
	/// Restores only KeyName and the toggle states; CheatKeyString and the enum fields are set by
	/// the Check methods, which run from OnToggle.
	/// </summary>
	public void Initialize()
	{
		switch(SortType)
		{
			case SORTTYPE.ITEM:
				KeyName = PlayerPrefsScript.GetString( "ItemCheatSort_ITEM");
				if( string.IsNullOrEmpty(KeyName))
					KeyName = SORT_ITEM.SWORD.ToString();
				break;
			case SORTTYPE.SET:
				KeyName = PlayerPrefsScript.GetString( "ItemCheatSort_SET");
				if( string.IsNullOrEmpty(KeyName))
					KeyName = SORT_SET.ATK.ToString();
				break;
			case SORTTYPE.GRADE:
				KeyName = PlayerPrefsScript.GetString( "ItemCheatSort_GRADE");
				if( string.IsNullOrEmpty(KeyName))
					KeyName = SORT_GRADE.NORMAL.ToString();
				break;
			case SORTTYPE.STAR:
				KeyName = PlayerPrefsScript.GetString("ItemCheatSort_STAR");
				if( string.IsNullOrEmpty(KeyName))
					KeyName = "1";
				break;
		}
		
		// Only the toggle whose name equals KeyName is switched on; if no name matches, all of
		// them are switched off.
		foreach(UIToggle item in Toggles)
		{
			if(item.name == KeyName)
			{
				item.value = true;
			}
			else
			{
				item.value = false;
			}
		}
		
		UpdateSelected();
	}
	
	protected void UpdateSelected()
	{
		if(Selected.Length == 0)
			return;
		
		foreach(GameObject item in Selected)
		{
			if(item.name == KeyName)
			{
				item.SetActive(true);
			}
			else
			{
				item.SetActive(false);
			}
		}
	}
	
	public void OnToggle(UIToggle toggle)
	{
		// Calls with value false are ignored, so only a toggle that has just been checked updates
		// the key.
		if(toggle.value == true)
		{
			switch(SortType)
			{
				case SORTTYPE.ITEM:
					CheckItem(toggle.name);
					break;
				case SORTTYPE.SET:
					CheckSet(toggle.name);
					break;
				case SORTTYPE.GRADE:
					CheckGrade(toggle.name);
					break;
				case SORTTYPE.STAR:
					// STAR toggle names must be integers; int.Parse throws on anything else.
					CheckStar(int.Parse(toggle.name));
					break;
			}
			UpdateSelected();
		}
	}

	protected void CheckItem(string key)
	{
		// The strings sent differ from the enum names for some kinds (ORB sends "EAR", NECKLACE
		// sends "NECK"); an unknown name clears the key, which stops BuildCheat.
		if(key == SORT_ITEM.SWORD.ToString())
		{
			ItemKey = SORT_ITEM.SWORD;
			CheatKeyString = "SWORD";	
		}
		else if(key ==SORT_ITEM.PLATE.ToString())
		{
			ItemKey = SORT_ITEM.PLATE;
			CheatKeyString = "PLATE";
		}
		else if(key == SORT_ITEM.ROBE.ToString())
		{
			ItemKey = SORT_ITEM.ROBE;
			CheatKeyString = "ROBE";
		}
		else if(key == SORT_ITEM.ORB.ToString())
		{
			ItemKey = SORT_ITEM.ORB;
			CheatKeyString = "EAR";
		}
		else if(key == SORT_ITEM.NECKLACE.ToString())
		{
			ItemKey = SORT_ITEM.NECKLACE;
			CheatKeyString = "NECK";
		}
		else if(key == SORT_ITEM.RING.ToString())
		{
			ItemKey = SORT_ITEM.RING;
			CheatKeyString = "RING";
		}
		else
		{
			ItemKey = SORT_ITEM.NONE;
			CheatKeyString = string.Empty;
		}
		// The raw name is saved even when nothing matched, so Initialize brings it back next time.
		KeyName = key;
		PlayerPrefsScript.SetString("ItemCheatSort_ITEM", KeyName);
	}
	
	protected void CheckSet(string key)
	{
		if(key == SORT_SET.ATK.ToString())
		{
			SetKey = SORT_SET.ATK;
			// Codes can repeat across types ("H" is HP here and HEROIC for grades); the slot
			// position in BuildCheat's array tells them apart.
			CheatKeyString = "A";
		}
		else if(key == SORT_SET.HP.ToString())
		{
			SetKey = SORT_SET.HP;
			CheatKeyString = "H";
		}
		else if(key == SORT_SET.RECOVERY.ToString())
		{
			SetKey = SORT_SET.RECOVERY;
			CheatKeyString = "REC";
		}
		else if(key == SORT_SET.IGNOREDEF.ToString())
		{
			SetKey = SORT_SET.IGNOREDEF;
			CheatKeyString = "IG";
		}
		else if(key == SORT_SET.STUN.ToString())
		{
			SetKey = SORT_SET.STUN;
			CheatKeyString = "ST";
		}
		else if(key == SORT_SET.DEF.ToString())
		{
			SetKey = SORT_SET.DEF;
			CheatKeyString = "D";
		}
		else if(key == SORT_SET.CRIDMG.ToString())
		{
			SetKey = SORT_SET.CRIDMG;
			CheatKeyString = "CD";
		}
		else if(key == SORT_SET.CRIRATE.ToString())
		{
			SetKey = SORT_SET.CRIRATE;
			CheatKeyString = "CR";
		}
		else
		{
			SetKey = SORT_SET.NONE;
			CheatKeyString = string.Empty;
		}
		
		KeyName = key;
		PlayerPrefsScript.SetString("ItemCheatSort_SET", KeyName);
	}
	
	protected void CheckGrade(string key)
	{
		if(key == SORT_GRADE.NORMAL.ToString())
		{
			GradeKey = SORT_GRADE.NORMAL;
			CheatKeyString = "N";
		}
		else if(key == SORT_GRADE.MAGIC.ToString())
		{
			GradeKey = SORT_GRADE.MAGIC;
			CheatKeyString = "M";
		}
		else if(key == SORT_GRADE.RARE.ToString())
		{
			GradeKey = SORT_GRADE.RARE;
			CheatKeyString = "R";
		}
		else if(key == SORT_GRADE.HEROIC.ToString())
		{
			GradeKey = SORT_GRADE.HEROIC;
			CheatKeyString = "H";
		}
		else if(key == SORT_GRADE.LEGNED.ToString())
		{
			GradeKey = SORT_GRADE.LEGNED;
			CheatKeyString = "l";
		}
		else
		{
			GradeKey = SORT_GRADE.NONE;
			CheatKeyString = string.Empty;
		}
		
		KeyName = key;
		PlayerPrefsScript.SetString("ItemCheatSort_GRADE", KeyName);
	}
	
	/// <summary>
	/// Values above 6 give an empty key and Star 0, while 0 and negatives pass through; e.g. toggle
	/// "3" gives "3", and toggle "7" gives "".
	/// </summary>
	protected void CheckStar(int key)
	{
		if(key > 6)
		{
			Star = 0;
			CheatKeyString = string.Empty;
		}
		else
		{
			Star = key;
			CheatKeyString = key.ToString();
		}
		KeyName = key.ToString();
		
		PlayerPrefsScript.SetString("ItemCheatSort_STAR", KeyName);
	}
}
