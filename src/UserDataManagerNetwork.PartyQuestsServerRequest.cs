/*
 * Implements user-data operations against the game server. Each public coroutine builds a
 * NetworkForm with an "act" field, runs it through ServerRequest, and parses the reply with
 * GetResultData. It then either updates cached state (parties, quests, rewards, tables) or passes
 * data to a callback. GetResultData is the shared post-processing step: it refreshes user currency
 * fields and server time, swaps the crypt key, and records completed quests and events before the
 * caller reads the result. A null parse result is handed to NetworkFail, which shows an error and
 * quits, while Update watches the Requesting flag that ServerRequest sets in order to show or
 * remove a loading indicator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class UserDataManagerNetwork : UserDataManager
{
    /// <summary>
    /// Requests the gacha state and converts the reply into a WorldGachaInformation for the
    /// callback. If the server rejects the request (r is false), the error text is shown and
    /// logged, and the callback receives null. If parsing fails, the callback is never invoked,
    /// because NetworkFail takes over.
    /// </summary>
    public override IEnumerator GetWorldGachaInfo(System.Action<WorldGachaInformation> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "shop/neneGachaInfo");

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        var result = GetResultData<GetWorldGachaInfoResult>(res);

        if (result == null)
        {
            // fatal
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (!result.r)
        {
            yield return MessageBox.ShowOk(result.e, delegate(bool b) { }, "Text_OK");
            Debug.LogError(result.e);
            // Callers must handle null here. It marks a server rejection, which differs from the
            // parse-failure path above, where no callback happens at all.
            response(null);
        }
        else
        {
            // A null shopList becomes an empty list, so consumers can iterate productInfos without
            // a null check. A non-null shopList is copied into a new list rather than shared.
            var info = new WorldGachaInformation
                           {
                               id = result.data.id,
                               neneIndex = result.data.neneIndex,
                               refreshTime = result.data.active_time,
                               redrawTime = result.data.neneTime,
                               price = result.data.priceValue,
                               priceType = result.data.priceType,
                               freeCount = result.data.neneFreeCount,
                               productInfos = result.data.shopList == null ? new List<WorldGachaProductInformation>() : new List<WorldGachaProductInformation>(result.data.shopList),
                           };

            response(info);
        }
    }

    /// <summary>
    /// Sends a draw for the given index and passes only the reply's shop_type to the callback. When
    /// the server rejects the draw, the message is shown and logged but response is never called,
    /// so a caller waiting on the callback gets nothing.
    /// </summary>
    public override IEnumerator DrawWorldGacha(int neneIndex, System.Action<int> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "shop/buyNeneGacha");
        req.AddField("neneIndex", neneIndex);

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        var result = GetResultData<DrawWorldGachaResult>(res);

        if (result == null)
        {
            // fatal
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (!result.r)
        {
            yield return MessageBox.ShowOk(result.e, delegate(bool b) { }, "Text_OK");
            Debug.LogError(result.e);
        }
        else
        {
            response(result.data.shop_type);
        }
    }

    /// <summary>
    /// Fetches the winner names for one index and shop type pair; result.data is copied into a new
    /// List with ToList. As in DrawWorldGacha, the rejection branch does not call response.
    /// </summary>
    public override IEnumerator GetAllWorldGachaWinnersName(int neneIndex, int shopType, System.Action<List<string>> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "shop/neneGachaRewardList");
        req.AddField("neneIndex", neneIndex);
        req.AddField("shopType", shopType);

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        var result = GetResultData<GetAllWorldGachaWinnersNameResult>(res);

        if (result == null)
        {
            // fatal
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (!result.r)
        {
            yield return MessageBox.ShowOk(result.e, delegate(bool b) { }, "Text_OK");
            Debug.LogError(result.e);
        }
        else
        {
            response(result.data.ToList());
        }

    }

    /// <summary>
    /// Unlike the neighbouring calls, response is invoked after both success and server rejection,
    /// with result.r as its argument, and no message box is shown on rejection. On success, the
    /// cached MileagePoint is overwritten with the server's newMileage value rather than adjusted
    /// locally.
    /// </summary>
    public override IEnumerator MileageGoodGet(System.Action<bool> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "requestMileageReward");

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        var result = GetResultData<MileageRewardResult>(res);

        if (result == null)
        {
            // fatal
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (!result.r)
        {
            Debug.LogError(result.e);
        }
        else
        {
            userinfo.MileagePoint = result.newMileage;
        }

        response(result.r);
    }

	/// <summary>
	/// Rebuilds the partyInfo cache from the server's party list, but only after the guild war
	/// defence party fetch completes without reporting failure. If that fetch fails, the existing
	/// cache is left exactly as it was. Otherwise the current GUILD_ARENA_DEFENCE entry is copied
	/// aside, the cache is cleared and refilled from result.partyInfo, and the copy is then written
	/// back. As a result, that key always ends up holding its value from before the clear, even if
	/// the reply carried rows of that type.
	/// </summary>
	public override IEnumerator GetPartyInfo()
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getParty");

		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<PartyInfoResult>(res);

		if (result == null)
		{
			// fatal
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r)
		{
            var failedToGetGuildWarDefenceParty = false;
            // The lambda only sets a captured flag. The flag is read after this yield, which waits
            // for the nested coroutine to finish, so it reflects whether the failure callback
            // fired during that call.
            yield return StartCoroutine(GetGuildWarDefenceParty(0, () =>
                                                                       {
                                                                           failedToGetGuildWarDefenceParty = true;
                                                                       }));
            if (!failedToGetGuildWarDefenceParty)
            {
                if (partyInfo == null)
                {
                    partyInfo = new Dictionary<PARTY_TYPE, Dictionary<int, Party>>();
                }

                Dictionary<int, Party> defencePartyDeckCopied = null;
                if (partyInfo.ContainsKey(PARTY_TYPE.GUILD_ARENA_DEFENCE))
                {
                    // A new inner dictionary is made before partyInfo.Clear removes the key. The
                    // Party objects themselves are shared with the old dictionary.
                    defencePartyDeckCopied = new Dictionary<int, Party>(partyInfo[PARTY_TYPE.GUILD_ARENA_DEFENCE]);
                }

                partyInfo.Clear();
                foreach(var info in result.partyInfo)
                {
                    if(!partyInfo.ContainsKey(info.type))
                    {
                        partyInfo.Add(info.type, new Dictionary<int, Party>());
                    }

                    // If the reply contains a duplicate (type, idx) pair, the duplicate is logged
                    // and the later row replaces the earlier one.
                    if(!partyInfo[info.type].ContainsKey(info.idx)) {
                        partyInfo[info.type].Add(info.idx,
                                             new Party(info.leader,
                                                       info.slot0,
                                                       info.slot1,
                                                       info.slot2,
                                                       info.slot3,
                                                       info.slot4,
                                                       info.slot5,
                                                       info.slot6,
                                                       info.slot7));
					}
					else {
						Debug.LogError( string.Format( "Duplicated party type: {0} index: {1}", info.type, info.idx ) );
						partyInfo[info.type][info.idx] =
							new Party(info.leader,
									  info.slot0,
									  info.slot1,
									  info.slot2,
									  info.slot3,
									  info.slot4,
									  info.slot5,
									  info.slot6,
									  info.slot7);
					}
				}

			
                // If no defence entry existed before the rebuild, this stores null under the key;
                // ValidatePartyMembers skips null decks.
                partyInfo[PARTY_TYPE.GUILD_ARENA_DEFENCE] = defencePartyDeckCopied;
                // Validation runs last, so it covers both the freshly loaded decks and the
                // restored defence decks.
                this.ValidatePartyMembers();
            }
		}
		else
		{
			Debug.LogError(result.e);
		}
	}

    /// <summary>
    /// For each cached character, any equipped item or rune id that is missing from ITEMS or RUNES
    /// is reset to 0, and 0 itself is left alone. Rune slots 1 and 2 also leave -1 untouched. For
    /// example, runeSlot1 = -1 stays -1, while runeSlot1 = 42 with no rune 42 in RUNES becomes 0.
    /// Item slots 0 to 5 and rune slot 0 have no -1 exception.
    /// </summary>
    private void ValidateCharacterEquipments()
    {
        foreach (var charInfoElement in charInfo)
        {
            var info = charInfoElement.Value;
            if(info.itemSlot0 != 0 && !ITEMS.ContainsKey(info.itemSlot0))
            {
                info.itemSlot0 = 0;
            }

            if(info.itemSlot1 != 0 && !ITEMS.ContainsKey(info.itemSlot1))
            {
                info.itemSlot1 = 0;
            }

            if(info.itemSlot2 != 0 && !ITEMS.ContainsKey(info.itemSlot2))
            {
                info.itemSlot2 = 0;
            }

            if(info.itemSlot3 != 0 && !ITEMS.ContainsKey(info.itemSlot3))
            {
                info.itemSlot3 = 0;
            }

            if(info.itemSlot4 != 0 && !ITEMS.ContainsKey(info.itemSlot4))
            {
                info.itemSlot4 = 0;
            }

            if(info.itemSlot5 != 0 && !ITEMS.ContainsKey(info.itemSlot5))
            {
                info.itemSlot5 = 0;
            }

            if(info.runeSlot0 != 0 && !RUNES.ContainsKey(info.runeSlot0))
            {
                info.runeSlot0 = 0;
            }

            if(info.runeSlot1 != -1 && info.runeSlot1 != 0 && !RUNES.ContainsKey(info.runeSlot1))
            {
                info.runeSlot1 = 0;
            }

            if(info.runeSlot2 != -1 && info.runeSlot2 != 0 && !RUNES.ContainsKey(info.runeSlot2))
            {
                info.runeSlot2 = 0;
            }
        }
    }

    /// <summary>
    /// Walks every deck in partyInfo, skipping types whose inner dictionary is null, and passes
    /// each Party returned by GetParty to PartyEmptyHeroClear by ref. Because deck is a local
    /// variable, a reassignment made through ref changes only that local, not the dictionary entry.
    /// The inner loop variable named partyInfo hides the field only inside the inner loop.
    /// </summary>
    private void ValidatePartyMembers()
    {
        foreach (var partyDeck in partyInfo)
        {
            if (partyDeck.Value == null) continue;
            foreach (var partyInfo in partyDeck.Value)
            {
                var deck = GetParty(partyDeck.Key, partyInfo.Key);
                PartyEmptyHeroClear(ref deck);
            }
        }
    }

    /// <summary>
    /// Loads the parties of the given target together with the heroes, items and runes they use,
    /// then passes the parties and heroes to onResponse. Items and runes are keyed by id, and the
    /// same two dictionaries are attached to every hero. Equipment lookups on these heroes
    /// therefore resolve against the reply's data, not the local cache.
    /// </summary>
    public override IEnumerator GetTargetPartyInfo(PARTY_TYPE type, long target, int max_idx, System.Action<Party[], Dictionary<long, CharacterInformation>> onResponse)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "party/getTargetPartyInfo");
        req.AddField("type", type.ToString());
        req.AddField("target", target.ToString());
        req.AddField("max_idx", max_idx.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        var result = GetResultData<TargetPartyInfoResult>(res);

        if (result != null && result.r)
        {
            Dictionary<long, CharacterInformation> heros = result.heroInfo.ToDictionary(v => v.id, v => v);
            Dictionary<long, NewItemInformation> items = result.itemInfo.ToDictionary(v => v.id, v => v);
            // runeInfo alone may be absent in the reply; in that case it becomes an empty
            // dictionary, so RUNES is never null on these heroes.
            Dictionary<long, RuneInformation> runes = result.runeInfo != null ? result.runeInfo.ToDictionary(v => v.id, v => v) : new Dictionary<long, RuneInformation>();

            foreach (var hero in heros)
            {
                hero.Value.ITEMS = items;
                hero.Value.RUNES = runes;
            }

            List<Party> partyList = new List<Party>();
            foreach (var partyInfo in result.partyInfos)
            {
                // Each party copies the leader and all eight slots, keeping the server's order in
                // the returned array.
                Party party = new Party(partyInfo.leader, partyInfo.slot0, partyInfo.slot1,
                                                       partyInfo.slot2, partyInfo.slot3,
                                                       partyInfo.slot4, partyInfo.slot5,
                                                       partyInfo.slot6, partyInfo.slot7);
                partyList.Add(party);
            }

            onResponse(partyList.ToArray(), heros);
        }
        else
        {
            // Null and rejected replies share this branch, so the null check must come first
            // because result.e is read below. The rejection message is shown without a yield, so
            // the coroutine logs the error and ends without waiting for the box to close.
            // onResponse is not called in this case.
            if (result == null)
            {
                yield return StartCoroutine(NetworkFail("NetworkUnknown"));
                yield break;
            }
            MessageBox.ShowOk(result.e, delegate(bool _) { }, null, 10000);
            Debug.LogError(result.e);
        }
    }

	/// <summary>
	/// Sends the leader and slot0 to slot5 for (type, idx). Only after the server accepts does it
	/// write the Party into the partyInfo cache, adding or replacing the entry. Any type other than
	/// LAST_ACTIVE_PARTY then triggers a second, nested SetParty into LAST_ACTIVE_PARTY index 0.
	/// That nested call stops the recursion because its own type equals LAST_ACTIVE_PARTY.
	/// </summary>
	public override IEnumerator SetParty(PARTY_TYPE type, int idx, Party party)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "setParty");
		req.AddField("type", type.ToString());
		req.AddField("idx", idx.ToString());
		req.AddField("leader", party.leader);
		req.AddField("slot0", party.slot0.ToString());
		req.AddField("slot1", party.slot1.ToString());
		req.AddField("slot2", party.slot2.ToString());
		req.AddField("slot3", party.slot3.ToString());
		req.AddField("slot4", party.slot4.ToString());
		req.AddField("slot5", party.slot5.ToString());

		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<DefaultResult>(res);

		if (result == null)
		{
			// fatal
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r)
		{
			// partyInfo must already exist here; in this code, GetPartyInfo is where it gets
			// created when missing.
			if (!partyInfo.ContainsKey(type))
			{
				partyInfo.Add(type, new Dictionary<int, Party>());
			}
			if (!partyInfo[type].ContainsKey(idx))
			{
				partyInfo[type].Add(idx, party);
			}
			else
			{
				partyInfo[type][idx] = party;
			}

			// Save to Last Active Party
			if (type != PARTY_TYPE.LAST_ACTIVE_PARTY)
				yield return StartCoroutine(SetParty(PARTY_TYPE.LAST_ACTIVE_PARTY, 0, party));
		}
		else
		{
			Debug.LogError(result.e);
		}
	}

	/// <summary>
	/// Replaces questInfos entirely with the server list, dropping quests whose proto is null, and
	/// replaces festivalInfo (null when the reply has no extra data). Locally stored flags are
	/// loaded first. Then, unless the ETC tutorial lock is active, every non-mission quest whose id
	/// is not in the stored new-flag set is marked bNew. For example, with a stored set {10, 11}
	/// and quests 10 and 12, only quest 12 becomes new.
	/// </summary>
	public override IEnumerator GetQuestInfo()
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getQuestInfo");

		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<QuestInfoResult>(res);

		if (result == null)
		{
			// fatal
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r)
		{
			this.LoadQuestNewFlag();
			this.LoadQusetFirstArr();
			HashSet<long> QuestNewFlagList = GetQuestNewFlag();

			// Capacity is sized from the full reply, but null-proto quests are skipped below, so
			// the final count can be lower. Skipping them also keeps the v.proto.category read
			// further down from hitting a null.
			this.questInfos = new Dictionary<long, QuestInformation>(result.info.Count);
			
			if (result.extra != null)
			{
				this.festivalInfo = result.extra;
			}
			else
			{
				this.festivalInfo = null;
			}

            foreach (var quest in result.info)
            {
                if (quest.proto != null)
                {
                    this.questInfos.Add(quest.id, quest);
                }
            }

            if (this.festivalInfo != null)
            {
                this.festivalInfo.UpdateFestivalState();
            }
			string local_str = string.Empty;
			// The out message is not used here. New marks are applied only when IsLock returns
			// false.
			if (!TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out local_str))
			{
				foreach (var v in this.questInfos.Values)
				{


					if (v.proto.category == QUEST_CATEGORY.MISSION)
					{
						continue;
					}

					if (!QuestNewFlagList.Contains(v.id))
					{
						v.bNew = true;
					}
				}
			}
		}
		else
		{
			Debug.LogError(result.e);
		}
	}

	/// <summary>
	/// Applies a RewardInformation to the cached user state. Currency counters are added to, except
	/// exp_bonus_expire, which is overwritten with EXP2X. Received items, runes, heroes and
	/// grinders are flagged bNewItem and added by id, and costumes are appended. Scroll counts are
	/// added. Soul stones and gems are routed by their string keys into fixed array positions.
	/// </summary>
	protected void GiveRewardToUser( RewardInformation rewardInfo )
	{
		userinfo.friendshipScore += rewardInfo.FRIENDSHIP;
		userinfo.honor += rewardInfo.HONOR;
		userinfo.soulcoin += rewardInfo.SOUL_COIN;
		userinfo.adventCost += rewardInfo.HEROADVENT_COST;
		// Both dungeon cost fields are summed; for example, DUNGEON_COST 3 and
		// DUNGEON_COST_BY_RUNE 2 add 5 to dungeonCost.
		userinfo.dungeonCost += (rewardInfo.DUNGEON_COST + rewardInfo.DUNGEON_COST_BY_RUNE);
		userinfo.arenaCost += rewardInfo.ARENA_COST;
		userinfo.goldenticket += rewardInfo.GOLDEN_TICKET;
		userinfo.gold += rewardInfo.GOLD;
		// This is an assignment, not an addition, so a reward carrying 0 in EXP2X sets
		// exp_bonus_expire to 0.
		userinfo.exp_bonus_expire = rewardInfo.EXP2X;
		userinfo.guildPoint += rewardInfo.GUILD_POINT;
		// adventCost is increased a second time here, by ADVENT_COST, on top of the
		// HEROADVENT_COST added above.
		userinfo.adventCost += rewardInfo.ADVENT_COST;
		
		if (rewardInfo.ITEM != null)
		{
			foreach (NewItemInformation item in rewardInfo.ITEM)
			{
				item.bNewItem = true;

				newItemInfo.Add(item.id, item);
			}
		}

		if (rewardInfo.RUNE != null)
		{
			foreach (RuneInformation rune in rewardInfo.RUNE)
			{
				rune.bNewItem = true;

				runeInfo.Add(rune.id, rune);
			}
		}

		if (rewardInfo.HERO != null)
		{
			foreach (CharacterInformation character in rewardInfo.HERO)
			{
				character.bNewItem = true;

				charInfo.Add(character.id, character);
			}
		}

		if (rewardInfo.GRINDER != null)
		{
			foreach (GrinderInformation grinder in rewardInfo.GRINDER)
			{
				grinder.bNewItem = true;

				GrinderInfos.Add(grinder.id, grinder);
			}
		}
		
		if (rewardInfo.COSTUME != null)
		{
			foreach (CostumeInformation costume in rewardInfo.COSTUME)
			{
				costumeInfos.Add(costume);
			}
		}

		// 기존에 없던 스크롤을 처음으로 받으면 스크롤 관련 모드를 활성화
		if (rewardInfo.RARE_SCROLL > 0)
		{
			// Only rare scrolls raise this flag; a reward with normal scrolls alone leaves it
			// unchanged, and nothing here clears it.
			userSummonResourceInformation.bScrollGet = true;
		}

		userSummonResourceInformation.normal_scroll += rewardInfo.NORMAL_SCROLL;
		userSummonResourceInformation.rare_scroll += rewardInfo.RARE_SCROLL;
		
		if (rewardInfo.SOULSTONE != null)
		{
			foreach (var stone in rewardInfo.SOULSTONE)
			{
				// Keys are lower-cased before matching, and each colour maps to a fixed
				// soul_stones index from 0 to 4. Keys that match none of the cases are ignored.
				switch (stone.Key.ToLower())
				{
				case "soulstone_red":
					userSummonResourceInformation.soul_stones[0] += stone.Value;
					break;
				case "soulstone_blue":
					userSummonResourceInformation.soul_stones[1] += stone.Value;
					break;
				case "soulstone_green":
					userSummonResourceInformation.soul_stones[2] += stone.Value;
					break;
				case "soulstone_yellow":
					userSummonResourceInformation.soul_stones[3] += stone.Value;
					break;
				case "soulstone_gray":
					userSummonResourceInformation.soul_stones[4] += stone.Value;
					break;
				}
			}
		}

		if (rewardInfo.GEM != null)
		{
			foreach (var gem in rewardInfo.GEM)
			{
				// Gem keys have the form colour_number, with a 1-based number; for example,
				// "red_2" adds to RedGems.count[1]. A key without an underscore, or with a
				// non-numeric second part, makes the index access or int.Parse throw. Unknown
				// colours are ignored.
				var gemData = gem.Key.Split(new char[] { '_' });
				var slot = int.Parse(gemData[1]) - 1;
				switch (gemData[0].ToLower())
				{
				case "red":
					userGemInfo.RedGems.count[slot] += gem.Value;
					break;
				case "blue":
					userGemInfo.BlueGems.count[slot] += gem.Value;
					break;
				case "green":
					userGemInfo.GreenGems.count[slot] += gem.Value;
					break;
				case "yellow":
					userGemInfo.YellowGems.count[slot] += gem.Value;
					break;
				case "gray":
					userGemInfo.GrayGems.count[slot] += gem.Value;
					break;
				case "rainbow":
					userGemInfo.RainbowGems.count[slot] += gem.Value;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// On success, the quest is marked FINISH if it is cached, and the reply's new_quests are
	/// added. For a festival quest, the callback gets null and no reward is applied here. Otherwise
	/// the rewards are applied locally, UpdateInfo is awaited, and the callback gets the rewards. A
	/// server rejection also calls back with null, so null alone does not tell the caller which
	/// case occurred.
	/// </summary>
	public override IEnumerator GetQuestReward(long id, System.Action<RewardInformation> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getQuestReward");
		req.AddField("id", id.ToString());

		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<QuestRewardResult>(res);

		if (result == null)
		{
			// fatal
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}

		bool IsFestivalQ = false;
		if (result.r)
		{
			if (this.questInfos.ContainsKey(id))
			{
				this.questInfos[id].status = QUEST_STATUS.FINISH;
				if (this.questInfos[id].proto.IsFestival == true)
				{
					IsFestivalQ = true;
				}
			}


			foreach (QuestInformation q in result.new_quests)
			{
				// questInfos is a Dictionary, so Add throws if a new quest's id is already cached.
				// GetChapterReward removes the old entry first instead.
				this.questInfos.Add(q.id, q);
			}
			if (IsFestivalQ == true)
			{
				response(null);
			}
			else
			{
				this.GiveRewardToUser(result.rewards);

				// Waiting for UpdateInfo here means the callback fires only after that coroutine
				// has finished.
				yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());

				response(result.rewards);
			}
		}
		else
		{
			response(null);

			Debug.LogError(result.e);
		}
	}

	/// <summary>
	/// On success, chapterRewardInfos is replaced with a list copy of the reply's missions. On
	/// rejection, the previous list is kept and only the error is logged.
	/// </summary>
	public override IEnumerator GetChapterRewardInfo()
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getMissionInfo");

		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<ChapterMissionInfoResult>(res);

		if (result == null)
		{
			// fatal
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}

		if (result.r)
		{
			this.chapterRewardInfos = result.missions.ToList();
		}
		else
		{
			Debug.LogError(result.e);
		}
	}

	/// <summary>
	/// On success, each new quest replaces any cached entry with the same id, by removing it and
	/// then adding it. The rewards are then applied, UpdateInfo is awaited, and the callback
	/// receives the rewards. On rejection, the error is logged and the callback gets null.
	/// </summary>
	public override IEnumerator GetChapterReward(long id, System.Action<RewardInformation> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getMissionReward");
		req.AddField("id", id.ToString());

		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<ChapterRewardResult>(res);

		if (result == null)
		{
			// fatal
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}

		if (result.r)
		{
			foreach (QuestInformation q in result.new_quests)
			{
				if (this.questInfos.ContainsKey(q.id)) this.questInfos.Remove(q.id);
				this.questInfos.Add(q.id, q);
			}

			GiveRewardToUser(result.rewards);

			yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());

			response(result.rewards);
		}
		else
		{
			Debug.LogError(result.e);

			response(null);
		}
	}

	/// <summary>
	/// Downloads every table from a fixed address instead of baseUrl, sending no act field. Each
	/// value arrives as Base64 text, is decoded to UTF-8, and the resulting name-to-text map is
	/// stored in csv_tables and passed to the callback. On rejection, the callback gets an empty
	/// dictionary and csv_tables keeps its previous contents.
	/// </summary>
	public override IEnumerator GetTableDatas(System.Action<Dictionary<string, string>> response)
	{
		NetworkForm req = new NetworkForm();

		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res, "http://tables.example:9999/cdn/tables/download.php"));

		var result = GetResultData<TableDataResult>(res);

		if (result == null)
		{
			// fatal
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}

		if (result.r)
		{
			Dictionary<string, string> decoded_dict = new Dictionary<string, string>();
			foreach (var data in result.data)
			{
				// A value that is not valid Base64 makes FromBase64String throw. That ends the
				// coroutine before csv_tables is assigned or the callback runs.
				byte[] raw_data = System.Convert.FromBase64String(data.Value);
				decoded_dict.Add(data.Key, System.Text.Encoding.UTF8.GetString(raw_data));
			}

			csv_tables = decoded_dict;
			response(decoded_dict);
		}
		else
		{
			Debug.LogError(result.e);

			response(new Dictionary<string, string>());
		}
	}

	/// <summary>
	/// Shows a loading indicator while a request is in flight and no message box is waiting. While
	/// idle, or while a box is waiting, RequestTime is reset to the current time every frame, so
	/// Time.time - RequestTime measures how long the current wait has lasted. With the &gt; 0
	/// threshold, the indicator appears on the first frame in which time has advanced. Whenever the
	/// condition is false, any existing indicator is asked to destroy itself and the reference is
	/// dropped.
	/// </summary>
	void Update()
	{
		if (this.Requesting && MessageBox.waitCount == 0 )
		{
			if (Time.time - RequestTime > 0)
			{
				if (LoadingProgress == null)
				{
					var loadingProgressRes = Resources.Load("LoadingProgress") as GameObject;
					// The instance is placed under the UI root, then given the prefab's local
					// scale, position and rotation. Assigning transform.parent keeps world values,
					// so the local values must be reapplied afterwards.
					LoadingProgress = Instantiate(loadingProgressRes) as GameObject;
					var loadingProgressParent = UtilFunctions.GetUIRoot();
					LoadingProgress.transform.parent = loadingProgressParent.transform;
					LoadingProgress.transform.localScale = loadingProgressRes.transform.localScale;
					LoadingProgress.transform.localPosition = loadingProgressRes.transform.localPosition;
					LoadingProgress.transform.localRotation = loadingProgressRes.transform.localRotation;
				}
			}
		}
		else
		{
			if (LoadingProgress)
			{
				// DontRequireReceiver avoids an error if the instance has no SetDestroy handler.
				// Clearing the field lets a new indicator be created on the next request.
				LoadingProgress.SendMessage("SetDestroy", SendMessageOptions.DontRequireReceiver);
				LoadingProgress = null;
			}

			RequestTime = Time.time;
		}
	}

	/// <summary>
	/// base.Awake runs first. baseUrl is replaced with AssetBundleManager's serverUrl only when
	/// that value is non-empty; otherwise baseUrl keeps its prior value and an error is logged.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		string serverURL = AssetBundleManager.Instance().serverUrl;
		if (!string.IsNullOrEmpty(serverURL))
		{
			baseUrl = serverURL;
		}
		else
		{
			Debug.LogError("Failed to load server url.");
		}

	}

	/// <summary>
	/// url이 비어있지 않으면 서버 base url 대신 넣은 url로 요청한다.
	/// ignoreDecoding이 true인 경우 data를 디코드하지 않는다.
	/// ignoreHandling이 true인 경우 result의 error 체크하지 않는다.
	/// </summary>
	protected IEnumerator ServerRequest(NetworkForm form,
	                                    NetworkResponse res,
	                                    string targetURL = "",
	                                    bool ignoreDecoding = false,
	                                    bool ignoreHandling = false)
	{
            // reqKey는 서버 <-> 클라간 중복체크를 위해 사용하는 키.
            // 서버에서는 가지고 있지 않고
            // 클라에서는 PlayerInfo에 최소 서버로부터 요청이 온 직후 값을 가지고 있음.
            // 서버와의 통신시 이 reqKey값을 서버로 보내주면, 서버는 UserBody에 reqKey와 result 값을 저장해놓음.
            // 클라에서 서버로 요청을 보내면 서버는 보낸 reqKey 값을 기존에 가지고 있는 UserBody의 reqKey값과 비교해본 뒤,
            // reqKey 값이 같다면 UserBody에 저장해둔 result를 보내주어 통신을 재요청하지 않게함.
        if (!ignoreDecoding)
        {
            // A key is generated only when res has none yet, so reusing the same NetworkResponse
            // resends the same key. Casting Ticks to int in the default unchecked context keeps
            // the low 32 bits, so the key can be negative. When ignoreDecoding is true, neither
            // reqKey nor nfguid is added.
            if (res.reqKey == 0)
            {
                var reqKey = (int)System.DateTime.UtcNow.Ticks;
                res.reqKey = reqKey;
                form.AddField("reqKey", reqKey);
            }

            if (this.userinfo != null)
            {
                form.AddField("nfguid", userinfo.nfguid.ToString());
            }
        }

		
		// Update reads Requesting to decide whether to show the loading indicator. It is set back
		// to false once the inner request coroutine has finished.
		this.Requesting = true;

        var url = string.IsNullOrEmpty(targetURL) ? this.baseUrl : targetURL;

		// The inner call takes ignoreHandling before ignoreDecoding, which is the reverse of this
		// method's parameter order.
		yield return StartCoroutine(NetworkUtilFunctions.ServerRequest(form, res, url, ignoreHandling, ignoreDecoding));

        this.Requesting = false;
	}

	/// <summary>
	/// Shows "Error_" plus the code, waits for the box to close, and calls Application.Quit. It
	/// then waits forever, so a caller suspended on this coroutine never resumes, even where Quit
	/// does not stop the app at once.
	/// </summary>
	private IEnumerator NetworkFail(string errCode = "NetworkUnknown")
	{
		yield return MessageBox.ShowOk("Error_" + errCode, delegate(bool WantRetry) { }, "Text_Quit", 200000);
		Application.Quit();

		while (true)
		{
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Parses res into T. Any exception, such as bad JSON or a null result reaching the r check, is
	/// logged along with the raw JSON and turned into a null return, which callers treat as fatal.
	/// Cash, soulDungeonCost, guildId and the server time are updated only when r is true. The
	/// crypt key, completed quests and completed events are processed whether or not r is true.
	/// </summary>
	private T GetResultData<T>(NetworkResponse res) where T : DefaultResult
	{
		try
		{
			var result = res.ResultToObject<T>();
			if (result.r)
			{
				if (this.userinfo != null)
				{
					this.userinfo.cash = result.cash;
					this.userinfo.soulDungeonCost = result.soulDungeonCost;
                    this.userinfo.guildId = result.guildId;
				}
				
				UpdateServerTime(result.now);
			}
			
            if (!string.IsNullOrEmpty(result.new_key))
            {
				Debug.Log("Crypt key changed");

                // CryptKey is a static on NetworkUtilFunctions, so the new key is shared by every
                // later request.
                NetworkUtilFunctions.CryptKey = result.new_key;
            }

            if (result.completed_quests != null && result.completed_quests.Count > 0)
            {
                foreach (var q in result.completed_quests)
                {
                    // Completed quests overwrite or add their entries in questInfos. They are also
                    // appended to completedQuestInfos, which keeps growing across replies.
                    if (this.questInfos.ContainsKey(q.id))
                    {
                        this.questInfos[q.id] = q;
                    }
                    else
                    {
                        this.questInfos.Add(q.id, q);
                    }
                }
                this.completedQuestInfos.AddRange(result.completed_quests);

                // Sorts the whole list: non-festival quests come first, and within each group ids
                // are in descending order. For example, non-festival quests 5 and 9 plus festival
                // quest 7 sort to 9, 5, 7.
                this.completedQuestInfos.Sort((a, b) =>
                                              {
                                                  if (a.proto.IsFestival && !b.proto.IsFestival)
                                                  {
                                                      return 1;
                                                  }
                                                  else if (!a.proto.IsFestival && b.proto.IsFestival)
                                                  {
                                                      return -1;
                                                  }
                                                  else
                                                  {
                                                      return b.id.CompareTo(a.id);
                                                  }
                                              });
            }

            // Each event key is looked up in GameDataTable, and keys with no event info are
            // skipped. Events of kind NONE, BOARD or BOARD_REPEAT, and web-view events, skip all
            // their triggers, since those checks do not depend on the trigger id. Missing triggers
            // and EVENT_CLEAR or EVENT_REWARD triggers are also skipped. Each remaining trigger
            // adds an EventCompleteInformation entry and marks its event as new.
            if (result.completed_events != null && result.completed_events.Count > 0)
            {
                GameDataTable instance = GameDataTable.Instance();
                foreach (var eventResult in result.completed_events)
                {
                    var evtinfo = instance.GetEventInfoData(eventResult.Key);
                    if (evtinfo == null) continue;
                        
                    if (eventResult.Value.Length > 0)
                    {
                        for (var i = 0; i < eventResult.Value.Length; i++)
                        {
                            var triggerid = eventResult.Value[i];
                            if (evtinfo.EventKind == EVENT_KIND.NONE) continue;
                            if (evtinfo.EventKind == EVENT_KIND.BOARD || evtinfo.EventKind == EVENT_KIND.BOARD_REPEAT) continue;
                            if (evtinfo.IsWebViewEvent()) continue;

                            EventTriggerData triggerData =
                                instance.GetEventTriggerData(
                                                             evtinfo.
                                                                 EventID,
                                                             triggerid);
                            if (triggerData == null) continue;
                            if (triggerData.EventType == EVENT_TYPE.EVENT_CLEAR || triggerData.EventType == EVENT_TYPE.EVENT_REWARD) continue;
                            EventCompleteInformation eventCompInfo = new EventCompleteInformation();
                            eventCompInfo.EventID = evtinfo.EventID;
                            eventCompInfo.TriggerID = triggerData.TriggerID;
                            eventCompInfo.EventType = evtinfo.EventType;
                            eventCompInfo.EventKind = evtinfo.EventKind;
                            completedEventInfos.Add(eventCompInfo);
                            CachedEventNew.Ins.SetEventNewFromComplete(evtinfo.EventID);
                        }
                    }
                }
            }

			return result;
		}
		catch(System.Exception e)
		{
            Debug.LogError(res.jsonString);
			Debug.LogException(e);
		}
		return null;
    }

	/// <summary>
	/// Looks up the scenario hero data for the given world, act, stage and difficulty, and throws
	/// before any request if none exists. It sends proto_id plus one repeated "slots[]" field per
	/// slot, in list order. response(true) is called only on success; on rejection the error is
	/// just logged and response is not called, so false is never passed.
	/// </summary>
	public override IEnumerator UseScenarioHero(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, List<int> slots, System.Action<bool> response)
    {
        CScenarioHeroData scenarioHeroData = GameDataTable.Instance().GetScenarioHeroData(world, act, stage, difficult);

        if (scenarioHeroData == null)
		{
			throw new System.Exception("[UseScenarioHero] Not found data : " + world + " " + act + " " + stage + " " + difficult);
		}

        NetworkForm req = new NetworkForm();
        req.AddField("act", "useScenarioHero");
        req.AddField("proto_id", scenarioHeroData.id);

        foreach (var slot in slots)
        {
            req.AddField("slots[]", slot);
        }

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        var result = GetResultData<ScenarioHeroResult>(res);
        if (result == null)
        {
            // fatal
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }
        if (result.r)
        {
            response(true);
        }
        else
        {
            Debug.LogError(result.e);
        }
    }
}
