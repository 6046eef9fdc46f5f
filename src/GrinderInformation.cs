/*
 * Represents a grinder, whose prices, icon and table id come from the game data table rather than
 * its own fields. Every read of grinder_id looks the row up from set_type and grade and stores the
 * result in grinderId, so a value set earlier is overwritten on the next read. SetType and Grade
 * fall back to the raw fields when no row matches; the gold and icon getters throw instead. All
 * leveling overrides return 0.
 */
using UnityEngine;
using CSDataLibrary;

public class GrinderInformation : BaseInformation
{
	/// <summary>
	/// Rewritten on every grinder_id read. A value of 0 means no table row matched.
	/// </summary>
	protected int grinderId = 0;
	
	public int grinder_id
	{
		get
		{
			CGrinder grinder = GameDataTable.Instance().GetGrinderInfo_Typer( this.set_type, this.grade );

			// With no row for this set and grade, the getter reports 0, which the other getters
			// treat as missing.
			if( grinder == null )
			{
				this.grinderId = 0;
				return this.grinderId;
			}

			this.grinderId = grinder.id;
			return this.grinderId;
		}
		set { this.grinderId = value; }
	}

	public override int FUSION_EXP
	{
		get
		{
			return 0;
		}	
	}
	
	public override int LEVEL
	{
		get
		{
			return 0;
		}	
	}
	
	public override int MAX_EXP
	{
		get
		{
			return 0;
		}	
	}
	
	public override int MAX_LEVEL
	{
		get
		{
			return 0;
		}	
	}
	
	public ITEM_GRADE grade;


	public ITEM_SET set_type;

	public ITEM_SET SetType
	{
		get
		{
			// If the lookup fails, a raw set_type other than NONE is returned as is; only NONE
			// throws.
			if( grinder_id == 0 )
			{
				if( set_type != ITEM_SET.NONE )
				{
					return set_type;
				}
				else
				{	
					throw new System.Exception("GrinderId is None(ID:" + id.ToString() + ")");	
				}
			}
			return GameDataTable.Instance().GetGrinderInfo_Id(this.grinder_id).setType;
		}
	}

	public ITEM_GRADE Grade
	{
		get
		{
			if( grinder_id == 0 )
			{
				if( grade != ITEM_GRADE.NONE )
				{
					return grade;
				}
				else
				{	
					throw new System.Exception("GrinderId is None(ID:" + id.ToString() + ")");	
				}
			}
			return GameDataTable.Instance().GetGrinderInfo_Id(this.grinder_id).grade;
		}
	}

	/// <summary>
	/// There is no fallback here: with no table row this throws, and the message carries the base
	/// id.
	/// </summary>
	public int BuyGold
	{
		get
		{
			if( grinder_id == 0 )
			{
				throw new System.Exception("GrinderId is None(ID:" + id.ToString() + ")");	
			}
			return GameDataTable.Instance().GetGrinderInfo_Id(this.grinder_id).buyGold;
		}
	}

	public int SellGold
	{
		get
		{
			if( grinder_id == 0 )
			{
				throw new System.Exception("GrinderId is None(ID:" + id.ToString() + ")");	
			}
			return GameDataTable.Instance().GetGrinderInfo_Id(this.grinder_id).sellGold;
		}
	}


	public int GrinderGold
	{
		get
		{
			if( grinder_id == 0 )
			{
				throw new System.Exception("GrinderId is None(ID:" + id.ToString() + ")");	
			}
			return GameDataTable.Instance().GetGrinderInfo_Id(this.grinder_id).GrinderGold;
		}
	}

	public string IconPath
	{
		get
		{
			if( grinder_id == 0 )
			{
				throw new System.Exception("GrinderId is None(ID:" + id.ToString() + ")");	
			}
			return GameDataTable.Instance().GetGrinderIconPath(this.grinder_id);
		}
	}

	public bool is_lock;

	public string GRINDER_NAME
	{
		get
		{			
			// Built from the raw set_type and grade, not the table, so it works when grinder_id is
			// 0. For example, texts X, G and Y give "X G(Y)".
			string prefix = Localization.Get("Text_Item_ITEMSET_" + set_type.ToString() );
			string gradeName = Localization.Get("Text_Item_ITEMGRADE_" + grade.ToString());	
			string grinder = Localization.Get("Text_Grinder");

			return prefix + " " + grinder + "(" + gradeName + ")";
		}
	}
}
