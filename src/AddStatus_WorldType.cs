/*
 * Holds a list of stat bonuses tied to a world category and adds them to a CharacterStatInfo when
 * the current WORLD_TYPE falls in that category. IsApplyWorld maps each category to the world
 * types it covers. Apply checks that once, then applies every entry in list order.
 */
using UnityEngine;
using System.Collections.Generic;

using CSBillingDataLibrary;

public class AddStatus_WorldType : MonoBehaviour
{
    /// <summary>
    /// NONE matches no branch in IsApplyWorld, so a component left at NONE applies nothing.
    /// </summary>
    public WorldType worldType;
    public enum WorldType
    {
        NONE,
        ALL,
        Dungeon,
        Arena,
        GuildArena,
        Raid,
        Advent,
        GoldenCat,
        Exam,
        Culvert,
        Soul,
        Prop,
		Guerilla,
		WorldBoss,
        #region 거대던전 옵션
        /// <summary>
        /// PVP covers every arena and guild arena world, and Tower covers CULVERT and EXAM, so
        /// these overlap the single-mode categories.
        /// </summary>
        PVP, 
        Tower,
        #endregion
    }
    public enum LeaderType
    {
        None,
        HPPercent,		// 체력              추가 수치
        HPPoint,		// 체력              추가 포인트		
        AttackPercent,	// 물리 마법 공격력 추가 수치
        AttackPoint,	// 물리 마법 공격력 추가 포인트
        DefPercent,		// 물리 마법 방어력 추가 수치			
        DefPoint,		// 물리 마법 방어력 추가 포인트		
        CriRate,		// 치명타율			추가 수치	
        CriDamage,		// 치명타 데미지     추가 수치	
        AccuracyRate,	// 명중률			추가 변화 수치
        ResistRate,		// 저항율            추가 변화 수치
        AttackSpeed,	// 공격 속도         추가 수치
        RecoveryRate,	// 회복력			추가 수치	
        MoveSpeed,		// 이동속도			추가 수치	
    }

    [System.Serializable]
    public struct AddType
    {
        public LeaderType type;
        public float amount;
    }

    /// <summary>
    /// Applied in list order, so two percent entries of the same stat compound.
    /// </summary>
    public List<AddType> addType;

    /// <summary>
    /// Returns true only for ALL or when curWorld is among the types listed for that category;
    /// anything else falls through to false.
    /// </summary>
    public static bool IsApplyWorld(WorldType worldType, WORLD_TYPE curWorld)
    {
        bool isApply = false;

        if (worldType == WorldType.ALL)
        {
            isApply = true;
        }
        else if (worldType == WorldType.Dungeon && curWorld == WORLD_TYPE.ADVENTURE)
        {
            isApply = true;
        }
        else if (worldType == WorldType.Arena)
        {
            if (curWorld == WORLD_TYPE.ARENA_OFFENSE || curWorld == WORLD_TYPE.ARENA_DEFENCE_DECK || curWorld == WORLD_TYPE.FRIEND_BATTLE || curWorld == WORLD_TYPE.ARENATWO)
            {
                isApply = true;
            }
        }
        else if (worldType == WorldType.GuildArena)
        {
            if (curWorld == WORLD_TYPE.GUILDARENA || curWorld == WORLD_TYPE.GUILDARENA_DEFENCE_DECK)
            {
                isApply = true;
            }
        }
        else if (worldType == WorldType.Raid)
        {
            if (curWorld == WORLD_TYPE.GUILDRAID || curWorld == WORLD_TYPE.GUILDPRACTICE || curWorld == WORLD_TYPE.GUILDPRACTICE_CONTINUE)
            {
                isApply = true;
            }
        }
        else if (worldType == WorldType.Advent)
        {
            if (curWorld == WORLD_TYPE.ADVENT)
            {
                isApply = true;
            }
        }
        else if (worldType == WorldType.GoldenCat)
        {
            if (curWorld == WORLD_TYPE.GOLDENCAT)
            {
                isApply = true;
            }
        }
        else if (worldType == WorldType.Exam)
        {
            if (curWorld == WORLD_TYPE.EXAM)
            {
                isApply = true;
            }
        }
        else if (worldType == WorldType.Culvert)
        {
            if (curWorld == WORLD_TYPE.CULVERT)
            {
                isApply = true;
            }
        }
        else if (worldType == WorldType.Soul)
        {
            if (curWorld == WORLD_TYPE.SOUL)
            {
                isApply = true;
            }
        }
        else if (worldType == WorldType.Prop)
        {
            if (curWorld == WORLD_TYPE.PROP)
            {
                isApply = true;
            }
        }
        else if( worldType == WorldType.Guerilla )
        {
            if( curWorld == WORLD_TYPE.GUERILLA )
            {
                isApply = true;
            }
        }
		else if( worldType == WorldType.WorldBoss )
		{
			if( curWorld == WORLD_TYPE.WORLDBOSS )
			{
				isApply = true;
			}
		}
        else if (worldType == WorldType.PVP)
        {
            if (curWorld == WORLD_TYPE.ARENA_OFFENSE || curWorld == WORLD_TYPE.ARENA_DEFENCE_DECK || curWorld == WORLD_TYPE.FRIEND_BATTLE || curWorld == WORLD_TYPE.ARENATWO || curWorld == WORLD_TYPE.GUILDARENA || curWorld == WORLD_TYPE.GUILDARENA_DEFENCE_DECK)
            {
                isApply = true;
            }
        }
        else if (worldType == WorldType.Tower)
        {
            if (curWorld == WORLD_TYPE.CULVERT || curWorld == WORLD_TYPE.EXAM)
            {
                isApply = true;
            }
        }

        return isApply;
    }

    public void Apply(WORLD_TYPE world, CharacterStatInfo info)
    {
        bool isApply = IsApplyWorld(worldType, world);

        if (isApply)
        {
            for (int i = 0; i < addType.Count; i++)
            {
                LeaderType type = addType[i].type;
                float amount = addType[i].amount;

                switch (type)
                {
                    case LeaderType.HPPercent:		// 체력			   추가 수치
                        // Percent bonuses are truncated to int, e.g. HPMaximum 1000 with amount
                        // 0.15 adds 150 to give 1150, and current HP is reset to that full new
                        // maximum.
                        info.HPMaximum += (int)(info.HPMaximum * amount);
                        info.HP = info.HPMaximum;
                        break;
                    case LeaderType.HPPoint:		// 체력			   추가 포인트		
                        info.HPMaximum += (int)amount;
                        info.HP = info.HPMaximum;
                        break;
                    case LeaderType.AttackPercent:	// 물리 마법 공격력 추가 수치
                        // Compounds with earlier entries, e.g. two 0.1 entries on ATK 100 give
                        // 110, then 121.
                        info.ATK += (int)(info.ATK * amount);
                        break;
                    case LeaderType.AttackPoint:	// 물리 마법 공격력 추가 포인트
                        info.ATK += (int)amount;
                        break;
                    case LeaderType.DefPercent:		// 물리 마법 방어력 추가 수치			
                        info.DEF += (int)(info.DEF * amount);
                        break;
                    case LeaderType.DefPoint:		// 물리 마법 방어력 추가 포인트		
                        info.DEF += (int)amount;
                        break;
                    case LeaderType.CriRate:		// 치명타율      	추가 수치	
                        // Rate bonuses are added directly, not scaled by the current value.
                        info.CriRate += amount; break;
                    case LeaderType.CriDamage:		// 치명타 데미지    추가 수치	
                        info.CriDmgRate += amount;
                        break;
                    case LeaderType.AccuracyRate:	// 명중률      	추가 변화 수치
                        info.AccuracyRate += amount;
                        break;
                    case LeaderType.ResistRate:		// 저항율      	추가 변화 수치
                        info.ResistRate += amount;
                        break;
                    case LeaderType.AttackSpeed:	// 공격 속도		추가 수치
                        // Scaled by the current speed and kept as a float, with no truncation.
                        info.AtkSpeed += info.AtkSpeed * amount;
                        break;
                    case LeaderType.RecoveryRate:	// 회복력      	추가 수치	
                        info.RecoveryRate += amount;
                        break;
                    case LeaderType.MoveSpeed:		// 이동속도    	추가 수치	
                        info.MoveSpeed += amount;
                        break;
                }
            }
        }
    }
}
