/*
 * When a zone is cleared, activates each non-null object in the show list and deactivates each
 * non-null object in the hide list; either array may be null.
 */
using UnityEngine;

public class BattleGroundEvent : MonoBehaviour
{
	public GameObject[] ClearZoneShowObjects;

	public GameObject[] ClearZoneHideObjects;

	public void OnClearZone(int zone)
	{
		if (ClearZoneShowObjects != null)
		{
			for (int i = 0; i < ClearZoneShowObjects.Length; i++)
			{
				if (!(ClearZoneShowObjects[i] == null))
				{
					ClearZoneShowObjects[i].SetActive(true);
				}
			}
		}
		if (ClearZoneHideObjects != null)
		{
			for (int j = 0; j < ClearZoneHideObjects.Length; j++)
			{
				if (!(ClearZoneHideObjects[j] == null))
				{
					ClearZoneHideObjects[j].SetActive(false);
				}
			}
		}
	}
}
