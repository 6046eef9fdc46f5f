/*
 * A popup listing a hero's immunities. Initialize clears the previous content and reads the hero's
 * immunity bitmask. It turns the bitmask into one flag per ImmuneType name, with bit i matching
 * index i, then clones a slot for each set flag and repositions the grid. Clear destroys the slots
 * and empties the lists; OnClose clears the popup and hides it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ImmuneInfoPopupScript : MonoBehaviour
{
	public UILabel title;
	public GameObject SlotBase;
	public CSUIElementViewGrid elementViewGridScript;
	protected List<bool> ImmunyFlagList = new List<bool>();
	protected List<ImmuneInfoPopupSlotScript> ImmuneslotList = new List<ImmuneInfoPopupSlotScript>();
	protected List<string> keylist = new List<string>();

	public void Initialize(int vnum, string name)
	{
		Clear();

		elementViewGridScript.Initialize();

		if(title)
		{
			title.text = Localization.Format("Text_Immune_Title", name);
		}

		// An int bitmask in which each set bit marks one immunity.
		int immune = GameDataTable.Instance().GetHeroImmune(vnum);
		
		// The number of enum names decides how many bits are checked.
		string[] names = ImmuneType.GetNames(typeof(ImmuneType));
		
		for(int i = 0; i < names.Length; i++)
		{
			keylist.Add(names[i]);
		}
		
		// Convert.ToString with base 2 writes the most significant bit first. Reversing the string
		// puts bit 0 at index 0. For example, 6 becomes "110" and then "011", so indexes 1 and 2
		// are set, which gives MAGIC and AttackPointDown.
		string binary = Convert.ToString(immune, 2);
		binary = Reverse(binary);
		
		for(int i = 0; i < keylist.Count; i++)
		{
			if(immune == 0)
			{
				ImmunyFlagList.Add(false);
			}
			else
			{
				// Positions past the string's length are higher bits that are zero, so they count
				// as not immune.
				if(binary.Length > i)
				{
					bool isImmune = false;
					
					if(binary[i] == '1')
						isImmune = true;
					else if(binary[i] == '0')
						isImmune = false;
					
					ImmunyFlagList.Add(isImmune);
				}
				else
				{
					ImmunyFlagList.Add(false);
				}
			}
		}
		
		SlotBase.SetActive(true);
		
		for(int i = 0; i < ImmunyFlagList.Count; i++)
		{
			if(ImmunyFlagList[i])
			{
				GameObject newSlot = UtilFunctions.MakeClone(SlotBase);
				ImmuneInfoPopupSlotScript slot = newSlot.GetComponent<ImmuneInfoPopupSlotScript>();
				slot.Initialize(ConvertToEnum(i));
				ImmuneslotList.Add(slot);
			}
		}
		
		SlotBase.SetActive(false);

		elementViewGridScript.Reposition();
		elementViewGridScript.scrollView.ResetPosition();
	}

	public void OnClose()
	{
		Clear();
		
		gameObject.SetActive(false);
	}

	protected void Clear()
	{
		foreach(ImmuneInfoPopupSlotScript each in ImmuneslotList)
		{
			// Hidden first because Destroy only takes effect at the end of the frame.
			each.gameObject.SetActive(false);
			GameObject.Destroy(each.gameObject);
		}

		ImmuneslotList.Clear();
		ImmunyFlagList.Clear();
		keylist.Clear();
	}

	/// <summary>
	/// Returns true when any immunity bit is set for the hero.
	/// </summary>
	public bool ImmuneInfo(int vnum)
	{
		int immune = GameDataTable.Instance().GetHeroImmune(vnum);
		if(immune == 0)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// Maps a bit position to ImmuneType through this fixed table, not through the enum's declared
	/// order. Any position outside 0..31 also falls back to Blood.
	/// </summary>
	protected ImmuneType ConvertToEnum(int SelectNo)
	{
		switch(SelectNo)
		{
		case 0:
			return ImmuneType.Knockback;
		case 1:
			return ImmuneType.MAGIC;
		case 2:
			return ImmuneType.AttackPointDown;
		case 3:
			return ImmuneType.DefPointDown;
		case 4:
			return ImmuneType.AttackSpeedDown;
		case 5:
			return ImmuneType.MoveSpeedDown;
		case 6:
			return ImmuneType.SkillCostDown;
		case 7:
			return ImmuneType.CriticalDown;
		case 8:
			return ImmuneType.ResistDown;
		case 9:
			return ImmuneType.HitRateDown;
		case 10:
			return ImmuneType.TakeHealDown;
		case 11:
			return ImmuneType.Bleed;
		case 12:
			return ImmuneType.Charmed;
		case 13:
			return ImmuneType.Fear;
		case 14:
			return ImmuneType.Hold;
		case 15:
			return ImmuneType.Frost;
		case 16:
			return ImmuneType.Stone;
		case 17:
			return ImmuneType.Stun;
		case 18:
			return ImmuneType.Sleep;
		case 19:
			return ImmuneType.Blind;
		case 20:
			return ImmuneType.Silence;
		case 21:
			return ImmuneType.NotHeal;
		case 22:
			return ImmuneType.NotAdd;
		case 23:
			return ImmuneType.Addicted;
		case 24:
			return ImmuneType.Poison;
		case 25:
			return ImmuneType.Venom;
		case 26:
			return ImmuneType.Bomb;
		case 27:
			return ImmuneType.AirHold;
		case 28:
			return ImmuneType.InterruptCost;
		case 29:
			return ImmuneType.AddDurationDebuff;
		case 30:
			return ImmuneType.RemoveBuff;
		case 31:
			return ImmuneType.Blood;
		default:
			return ImmuneType.Blood;
		}
	}
	
	/// <summary>
	/// Builds the reversed string one character at a time, so "110" becomes "011".
	/// </summary>
	protected string Reverse(string text)
	{
		char[] tempText = text.ToCharArray();
		
		string result = string.Empty;
		
		for(int i = tempText.Length-1; i > -1; --i)
			result += tempText[i];
		
		return result;
	}

}
