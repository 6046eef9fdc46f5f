/*
 * Answers the game's data requests locally, without a server, by reading the static tables in
 * GameDataTable and changing in-memory user state such as userinfo, charInfo, the summon
 * resources, the item and grinder dictionaries and the generated forum posts. Most coroutines
 * first yield WaitForRandom and then change state or call their response callback. Reward grants
 * take two paths: SetRewardInformation adds each reward to a RewardInformation that is sent back
 * to the caller, and CreateReward applies the same reward to the user's resources. The quest,
 * chapter and attendance methods call these per reward. The user and guild forum methods share one
 * generated post list, which is rebuilt whenever the requested content or guild id changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using CSDataLibrary;
using RPG_STAT_ENUM = CSDataLibrary.ITEM_STAT;

public partial class UserDataManagerStandalone : UserDataManager
{
	/// <summary>
	/// Adds one reward to info without touching user state; CreateReward applies it. Values arrive
	/// as strings, and a value that does not parse counts as 0. Reward types without a case here,
	/// such as SOUL_COIN, leave info unchanged.
	/// </summary>
	protected void SetRewardInformation(CSDataLibrary.REWARD_TYPE reward, string value0, string value1, RewardInformation info)
	{
		// NONE marks an empty reward slot, so quests with fewer than three rewards pass through
		// here at no cost.
		if (reward == CSDataLibrary.REWARD_TYPE.NONE)
			return;

		int val0 = 0;
		int val1 = 0;
		int.TryParse(value0, out val0);
		int.TryParse(value1, out val1);

		switch(reward)
		{
		case CSDataLibrary.REWARD_TYPE.HERO:
			// val0 is the hero table id. Only the vnum is copied into the new
			// CharacterInformation.
			CHeroData heroData = GameDataTable.Instance().GetHeroInfo(val0);
			CharacterInformation charInfo = new CharacterInformation();
			charInfo.vnum = heroData.vnum;
			if(info.HERO == null)
				info.HERO = new List<CharacterInformation>();
			
			info.HERO.Add(charInfo);
			break;
		case CSDataLibrary.REWARD_TYPE.GEM_RED:
		case CSDataLibrary.REWARD_TYPE.GEM_BLUE:
		case CSDataLibrary.REWARD_TYPE.GEM_GREEN:
		case CSDataLibrary.REWARD_TYPE.GEM_YELLOW:
		case CSDataLibrary.REWARD_TYPE.GEM_GRAY:
		case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
			
			// The temporary dictionary holds one entry, so the loop below runs once. Its effect is
			// to add val0 to info.GEM under gemkey.
			Dictionary<string, int> gem = new Dictionary<string, int>();
			string[] reward01 = reward.ToString().Split('_');
			// Keeps the first two parts of the enum name, so GEM_RED gives the key "GEM_RED".
			string gemkey = reward01[0] +"_"+reward01[1] ;
			gem.Add(gemkey, val0);
			
			if(info.GEM == null)
				info.GEM = new Dictionary<string, int>();


			foreach(KeyValuePair<string, int> pair in gem)
			{
				if(!info.GEM.ContainsKey(gemkey))
					info.GEM.Add(gemkey, pair.Value);
				else
					info.GEM[gemkey] += pair.Value;
			}
			break;
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_RED:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_BLUE:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_GREEN:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_YELLOW:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_GRAY:
			
			Dictionary<string, int> soulstone = new Dictionary<string, int>();
			string[] reward02 = reward.ToString().Split('_');
			// Example: SOULSTONE_RED with value0 "3" gives "SOULSTONE_RED_3". The raw value0
			// string is part of the key, and val1 is the amount added.
			string targetKey = "SOULSTONE_"+reward02[1].ToUpper() + "_" + value0;

			soulstone.Add(targetKey, val1);

			if(info.SOULSTONE == null)
				info.SOULSTONE = new Dictionary<string, int>();

			foreach(KeyValuePair<string, int> pair in soulstone)
			{
				// Repeated rewards with the same key add up instead of replacing each other.
				if(!info.SOULSTONE.ContainsKey(targetKey))
					info.SOULSTONE.Add(targetKey, pair.Value);
				else
					info.SOULSTONE[targetKey] += pair.Value;
			}
			break;
		case CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL:
			info.NORMAL_SCROLL += val0;
			break;
		case CSDataLibrary.REWARD_TYPE.RARE_SCROLL:
			info.RARE_SCROLL += val0;
			break;

		case CSDataLibrary.REWARD_TYPE.GOLD:
			info.GOLD += val0;
			break;
		case CSDataLibrary.REWARD_TYPE.CASH:
			info.CASH += val0;
			break;
		case CSDataLibrary.REWARD_TYPE.EXP:
			info.EXP += val0;
			break;
		case CSDataLibrary.REWARD_TYPE.USER_EXP:
			info.USER_EXP += val0;
			break;
		case CSDataLibrary.REWARD_TYPE.FRIENDSHIP:
			info.FRIENDSHIP += val0;
			break;
		case CSDataLibrary.REWARD_TYPE.HONOR:
			info.HONOR += val0;
			break;
		case CSDataLibrary.REWARD_TYPE.KEY:
			// The reward type KEY is counted in DUNGEON_COST, ARENA_KEY in ARENA_COST and
			// ADVENT_KEY in ADVENT_COST.
			info.DUNGEON_COST += val0;
			break;
		case CSDataLibrary.REWARD_TYPE.ARENA_KEY:
			info.ARENA_COST += val0;
			break;
		case CSDataLibrary.REWARD_TYPE.GOLDEN_TICKET:
			info.GOLDEN_TICKET += val0;
			break;
		case CSDataLibrary.REWARD_TYPE.ADVENT_KEY:
			info.ADVENT_COST += val0;
			break;
		default:
			break;


		}
	}

	/// <summary>
	/// id must match a quest in questInfos. Its proto_id selects the table row, whose three reward
	/// slots are both reported and granted before the quest is marked FINISH.
	/// </summary>
	public override IEnumerator GetQuestReward(long id, Action<RewardInformation> response)
	{
		yield return WaitForRandom();

		QuestInformation selectedQuest = null;

		foreach(QuestInformation info in questInfos.Values)
		{
			if(info.id == id)
			{
				selectedQuest = info;
				break;
			}
		}

		CQuestData quest = GameDataTable.Instance().GetQuestData(selectedQuest.proto_id);

		// The three parallel arrays line up slot i's type with its two values for the loop below.
		REWARD_TYPE[] types = {quest.reward_0_type, quest.reward_1_type, quest.reward_2_type};
		string[] value0 = {quest.reward_0_value_0, quest.reward_1_value_0, quest.reward_2_value_0};
		string[] value1 = {quest.reward_0_value_1, quest.reward_1_value_1, quest.reward_2_value_1};
		RewardInformation rewardInfo = new RewardInformation();
		for(int i = 0 ; i < 3 ; i++)
		{
			SetRewardInformation(types[i],  value0[i], value1[i], rewardInfo);
			int rewardValue0, rewardValue1;
			// These values are parsed again because CreateReward takes ints, while
			// SetRewardInformation parses the strings itself.
			int.TryParse(value0[i], out rewardValue0);
			int.TryParse(value1[i], out rewardValue1);
			CreateReward(types[i], rewardValue0, rewardValue1);
			// This runs on every pass through the loop, and the status ends as FINISH after the
			// three slots.
			selectedQuest.status = QUEST_STATUS.FINISH;
		}


		response(rewardInfo);
	}

	/// <summary>
	/// Builds chapter mission entries for the county-1 rows of the chapter reward table and appends
	/// them to chapterRewardInfos. Each one is marked COMPLETED, so the reward can be claimed
	/// through GetChapterReward.
	/// </summary>
	public override IEnumerator GetChapterRewardInfo()
	{

		yield return WaitForRandom();
		CChapterRewardData[] allChapterRewards = GameDataTable.Instance().GetAllChapterRewardData();

		int desired_county = 1;

		List<CChapterRewardData> selectedChapterRewards = new List<CChapterRewardData>();
		foreach(CChapterRewardData v in allChapterRewards)
		{
			if(v.County == desired_county)
			{
				selectedChapterRewards.Add(v);
			}
		}
		// Entry ids start at 800 and go up by one per selected row, so the third row gets 802.
		// GetChapterReward looks entries up by this id.
		long id = 800;
		foreach(CChapterRewardData v in selectedChapterRewards)
		{
			ChapterMissionInformation chapterRewardInfo = new ChapterMissionInformation();
			chapterRewardInfo.id = id;
			chapterRewardInfo.proto_id = v.id;
			// The int overload of Random.Range excludes its upper bound, so count falls between 0
			// and 29.
			chapterRewardInfo.count = UnityEngine.Random.Range(0, 30);
			chapterRewardInfo.status = QUEST_STATUS.COMPLETED;

			chapterRewardInfos.Add(chapterRewardInfo);
			id++;
		}

		yield return null;
	}
	/// <summary>
	/// id must be one of the entry ids made by GetChapterRewardInfo. Only the proto's first reward
	/// slot is granted, and the entry then becomes FINISH.
	/// </summary>
	public override IEnumerator GetChapterReward(long id, Action<RewardInformation> response)
	{
		yield return WaitForRandom();

		ChapterMissionInformation info = null;

		foreach(ChapterMissionInformation v in chapterRewardInfos)
		{
			if(v.id == id)
			{
				info = v;
				break;
			}
		}

		RewardInformation reward = new RewardInformation();

		// The proto values are ints here. They are turned into strings because
		// SetRewardInformation parses strings back to ints.
		SetRewardInformation(info.proto.reward_0_type, info.proto.reward_0_value_0.ToString(), info.proto.reward_0_value_1.ToString(), reward);
		CreateReward(info.proto.reward_0_type, info.proto.reward_0_value_0, info.proto.reward_0_value_1);
		info.status = QUEST_STATUS.FINISH;
		response(reward);
	}



	/// <summary>
	/// Applies a reward to the user's in-memory resources. Types without a case, including EXP,
	/// USER_EXP, HONOR and the arena and advent keys, change nothing here.
	/// </summary>
	void CreateReward(CSDataLibrary.REWARD_TYPE type, int value0, int value1)
	{
		switch(type)
		{
		case CSDataLibrary.REWARD_TYPE.HERO:
			// For heroes, value0 and value1 are passed to CreateHero unchanged.
			CreateHero(value0, value1);
			break;
		case CSDataLibrary.REWARD_TYPE.GEM_RED:
		case CSDataLibrary.REWARD_TYPE.GEM_BLUE:
		case CSDataLibrary.REWARD_TYPE.GEM_GREEN:
		case CSDataLibrary.REWARD_TYPE.GEM_YELLOW:
		case CSDataLibrary.REWARD_TYPE.GEM_GRAY:
		case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:

			string[] reward01 = type.ToString().Split('_');
			// Swaps the two parts of the name to match the GEM_TYPE names, so GEM_RED becomes
			// "RED_GEM". Enum.Parse throws if GEM_TYPE has no member with that name.
			string gemkey = reward01[1] +"_"+reward01[0] ;
			GEM_TYPE gem_type = (GEM_TYPE)System.Enum.Parse(typeof(GEM_TYPE), gemkey);
			GemInformation gemInfo = userGemInfo.GetGemInformation(gem_type);
			// value0 indexes the gem's count array, and value1 is added at that index.
			gemInfo.count[value0] += value1;

			break;
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_RED:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_BLUE:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_GREEN:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_YELLOW:
		case CSDataLibrary.REWARD_TYPE.SOULSTONE_GRAY:
			string[] reward02 = type.ToString().Split('_');
			// SOULSTONE_BLUE becomes "soul_stone_blue", the name that SOULSTONENAME_TO_INDEX maps
			// to a slot in soul_stones.
			string soulstonename = "soul_stone_" + reward02[1].ToLower();
			int targetIndex = userSummonResourceInformation.SOULSTONENAME_TO_INDEX(soulstonename);
			userSummonResourceInformation.soul_stones[targetIndex] += value0 ;
			break;
		case CSDataLibrary.REWARD_TYPE.NORMAL_SCROLL:
			userSummonResourceInformation.normal_scroll += value0 ;
			break;
		case CSDataLibrary.REWARD_TYPE.RARE_SCROLL:
			userSummonResourceInformation.rare_scroll += value0 ;
			break;
		case CSDataLibrary.REWARD_TYPE.FRIENDSHIP:
			userinfo.friendshipScore += value0 ;
			break;
		case CSDataLibrary.REWARD_TYPE.KEY:
			userinfo.dungeonCost += value0 ;
			break;
		case CSDataLibrary.REWARD_TYPE.GOLD:
			userinfo.gold += value0 ;
			break;
		case CSDataLibrary.REWARD_TYPE.CASH:
			userinfo.cash += value0 ;
			break;
		case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
			userinfo.soulcoin += value0 ;
			break;

		}
	}

	public override IEnumerator UseScenarioHero(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, List<int> slots, Action<bool> response)
	{
		yield return WaitForRandom();
		// The scenario heroes here are never used up (GetScenarioHeroInfo gives them unused), so
		// the use is granted.
		response(true);
		yield return null;
	}

    /// <summary>
    /// Builds the stage's scenario hero record for the current user from the table row for world,
    /// act, stage and difficulty. It returns the heroes whose INFO slots are set.
    /// </summary>
    public override IEnumerator GetScenarioHeroInfo(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, Action<List<CharacterInformationScenario>> response)
    {
        yield return WaitForRandom();

        CScenarioHeroData scenarioHeroData = GameDataTable.Instance().GetScenarioHeroData(world, act, stage, difficult);

        ScenarioHeroInformation scenarioHeroes = new ScenarioHeroInformation() { owner = userinfo.nfguid, proto_id = scenarioHeroData.id };
        // DateTime(0) is the minimum date and is used as the never-used value for all five hero
        // slots.
        scenarioHeroes.hero1UseDate = new DateTime(0);
        scenarioHeroes.hero2UseDate = new DateTime(0);
        scenarioHeroes.hero3UseDate = new DateTime(0);
        scenarioHeroes.hero4UseDate = new DateTime(0);
        scenarioHeroes.hero5UseDate = new DateTime(0);

        List<CharacterInformationScenario> retHeroList = new List<CharacterInformationScenario>();
        // Slots whose INFO is null are skipped. The list keeps slot order 1 to 5 and can be
        // shorter than five.
        if (scenarioHeroes.INFO_1 != null)
        {
            retHeroList.Add(scenarioHeroes.INFO_1);
        }
        if (scenarioHeroes.INFO_2 != null)
        {
            retHeroList.Add(scenarioHeroes.INFO_2);
        }
        if (scenarioHeroes.INFO_3 != null)
        {
            retHeroList.Add(scenarioHeroes.INFO_3);
        }
        if (scenarioHeroes.INFO_4 != null)
        {
            retHeroList.Add(scenarioHeroes.INFO_4);
        }
        if (scenarioHeroes.INFO_5 != null)
        {
            retHeroList.Add(scenarioHeroes.INFO_5);
        }

        response(retHeroList);


        yield return null;


    }

    /// <summary>
    /// Replaces TestContentData with a random set of posts and resets TestForumInfo for ContentId.
    /// Every forum method calls it when the content id changes.
    /// </summary>
    protected void GenerateTestForumData(long ContentId)
    {
        // The int Range excludes 100, so between 1 and 99 posts are made.
        int count = UnityEngine.Random.Range(1, 100);
        string[] rancharix = { "김", "이", "박", "우", "채", "야호", "맨", "걸", "맥", "스", "록", "타" };

        List<string> nicknames = new List<string>();
        // Each of the ten tries joins three random pieces. Duplicate names are dropped, so the
        // pool holds between 1 and 10 nicknames.
        for (int i = 0; i < 10; i++)
        {
            string nick = UtilFunctions.GetRandValue<string>(rancharix);
            nick = nick + UtilFunctions.GetRandValue<string>(rancharix);
            nick = nick + UtilFunctions.GetRandValue<string>(rancharix);
            if (!nicknames.Contains(nick))
                nicknames.Add(nick);
        }

        TestContentData.Clear();
        for (int i = 0; i < count; i++)
        {
            UserForumData data = new UserForumData();

            // Post ids equal their list positions (0, 1, 2 and so on) when the list is generated.
            data.Id = i;
            data.content = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890가나다라마바사아자차카타파하";
            // Remove(n) keeps the first n characters. With the 50-character text, n falls between
            // 25 and 49.
            data.content = data.content.Remove(UnityEngine.Random.Range(data.content.Length / 2, data.content.Length));
            data.likeCount = UnityEngine.Random.Range(0, 100);
            data.dislikeCount = UnityEngine.Random.Range(0, 100);
            data.nickname = UtilFunctions.GetRandValue<string>(nicknames);
            // Posts by the same generated nickname share an nfguid, taken from its string hash.
            data.nfguid = data.nickname.GetHashCode();
            data.isBest = UtilFunctions.GetRand() < 0.1f;
            data.createdTime = System.DateTime.Today;
            // TimeSpan(days, hours, minutes, seconds) with -i days is subtracted, so for i = 2,
            // hours 5 and minutes 10 the result is today plus two days, less 5 hours 10 minutes.
            data.createdTime = data.createdTime - new TimeSpan(-i,
                                                            UnityEngine.Random.Range(00, 23),
                                                            UnityEngine.Random.Range(00, 59), 0);

            TestContentData.Add(data);
        }

        TestForumInfo.Id = ContentId;
        TestForumInfo.Point_UserCount = nicknames.Count;
        // The total is at most five times the user count minus one, so with 4 users it falls
        // between 0 and 19.
        TestForumInfo.Point_TotalCount = UnityEngine.Random.Range(0, nicknames.Count * 5);
    }

    #region UserForum
    /// <summary>
    /// Returns up to Count posts starting at StartNum. GetRange throws unless StartNum is between 0
    /// and the post count.
    /// </summary>
    public override IEnumerator GetUserForumData(long ContentId, int StartNum, int Count, Action<List<UserForumData>, UserForumInformation> response)
    {
        // LastContentId caches which content the generated list belongs to. Switching content
        // throws away the earlier list, including posts written to it.
        if (LastContentId != ContentId)
        {   
            GenerateTestForumData(ContentId);
            LastContentId = ContentId;
        }

        // The last page holds only the posts left after StartNum.
        List<UserForumData> result = TestContentData.GetRange(StartNum, Math.Min(Count, TestContentData.Count - StartNum));

        yield return WaitForRandom();

        response(result, TestForumInfo);

        yield break;
    }

    /// <summary>
    /// Adds Point to the total and counts one more voter, then reports both new numbers.
    /// </summary>
    public override IEnumerator VoteUserForumPoint(long ContentId, int Point, Action<int, int> onResponse)
    {
        if (LastContentId != ContentId)
        {
            GenerateTestForumData(ContentId);
            LastContentId = ContentId;
        }

        TestForumInfo.Point_TotalCount += Point;
        TestForumInfo.Point_UserCount++;
        yield return WaitForRandom();
        onResponse(TestForumInfo.Point_TotalCount, TestForumInfo.Point_UserCount);
        yield break;
    }

    /// <summary>
    /// Appends the message as the current user's post. Its Id is the list length at the moment of
    /// writing, and it is dated today.
    /// </summary>
    public override IEnumerator WriteUserForumData(long ContentId, string message)
    {
        if (LastContentId != ContentId)
        {
            GenerateTestForumData(ContentId);
            LastContentId = ContentId;
        }

        UserForumData data = new UserForumData();
        data.Id = TestContentData.Count;
        data.content = message;
        data.likeCount = 0;
        data.dislikeCount = 0;
        data.nickname = userinfo.username;
        data.nfguid = userinfo.nfguid;
        data.isBest = false;
        data.createdTime = DateTime.Today;

        TestContentData.Add(data);

        yield return WaitForRandom();
        yield break;
    }

    /// <summary>
    /// Only the user's own post is removed, matched by Id and nfguid. A match owned by someone else
    /// is left in place and the scan goes on.
    /// </summary>
    public override IEnumerator DeleteUserForumData(long ContentId, long DataId)
    {
        if (LastContentId != ContentId)
        {
            GenerateTestForumData(ContentId);
            LastContentId = ContentId;
        }
        
        for (int i = 0; i < TestContentData.Count; i++)
        {
            if (TestContentData[i].Id == DataId)
            {
                if (TestContentData[i].nfguid != userinfo.nfguid)
                {
                    // 삭제 오류
                }
                else
                {
                    TestContentData.RemoveAt(i);
                    break;
                }
            }
        }

        yield return WaitForRandom();
        yield break;
    }

    /// <summary>
    /// Counts a like or dislike on another user's post. Voting on one's own post stops the scan
    /// with no change.
    /// </summary>
    public override IEnumerator LikeUserForumData(long ContentId, long DataId, bool isLike)
    {
        if (LastContentId != ContentId)
        {
            GenerateTestForumData(ContentId);
            LastContentId = ContentId;
        }
        
        for (int i = 0; i < TestContentData.Count; i++)
        {
            if (TestContentData[i].Id == DataId)
            {
                if (TestContentData[i].nfguid == userinfo.nfguid)
                {
                    // 좋아요 실패
                    break;
                }
                else
                {
                    // The entry is read, changed and stored back, so the list holds the new counts
                    // whether UserForumData is a class or a struct.
                    UserForumData data = TestContentData[i];
                    if (isLike)
                    {
                        data.likeCount++;
                    }
                    else
                    {
                        data.dislikeCount++;
                    }

                    TestContentData[i] = data;
                    break;
                }
            }
        }

        yield return WaitForRandom();
        yield break;
    }
    #endregion

    #region Guild Forum
    /// <summary>
    /// Works like GetUserForumData but uses the guild id as the content id. Both forums share
    /// TestContentData and LastContentId, so moving between them regenerates the posts.
    /// </summary>
    public override IEnumerator GetGuildForumData(int StartNum, int Count, Action<List<UserForumData>, UserForumInformation> response)
    {
        if (LastContentId != userinfo.guildId)
        {
            GenerateTestForumData(userinfo.guildId);
            LastContentId = userinfo.guildId;
        }

        List<UserForumData> result = TestContentData.GetRange(StartNum, Math.Min(Count, TestContentData.Count - StartNum));

        yield return WaitForRandom();

        response(result, TestForumInfo);

		yield break;
	}



	/// <summary>
	/// Appends the message to the guild's post list as the current user's post, like
	/// WriteUserForumData.
	/// </summary>
	public override IEnumerator WriteGuildForumData(string message)
    {
        if (LastContentId != userinfo.guildId)
        {
            GenerateTestForumData(userinfo.guildId);
            LastContentId = userinfo.guildId;
        }

        UserForumData data = new UserForumData();
        data.Id = TestContentData.Count;
        data.content = message;
        data.likeCount = 0;
        data.dislikeCount = 0;
        data.nickname = userinfo.username;
        data.nfguid = userinfo.nfguid;
        data.isBest = false;
        data.createdTime = DateTime.Today;

        TestContentData.Add(data);

        yield return WaitForRandom();
        yield break;
    }

    /// <summary>
    /// DataOwner is not read. Ownership is checked against userinfo.nfguid, as in
    /// DeleteUserForumData.
    /// </summary>
    public override IEnumerator DeleteGuildForumData(long DataId, long DataOwner)
    {
        if (LastContentId != userinfo.guildId)
        {
            GenerateTestForumData(userinfo.guildId);
            LastContentId = userinfo.guildId;
        }

        for (int i = 0; i < TestContentData.Count; i++)
        {
            if (TestContentData[i].Id == DataId)
            {
                if (TestContentData[i].nfguid != userinfo.nfguid)
                {
                    // 삭제 오류
                }
                else
                {
                    TestContentData.RemoveAt(i);
                    break;
                }
            }
        }

        yield return WaitForRandom();
        yield break;
    }

    /// <summary>
    /// Same rules as LikeUserForumData, applied to the guild's post list.
    /// </summary>
    public override IEnumerator LikeGuildForumData(long DataId, bool isLike)
    {
        if (LastContentId != userinfo.guildId)
        {
            GenerateTestForumData(userinfo.guildId);
            LastContentId = userinfo.guildId;
        }
        
        for (int i = 0; i < TestContentData.Count; i++)
        {
            if (TestContentData[i].Id == DataId)
            {
                if (TestContentData[i].nfguid == userinfo.nfguid)
                {
                    // 좋아요 실패
                    break;
                }
                else
                {
                    UserForumData data = TestContentData[i];
                    if (isLike)
                    {
                        data.likeCount++;
                    }
                    else
                    {
                        data.dislikeCount++;
                    }

                    TestContentData[i] = data;
                    break;
                }
            }
        }

        yield return WaitForRandom();
        yield break;
    }

    #endregion

    /// <summary>
    /// Resets the attendance, streak and beginner boards to their first day. Whether a reward is
    /// due is decided from the old record before it is replaced.
    /// </summary>
    public override IEnumerator GetAttendenceInfo()
	{		
		yield return WaitForRandom();

		// A refresh on a later day than the last attendance is that day's attendance: its reward is given here, once.
		bool newDay = attendanceInfomation != null && attendanceInfomation.NEED_REFRESH;
		// Each call replaces the records, so last_login becomes the current time and the next
		// refresh compares against it.
		attendanceInfomation = new AttendanceInformation()
		{
			book_id = 1,
			progression = 1,
			new_event = true,
			last_login = UserDataManager.Instance().Now
		};
		// The streak and the beginner board start on their first day too.
		comboAttendanceInformation = new ComboAttendanceInformation() { progress = 1, combo = 1, new_event = true };
		// end_progress 7 makes the beginner board seven steps long, starting at step 0.
		newbieAttendanceInformation = new NewbieAttendanceInformation() { progress = 0, end_progress = 7, new_event = true };
		if (newDay)
		{
			// The proto comes from the new record, which has book_id 1 and progression 1, so the
			// granted reward is the one for that entry.
			CAttendanceInfoProto proto = attendanceInfomation.proto;
			int rewardValue0, rewardValue1;
			int.TryParse(proto.reward_value0, out rewardValue0);
			int.TryParse(proto.reward_value1, out rewardValue1);
			CreateReward(proto.reward_type, rewardValue0, rewardValue1);
		}
				
	}
	
	/// <summary>
	/// Tracks which limited products can be bought. Weekly and monthly packages are reset when a
	/// new week or month has begun since the stored date, and the date is then stored again.
	/// </summary>
	public override IEnumerator GetLimitedGoodsInfo()
	{
		yield return WaitForRandom();

		// On the first call the dictionary is created empty and the reset checks are skipped.
		if(limitedGoodsInformation == null)
		{
			limitedGoodsInformation = new Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo>();
		}
		else if(UtilFunctions.CheckAnotherDay("LastUpdatedLimitedGoodsDate") == true)
		{
			if(UtilFunctions.CheckAnotherWeek("LastUpdatedLimitedGoodsDate") == true)		// 주간 상품
			{
				limitedGoodsInformation[CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1] = new BuyGoodsInfo{buy_enable = true};
				limitedGoodsInformation[CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT2] = new BuyGoodsInfo{buy_enable = true};
			}

			if(UtilFunctions.CheckAnotherMonth("LastUpdatedLimitedGoodsDate") == true)	// 월간 상품
			{
				limitedGoodsInformation[CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1] = new BuyGoodsInfo{buy_enable = true};
				// Only the first package in the sequence is set buyable. The others get a default
				// BuyGoodsInfo.
				limitedGoodsInformation[CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2] = new BuyGoodsInfo();
				limitedGoodsInformation[CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3] = new BuyGoodsInfo();
				limitedGoodsInformation[CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL4] = new BuyGoodsInfo();					
			}
		}
		
		// The guerrilla product is added only if it is missing, so its buy state carries over
		// between calls.
		if(limitedGoodsInformation.ContainsKey(CProductData.PRODUCT_TYPE.GUERRILLACOST_1) == false)	// 게릴라 상품
		{
			limitedGoodsInformation[CProductData.PRODUCT_TYPE.GUERRILLACOST_1] = new BuyGoodsInfo{buy_enable = true};
		}
		
		// These three products are made buyable again on every call.
		limitedGoodsInformation[CProductData.PRODUCT_TYPE.CH_PACKAGE_HERO5_1] = new BuyGoodsInfo{buy_enable = true};
		limitedGoodsInformation[CProductData.PRODUCT_TYPE.CH_COSTUME_WEDDING_1] = new BuyGoodsInfo{buy_enable = true};
		limitedGoodsInformation[CProductData.PRODUCT_TYPE.CH_COSTUME_WEDDING_2] = new BuyGoodsInfo{buy_enable = true};
		
		attendancePackageInformation = new Dictionary<CProductData.PRODUCT_TYPE, AttendancePackageInformation>();
		
		// The window runs from midnight yesterday to 23:59:59 five days after today, seven days in
		// all.
		attendancePackageInformation.Add(CProductData.PRODUCT_TYPE.CH_ATTENDANCE_PACKAGE_1, new AttendancePackageInformation
		{
			product_type = CProductData.PRODUCT_TYPE.CH_ATTENDANCE_PACKAGE_1,
		    opendate = Now.Date.AddDays(-1),
		    closedate = Now.Date.AddDays(6).AddSeconds(-1)
		}
		);
				
		// The date is stored last so that the day, week and month checks above compare against the
		// previous call.
		UtilFunctions.StoreNowDateTime("LastUpdatedLimitedGoodsDate");
	}
		
	public override IEnumerator GetDailyBonusInfo(CProductData.PRODUCT_TYPE type, Action<bool, int> response)
	{
		yield return WaitForRandom();
		
		// The card's bonus of the day, for a user holding the card (bought) and not yet given today's bonus: its record
		// takes today as received, and the 50 go to the user (keys for the key card).
		DailyBonusInfo info;
		if (!dailyBonusInformation.TryGetValue(type, out info) || info.BONUS_EXPIRED || info.BONUS_RECIEVED)
		{
			response(false, 0);
			yield break;
		}
		// The date is set before paying, so the same card cannot pay out twice on the same day.
		info.last_receive_date = Now;
		if (type == CProductData.PRODUCT_TYPE.MONTHLYKEY)
			userinfo.dungeonCost += 50;
		else
			userinfo.cash += 50;
		response(true, 50);
	}

	/// <summary>
	/// Removes the material heroes from charInfo, takes the recipe's gold cost and adds a new hero
	/// with the recipe's vnum, star rate and level. The new hero is returned.
	/// </summary>
	public override IEnumerator HeroMix(int target_MixID, long[] materials, Action<CharacterInformation> response)
	{
		yield return WaitForRandom();

		foreach(long id in materials)
		{
			charInfo.Remove(id);
		}
		
		CHeroMixData targetHero = GameDataTable.Instance().GetHeroMixData(target_MixID);
		CharacterInformation targetCharInfo = null;
		// The recipe's gold is paid, as the server's answer leaves the gold after the cost.
		userinfo.gold -= targetHero.mixGold;
		
		// CreateCharacter's result is added to charInfo under its own id so that later lookups
		// find it.
		targetCharInfo = CreateCharacter(targetHero.HeroVnum, targetHero.StarRate, targetHero.mixHeroLevel);
		charInfo.Add(targetCharInfo.id,targetCharInfo);

		response(targetCharInfo);
	}

	/// <summary>
	/// Appends one costume entry per shop costume row, with cnum set to the row id.
	/// </summary>
	public override IEnumerator GetCostumeInformation()
	{
		yield return WaitForRandom();
		
		CShopCostumeData[] costumeDatas = GameDataTable.Instance().GetShopCostumeDatas();
		
		foreach(CShopCostumeData data in costumeDatas)
		{
			CostumeInformation costumeInfo = new CostumeInformation();
			costumeInfo.cnum = data.id;
			
			costumeInfos.Add(costumeInfo);
		}
	}

	/// <summary>
	/// target must be a key of charInfo. Only the show style is changed.
	/// </summary>
	public override IEnumerator RequestChangeCostumeState(long target, CostumeState costumeState)
	{
		yield return WaitForRandom();

		CharacterInformation charInfo = UserDataManager.Instance().charInfo[target];
		charInfo.show_style = costumeState;
	}

	/// <summary>
	/// Sets the character's worn costume to costumeID. target must be a key of charInfo.
	/// </summary>
	public override IEnumerator RequestEquipCostume(long target, int costumeID)
	{
		yield return WaitForRandom();

		CharacterInformation charInfo = UserDataManager.Instance().charInfo[target];
		charInfo.cnum = costumeID;
	}
	
	/// <summary>
	/// Deducts the product's guild point price and counts the purchase. limitedGoodsInformation
	/// must already exist, which GetLimitedGoodsInfo ensures.
	/// </summary>
	public override IEnumerator BuyGuildShopGoods(CProductData.PRODUCT_TYPE type, Action<bool> response)
	{
		yield return WaitForRandom();

		BuyGoodsInfo buyInfo = null;
		limitedGoodsInformation.TryGetValue(type, out buyInfo);
		
		// A product with no entry yet is added as buyable, so it can be counted below.
		if(buyInfo == null)
		{
			buyInfo = new BuyGoodsInfo{buy_enable = true};
			limitedGoodsInformation.Add(type, buyInfo);
		}

        switch(type)
        {
            case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:
                {
                    userinfo.guildPoint -= 100;
                    buyInfo.buy_count += 1;
                    break;
                }
            case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
                {
                    userinfo.guildPoint -= 2000;
                    buyInfo.buy_count += 1;
                    // The hero scroll and Dorna products become unbuyable after one purchase. The
                    // other products keep buy_enable.
                    buyInfo.buy_enable = false;
                    break;
                }
            case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:
                {
                    userinfo.guildPoint -= 2000;
                    buyInfo.buy_count += 1;
                    buyInfo.buy_enable = false;
                    break;
                }
            case CProductData.PRODUCT_TYPE.GUILD_FIRE_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_WATER_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_FOREST_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_DARK_GHOSTNASSER:
            case CProductData.PRODUCT_TYPE.GUILD_LIGHT_GHOSTNASSER:
                {
                    userinfo.guildPoint -= 50;
                    buyInfo.buy_count += 1;
                    break;
                }
            case CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX:
                {
                    userinfo.guildPoint -= 50;
                    buyInfo.buy_count += 1;
                    break;
                }
            case CProductData.PRODUCT_TYPE.GUILD_SILVER_BOX:
                {
                    userinfo.guildPoint -= 100;
                    buyInfo.buy_count += 1;
                    break;
                }
            case CProductData.PRODUCT_TYPE.GUILD_ITEM00:
                {
                    userinfo.guildPoint -= 20;
                    buyInfo.buy_count += 1;
                    break;

                }

            // Other product types cost nothing and are not counted, but the response is still
            // true.
            default:
                break;
        }
			
		// Every call reports success, whatever the point balance.
		response(true);
        yield break;
	}
     
	/// <summary>
	/// Reports fixed numbers: 56 points gained and 560 contributed yesterday.
	/// </summary>
	public override IEnumerator GetGuildPointInfo(Action<bool, int, int> response)
    {
        yield return WaitForRandom();

        bool bSucces = true;
        int GetPoint = 56;
        int YesterDayContribution = 560;

       response(bSucces, GetPoint, YesterDayContribution);
    }

	/// <summary>
	/// Fills GrinderInfos from the grinder table once. Later calls return at once while entries are
	/// present.
	/// </summary>
	public override IEnumerator GetGrinderInformation()
	{
		//그라인더 정보가 이미 있으면 바로 원복한다.
		if(GrinderInfos != null && GrinderInfos.Count > 0) {
			yield break;
		}
		
		GrinderInfos.Clear();
		
		CGrinder[] datas = GameDataTable.Instance().GetGrinderDatas();
		
		for(int i = 0; i < datas.Length; i++)
		{
			GrinderInformation info = new GrinderInformation();
			// Ids start at 1: the grinder screen takes 0 for "no stone selected".
			info.id = i + 1;
			info.grinder_id = datas[i].id;
			info.set_type = datas[i].setType;
			info.grade = datas[i].grade;
			
			// Grinders are keyed by the new id, not by the table id, which is kept in grinder_id.
			GrinderInfos.Add(info.id, info);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Uses up one grinder on an item: one randomly chosen option that has a stat gets the
	/// grinder's grade value, the grinder is removed and its gold cost is charged.
	/// </summary>
	public override IEnumerator GrindingItem(long ItemId, long GrinderId)
	{
		yield return WaitForRandom();
		
		// ItemId and GrinderId must be present; the indexers are read before any check.
		NewItemInformation targetItem = ITEMS[ItemId];
		GrinderInformation targetGrinder = GrinderInfos[GrinderId];
		
		if(targetItem != null)
		{
			if(targetItem.IsPossibleGrinding == false)
			{
				UnityEngine.Debug.LogWarning("Grinding : the item impossible");
				// A rejected item returns here, before the grinder is removed or gold is charged.
				yield break;
			}
			
			if(targetItem.IsMaxGrinding == true)
			{
				UnityEngine.Debug.LogWarning("Grinding : already Value Max");
				yield break;
			}
			
			// GrinderCount goes up before the option is chosen. IsMaxGrinding is checked against
			// it on the next grind.
			targetItem.GrinderCount += 1;
			
			int nSelectIndx = 0;
			int nSelectValue = 0;
			bool isSelect = false;
			do
			{
				// Random.Range(1, 5) with ints gives 1 to 4, one per option slot.
				nSelectIndx = UnityEngine.Random.Range(1, 5);
				
				if(nSelectIndx == 1)
				{
					if(targetItem.opt1_stat == RPG_STAT_ENUM.NONE)
						continue;
					
					nSelectValue = GameDataTable.Instance().GetGrindingValue(targetItem.opt1_stat, targetGrinder.Grade);
					
					// The gain goes into both the ground part (value_01) and the total. Example:
					// an option at 30 ground for 5 becomes value_01 5 and value 35.
					targetItem.opt1_value_01 += nSelectValue;
					targetItem.opt1_value += nSelectValue;
				}
				else if(nSelectIndx == 2)
				{
					if(targetItem.opt2_stat == RPG_STAT_ENUM.NONE)
						continue;
					
					nSelectValue = GameDataTable.Instance().GetGrindingValue(targetItem.opt2_stat, targetGrinder.Grade);
					
					targetItem.opt2_value_01 += nSelectValue;
					targetItem.opt2_value += nSelectValue;
				}
				else if(nSelectIndx == 3)
				{
					if(targetItem.opt3_stat == RPG_STAT_ENUM.NONE)
						continue;
					
					nSelectValue = GameDataTable.Instance().GetGrindingValue(targetItem.opt3_stat, targetGrinder.Grade);
					
					targetItem.opt3_value_01 += nSelectValue;
					targetItem.opt3_value += nSelectValue;
				}
				else if(nSelectIndx == 4)
				{
					if(targetItem.opt4_stat == RPG_STAT_ENUM.NONE)
						continue;
					
					nSelectValue = GameDataTable.Instance().GetGrindingValue(targetItem.opt4_stat, targetGrinder.Grade);
					
					targetItem.opt4_value_01 += nSelectValue;
					targetItem.opt4_value += nSelectValue;
				}
				
				isSelect = true;
				
			}while(isSelect == false);
		}
		
		// The cost is read before the grinder is removed from GrinderInfos.
		int GrinderGold = targetGrinder.GrinderGold;
		
		if(GrinderInfos.ContainsKey(GrinderId))
			GrinderInfos.Remove(GrinderId);
		
		userinfo.gold -= GrinderGold;
	}
	
	/// <summary>
	/// Takes the ground part back out of every option that has a stat and clears GrinderCount, for
	/// a fixed 500 cash. Example: an option at value 35 with value_01 5 goes back to 30 and 0.
	/// </summary>
	public override IEnumerator ItemGrinderReset(long ItemId)
	{
		yield return WaitForRandom();
		
		NewItemInformation targetItem = ITEMS[ItemId];
		
		targetItem.GrinderCount = 0;
		
		if(targetItem.opt1_stat != RPG_STAT_ENUM.NONE) 
		{
			targetItem.opt1_value -= targetItem.opt1_value_01;
			targetItem.opt1_value_01 = 0;
		}
		
		if(targetItem.opt2_stat != RPG_STAT_ENUM.NONE) 
		{
			targetItem.opt2_value -= targetItem.opt2_value_01;
			targetItem.opt2_value_01 = 0;
		}
		
		if(targetItem.opt3_stat != RPG_STAT_ENUM.NONE) 
		{
			targetItem.opt3_value -= targetItem.opt3_value_01;
			targetItem.opt3_value_01 = 0;
		}
		
		if(targetItem.opt4_stat != RPG_STAT_ENUM.NONE) 
		{
			targetItem.opt4_value -= targetItem.opt4_value_01;
			targetItem.opt4_value_01 = 0;
		}
		
		int cash = 500;
		userinfo.cash -= cash;			
	}
	
	/// <summary>
	/// Sells each listed grinder from GRINDERS. The grinder is read before removal so that its
	/// SellGold is still at hand.
	/// </summary>
	public override IEnumerator SellGrinder(List<long> ids)
	{
		yield return WaitForRandom();
		
		foreach(long id in ids)
        {
			GrinderInformation grinder = GRINDERS[id];

            // Gold is added only when Remove reports that the entry was there.
            if (GRINDERS.Remove(id))
            {
                userinfo.gold += grinder.SellGold;
            }
        }
	}

	/// <summary>
	/// Returns a fixed world boss record and keeps it in worldbossInfo.
	/// </summary>
	public override IEnumerator GetWorldBossInfo(Action<bool, WorldBossInfo> response)
	{
		yield return WaitForRandom();

		WorldBossInfo info = new WorldBossInfo();
		info.boss_id = 1;
		info.MyScore = 123456789;
		info.MyRank = 99;
		info.EnterCount = 0;

		worldbossInfo = info;

		response(true, info);

		yield return null;
	}
	
	/// <summary>
	/// Entry always succeeds with a null message. The boss id and parties are not read.
	/// </summary>
	public override IEnumerator EnterWorldBoss(int boss_id, Party[] enterParties, Action<bool, string> onResponse)
	{
		yield return WaitForRandom();
		
		onResponse(true, null);

		yield return null;
	}
	
	/// <summary>
	/// Returns a fixed table of ranks 1 to 10, with scores falling from 100000 by 10000 per rank.
	/// </summary>
	public override IEnumerator GetWorldBossScore(int boss_id, Action<bool, Dictionary<long, long>> response)
	{
		yield return WaitForRandom();
		
		Dictionary<long, long> tempWorldBossRank = new Dictionary<long, long>();
		tempWorldBossRank.Add(1, 100000);
		tempWorldBossRank.Add(2, 90000);
		tempWorldBossRank.Add(3, 80000);
		tempWorldBossRank.Add(4, 70000);
		tempWorldBossRank.Add(5, 60000);
		tempWorldBossRank.Add(6, 50000);
		tempWorldBossRank.Add(7, 40000);
		tempWorldBossRank.Add(8, 30000);
		tempWorldBossRank.Add(9, 20000);
		tempWorldBossRank.Add(10, 10000);
		
		response(true, tempWorldBossRank);
	}
	
	/// <summary>
	/// Leaving the world boss changes nothing here. The coroutine only yields once.
	/// </summary>
	public override IEnumerator LeaveWorldBoss(DungeonLeaveReason reason, UserPlayData playData, int boss_id)
	{
		yield return null;
	}
}
