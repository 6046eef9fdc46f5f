/*
 * Describes one rune: grade, type, a main stat and four option stats, with the equipped character,
 * lock and slot. Prices and experience are read from the game data table by grade and level on
 * every access. Names are localization keys built from the type and grade, and option strings are
 * empty when the stat is NONE. Rune0 uses a shared icon while other types build a path from type
 * and grade. The level cap is fixed at 3.
 */
using UnityEngine;
using CSDataLibrary;

public class RuneInformation : BaseInformation
{
	public RUNE_GRADE grade;
	
	public RUNE_TYPE itemType;
	
	public RUNE_STAT main_stat;
	public int main_value;
	
	public RUNE_STAT opt1_stat;
	public int opt1_value;
	
	public RUNE_STAT opt2_stat;
	public int opt2_value;
	
	public RUNE_STAT opt3_stat;
	public int opt3_value;
	
	public RUNE_STAT opt4_stat;
	public int opt4_value;
	
	public long equip_char_id;
	
	public bool is_lock;
	
	/// <summary>
	/// Defaults to -1, which lies outside any zero-based slot index.
	/// </summary>
	public int equip_slot = -1;
	
	public bool IS_SPECIAL_RUNE
	{
		get
		{
			// Rune1, Rune2, Rune3 and Rune11 are not special. Every other type, Rune0 included, is
			// special.
			switch(itemType)
			{
				case RUNE_TYPE.Rune1:
				case RUNE_TYPE.Rune2:
				case RUNE_TYPE.Rune3:
				case RUNE_TYPE.Rune11:
					return false;
			}
			
			return true;
		}
	}
	
	/// <summary>
	/// Comma-separated dump of grade, type and the stats, without level or equip data.
	/// </summary>
	public string STR
	{
		get
		{
			string ret = string.Empty;
			ret += "grade:" + grade.ToString() + ",";
			ret += "type:" + itemType.ToString() + ",";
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
			// Rune0 returns the shared typical path. Other types give a path like "Rune/Rune2_G"
			// for Rune2 at a grade named G.
			if( itemType == RUNE_TYPE.Rune0 )
			{
				return TYPICAL_ICON_PATH;
			}
			else
			{
				return string.Format("Rune/{0}_{1}", itemType.ToString(), grade.ToString() );			
			}
		}
	}
	
	public string TYPE_ICON_PATH
	{
		get
		{
			// Uses the numeric enum value, so a type with value 4 gives "hero_rune_img4".
			return string.Format("hero_rune_img{0}", (int)itemType);
		} 
	}
	
	public static string TYPICAL_ICON_PATH
	{
		get
		{
			return "RUNE/TYPICAL_RUNE";
		}  
	}
	
	public static string SPECIAL_ICON_PATH
	{
		get
		{
			return "RUNE/SPECIAL_RUNE";
		}  
	}
	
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
			// Table getters look up the row by grade and then level on every read, the reverse of
			// the item lookup's argument order.
			return GameDataTable.Instance().GetRuneLevelInfo(grade, level).FusionEXP;
		}	
	}
	
	public override int MAX_EXP
	{
		get
		{
			return GameDataTable.Instance().GetRuneLevelInfo(grade, level).NextEXP;
		}	
	}
	
	public override int MAX_LEVEL
	{
		get
		{
			// A fixed cap, not read from the table.
			return 3;
		}	
	}
	
	public int SELL_PRICE
	{
		get
		{
			return GameDataTable.Instance().GetRuneLevelInfo(grade, level).SellGold;
		}	
	}
	
	public int UNEQUIP_PRICE
	{
		get
		{
			// Removing a rune is priced from LiftSoulCoin, while items read LiftGold.
			return GameDataTable.Instance().GetRuneLevelInfo(grade, level).LiftSoulCoin;
		}	
	}
	
	public int BUILD_PRICE
	{
		get
		{
			return GameDataTable.Instance().GetRuneLevelInfo(grade, level).BuildGold;
		}	
	}
	
	public int RANDOM_PROMOTE_PRICE
	{
		get
		{
			// Random promotion reads PromotionGold, and fixed promotion below reads
			// PromotionSoulCoin.
			return GameDataTable.Instance().GetRuneLevelInfo(grade, level).PromotionGold;
		}	
	}
	
	public int FIXED_PROMOTE_PRICE
	{
		get
		{
			return GameDataTable.Instance().GetRuneLevelInfo(grade, level).PromotionSoulCoin;
		}	
	}
	
	
	public string RUNE_NAME
	{
		get
		{
			// Joins the type name and grade name with no space, so N and G give "N(G)", unlike the
			// spaced item names.
			return Localization.Get("Text_Rune_" + itemType.ToString()) + "(" + Localization.Get("Text_Rune_RUNEGRADE_" + grade.ToString()) + ")";
		}
	}
	
	public string RUNE_TYPE_NAME
	{
		get
		{
			return Localization.Get("Text_Rune_" + itemType.ToString());
		}
	}
	
	public string RUNE_TYPE_DESC
	{
		get
		{
			return Localization.Get("Text_Rune_RUNEDESC_" + itemType.ToString());
		}
	}
	
	public string MAIN_VALUE_STR
	{
		get
		{
			if( main_stat == RUNE_STAT.NONE )
			{
				return string.Empty;
			}
			
			// The main stat passes false and the options pass true, as in the item stat strings.
			return GameDataTable.Instance().GetRuneValueString(main_stat, main_value, false);
		}
	}
	
	public string OPT1_VALUE_STR
	{
		get
		{
			if( opt1_stat == RUNE_STAT.NONE )
			{
				return string.Empty;
			}
			
			return GameDataTable.Instance().GetRuneValueString(opt1_stat, opt1_value, true);
		}
	}
	
	public string OPT2_VALUE_STR
	{
		get
		{
			if( opt2_stat == RUNE_STAT.NONE )
			{
				return string.Empty;
			}
			
			return GameDataTable.Instance().GetRuneValueString(opt2_stat, opt2_value, true);
		}
	}
	
	public string OPT3_VALUE_STR
	{
		get
		{
			if( opt3_stat == RUNE_STAT.NONE )
			{
				return string.Empty;
			}
			
			return GameDataTable.Instance().GetRuneValueString(opt3_stat, opt3_value, true);
		}
	}
	
	public string OPT4_VALUE_STR
	{
		get
		{
			if( opt4_stat == RUNE_STAT.NONE )
			{
				return string.Empty;
			}
			
			return GameDataTable.Instance().GetRuneValueString(opt4_stat, opt4_value, true);
		}
	}
}
