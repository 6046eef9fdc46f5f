/*
 * Plain guild auction data. Each item holds a reward type with three string values, warehouse and
 * tender flags, and condition names. The info holds ticket and warehouse counts plus the item
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

using CSDataLibrary;

public class GuildAuctionItem
{
    public long id;
    public CSDataLibrary.REWARD_TYPE reward;
    public string value0;
    public string value1;
    public string value2;
    public bool isSendWareHouse;
    public bool isTender;
    public List<string> tenderConditionNameList;
}

public class GuildAuctionInfo
{
    public int tenderTicketCount;
    public int sendWareHouseCount;
    public int guildWareHouseCount;
    public List<GuildAuctionItem> guildAuctionItems;
}
