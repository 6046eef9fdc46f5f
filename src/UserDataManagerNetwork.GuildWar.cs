/*
 * Fetches the current guild war state from the server as a coroutine and hands it to onResponse as
 * a WarInfo. It sends a "guildArena/info" request and parses the reply. The guild entries and the
 * arena entries are each split into own and opponent by comparing ids with userinfo.guildId. Each
 * joined member id is then paired with its player record and its arena member record. Along the
 * way it writes the opponent guild id and the local player's attack count for today into userinfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.script.Guild.GuildWar;
using NetWorkCachingNamespace;
using UnityEngine;

public partial class UserDataManagerNetwork : UserDataManager
{
    //公会战信息
    public IEnumerator GuildWar_GetInfo(Action<WarInfo> onResponse)
    {
        var form = new NetworkForm();
        form.AddField("act", "guildArena/info");
        form.AddField("camp", 0);
        var networkResponse = new NetworkResponse();
        yield return StartCoroutine(ServerRequest(form, networkResponse));
        // A null parse result runs NetworkFail and ends the coroutine without calling onResponse.
        var result = GetResultData<GuildWarInfoResult>(networkResponse);
        if (result == null)
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
            yield break;
        }
        if (result.r)
        {
            // An empty list logs an exception and returns without calling onResponse.
            if (result.guild_infos.Length == 0)
            {
                Debug.LogException(new Exception("guild_infos size is zero!"));
                yield break;
            }
            var info1 = result.guild_infos[0];
            var info2 = result.guild_infos.Length > 1 ? result.guild_infos[1] : null;
            GuildWarGuildInfo myGuildInfo, opponentGuildInfo;
            // If the first entry is not the own guild, the second entry (null when only one was
            // sent) is treated as own. With ids [7, 3] and guildId 3, 3 is mine and 7 is the
            // opponent.
            if (info1.id == userinfo.guildId)
            {
                myGuildInfo = info1;
                opponentGuildInfo = info2;
            }
            else
            {
                myGuildInfo = info2;
                opponentGuildInfo = info1;
            }

            if (result.guild_arena_info.Length == 0)
            {
                Debug.LogException(new Exception("guild_arena_info size is zero!"));
                yield break;
            }
            var warInfo1 = result.guild_arena_info[0];
            var warInfo2 = result.guild_arena_info.Length > 1 ? result.guild_arena_info[1] : null;
            GuildWarInfo myGuildWarInfo, opponentGuildWarInfo;
            if (warInfo1.guild_id == userinfo.guildId)
            {
                myGuildWarInfo = warInfo1;
                opponentGuildWarInfo = warInfo2;
            }
            else
            {
                myGuildWarInfo = warInfo2;
                opponentGuildWarInfo = warInfo1;
            }
            
            //到这里我们已经知道了，我的公会信息，我的公会战信息，对手公会信息和对手公会战信息。

            userinfo.guildWarOpponent = myGuildWarInfo.opponent_guild_id;
            // Reset first so the count stays 0 when the player is not among the joined members.
            userinfo.myGuildWarTodayAttackCount = 0;
            
            var memberList = new List<MemberOffenceInfo>();
            foreach (var member in myGuildWarInfo.join_members)
            {
                // Member ids arrive as strings, so both lookups compare against ToString of the
                // numeric ids.
                var info = result.member_infos.FirstOrDefault(p => p.nfguid.ToString() == member);
                var warInfo = result.guild_arena_member_info.FirstOrDefault(m => m.member.ToString() == member);
                // Members missing either record are dropped, so members can be shorter than
                // join_members.
                if (info == null || warInfo == null)
                {
                    continue;
                }
                memberList.Add(new MemberOffenceInfo()
                {
                    playerInfo = info,
                    memberWarInfo = warInfo
                });
                //是自己就初始化了
                if (warInfo.member == userinfo.nfguid)
                {
                    userinfo.myGuildWarTodayAttackCount = warInfo.attack_cnt_today;
                }
            }

            var finalInfo = new WarInfo()
            {
                myGuildInfo = myGuildInfo,
                opponentGuildInfo = opponentGuildInfo,
                myGuildWarInfo = myGuildWarInfo,
                opponentGuildWarInfo = opponentGuildWarInfo,
                members = memberList
            };
            
            onResponse(finalInfo);
        }
        else
        {
            // The callback receives null before the error message box is shown.
            onResponse(null);
            Debug.LogError(result.e);
            // A message that is not a localization key is passed as hardcoded text and shown as
            // is.
            var isHardcode = !Localization.Exists(result.e);
            yield return MessageBox.ShowOk(result.e, confirmed => { }, null, 100000, isHardcode);
        }
        yield return null;
    }
}
