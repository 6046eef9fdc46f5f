/*
 * Records which dungeon a friend cleared, when they cleared it, and that friend's information.
 */
using UnityEngine;
using System;

public class FriendStageInfo
{
	public int dungeon_id;
	public DateTime clearTS;

	public FriendInformation friendInfo;	
}
