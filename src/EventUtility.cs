/*
 * Turns event table data into parsed stage conditions, localized display text and UI actions for
 * events. ParseStageClear expands a stage-clear condition string into StageParseData combinations,
 * and GetEventTypeString renders a trigger's StageParseData or other event types into text by tail
 * tag through Localization keys. EventOpen, MoveToShortcut and their helpers read the
 * UserDataManager and GameDataTable singletons and the static WorldMapScript.currentMenu to open a
 * web view or an event screen, or to move to the lobby. Completion notices live in
 * UserDataManager.completedEventInfos: EventOpen removes the ones of the opened kind, and
 * CheckDisplayEventCompleteUI pops one at a time into a popup. The static scratch lists and
 * StringBuilder below are shared by every call of ParseStageClear and GetEventTypeString.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;

public static class EventUtility
{
    public static char[] OR_TOKEN = new char[] { '|' };
    public static char[] COLON_TOKEN = new char[] { ':' };
    public static char[] COMMA_TOKEN = new char[] { ',' };
    public static char[] SLASH_TOKEN = new char[] { '/' };
    /// <summary>
    /// Matches EASY, HARD or HELL anywhere in a token, so a field such as "EASYHARD" yields two
    /// difficulties and doubles the combinations ParseStageClear emits.
    /// </summary>
    public static Regex RegexDifficulty = new Regex("(EASY|HARD|HELL)");
    /// <summary>
    /// Matches one or more digits followed by '+', e.g. "3+"; ParseStageClear keeps such act or
    /// stage tokens apart, strips the '+' and sets ActPlus or StagePlus on the entries built from
    /// them.
    /// </summary>
    public static Regex RegexNumPlus = new Regex("\\d+[+]");

    /// <summary>
    /// Scratch lists for ParseStageClear. They are cleared at the start of each '|' alternative, so
    /// after a call they still hold the values of the last alternative only.
    /// </summary>
    private static List<string> difficulties = new List<string>();
    private static List<string> world_types = new List<string>();
    private static List<string> acts = new List<string>();
    private static List<string> act_overs = new List<string>();
    private static List<string> stages = new List<string>();
    private static List<string> stage_overs = new List<string>();
    /// <summary>
    /// Shared buffer for STAGE_CLEAR summary text; GetEventTypeString empties it before use and
    /// returns a new string from ToString.
    /// </summary>
    private static StringBuilder stringBuilder = new StringBuilder();

    // 최근에 진행 보상을 획득하고 인터넷 페이지가 호출된 이벤트 ID
    public static string LatestOpenEventID = string.Empty;

    /// <summary>
    /// Expands a condition of the form "difficulty:world:acts:stages" into every combination of its
    /// values. Alternatives are joined by '|' and each one is parsed on its own. Lists inside a
    /// field are separated by '/'.
    /// </summary>
    public static void ParseStageClear(string condition, ref List<StageParseData> result)
    {
        // The caller's list is reused: earlier contents are dropped, and the entries of each
        // alternative are then appended in order.
        result.Clear();

        List<string> clear_stage_list = new List<string>(condition.Split(OR_TOKEN));
        for (int nSplit = 0; nSplit < clear_stage_list.Count; ++nSplit)
        {
            string single_condition = clear_stage_list[nSplit];

            difficulties.Clear();
            world_types.Clear();
            acts.Clear();
            act_overs.Clear();
            stages.Clear();
            stage_overs.Clear();

            // Colon fields are taken front to back. When the first field has no difficulty it is
            // reused as the world field, so every later field moves one place left: "DUNGEON:3"
            // gives world DUNGEON, act 3 and no stage.
            Queue<string> token = new Queue<string>(single_condition.Split(COLON_TOKEN));

            string first = token.Count > 0 ? token.Dequeue() : string.Empty;
            MatchCollection matches = EventUtility.RegexDifficulty.Matches(first);
            string second = string.Empty;

            if (matches.Count > 0)
            {
                for (int i = 0; i < matches.Count; i++)
                {
                    difficulties.Add(matches[i].Value);
                }
                // A difficulty was found, so the next field is read as the world field.
                second = token.Count > 0 ? token.Dequeue() : string.Empty;
            }
            else
            {
                // An empty difficulty keeps the outermost combination loop running once, so
                // conditions without a difficulty still produce entries.
                difficulties.Add(string.Empty);
                second = first;
            }

            // Each '/' part of the world field becomes its own world type, and each one multiplies
            // the number of entries.
            List<string> world_tokens = new List<string>(second.Replace('|', '/').Split(SLASH_TOKEN));
            if (world_tokens.Count > 0)
            {
                for (int i = 0; i < world_tokens.Count; i++)
                {
                    world_types.Add(world_tokens[i]);
                }
            }
            else
            {
                world_types.Add(string.Empty);
            }


            string third = token.Count > 0 ? token.Dequeue() : string.Empty;
            if (!string.IsNullOrEmpty(third))
            {
                // Each act token goes to act_overs when it contains digits followed by '+' (only
                // the matched text is kept), or to acts unchanged.
                List<string> act_tokens = new List<string>(third.Split(SLASH_TOKEN));
                for (int i = 0; i < act_tokens.Count; i++)
                {
                    string act_token = act_tokens[i];

                    MatchCollection numplus_matches = EventUtility.RegexNumPlus.Matches(act_token);
                    if (numplus_matches.Count > 0)
                    {
                        for (int m = 0; m < numplus_matches.Count; m++)
                        {
                            act_overs.Add(numplus_matches[m].Value);
                        }
                    }
                    else
                    {
                        acts.Add(act_token);
                    }
                }
            }
            // With no acts of either kind, one empty act keeps the cross product from producing
            // nothing. When only plus acts exist, no placeholder is added and the plain-act loops
            // run zero times.
            if (acts.Count == 0 && act_overs.Count == 0)
            {
                acts.Add(string.Empty);
            }


            string forth = token.Count > 0 ? token.Dequeue() : string.Empty;
            if (!string.IsNullOrEmpty(forth))
            {
                // The stage field is split the same way as the act field, into plain stages and
                // plus stages.
                List<string> stage_tokens = new List<string>(forth.Split(SLASH_TOKEN));
                for (int i = 0; i < stage_tokens.Count; i++)
                {
                    string stage_token = stage_tokens[i];

                    MatchCollection numplus_matches = EventUtility.RegexNumPlus.Matches(stage_token);
                    if (numplus_matches.Count > 0)
                    {
                        for (int m = 0; m < numplus_matches.Count; m++)
                        {
                            stage_overs.Add(numplus_matches[m].Value);
                        }
                    }
                    else
                    {
                        stages.Add(stage_token);
                    }
                }
            }
            // Same placeholder rule as for acts: one empty stage only when neither stage list has
            // entries.
            if (stages.Count == 0 && stage_overs.Count == 0)
            {
                stages.Add(string.Empty);
            }

            // 조합된 데이터를 리스트에 옮김.
            for (int k = 0; k < difficulties.Count; k++)
            {
                // Builds difficulties × world types × (plain acts, then plus acts) × (plain
                // stages, then plus stages). For "EASY:DUNGEON:1/2+:3+": acts [1], act_overs [2+],
                // stages empty, stage_overs [3+]. That gives two entries: act 1 with stage 3 and
                // StagePlus, then act 2 with ActPlus and stage 3 with StagePlus.
                for (int w = 0; w < world_types.Count; w++)
                {
                    for (int i = 0; i < acts.Count; i++)
                    {
                        for (int j = 0; j < stages.Count; j++)
                        {
                            StageParseData param = new StageParseData();
                            param.Difficulty = difficulties[k];
                            param.WorldType = world_types[w];
                            param.Act = acts[i];
                            param.Stage = stages[j];
                            param.ActPlus = false;
                            param.StagePlus = false;
                            result.Add(param);
                        }
                        for (int j = 0; j < stage_overs.Count; j++)
                        {
                            StageParseData param = new StageParseData();
                            param.Difficulty = difficulties[k];
                            param.WorldType = world_types[w];
                            param.Act = acts[i];
                            // The '+' is stripped so Stage holds only the number; StagePlus
                            // carries the marker.
                            param.Stage = (stage_overs[j].Contains("+")) ? stage_overs[j].Replace("+", string.Empty) : stage_overs[j];
                            param.ActPlus = false;
                            param.StagePlus = true;
                            result.Add(param);
                        }
                    }

                    // Plus acts pair with the same stage lists. Act is stored without '+' and
                    // ActPlus is set.
                    for (int i = 0; i < act_overs.Count; i++)
                    {
                        for (int j = 0; j < stages.Count; j++)
                        {
                            StageParseData param = new StageParseData();
                            param.Difficulty = difficulties[k];
                            param.WorldType = world_types[w];
                            param.Act = (act_overs[i].Contains("+")) ? act_overs[i].Replace("+", string.Empty) : act_overs[i];
                            param.ActPlus = true;
                            param.StagePlus = false;
                            param.Stage = stages[j];
                            result.Add(param);
                        }
                        for (int j = 0; j < stage_overs.Count; j++)
                        {
                            StageParseData param = new StageParseData();
                            param.Difficulty = difficulties[k];
                            param.WorldType = world_types[w];
                            param.Act = (act_overs[i].Contains("+")) ? act_overs[i].Replace("+", string.Empty) : act_overs[i];
                            param.ActPlus = true;
                            param.StagePlus = true;
                            param.Stage = (stage_overs[j].Contains("+")) ? stage_overs[j].Replace("+", string.Empty) : stage_overs[j];
                            result.Add(param);
                        }
                    }
                }
            }
        }
    }

    public static string GetEventKindName(EVENT_KIND eventKind)
    {
        // The key is "Text_EVENT_EVENTNAME_" followed by the enum name, so each EVENT_KIND needs
        // its own localization entry; GetEventKindRule does the same with a Rule prefix.
        return Localization.Get(string.Format("Text_EVENT_EVENTNAME_{0}", eventKind));
    }

    public static string GetEventKindRule(EVENT_KIND eventKind)
    {
        return Localization.Get(string.Format("Text_EVENT_Rule_{0}", eventKind));
    }

    public static string GetRewardText(EventRewardData erd)
    {
        // RewardValue2 is the amount substituted into {0} of the localized RewardText. An empty
        // value gives 0, and a non-numeric value makes int.Parse throw.
        int reward_amount = 0;
        if (!string.IsNullOrEmpty(erd.RewardValue2))
        {
            reward_amount = int.Parse(erd.RewardValue2);
        }
        string line = Localization.Get(erd.RewardText);
        return string.Format(line, reward_amount);
    }

    /// <summary>
    /// Maps exact act lists to a chapter label: "1/2/3/4/5" gives "1" plus the localized chapter
    /// word, "6/7/8" gives "2", "9/10/11" gives "3", "12/13/14" gives "4". Any other string,
    /// including the same acts in another order, sets resultChapter to empty and returns false.
    /// </summary>
    public static bool ActToChapterText(string combinedAct, ref string resultChapter)
    {
        switch (combinedAct)
        {
            case "1/2/3/4/5":
                resultChapter = string.Format("1{0}", Localization.Get("Text_EVENT_Option_CHAPTER"));
                return true;
            case "6/7/8":
                resultChapter = string.Format("2{0}", Localization.Get("Text_EVENT_Option_CHAPTER"));
                return true;
            case "9/10/11":
                resultChapter = string.Format("3{0}", Localization.Get("Text_EVENT_Option_CHAPTER"));
                return true;
            case "12/13/14":
                resultChapter = string.Format("4{0}", Localization.Get("Text_EVENT_Option_CHAPTER"));
                return true;
        }
        resultChapter = string.Empty;
        return false;
    }

    /// <summary>
    /// Builds display text for a trigger, chosen by its EventType and by tailTag. STAGE_CLEAR text
    /// is assembled from StageParseData parts or looked up by world and difficulty. EVENT_CLEAR and
    /// EVENT_REWARD use a four-part key. Other types fill a localized template with Goal.
    /// </summary>
    public static string GetEventTypeString(EventTriggerData etd, string tailTag, string combineChar = " ")
    {
        if (etd.EventType == EVENT_TYPE.STAGE_CLEAR)
        {
            // The builder is shared, so it is emptied before each summary is built.
            if (stringBuilder.Length > 0)
            {
                stringBuilder = stringBuilder.Remove(0, stringBuilder.Length);
            }

            StageParseData spd = etd.CombinedStageParseData;

            bool valid_difficulty = !string.IsNullOrEmpty(spd.Difficulty);
            bool valid_worldType = !string.IsNullOrEmpty(spd.WorldType);
            bool valid_act = !string.IsNullOrEmpty(spd.Act);
            bool valid_stage = !string.IsNullOrEmpty(spd.Stage);
            bool isStagePlus = spd.StagePlus;

            // act_name starts as the raw act. For dungeon triggers it becomes the chapter label
            // when the act list matches one.
            string act_name = spd.Act;
            // 챕터로 표시할 이벤트를 체크
            if (spd.WorldType == WORLD_TYPE.DUNGEON.ToString())
            {
                bool isChpater = EventUtility.ActToChapterText(spd.Act, ref act_name);
                // ActToChapterText writes an empty string on failure, so the raw act is restored
                // here.
                if (isChpater == false)
                {
                    act_name = spd.Act;
                }
            }

            // Separator after the difficulty, world and plus parts. OVERVIEW passes "\n", which
            // puts those parts on separate lines; the act/stage, goal and clear parts always end
            // with a space.
            string format = "{0}" + combineChar;
            // 구체적인 스트링 제공 (일반적으로 상세 설명 용도)
            if (tailTag.CompareTo("SUMMARY") == 0 || tailTag.CompareTo("OVERVIEW") == 0 || tailTag.CompareTo("KEYTYPE") == 0)
            {
                if (valid_difficulty)
                {
                    stringBuilder.AppendFormat(format, Localization.Get(string.Format("Text_EVENT_Option_{0}", spd.Difficulty)));
                }
                if (valid_worldType)
                {
                    stringBuilder.AppendFormat(format, Localization.Get(string.Format("Text_EVENT_Option_{0}", spd.WorldType)));
                }
                // Act와 Stage가 모두 있으면,
                if (valid_act && valid_stage)
                {
                    // Example: dungeon act "6/7/8" with stage "3" appends "2<chapter>-3<floor> ".
                    stringBuilder.AppendFormat("{0}-{1}{2} ", act_name, spd.Stage, Localization.Get("Text_EVENT_Option_FLOOR"));
                }
                // Act만 있으면
                else if (valid_act)
                {
                    stringBuilder.AppendFormat("{0} ", act_name);
                }
                // Stage만 있으면
                else if (valid_stage)
                {
                    stringBuilder.AppendFormat("{0}{1} ", spd.Stage, Localization.Get("Text_EVENT_Option_FLOOR"));
                }

                if (isStagePlus)
                {
                    stringBuilder.AppendFormat(format, Localization.Get("Text_EVENT_Option_PLUS"));
                }
                // Goal and the clear word are appended for every summary tag, even when no
                // difficulty, world, act or stage was valid.
                stringBuilder.AppendFormat("{0}{1} ", etd.Goal, Localization.Get("Text_EVENT_Option_GOAL"));

                stringBuilder.AppendFormat("{0} ", Localization.Get("Text_EVENT_Option_CLEAR"));

                return stringBuilder.ToString();
            }
            // 간략하게.
            else if (tailTag.CompareTo("NAME") == 0)
            {
                // NAME and CONTENT read a ready-made string keyed by world type and, when present,
                // difficulty, e.g. "Text_EVENT_Option_DUNGEON_HARD_NAME".
                if (valid_difficulty)
                {
                    return Localization.Get(string.Format("Text_EVENT_Option_{0}_{1}_NAME", spd.WorldType, spd.Difficulty));
                }
                else
                {
                    return Localization.Get(string.Format("Text_EVENT_Option_{0}_NAME", spd.WorldType));
                }
            }
            // 매우 간략하게.
            else if (tailTag.CompareTo("CONTENT") == 0)
            {
                if (valid_difficulty)
                {
                    return Localization.Get(string.Format("Text_EVENT_Option_{0}_{1}_CONTENT", spd.WorldType, spd.Difficulty));
                }
                else
                {
                    return Localization.Get(string.Format("Text_EVENT_Option_{0}_CONTENT", spd.WorldType));
                }
            }
            // 그 외에 대해서는 실패.
            else
            {
                // For stage-clear triggers, any tag other than the five handled returns an empty
                // string.
                return string.Empty;
            }
        }
        else if (etd.EventType == EVENT_TYPE.EVENT_CLEAR || etd.EventType == EVENT_TYPE.EVENT_REWARD)
        {
            // The trigger's EventID selects the event info. Its EventType, the trigger's
            // EventType, TriggerID and the tag form the key; an unknown event gives an empty
            // string.
            EventInfoData eid = GameDataTable.Instance().GetEventInfoData(etd.EventID);
            if (eid != null)
            {
                return Localization.Get(string.Format("Text_EVENT_EventType_{0}_{1}_{2}_{3}", eid.EventType, etd.EventType, etd.TriggerID, tailTag));
            }
            else
            {
                return string.Empty;
            }
        }
        else
        {
            // The localized template is formatted with Goal (plus Opt1 for HERO_LEVELUP), and the
            // formatted text is then passed through Localization.Get again.
            string line = Localization.Get(string.Format("Text_EVENT_EventType_{0}_{1}", etd.EventType, tailTag));
            if (etd.EventType == EVENT_TYPE.HERO_LEVELUP)
            {
                return Localization.Get(string.Format(line, etd.Goal, etd.Opt1));
            }
            else
            {
                // 해당 부분에 대해서는 무조건 Goal이 INT형이라고 가정함.
                return Localization.Get(string.Format(line, etd.Goal));
            }
        }
    }

    public static string GetEventTypeStringName(EventTriggerData etd)
    {
        // These wrappers fix tailTag and separator; only OVERVIEW uses a newline separator.
        return GetEventTypeString(etd, "NAME", " ");
    }
    public static string GetEventTypeStringContent(EventTriggerData etd)
    {
        return GetEventTypeString(etd, "CONTENT", " ");
    }
    public static string GetEventTypeStringSummary(EventTriggerData etd)
    {
        return GetEventTypeString(etd, "SUMMARY", " ");
    }
    public static string GetEventTypeStringOverView(EventTriggerData etd)
    {
        return GetEventTypeString(etd, "OVERVIEW", "\n");
    }

    public static string GetEventTypeStringKeyType(EventTriggerData etd)
    {
        return GetEventTypeString(etd, "KEYTYPE", " ");
    }

    /// <summary>
    /// Extension that fills a RewardSlot from a reward table row. A null row returns before the
    /// slot is touched.
    /// </summary>
    public static void Initialize(this RewardSlot slot, EventRewardData tableData, UILabel descriptionLabel = null, bool forcedShowAmount = true)
    {
        if (tableData == null)
        {
            return;
        }

        slot.Initialize(tableData.RewardType, tableData.RewardValue0, tableData.RewardValue1, tableData.RewardValue2);
        // CommonInitialize is called only when forcedShowAmount is true, and then always with
        // true.
        if (forcedShowAmount)
        {
            slot.CommonInitialize(forcedShowAmount, false);
        }

        // A custom icon replaces the slot's icon texture and hides the star container.
        if (string.IsNullOrEmpty(tableData.RewardIcon) == false)
        {
            LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
            slot.rewardIcon.mainTexture = loader.GetIcon(tableData.RewardIcon);
            slot.StarContainer.SetActive(false);
        }

        // UnityEngine.Object's bool conversion skips both a null label and a destroyed one.
        if (descriptionLabel)
        {
            descriptionLabel.text = GetRewardText(tableData);
        }
    }

    #region 전면 이벤트 오픈하기

    /// <summary>
    /// 전면에 출력되는 이벤트를 가져옴
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public static bool ActivateFrontEventOpen(int idx = 0)
    {
        // Opens the event at position idx of activateEventInfos as a non-ingame open. A negative
        // or out-of-range index returns false without opening anything.
        UserDataManager udm = UserDataManager.Instance();

        if (idx >= 0 && udm.activateEventInfos.Count > idx)
        {
            return EventOpen(udm.activateEventInfos[idx].EventID, false);
        }
        else
        {
            return false;
        }
    }

    public static string GetActivateFrontEventID()
    {
        // Returns the ID of the first entry valid at UserDataManager's Now. Returns null when the
        // list is null, empty or has no valid entry.
        List<EventInfoData> infoDatas = UserDataManager.Instance().activateEventInfos;
        System.DateTime now = UserDataManager.Instance().Now;

        // 맨 앞, 즉 가장 최근의 이벤트 ID
        if (infoDatas != null && infoDatas.Count > 0)
        {
            for (int i = 0; i < infoDatas.Count; i++)
            {
                if (infoDatas[i].IsValid(now))
                {
                    return infoDatas[i].EventID;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// 이벤트의 종류에 따른 전면 오픈
    /// </summary>
    /// <param name="eventID"></param>
    /// <param name="openFromIngame">
    /// 인게임에서 온 경우, PageDoorScript 스크립트 내부를 올바르게
    /// 개선하기 전까지 메뉴 전환에는 행동에 문제가 있음.
    /// 그래서 로비 화면은 표준적인 호출방법으로 처리가 불가능하여
    /// 생긴 예외 처리용 플래그.
    /// </param>
    /// <returns></returns>
    public static bool EventOpen(string eventID, bool openFromIngame = false)
    {
        // An unknown event ID returns false before any state is changed.
        EventInfoData eventInfoData = GameDataTable.Instance().GetEventInfoData(eventID);
        if (eventInfoData == null)
            return false;

        // Clearing the new mark, recording LatestOpenEventID and pruning completions of this kind
        // all happen before the opening path is chosen. They therefore take effect even when no
        // screen opens.
        CachedEventNew.Ins.UnsetEventNewFromClick();

        // 인터넷 연결 진행보상 처리를 위해서 추가함. 참고로 해당 이벤트 종류는 EVENT_KIND.PREPARE000으로 지정되어있었음.
        LatestOpenEventID = eventID;

        // 이벤트 클리어 UI 정리
        RemoveEventCompletes(eventInfoData.EventKind);

        // 전용 인터넷 주소.
        if (eventInfoData.IsWebViewEvent())
        {
            // Web view events open the table URL with the user's nfguid appended. The URL is
            // logged first, and the method returns true whatever openFromIngame is.
            long nfguid = UserDataManager.Instance().userinfo.nfguid;
            string url = string.Format("{0}{1}", eventInfoData.URL, nfguid);
            UserDataManager.Instance().WriteLog(url, "WebURL");
            UtilFunctions.OpenWebView(url, Localization.Get("Text_WebView_Event"));
            return true;
        }

        if (openFromIngame)
        {
            // From ingame, the menu is set and the page door moves to the world map. BINGO returns
            // true; BOARD, BOARD_REPEAT and CHALLENGE return false.
            switch (eventInfoData.EventKind)
            {
                // 로비로 이동하도록 변경
                case EVENT_KIND.BINGO:
                    MoveToLobby(WorldMapScript.ECurrentMenu.EventBingo);
                    return true;
                case EVENT_KIND.BOARD:
                case EVENT_KIND.BOARD_REPEAT:
                    MoveToLobby(WorldMapScript.ECurrentMenu.EventBoard);
                    return false;
                case EVENT_KIND.CHALLENGE:
                    MoveToLobby(WorldMapScript.ECurrentMenu.EventChallenge);
                    return false;
            }
        }
        else
        {
            // The lobby path needs the world map script and returns false without it. BINGO and
            // CHALLENGE return true; BOARD and BOARD_REPEAT return false after opening.
            WorldMapScript scriptWorldMap = UtilFunctions.GetWorldMapScript();
            if (scriptWorldMap == null) return false;

            switch (eventInfoData.EventKind)
            {
                case EVENT_KIND.BINGO:
                    scriptWorldMap.OpenBingo();
                    return true;
                case EVENT_KIND.BOARD:
                case EVENT_KIND.BOARD_REPEAT:
                    scriptWorldMap.OpenEventBoard();
                    return false;
                case EVENT_KIND.CHALLENGE:
                    scriptWorldMap.OpenEventChallenge();
                    return true;
            }
        }

        // Kinds not listed open nothing and return false, with the earlier state changes already
        // applied.
        return false;
    }
    #endregion

    // 현재 이벤트 메뉴 내부에 있는가?
    public static bool IsCurrentEventMenu()
    {
        // True only for the bingo, board and challenge event menus.
        switch (WorldMapScript.currentMenu)
        {
            case WorldMapScript.ECurrentMenu.EventBingo: return true;
            case WorldMapScript.ECurrentMenu.EventBoard: return true;
            case WorldMapScript.ECurrentMenu.EventChallenge: return true;
        }

        return false;
    }

    private static void MoveToLobby(WorldMapScript.ECurrentMenu currentMenu)
    {
        // The target menu is stored in the static currentMenu first. If no page door is found,
        // that assignment is the only effect.
        WorldMapScript.currentMenu = currentMenu;
        GameObject goDoor = UtilFunctions.GetPageDoor();
        if (goDoor)
        {
            goDoor.SetActive(true);
            goDoor.GetComponent<PageDoorScript>().MoveToWorldMap();
            // The door is initialized with DUNGEON, 0, 0 and EASY after MoveToWorldMap is called.
            goDoor.GetComponent<PageDoorScript>().Initialize(WORLD_TYPE.DUNGEON, 0, 0, DUNGEON_DIFFICULTY.EASY);
        }
    }

    // 해당 종류의 이벤트는 이벤트 완료 UI에서 배제
    private static void RemoveEventCompletes(EVENT_KIND eventKind)
    {
        // NONE is skipped, so entries whose kind is NONE are never removed here.
        if (eventKind == EVENT_KIND.NONE)
            return;

        List<EventCompleteInformation> ecis = UserDataManager.Instance().completedEventInfos;
        // The list is walked backwards so RemoveAt does not shift entries that have not been
        // checked yet.
        for (int i = ecis.Count - 1; i >= 0; --i)
        {
            if (ecis[i].EventKind == eventKind)
            {
                ecis.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Predicts whether MoveToShortcut can act, following the same branches: the world map path
    /// depends on the shortcut and tutorial locks, the other path only on EnterStageScript.
    /// </summary>
    public static bool IsMoveToShortcut(EventTriggerData eventTriggerData)
    {
        if (eventTriggerData == null)
        {
            return false;
        }

        QUEST_SHORTCUT shortcut = eventTriggerData.Shortcut;

        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript)
        {
            // A NONE shortcut with a dungeon map ID is always movable, since MoveToShortcut shows
            // that map directly.
            if (shortcut == QUEST_SHORTCUT.NONE && eventTriggerData.Shortcut_DungeonMapID != 0)
            {
                return true;
            }
            else
            {
                switch (eventTriggerData.Shortcut)
                {
                    case QUEST_SHORTCUT.NONE:
                        return false;
                    // Content shortcuts are movable only when TutorialScript reports their lock
                    // category as unlocked; the lock message is discarded.
                    case QUEST_SHORTCUT.GOLDENCAT:
                        {
                            string message;
                            return !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.CAT_DUNGEON, out message);
                        }
                    case QUEST_SHORTCUT.ADVENT:
                        {
                            string message;
                            return !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.HEROADVENT, out message);
                        }
                    case QUEST_SHORTCUT.ARENA_OFFENSE:
                        {
                            string message;
                            return !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ARENA, out message);
                        }
                    case QUEST_SHORTCUT.WORLDBOSS:
                        {
                            string message;
                            return !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.WROLD_BOSS, out message);
                        }
                    case QUEST_SHORTCUT.PROP:
                        {
                            string message;
                            return !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.PROP_DUNGEON, out message);
                        }
                    case QUEST_SHORTCUT.SOUL:
                        {
                            string message;
                            return !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.SOUL_DUNGEON, out message);
                        }
                    // EXAM_HARD, EXAM and CULVERT all check the same TOWER_OF_EXAM lock.
                    case QUEST_SHORTCUT.EXAM_HARD:
                        {
                            string message;
                            return !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.TOWER_OF_EXAM, out message);
                        }
                    case QUEST_SHORTCUT.EXAM:
                        {
                            string message;
                            return !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.TOWER_OF_EXAM, out message);
                        }
                    case QUEST_SHORTCUT.CULVERT:
                        {
                            string message;
                            return !TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.TOWER_OF_EXAM, out message);
                        }
                    case QUEST_SHORTCUT.GUILDARENA:
                        return !UserDataManager.Instance().CAN_GUILDWAR;
                    case QUEST_SHORTCUT.GUILDRAID:
                        return !UserDataManager.Instance().CAN_GUILDRAID;
                    // Shortcuts not listed count as movable.
                    default:
                        return true;
                }
            }
        }
        else
        {
            // Off the world map, the answer depends only on whether an EnterStageScript exists
            // under the UI root, not on the shortcut.
            EnterStageScript enterStageScript = UtilFunctions.GetUIRoot().GetComponentInChildren<EnterStageScript>();
            if (enterStageScript != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Carries out the trigger's shortcut and returns whether it moved, using the same branch
    /// structure as IsMoveToShortcut.
    /// </summary>
    public static bool MoveToShortcut(EventTriggerData eventTriggerData)
    {
        if (eventTriggerData == null)
        {
            return false;
        }

        QUEST_SHORTCUT shortcut = eventTriggerData.Shortcut;

        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        if (worldMapScript)
        {
            if (shortcut == QUEST_SHORTCUT.NONE && eventTriggerData.Shortcut_DungeonMapID != 0)
            {
                // The dungeon map ID selects the act, stage and difficulty that the world map
                // shows.
                WorldDungeonRewardData tableData = GameDataTable.Instance().GetWorldDungeonInfo(eventTriggerData.Shortcut_DungeonMapID);
                worldMapScript.ShowWorldMap(tableData.act, tableData.stage, (int)tableData.difficulty);
                return true;
            }
            else
            {
                string errorMessage;
                // Other shortcuts go to QuestShortCut with no quest category; its error message is
                // discarded, and failure falls through to false.
                if (worldMapScript.QuestShortCut(QUEST_CATEGORY.NONE, shortcut, out errorMessage))
                {
                    return true;
                }
            }
        }
        else
        {
            // Off the world map, these six shortcuts set IsDefeatResultGo before leaving the stage
            // screen.
            if (shortcut == QUEST_SHORTCUT.HERO_FUSION ||
                shortcut == QUEST_SHORTCUT.HERO_AWAKE ||
                shortcut == QUEST_SHORTCUT.HERO_TRANS ||
                shortcut == QUEST_SHORTCUT.ITEM_FUSION ||
                shortcut == QUEST_SHORTCUT.ITEM_GRINDER ||
                shortcut == QUEST_SHORTCUT.HERO_TRANS_FUSION)
            {
                WorldInventoryScript.IsDefeatResultGo = true;
            }

            // currentMenu is set from the shortcut before ToWorld(false). Without an
            // EnterStageScript the menu still changes but false is returned.
            WorldMapScript.currentMenu = UtilFunctions.ConvertToQuestShortCut(shortcut);
            EnterStageScript enterStageScript = UtilFunctions.GetUIRoot().GetComponentInChildren<EnterStageScript>();
            if (enterStageScript != null)
            {
                enterStageScript.ToWorld(false);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows the next completion popup when allowed. Returns true while a popup is displayed or
    /// when one was just created, and false when suppressed or nothing is queued.
    /// </summary>
    public static bool CheckDisplayEventCompleteUI()
    {
        UserDataManager udm = UserDataManager.Instance();
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
        EnterStageScript enterStageScript = UtilFunctions.GetUIRoot().GetComponentInChildren<EnterStageScript>();

        // Suppressed while the enter-stage panel is active over the world map, or while an event
        // menu is open.
        if (worldMapScript && enterStageScript && enterStageScript.gameObject.activeSelf)
        {
            return false;
        }

        if (IsCurrentEventMenu())
        {
            return false;
        }

        // A popup already on screen reports true without taking another entry.
        if (EventCompleteScript.IsDisplaying)
        {
            return true;
        }

        if (udm.completedEventInfos.Count == 0)
        {
            return false;
        }

        List<EventCompleteInformation> completedEventInfos = udm.completedEventInfos;
        // The last entry is taken, so notices come out newest-added first. It is removed before
        // the popup is created, so each entry is shown only once.
        EventCompleteInformation item = completedEventInfos[completedEventInfos.Count - 1];

        udm.completedEventInfos.Remove(item);

        UtilFunctions.CreateEventCompletePopup(item);

        return true;
    }

    /// <summary>
    /// Sets or clears the event's new badge from its progress data; unknown event IDs are ignored.
    /// </summary>
    public static void CheckProgressNewIcon(string eventID, EventProgressData event_data)
    {
        EventInfoData eventInfo = GameDataTable.Instance().GetEventInfoData(eventID);
        if (eventInfo == null)
            return;

        if (eventInfo.EventKind == EVENT_KIND.BOARD || eventInfo.EventKind == EVENT_KIND.BOARD_REPEAT)
        {
            // Board events: a "CHANCE" key with a positive count sets the badge and any other
            // count clears it. Without a CHANCE key the badge is left unchanged.
            var kvp = event_data.key;

            foreach (var item in kvp)
            {
                if (item.Key == "CHANCE")
                {
                    if (item.Value.count > 0)
                        CachedEventNew.Ins.SetEventNewFromChance(eventID);
                    else
                        CachedEventNew.Ins.UnsetEventNewFromClick(eventID);
                    break;
                }
            }
        }
        else
        {
            // 완료했는데 아직 받지 못한 진행 이벤트가 하나라도 있으면
            bool doSetNew = false;
            // Other kinds: any trigger that is finished but not rewarded sets the badge;
            // otherwise, including when there are no triggers, it is cleared.
            foreach (var item in event_data.trigger)
            {
                // finish 가 실질적으로 켜지는 조건임.
                if (item.Value.finish == true && item.Value.reward == false)
                {
                    doSetNew = true;
                    break;
                }
            }

            if (doSetNew)
                CachedEventNew.Ins.SetEventNewFromFinishAndNotReward(eventID);
            else
                CachedEventNew.Ins.UnsetEventNewFromClick(eventID);
        }
    }
}
