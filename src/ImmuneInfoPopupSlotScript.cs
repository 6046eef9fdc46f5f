/*
 * Maps each immunity type to a numbered debuff icon and shows that icon with a localized title in
 * one popup slot. Initialize stores the type, IconSetting looks up the number through
 * GetImmuneNumber and builds the sprite name, and the title is then set from the type's enum name.
 */
using UnityEngine;

public class ImmuneInfoPopupSlotScript : MonoBehaviour {

	public ImmuneType Type;
	public UISprite sprite;
	public UILabel title;

	public void Initialize(ImmuneType type)
	{
		Type = type;
		IconSetting();
		title.text = Localization.Get("Text_Immune_" + type.ToString());
	}

	protected void IconSetting()
	{

		// The atlas is checked by its ToString text. On a mismatch an error is logged and the
		// sprite name is left as it was, but the slot stays visible and Initialize still sets the
		// title.
		if(sprite.atlas.ToString() != "BattleHUD (UIAtlas)")
		{
			Debug.LogError("[ImmuneInfoPopupSlotScript] SlotIcon Atlas Not BattleHUD");
			return;
		}
		
		int icon_num = GetImmuneNumber(Type);
		// A zero number means the type has no icon, so the whole slot is hidden instead.
		if( icon_num == 0 )
		{
			Debug.Log("[ImmuneInfoPopupSlotScript]Not Icon");
			gameObject.SetActive(false);
			return;
		}
	
		// The number is zero-padded to three digits, so 4 becomes Debuff_004 and 31 becomes
		// Debuff_031.
		string spriteStr = string.Format("Debuff_{0:D3}", icon_num) ;
		sprite.spriteName = spriteStr;
	}

	/// <summary>
	/// Returns zero for MAGIC and for any type not listed, which IconSetting treats as having no
	/// icon.
	/// </summary>
	public static int GetImmuneNumber(ImmuneType _type)
	{
		int num = 0;
		switch( _type ){
		case ImmuneType.Knockback:
			num = 31;
			break;
		case ImmuneType.AttackPointDown:
			num = 4;
			break;
		case ImmuneType.DefPointDown:
			num = 3; 
			break;
		case ImmuneType.AttackSpeedDown:
			num = 19;
			break;
		case ImmuneType.MoveSpeedDown:
			num = 6;
			break;
		case ImmuneType.SkillCostDown:
			num = 29;
			break;
		case ImmuneType.CriticalDown:
			num = 28;
			break;
		case ImmuneType.ResistDown:
			num = 8;
			break;
		case ImmuneType.HitRateDown:
			num = 5;
			break;
		case ImmuneType.TakeHealDown:
			num = 23;
			break;
		case ImmuneType.Bleed:
			num = 18;
			break;
		case ImmuneType.Charmed:
			num = 14;
			break;
		case ImmuneType.Fear:
			num = 15;
			break;
		case ImmuneType.Hold:
			num = 9;
			break;
		case ImmuneType.Frost:
			num = 24;
			break;
		case ImmuneType.Stone:
			num = 25;
			break;
		case ImmuneType.Stun:
			num = 20;
			break;
		case ImmuneType.Sleep:
			num = 26;
			break;
		case ImmuneType.Blind:
			num = 17;
			break;
		case ImmuneType.Silence:
			num = 16;
			break;
		case ImmuneType.NotHeal:
			num = 11;
			break;
		case ImmuneType.NotAdd:
			num = 10;
			break;
		case ImmuneType.Addicted:
			num = 7;
			break;
		case ImmuneType.Poison:
			num = 21;
			break;
		case ImmuneType.Venom:
			num = 27;
			break;
		case ImmuneType.Bomb:
			num = 30;
			break;
		case ImmuneType.AirHold:
			num = 22;
			break;
		case ImmuneType.InterruptCost:
			num = 32;
			break;
		case ImmuneType.AddDurationDebuff:
			num = 33;
			break;
		case ImmuneType.RemoveBuff:
			num = 34;
			break;
		case ImmuneType.Blood:
			num = 13;
			break;
		case ImmuneType.MAGIC:
			num = 0;
			break;
		default:
			break ;
		}
		return num;
	}
};
