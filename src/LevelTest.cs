/*
 * An editor and test tool that places heroes in the scene from the game data tables. CreatePlayer
 * is the shared step. It finds the scene object tagged "Place" whose index matches the requested
 * slot, instantiates the hero prefab there, then applies stats, skill data and AI. LoadData builds
 * the player party, and the arena party when asked, from inspector fields or from PlayerInfo
 * arrays with stat multipliers. LoadArenaGroup builds the parties from stored arena group data
 * instead. Every entry point first removes heroes already tagged Player or Monster, then
 * reinitializes the data table. When the editor is not playing, it destroys the table and
 * AssetBundleManager objects afterwards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CSDataLibrary;
using LitJson;

public class LevelTest : MonoBehaviour {
    public bool bLoadArenaPlayer = false;
	public bool bUseArenaGroup = false;
	/// <summary>
	/// A value of 0 leaves that side alone in LoadArenaGroup: its heroes are neither deleted nor
	/// created.
	/// </summary>
	public int playerGroup = 0;
	public int enemyGroup = 0;

	// JobGenerator에서 사용되는 파티 정보 쓰는 경우 사용되는 변수들
	[System.Serializable]
	public class PlayerInfo
	{
		public int vnum;        // 캐릭터 번호
		public int level = 1;		// 레벨
		/// <summary>
		/// The HP, ATK and DEF values are multipliers applied after the hero is created; 1 leaves
		/// the table stat as it is.
		/// </summary>
		public float HP = 1;		// HP 조절
		public float ATK = 1;       // ATK 조절
		public float DEF = 1;       // DEF 조절
    }
	public PlayerInfo[] Players = new PlayerInfo[6];	//내 파티 정보
	public PlayerInfo[] ArenaPlayers = new PlayerInfo[6];	// 아레나 파티 정보 (Monster Tag)

	/// <summary>
	/// A hero number of 0 leaves that slot empty; places 1 to 4 are filled from these fields.
	/// </summary>
	public int Player_1_No = 31;
	public int Player_1_Level = 1;
	public int Player_2_No = 22;
	public int Player_2_Level = 1;
	public int Player_3_No = 27;
	public int Player_3_Level = 1;
	public int Player_4_No = 33;
	public int Player_4_Level = 1;

	public int ArenaPlayer_1_No = 31;
	public int ArenaPlayer_1_Level = 1;
	public int ArenaPlayer_2_No = 22;
	public int ArenaPlayer_2_Level = 1;
	public int ArenaPlayer_3_No = 27;
	public int ArenaPlayer_3_Level = 1;
	public int ArenaPlayer_4_No = 33;
	public int ArenaPlayer_4_Level = 1;

	/// <summary>
	/// 플레이어나 몬스터 캐릭터데이타를 구성한다.
	/// </summary>
	/// <param name="vnum">캐릭터 번호</param>
	/// <param name="level">레벨</param>
	/// <param name="place">파티 번호 1~6</param>
	/// <param name="bEnemy">몬스터 여부</param>
	protected GameObject CreatePlayer(GameDataTable gdt, int vnum, int level, int place, bool bEnemy)
	{
		// 캐릭터위치 (바닥 몬스터 위치 1 ~ 6, 공중 몬스터 위치 6 ~ 12)
		GameObject[] placeObj = GameObject.FindGameObjectsWithTag("Place");
		// Keyed by PlaceIndex. Players use only PLAYER places and enemies use only ARENA_ENEMY
		// places. Two places of one type with the same index make Add throw.
		Dictionary<int, GameObject> dictPlace = new Dictionary<int, GameObject>();
		foreach (GameObject obj in placeObj)
		{
			CharacterPlace info = obj.GetComponent<CharacterPlace>();

			if (bEnemy == false)
			{
				if (info.PlaceType == CharacterPlace.EPLACE_TYPE.PLAYER)
					dictPlace.Add(info.PlaceIndex, obj);
				else
					continue;
			}
			else
			{
				if (bEnemy == true && info.PlaceType == CharacterPlace.EPLACE_TYPE.ARENA_ENEMY)
					dictPlace.Add(info.PlaceIndex, obj);
				else
					continue;
			}
		}

		CharacterStatInfo info2 = gdt.GetCharacterInfo(0, vnum, level, false);
		// The stored index is zero-based while place is one-based, so place 1 is stored as 0 but
		// looked up below as dictPlace[1].
		info2.PLACE_INDEX = place - 1;
		
        GameObject prefab = null;
        prefab = Resources.LoadAssetAtPath<GameObject>("Assets/data/Heroes/" + info2.prefab_path + ".prefab");

		if(prefab == null)
        {
            Debug.LogError(string.Format("Failed to load {0}", info2.prefab_path));
            return null;
        }

		// Throws if the scene has no place of the right type with this index.
		Transform placeObject = dictPlace[place].transform;
		Quaternion qt = Quaternion.AngleAxis(90, Vector3.up);
		// Players are turned 90 degrees about the up axis and enemies -90 degrees, so the two
		// sides face opposite ways.
		if (bEnemy)// 몬스터일 경우
			qt = Quaternion.AngleAxis(-90, Vector3.up);

		// A failed prefab load is logged and returns above, so prefab is not null here.
		GameObject newbie = Instantiate(prefab, placeObject.position, qt) as GameObject;

		newbie.name = prefab.name;

        if (newbie != null)
        {
            // The tag set here is what DeleteOldHeroes searches for on the next load.
            newbie.tag = (bEnemy ? "Monster" : "Player");
            newbie.layer = bEnemy ? LayerMask.NameToLayer("Monster") : LayerMask.NameToLayer("Player");
            newbie.GetComponent<PlayerController>().characterInfo = info2;
            newbie.GetComponent<PlayerController>().TestNo = info2.No;
        }

		Skill[] sk = newbie.GetComponents<Skill>();
		foreach (Skill skill in sk)
		{
			// Every skill component gets its level 1 data for its own slot; a missing row only
			// logs a warning.
			CHeroSkillLevelData data = gdt.GetSkillLevelData(skill.GetComponent<PlayerController>().TestNo, skill.Slot, 1);
			if (data != null)
				skill.ApplySkillData(data, null);
			else
				Debug.LogWarning(string.Format("Empty skill data. {0}:{1}", base.name, skill.Slot));
		}

		PassiveScript passive = newbie.GetComponent<PassiveScript>();
		if (passive)
		{
            // The passive uses slot 101 and the leader skill uses slot 102, both at level 1.
            CHeroSkillLevelData data = gdt.GetSkillLevelData(passive.GetComponent<PlayerController>().TestNo, 101, 1);
			if (data != null)
				passive.ApplySkillData(data, null);
			else
                Debug.LogWarning(string.Format("Empty skill data. {0}:{1}", base.name, 101));
		}

		LeaderScript ldPassive = newbie.GetComponent<LeaderScript>();
		if (ldPassive)
		{
            CHeroSkillLevelData data = gdt.GetSkillLevelData(ldPassive.GetComponent<PlayerController>().TestNo, 102, 1);
			if (data != null)
				ldPassive.ApplySkillData(data);
			else
                Debug.LogWarning(string.Format("Empty skill data. {0}:{1}", base.name, 102));
		}

        // An AI_Base is added only when the pattern is positive and its data exists; an existing
        // AI_Base is reused rather than duplicated.
        if (0 < info2.AIPattern)
		{
			CHeroAIData data = gdt.GetAI(info2.AIPattern);
			if (data != null)
			{
                if (newbie.GetComponent<AI_Base>() == null)
					newbie.AddComponent<AI_Base>();
				AI_Base ai_base = newbie.GetComponent<AI_Base>();
				ai_base.ApplyData(data);
			}
			else
				Debug.LogWarning( string.Format("Empty AI data. {0}:{1}", newbie.name, info2.AIPattern) );
		}
		return newbie;
	}

	public void LoadData()
	{
		DeleteOldHeroes();

        // Loads its own copy of the table prefab and destroys it at the end, unlike the other
        // loaders, which use GameDataTable.Instance().
        GameObject dataObj = Resources.LoadAssetAtPath<GameObject>("Assets/data/Tables/GameDataTable.prefab");
        GameObject obj = Instantiate(dataObj) as GameObject;
		GameDataTable gdt = obj.GetComponent<GameDataTable>();
		// Clearing the flag makes InitializeAll reload the tables even if they were loaded before.
		gdt.bInitialized = false;
		gdt.InitializeAll();

		// 내 파티 생성
		if(Player_1_No != 0)
			CreatePlayer(gdt, Player_1_No, Player_1_Level, 1, false);		// place 값은 1~6 (1부터 시작해서 넣어 주세요
		if(Player_2_No != 0)
			CreatePlayer(gdt, Player_2_No, Player_2_Level, 2, false);
		if(Player_3_No != 0)
			CreatePlayer(gdt, Player_3_No, Player_3_Level, 3, false);
		if(Player_4_No != 0)
			CreatePlayer(gdt, Player_4_No, Player_4_Level, 4, false);

		// 아레나 모드일경우 상대편 파티 생성
		if (bLoadArenaPlayer)
		{
            if (ArenaPlayer_1_No != 0)
                CreatePlayer(gdt, ArenaPlayer_1_No, ArenaPlayer_1_Level, 1, true);
            if (ArenaPlayer_2_No != 0)
                CreatePlayer(gdt, ArenaPlayer_2_No, ArenaPlayer_2_Level, 2, true);
            if (ArenaPlayer_3_No != 0)
                CreatePlayer(gdt, ArenaPlayer_3_No, ArenaPlayer_3_Level, 3, true);
            if (ArenaPlayer_4_No != 0)
                CreatePlayer(gdt, ArenaPlayer_4_No, ArenaPlayer_4_Level, 4, true);
		}

		DestroyImmediate(obj);
	}

/// <summary>
/// JobGenerator에서 돌릴 때 사용되는 LoadData 함수
/// </summary>
	public void LoadData(PlayerInfo[] players, PlayerInfo[] arenaPlayers = null)
	{
		DeleteOldHeroes();

		GameDataTable gdt = GameDataTable.Instance();
		gdt.bInitialized = false;
		gdt.InitializeAll();
		// Array slot i goes to place i + 1, and a vnum of 0 skips the slot.
		for (int i = 0; i < players.Length; i++)
		{
			PlayerInfo info = players[i];
			if (info.vnum != 0)
			{
				GameObject monster = CreatePlayer(gdt, info.vnum, info.level, i + 1, false);
				if (monster == null)
					continue;
				PlayerController pc = monster.GetComponent<PlayerController>();
				// Multipliers are applied to the table stats and rounded. HP 1234 with a
				// multiplier of 1.5 becomes 1851; ATK 100 with 0.333 becomes 33.
				pc.characterInfo.HP = Mathf.RoundToInt(pc.characterInfo.HP * info.HP);
				// HP and HPMaximum use the same multiplier so their ratio stays about the same.
				pc.characterInfo.HPMaximum = Mathf.RoundToInt(pc.characterInfo.HPMaximum * info.HP);
				pc.characterInfo.ATK = Mathf.RoundToInt(pc.characterInfo.ATK * info.ATK);
                pc.characterInfo.DEF = Mathf.RoundToInt(pc.characterInfo.DEF * info.DEF);
			}
		}

		if (arenaPlayers != null)
		{
			for (int i = 0; i < arenaPlayers.Length; i++)
			{
				PlayerInfo info = arenaPlayers[i];
				if (info.vnum != 0)
				{
					GameObject monster = CreatePlayer(gdt, info.vnum, info.level, i + 1, true);
					if (monster == null)
						continue;
					PlayerController pc = monster.GetComponent<PlayerController>();
					pc.characterInfo.HP = Mathf.RoundToInt(pc.characterInfo.HP * info.HP);
					pc.characterInfo.HPMaximum = Mathf.RoundToInt(pc.characterInfo.HPMaximum * info.HP);
					pc.characterInfo.ATK = Mathf.RoundToInt(pc.characterInfo.ATK * info.ATK);
					pc.characterInfo.DEF = Mathf.RoundToInt(pc.characterInfo.DEF * info.DEF);
				}
			}
		}

		// 실전중이 아닐 때만
        if (!Application.isPlaying)
        {          
            DestroyImmediate(gdt.gameObject);
            DestroyImmediate(AssetBundleManager.Instance().gameObject);
        }
	}

	/// <summary>
	/// Uses DestroyImmediate so old heroes are removed before the new ones are created in the same
	/// call.
	/// </summary>
	protected void DeleteOldHeroes(bool bPlayer = true, bool bEnemy = true)
	{
		if (bPlayer)
		{
            GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
			foreach (GameObject player in players)
			{
				DestroyImmediate(player);
			}
		}
		if (bEnemy)
		{
			GameObject[] enemys = GameObject.FindGameObjectsWithTag("Monster");
			foreach (GameObject enemy in enemys)
			{
				DestroyImmediate(enemy);
			}
		}
	}
	
	public void LoadArenaGroup()
	{
		// Clears only the sides that will be rebuilt, so a side whose group is 0 keeps its current
		// heroes.
		DeleteOldHeroes(playerGroup != 0 ? true : false,  enemyGroup != 0 ? true : false);

		GameDataTable gdt = GameDataTable.Instance();
		gdt.bInitialized = false;
		gdt.InitializeAll();

		if (playerGroup != 0)
			InstantiateArenaGroup(playerGroup, false);
		if (enemyGroup != 0)
			InstantiateArenaGroup(enemyGroup, true);

        if (!Application.isPlaying)
        {          
            DestroyImmediate(gdt.gameObject);
            DestroyImmediate(AssetBundleManager.Instance().gameObject);
        }
    }

	protected void InstantiateArenaGroup(int group, bool bEnemy)
	{
		// Either lookup returning null logs an error and creates no heroes for this side.
		Dictionary<long, CharacterInformation> heroes = GameDataTable.Instance().GetArenaHeroInfo(group);

		if (heroes == null)
		{
			Debug.LogError("[InstantiateArenaGroup] Info is null");
			return;
		}
		Party party = GameDataTable.Instance().GetArenaPartyInfo(group);
		if (party == null)
		{
			Debug.LogError("[InstantiateArenaGroup] Party is null");
			return;
		}
		foreach (CharacterInformation hero in heroes.Values)
		{
			// The party slot lookup by hero id gives the one-based place passed to CreatePlayer.
			int place = party.GetPartySlot(hero.id);
			GameObject newbie = CreatePlayer(GameDataTable.Instance(), hero.vnum, hero.level, place, bEnemy);
			if (newbie == null)
				continue;
			PlayerController pc = newbie.GetComponent<PlayerController>();
			int placeIndex = pc.characterInfo.PLACE_INDEX;
			// Replaces the table stats with the stored hero stats but restores the place index
			// that CreatePlayer set.
			pc.characterInfo = hero.STAT;
			pc.characterInfo.PLACE_INDEX = placeIndex;
			Skill[] sk = newbie.GetComponents<Skill>();
			foreach (Skill skill in sk)
			{
				// Only slots 0 and 1 are given the hero's stored skill levels. The passive and
				// leader skills keep the level 1 data from CreatePlayer.
				if (skill.Slot == 0)
				{
					skill.Level = hero.skill_level_0;
					CHeroSkillLevelData data = GameDataTable.Instance().GetSkillLevelData(hero.vnum, 0, hero.skill_level_0);
					if (data != null)
						skill.ApplySkillData(data, null);
				}
				if (skill.Slot == 1)
				{
					skill.Level = hero.skill_level_1;
					CHeroSkillLevelData data = GameDataTable.Instance().GetSkillLevelData(hero.vnum, 1, hero.skill_level_1);
					if (data != null)
						skill.ApplySkillData(data, null);
				}
			}
			// party.leader is zero-based; a hero at place 3 becomes leader when party.leader is 2.
			if (party.leader == place - 1)
			{
				pc.Leader = true;
			}
		}
	}

}
