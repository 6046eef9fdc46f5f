/*
 * Shows the world boss battle result. Initialize stores the total boss damage and starts
 * InitProcess. InitProcess counts the boss score, guild score and play time up from zero to their
 * final values over CoinLengthT seconds, then runs RefreshHeroSlot. RefreshHeroSlot clones
 * heroBaseSlot once for each participating hero and fills each clone's portrait and damage from
 * the battle report. It then sorts the clones by damage and lays them out left to right. The guild
 * score is the losePoint of the first WORLDBOSS dungeon row, and it is shown only when the user
 * has a guild and that value is non-zero.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class WorldBossResultScript : MonoBehaviour
{
    /// <summary>
    /// Template for each hero row. It must carry both HeroSlot and HeroDamageSlot, because those
    /// components are fetched from every clone. It is active only while the clones are being made.
    /// </summary>
    public HeroSlot heroBaseSlot;
    public UIGrid HeroGrid;

    //실행시간
    public UILabel PlayTimeLabel;
    //보스전 점수
    public UILabel WorldBossScore;
    //연합 점수
    public UILabel GuildScoreLabel;
    public GameObject GuildScore;//GuildScoreLabel 부모 오브젝트

    public UILocalize battleSceneName;      // 스테이지 이름
    protected ResultPendingInfo ResultInfo;

    //계산 속도
    public float CoinLengthT = 1f;

    /// <summary>
    /// The total damage to the boss. It is handed to every HeroDamageSlot alongside that hero's own
    /// damage.
    /// </summary>
    long worldbossDamage;

    /// <summary>
    /// Holds the clones from the last refresh. They are destroyed and the list cleared at the start
    /// of the next refresh.
    /// </summary>
    protected List<HeroDamageSlot> HeroSlots = new List<HeroDamageSlot>();

    /// <summary>
    /// The coroutine does the work, so the labels animate over several frames after this call
    /// returns.
    /// </summary>
    public void Initialize(ResultScript.eRESULT eWin, ResultPendingInfo resultInfo, UserPlayData playData, long _worldbossDamage)
    {
        worldbossDamage = _worldbossDamage;

        StartCoroutine(InitProcess(eWin, resultInfo, playData));
    }

    protected IEnumerator InitProcess(ResultScript.eRESULT eWin, ResultPendingInfo resultInfo, UserPlayData playData = null)
    {
        ResultInfo = resultInfo;
        PlayTimeLabel.text = "00:00";
        GuildScoreLabel.text = "0";
        WorldBossScore.text = "0";

        //보스 도전 점수 (0이면 점수 표시 안함)
        WorldDungeonRewardData[] WorldBossInfo = GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.WORLDBOSS);
        // Without any world boss rows, the coroutine stops with every label still at zero, and no
        // hero slots are built.
        if (WorldBossInfo == null || WorldBossInfo.Length == 0)
        {
            Debug.LogError("Not Find WorldBoss Info");
            yield break;
        }
        int guildScore = WorldBossInfo[0].losePoint;

        // Guild ID 0 means the user has no guild. A losePoint of 0 also hides the guild score.
        bool bGuildScore = UserDataManager.Instance().userinfo.guildId != 0 && guildScore != 0;
        GuildScore.SetActive(bGuildScore);

        if (battleSceneName != null)
        {
            string stageKey = GameDataTable.Instance().GetStageName(resultInfo.world, resultInfo.Act, resultInfo.Stage, resultInfo.difficult);

            if (!string.IsNullOrEmpty(stageKey))
            {
                battleSceneName.key = stageKey;

                // After the key is changed, OnLocalize makes UILocalize reload the label text.
                battleSceneName.SendMessage("OnLocalize");
            }
            else
            {
                battleSceneName.GetComponent<UILabel>().text = string.Empty;
            }
        }

        float coinTime = 0;
        long BossScroe = playData.WorldBossScore;

        // Each frame adds deltaTime and interpolates by coinTime / CoinLengthT. For example, with
        // CoinLengthT 1, a score of 8000 and a play time of 125 seconds, the labels read "4000"
        // and "01:02" at 0.5 seconds.
        while (true)
        {
            if (coinTime < CoinLengthT)
            {
                coinTime += Time.deltaTime;
                WorldBossScore.text = ((int)Mathf.Lerp(0, BossScroe, coinTime / CoinLengthT)).ToString();
                if (bGuildScore)
                {
                    GuildScoreLabel.text = ((int)Mathf.Lerp(0, guildScore, coinTime / CoinLengthT)).ToString();
                }
                float playTimeSeconds = Mathf.Lerp(0, resultInfo.playTime, coinTime / CoinLengthT);
                int minutes = (int)(playTimeSeconds / 60);
                // Example: 125 seconds gives 2 minutes and 5 seconds, shown as "02:05".
                int seconds = (int)(playTimeSeconds % 60);
                string curTime = string.Format("{0:D2}:{1:D2}", minutes, seconds);
                PlayTimeLabel.text = curTime.ToString();
                yield return null;
            }
            else
            {
                // Once time runs out, the exact final values are written. This covers the last
                // frame's overshoot and the int truncation of the interpolated numbers.
                coinTime = CoinLengthT;
                WorldBossScore.text = BossScroe.ToString();
                if (bGuildScore)
                {
                    GuildScoreLabel.text = guildScore.ToString();
                }
                float playTimeSeconds = resultInfo.playTime;
                int minutes = (int)(playTimeSeconds / 60);
                int seconds = (int)(playTimeSeconds % 60);
                string curTime = string.Format("{0:D2}:{1:D2}", minutes, seconds);
                PlayTimeLabel.text = curTime.ToString();
                break;
            }
        }

        yield return StartCoroutine(RefreshHeroSlot());
    }

    /// <summary>
    /// 대미지는 동적으로 추가
    /// </summary>
    IEnumerator RefreshHeroSlot()
    {
        // Removes the previous refresh's clones. The template is skipped so it is never destroyed.
        foreach (HeroDamageSlot slot in HeroSlots)
        {
            if (slot == heroBaseSlot)
                continue;

            slot.gameObject.SetActive(false);
            Destroy(slot.gameObject);
        }
        HeroSlots.Clear();

        int nStart = 0;
        int nEnd = ResultInfo.players.Count;
        heroBaseSlot.gameObject.SetActive(true);
        for (int i = nStart; i < nEnd; i++)
        {
            if (i < ResultInfo.players.Count)
            {
                ResultPendingInfo.PLAYER_INFO pi = ResultInfo.players[i];

                // An id of 0 marks an empty entry, so no slot is made for it.
                if (pi.id == 0)
                    continue;

                GameObject newInst = UtilFunctions.MakeClone(heroBaseSlot.gameObject, false);
                
                HeroSlot newHeroSlot = newInst.GetComponent<HeroSlot>();
                HeroDamageSlot newHeroDamageSlot = newInst.GetComponent<HeroDamageSlot>();

                // The player's own heroes use local character data when it has that id, and
                // otherwise a portrait built from vnum, level and star rate. Friend and scenario
                // heroes are built from the result data and get the friend/scenario icon.
                if (!pi.bScenario && !pi.bFriend)
                {
                    if (UserDataManager.Instance().charInfo != null &&
                        UserDataManager.Instance().charInfo.ContainsKey(pi.id))
                    {
                        CharacterInformation charInfo = UserDataManager.Instance().charInfo[pi.id];
                        newHeroSlot.Initialize(charInfo);
                    }
                    else
                    {
                        newHeroSlot.Initialize(pi.vnum, pi.level, pi.star_rate, true);
                    }
                }
                else
                {
                    CharacterInformation newCharInfo = new CharacterInformation();
                    newCharInfo.vnum = pi.vnum;
                    newCharInfo.cnum = pi.cnum;
                    newCharInfo.trans_level = pi.trans_level;
                    newCharInfo.star_rate = pi.star_rate;
                    newCharInfo.level = pi.level;
                    newHeroSlot.Initialize(newCharInfo);
                    newHeroSlot.SetFriendOrScenarioIcon(true);
                }

                // Damage is direct plus damage over time. When there is no battle info, the damage
                // slot stays uninitialized but is still listed and placed.
                BattleReportScript.BattleInfo bi = BattleReportTableScript.Instance().GetBattleInfo(pi.id, pi.bFriend);

                if (bi != null)
                {
                    int _damage = bi.Damage + bi.DamageDot;

                    newHeroDamageSlot.Initialize(_damage, worldbossDamage);
                }

                HeroSlots.Add(newHeroDamageSlot);
            }
        }
        heroBaseSlot.gameObject.SetActive(false);

        Vector3 vec = Vector3.zero;

        // Sorts by damage, highest first. Heroes with equal damage compare as 0, so their order
        // among themselves is not fixed.
        HeroSlots.Sort((HeroDamageSlot lValue, HeroDamageSlot rValue) =>
            {
                if (lValue.damage == rValue.damage)
                    return 0;
                else if (lValue.damage > rValue.damage)
                    return -1;
                else
                    return 1;
            });

        for (int i = 0; i < HeroSlots.Count; i++)
        {
            // Rows sit 120 units apart, so the third row is at x = 240.
            vec.x = i * 120;
            HeroSlots[i].gameObject.transform.localPosition = vec;
        }

        yield return null;
    }
}
