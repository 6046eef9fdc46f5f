/*
 * Passes a 1-based help menu number on to HelpSlot, and closes and releases the help prefab.
 */
using UnityEngine;

public class HelpScript : MonoBehaviour
{
	public enum HELP_TYPE
	{
		INVENTORY,
		GUILD_RAID,
		WORLDBOSS,
		EXAM_HARD
	}

	public struct HelpInfo
	{
		public HELP_TYPE HelpType;
		public DUNGEON_DIFFICULTY difficulty;
		public int ToggleActiveNumber;
	}

	public HelpSlot helpSlot;

	public void Initialize(int number)
	{
		// 0 means no menu should be preselected.
		if(number == 0) return;
		
		if(helpSlot == null)
			return;
		
		helpSlot.Initialize(number);
	}

	public void OnClose()
	{
		UILoadManager.Instance().Close(gameObject);
		// The prefab is released under this object's name, so that name has to match the asset
		// name.
		UtilFunctions.GetPrefabLoadManager().Release(this.gameObject.name);		
	}
}
