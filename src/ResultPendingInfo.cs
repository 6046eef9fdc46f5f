using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Scene-side holder so the pending result data can be reached through a component on a game
/// object.
/// </summary>
public class ResultPendingInfoComp : MonoBehaviour
{
    //! °á±¹Ã¢ÀÌ ¶ä¾î³»¾ßÇÏ´Â Á¤º¸
    public ResultPendingInfo info = new ResultPendingInfo();
}

/// <summary>
/// Data the result window reads once a battle ends; the fields left null are the modes that did not
/// produce a result.
/// </summary>
public class ResultPendingInfo
{
    //! °á°ú¿¡ Á¸ÀçÇÏ´Â µîÀåÄÉ¸¯ µ¥ÀÌÅÍ
    public List<PLAYER_INFO> players = null;
    //! °á°ú¿¡ Ç¥°øµÇ´Â º¸»óÁ¤º¸
    //! {"category", "total_exp", "total_gold", "gold", "gem", "materials", "first_clear", "story_clear"}
    public RewardInformation reward = null;
    //! °á°ú¿¡ Ç¥¸íµÇ´Â ¾ÆÀÌÇÁ¾î¸°ÀÌ °á°ú Á¤º¸
    public ArenaResultInfomation arenaResult = null;
    //! °á°ú¿¡ Ç¥¸íµÇ´Â ±æµå ¾îºñ½º °á°ú Á¤º¸
    public Assets.script.Guild.GuildWar.BattleResultInformation guildWarBattleResult = null;
    //! °á°ú¿¡ Ç¥¸íµÇ´Â Ä£±¸·¹ÀÌµå °á°ú Á¤º¸
    public FriendBattleResultInformation friendBattleResult = null;
    //! °á°ú¿¡ Ç¥¸íµÇ´Â ½ÂÆÐ¿©ºÎ
    public bool bPending = false;
    //! °á°ú¿¡ Ç¥¸íµÇ´Â ÇÃ·¹ÀÌ ¼Ò¿ä ½Ã°£
    public float playTime = 0.0f;
    //! °á°ú¿¡ Ç¥¸íµÇ´Â ÇÃ·¹ÀÌ ¼Ò¿ä ½Ã°£ÀÌ °¢ À¯Àú Id º°·Î º£½ºÆ® ¼Ò¿ä ½Ã°£ÀÎÁö ¿©ºÎ
    public bool playTimeBestScore = false;
    //! °á°ú¿¡ Ç¥¸íµÇ´Â Ã¹ÆÐ¹è ¿©ºÎ
    public bool bFirstDefeat = false;
    //! ÇöÀç ÁøÇàÀ¯Àú Á¤º¸°¡ ÇöÀç ÇÃ·¹ÀÌ ÁßÀÎ ¿ùµå Á¤º¸ (¿ùµå¸Ê¿¡¼­ ¿äÃ» ¿äÃ»ÇÔ)
    public WORLD_TYPE world;
    public int Act = 0;
    public int Stage = 0;

    //! ÇöÀç ÁøÇàÀ¯Àú Á¤º¸°¡ ÇöÀç ÇÃ·¹ÀÌ ÁßÀÎ ÆÄÆ¼ Á¤º¸ (¿ùµå¸Ê¿¡¼­ ¿äÃ» ¿äÃ»ÇÔ)
    public DUNGEON_DIFFICULTY difficult;

    //! ÇöÀç ÁøÇàÀ¯Àú¿¡´ëÇÑ Ã¢¼³ ¿ùµå¸ÊÀÇ ¼øÀ§
    public int rank = 0;

    /// <summary>
    /// Kept next to rank; nothing in this class reads or writes it.
    /// </summary>
    public long rankTimespan = 0;
    //! ¿©±â±îÁö ¿ùµå¸Ê·ÎºÎÅÍÀÇ ÀÔ·Â Á¤º¸.

    public class PLAYER_INFO
    {
        public long id;
        public int vnum;
        public int cnum;
        public int trans_level;
        public int trans_fusion_level;
        public int star_rate;
        public int level;
        public int exp;


        public bool bFriend = false;

        public bool bScenario = false;
    }
}

public class FriendBattleResultInformation
{
    public FriendInformation FriendInfo { get; private set; }

    /// <summary>
    /// Looks up the friend whose id was stored under "targetFriendNFGUID"; FriendInfo stays null
    /// when the stored text does not parse, is zero, or is not in the user's friend table.
    /// </summary>
    public FriendBattleResultInformation()
    {
        long friendNFGUID;
        if (long.TryParse(PlayerPrefsScript.GetString("targetFriendNFGUID"), out friendNFGUID))
        {
            UserDataManager um = UserDataManager.Instance();
            // The zero and null checks come before the dictionary lookup, so a missing friend
            // table or an unset id never throws.
            if (friendNFGUID != 0 && um.friendInfos != null && um.friendInfos.ContainsKey(friendNFGUID))
            {
                FriendInfo = um.friendInfos[friendNFGUID];
            }
        }
    }
}
