/*
 * Fills one character slot in a list: stat labels, star width, name and face texture come from a
 * CharacterStatInfo, and markers show leader, selection and disabled state. The face is requested
 * from the shared texture loader, and Update polls that loader each frame until the texture
 * exists. The name label first shows the prefab path; OnLocalize then replaces it with the
 * localized name.
 */
using UnityEngine;
using TextureLoader = LoadFaceIcons;

public class CharacterSlot : MonoBehaviour
{
	public UITexture faceTex;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UISprite starSprite;
	public UISprite bgSprite;
	public GameObject arrowSprite;
	public GameObject partyLabel;
	public GameObject explorerLabel;
	public GameObject selectedBG;
	public GameObject disableBG;
	public GameObject playerLeaderMarker;
	public GameObject leaderMarker;
	
	public UILabel hpValue;
	public UILabel atkValue;
	public UILabel defValue;
	public UILabel speedValue;
	public UILabel atkSpeedValue;
	public UILabel concentrateLabel;

	private string name_key = null;

	/// <summary>
	/// Set only by the CharacterInformation overload of Initialize; Reset sets it back to 0.
	/// </summary>
	public long ID { get; private set; }
	public string ExploreID { get; private set; }
	public bool Selected { get; private set; }

	public CharacterStatInfo StatInfo { get; private set; }

	/// <summary>
	/// Records the ID, shows the leader marker when this hero is the user's leader, sets the level,
	/// then passes the stats to the other overload. A missing STAT only logs an error, and the slot
	/// keeps its old display.
	/// </summary>
	public void Initialize(CharacterInformation info, bool bNoThumbnail = false)
	{
		ID = info.id;

		if (playerLeaderMarker)
		{
			playerLeaderMarker.SetActive((UserDataManager.Instance().userinfo.leaderHeroID == ID));
		}

		if (levelLabel != null)
		{
			levelLabel.text = info.level.ToString();
		}
		CharacterStatInfo c_data = info.STAT;

		if (c_data != null)
		{
			Initialize(c_data, bNoThumbnail);
		}
		else
		{
			Debug.LogError("Not found hero " + info.id);
		}
	}

	public void SetDisable(bool bDisable)
	{
		if (disableBG)
		{
			disableBG.SetActive(bDisable);
		}
	}

	public void SetSelected(bool bSelected)
	{
		if (selectedBG)
		{
			selectedBG.SetActive(bSelected);
		}
		Selected = bSelected;
	}

	public void SetThumbnail( Texture tex )
	{
		faceTex.mainTexture = tex;
	}

	/// <summary>
	/// Enables every widget that is assigned, since Reset disables them, then fills the labels.
	/// Unassigned widgets are skipped one by one, but faceTex is required when a thumbnail is
	/// requested.
	/// </summary>
	public void Initialize(CharacterStatInfo hero_info, bool bNoThumbnail = false)
	{
		StatInfo = hero_info;
		
		if (faceTex) faceTex.enabled = true;
		if (nameLabel) nameLabel.enabled = true;
		if (levelLabel) levelLabel.enabled = true;
		if (starSprite) starSprite.enabled = true;
		if (bgSprite) bgSprite.enabled = true;
		if (hpValue) hpValue.enabled = true;
		if (atkValue) atkValue.enabled = true;
		if (defValue) defValue.enabled = true;
		if (speedValue) speedValue.enabled = true;
		if (atkSpeedValue) atkSpeedValue.enabled = true;
		if (concentrateLabel) concentrateLabel.enabled = true;
		name_key = hero_info.NAME;

		if (starSprite)
		{
			// Each star is 44 units wide, so a 3-star hero gives a width of 132.
			starSprite.width = hero_info.STAR_RATE * 44;
			starSprite.enabled = true;
		}
		if (nameLabel)	nameLabel.text = hero_info.prefab_path;
		
		if (hpValue)		hpValue.text = hero_info.HPMaximum.ToString();
		if (atkValue)		atkValue.text = hero_info.ATK.ToString();
		if (defValue)		defValue.text = hero_info.DEF.ToString();
		if (speedValue)		speedValue.text = hero_info.MoveSpeed.ToString();
		if (atkSpeedValue)	atkSpeedValue.text = hero_info.AtkSpeed.ToString();
		// The crit rate is cast to int, so 12.9 shows as "12".
		if (concentrateLabel) concentrateLabel.text = ((int)hero_info.CriRate).ToString();

		if(!bNoThumbnail)
		{
			TextureLoader tl = UtilFunctions.GetTextureLoader();
			tl.RequestHeroFace(hero_info.face_path);
			// Clearing the texture makes Update poll the loader until the requested face is ready;
			// with bNoThumbnail the current texture is kept and no polling starts.
			faceTex.mainTexture = null;
		}
	}

	/// <summary>
	/// Runs only while faceTex has no texture, and reads StatInfo, so Initialize must have set the
	/// stats first.
	/// </summary>
	void Update()
	{
		if (faceTex.mainTexture == null)
		{
			TextureLoader tl = UtilFunctions.GetTextureLoader();
			Texture tex = tl.GetFace(StatInfo.face_path);
			if (tex != null)
			{
				faceTex.mainTexture = tex;
			}
		}
	}

	public void Reset()
	{
		ID = 0;
		
		if (partyLabel)		partyLabel.SetActive(false);
		if (faceTex)		faceTex.enabled = false;
		if (nameLabel)		nameLabel.enabled = false;
		if (levelLabel)		levelLabel.enabled = false;
		if (starSprite)		starSprite.enabled = false;
		if (bgSprite)		bgSprite.enabled = false;
		if (hpValue)		hpValue.enabled = false;
		if (atkValue)		atkValue.enabled = false;
		if (defValue)		defValue.enabled = false;
		if (speedValue)		speedValue.enabled = false;
		if (atkSpeedValue)	atkSpeedValue.enabled = false;
		if (concentrateLabel) concentrateLabel.enabled = false;
		if (playerLeaderMarker) playerLeaderMarker.SetActive(false);
	}

	/// <summary>
	/// Replaces the label with the localized name once Initialize has stored a name key.
	/// </summary>
	void OnLocalize()
	{
		if (!string.IsNullOrEmpty(name_key))
		{
			nameLabel.text = Localization.Get(name_key);
		}
	}

	public void ShowArrow()
	{
		if (arrowSprite)
		{
			arrowSprite.SetActive(true);
		}
	}

	/// <summary>
	/// Compares the model number in StatInfo with modelId and shows the arrow only when they match.
	/// </summary>
	public void ShowArrowIf( int modelId )
	{
		if (StatInfo.No == modelId)
			ShowArrow();
	}

	public void HideArrow()
	{
		if (arrowSprite)
		{
			arrowSprite.SetActive(false);
		}
	}
}
