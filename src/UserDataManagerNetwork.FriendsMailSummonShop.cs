/*
 * Client-side network calls for friends, the mailbox, summoning, gem refining and the shop. Each
 * is a coroutine that builds a NetworkForm with an "act" field and parameters, runs ServerRequest
 * to fill a NetworkResponse, then parses it with GetResultData into a typed result. A null parse
 * result goes to NetworkFail and ends the coroutine without invoking the caller's callback. A
 * result whose flag r is false is logged and sometimes shown in a MessageBox, while r true applies
 * server data to shared state such as userinfo, friendInfos, mailInfos, charInfo and
 * heroSoulStoneInfos before the callback runs. The mailbox can also be cached to mail.json in
 * persistent storage, dropping expired mails on load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using LitJson;
using GEM_TYPE = CSDataLibrary.GEM_TYPE;

public partial class UserDataManagerNetwork : UserDataManager 
{
    #region User Friend Functions
    /// <summary>
    /// Sends the player's accept or reject decision for a pending friend request from targetNFGUID.
    /// The callback gets the server's e string in both outcomes, but is not called at all when the
    /// response cannot be parsed.
    /// </summary>
    public override IEnumerator AnswerToFriendAddRequest(bool answer, long targetNFGUID, System.Action<bool, string> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "answergamefriend");
		req.AddField("target_nid", targetNFGUID.ToString());
		// The server receives acceptance as "o" and rejection as "x".
		req.AddField("answer", answer? "o" : "x");
		
		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<AnswerFriendResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
			Debug.Log(result.answerfriendresult.result);
            response(true, result.e);
        }
        else
        {
			Debug.LogError(result.e);
			// ShowOk is not yielded here, so the callback below runs without this coroutine
			// waiting for the message box.
			MessageBox.ShowOk(result.e, delegate(bool b){}, "Text_OK", 15000);
            response(false, result.e);
        }
    }

    /// <summary>
    /// Withdraws a friend request this player sent; there is no callback, so the outcome is only
    /// visible in the log.
    /// </summary>
    public override IEnumerator CancelAddRequest(long targetNFGUID)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "cancelRequestAddFriend");
		req.AddField("target_nid", targetNFGUID.ToString());

		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<DefaultResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

		if(!result.r)
		{
			Debug.LogError(result.e);
		}
	}

    /// <summary>
    /// Removes targetNFGUID from the server's friend list; friendInfos is not changed here. The
    /// callback gets r, after the message box on failure.
    /// </summary>
    public override IEnumerator DeleteFriend(long targetNFGUID, System.Action<bool> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "deletegamefriend");
        req.AddField("target_nid", targetNFGUID.ToString());
		
		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<DeleteFriendResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }
		
		if(result.r)
		{
			Debug.Log(result.deletefriendresult.result);
		}
		else
		{
			// Yielding the message box makes the callback below wait until the object ShowOk
			// returns completes.
			yield return MessageBox.ShowOk(result.e, delegate(bool b){});
		}
        response(result.r);
	}
		
	/// <summary>
	/// Sends one friendship mail to a friend. On success the server's friendship score replaces the
	/// local one, and that friend is blocked locally until the next calendar day.
	/// </summary>
	public override IEnumerator SendFriendshipMailTo(long targetNFGUID, System.Action<bool> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "sendFriendShipMail");
		req.AddField("to", targetNFGUID.ToString());
		
		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
		var result = GetResultData<SendFriendshipResult>(res);
		if (result == null) {
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		
		if(!result.r) {
			yield return MessageBox.ShowOk(result.e, delegate(bool b){});
			Debug.LogError(result.e);
		}
		else {
			userinfo.friendshipScore = result.friendshipScore;
			// Now plus one day, truncated by Date, gives midnight at the start of the next day:
			// sent at 15:30 on one day, sendable again at 00:00 the next. The indexer requires
			// targetNFGUID to already be a key of friendInfos.
			friendInfos[targetNFGUID].nextFriendshipSendableDate = (UserDataManager.Instance().Now + new TimeSpan(1, 0, 0, 0)).Date;
		}
		response(result.r);
	}
		
	/// <summary>
	/// Sends friendship mail to every friend the server picks in one request. The callback gets
	/// null on failure, and otherwise the ids the server reports as sent to, or an empty array when
	/// it reports none.
	/// </summary>
	public override IEnumerator SendFriendshipMailsToAll(System.Action<long[]> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "sendFriendshipMailsToAll");
		
		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<SendFriendshipToAllResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }
		
		if(!result.r) {
			yield return MessageBox.ShowOk(result.e, delegate(bool b){}, "Text_OK", 16000);
			Debug.LogError(result.e);
			response(null);
		}
		else {
			userinfo.friendshipScore = result.friendshipScore;
			if (result.targets != null) {
				foreach (var k in result.targets) {
					// Ids returned by the server that are not in the local friend list are skipped
					// rather than added.
					if (friendInfos.ContainsKey(k)) {
						friendInfos[k].nextFriendshipSendableDate = (UserDataManager.Instance().Now + new TimeSpan(1, 0, 0, 0)).Date;
					}
				}			
			}
			// ToArray hands the callback a plain array built from the server's list.
			response(result.targets != null ? result.targets.ToArray() : new long[0]);
		}
	}

    /// <summary>
    /// Fetches a friend's party: heroes, items and runes keyed by id, plus the party layout. The
    /// callback runs only on success.
    /// </summary>
    public override IEnumerator GetFriendPartyInformation(long targetNFGUID, System.Action<Dictionary<long, CharacterInformation>, Dictionary<long, NewItemInformation>, Dictionary<long, RuneInformation>, PartyInformation> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getFriendPartyInfo");
        req.AddField("target", targetNFGUID.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<FriendPartyInformationResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
            response(result.heroInfo, result.itemInfo, result.runeInfo, result.partyInfo);
        }
        else
        {
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// Borrows a friend's leader. On success that friend becomes usable again 24 hours after the
    /// exact current time, unlike the friendship mail cooldown, which ends at midnight.
    /// </summary>
    public override IEnumerator UseFriendLeader(long friendNFGUID, System.Action<bool> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "useFriendLeader");
        req.AddField("friend", friendNFGUID.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<DefaultResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
            FriendInformation friend = friendInfos[friendNFGUID];
            // Used at 15:30, the friend is usable again at 15:30 the next day. The indexer
            // requires friendNFGUID to be a key of friendInfos.
            friend.nextFriendUsableDate = UserDataManager.Instance().Now + new TimeSpan(24, 0, 0);
        }
        else
        {
            Debug.LogError(result.e);
        }
        response(result.r);
    }
    #endregion

    #region Search
    /// <summary>
    /// Looks up a player by nickname; the callback gets the match, or null when the server reports
    /// failure.
    /// </summary>
    public override IEnumerator SearchFriend(string nickname, System.Action<FriendInformation> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "searchFriend");
        req.AddField("name", nickname);

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<SearchFriendResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
            response(result.search_result);
        }
        else
        {
            Debug.LogError(result.e);
            response(null);
        }
    }

    /// <summary>
    /// Fetches a friend's leader hero with its items and runes. The server answer comes in one of
    /// two shapes, handled in order below; the callback gets three nulls when r is false.
    /// </summary>
    public override IEnumerator GetFriendLeaderInfo(long friend_nfguid, System.Action<CharacterInformation, Dictionary<long, NewItemInformation>, Dictionary<long, RuneInformation>> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getFriendLeaderInfo");
        req.AddField("friend_nfguid", friend_nfguid.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<FriendLeaderInfoResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            // Array shape: the first hero is the leader, and the item and rune arrays become
            // dictionaries keyed by id; Dictionary.Add throws if two entries share an id.
            if (result.heroInfo != null && result.heroInfo.Length >= 1)
            {
                CharacterInformationFriend leader = result.heroInfo[0];
                Dictionary<long, NewItemInformation> items = new Dictionary<long, NewItemInformation>();
                if (result.itemInfo != null)
                {
                    for (int i = 0; i < result.itemInfo.Length; ++i)
                    {
                        NewItemInformation item = result.itemInfo[i];
                        items.Add(item.id, item);
                    }
                }
                Dictionary<long, RuneInformation> runes = new Dictionary<long, RuneInformation>();
                if(result.runeInfo != null)
                {
                    for (int i = 0; i < result.runeInfo.Length; ++i)
                    {
                        RuneInformation rune = result.runeInfo[i];
                        runes.Add(rune.id, rune);
                    }
                }
                response(leader, items, runes);
            }
            else
            {
                // Map shape: keys arrive as strings and are parsed to long, so "1024" becomes
                // 1024, and long.Parse throws on a non-numeric key. A missing map becomes an empty
                // dictionary, so the callback gets no null collection on this path.
                Dictionary<long, NewItemInformation> newItems = result.items != null ? result.items.ToDictionary(e => long.Parse(e.Key), e => e.Value) : new Dictionary<long, NewItemInformation>();
                Dictionary<long, RuneInformation> runes = result.runes != null ? result.runes.ToDictionary(r => long.Parse(r.Key), r => r.Value) : new Dictionary<long, RuneInformation>();
                response(result.leader, newItems, runes);
            }
        }
        else
        {
            Debug.LogError(result.e);
            response(null, null, null);
        }
    }
    #endregion

    #region Mailbox
    /// <summary>
    /// 우편함을 갱신합니다
    /// </summary>
    public override IEnumerator UpdateMailInfo()
    {
        // bUpdateMailing stops a second refresh from starting while one is in flight. It is reset
        // on every exit path below, so any new early return must also clear it.
        if (bUpdateMailing)
            yield break;

        bUpdateMailing = true;

        NetworkForm req = new NetworkForm();
        req.AddField("act", "getMailList");

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<MailListResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            bUpdateMailing = false;
            yield break;
        }

        if (result.r)
        {
            // A success with no mail list leaves the existing mailInfos as they are rather than
            // clearing them.
            if (result.mails == null)
            {
                bUpdateMailing = false;
                yield break;
            }

            // The mailbox is rebuilt from scratch: expired mails are dropped, and any unread mail
            // raises hasNewMailEvent, which this method only ever sets to true. Add throws if the
            // server sends the same id twice.
            mailInfos.Clear();
            foreach (MailInformation mail in result.mails)
            {
                if (mail.EXPIRED == true)
                    continue;

                if (mail.isRead == false)
                    hasNewMailEvent = true;

                mailInfos.Add(mail.id, mail);
            }
        }
        else
        {
            Debug.LogError(result.e);
        }

        bUpdateMailing = false;
    }

    /// <summary>
    /// Marks a mail opened on the server, then locally once the server confirms. The indexer
    /// requires mailID to be in mailInfos.
    /// </summary>
    public override IEnumerator ReadMail(long mailID)
    {
        // server request
        NetworkForm req = new NetworkForm();
        req.AddField("act", "openMail");
        req.AddField("id", mailID.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<DefaultResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            mailInfos[mailID].isRead = true;
        }
        else
        {
            Debug.LogError(result.e);
        }

        yield break;
    }

    /// <summary>
    /// Claims one mail's reward, sending each optional value under the repeated field name
    /// optional_values[]. On success with rewards, the mail is removed, the rewards applied and
    /// user info updated before the callback is called. When the server returns no rewards, neither
    /// the mailbox nor the callback is touched.
    /// </summary>
    public override IEnumerator GetMailReward(long mailID, System.Action<RewardInformation> response, List<string> optional_values = null)
    {
        // server request
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getMailReward");
        req.AddField("id", mailID.ToString());
        if (optional_values != null)
        {
            foreach(string str in optional_values)
            {
                req.AddField("optional_values[]", str);
            }
        }

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<MailRewardResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
            if (result.rewards != null)
            {
                mailInfos.Remove(mailID);

                GiveRewardToUser(result.rewards);

                yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
                response(result.rewards);
            }
        }
        else
        {
            // bNoLocalization is true when e is not a key known to Localization, and it is passed
            // to ShowOk along with the message.
            bool bNoLocalization = !Localization.Exists(result.e);

            yield return MessageBox.ShowOk(result.e, delegate(bool _){ } // response (no action)
                                                   , null, 10000, bNoLocalization);
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// Claims several mails in one request, each id sent as a repeated id[] field.
    /// </summary>
    public override IEnumerator GetMailRewards(List<long> mailIDs, System.Action<RewardInformation> response)
    {
        // server request
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getMailRewardAll");
        
        foreach(long mailID in mailIDs)
            req.AddField("id[]", mailID.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<BatchMailRewardResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
            // Only the ids the server reports as received are removed, so mails it did not process
            // stay in the mailbox.
            if (result.received_mail_ids != null)
            {
                foreach(long mailID in result.received_mail_ids)
                    mailInfos.Remove(mailID);
            }

            // All four lists start empty, so on success the callback gets non-null lists even when
            // the server returns no rewards. Only heroes, items, grinders and runes are copied
            // here, while GiveRewardToUser receives the full server rewards.
            RewardInformation totalRewards = new RewardInformation();
            totalRewards.HERO = new List<CharacterInformation>();
            totalRewards.ITEM = new List<NewItemInformation>();
            totalRewards.GRINDER = new List<GrinderInformation>();
            totalRewards.RUNE = new List<RuneInformation>();

            if (result.rewards != null)
            {
                GiveRewardToUser(result.rewards);

                if (result.rewards.HERO != null)
                    totalRewards.HERO.AddRange(result.rewards.HERO);
                if (result.rewards.ITEM != null)
                    totalRewards.ITEM.AddRange(result.rewards.ITEM);
                if (result.rewards.GRINDER != null)
                    totalRewards.GRINDER.AddRange(result.rewards.GRINDER);
                if (result.rewards.RUNE != null)
                    totalRewards.RUNE.AddRange(result.rewards.RUNE);

                yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
            }
            response(totalRewards);
        }
        else
        {
            bool bNoLocalization = !Localization.Exists(result.e);

            yield return MessageBox.ShowOk(result.e, delegate(bool _){ } // response (no action)
                                                   , null, 10000, bNoLocalization);
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// Claims every friendship mail reward at once. A parse failure or r false reports false with
    /// nulls, without NetworkFail or a message box. On success the received ids, sent as strings,
    /// are parsed to long and removed from mailInfos when present. The FRIENDSHIP reward is added
    /// to the current score rather than replacing it.
    /// </summary>
    public override IEnumerator GetFriendshipMailsToAll(System.Action<bool/* result */, long[]/* mails */, RewardInformation/* reward */ > rewardInfo) {
		NetworkForm req = new NetworkForm();
		req.AddField("act", "requestAllFriendshipMailReward");
		
		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
		var result = GetResultData<AllFriendhipResult>(res);
		if(result == null || !result.r) {
			rewardInfo(false, null, null);
			yield break;
		}
		List<long> deleted_mails = new List<long>();
		foreach(string id in result.recv_ids) {
			deleted_mails.Add(long.Parse(id));
		}
		for(int i = 0; i < deleted_mails.Count; i++) {
			if(mailInfos.ContainsKey(deleted_mails[i])) {
				mailInfos.Remove(deleted_mails[i]);
			}
		}
		UserDataManager.instance.userinfo.friendshipScore += result.rewards.FRIENDSHIP;
		rewardInfo(true, deleted_mails.ToArray(), result.rewards);
	}

    /// <summary>
    /// Deletes a mail on the server, and removes it locally only after the server confirms.
    /// </summary>
    public override IEnumerator DeleteMail(long mailID)
    {
        // server request
        NetworkForm req = new NetworkForm();
        req.AddField("act", "removeMail");
        req.AddField("id", mailID.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<DefaultResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
            mailInfos.Remove(mailID);
        }
        else
        {
            Debug.LogError(result.e);
        }

        yield break;
    }

    /// <summary>
    /// Writes the mailbox values as a JSON list to mail.json in persistent storage, overwriting any
    /// earlier file; a null mailbox deletes the file instead.
    /// </summary>
    void SaveMailBoxToLocal()
    {
        string path = PlatformScript.GetPersistentDataPath() + "/mail.json";
        if (mailInfos != null)
        {
            var fp = System.IO.File.CreateText(path);
            fp.Write(LitJson.JsonMapper.ToJson(mailInfos.Values.ToList()));
            fp.Close();
        }
        else
        {
            System.IO.File.Delete(path);
        }
    }

    void DeleteMailBoxLocal()
    {
        string path = PlatformScript.GetPersistentDataPath() + "/mail.json";
        System.IO.File.Delete(path);
    }

    /// <summary>
    /// Rebuilds mailInfos from mail.json, keeping only mails whose ExpiredTS is still after Now.
    /// When there is no file or nothing to read, mailInfos ends as an empty dictionary rather than
    /// null.
    /// </summary>
    void LoadMailBoxFromLocal()
    {
        // no update, no create (because if it isn't exist, we have to download from server.)
        mailInfos.Clear();
        mailInfos = null;

        string path = PlatformScript.GetPersistentDataPath() + "/mail.json";
        List<string> cachedIds = new List<string>();

        if (System.IO.File.Exists(path))
        {
            var fp = System.IO.File.OpenText(path);
            if (fp != null)
            {
                List<MailInformation> _mailInfos = LitJson.JsonMapper.ToObject<List<MailInformation>>(fp.ReadToEnd());
                if (_mailInfos != null)
                {
                    mailInfos = new Dictionary<long, MailInformation>();
                    foreach (MailInformation mail in _mailInfos)
                    {
                        // A mail expiring exactly at Now is dropped, since the test is strictly
                        // greater.
                        if (mail.ExpiredTS > Instance().Now)
                        {
                            mailInfos.Add(mail.id, mail);
                            cachedIds.Add(mail.id.ToString());
                        }
                    }
                }
            }
            fp.Close();

            // Logs the kept ids joined by commas, for example "12,15".
            Debug.Log("Mail Cached : " + string.Join(",", cachedIds.ToArray()));
        }
        if (mailInfos == null)
        {
            mailInfos = new Dictionary<long, MailInformation>();
        }
        return;
    }
    #endregion

    #region Gacha function
    ///////////////////////////////////////////////////////////////////////////////////////////////
    /// 소환 관련 함수들
    ///
    
    /// <summary>
    /// 소환을 합니다
    /// </summary>
    
    public override IEnumerator SummonHero(SUMMON_TYPE type, int targetVnum, System.Action<CharacterInformation[], NewItemInformation[], int[], int[]> response, bool IsCommonCamera = true)
    {
        // Summons by SUMMON_TYPE; targetVnum is sent only for SOUL_STONE summons. IsCommonCamera
        // picks how an unparseable response is handled: true runs NetworkFail, false calls the
        // callback with four nulls so the caller can recover by itself.
        NetworkForm req = new NetworkForm();
        req.AddField("act", "summon");
        req.AddField("type", type.ToString());
        if (type == SUMMON_TYPE.SOUL_STONE)
        {
            req.AddField("vnum", targetVnum);
        }

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<SummonHeroResult>(res);
        if (result == null)
        {
            if (IsCommonCamera)
            {
                yield return StartCoroutine(NetworkFail("NetworkUnknown"));
                yield break;
            }
            else
            {
                response(null, null, null, null);
                yield break;
            }
        }

        if(result.r)
        {
            /// 새로 생성된 히어로 정보 추가
            CharacterInformation[] newHero = null;
            // New heroes are flagged bNewItem and added to charInfo. The summon totals and
            // soul-stone counts are updated only inside this branch, so a result with no heroes
            // leaves them unchanged.
            if(result.newHero != null)
            {
                newHero = result.newHero.ToArray();
                foreach(CharacterInformation hero in newHero)
                {
                    hero.bNewItem = true;
                    charInfo.Add(hero.id, hero);
                }

                // 유저 소환 누적치 갱신
                if(result.summonResourceInfo != null)
                {
                    userSummonResourceInformation = result.summonResourceInfo;
                }
                // 영웅 조각 업데이트
                if (type == SUMMON_TYPE.SOUL_STONE)
                {
                    for(int index = 0; index < newHero.Length; ++index)
                    {
                        // Each summoned hero adds one to the count for its vnum; using ++ on the
                        // indexer requires that vnum to already be a key.
                        heroSoulStoneInfos[newHero[index].vnum]++;
                    }
                }
            }

            /// 새로 생성된 아이템 정보 추가
            NewItemInformation[] newItem = null;
            if(result.newItem != null)
            {
                newItem = result.newItem.ToArray();
                foreach(NewItemInformation item in newItem)
                {
                    newItemInfo.Add(item.id, item);
                }
            }

            /// 새로 생성된 골드 정보 추가
            int[] newGold = null;
            if(result.newGold != null)
            {
                newGold = result.newGold.ToArray();
                // Every gold amount is added to the current gold, so [100, 250] adds 350.
                foreach(int gold in newGold)
                {
                    userinfo.gold += gold;
                }
            }

            /// 새로 생성된 캐시 정보 추가
            int[] newCash = null;
            // Cash amounts are only passed to the callback; userinfo is not changed for them here.
            if (result.newCash != null)
            {
                newCash = result.newCash.ToArray();
            }

            /// 마일리지 설정
            userinfo.MileagePoint = Mathf.Clamp(result.newMileage, 0, 7000); 

            // MileagePoint has just been set from newMileage clamped to 0..7000, so 7500 is stored
            // as 7000 and -5 as 0. The callback gets the arrays the server sent, with null for any
            // that are missing.
            response(newHero, newItem, newGold, newCash);
        }
        else
        {
			Debug.LogError(result.e);

            bool bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, delegate(bool _){ }, null, 100000, bNoLocalization );
        }
    }

	/// <summary>
	/// Loads the summon count for each vnum; ToDictionary throws on a duplicate vnum. On r false
	/// the counts reset to an empty dictionary rather than keeping earlier data.
	/// </summary>
	public override IEnumerator GetHeroSoulStoneInfos()
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getSummonInfo");

		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<HeroSoulStoneInfoResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

		if (result.r)
		{
			heroSoulStoneInfos = result.info.ToDictionary(v => v.vnum, v => v.summon_count);
		}
		else
		{
            Debug.LogError(result.e);
			heroSoulStoneInfos = new Dictionary<int, int>();
		}
	}

    /// <summary>
    /// Summons an item, sending type's name as the resource. On success the friendship score is
    /// replaced by the server's value and the item is stored in ITEMS before the callback runs; the
    /// callback is not called on failure.
    /// </summary>
    public override IEnumerator SummonItem(SUMMON_TYPE type, System.Action<NewItemInformation> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "summonItem");
		req.AddField("resource", type.ToString());

		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<SummonItemResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

		if(result.r)
		{
			userinfo.friendshipScore = result.friendshipScore;
			ITEMS.Add(result.item.id, result.item);
			response(result.item);
		}
		else
		{
            Debug.LogError(result.e);
		}
	}
		
    /// <summary>
    /// Refines gems of one type and grade, or decomposes them when bDecomposition is true; the flag
    /// is sent as "True" or "False". On success gems and gold are replaced with the server's
    /// totals, not adjusted by deltas. The callback is only ever called with true.
    /// </summary>
    public override IEnumerator RefineGem(GEM_TYPE src_type, int src_grade, bool bDecomposition, System.Action<bool> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "refineGem");
        req.AddField("gemType", src_type.ToString());
        req.AddField("grade", src_grade);
        req.AddField("bDecomposition", bDecomposition.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<RefineGemResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
            userGemInfo = result.gems;
            userinfo.gold = result.gold;
            response(true);
        }
        else
        {
            Debug.LogError(result.e);
            bool bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, delegate(bool _){ }, null, 100000, bNoLocalization );

        }
    }

    /// <summary>
    /// Handles the rainbow gem the same way as RefineGem, but sends no parameters.
    /// </summary>
    public override IEnumerator RefineRainbowGem(System.Action<bool> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "refineRainbowGem");

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<RefineGemResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
            userGemInfo = result.gems;
            userinfo.gold = result.gold;
            response(true);
        }
        else
        {
            Debug.LogError(result.e);
            bool bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, delegate(bool _){ }, null, 100000, bNoLocalization );
        }
    }
    #endregion

	#region Shop

	/// <summary>
	/// Fetches the shop packages and the time they next refresh. On r false the callback gets Now
	/// plus six hours and a null list, so callers must handle null packages.
	/// </summary>
	public override IEnumerator GetShopPackageList(System.Action<System.DateTime, List<ShopItemInformation>> response) {
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getShopPackages");
		
		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<ShopPackageListResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

		if(result.r)
		{
			response(result.refresh_at, result.packages);
		}
		else
		{
            Debug.LogError(result.e);
			response(Now.AddHours(6), null);
		}
	}

	/// <summary>
	/// Buys the package at package_index. There is no callback; on success the rewards are applied
	/// and user info updated before the coroutine ends.
	/// </summary>
	public override IEnumerator BuyShopItem(int package_index) {
		NetworkForm req = new NetworkForm();
		req.AddField("act", "buyShopPackage");
		req.AddField("package_index", package_index);
		
		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<ShopBuyResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
		{
			// GiveRewardToUser applies the package contents locally before UpdateInfo runs.
			GiveRewardToUser(result.result);
			yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
		}
		else
		{
			Debug.LogError(result.e);
		}
	}

	/// <summary>
	/// Asks the server for a new set of packages and handles the answer exactly as
	/// GetShopPackageList does.
	/// </summary>
	public override IEnumerator RefreshShopItems(System.Action<System.DateTime, List<ShopItemInformation>> response) {
		NetworkForm req = new NetworkForm();
		req.AddField("act", "refreshShopPackages");
		
		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<ShopPackageListResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

		if(result.r)
		{
			response(result.refresh_at, result.packages);
		}
		else
		{
            Debug.LogError(result.e);
			response(Now.AddHours(6), null);
		}
	}

	/// <summary>
	/// Unlocks another shop slot and hands back its package; the callback runs only on success.
	/// </summary>
	public override IEnumerator ShopUnlockSlot(System.Action<ShopItemInformation> response) {
		NetworkForm req = new NetworkForm();
		req.AddField("act", "unlockShopPackageSlot");
		
		NetworkResponse res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));
        var result = GetResultData<ShopSlotUnlockResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
		{
			response(result.package);
		}
		else
		{
			Debug.LogError(result.e);
		}
	}
	#endregion
}
