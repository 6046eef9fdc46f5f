using System.Collections.Generic;

namespace CSDataLibrary
{
	/// <summary>
	/// Hero grade column of the hero table, parsed by name. NAMED marks the named heroes.
	/// </summary>
	public enum GRADE
	{
		NORMAL,
		NAMED,
	}

	/// <summary>
	/// One hero row of the hero table (CSUtil.GetHeroBaseData) with its awake materials and skill
	/// level rows attached by CSUtil.GetHeroDataFromGameTables.
	/// </summary>
	[System.Serializable]
	public class CHeroData
	{
		public int vnum;
		public GRADE Grade;
		public string Name;
		public int Kind;
		public int Kinship;
		public JOB_TYPE Job;
		public PROPERTY_TYPE Prop;

		public bool Appearance;
		public int Awaken;
		public int StartStarRate;
		public bool SkillEnable;

		public int SoulStoneMin;
		public int SoulStoneDelta;
		public int SoulStoneMax;

		public int AwakeDest;
		public int trans_to;
		public int AIPattern;
		public int SellGold;

		public int BaseATK;
		public int BaseDEF;
		public int BaseHP;

		public float BaseAtkSpeed;
		public float BaseMoveSpeed;
		public float BaseAtkRange;
		public int BaseAtkCount;
		public float BaseCriRate;
		public float BaseCriDmgRate;
		public float BaseAccuracyRate;
		public float BaseResistRate;
		public float BaseRecoveryRate;

		public List<CHeroAwakeData> awakeDatas = new List<CHeroAwakeData>();
		public List<CHeroSkillLevelData> skillLevelDataList = new List<CHeroSkillLevelData>();
		// Slot -> level rows of that slot, built from skillLevelDataList.
		public Dictionary<int, List<CHeroSkillLevelData>> skillLevelData = new Dictionary<int, List<CHeroSkillLevelData>>();

		/// <summary>
		/// Face and prefab name: "H" and the vnum padded to six digits, then the name, e.g. "H087403_Knight".
		/// </summary>
		public string FACE { get { return string.Format("H{0:D6}", vnum) + "_" + Name; } }

		public string PREFAB { get { return FACE; } }

		/// <summary>
		/// Localization key of the hero's name.
		/// </summary>
		public string NAME { get { return string.Format("Text_CharacterName_H{0:D6}", vnum); } }

		public bool IS_AWAKE { get { return Awaken > 0; } }

		public bool IS_NAMED { get { return Grade == GRADE.NAMED; } }

		/// <summary>
		/// Groups skillLevelDataList by slot into skillLevelData, keeping the list order in each slot.
		/// </summary>
		public void BuildSkillLevelData()
		{
			skillLevelData.Clear();
			foreach (CHeroSkillLevelData data in skillLevelDataList)
			{
				if (!skillLevelData.ContainsKey(data.Slot))
				{
					skillLevelData.Add(data.Slot, new List<CHeroSkillLevelData>());
				}
				skillLevelData[data.Slot].Add(data);
			}
		}
	}
}
