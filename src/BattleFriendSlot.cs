/*
 * Shows one friend entry: level and name, plus the leader hero's face icon, stars, name and level.
 * Initialize stores the friend and applies it at once when the object is active. Otherwise the
 * cleared bRefreshed flag makes Update apply it on the first active frame, and RefreshFriendInfo
 * clears the flag to force a redraw.
 */
using UnityEngine;

public class BattleFriendSlot : MonoBehaviour
{
	public GameObject LevelName;

	public GameObject MainCharacter;

	public GameObject MainCharacterName;

	public GameObject[] MainCharacterStars;

	public GameObject MainCharacterLevel;

	public GameObject Desc;

	private bool bRefreshed;

	/// <summary>
	/// Face path of the icon already on the texture, so the icon is fetched again only when the
	/// leader's face path changes.
	/// </summary>
	private string loaded_face = string.Empty;

	public FriendInformation CurrentFI;

	public void Initialize(FriendInformation FI)
	{
		CurrentFI = FI;
		bRefreshed = false;
		if (base.gameObject.activeSelf)
		{
			ApplyFriendInfo();
		}
	}

	private void RefreshRemainTime()
	{
	}

	private void Update()
	{
		if (!bRefreshed)
		{
			ApplyFriendInfo();
		}
		RefreshRemainTime();
	}

	private void ApplyFriendInfo()
	{
		if (CurrentFI == null)
		{
			bRefreshed = false;
			return;
		}
		CharacterStatInfo sTAT = CurrentFI.leaderInfo.STAT;
		if (LevelName != null)
		{
			string text = "Lv." + CurrentFI.level + " " + CurrentFI.name;
			LevelName.GetComponent<UILabel>().text = text;
		}
		if (MainCharacter != null && loaded_face != sTAT.face_path)
		{
			loaded_face = sTAT.face_path;
			MainCharacter.GetComponent<UITexture>().mainTexture = AssetBundleManager.Instance().GetIcon(loaded_face);
		}
		if (MainCharacterStars != null)
		{
			// Stars with an index below star_rate are shown; star_rate 3 turns on indexes 0 to 2.
			for (int i = 0; i < MainCharacterStars.Length; i++)
			{
				MainCharacterStars[i].SetActive(i < CurrentFI.leaderInfo.star_rate);
			}
		}
		if (MainCharacterName != null)
		{
			MainCharacterName.GetComponent<UILabel>().text = Localization.Get(sTAT.NAME);
		}
		if (MainCharacterLevel != null)
		{
			MainCharacterLevel.GetComponent<UILabel>().text = "LV." + CurrentFI.leaderInfo.level;
		}
		bRefreshed = true;
	}

	public void RefreshFriendInfo()
	{
		bRefreshed = false;
	}
}
