/*
 * Guild warehouse data. Each stored item carries a reward type with three string values and is
 * paired with a list of guild members.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using CSDataLibrary;

public class GuildWareHouseItemInfo
{
    public List<GuildWareHouseRequestedItemInfo> guildWareHouseItems;
}

public class GuildWareHouseItem
{
    public Int64 id;
    public CSDataLibrary.REWARD_TYPE reward_type;
    public string reward_value0;
    public string reward_value1;
    public string reward_value2;
}

public class GuildWareHouseRequestedItemInfo
{
    public GuildWareHouseItem iteminfo;
    public List<GuildMemberInformation> memberInfo;
}
