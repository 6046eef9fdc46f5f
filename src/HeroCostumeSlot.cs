/*
 * Shows one costume choice. Initialize builds a preview hero from the given character with the
 * costume id substituted, sets the name label and adds one stat row per nonzero bonus. Null
 * costume data stands for the basic costume: id 0, basic name, no stat rows. LockSlot and
 * OnSelected toggle overlay objects, and locking also turns the collider off.
 */
using UnityEngine;

public class HeroCostumeSlot : MonoBehaviour
{	
	public HeroSlot heroSlot;
	public GameObject statBase;
	public GameObject selected;
	public GameObject lockObj;
	public UILabel costumeName;
	
	public UIGrid grid;
	public UIScrollView scrollView;
	
	/// <summary>
	/// 0 for the basic costume; the owner compares it with the hero's cnum to decide the highlight.
	/// </summary>
	protected int costumeDataID;
	
	public int costumeID
	{ 
		get
		{
			return costumeDataID;
		}
	}
	
	public void Initialize(CharacterInformation charInfo, CHeroCostumeData costumeData)
	{
		if (charInfo == null)
			return;
		
		if (costumeData != null)
		{
			costumeDataID = costumeData.id;
		}
		else
		{
			costumeDataID = 0;
		}
			
		// 어쩔 수 없이 새로 만든다, 문제가 생길 조건이 아주 없을 것 같지는 않아서..
		CharacterInformation costumeCharInfo	= new CharacterInformation();
		costumeCharInfo.vnum					= charInfo.vnum;
		costumeCharInfo.level					= charInfo.level;
		costumeCharInfo.star_rate				= charInfo.star_rate;
		costumeCharInfo.trans_level				= charInfo.trans_level;
		costumeCharInfo.cnum					= costumeDataID;
		costumeCharInfo.bHideCostume			= charInfo.bHideCostume;

		heroSlot.Initialize(costumeCharInfo);
		
		if (costumeName != null)
		{
			if (costumeData != null)
			{
				// The name key is "Text_" followed by the costume's shop icon name.
				string imgName = GameDataTable.Instance().GetShopCostumeIconName(costumeDataID);
				costumeName.text = Localization.Get("Text_" + imgName);
			}
			else
			{
				costumeName.text = Localization.Get("Text_Costume_Basic_00");
			}
		}
			
		if (costumeData != null)
		{
			if (costumeData.ATK != 0)
			{
				AddStat("ATK", costumeData.ATK);
			}
			
			if (costumeData.DEF != 0)
			{
				AddStat("DEF", costumeData.DEF);
			}
			
			if (costumeData.HP != 0)
			{
				AddStat("HP", costumeData.HP);
			}
			
			// Fractional rates are scaled by 100 and rounded: AtkSpeed 0.15 shows as +15. Accuracy
			// and resist values are shown unscaled.
			if (costumeData.AtkSpeed != 0f)
			{
				AddStat("ATK_SPEED", Mathf.RoundToInt(costumeData.AtkSpeed * 100f));
			}
			
			if (costumeData.MoveSpeed != 0f)
			{
				AddStat("MOVE_SPEED", Mathf.RoundToInt(costumeData.MoveSpeed * 100f));
			}
			
			if (costumeData.CriRate != 0f)
			{
				AddStat("CRI", Mathf.RoundToInt(costumeData.CriRate * 100f));
			}
			
			if (costumeData.CriDmgRate != 0f)
			{
				AddStat("CRIDMG", Mathf.RoundToInt(costumeData.CriDmgRate * 100f));
			}
			
			if (costumeData.AccuracyRate != 0)
			{
				AddStat("ACCURACY", costumeData.AccuracyRate);
			}
			
			if (costumeData.ResistRate != 0)
			{
				AddStat("RESIST", costumeData.ResistRate);
			}
			
			if (costumeData.RecoveryRate != 0f)
			{
				AddStat("RECOVERY", Mathf.RoundToInt(costumeData.RecoveryRate * 100f));
			}

			if(grid != null )
			{
				grid.Reposition();
				grid.repositionNow = true;
			}
		}
	}
	
	/// <summary>
	/// The template is active only while cloning, so each clone starts visible. Labels use the key
	/// "Text_Inv_CostumeStat_" plus Name, and the value is prefixed with "+".
	/// </summary>
	private void AddStat<T>( string Name, T value )
	{		
		statBase.gameObject.SetActive(true);
		
		GameObject cloneStat = UtilFunctions.MakeClone(statBase, false);
		UILabel statName = UtilFunctions.GetChildObjectByName(cloneStat, "StatName", false).GetComponent<UILabel>();
		UILabel statValue = UtilFunctions.GetChildObjectByName(cloneStat, "StatValue", false).GetComponent<UILabel>();
		
		statName.text = Localization.Get("Text_Inv_CostumeStat_" + Name);
		statValue.text = "+" + value.ToString();
		
		statBase.gameObject.SetActive(false);
	}
	
	public void LockSlot( bool bLock )
	{
		lockObj.SetActive( bLock );
		// Needs a Collider on the same object; a locked slot cannot receive taps.
		GetComponent<Collider>().enabled = !bLock;
	}
	
	public void OnSelected( bool bSelected )
	{
		selected.gameObject.SetActive(bSelected);
	}
}
