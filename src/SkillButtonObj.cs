/*
 * Switches a sub skill button between its filled look and an empty look with the cooldown fully
 * covered. The current look is kept in bSetting, so repeated calls with the same value change
 * nothing, while the long-press handler is disabled on every call.
 */
using UnityEngine;

public class SkillButtonObj : MonoBehaviour {
	public GameObject skillTextureObj;
	public UISprite cooltimeSprObj;
	public GameObject cooltimeLabelObj;
	public GameObject ReservedObj;
	public GameObject ActiveObj;
	public GameObject SkillType;
	public GameObject SkillFrameInner;

	/// <summary>
	/// Starts true, so a first Init(true) only disables the long press.
	/// </summary>
	[System.NonSerialized]
	public bool bSetting = true;
	
	public void Init(bool _setting)
	{
		gameObject.GetComponent<UIButtonLongPressEvent> ().enabled = false;

		if (bSetting != _setting) {
			if (_setting) {
				skillTextureObj.SetActive(true);
				cooltimeLabelObj.SetActive(true);
				ReservedObj.SetActive(true);
				ActiveObj.SetActive(true);
				SkillType.SetActive(true);
				SkillFrameInner.SetActive(true);
			}
			else {
				cooltimeSprObj.fillAmount = 1.0f;
				skillTextureObj.SetActive(false);
				cooltimeLabelObj.SetActive(false);
				ReservedObj.SetActive(false);
				ActiveObj.SetActive(false);
				SkillType.SetActive(false);
				SkillFrameInner.SetActive(false);
			}

			bSetting = _setting;
		}
	}
}
