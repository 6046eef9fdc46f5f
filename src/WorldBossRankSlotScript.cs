/*
 * Fills one world boss ranking row from a WorldBossRankInfo. Initialize writes the name, level,
 * rank, rank percent and scores into whichever labels are assigned, and requests the leader's
 * face. It then switches between the guild and no-guild displays and, as its last step, calls
 * RankObjectSetting. Textures that are not ready during Initialize are filled in later: Update
 * calls FaceUpdate every frame while Info is set. FaceUpdate keeps asking for the face until it
 * has one, and keeps requesting the guild emblem until it loads, then shows the icon.
 */
using UnityEngine;

public class WorldBossRankSlotScript : MonoBehaviour
{
    //대장 캐릭터 얼굴
    public UITexture HeorTexture;
    //유저 네임
    public UILabel Name;
    //레벨
    public UILabel level;
    //랭크
    public UILabel Rank;
    //랭크 퍼센트
    public UILabel RankPerncent;
    //점수
    public UILabel currentScore;
    //최대 점수
    public UILabel MaxScore;
    //점수 타이틀 (순간최대점수)
    public UILabel currentScoreTitle;
    //연합명
    public GameObject NonGuildName;

    //연합 정보
    public GameObject GuildInfo;
    //연합명
    public UILabel GuildName;
    //연합 아이콘
    public UITexture GuildIcon;


    /// <summary>
    /// Expected to hold exactly three objects, for ranks 1, 2 and 3 in that order. With any other
    /// length, RankObjectSetting leaves every decoration and the numeric label as they are.
    /// </summary>
    public GameObject[] RankObjects;

    //자신의정보 / 다른사람 정보에 따른 표시 방법 달라짐
    public SLOTTYPE SlotType;

    /// <summary>
    /// MINE adds the "위" and "점" suffixes and caps large ranks at "9999+". OTHER shows the bare
    /// values.
    /// </summary>
    public enum SLOTTYPE
    {
        MINE,
        OTHER,
    }
    protected WorldBossRankInfo Info;
    public WorldBossRankInfo RankInfo { get { return Info; } }

    /// <summary>
    /// Built only when HeorTexture is assigned. FaceUpdate treats a non-null value as "a face
    /// should be shown".
    /// </summary>
    protected CharacterInformation leaderCharInfo;
    /// <summary>
    /// Set only when the guild mark table has a row for the emblem. While it is null or empty,
    /// FaceUpdate never tries to load an emblem.
    /// </summary>
    protected string GuildMarkTextureName;

    /// <summary>
    /// SlotType is assigned before any text is built because GetScoreString reads it to pick the
    /// format.
    /// </summary>
    public void Initialize(WorldBossRankInfo _info, SLOTTYPE type = SLOTTYPE.OTHER)
    {
        Info = _info;
        SlotType = type;
        //이름
        if (Info != null)
        {
            Name.text = Info.userName;
            level.text = string.Format("Lv.{0}", Info.userLevel);
        }
        //순위
        if (Rank)
        {
            Rank.gameObject.SetActive(true);
            Rank.text = GetScoreString(Info.Rank, true);
        }
        //퍼센트
        if (RankPerncent)
        {
            RankPerncent.text = string.Format("({0:F1}%)", Info.Rank_percent);
        }
        //현재점수
        if (currentScore)
        {
            currentScore.text = GetScoreString(Info.currentScore, false);
        }
        if (MaxScore)
        {
            MaxScore.text = GetScoreString(Info.MaxScore, false);
        }

        //대장캐릭터 얼굴
        if (HeorTexture)
        {
            leaderCharInfo = new CharacterInformation();
            leaderCharInfo.vnum = (int)Info.leader_vnum;
            leaderCharInfo.level = 1;
            leaderCharInfo.star_rate = 1;
            leaderCharInfo.cnum = (int)Info.leader_cnum;
            // A cnum of 0 hides the costume, so the face uses the plain character look.
            leaderCharInfo.bHideCostume = Info.leader_cnum == 0 ? true : false;
            LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
            // The face is requested before it is read. If it is still loading, mainTexture stays
            // null and FaceUpdate fills it in on a later frame.
            loader.RequestHeroFace(leaderCharInfo.FACE);
            HeorTexture.mainTexture = loader.GetFace(leaderCharInfo.FACE);
        }
        //길드정보
        bool bGuild = true;
        if (string.IsNullOrEmpty(Info.GuildName))
        {
            bGuild = false;
        }
        if (!bGuild)
        {
            if (GuildInfo && NonGuildName)
            {
                GuildInfo.gameObject.SetActive(false);
                NonGuildName.gameObject.SetActive(true);
            }
        }
        else
        {
            if (GuildInfo && NonGuildName)
            {
                GuildInfo.gameObject.SetActive(true);
                NonGuildName.gameObject.SetActive(false);
            }
            if (GuildName)
            {
                GuildName.text = Info.GuildName;
            }
            if (GuildIcon)
            {
                GuildMarkTextureName = null;
                // The icon starts hidden. FaceUpdate uses that hidden state as its signal to keep
                // requesting the emblem, and activates the icon once a texture arrives.
                GuildIcon.gameObject.SetActive(false);

                if (Info != null)
                {
                    CGuildMarkData tableData = GameDataTable.Instance().GetGuildMarkData(Info.GuildEmblem);
                    if(tableData != null)
                    {
                        GuildMarkTextureName = tableData.EMBLEM_PATH;
                    }
                }
            }
        }

        RankObjectSetting();
    }

    /// <summary>
    /// Any value of 0 or below yields "-". For a rank of 12, MINE gives "12위" and OTHER gives "12".
    /// Scores go through UtilFunctions.GetMoneyUnit, and MINE appends "점" to the result.
    /// </summary>
    public string GetScoreString(long value, bool IsRank = false)
    {
        string valuestr = "-";
        if (value <= 0)
        {
            return valuestr;
        }

        if (IsRank)
        {
            //유저정보인겨우 순위가 9999 높으면 9999+로표시
            if (SlotType == SLOTTYPE.MINE)
            {
                // The cutoff tests Info.Rank rather than the value argument. With Info.Rank at
                // 10000, the text is "9999+".
                if (Info.Rank <= 9999)
                    valuestr = string.Format("{0}위", value);
                else
                    valuestr = "9999+";
            }
            else
            {
                valuestr = value.ToString();
            }
        }
        else
        {
            if (SlotType == SLOTTYPE.MINE)
            {
                valuestr = string.Format("{0}점", UtilFunctions.GetMoneyUnit(value));
            }
            else
            {
                valuestr = UtilFunctions.GetMoneyUnit(value);
            }
        }
        return valuestr;
    }

    /// <summary>
    /// 지난주 랭킹은 타이틀이 다름
    /// </summary>
    /// <param name="bprev"></param>
    public void RankLabelChange(bool bprev)
    {
        // Does nothing when no title label is assigned.
        if (currentScoreTitle == null)
            return;

        if (bprev)
        {
            currentScoreTitle.text = Localization.Get("Text_WorldBoss_CurrentScore_Prev");
        }
        else
        {
            currentScoreTitle.text = Localization.Get("Text_WorldBoss_CurrentScore");
        }
    }

    /// <summary>
    /// 장식용
    /// </summary>
    protected void RankObjectSetting()
    {
        if (RankObjects == null || RankObjects.Length != 3)
            return;

        foreach (GameObject obj in RankObjects)
        {
            obj.gameObject.SetActive(false);
        }

        int rank = Info.Rank;

        // Ranks 1 to 3 replace the numeric label with a decoration. For example, rank 2 becomes
        // index 1, hides Rank and shows RankObjects[1]. Rank 0 or anything above 3 leaves all
        // decorations off and the label visible.
        if (rank > 0 && rank < 4)
        {
            rank -= 1;
            Rank.gameObject.SetActive(false);
            RankObjects[rank].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 지연로딩
    /// </summary>
    void FaceUpdate()
    {
        // Retries only while the texture is still missing, so it stops once the face has loaded.
        if (leaderCharInfo != null && HeorTexture.mainTexture == null)
        {
            LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
            HeorTexture.mainTexture = loader.GetFace(leaderCharInfo.FACE);
        }
        //지연로딩(길드엠블럼)
        if (!string.IsNullOrEmpty(GuildMarkTextureName) && GuildIcon != null && !GuildIcon.gameObject.activeSelf)
        {
            LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
            loader.RequestIcon(GuildMarkTextureName);
            GuildIcon.mainTexture = loader.GetIcon(GuildMarkTextureName);
            if (GuildIcon.mainTexture != null)
            {
                GuildIcon.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Texture polling runs every frame, but only after Initialize has set Info.
    /// </summary>
    void Update()
    {
        if (Info != null)
        {
            FaceUpdate();
        }
    }
}
