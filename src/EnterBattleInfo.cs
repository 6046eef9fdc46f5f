using UnityEngine;
using System.Collections.Generic;
using CSDataLibrary;

/// <summary>
/// Battle entry state, kept on the "enterBattleInfo" object that survives the scene load:
/// the stage entered, the loaded prefabs, the arena opponent and the world boss parties with
/// their leader and passive buffs.
/// </summary>
public class EnterBattleInfo : MonoBehaviour
{
	/// <summary>
	/// Leader buff of one world boss party (from its leader's skill 102) and its passive counts.
	/// </summary>
	public class PartyBuffInfo
	{
		public LeaderScript.LeaderType Type;
		public float Amount;
		public int JobFlags = -1;
		public int PropertyFlags = -1;
		public PartyPassiveInfo passiveInfo = new PartyPassiveInfo();
	}

	/// <summary>
	/// Heroes of one party counted by job, kinship and property, for the kinship passives.
	/// </summary>
	public class PartyPassiveInfo
	{
		public Dictionary<JOB_TYPE, int> dicJob = new Dictionary<JOB_TYPE, int>();
		public Dictionary<int, int> dicKinship = new Dictionary<int, int>();
		public Dictionary<PROPERTY_TYPE, int> dicProp = new Dictionary<PROPERTY_TYPE, int>();
	}

	public WORLD_TYPE world;
	public DUNGEON_DIFFICULTY difficult;
	public int Act;
	public int Stage;
	public List<long> ignore_uids;

	public Dictionary<string, GameObject> LoadedPrefabs = new Dictionary<string, GameObject>();
	public Dictionary<string, GameObject> LoadedMobPrefabs = new Dictionary<string, GameObject>();
	public List<GameObject> heroes;

	public GuildRaidInfo raidInfo;

	public CArenaDefine.ARENA_TIER arenaTier;
	public int arenaOpponentLeaderSlot;
	public CharacterInformation[] arenaOpponentHeroes;
	public string arenaOpponentName;
	public int arenaOpponentLV;
	public long arenaOpponentNFGUID;
	public bool bHallOfAnena;

	public Party[] WorldBossParties;
	public Dictionary<long, long> WorldBossScoreTable;
	// (party index, slot) -> face of the hero in that slot of a later party.
	public Dictionary<KeyValuePair<int, int>, string> nextPartyFace;
	public Dictionary<int, PartyBuffInfo> partyBuffInfo;

	/// <summary>
	/// Records the leader buff of party partyIndex from its leader skill row. The row holds two
	/// buff slots like LeaderScript; as there, the second slot wins when it applies to this world,
	/// else the first when it applies, else the party gets no buff (type None).
	/// </summary>
	public void ApplyLeaderBuff(CHeroSkillLevelData data, int partyIndex, WORLD_TYPE curWorld)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		if (data.Params != null)
		{
			foreach (KeyValuePairString p in data.Params)
			{
				values[p.Key] = p.Value;
			}
		}

		PartyBuffInfo info = GetPartyBuffInfo(partyIndex);
		info.Type = LeaderScript.LeaderType.None;
		info.Amount = 0.0f;
		if (AddStatus_WorldType.IsApplyWorld(ParseEnum(values, "World2", AddStatus_WorldType.WorldType.NONE), curWorld))
		{
			info.Type = ParseEnum(values, "Type2", LeaderScript.LeaderType.None);
			info.Amount = ParseFloat(values, "Amount2");
			info.JobFlags = ParseJobFlags(values, "JobFlag2");
			info.PropertyFlags = ParsePropertyFlags(values, "PropertyFlags2");
		}
		else if (AddStatus_WorldType.IsApplyWorld(ParseEnum(values, "World", AddStatus_WorldType.WorldType.NONE), curWorld))
		{
			info.Type = ParseEnum(values, "Type", LeaderScript.LeaderType.None);
			info.Amount = ParseFloat(values, "Amount");
			info.JobFlags = ParseJobFlags(values, "JobFlags");
			info.PropertyFlags = ParsePropertyFlags(values, "PropertyFlags");
		}
	}

	/// <summary>
	/// Counts one hero of party partyIndex by job, kinship and property.
	/// </summary>
	public void ApplyPassiveBuff(CHeroData proto, int partyIndex)
	{
		PartyPassiveInfo passive = GetPartyBuffInfo(partyIndex).passiveInfo;

		int count;
		passive.dicJob.TryGetValue(proto.Job, out count);
		passive.dicJob[proto.Job] = count + 1;
		passive.dicKinship.TryGetValue(proto.Kinship, out count);
		passive.dicKinship[proto.Kinship] = count + 1;
		passive.dicProp.TryGetValue(proto.Prop, out count);
		passive.dicProp[proto.Prop] = count + 1;
	}

	PartyBuffInfo GetPartyBuffInfo(int partyIndex)
	{
		if (partyBuffInfo == null)
		{
			partyBuffInfo = new Dictionary<int, PartyBuffInfo>();
		}
		PartyBuffInfo info;
		if (!partyBuffInfo.TryGetValue(partyIndex, out info))
		{
			info = new PartyBuffInfo();
			partyBuffInfo.Add(partyIndex, info);
		}
		return info;
	}

	static T ParseEnum<T>(Dictionary<string, string> values, string key, T fallback) where T : struct
	{
		string value;
		T result;
		if (values.TryGetValue(key, out value) && System.Enum.TryParse(value, true, out result))
		{
			return result;
		}
		return fallback;
	}

	static float ParseFloat(Dictionary<string, string> values, string key)
	{
		string value;
		float result;
		if (values.TryGetValue(key, out value) && float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
		{
			return result;
		}
		return 0.0f;
	}

	// Flag cells are colon-separated "1"/"0" entries, read as in LeaderScript.ApplySkillData;
	// a missing cell leaves every job (-1).
	static int ParseJobFlags(Dictionary<string, string> values, string key)
	{
		string value;
		if (!values.TryGetValue(key, out value) || string.IsNullOrEmpty(value))
		{
			return -1;
		}
		LeaderScript.JobFlag[] order = { LeaderScript.JobFlag.Healer, LeaderScript.JobFlag.Ranged, LeaderScript.JobFlag.Support, LeaderScript.JobFlag.Melee, LeaderScript.JobFlag.Tanker };
		return ParseFlags(value, System.Array.ConvertAll(order, f => (int)f));
	}

	static int ParsePropertyFlags(Dictionary<string, string> values, string key)
	{
		string value;
		if (!values.TryGetValue(key, out value) || string.IsNullOrEmpty(value))
		{
			return -1;
		}
		LeaderScript.PropertyTypeFlag[] order = { LeaderScript.PropertyTypeFlag.Fire, LeaderScript.PropertyTypeFlag.Water, LeaderScript.PropertyTypeFlag.Forest, LeaderScript.PropertyTypeFlag.Light, LeaderScript.PropertyTypeFlag.Dark };
		return ParseFlags(value, System.Array.ConvertAll(order, f => (int)f));
	}

	static int ParseFlags(string value, int[] bits)
	{
		string[] flagList = value.Split(':');
		int flags = 0;
		for (int i = 0; i < bits.Length && i < flagList.Length; ++i)
		{
			if (flagList[i] == "1")
			{
				flags |= bits[i];
			}
		}
		return flags;
	}
}
