/*
 * Sets the boss name label to the localized name of a living Monster flagged Boss, or "???" if
 * there is none, and hides every star; this runs once from Start, after MeshResizer is
 * initialised.
 */
using UnityEngine;

public class BossNameScript : MonoBehaviour
{
	public TextMesh Name;
	public GameObject[] Stars;
	void Start ()
	{
		MeshResizer mr = GetComponent<MeshResizer>();
		if (mr == null)
		{
			mr = gameObject.AddComponent<MeshResizer>();
		}
		if (mr != null)
		{
			mr.Init();
		}
		
		UpdateName();
	}

	void UpdateName()
	{
		if (boss == null)
		{
			GameObject[] list = UtilFunctions.GetPlayers("Monster");
			foreach (GameObject go in list)
			{
				PlayerController pc = go.GetComponent<PlayerController>();
				if (pc == null || pc.IsDead)
					continue;
				if (pc.Boss)
				{
					// When several bosses qualify, the last one in the list wins.
					boss = pc;
				}
			}
			if (Name != null)
				Name.text = boss ? Localization.Get(boss.characterInfo.NAME) : "???";

			if (Stars != null)
			{
				for (int i = 0; i < Stars.Length; i++)
				{
					if (Stars[i] == null)
						continue;
					Stars[i].SetActive(false);
				}
			}
		}
	}
	
	PlayerController boss = null;
}
