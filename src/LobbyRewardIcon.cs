/*
 * Builds a lobby reward icon. GetRewardIconPath turns a reward type and its three string values
 * into a sprite name and also shows or hides the amount label. Initialize positions and sizes the
 * icon, and BindAction attaches a click handler.
 */
using UnityEngine;

public class LobbyRewardIcon : MonoBehaviour
{
	public Vector3[] trans;
	public UISprite rewardIcon;
	public UISprite bgImg;
	public UILabel 	amountLabel;

	private long _id;
	public long Id
	{
		get
		{
			return _id;
		}
		private set
		{
			_id = value;
		}
	}

	public void Initialize(int nPos, CSDataLibrary.REWARD_TYPE type, string value0, string value1, string value2, long _id, bool bBG = false)
	{
		// Index 0 and any index past the end of trans leave the current position unchanged.
		if(nPos > 0 && trans.Length > nPos)
		{
			transform.localPosition = trans[nPos];
		}
		
		rewardIcon.spriteName = GetRewardIconPath(type, value0, value1, value2);
		Id = _id;
		// Sizing happens only when a background image is assigned; otherwise the icon keeps its
		// current dimensions.
		if(bgImg != null)
		{
			if(type == CSDataLibrary.REWARD_TYPE.HERO)
			{
				bgImg.gameObject.SetActive(false);
				if(bBG == true)
					rewardIcon.SetDimensions(66,66);
				else
					rewardIcon.SetDimensions(55,55);
			}
			else
			{
				bgImg.gameObject.SetActive(bBG);
				rewardIcon.SetDimensions(55,55);		//mini icon
			}
		}
	}
	
	public string GetRewardIconPath(CSDataLibrary.REWARD_TYPE reward_type, string reward_value_0, string reward_value_1, string reward_value_2)
	{
		string path = string.Empty;
		int value0 = 0, value1 = 0, value2 = 0;
		// A value that fails to parse stays 0.
		int.TryParse(reward_value_0, out value0);
		int.TryParse(reward_value_1, out value1);
		int.TryParse(reward_value_2, out value2);
		
		switch(reward_type)
		{
		case CSDataLibrary.REWARD_TYPE.GOLD:
			path = "gold_icon02";
			amountLabel.gameObject.SetActive(true);
			// The amount is the third value, so a value2 of 500 shows x500.
			amountLabel.text = string.Format("x{0}", value2);
			break;
		case CSDataLibrary.REWARD_TYPE.KEY:
			path = "key_02";
			amountLabel.gameObject.SetActive(true);
			amountLabel.text = string.Format("x{0}", value2);
			break;
		case CSDataLibrary.REWARD_TYPE.HERO:
		{
			//H817400_1
			if(value0 == 817400)
			{
				path = string.Format("H{0}_{1}", value0, value1);
			}
			else
			{
				// Other hero ids read their face sprite from the character table, and int.Parse
				// here throws on a non-numeric value, unlike the TryParse calls above.
				CharacterStatInfo character = GameDataTable.Instance().GetCharacterInfo(0, int.Parse(reward_value_0), 1);
				path = character.face_path;
			}
			amountLabel.gameObject.SetActive(false);
			break;
		}
		case CSDataLibrary.REWARD_TYPE.GEM_RED:
		case CSDataLibrary.REWARD_TYPE.GEM_BLUE:
		case CSDataLibrary.REWARD_TYPE.GEM_GREEN:
		case CSDataLibrary.REWARD_TYPE.GEM_YELLOW:
		case CSDataLibrary.REWARD_TYPE.GEM_GRAY:
		case CSDataLibrary.REWARD_TYPE.GEM_RAINBOW:
		{
			string[] strGradeArray = new string[]{"Gem_R0" + value0, "Gem_B0" + value0, "Gem_G0" + value0, "Gem_Y0" + value0, "Gem_D0" + value0, "stone_rainbow"};
			// The index is the reward type's numeric value minus 15, and the names are ordered
			// red, blue, green, yellow, gray, rainbow. GEM_RED with value0 3 gives Gem_R03.
			path = strGradeArray[(int)(reward_type - 15)];
			amountLabel.gameObject.SetActive(true);
			amountLabel.text = string.Format("x{0}", value2);
			break;
		}
		case CSDataLibrary.REWARD_TYPE.GRINDER:
			path = "stone_random_02";
			amountLabel.gameObject.SetActive(false);
			break;
		case CSDataLibrary.REWARD_TYPE.EVENT_SCROLL:
			// Only value0 5 gets a sprite; other scrolls and any unlisted reward type return an
			// empty name.
			if(value0 == 5) {
				path = "unique_scroll_op";
			}
			amountLabel.gameObject.SetActive(false);
			break;
		case CSDataLibrary.REWARD_TYPE.CASH:
			path = "crystal01";
			amountLabel.gameObject.SetActive(true);
			amountLabel.text = string.Format("x{0}", value2);
			break;
		case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
			path = "soul_coin";
			amountLabel.gameObject.SetActive(true);
			amountLabel.text = string.Format("x{0}", value2);
			break;
		}
		
		return path;
	}
	
	public void BindAction(EventDelegate.Callback callBack)
	{
		UIButton button = this.gameObject.GetComponent<UIButton>();
		if (button == null) {
			return;
		}
		
		// Existing handlers are cleared, so only the latest callback runs; without a UIButton
		// nothing is bound.
		button.onClick.Clear();
		button.onClick.Add(new EventDelegate(callBack));
	}
};
