/*
 * Captures one play session: dungeon, play time, zone progress, monster counters, remaining heroes
 * on both sides, world boss score and kills. It also holds a snapshot of every character on each
 * side.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UserPlayData
{
	public int dungeon_id;
	
	public int play_time;
	
	public int clear_zone;
	public int zone_count;

	public bool cat_died;

	public int BOSS;	// mission 3 아니면 생존히어로 수
	public int ELITE_1;	// mission 2 아니면 사망히어로 수
	public int ELITE_2;	// mission 1
	public int ELITE_3;	// 웨이브 수
	public int ELITE_4;	// 버려지는 기사
	
	public int remainMyHeroCount;
	public int remainOpponentHeroCount;
	
	public Int64 WorldBossScore;
	
	/// <summary>
	/// A per-character snapshot: stats, damage tallies split into totals and normal hits with their
	/// counts, revive, scenario and friend flags, and gear as strings.
	/// </summary>
	public class UserPlayCharacter
	{
		public long owner;
		public string id;
		public int vnum;
		public int star;
		public int level;
		public int atk;
		public int def;
		public int hp;
		public int hp_maximum;
		public double cri_rate;
		public double cri_dmgrate;
		public double accuracy_rate;
		public double resist_rate;
		public double atk_speed;
		public double move_speed;
		public double recovery_rate;
		
		public int damage_deals;
		public int damage_count;
		
		public int damage_deals_normal;
		public int damage_count_normal;
		
		public int damage_hp;
		public int damage_count_hp;
		
		public int damage_hp_normal;
		public int damage_count_hp_normal;
		
		public string damage_info;
		
		public bool bRevive;
		
		public bool bScenarioHero;
		
		public bool bFriend;
		
		public string type;
		
		/// <summary>
		/// Six item slots and three rune slots, each held as one string.
		/// </summary>
		public string itemInfo0;
		public string itemInfo1;
		public string itemInfo2;
		public string itemInfo3;
		public string itemInfo4;
		public string itemInfo5;
		
		public string runeInfo0;
		public string runeInfo1;
		public string runeInfo2;
	}
	
	/// <summary>
	/// The lists start empty rather than null, so entries can be added at once.
	/// </summary>
	public List<UserPlayCharacter> characters = new List<UserPlayCharacter>();
	public List<UserPlayCharacter> opponents = new List<UserPlayCharacter>();
	public List<int> Kills = new List<int>();

}
