/*
 * Records who caused a reported hit value. ReportIDInfo identifies an npc or a hero. HITReportInfo
 * pairs a value and a skill effect with that identity, taken either from explicit arguments or
 * from a HitInfo's attacker.
 */
using UnityEngine;


public struct ReportIDInfo
{
	public long id;     // npc id(=network id), user id(hero id)
	public int vnum;    // npc vnum(=pmstable num), user만 hero no 기록
    public bool Friend; // 지원 hero 여부
    public bool Scenario; // 시나리오 hero 여부

    public ReportIDInfo(long _Id = 0, int _vnum = 0, bool _friend = false, bool _scenario = false)
	{
		id = _Id;
		vnum = _vnum;
        Friend = _friend;
        Scenario = _scenario;
	}
}

public struct HITReportInfo
{
	public int value;
    public int fixedDamage;
    public Skill.EffectType SkillEffect;
	public ReportIDInfo AttakerInfo;

	public HITReportInfo( int Value, Skill.EffectType skilltype = 0 ,long _Id = 0, int _vnum = 0, bool friend = false, bool scenario = false )
	{
		value = Value;
		SkillEffect = skilltype;
        AttakerInfo.id = _Id;
        AttakerInfo.vnum = _vnum;
        AttakerInfo.Friend = friend;
        AttakerInfo.Scenario = scenario;
        fixedDamage = 0;
	}

	/// <summary>
	/// When Attacker is set, its characterInfo is read without a null check, so it must not be
	/// null. A null Attacker produces an identity with zero ids and both flags false. Both
	/// constructors set fixedDamage to 0.
	/// </summary>
	public HITReportInfo( int Value, HitInfo info, Skill.EffectType skilltype = 0 )
	{
		value = Value;
        fixedDamage = 0;
		SkillEffect = skilltype;
		if( info.Attacker != null )
		{
            AttakerInfo.id = info.Attacker.MyReportID;
            AttakerInfo.vnum = info.Attacker.characterInfo.No;
            AttakerInfo.Friend = info.Attacker.characterInfo.friendHero;
            AttakerInfo.Scenario = info.Attacker.characterInfo.scenarioHero;
		}
		else
		{
			AttakerInfo.id = 0;
			AttakerInfo.vnum = 0;
			AttakerInfo.Friend = false;
            AttakerInfo.Scenario = false;
		}
	}
}
