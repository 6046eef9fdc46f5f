/*
 * Builds a list of stat rows that compares a hero's current stats with a candidate stat set, then
 * shows up to three item-set bonus lines. The first Initialize call clones one row per stat from
 * the StatBase template and stores it in infos by stat name; later calls reuse those rows.
 * SetAbilityValue fills each row, colouring and prefixing the second value by comparing the two.
 * After that, a value is tinted when the hero's STAT exceeds its PureSTAT. Set bonuses come from
 * the set types of the occupied item slots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class HeroItemStatScript : MonoBehaviour 
{
		//Object Component

		public GameObject StatBase = null;
		public UIGrid grid = null;
		public UIScrollView scrollView = null;
		public UILabel setLabel_1 = null;
		public UILabel setLabel_2 = null;
		public UILabel setLabel_3 = null;

		public Color upColor;
		public Color downColor;

		/// <summary>
		/// One cloned row: its localized name, the current value label, the compared value label
		/// and the background object. Entries read from infos are struct copies, but the fields are
		/// component references, so writing label text through a copy still updates the row.
		/// </summary>
		protected struct StatInfo
		{
			public UILocalize statName;
			public UILabel	  statValue;
			public UILabel    statResultValue;

			public GameObject BG;
		};

		/// <summary>
		/// Filled only by AddStat, and empty until the first Initialize call, which is what gates
		/// row creation. The key doubles as the suffix of the row's localization key.
		/// </summary>
		private Dictionary<string, StatInfo> infos = new Dictionary<string, StatInfo>(); 

		/// <summary>
		/// Scales a fraction to a whole percentage with Mathf.RoundToInt, e.g. 0.155 gives 15.5 and
		/// then 16.
		/// </summary>
		protected int ToPercent(float value)
		{
			return Mathf.RoundToInt(value * 100.0f);
		}

		public void Initialize(CharacterInformation info, CharacterStatInfo stat, CharacterStatInfo newStat)
		{

			// Rows are built once; the bool argument alternates each row's BG on and off down the
			// list. Reposition then lays out the new grid children, and ResetPosition resets the
			// scroll view's position.
			if( infos.Count == 0 )
			{
				AddStat("HP"		, true);
				AddStat("ATK"		, false);
				AddStat("DEF"		, true);
				AddStat("CRI"		, false);
				AddStat("CRIDMG"	, true);
				AddStat("ACCURACY"	, false);
				AddStat("RESIST"	, true);
				AddStat("ATKSPEED"	, false);
				AddStat("RECOVERY"	, true);
				AddStat("MOVESPEED"	, false);

				grid.Reposition();
				scrollView.ResetPosition();
			}

			// With a candidate set, the second label shows newStat with an up or down marker.
			// Without one, the current stats are passed twice with bNoCompare, so the second label
			// is hidden. Rates are compared after rounding to percent, and accuracy and resist
			// after an (int) cast, e.g. 12.9 becomes 12.
			if( newStat != null )
			{
				SetAbilityValue<int>("HP", stat.HP, newStat.HP);
				SetAbilityValue<int>("ATK", stat.ATK, newStat.ATK);
				SetAbilityValue<int>("DEF", stat.DEF, newStat.DEF);
				SetAbilityValue<int>("CRI", ToPercent(stat.CriRate), ToPercent(newStat.CriRate), "%");  
				SetAbilityValue<int>("CRIDMG", ToPercent(stat.CriDmgRate), ToPercent(newStat.CriDmgRate), "%");  
				SetAbilityValue<int>("ACCURACY", (int)stat.AccuracyRate, (int)newStat.AccuracyRate);
				SetAbilityValue<int>("RESIST", (int)stat.ResistRate, (int)newStat.ResistRate);
				SetAbilityValue<float>("ATKSPEED", stat.AtkSpeed, newStat.AtkSpeed);
				SetAbilityValue<int>("RECOVERY", ToPercent(stat.RecoveryRate), ToPercent(newStat.RecoveryRate), "%");
				SetAbilityValue<float>("MOVESPEED", stat.MoveSpeed, newStat.MoveSpeed);
			}
			else
			{
				SetAbilityValue<int>("HP", stat.HP, stat.HP, string.Empty, true);
				SetAbilityValue<int>("ATK", stat.ATK, stat.ATK, string.Empty, true);
				SetAbilityValue<int>("DEF", stat.DEF, stat.DEF, string.Empty, true);
				SetAbilityValue<int>("CRI", ToPercent(stat.CriRate), ToPercent(stat.CriRate), "%", true);  
				SetAbilityValue<int>("CRIDMG", ToPercent(stat.CriDmgRate), ToPercent(stat.CriDmgRate), "%", true);  
				SetAbilityValue<int>("ACCURACY", (int)stat.AccuracyRate, (int)stat.AccuracyRate, string.Empty, true);
				SetAbilityValue<int>("RESIST", (int)stat.ResistRate, (int)stat.ResistRate, string.Empty, true);
				SetAbilityValue<float>("ATKSPEED", stat.AtkSpeed, stat.AtkSpeed, string.Empty, true);
				SetAbilityValue<int>("RECOVERY", ToPercent(stat.RecoveryRate), ToPercent(stat.RecoveryRate), "%", true);
				SetAbilityValue<float>("MOVESPEED", stat.MoveSpeed, stat.MoveSpeed, string.Empty, true);
			}

			// Rows persist between calls, so every value label is reset to white before
			// re-tinting; otherwise the previous hero's tint would remain.
			foreach (var info_pair in infos.Values)
			{
				info_pair.statValue.color = Color.white;
			}

			// A stat turns light green when STAT is higher than PureSTAT. These comparisons use
			// the raw float values, not the rounded display values.
			Color enhance_color = new Color(0.5f, 1, 0.5f);
			if( info.PureSTAT.HP < info.STAT.HP )
			{
				infos["HP"].statValue.color = enhance_color;
			}
			if( info.PureSTAT.ATK < info.STAT.ATK )
			{
				infos["ATK"].statValue.color = enhance_color;
			}
			if( info.PureSTAT.DEF < info.STAT.DEF )
			{
				infos["DEF"].statValue.color = enhance_color;
			}
			if( info.PureSTAT.CriRate < info.STAT.CriRate )
			{
				infos["CRI"].statValue.color = enhance_color;
			}
			if( info.PureSTAT.CriDmgRate < info.STAT.CriDmgRate )
			{
				infos["CRIDMG"].statValue.color = enhance_color;
			}
			if( info.PureSTAT.AccuracyRate < info.STAT.AccuracyRate )
			{
				infos["ACCURACY"].statValue.color = enhance_color;
			}
			if( info.PureSTAT.ResistRate < info.STAT.ResistRate )
			{
				infos["RESIST"].statValue.color = enhance_color;
			}
			if( info.PureSTAT.AtkSpeed < info.STAT.AtkSpeed )
			{
				infos["ATKSPEED"].statValue.color = enhance_color;
			}
			if( info.PureSTAT.RecoveryRate < info.STAT.RecoveryRate )
			{
				infos["RECOVERY"].statValue.color = enhance_color;
			}
			if( info.PureSTAT.MoveSpeed < info.STAT.MoveSpeed )
			{
				infos["MOVESPEED"].statValue.color = enhance_color;
			}

			// A slot id of 0 is treated as empty and skipped; other ids are looked up in
			// UserDataManager's ITEMS. The capacity of 6 matches the six slots.
			List<CSDataLibrary.ITEM_SET> setTypes = new List<CSDataLibrary.ITEM_SET> (6);
			if( info.itemSlot0 != 0 ) setTypes.Add(UserDataManager.Instance().ITEMS[info.itemSlot0].set_type);
			if( info.itemSlot1 != 0 ) setTypes.Add(UserDataManager.Instance().ITEMS[info.itemSlot1].set_type);
			if( info.itemSlot2 != 0 ) setTypes.Add(UserDataManager.Instance().ITEMS[info.itemSlot2].set_type);
			if( info.itemSlot3 != 0 ) setTypes.Add(UserDataManager.Instance().ITEMS[info.itemSlot3].set_type);
			if( info.itemSlot4 != 0 ) setTypes.Add(UserDataManager.Instance().ITEMS[info.itemSlot4].set_type);
			if( info.itemSlot5 != 0 ) setTypes.Add(UserDataManager.Instance().ITEMS[info.itemSlot5].set_type);

			CSDataLibrary.CItemSetInfo[] Infos = GameDataTable.Instance().GetItemSetCompletes(setTypes.ToArray());

			// Only three labels exist, so at most the first three completed sets are shown and
			// unused labels are hidden. Values are scaled by 100 and truncated, e.g. 0.25 shows as
			// 25.
			UILabel[] labels = new UILabel[] {setLabel_1, setLabel_2, setLabel_3};
			
			for( int i = 0; i < 3; ++i )
			{
				if( Infos.Length <= i )
				{
					labels[i].gameObject.SetActive(false);
					continue;
				}

				labels[i].gameObject.SetActive(true);
				string setDesc = Localization.Get("Text_Inv_Item_" + Infos[i].SetType);
				labels[i].text = string.Format(setDesc, (int) (Infos[i].Value1 * 100.0f), (int) (Infos[i].Value2 * 100.0f));
			}
		}

		/// <summary>
		/// Comparer&lt;T&gt;.Default lets one method handle int and float. If stat is below
		/// newStat, it uses upColor and the STATUP prefix; if above, downColor and STATDOWN; if
		/// equal, white and no prefix. The first label always shows stat plus post_fix. With
		/// bNoCompare the second label is disabled, and the computed colour and prefix go unused.
		/// An unknown statName throws KeyNotFoundException from the dictionary lookup.
		/// </summary>
		public void SetAbilityValue<T>(string statName, T stat, T newStat, string post_fix = "", bool bNoCompare = false)
		{
				StatInfo statInfo = infos[statName];
				Color color = Color.white;
				string upString = Localization.Get("Text_Inv_Item_STATUP");
				string downString = Localization.Get("Text_Inv_Item_STATDOWN");
				string addText = string.Empty;
				
				if( System.Collections.Generic.Comparer<T>.Default.Compare(stat, newStat) < 0 )
				{
					color = upColor;
					addText = upString + " ";
				}
				else if( System.Collections.Generic.Comparer<T>.Default.Compare(stat, newStat) > 0 )
				{
					color = downColor;
					addText = downString + " ";
				}
				
				statInfo.statValue.text = stat.ToString() + post_fix;
				if( bNoCompare == true )
				{
					statInfo.statResultValue.enabled = false;
				}
				else
				{
					statInfo.statResultValue.enabled = true;
					statInfo.statResultValue.text = addText + newStat.ToString() + post_fix;
					statInfo.statResultValue.color = color;
				}
		}
		
		/// <summary>
		/// StatBase is switched on only while cloning, so the clone starts active while the
		/// template stays hidden afterwards. Children are found by the names StatValue, AddValue
		/// and BG.
		/// </summary>
		protected void AddStat(string Name, bool bBGOn)
		{
			StatBase.gameObject.SetActive(true);
			GameObject info = UtilFunctions.MakeClone(StatBase, false);
			StatInfo statInfo;
			statInfo = new StatInfo();
			statInfo.statName = info.GetComponent<UILocalize>();
			
			UILabel Value1 = UtilFunctions.GetChildObjectByName(info, "StatValue", false).GetComponent<UILabel>();
			if( Value1 )
			{
				statInfo.statValue = Value1;
			}
			
			UILabel Value2 = UtilFunctions.GetChildObjectByName(info, "AddValue", false).GetComponent<UILabel>();
			if( Value2 )
			{
				statInfo.statResultValue = Value2;
			}
			
			GameObject bg = UtilFunctions.GetChildObjectByName(info, "BG", false);
			if( bg )
			{
				statInfo.BG = bg;
			}

			// BG is used without a null check, so the template must contain a BG child.
			statInfo.BG.SetActive(bBGOn);

			statInfo.statName.key = "Text_Inv_Item_" + Name;
			// Sending OnLocalize after changing the key makes the name label pick up the new text.
			statInfo.statName.SendMessage("OnLocalize");
			
			// Dictionary.Add throws on a duplicate name, which the infos.Count gate in Initialize
			// prevents.
			infos.Add(Name, statInfo);	
			StatBase.gameObject.SetActive(false);
		}
}
