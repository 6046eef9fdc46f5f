/*
 * Holds one character's identity, growth and combat stats as a serializable record. Clone makes a
 * shallow copy that a caller can change without altering the source's own fields. GetHashCode
 * joins a fixed set of identity and stat fields into one underscore-separated string and hashes
 * that string.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class CharacterStatInfo : System.Object
{
	public int No;
	public long Id;
	public string Description;

    public CSDataLibrary.PROPERTY_TYPE Type;
    public CSDataLibrary.JOB_TYPE Job;
    public int Kinship;
  public Texture face;
	public string prefab_path;
	public string face_path;


	public int LEVEL;			// 캐릭터 레벨
	public int EXP;

	public string NAME;
	public int STAR_RATE;		// 캐릭터 성장등급
	public int TRANSCE;			// 트랜스 횟수
	public int LIMITBREAK;
	public int Cnum;

    public int ATK;             // 계산된 최종 공격력
	public int DEF;
	public int HP;              // 보유 HP
    public int HPMaximum;		// 최대 HP,  MHP
	public float CriRate;		// 치명타 확률.
	public float CriDmgRate;
	public float AccuracyRate;
	public float ResistRate;
	public float AtkSpeed;
	public float MoveSpeed;
	public float RecoveryRate;
	public int AtkCount;
	public float AtkRange;

	public float	ignoreDefRate;

	public float	stunRate;	
	public float	stunSeconds;

	public float addPropValue1;
	public float decPropValue2;


	public float firstSkillCoolTimeDownRate;			// 첫번째 스킬 쿨타임 감소
	public float secondSkillCoolTimeDownRate;			// 두번째 스킬 쿨타임 감소

	public int	AIPattern;
	public int	PLACE_INDEX;

	public int xdata;
	public int xdata_count;

	/// <summary>
	/// NonSerialized keeps these counters and the sample list out of serialization, so their values
	/// are neither written nor restored with the rest of the record.
	/// </summary>
	[System.NonSerialized]public int xdata_2;
	[System.NonSerialized]public int xdata2_count;
	[System.NonSerialized]public int xdata_3;
	[System.NonSerialized]public int xdata3_count;
	[System.NonSerialized]public int xdata_4;
	[System.NonSerialized]public int xdata4_count;

	/// <summary>
	/// The capacity of 30 only preallocates room; the list starts empty and can still grow past 30
	/// entries.
	/// </summary>
	[System.NonSerialized] public List<int> xdata_sample = new List<int>(30);

    [System.NonSerialized] public bool bRevive = false;
	public bool scenarioHero;
	public bool friendHero;

	public long OwenrReportID;

	/// <summary>
	/// HideInInspector only hides the field in the Unity Inspector; because it is public, Unity
	/// still serializes it.
	/// </summary>
	[HideInInspector]
	public int partyIndex = 0;

    public CharacterStatInfo()
    {

    }

    //지크 스킬 꼬이지 않게 data복사
    public static CharacterStatInfo Clone(CharacterStatInfo src)
    {
        //일단 shallow copy
        return src.MemberwiseClone() as CharacterStatInfo;
    }

    /// <summary>
    /// The hash changes only when one of the listed fields changes, so HP, EXP, Id, TRANSCE and the
    /// xdata fields can change without affecting it. For example, No 7 and LEVEL 3 give a string
    /// that starts with "7_" and has "_3_" in the LEVEL position. Float fields are converted
    /// through ToString, which uses the current culture.
    /// </summary>
    public override int GetHashCode()
    {
		string str = string.Empty;

		str += "" + No;
        str += "_" + Description;
        str += "_" + Type.ToString();
        str += "_" + Job.ToString();
        str += "_" + prefab_path;
		str += "_" + face_path;
        str += "_" + Kinship;
		str += "_" + LEVEL;
		str += "_" + NAME;
		str += "_" + STAR_RATE;
		str += "_" + HPMaximum;
		str += "_" + ATK;
		str += "_" + DEF;
		str += "_" + HPMaximum;
		str += "_" + CriRate;
		str += "_" + CriDmgRate;
		str += "_" + AccuracyRate;
		str += "_" + ResistRate;
		str += "_" + AtkSpeed;
		str += "_" + MoveSpeed;
		str += "_" + RecoveryRate;
		str += "_" + AtkRange;
        return str.GetHashCode();
    }
}
