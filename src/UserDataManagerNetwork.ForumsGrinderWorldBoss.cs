/*
 * Sends each of the game's server requests for scenario heroes, hero and guild forums, attendance
 * and limited goods, daily bonuses, hero mixing, costumes, the guild shop, the grinder and the
 * world boss, and applies the replies. Every method is a coroutine with the same three steps. It
 * builds a NetworkForm whose "act" field names the server operation and then adds its parameters.
 * It yields on ServerRequest, which fills a NetworkResponse, and then parses that response into a
 * typed result with GetResultData. A null result goes to NetworkFail and the coroutine ends.
 * Otherwise the flag r picks between updating the manager's cached state or invoking a callback,
 * and logging the error text e or showing it in a message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;

public partial class UserDataManagerNetwork : UserDataManager
{
    /// <summary>
    /// Only the non-null INFO_1 to INFO_5 entries reach the callback, in slot order. If slots 1 and
    /// 3 are filled, the list has two heroes: INFO_1 then INFO_3. When r is false the error is only
    /// logged and response is not invoked.
    /// </summary>
    public override IEnumerator GetScenarioHeroInfo(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult, Action<List<CharacterInformationScenario>> response)
    {
        // The request needs the table entry's id, so the lookup must succeed before anything is
        // sent.
        CScenarioHeroData scenarioHeroData = GameDataTable.Instance().GetScenarioHeroData(world, act, stage, difficult);
        // This throws before any request is made. The message joins all four lookup keys so the
        // missing combination shows in the log.
        if(scenarioHeroData == null) throw new Exception("[GetScenarioHeroInfo] Not found data : " + world + " " + act + " " + stage + " " + difficult);

        NetworkForm req = new NetworkForm();
        // The "act" field selects the server operation. Every method in this class sets it first,
        // and the remaining fields are that operation's parameters.
        req.AddField("act", "getScenarioHeroInfo");
        req.AddField("proto_id", scenarioHeroData.id);

        NetworkResponse res = new NetworkResponse();
        // The coroutine is suspended until ServerRequest has finished filling res. res is read
        // only after this point.
        yield return StartCoroutine(ServerRequest(req, res));

        // A null parse result is treated as an unknown network failure. NetworkFail runs and the
        // coroutine stops without calling response.
        ScenarioHeroResult result = GetResultData<ScenarioHeroResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        // The capacity of 5 matches the five INFO slots read below.
        List<CharacterInformationScenario> list_of_heroes = new List<CharacterInformationScenario>(5);
        if(result.r)
        {
            if(result.info.INFO_1 != null) list_of_heroes.Add(result.info.INFO_1);
            if(result.info.INFO_2 != null) list_of_heroes.Add(result.info.INFO_2);
            if(result.info.INFO_3 != null) list_of_heroes.Add(result.info.INFO_3);
            if(result.info.INFO_4 != null) list_of_heroes.Add(result.info.INFO_4);
            if(result.info.INFO_5 != null) list_of_heroes.Add(result.info.INFO_5);

            response(list_of_heroes);
        }
        else
        {
            Debug.LogError(result.e);
        }
    }

	/// <summary>
	/// Requests Count posts starting at StartNum for the content ContentId. response is invoked
	/// whether the server reports success or an error, but not when the result is null. On an error
	/// it gets a null list and a default UserForumInformation, and only after the yielded message
	/// box.
	/// </summary>
	public override IEnumerator GetUserForumData(long ContentId, int StartNum, int Count, Action<List<UserForumData>, UserForumInformation> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getHeroForum");
        req.AddField("vnum", ContentId.ToString());
		req.AddField("start", StartNum.ToString());
		req.AddField("count", Count.ToString());
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

		UserForumResult result = GetResultData<UserForumResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		
        // forumData stays null and forumInfo keeps its defaults when r is false, so callers
        // receive a null list in that case.
        List<UserForumData> forumData = null;
        UserForumInformation forumInfo = new UserForumInformation();
		if ( result.r )
		{
            // The posts list from the result is handed to the caller as is. The id and both point
            // counters are copied into forumInfo.
            forumData = result.posts;           
            forumInfo.Id = result.Id;
            forumInfo.Point_UserCount = result.Point_UserCount;
            forumInfo.Point_TotalCount = result.Point_TotalCount;            
		}
		else
		{
			Debug.LogError(result.e);
            // The server's error text is shown directly, without passing it through
            // Localization.Get.
            yield return MessageBox.ShowOk(result.e, _ => { });
		}

        response(forumData, forumInfo);
	}

    /// <summary>
    /// Sends a point vote for ContentId. On success onResponse gets the total count first and the
    /// user count second. On a server error it gets (0, 0) after the message box, so the callback
    /// fires in every case except a null result.
    /// </summary>
    public override IEnumerator VoteUserForumPoint(long ContentId, int Point, Action<int, int> onResponse)
    {
	    NetworkForm req = new NetworkForm();
	    req.AddField("act", "voteHeroForum");
	    req.AddField("vnum", ContentId.ToString());
	    req.AddField("point", Point.ToString());
	    
	    NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
	    
	    UserForumPointResult result = GetResultData<UserForumPointResult>(res);
	    if( result == null )
	    {
		    yield return StartCoroutine(NetworkFail("NetworkUnknown"));
		    yield break;
	    }

	    if ( result.r )
	    {
            // The argument order is total, then user.
            onResponse(result.Point_TotalCount, result.Point_UserCount);
	    }
	    else
	    {
			Debug.LogError(result.e);
            yield return MessageBox.ShowOk(Localization.Get("Text_ErrorUserForum_Vote"), _ => { });
            onResponse(0, 0);
        }
    }
    
	/// <summary>
	/// Posts message under ContentId. There is no callback, so the only outcome the caller can see
	/// is the error box shown when r is false.
	/// </summary>
	public override IEnumerator WriteUserForumData(long ContentId, string message)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "writeHeroForum");
        req.AddField("vnum", ContentId.ToString());
		// message is added as given; no length or content checks happen in this method.
		req.AddField("message", message);
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
		
		DefaultResult result = GetResultData<DefaultResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
        
		if ( result.r == false)
		{
			Debug.LogError(result.e);
            yield return MessageBox.ShowOk(Localization.Get("Text_ErrorUserForum_Write"), _ => { });
		}
	}

    /// <summary>
    /// Asks the server to delete post DataId under ContentId. Nothing is cached locally, so no
    /// local state changes on success. On failure a localized error box is awaited.
    /// </summary>
    public override IEnumerator DeleteUserForumData(long ContentId, long DataId)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "deleteHeroForum");
        req.AddField("vnum", ContentId.ToString());    
		req.AddField("postId", DataId.ToString());
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
		
		DefaultResult result = GetResultData<DefaultResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
        
        if (result.r == false)
		{
			Debug.LogError(result.e);
            yield return MessageBox.ShowOk(Localization.Get("Text_ErrorUserForum_Delete"), _ => { });
        }
	}

    /// <summary>
    /// Sends a like or dislike for post DataId, encoded as the string "LIKE" or "DISLIKE". Success
    /// changes no local state; failure logs e and awaits a box whose text depends on isLike.
    /// </summary>
    public override IEnumerator LikeUserForumData(long ContentId, long DataId, bool isLike)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "likeHeroForum");
        req.AddField("postId", DataId.ToString());
        req.AddField("likeType", isLike ? "LIKE" : "DISLIKE");

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        DefaultResult result = GetResultData<DefaultResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if ( result.r == false)
        {
            Debug.LogError(result.e);
            if (isLike)
                yield return MessageBox.ShowOk("Text_ErrorUserForum_Like", _ => { });
            else
                yield return MessageBox.ShowOk("Text_ErrorUserForum_DisLike", _ => { });
        }
    }

	/// <summary>
	/// Guild counterpart of GetUserForumData, with no content id in the request. The result
	/// handling is identical: on a server error the callback gets a null list, default info and the
	/// raw error text.
	/// </summary>
	public override IEnumerator GetGuildForumData(int StartNum, int Count, Action<List<UserForumData>, UserForumInformation> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getGuildForum");
		req.AddField("start", StartNum.ToString());
		req.AddField("count", Count.ToString());		
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

		UserForumResult result = GetResultData<UserForumResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}

        List<UserForumData> forumData = null;
        UserForumInformation forumInfo = new UserForumInformation();
		if ( result.r )
		{
            forumData = result.posts;           
            forumInfo.Id = result.Id;
            forumInfo.Point_UserCount = result.Point_UserCount;
            forumInfo.Point_TotalCount = result.Point_TotalCount;            
		}
		else
		{
			Debug.LogError(result.e);
            yield return MessageBox.ShowOk(result.e, _ => { });
		}

        response(forumData, forumInfo);
	}
    
	/// <summary>
	/// Posts message to the guild forum. Like WriteUserForumData, it reports only failure, through
	/// the logged error and a localized message box.
	/// </summary>
	public override IEnumerator WriteGuildForumData(string message)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "writeGuildForum");
		req.AddField("message", message);
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
		
		DefaultResult result = GetResultData<DefaultResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
        
		if ( result.r == false)
		{
			Debug.LogError(result.e);
            yield return MessageBox.ShowOk(Localization.Get("Text_ErrorUserForum_Write"), _ => { });
		}
	}

    /// <summary>
    /// Deletes guild post DataId. Both the post id and its owner id DataOwner are sent, as "postId"
    /// and "postOwner".
    /// </summary>
    public override IEnumerator DeleteGuildForumData(long DataId, long DataOwner)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "deleteGuildForum");    
		req.AddField("postId", DataId.ToString());
		req.AddField("postOwner", DataOwner.ToString());
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
		
		DefaultResult result = GetResultData<DefaultResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}

        if (result.r == false)
		{
			Debug.LogError(result.e);
            yield return MessageBox.ShowOk(Localization.Get("Text_ErrorUserForum_Delete"), _ => { });
        }
	}

    /// <summary>
    /// Guild counterpart of LikeUserForumData. The post id and "LIKE" or "DISLIKE" are sent, and a
    /// box text is chosen by isLike on failure.
    /// </summary>
    public override IEnumerator LikeGuildForumData(long DataId, bool isLike)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "likeGuildForum");        
        req.AddField("postId", DataId.ToString());
        req.AddField("likeType", isLike ? "LIKE" : "DISLIKE");

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        DefaultResult result = GetResultData<DefaultResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r == false)
        {
            Debug.LogError(result.e);
            if (isLike)
                yield return MessageBox.ShowOk("Text_ErrorUserForum_Like", _ => { });
            else
                yield return MessageBox.ShowOk("Text_ErrorUserForum_DisLike", _ => { });
        }
    }
    
    
    
    /// <summary>
    /// Refreshes three cached attendance fields from one reply. When r is false the previous values
    /// stay and nothing is logged or shown.
    /// </summary>
    public override IEnumerator GetAttendenceInfo()
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getAttendanceInfo");
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
		
		var result = GetResultData<AttendanceResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}

        if ( result.r )
        {
            // All three assignments happen together, so the three fields always come from the same
            // reply.
            attendanceInfomation = result.attendance;
            comboAttendanceInformation = result.combo_attendance;
            newbieAttendanceInformation = result.new_attendance;
        }
	}

    
    
	/// <summary>
	/// On success three dictionaries are rebuilt from scratch, so entries from an earlier call do
	/// not survive. A product missing from the new reply is gone afterwards.
	/// </summary>
	public override IEnumerator GetLimitedGoodsInfo()
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getLimitedGoodsInfo");
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
		
		var result = GetResultData<LimitedGoodsResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}

        if ( result.r )
        {
            // The dictionary is replaced before checking for null, so a reply without
            // limitedGoodsInfo leaves an empty dictionary rather than the old one.
            limitedGoodsInformation = new Dictionary<CProductData.PRODUCT_TYPE, BuyGoodsInfo>();
            if (result.limitedGoodsInfo != null)
            {
                foreach (var kv in result.limitedGoodsInfo)
                {
                    try
                    {
                        // Keys arrive as strings and are parsed by name; "MONTHLY" becomes
                        // PRODUCT_TYPE.MONTHLY. Enum.Parse throws on an unknown name, and Add
                        // throws on a repeated key. Both land in the catch, so that entry is
                        // logged and skipped while the loop continues.
                        CProductData.PRODUCT_TYPE key = (CProductData.PRODUCT_TYPE)Enum.Parse(typeof(CProductData.PRODUCT_TYPE), kv.Key);
                        this.limitedGoodsInformation.Add(key, kv.Value);
                    }
                    catch
                    {
                        Debug.LogError(String.Format("Cannot parse string [{0}] to CProductData.PRODUCT_TYPE", kv.Key));
                    }
                }
            }
      

            // Attendance statuses are keyed by their own product_type. A repeated type is logged,
            // and the first occurrence is kept.
            this.attendanceProductsInformation = new Dictionary<CProductData.PRODUCT_TYPE, AttendanceProductStatusInfo>();
            if (result.attendance_status != null)
            {
                foreach (AttendanceProductStatusInfo info in result.attendance_status)
                {
                    if (attendanceProductsInformation.ContainsKey(info.product_type))
                    {
                        Debug.LogError(String.Format("Duplicated attendance product[{0}] info.", info.product_type));
                    }
                    else
                    {
                        attendanceProductsInformation.Add(info.product_type, info);
                    }
                }
                
            }

            // A repeated product_type in this list makes Add throw ArgumentException, which is not
            // caught here. These dictionaries only ever hold one entry per type.
            this.attendancePackageInformation = new Dictionary<CProductData.PRODUCT_TYPE, AttendancePackageInformation>();
            if(result.attendance_product_with_date != null)
            {
                foreach(AttendancePackageInformation info in result.attendance_product_with_date)
                {
                    attendancePackageInformation.Add(info.product_type, info);
                }
            }
            // The use_storekey flag from the reply is stored for the purchase flow.
            useShopProductDataForInAppBilling = result.use_storekey;
        }
	}

	/// <summary>
	/// Claims a daily bonus for type and caches the returned info. For MONTHLY and MONTHLY_2 the
	/// callback gets the cash amount. For MONTHLYKEY, dungeonCost is raised locally by the reward
	/// and the callback gets that amount. For example, a cost of 10 and a reward of 5 leave 15,
	/// with response(true, 5). Other types update the cache without a callback.
	/// </summary>
	public override IEnumerator GetDailyBonusInfo(CProductData.PRODUCT_TYPE type, Action<bool, int> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "shop/getDailyBonusInfo");
		req.AddField("type", type.ToString());
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
		
		var result = GetResultData<DailyBonusResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}

        if ( result.r)
        {
            // The key comes from the reply's product_type, not the requested type. The indexer
            // adds or overwrites, so a repeated claim never throws.
            dailyBonusInformation[result.daily_bonus_info.product_type] = result.daily_bonus_info;

			if( type == CProductData.PRODUCT_TYPE.MONTHLY || type == CProductData.PRODUCT_TYPE.MONTHLY_2)
			{
				response.Invoke(true, result.reward.CASH);
			}
			else if( type == CProductData.PRODUCT_TYPE.MONTHLYKEY)
			{
				this.userinfo.dungeonCost += result.reward.DUNGEON_COST;
				response.Invoke(true, result.reward.DUNGEON_COST);
			}
        }
        else
        {
            // ShowOk is not yielded here, so the coroutine ends without waiting for the box.
            MessageBox.ShowOk(result.e, _ => { });
        }
	}

    /// <summary>
    /// Each material id is sent as a repeated "materials[]" field, in array order. On success every
    /// material hero leaves charInfo and its equipped items leave newItemInfo. The new hero is
    /// added with its new mark, gold takes the server's value, and the callback gets the hero. On a
    /// server error the callback gets null.
    /// </summary>
    public override IEnumerator HeroMix(int target_MixID, long[] materials, Action<CharacterInformation> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "heroMix");
        req.AddField("target", target_MixID.ToString());
        foreach(long mtl in materials)
        {
            req.AddField("materials[]", mtl.ToString());
        }

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        var result = GetResultData<HeroMixResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }
        if (result.r)
        {
            //그동안 가지고 있던 아이템 및 캐릭터 정보 업데이트
            foreach(long mtl in materials)
            {
                // The indexer throws KeyNotFoundException if a material id is not in charInfo, so
                // every material must be a cached hero.
                CharacterInformation mtlHero = this.charInfo[mtl];
                // The six equipment slots are gathered so each equipped item can be dropped along
                // with its owner.
                long[] itemIds = new long[6] { mtlHero.itemSlot0, mtlHero.itemSlot1, mtlHero.itemSlot2, mtlHero.itemSlot3, mtlHero.itemSlot4, mtlHero.itemSlot5 };
                foreach (long item_id in itemIds)
                {
                    // A zero id marks an empty slot.
                    if (item_id != 0)
                    {
                        this.newItemInfo.Remove(item_id);
                    }
                }
                this.charInfo.Remove(mtl);
            }

            // Setting bNewItem marks the created hero as new.
            result.hero.bNewItem = true;
            // Add throws if the returned hero id is already cached.
            this.charInfo.Add(result.hero.id, result.hero);
            // Gold is overwritten with the server's total, not reduced locally by a cost.
            this.userinfo.gold = result.gold;

            response(result.hero);
        }
        else
        {
			MessageBox.ShowOk(result.e, _ => { });
            response(null);
        }
    }

	/// <summary>
	/// Replaces costumeInfos wholesale on success. On failure the previous value stays and the
	/// error is logged.
	/// </summary>
	public override IEnumerator GetCostumeInformation()
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getCostumeInfo");
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
		
		var result = GetResultData<CostumeInfoResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}

        if(result.r)
        {
            costumeInfos = result.costumeInfo;
        }
		else
		{
			Debug.LogError(result.e);
		}
	}

    /// <summary>
    /// Sends the new show style as the enum's name. Only after the server agrees is
    /// charInfo[target] updated, and that entry must exist or the indexer throws.
    /// </summary>
    public override IEnumerator RequestChangeCostumeState(long target, CostumeState costumeState)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "hero/setShowStyle");
        req.AddField("target", target.ToString());
        req.AddField("show_style", costumeState.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        DefaultResult result = GetResultData<DefaultResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            charInfo[target].show_style = costumeState;
        }
        else
        {
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// Requests equipping costume costumeID on hero target. No local state changes on success;
    /// failure is only logged.
    /// </summary>
    public override IEnumerator RequestEquipCostume(long target, int costumeID)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "equipCostume");
        req.AddField("target", target.ToString());
        req.AddField("costume_id", costumeID.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        DefaultResult result = GetResultData<DefaultResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {

        }
        else
        {
            Debug.LogError(result.e);
        }
    }
    
    
    
    
    
    /// <summary>
    /// Buys a resource of the given type. The callback gets true on success and false on a server
    /// error, but is not invoked when the result is null.
    /// </summary>
    public override IEnumerator BuyGuildShopGoods(CProductData.PRODUCT_TYPE type, Action<bool> response)
    {
		NetworkForm req = new NetworkForm();
		req.AddField("act", "buyResource");
        req.AddField("type", type.ToString());
		
		NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));
		
		BuyResourceResult result = GetResultData<BuyResourceResult>(res);
		if( result == null )
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		
		if( result.r)
        {
            response(result.r);
        }
        else
        {
            Debug.LogError(result.e);
            response(false);
        }
    }

    #region Grinder
    /// <summary>
    /// Passes refresh, point and contrib from the reply straight to the callback without checking
    /// r.
    /// </summary>
    public override IEnumerator GetGuildPointInfo(Action<bool, int, int> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getGuildPoint");

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        GuildPointResult result = GetResultData<GuildPointResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        response(result.refresh, result.point, result.contrib);
    }

    /// <summary>
    /// Reloads the grinder list while keeping the new marks of items that were marked before. For
    /// example, old entries 101 (marked) and 102, with a reply of 101 and 103, leave 101 marked,
    /// and 103 keeps whatever the server sent.
    /// </summary>
    public override IEnumerator GetGrinderInformation()
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "grinder/getInfo");

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        // 그동안 가지고 있던 단련 데이터에 new 마크가 있었던 놈들 저장
        HashSet<long> oldNewGrinder = new HashSet<long>();
        // This if has no braces, so it guards only the foreach below, skipping the snapshot on the
        // first load.
        if(this.GrinderInfos != null)
        foreach(KeyValuePair<long, GrinderInformation> v in this.GrinderInfos)
        {
            if(v.Value.bNewItem)
            {
                oldNewGrinder.Add(v.Key);
            }
        }
        // The cache is cleared before the reply is checked. After a null result or r false it
        // stays null until a later successful call.
        this.GrinderInfos = null;

        GrinderInfoResult result = GetResultData<GrinderInfoResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }
        if(result.r)
        {
            // 그동안 받아온 단련 데이터 사용
            if(result.GrinderInfo != null)
            {
                // Keys arrive as strings and are converted with Int64.Parse; a non-numeric key
                // throws FormatException.
                this.GrinderInfos = result.GrinderInfo.ToDictionary(e => Int64.Parse(e.Key), e=>e.Value);
            }
            else
            {
                // A successful reply with no list still leaves an empty dictionary, not null.
                this.GrinderInfos = new Dictionary<long, GrinderInformation>();
            }

            // 이전에 받아온 정보중에 new 마크를 유지해야하는게 있으면 적용시켜줌
            foreach(KeyValuePair<long, GrinderInformation> v in this.GrinderInfos)
            {
                if(oldNewGrinder.Contains(v.Key))
                {
                    // The flag is set on the newly parsed objects, because the old ones were
                    // discarded with the previous dictionary.
                    v.Value.bNewItem = true;
                }
            }
        }
        else
        {
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// On success with an updated item, that item replaces its cached copy and the grinder
    /// GrinderId is removed from GrinderInfos. Without an updated item, the grinder entry is kept.
    /// Gold is always set to the server's value on success.
    /// </summary>
    public override IEnumerator GrindingItem(long ItemId, long GrinderId)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "grinder/grinder");
        req.AddField("item_id", ItemId.ToString());
        req.AddField("grinder_id", GrinderId.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        GrinderItemResult result = GetResultData<GrinderItemResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }
		
		if(result.r)
        {
            if(result.updateItem != null)
            {
                this.newItemInfo[result.updateItem.id] = result.updateItem;
                
                // 단련했으면 단련 대상정보는 무조건 삭제해줌
                if (this.GrinderInfos.ContainsKey(GrinderId))
                {
                    this.GrinderInfos.Remove(GrinderId);
                }
            }

            // This is the server's total, not a local deduction.
            this.userinfo.gold = result.gold;
        }
		else
		{
			Debug.LogError(result.e);
		}
    }

    /// <summary>
    /// Resets grinding on item ItemId. An updated item replaces its cached copy, and soulcoin is
    /// assigned only when the reply includes it. Both fields are optional.
    /// </summary>
    public override IEnumerator ItemGrinderReset(long ItemId)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "grinder/reset");
        req.AddField("id", ItemId.ToString());

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        GrinderResetResult result = GetResultData<GrinderResetResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
            if(result.updateItem != null)
            {
                this.newItemInfo[result.updateItem.id] = result.updateItem;
            }

            if(result.soulcoin != null)
            {
                // soulcoin is nullable, so .Value is read only after the null check.
                this.userinfo.soulcoin = result.soulcoin.Value;
            }
        }
        else
        {
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// Each id is sent as a repeated "ids[]" field. On success each id is removed from
    /// GrinderInfos, where Remove just returns false for an id that is not cached, and gold takes
    /// the server's value.
    /// </summary>
    public override IEnumerator SellGrinder(List<long> ids)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "grinder/sell");
        foreach(long id in ids)
        {
            req.AddField("ids[]", id.ToString());
        }

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        GrinderSellResult result = GetResultData<GrinderSellResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if(result.r)
        {
            foreach(long id in ids)
            {
                this.GrinderInfos.Remove(id);
            }

            this.userinfo.gold = result.gold;
        }
        else
        {
            Debug.LogError(result.e);
        }
    }
    #endregion


    #region WorldBoss
    /// <summary>
    /// On success the entry count from the reply is cached as MyWorldBossCost, and the full info is
    /// kept in worldbossInfo before the callback runs. On failure only the box and the log happen.
    /// </summary>
    public override IEnumerator GetWorldBossInfo(Action<bool, WorldBossInfo> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "worldBoss/getWorldBossInfo");

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        var result = GetResultData<WorldBossInfoResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            MyWorldBossCost = result.info.EnterCount;
            worldbossInfo = result.info;
            response(result.r, result.info);
        }
        else
        {
            MessageBox.ShowOk(result.e, _ => { });
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// Flattens the parties into indexed fields: leader_i and slot0_i through slot5_i. Two parties
    /// produce leader_0, slot0_0 … slot5_1, fourteen fields in all. On success each party is stored
    /// at its index under the party type derived from boss_id. An existing index is overwritten,
    /// and indices beyond enterParties.Length keep older entries.
    /// </summary>
    public override IEnumerator EnterWorldBoss(int boss_id, Party[] enterParties, Action<bool, string> onResponse)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "worldBoss/worldBossEnter");
        req.AddField("boss_id", boss_id);

        for (int i = 0; i < enterParties.Length; ++i)
        {
            Party party = enterParties[i];

            req.AddField("leader_" + i, party.leader);
            req.AddField("slot0_" + i, party.slot0.ToString());
            req.AddField("slot1_" + i, party.slot1.ToString());
            req.AddField("slot2_" + i, party.slot2.ToString());
            req.AddField("slot3_" + i, party.slot3.ToString());
            req.AddField("slot4_" + i, party.slot4.ToString());
            req.AddField("slot5_" + i, party.slot5.ToString());
        }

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
            // The party type is derived from boss_id so each boss keeps its own saved lineup.
            PARTY_TYPE type = UtilFunctions.GetWorldBossPartyType(boss_id);

            // The inner dictionary is created the first time this party type is stored.
            if (!partyInfo.ContainsKey(type))
                partyInfo.Add(type, new Dictionary<int, Party>());

            for (int i = 0; i < enterParties.Length; ++i)
            {
                Party party = enterParties[i];

                if (!partyInfo[type].ContainsKey(i))
                    partyInfo[type].Add(i, party);
                else
                    partyInfo[type][i] = party;
            }

            // The error text e is forwarded along with r, even on success.
            onResponse(result.r, result.e);
        }
        else
        {
            MessageBox.ShowOk(result.e, _ => { });
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// Score keys and values arrive as strings and are parsed to long. A reply with no info gives
    /// the callback a null table, and any non-numeric entry throws FormatException.
    /// </summary>
    public override IEnumerator GetWorldBossScore(int boss_id, Action<bool, Dictionary<long, long>> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "worldBoss/getWorldBossScore");
        req.AddField("boss_id", boss_id);

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        var result = GetResultData<WorldBossHighRankResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            Dictionary<long, long> scoreTable = null;
            if (result.info != null)
            {
                scoreTable = result.info.ToDictionary(e => long.Parse(e.Key), e => long.Parse(e.Value));
            }
            response(result.r, scoreTable);
        }
        else
        {
            MessageBox.ShowOk(result.e, _ => { });
            Debug.LogError(result.e);
        }
    }

    // 월드보스 던전 진행이 완료됐거나 포기한 경우 호출
    public override IEnumerator LeaveWorldBoss(DungeonLeaveReason reason, UserPlayData playData = null, int boss_id = 0)
    {
        // The play data is serialized with LitJson's JsonMapper; with no play data the field is
        // added as null. boss_id defaults to 0 when the caller omits it.
        NetworkForm req = new NetworkForm();
        req.AddField("act", "worldBoss/worldBossLeave");
        req.AddField("reason", reason.ToString());

        string json_data = playData == null ? null : JsonMapper.ToJson(playData);
        req.AddField("play_data", json_data);
        req.AddField("boss_id", boss_id);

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
            Debug.Log(result.r);
        }

        if (!result.r)
        {
            Debug.LogError(result.e);

            // The flag is true when e is not a known localization key, such as free text from the
            // server, and it is passed as ShowOk's last argument.
            bool bNoLocalization = !Localization.Exists(result.e);
            yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, bNoLocalization);
        }
    }
    
    
    /// <summary>
    /// On success the callback gets rank, rank_percent as a double, and score, in that order. On
    /// failure only the box is shown and the error logged, with no callback.
    /// </summary>
    public override IEnumerator GetWorldBossReward(int boss_id, Action<bool, long, double, long> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "worldBoss/requestWorldBossReward");
        req.AddField("boss_id", boss_id);

        NetworkResponse res = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(req, res));

        var result = GetResultData<WorldBossRewardResult>(res);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            response(result.r, result.rank, result.rank_percent, result.score);            
        }
        else
        {
            MessageBox.ShowOk(result.e, _ => { });
            Debug.LogError(result.e);
        }
    }    
    #endregion
}
