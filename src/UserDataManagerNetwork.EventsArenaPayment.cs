/*
 * Client-side request coroutines for events, the arena, the hall of honor and in-app payments,
 * each talking to the game server through the shared request helpers. Each method builds a
 * NetworkForm whose "act" field names the server action, waits on ServerRequest, and parses the
 * reply with GetResultData into a result type whose r flag marks success and e carries the error
 * key. A null parse goes to NetworkFail, success updates cached state such as arenaInfomation or
 * userinfo and invokes the caller's callback, and failure logs e and often shows it in a message
 * box. GetArenaInfo must have filled arenaInfomation before RefreshArenaOpponents runs, and
 * PaymentReady's payload is later sent back by PaymentFinish, which applies the purchase through
 * ApplyResult.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class UserDataManagerNetwork : UserDataManager
{
    /// <summary>
    /// Claims the reward for one trigger of an event and hands back that event's updated progress.
    /// On success, result.event_data is indexed by the same eventID that was sent, so the reply is
    /// expected to contain that key. On failure the callback gets (false, null) before the error
    /// message box is shown, so the caller learns of the failure without waiting for the player to
    /// close the box.
    /// </summary>
    public override IEnumerator GetEventReward(string eventID, string triggerID, Action<bool, EventProgressData> callback)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "event/getEventReward");
        req.AddField("event_id", eventID);
        req.AddField("option", triggerID);

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        EventProgressResult result = GetResultData<EventProgressResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }
        if (result.r)
        {
            // New-icon state is updated from the fresh progress before the callback runs, so
            // anything the callback redraws already sees it.
            EventUtility.CheckProgressNewIcon(eventID, result.event_data[eventID]);
            if (callback != null)
            {
                callback(true, result.event_data[eventID]);
            }
        }
        else
        {

            if (callback != null)
            {
                callback(false, null);
            }

            Debug.LogError(result.e);

            // When the error string is not a localization key, the box is told to show it as raw
            // text.
            bool bNoLocalization = !Localization.Exists(result.e);

            yield return MessageBox.ShowOk(result.e, delegate (bool _) { }, null, 100000, bNoLocalization);
        }



    }


    /// <summary>
    /// Fetches the event resource set for the given version key. On success the callback receives
    /// the whole raw JSON reply, not the parsed object, so the caller parses it itself. When
    /// event_resource is missing it gets (false, empty string). When r is false nothing is logged
    /// or shown and the callback is not invoked.
    /// </summary>
    public override IEnumerator GetEventText(string fileKey,Action<bool, string> callback)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "event/getResource");
        req.AddField("event_version", fileKey);

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        EventTotalResult result = GetResultData<EventTotalResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            if(result.event_resource == null)
            {
                callback(false,string.Empty);
            }
            else
            {
                callback(true,res.jsonString);
            }
        }

    }



    /// <summary>
    /// Asks the server's "csv" action for the event localization data and passes the raw JSON reply
    /// to the callback, or an empty string with false when r is false.
    /// </summary>
    public override IEnumerator GetEventLocalizationURL(Action<bool, string> callback)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "csv");

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        DefaultResult result = GetResultData<DefaultResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            callback(true, res.jsonString);
        }
        else
        {
            callback(false, string.Empty);
        }

        // Waits one extra frame before the coroutine ends.
        yield return null;
    }

    #region for Arena Apis
    /// <summary>
    /// Reloads all party info from the server, then reports slot 0 of the arena defence party. If
    /// that party type or slot 0 is absent, response is never called, so the caller has to cope
    /// with getting no answer.
    /// </summary>
    public override IEnumerator GetArenaDefenceParty(Action<Party> response)
    {
        yield return StartCoroutine(GetPartyInfo());

        if (partyInfo.ContainsKey(PARTY_TYPE.ARENA_DEFENCE) && partyInfo[PARTY_TYPE.ARENA_DEFENCE].ContainsKey(0))
        {
            response(partyInfo[PARTY_TYPE.ARENA_DEFENCE][0]);
        }
    }

    /// <summary>
    /// Returns SetParty's enumerator directly instead of yielding it, so nothing is sent until the
    /// caller runs or starts the returned enumerator.
    /// </summary>
    public override IEnumerator SetArenaDefenceParty(Party defenceParty)
    {
        return SetParty(PARTY_TYPE.ARENA_DEFENCE, 0, defenceParty);
    }

    /// <summary>
    /// Loads the player's arena state into arenaInfomation. The callback receives the server's
    /// perfect_refresh flag and is invoked only when the request succeeds and info is non-null. On
    /// failure the error box can be suppressed with ignoreFailureMessage, and arenaInfomation is
    /// cleared either way, so other arena calls see no stale data.
    /// </summary>
    public override IEnumerator GetArenaInfo(Action<bool> response_perfectrefresh, bool ignoreFailureMessage = false)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getArenaInfo");

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        ArenaInfoResult result = GetResultData<ArenaInfoResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            arenaInfomation = result.info;
            if (arenaInfomation != null)
            {
                // Opponents are kept in ArenaOpponentInformation.CompareFunc order, and
                // RefreshArenaOpponents keeps the same order. Lists of zero or one entries are
                // left as they are.
                if (arenaInfomation.opponents.Count > 1)
                {
                    arenaInfomation.opponents.Sort(ArenaOpponentInformation.CompareFunc);
                }

                arenaInfomation.bHasReward = result.has_reward;

				// The server's auto-battle setting overwrites the global ARENA_AUTOMODE each time
				// arena info loads.
				CHGlobalSettings.Instance().ARENA_AUTOMODE = result.arenaAuto;

                response_perfectrefresh.Invoke(result.perfect_refresh);
            }
        }
        else
        {
            Debug.LogError(result.e);
            if (false == ignoreFailureMessage)
            {
                bool bNoLocalization = !Localization.Exists(result.e);

                yield return MessageBox.ShowOk(result.e, delegate (bool _) { }, null, 10000, bNoLocalization);
            }
            arenaInfomation = null;
        }
    }

    /// <summary>
    /// Fetches an opponent's party together with the heroes, items and runes needed to rebuild its
    /// characters, keyed by their id fields. ToDictionary throws if the reply repeats an id within
    /// heroes, items or runes. A missing rune list becomes an empty dictionary, but heroInfo and
    /// itemInfo are used without a null check.
    /// </summary>
    public override IEnumerator GetArenaOpponentPartyInfo(long target_nfguid, Action<Party, Dictionary<long, CharacterInformation>> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getArenaOpponentInfo");
        req.AddField("target", target_nfguid.ToString());

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        ArenaOpponentInforesult result = GetResultData<ArenaOpponentInforesult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            Dictionary<long, CharacterInformation> heros = result.heroInfo.ToDictionary(v => v.id, v => v);
            Dictionary<long, NewItemInformation> items = result.itemInfo.ToDictionary(v => v.id, v => v);
            Dictionary<long, RuneInformation> runes = result.runeInfo == null ? new Dictionary<long, RuneInformation>() : result.runeInfo.ToDictionary(v => v.id, v => v);
            // Every hero is given the same items and runes dictionaries, not a per-hero subset, so
            // each character looks up its own gear by id in the shared maps.
            foreach (KeyValuePair<long, CharacterInformation> hero in heros)
            {
                hero.Value.ITEMS = items;
                hero.Value.RUNES = runes;
            }

            response(result.partyInfo, heros);
        }
        else
        {
            Debug.LogError(result.e);
        }

    }

    /// <summary>
    /// Requests the stored replay for one arena battle, choosing the defence or attack log with
    /// battle_type, and passes the replay string to response on success only. On failure it only
    /// logs, so response is not invoked.
    /// </summary>
    public override IEnumerator GetArenaReplayData(bool bDefence, long battleId, Action<string> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getArenaBattleReplay");
        req.AddField("battle_type", (bDefence ? "DEFENCE" : "ATTACK"));
        req.AddField("battle_id", battleId.ToString());

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        ArenaReplayResult result = GetResultData<ArenaReplayResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            response.Invoke(result.replay);
        }
        else
        {
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// Starts an arena battle against target_nfguid. bRevenge is sent as the strings "TRUE"/"FALSE"
    /// and battleID names the earlier battle being avenged. On success the auto-mode setting and
    /// the player's arena cost are updated before response(true). On failure response(false) runs
    /// only after the error box closes.
    /// </summary>
    public override IEnumerator EnterArena(long target_nfguid, int stage, bool bRevenge, long battleID, Action<bool> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "arenaEnter");
        req.AddField("stage", stage);
        req.AddField("target", target_nfguid.ToString());
        req.AddField("revenge", (bRevenge ? "TRUE" : "FALSE"));
        req.AddField("battle_id", battleID.ToString());

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        EnterArenaResult result = GetResultData<EnterArenaResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            CHGlobalSettings.Instance().ARENA_AUTOMODE = result.arenaAuto;
            userinfo.arenaCost = result.arenaCost;

            response(true);
        }
        else
        {
           
            Debug.LogError(result.e);
            bool bNoLocalization = !Localization.Exists(result.e);
            yield return MessageBox.ShowOk(result.e, delegate (bool _) { }, null, 10000, bNoLocalization);
            response(false);
        }
    }

    /// <summary>
    /// Reports an arena battle's outcome and applies what the server grants. Play data, coins,
    /// cat_died (as lowercase "true"/"false") and zone figures are sent only when playData is
    /// given, while replay_data is always sent. Coins come from the loot_battle_coins field, not
    /// from playData.
    /// </summary>
    public override IEnumerator LeaveArena(int battle_result, Action<RewardInformation, ArenaResultInfomation> response, UserPlayData playData, string battleStatistics)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "arenaLeave");
        req.AddField("battle_result", battle_result);
        if (playData != null)
        {
            string json_data = JsonMapper.ToJson(playData);
            req.AddField("play_data", json_data);
            req.AddField("coins", loot_battle_coins);
            req.AddField("cat_died", (playData.cat_died ? "true" : "false"));
            req.AddField("clear_zone", playData.clear_zone);
            req.AddField("zone_count", playData.zone_count);
        }
        req.AddField("replay_data", battleStatistics);

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        ArenaLeaveResult result = GetResultData<ArenaLeaveResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            // A missing reward is replaced by an empty RewardInformation, so response and
            // GiveRewardToUser never see null.
            if (result.reward == null)
            {
                result.reward = new RewardInformation();
            }

            // response runs before the reward, the bonus honor and the UpdateInfo refresh are
            // applied, so values the callback reads from userinfo do not yet include this battle.
            // resultInfo is dereferenced without a null check.
            response(result.reward, result.resultInfo);
            GiveRewardToUser(result.reward);
            userinfo.honor += result.resultInfo.bonus_honor;
            yield return StartCoroutine(UserDataManager.Instance().UpdateInfo());
        }
        else
        {
            Debug.LogError(result.e);

            bool bNoLocalization = !Localization.Exists(result.e);

            yield return MessageBox.ShowOk(result.e, delegate (bool _) { }, null, 100000, bNoLocalization);
        }
    }

    /// <summary>
    /// Claims the pending arena reward. Unlike LeaveArena, the reward is applied to the user before
    /// response runs, and the previous-season arena info is passed along with it.
    /// </summary>
    public override IEnumerator GetArenaReward(Action<ArenaInfomation, RewardInformation> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getArenaReward");

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        ArenaRewardResult result = GetResultData<ArenaRewardResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            GiveRewardToUser(result.reward);
            response(result.prevArenaInfo, result.reward);
        }
        else
        {
            Debug.LogError(result.e);

            bool bNoLocalization = !Localization.Exists(result.e);

            yield return MessageBox.ShowOk(result.e, delegate (bool _) { }, null, 100000, bNoLocalization);
        }
    }

    /// <summary>
    /// Replaces the cached opponent list with a fresh one from the server. It writes into
    /// arenaInfomation without a null check, so GetArenaInfo must have succeeded first.
    /// </summary>
    public override IEnumerator RefreshArenaOpponents()
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "refreshArenaOpponents");

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        ArenaOpponentRefreshResult result = GetResultData<ArenaOpponentRefreshResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            arenaInfomation.opponents = result.opponents;
            if (arenaInfomation.opponents.Count > 1)
            {
                arenaInfomation.opponents.Sort(ArenaOpponentInformation.CompareFunc);
            }
        }
        else
        {
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// Fetches one page of the arena ranking. The list type is sent as its enum name, and on
    /// failure the error is only logged without calling response.
    /// </summary>
    public override IEnumerator GetArenaUserRank(ARENA_RANK_TYPE listType, int page, Action<List<ArenaOpponentInformation>> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getArenaRankList");
        req.AddField("type", listType.ToString());
        req.AddField("page", page);

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        ArenaRankListResult result = GetResultData<ArenaRankListResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            response(result.list);
        }
        else
        {
            Debug.LogError(result.e);
        }
    }

    /// <summary>
    /// Fetches the log of attacks on the player's defence party and passes the list to response on
    /// success only.
    /// </summary>
    public override IEnumerator GetArenaDefenceList(Action<List<ArenaOpponentInformation>> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getArenaDefenceLog");

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        ArenaDefenceLogResult result = GetResultData<ArenaDefenceLogResult>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            response(result.list);
        }
        else
        {
            Debug.LogError(result.e);
        }
    }

    #endregion

    #region for Hall of Honor


    /// <summary>
    /// Fetches one page of the hall of honor for the given mode. Page and limit are sent as decimal
    /// strings. A missing infos list reaches the callback as null together with totalPage. On
    /// failure the error is shown with an explicit "Text_OK" button label and is always treated as
    /// a localization key.
    /// </summary>
    public override IEnumerator GetHallOfHonor(UserDataManager.HALL_OF_HONOR_MODE mode, int page, int limit, Action<HallOfHonorInformation[], int> response)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "getHallOfHonor");
        req.AddField("mode", mode.ToString());
        req.AddField("page", page.ToString());
        req.AddField("limit", limit.ToString());

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        HallOfHonorResultInfo result = GetResultData<HallOfHonorResultInfo>(res);

        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }

        if (result.r)
        {
            response((result.infos != null ? result.infos.ToArray() : null), result.totalPage);
        }
        else
        {
            yield return MessageBox.ShowOk(result.e, delegate (bool b) { }, "Text_OK", 20000, false);
        }
    }


    #endregion

    #region Payment API

    /// <summary>
    /// Store code of the current build, sent to the server as billingPlatform when a purchase is
    /// prepared.
    /// </summary>
    private string BillingPlatformName
    {
        get
        {
            return AssetBundleManager.Instance().storeCd;
        }
    }

    /// <summary>
    /// Maps a product type to its store SKU with a fixed table that is rebuilt on every call.
    /// Mapped types become "ch_" plus the lowercase enum name, e.g. PACKAGE_STARTER gives
    /// "ch_package_starter", or a fixed string such as "ch_monthly2" for MONTHLY_2. Any other type
    /// falls back to its lowercase enum name, e.g. a type named CASH_1 would give "cash_1".
    /// </summary>
    protected string ConvertSKU_Old(CProductData.PRODUCT_TYPE type)
    {
        Dictionary<CProductData.PRODUCT_TYPE, string> RedirectTable = new Dictionary<CProductData.PRODUCT_TYPE, string>()
        {
            {CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1, "ch_" + CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2, "ch_" + CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3, "ch_" + CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL4, "ch_" + CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL4.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.PACKAGE_STARTER, "ch_" + CProductData.PRODUCT_TYPE.PACKAGE_STARTER.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1, "ch_" + CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT2, "ch_" + CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT2.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.EVENT_PACKAGE, "ch_" + CProductData.PRODUCT_TYPE.EVENT_PACKAGE.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.MONTHLY_2, "ch_monthly2" },
            {CProductData.PRODUCT_TYPE.PACKAGE_GROWTH4, "ch_" + CProductData.PRODUCT_TYPE.PACKAGE_GROWTH4.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.BLACKSKILLMON_PACKAGE, "ch_" + CProductData.PRODUCT_TYPE.BLACKSKILLMON_PACKAGE.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.RAINBOW_PACKAGE, "ch_" + CProductData.PRODUCT_TYPE.RAINBOW_PACKAGE.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.PROMOTION_PACKAGE, "ch_" + CProductData.PRODUCT_TYPE.PROMOTION_PACKAGE.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.GOLD_PACKAGE, "ch_" + CProductData.PRODUCT_TYPE.GOLD_PACKAGE.ToString().ToLower() },
            {CProductData.PRODUCT_TYPE.SEASON3_PACKAGE, "ch_" + CProductData.PRODUCT_TYPE.SEASON3_PACKAGE.ToString().ToLower() },
			{CProductData.PRODUCT_TYPE.CH_ATTENDANCE_PACKAGE_1, "ch_attendance_package_01" },
			{CProductData.PRODUCT_TYPE.PACKAGE_4, "ch_package_4" },
            {CProductData.PRODUCT_TYPE.CH_GRINDER_PACKAGE, "ch_grinder_package" },
            {CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE_6, "ch_costume_package" },
            {CProductData.PRODUCT_TYPE.CH_PACKAGE_HERO5_1, "ch_package_character_7" },
            {CProductData.PRODUCT_TYPE.CH_PACKAGE_HERO5_2, "ch_package_character_8" },
        };

        if (RedirectTable.ContainsKey(type))
        {
			return RedirectTable[type];
        }

        return type.ToString().ToLower();
    }

    /// <summary>
    /// Takes the SKU from the shop product table instead: the storeKey_Google of the first row
    /// whose product type matches. An empty lookup is reported through Debug.LogException.
    /// </summary>
    protected string ConvertSKU_Data(CProductData.PRODUCT_TYPE type)
    {

        CProductData[] tables = GameDataTable.Instance().FindProductByProductType(type);

        if(tables.Length == 0)
        {
            Debug.LogException(new Exception(string.Format("No found PRODUCT_TYPE[{0}]",type)));
        }

        CProductData tableData = tables[0];
        string sku = tableData.storeKey_Google;

        return sku;
    }

    /// <summary>
    /// useShopProductDataForInAppBilling decides whether SKUs come from the game data table or from
    /// the fixed table.
    /// </summary>
    protected string ConvertSKU(CProductData.PRODUCT_TYPE type)
    {
        if(useShopProductDataForInAppBilling)
        {
            return ConvertSKU_Data(type);
        }

        return ConvertSKU_Old(type);
        
    }

    /// <summary>
    /// First step of a purchase: tells the server which product and billing platform are being
    /// bought and receives a payload, which is later sent back by PaymentFinish. Unlike the other
    /// requests, a null parse does not go to NetworkFail. It shows "NetworkUnknown" in a box, just
    /// like a server error, and onPayload receives null in both cases.
    /// </summary>
    public IEnumerator PaymentReady(CProductData.PRODUCT_TYPE type, Action<string> onPayload)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "paymentReady");
        req.AddField("type", type.ToString());
        req.AddField("billingPlatform", BillingPlatformName);
        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        PaymentReadyResult result = GetResultData<PaymentReadyResult>(res);

        if (result == null || !result.r)
        {
            yield return MessageBox.ShowOk(result != null ? result.e : "NetworkUnknown", delegate (bool b) { }, "Text_OK", 10 * 1000);
            onPayload(null);
            yield break;
        }

        onPayload(result.payload);
    }


    /// <summary>
    /// Last step of a purchase: sends the payload from PaymentReady with the store's signature and
    /// receipt, plus OS and client version, so the server can check and grant the purchase. On
    /// success ApplyResult copies the new balances, and onFinished(true) runs after that.
    /// </summary>
    public IEnumerator PaymentFinish(string payload, string signature, string receipt, Action<bool> onFinished)
    {
        NetworkForm req = new NetworkForm();
        req.AddField("act", "paymentFinish");
        req.AddField("payload", payload);
        req.AddField("signature", signature);
        req.AddField("receipt", receipt);
        req.AddField("os", osString);
        req.AddField("clientVersion", GameVersion.MakeString());

        // For the "onestore" store, a call with neither signature nor receipt is sent as a
        // restore, together with the platform's dev-mode flag.
        if (AssetBundleManager.Instance().serverInfo.storeCd == "onestore")
        {
            if (String.IsNullOrEmpty(signature) && String.IsNullOrEmpty(receipt))
            {
                req.AddField("restore", "true");
                req.AddField("dev", OnestorePlatform.Instance().DEV_MODE ? "true" : "false");
            }
        }

        NetworkResponse res = new NetworkResponse();

        yield return StartCoroutine(ServerRequest(req, res, string.Empty));

        BuyResourceResult result = GetResultData<BuyResourceResult>(res);

        if (result == null || !result.r)
        {
            yield return MessageBox.ShowOk(result != null ? result.e : "NetworkUnknown", delegate (bool b) { }, "Text_OK", 10 * 1000);
            onFinished(false);
            yield break;
        }

        // Passing PRODUCT_TYPE.NONE leaves the type switch in ApplyResult on its default branch,
        // so only the shared balance, reward and daily-bonus updates below it apply.
        ApplyResult(result, CProductData.PRODUCT_TYPE.NONE, string.Empty);
        onFinished(true);
    }

    /// <summary>
    /// Copies a purchase result into the cached user state. The switch first sets the fields tied
    /// to the product type. Currency fields and rewards are then overwritten from the result for
    /// every type, so gold and honor end up equal to the result's values even when the switch
    /// already set them.
    /// </summary>
    void ApplyResult(BuyResourceResult result, CProductData.PRODUCT_TYPE type, string optional)
	{
		switch (type)
		{
		case CProductData.PRODUCT_TYPE.ARENA_MAX:
			userinfo.arenaCost = result.arenaCost;
			break;
		case CProductData.PRODUCT_TYPE.ADVENT_MAX:
			userinfo.adventCost = result.adventCost;
			break;
        case CProductData.PRODUCT_TYPE.KEY_100:
        case CProductData.PRODUCT_TYPE.KEY_FRIEND_10:
        case CProductData.PRODUCT_TYPE.KEY_FRIEND_50:
        case CProductData.PRODUCT_TYPE.KEY_HONOR_10:
        case CProductData.PRODUCT_TYPE.KEY_HONOR_100:
            userinfo.dungeonCost = result.dungeonCost;
			break;
		case CProductData.PRODUCT_TYPE.GOLD_70000:
		case CProductData.PRODUCT_TYPE.GOLD_150000:
		case CProductData.PRODUCT_TYPE.GOLD_505000:
		case CProductData.PRODUCT_TYPE.GOLD_1020000:
			userinfo.gold = result.gold;
			break;
        case CProductData.PRODUCT_TYPE.RARE_SCROLL_1:
        case CProductData.PRODUCT_TYPE.RARE_SCROLL_10:
        case CProductData.PRODUCT_TYPE.RARE_SCROLL_HONOR_1:
            userSummonResourceInformation.rare_scroll = result.resourceInfo.rare_scroll;
            break;
		case CProductData.PRODUCT_TYPE.EXPX2_1440:
		case CProductData.PRODUCT_TYPE.EXPX2_4320:
		case CProductData.PRODUCT_TYPE.EXPX2_10080:
			userinfo.exp_bonus_expire = result.Reward.EXP2X;
			break;
		case CProductData.PRODUCT_TYPE.CASH_1:
		case CProductData.PRODUCT_TYPE.CASH_2:
		case CProductData.PRODUCT_TYPE.CASH_3:
		case CProductData.PRODUCT_TYPE.CASH_4:
		case CProductData.PRODUCT_TYPE.CASH_5:
		case CProductData.PRODUCT_TYPE.CASH_6:
			break;
		case CProductData.PRODUCT_TYPE.PACKAGE_1:
		case CProductData.PRODUCT_TYPE.PACKAGE_2:
		case CProductData.PRODUCT_TYPE.PACKAGE_3:
		case CProductData.PRODUCT_TYPE.PACKAGE_4:
		case CProductData.PRODUCT_TYPE.PACKAGE_GROWTH:
			break;
		case CProductData.PRODUCT_TYPE.MONTHLY:
        case CProductData.PRODUCT_TYPE.MONTHLY_2:
        case CProductData.PRODUCT_TYPE.MONTHLYKEY:
            if (result.daily_bonus_info != null)
            {
                dailyBonusInformation[result.daily_bonus_info.product_type] = result.daily_bonus_info;
            }
            break;
        case CProductData.PRODUCT_TYPE.MAXMON_1:
        case CProductData.PRODUCT_TYPE.MAXMON_2:
        case CProductData.PRODUCT_TYPE.MAXMON_3:
        case CProductData.PRODUCT_TYPE.MAXMON_4:
        case CProductData.PRODUCT_TYPE.MAXMON_5:
        case CProductData.PRODUCT_TYPE.SKILLMON_1:
        case CProductData.PRODUCT_TYPE.SOULHERO:
            break;
        case CProductData.PRODUCT_TYPE.SKILLMON_HONOR_1:
            userinfo.honor = result.honor;
            break;
        case CProductData.PRODUCT_TYPE.SOULDUNGEONCOST_1:
            userinfo.soulDungeonCost = result.soulDungeonCost;
            break;
        case CProductData.PRODUCT_TYPE.GUERRILLACOST_1:
            userinfo.guerillaCost = result.guerrillaCost;
            break;
        // optional must hold the costume number as a decimal string here, since int.Parse throws
        // on empty or non-numeric text. The new costume entry carries only that number.
        case CProductData.PRODUCT_TYPE.COSTUME:
            int cnum = int.Parse(optional);
            CostumeInformation ci = new CostumeInformation();
            ci.cnum = cnum;
            costumeInfos.Add(ci);
            break;
        case CProductData.PRODUCT_TYPE.LEVEL_40:
            userinfo.level = result.level;
            userinfo.exp = result.exp;
            break;
		case CProductData.PRODUCT_TYPE.SOULSTONE_BLACKSKILLMON:
		case CProductData.PRODUCT_TYPE.SOULSTONE_SKILLMON:
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_1:
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_2:
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_3:
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_4:
            case CProductData.PRODUCT_TYPE.SOULSTONE_SCROLL_5:
			userSummonResourceInformation.soul_stones = result.resourceInfo.soul_stones;
			break;
        case CProductData.PRODUCT_TYPE.GUILD_SKILLMON_1:
        case CProductData.PRODUCT_TYPE.GUILD_FIRE_GHOSTNASSER:
        case CProductData.PRODUCT_TYPE.GUILD_WATER_GHOSTNASSER:
        case CProductData.PRODUCT_TYPE.GUILD_FOREST_GHOSTNASSER:
        case CProductData.PRODUCT_TYPE.GUILD_DARK_GHOSTNASSER:
        case CProductData.PRODUCT_TYPE.GUILD_LIGHT_GHOSTNASSER:
        case CProductData.PRODUCT_TYPE.GUILD_BRONZE_BOX:
        case CProductData.PRODUCT_TYPE.GUILD_SILVER_BOX:
        case CProductData.PRODUCT_TYPE.GUILD_HERO_SCOLL:
        case CProductData.PRODUCT_TYPE.GUILD_ITEM00:
        case CProductData.PRODUCT_TYPE.GUILD_HERO_DORNA:
            userinfo.guildPoint = result.guildPoint;
            break;
        default:
			break;
		}

		// These balances are replaced for every product type, so the server's totals always win
		// over local values.
		userinfo.gold = result.gold;
		userinfo.cash = result.cash;
        userinfo.soulcoin = result.soulcoin;
        userinfo.honor = result.honor;
		userinfo.friendshipScore = result.friendshipScore;
		userinfo.goldenticket = result.goldenticket;
        if (result.Reward != null)
        {
            // Reward.EXP2X replaces the EXP bonus expiry whenever Reward is present, and each
            // rewarded hero is added to charInfo under its id.
            userinfo.exp_bonus_expire = result.Reward.EXP2X;
            if (result.Reward.HERO != null)
            {
                foreach (CharacterInformation ch in result.Reward.HERO)
                {
                    charInfo.Add(ch.id, ch);
                }
            }
        }
        // Stores the daily bonus under its product_type, replacing any earlier entry of the same
        // type.
        if (result.daily_bonus_info != null)
        {
            dailyBonusInformation[result.daily_bonus_info.product_type] = result.daily_bonus_info;
        }
	}

    #endregion


}
