/*
 * Describes a hero mixing recipe and its material requirements, and tests one hero against one
 * material. CHeroMixData gives parsed vnum and star values except for the GATCHA recipe.
 * CHeroMixMaterial.MATCH checks the hero's identity, star, level and two skill levels for the
 * overall result. It also fills MATCH_INFO with which of the hero's values go beyond the
 * requirement, and it looks up max levels and hero data through GameDataTable.
 */
using System.Collections.Generic;
using CSDataLibrary;

public class CHeroMixData
{
	public int id;
	public int mixGold;
	// 이 레시피로 제조되는 결과물.vnum(char_vnum + tran_vnum) 'GATCHA' => 가챠 회전
	public string mixHeroVnum;
	// 이 레시피로 제조되는 결과물.별등급 '99' => [100 * 레벨 + 스킬d + 스킬w] 모든 재료의 등급 영웅이 소환됨.
	public string mixHeroStar;
	// 이 레시피로 제조되는 결과물.레벨
	public int mixHeroLevel;
	// 같은 재료를 2개 이상에 사용할 수 있느냐?
	public bool canOverlapMaterial;
	// 이 레시피러 제조되는 결과물의 재료 목록
	public List<CHeroMixMaterial> materialList = new List<CHeroMixMaterial>();

	// 특수처리
	public bool bSpecial { get { return mixHeroVnum == "GATCHA" ? true : false; } }
	/// <summary>
	/// For the GATCHA recipe both properties return 0 without parsing; otherwise int.Parse throws
	/// FormatException on non-numeric text.
	/// </summary>
	public int StarRate { get { return bSpecial ? 0 : int.Parse(this.mixHeroStar); } }
	public int HeroVnum { get { return bSpecial ? 0 : int.Parse(this.mixHeroVnum); } }
}

public class CHeroMixMaterial
{
	public enum HeroType
	{
		ID,		// vnum
		KIND,	// Kind
		ALL,	// ALL
        ALL_1,  // 1차 각성 이상만
        ALL_2,  // 2차 각성 이상만
    }

	public enum StarType
	{
		GROW,
		BIRTH,		
	}

	public struct MATCH_INFO
	{
		public bool bOverAwaken;
		public bool bOverTrans;
		public bool bOverStar;
		public bool bOverLevel;
		public bool bOverSkillLevel0;
		public bool bOverSkillLevel1;
		public bool bMatchBaseVnum;
	}
	
	public HeroType type;
	public string index;
    public StarType starType;
    public int star;
    public string levelStr;
    public int firstSkill;
    public int secondSkill;
    
	/// <summary>
	/// "ALL" becomes 1; any other non-numeric index makes int.Parse throw.
	/// </summary>
	public int Vnum { get { return index == "ALL" ? 1 : int.Parse(index); } }
	/// <summary>
	/// "MAX" resolves through GetStarMaxLevel for this material's star with both other arguments 0;
	/// any other text is parsed as a number.
	/// </summary>
	public int LEVEL	{ get { return levelStr == "MAX" ? GameDataTable.Instance().GetStarMaxLevel(star, 0, 0) : int.Parse(levelStr);	} }

	// 영웅 한명에 대해 현재 재료가 매칭되는지?
	public bool MATCH(CharacterInformation ci, out MATCH_INFO info)
	{
		info = new MATCH_INFO();
		if (ci == null) return false;

		// 조건
		bool match_hero;
		bool match_star;
		bool match_skill0;
		bool match_skill1;

		bool match_level_star;
		bool match_hero_ID = false;

		// 00. hero
		// 01. match?
		int index_int = 0;

		// When index is not numeric, such as "ALL", TryParse leaves index_int at 0.
		int.TryParse(index, out index_int);

		switch (type)
		{
		case HeroType.ID:
            // Integer division drops the last digit, so vnums in the same block of ten share a
            // base. For index 10252, hero 10254 passes. Hero 10251 has the same base but fails the
            // next check because it is below the index.
            if (ci.vnum / 10 == index_int / 10) 
            {
				match_hero_ID = true;
            }
			match_hero = match_hero_ID && !(ci.vnum < index_int);
			break;

		case HeroType.KIND:
			match_hero = ci.proto.Kind == index_int;
            break;
        case HeroType.ALL:
            match_hero = true;
            break;
        case HeroType.ALL_1:
            // A transcended hero passes ALL_1 and ALL_2 whatever its awakening level.
            match_hero = ci.proto.Awaken >= 1 || ci.trans_level > 0;
            break;
        case HeroType.ALL_2:
            match_hero = ci.proto.Awaken >= 2 || ci.trans_level > 0;
            break;
        default:
			match_hero = false;
            break;
		}

		// 02. star match?
		bool bIsIncreasedStar = false;
		
		switch(starType)
		{
		// BIRTH checks the starting star from the hero's proto, while bIsIncreasedStar still
		// compares the hero's current star.
		case StarType.BIRTH:
			match_star = ci.proto.StartStarRate >= star;
			if (match_star && ci.star_rate > star)
			{
				bIsIncreasedStar = true;
			}
			break;

		case StarType.GROW:
			match_star = ci.star_rate >= star;
			if (ci.star_rate > star)
			{
				bIsIncreasedStar = true;
			}
			break;
		default:
			match_star = false;
			break;
		}

		// A hero whose current star is above the required star skips the level check. At star 5
		// against a required 4, any level passes.
		match_level_star = bIsIncreasedStar || (ci.LEVEL >= LEVEL);
		
		// Any transcended hero passes both skill checks whatever its skill levels.
		match_skill0 = ci.trans_level > 0 || (ci.skill_level_0 >= firstSkill);
		match_skill1 = ci.trans_level > 0 || (ci.skill_level_1 >= secondSkill);

		bool match = match_hero && match_star && match_level_star && match_skill0 && match_skill1;
		
		//< 각성초과조건 필요
		switch (type)
		{
			case HeroType.ID:
			// ID materials compare awakening with the hero data at the exact index vnum.
			// bOverTrans is set only for a transcended hero whose vnum is above the index.
			info.bOverAwaken = (ci.proto.Awaken > GameDataTable.Instance().GetHeroInfo(index_int).Awaken) ? true : false;
				info.bOverTrans = (ci.trans_level > 0 && ci.vnum > index_int) ? true : false;
				break;
			
			case HeroType.KIND:
			case HeroType.ALL:
				// KIND and ALL both compare awakening with the hero returned for index_int as a
				// kind.
				CHeroData heroInfo = GameDataTable.Instance().GetHeroKindInfo(index_int);				
				info.bOverAwaken = (ci.proto.Awaken > heroInfo.Awaken) ? true : false;
				break;

				case HeroType.ALL_1:
			info.bOverAwaken = (ci.proto.Awaken > 1 || ci.trans_level > 0) ? true : false;
				break;

			case HeroType.ALL_2:
			info.bOverAwaken = (ci.proto.Awaken > 2 || ci.trans_level > 0) ? true : false;
				break;
		}

		// The over-flags use strict greater-than while the match uses greater-or-equal. A hero
		// exactly at the requirement therefore matches with all four of these flags false.
		info.bOverStar = ci.star_rate > star;

		// 21.10.18 식보 조건 MAX 허용 수정 ( 2차 각성 후 MAX 레벨이 올라가기 때문 )
		if (levelStr == "MAX")
		{
			// Compares ci.level rather than ci.LEVEL, and the else branch parses levelStr
			// directly, so any non-numeric text other than "MAX" throws here.
			info.bOverLevel = ci.level > GameDataTable.Instance().GetStarMaxLevel(star, 0, 0);
		}
		else
		{
			info.bOverLevel = ci.level > (int.Parse(this.levelStr));
		}

		info.bOverSkillLevel0 = ci.skill_level_0 > firstSkill;
		info.bOverSkillLevel1 = ci.skill_level_1 > secondSkill;
		// True only for ID-type materials whose vnum shares the hero's block of ten, whether or
		// not the full match succeeded.
		info.bMatchBaseVnum	= match_hero_ID;

		return match;
	}
}
