/*
 * Holds a shop package entry whose enum fields are kept as names in strings, and converts it into
 * an item, grinder or rune object. Each converter copies id, level, exp, star rate and the new
 * flag. It then parses the needed strings into the target enums with Enum.Parse, which is
 * case-sensitive here. A null or unknown name throws, while a numeric string such as "2" parses to
 * that value.
 */
using UnityEngine;
using CSDataLibrary;

public class ShopPackageItemInformation
{
	public long id;
	
	/// <summary>
	/// Level and the stat levels default to 1, like the stat level fields of NewItemInformation.
	/// </summary>
	public int level = 1;
	public int exp;
	
	public bool bNewItem;
	
	public string grade;
	
	public string itemType;
	
	public int star_rate = 1;
	
	public string main_stat;
	public int main_value;
	public int main_level = 1;
	
	public string opt1_stat;
	public int opt1_value;
	/// <summary>
	/// The _01 values are copied only by ToItemInfo.
	/// </summary>
	public int opt1_value_01;
	public int opt1_level = 1;
	
	public string opt2_stat;
	public int opt2_value;
	public int opt2_value_01;
	public int opt2_level = 1;
	
	public string opt3_stat;
	public int opt3_value;
	public int opt3_value_01;
	public int opt3_level = 1;
	
	public string opt4_stat;
	public int opt4_value;
	public int opt4_value_01;
	public int opt4_level = 1;
	
	public string set_type;
	
	
    /// <summary>
    /// Every stat string, including slots meant to be empty, must hold a valid ITEM_STAT name
    /// because each one is parsed. The item's opt*_level_01 fields stay 0, since this entry has
    /// none.
    /// </summary>
    public NewItemInformation ToItemInfo()
    {
        return new NewItemInformation()
            {
                id = this.id,
                level = this.level,
                exp = this.exp,
                star_rate = this.star_rate,
                bNewItem = this.bNewItem,
                grade = (ITEM_GRADE)System.Enum.Parse(typeof(ITEM_GRADE), grade),
                itemType = (ITEM_TYPE)System.Enum.Parse(typeof(ITEM_TYPE), itemType),
                
                main_stat = (ITEM_STAT)System.Enum.Parse(typeof(ITEM_STAT), main_stat),
                main_level = this.main_level,
                main_value = this.main_value,

                opt1_stat = (ITEM_STAT)System.Enum.Parse(typeof(ITEM_STAT), opt1_stat),
                opt1_level = this.opt1_level,
                opt1_value = this.opt1_value,
                opt1_value_01 = this.opt1_value_01,

                opt2_stat = (ITEM_STAT)System.Enum.Parse(typeof(ITEM_STAT), opt2_stat),
                opt2_level = this.opt2_level,
                opt2_value = this.opt2_value,
                opt2_value_01 = this.opt2_value_01,

                opt3_stat = (ITEM_STAT)System.Enum.Parse(typeof(ITEM_STAT), opt3_stat),
                opt3_level = this.opt3_level,
                opt3_value = this.opt3_value,
                opt3_value_01 = this.opt3_value_01,

                opt4_stat = (ITEM_STAT)System.Enum.Parse(typeof(ITEM_STAT), opt4_stat),
                opt4_level = this.opt4_level,
                opt4_value = this.opt4_value,
                opt4_value_01 = this.opt4_value_01,

                set_type = (ITEM_SET)System.Enum.Parse(typeof(ITEM_SET), set_type),
            };
    }

    /// <summary>
    /// Copies the base fields plus grade and set, parsing grade as ITEM_GRADE; itemType and the
    /// stats are not read. grinder_id is then resolved by GrinderInformation's own lookup.
    /// </summary>
    public GrinderInformation ToGrinderInfo()
    {
        return new GrinderInformation()
            {
                id = this.id,
                level = this.level,
                exp = this.exp,
                star_rate = this.star_rate,
                bNewItem = this.bNewItem,
                grade = (ITEM_GRADE)System.Enum.Parse(typeof(ITEM_GRADE), grade),
                set_type = (ITEM_SET)System.Enum.Parse(typeof(ITEM_SET), set_type),
            };
    }

    /// <summary>
    /// Parses the same strings as RUNE_GRADE, RUNE_TYPE and RUNE_STAT names. Stat levels, _01
    /// values and set_type are not copied.
    /// </summary>
    public RuneInformation ToRuneInfo()
    {
        return new RuneInformation()
            {
                id = this.id,
                level = this.level,
                exp = this.exp,
                star_rate = this.star_rate,
                bNewItem = this.bNewItem,
                grade = (RUNE_GRADE)System.Enum.Parse(typeof(RUNE_GRADE), grade),
                itemType = (RUNE_TYPE)System.Enum.Parse(typeof(RUNE_TYPE), itemType),
                
                main_stat = (RUNE_STAT)System.Enum.Parse(typeof(RUNE_STAT), main_stat),
                main_value = this.main_value,

                opt1_stat = (RUNE_STAT)System.Enum.Parse(typeof(RUNE_STAT), opt1_stat),
                opt1_value = this.opt1_value,

                opt2_stat = (RUNE_STAT)System.Enum.Parse(typeof(RUNE_STAT), opt2_stat),
                opt2_value = this.opt2_value,
                
                opt3_stat = (RUNE_STAT)System.Enum.Parse(typeof(RUNE_STAT), opt3_stat),
                opt3_value = this.opt3_value,

                opt4_stat = (RUNE_STAT)System.Enum.Parse(typeof(RUNE_STAT), opt4_stat),
                opt4_value = this.opt4_value,
            };
    }
}
