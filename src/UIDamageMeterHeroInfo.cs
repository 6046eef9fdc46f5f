/*
 * Shows one hero's row in a damage meter: a portrait, a level, a frame colored by element, a fill
 * bar and a damage number. Init resets the bar and the label to zero. UpdateDPS sets the fill,
 * stores the damage and hides the label while damage is zero or less. UpdateDieHeroDPS changes
 * only the fill. The meter sorts rows by the public damage field.
 */
using UnityEngine;

public class UIDamageMeterHeroInfo : MonoBehaviour
{
	public UITexture faceTexture;
	public UILabel levelLabel;
	public UISprite propSprite;
	public UISprite disabelSprite;

	public UISprite hp;
	public UILabel damageLabel;

	[HideInInspector]
	public bool bDie = false;

	public int damage;

	public void Init(string _face, CSDataLibrary.PROPERTY_TYPE _prop, int level, int trans_level)
	{
		faceTexture.mainTexture = AssetBundleManager.Instance().GetIcon(_face);
		levelLabel.text = level.ToString();

		// A property type not listed below leaves the frame sprite name empty.
		string _frame = string.Empty;
		if (_prop == CSDataLibrary.PROPERTY_TYPE.Dark)
			_frame = "frame_color(1)";
		else if (_prop == CSDataLibrary.PROPERTY_TYPE.Fire)
			_frame = "frame_color(2)";
		else if (_prop == CSDataLibrary.PROPERTY_TYPE.Water)
			_frame = "frame_color(3)";
		else if (_prop == CSDataLibrary.PROPERTY_TYPE.Forest)
			_frame = "frame_color(4)";
		else if (_prop == CSDataLibrary.PROPERTY_TYPE.Light)
			_frame = "frame_color(5)";
		
		propSprite.spriteName = _frame;
		propSprite.gameObject.SetActive(true);

		hp.fillAmount = 0;
		damageLabel.text = "0";
	}

	public void UpdateDPS(float amount, int _damage)
	{
		hp.fillAmount = amount;
		
		damage = _damage;

		// Zero or negative damage hides the label instead of showing "0".
		if (_damage > 0)
		{
			if (!damageLabel.gameObject.activeSelf)
				damageLabel.gameObject.SetActive(true);

			damageLabel.text = damage.ToString();
		}
		else
		{
			damageLabel.gameObject.SetActive(false);
		}
	}

	public void UpdateDieHeroDPS(float _amount)
	{
		hp.fillAmount = _amount;
	}
}
