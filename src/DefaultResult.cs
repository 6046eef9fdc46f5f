/*
 * Holds the common fields parsed from every server reply: success flag, error code, completed
 * quests and events, time, key, version and cash.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefaultResult {
	public bool r;
	public string e;
	public List<QuestInformation> completed_quests;
	public Dictionary<string, string[]> completed_events;
	
	public System.DateTime now = System.DateTime.Now;
	public string new_key = string.Empty;
	public ServerVersionInfo version = null;

	public int cash;

	public int soulDungeonCost;
	public long guildId;

}
