/*
 * Gathers every kind of reward or cost: currency and event item counters, lists of items, runes,
 * heroes, grinders and costumes, and soul stone and gem counts keyed by string.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RewardInformation
{
	public int GOLD;
	public int SOUL_COIN;
	public int HEROADVENT_COST;
	public int EXP;
	public int USER_EXP;
	public int CASH;
	public int FRIENDSHIP;
	public int HONOR;
	public int DUNGEON_COST;		// 일반 던전 입장시 소모값
	public int DUNGEON_COST_BY_RUNE;		// 특수 던전 입장시 소모값
	public int ARENA_COST;
	public int GOLDEN_TICKET;
	public int GUILD_POINT;
	public int EVENT_ITEM_00;
	public int EVENT_ITEM_01;
	public int EVENT_ITEM_02;
	public int EVENT_ITEM_03;
	public int EVENT_ITEM_04;
	public int EVENT_ITEM_05;
	
	public List<NewItemInformation> ITEM;
	/// <summary>
	/// A plain long array, unlike the object lists around it.
	/// </summary>
	public long[] ITEM_UPGRADE_BY_RUNE;
	public List<RuneInformation> RUNE;
	public List<CharacterInformation> HERO;
	public List<GrinderInformation> GRINDER;
	public List<CostumeInformation> COSTUME;
	
	public int NORMAL_SCROLL;
	public int RARE_SCROLL;

	public Dictionary<string, int> SOULSTONE;
	public Dictionary<string, int> GEM;
	
	/// <summary>
	/// Holds a DateTime, not a count like the fields around it.
	/// </summary>
	public DateTime EXP2X;// 경험치 2배
	public int GuildContribution;
	public int ADVENT_COST;
	
}
