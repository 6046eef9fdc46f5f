/*
 * Fills a pair of labels with a localized stat name and a "+"-prefixed value whose color follows
 * the value's sign. The value arrives as a string and is parsed as an int or a float depending on
 * the stat type. Critical, critical damage and recovery rates are scaled into whole percentages.
 */
using UnityEngine;

public class StatusLabelScript : MonoBehaviour {
	
	public UILabel StatusLabel;
	
	public UILabel ValueLabel;
	
	public enum STATTYPE
	{
		ATK=0,
		DEF=1,
		HP=2,
		ATKSPEED=3,
		MOVESPEED=4,
		ATKRANGE=5,
		ATKCOUNT=6,
		CRIRATE=7,
		CRIDMGRATE=8,
		ACCURACYRATE=9,
		RESISTRATE=10,
		RECOVERYRATE=11,
	}
	
	/// <summary>
	/// ATK, DEF and HP are parsed as int and the rest as float; a string that does not fit the
	/// expected format makes Parse throw before any label changes.
	/// </summary>
	public void Initialize(STATTYPE type, string value)
	{		
		switch(type)
		{
		case STATTYPE.ATK:					
			CheckValueColor(int.Parse(value));
			StatusLabel.text = Localization.Get("Text_ATK");
			ValueLabel.text = "+"+value.ToString();
			break;
		case STATTYPE.DEF:
			CheckValueColor(int.Parse(value));
			StatusLabel.text = Localization.Get("Text_DEF");
			ValueLabel.text = "+"+value.ToString();
			break;
		case STATTYPE.HP:
			CheckValueColor(int.Parse(value));
			StatusLabel.text = Localization.Get("Text_HP");
			ValueLabel.text = "+"+value.ToString();
			break;
		case STATTYPE.ATKSPEED:
			CheckValueColor(float.Parse(value));
			StatusLabel.text = Localization.Get("Text_ATK_SPEED");
			ValueLabel.text = "+"+value.ToString();
			break;
		case STATTYPE.MOVESPEED:
			CheckValueColor(float.Parse(value));
			StatusLabel.text = Localization.Get("Text_MOVE_SPEED");
			ValueLabel.text = "+"+value.ToString();
			break;
		// Attack range and attack count leave both labels, and the value color, unchanged.
		case STATTYPE.ATKRANGE:
			break;
		case STATTYPE.ATKCOUNT:
			break;
		case STATTYPE.CRIRATE:
			// The fraction is scaled and truncated: "0.125" gives 12.5, which becomes 12 and is
			// shown as "+12%".
			float criRate = float.Parse(value);
			CheckValueColor(criRate);
			int intRate = (int)(criRate * 100);
			StatusLabel.text = Localization.Get("Text_CRITICAL");
			ValueLabel.text = "+"+intRate.ToString()+ "%";			
			break;
		case STATTYPE.CRIDMGRATE:
			float criDmgRate = float.Parse(value);
			CheckValueColor(criDmgRate);
			int intDmgRate = (int)(criDmgRate * 100);
			StatusLabel.text = Localization.Get("Text_CRITICAL_DMG");
			ValueLabel.text = "+"+intDmgRate.ToString()+ "%";
			break;
		// Accuracy and resist show the raw string, with no percent scaling.
		case STATTYPE.ACCURACYRATE:
			CheckValueColor(float.Parse(value));
			StatusLabel.text = Localization.Get("Text_ACCURACY");
			ValueLabel.text = "+"+value.ToString();
			break;
		case STATTYPE.RESISTRATE:
			CheckValueColor(float.Parse(value));
			StatusLabel.text = Localization.Get("Text_RESIST");
			ValueLabel.text = "+"+value.ToString();
			break;
		case STATTYPE.RECOVERYRATE:
			float recoveryRate = float.Parse(value);
			CheckValueColor(recoveryRate);
			int intRecoveryRate = (int)(recoveryRate * 100);
			StatusLabel.text = Localization.Get("Text_RECOVERY");
			ValueLabel.text = "+"+intRecoveryRate.ToString() + "%";
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Negative values turn red, positive ones green and zero white; the float overload below
	/// applies the same rule to float stats.
	/// </summary>
	public void CheckValueColor(int value)
	{
		if(0 > value)
		{
			ValueLabel.color = Color.red;
		}		
		else if(0 < value)
		{
			ValueLabel.color = new Color(0.4745098f, 0.84705883f, 0.17254902f);
		}
		else
		{
			ValueLabel.color = Color.white;
		}
	}
	
	public void CheckValueColor(float value)
	{
		if(0 > value)
		{
			ValueLabel.color = Color.red;
		}		
		else if(0 < value)
		{
			ValueLabel.color = new Color(0.4745098f, 0.84705883f, 0.17254902f);
		}
		else
		{
			ValueLabel.color = Color.white;
		}
	}
}
