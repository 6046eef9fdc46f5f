/*
 * Describes one piece of equipment. It has a grade, a type and a main stat, plus four option
 * stats, each with a level, a value and a secondary _01 level and value. It also records the set,
 * the equipped character, the lock and the grind count. Prices and experience are read from the
 * game data table by level, star rate and grade on every access. Display strings come from
 * localization keys and table formatters, and a stat of NONE yields an empty string. Grinding is
 * possible only at the fixed max level of 10, and it counts as maxed at three grinds.
 */
using UnityEngine;
using CSDataLibrary;
using System;

public class NewItemInformation : BaseInformation
{
	public ITEM_GRADE grade;
	
	public ITEM_TYPE itemType;
	
	public ITEM_STAT main_stat;
	public int main_level = 1;
	public int main_value;
	
	public ITEM_STAT opt1_stat;
	public int opt1_level = 1;
	public int opt1_value;
	public int opt1_level_01;
	public int opt1_value_01;
	
	public ITEM_STAT opt2_stat;
	public int opt2_level = 1;	
	public int opt2_value;
	public int opt2_level_01;
	public int opt2_value_01;
	
	public ITEM_STAT opt3_stat;
	public int opt3_level = 1;	
	public int opt3_value;
	public int opt3_level_01;
	public int opt3_value_01;
	
	public ITEM_STAT opt4_stat;
	public int opt4_level = 1;
	public int opt4_value;
	public int opt4_level_01;
	public int opt4_value_01;

	public ITEM_SET set_type;

	public long equip_char_id;
	
	public bool is_lock;
	
	/// <summary>
	/// The number of grinds applied. It is shown in ITEM_NAME and checked by IsMaxGrinding.
	/// </summary>
	public int GrinderCount;

	/// <summary>
	/// Comma-separated dump of grade, type and each stat and value; levels and the _01 fields are
	/// left out.
	/// </summary>
	public string STR
	{
		get
		{
			string ret = string.Empty;
			ret += "grade:" + grade.ToString() + ",";
			ret += "itemType:" + itemType.ToString() + ",";
			ret += "main_stat:" + main_stat.ToString() + ",";
			ret += "main_value:" + main_value.ToString() + ",";
			ret += "opt1_stat:" + opt1_stat.ToString() + ",";
			ret += "opt1_value:" + opt1_value.ToString() + ",";
			ret += "opt2_stat:" + opt2_stat.ToString() + ",";
			ret += "opt2_value:" + opt2_value.ToString() + ",";
			ret += "opt3_stat:" + opt3_stat.ToString() + ",";
			ret += "opt3_value:" + opt3_value.ToString() + ",";
			ret += "opt4_stat:" + opt4_stat.ToString() + ",";
			ret += "opt4_value:" + opt4_value.ToString();
			
			return ret;
		}
	}
	
	public string ICON_PATH
	{
		get
		{
			string itemString = string.Empty;
			// Types other than the six listed, NONE included, leave itemString empty, so the path
			// goes straight to the star digits.
			switch (itemType)
			{
				case ITEM_TYPE.SWORD:
					itemString = "Sword";
					break;
				case ITEM_TYPE.PLATE:
					itemString = "Plate";
					break;
				case ITEM_TYPE.ROBE:
					itemString = "Robe";
					break;
				case ITEM_TYPE.EARRING:
					itemString = "Orb";
					break;
				case ITEM_TYPE.NECKLACE:
					itemString = "Necklace";
					break;
				case ITEM_TYPE.RING:
					itemString = "Ring";
					break;
			}
			// Both numbers are zero-padded to two digits. For example, a SWORD with star_rate 3
			// and grade value 2 gives "ItemNew/Sword03_02".
			string starRateString = string.Format("{0:D2}", star_rate);
			string gradeString = string.Format("{0:D2}", ((int)grade));

			return "ItemNew/" + itemString + starRateString + "_" + gradeString;
		}
	}
	/// <summary>
	/// Returns main_value widened to float; the getters below do the same for each option field.
	/// </summary>
	public float MAIN_VALUE
	{
		get
		{
			return main_value;
		}
	}
	
	public float OPT1_VALUE
	{
		get
		{
			return opt1_value;
		}
	}
	
	public float OPT2_VALUE
	{
		get
		{
			return opt2_value;
		}
	}
	
	public float OPT3_VALUE
	{
		get
		{
			return opt3_value;
		}
	}
	
	public float OPT4_VALUE
	{
		get
		{
			return opt4_value;
		}
	}
	
	public float OPT1_VALUE_01
	{
		get
		{
			return opt1_value_01;
		}
	}
	
	public float OPT2_VALUE_01
	{
		get
		{
			return opt2_value_01;
		}
	}
	
	public float OPT3_VALUE_01
	{
		get
		{
			return opt3_value_01;
		}
	}
	
	public float OPT4_VALUE_01
	{
		get
		{
			return opt4_value_01;
		}
	}
	
	public override int LEVEL
	{
		get
		{
			return level;
		}
	}
	
	public override int FUSION_EXP
	{
		get
		{
			// Each table-backed getter repeats the lookup by level, star_rate and grade, so
			// changing any of the three changes the value read.
			return GameDataTable.Instance().GetItemLevelInfo(level, star_rate, grade).FusionEXP;
		}	
	}
	
	public int SELL_PRICE
	{
		get
		{
			return GameDataTable.Instance().GetItemLevelInfo(level, star_rate, grade).SellGold;
		}	
	}
	
	public int UNEQUIP_PRICE
	{
		get
		{
			return GameDataTable.Instance().GetItemLevelInfo(level, star_rate, grade).LiftGold;
		}	
	}
	
	public int BUILD_PRICE
	{
		get
		{
			return GameDataTable.Instance().GetItemLevelInfo(level, star_rate, grade).BuildGold;
		}	
	}
	
	public int BUY_PRICE
	{
		get
		{
			// Reads BuildGold, the same column BUILD_PRICE reads, so the two return equal values.
			return GameDataTable.Instance().GetItemLevelInfo(level, star_rate, grade).BuildGold;
		}	
	}
	
	public override int MAX_EXP
	{
		get
		{
			return GameDataTable.Instance().GetItemLevelInfo(level, star_rate, grade).NextEXP;
		}	
	}
	
	public override int MAX_LEVEL
	{
		get
		{
			// A fixed cap, not read from the table. IsPossibleGrinding compares against it.
			return 10;
		}	
	}

	public string ITEM_NAME
	{
		get
		{
			string prefix = Localization.Get("Text_Item_ITEMSET_" + set_type.ToString() );
			string suffix = Localization.Get("Text_Item_ITEMTYPE_" + itemType.ToString() );
			string grade2 = Localization.Get("Text_Item_ITEMGRADE_" + grade.ToString());
			// The suffix is appended only when GrinderCount is not 0. For example, texts A, B and
			// C with 2 grinds give "A B(C) + 2".
			string grinder = string.Format(" + {0}",GrinderCount);

			if( GrinderCount == 0 )
			{
				return prefix + " " + suffix + "(" + grade2 + ")";
			}
			else
			{
				return prefix + " " + suffix + "(" + grade2 + ")" + grinder;
			}


		}
	}

	public string MAIN_VALUE_STR
	{
		get
		{
			// A NONE main stat shows nothing. Otherwise the table formats the value, passing false
			// here and true for the options.
			if( main_stat == ITEM_STAT.NONE )
			{
				return string.Empty;
			}
			
			return GameDataTable.Instance().GetItemValueString2(main_stat, main_value, false);
		}
	}
	
	public string OPT1_VALUE_STR
	{
		get
		{
			if( opt1_stat == ITEM_STAT.NONE )
			{
				return string.Empty;
			}
			
			return GameDataTable.Instance().GetItemValueString2(opt1_stat, opt1_value, true);
		}
	}
	
	public string OPT2_VALUE_STR
	{
		get
		{
			if( opt2_stat == ITEM_STAT.NONE )
			{
				return string.Empty;
			}
			
			return GameDataTable.Instance().GetItemValueString2(opt2_stat, opt2_value, true);
		}
	}
	
	public string OPT3_VALUE_STR
	{
		get
		{
			if( opt3_stat == ITEM_STAT.NONE )
			{
				return string.Empty;
			}
			
			return GameDataTable.Instance().GetItemValueString2(opt3_stat, opt3_value, true);
		}
	}
	
	public string OPT4_VALUE_STR
	{
		get
		{
			if( opt4_stat == ITEM_STAT.NONE )
			{
				return string.Empty;
			}
			
			return GameDataTable.Instance().GetItemValueString2(opt4_stat, opt4_value, true);
		}
	}
	
	public string OPT1_VALUE_01_STR
	{
		get
		{
			// A secondary value of zero shows nothing; any other value shows as "(+n)", so 5 gives
			// "(+5)".
			if( opt1_value_01 == 0 )
			{
				return string.Empty;
			}
		
			return "(+" + opt1_value_01.ToString() + ")";
		}
	}
	
	public string OPT2_VALUE_01_STR
	{
		get
		{
			if( opt2_value_01 == 0 )
			{
				return string.Empty;
			}
		
			return "(+" + opt2_value_01.ToString() + ")";
		}
	}
	
	public string OPT3_VALUE_01_STR
	{
		get
		{
			if( opt3_value_01 == 0 )
			{
				return string.Empty;
			}
			
			return "(+" + opt3_value_01.ToString() + ")";
		}
	}
	
	public string OPT4_VALUE_01_STR
	{
		get
		{
			if( opt4_value_01 == 0 )
			{
				return string.Empty;
			}
			
			return "(+" + opt4_value_01.ToString() + ")";
		}
	}
	
	// 아이템을 장착할 슬롯 인덱스
	public int SLOT_IDX
	{
		get
		{
			// NONE has no slot and throws. Other types map to their enum value minus one, so value
			// 1 goes to slot 0.
			if( itemType == ITEM_TYPE.NONE )
			{
				throw new System.Exception("itemType is none(ID:" + id.ToString() + ")");
			}
			
			return (int)itemType - 1;
		}	
	}

	public bool IsPossibleGrinding
	{
		get
		{
			// True only when LEVEL is exactly MAX_LEVEL, which is 10.
			if( LEVEL == MAX_LEVEL )
			{
				return true;
			}
			return false;
		}
	}

	public bool IsMaxGrinding
	{
		get
		{
			// Three or more grinds count as maxed.
			if( GrinderCount >= 3)
			{
				return true;
			}
			return false;
		}
	}
}
