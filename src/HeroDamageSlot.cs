/*
 * Shows one hero's damage as a number and as a gauge filled by its share of the total damage.
 */
using UnityEngine;

using DarkTonic.MasterAudio;

public class HeroDamageSlot : MonoBehaviour {
	public UISprite expGauge;
	public UILabel damageLabel;

	public int damage;

	public void Initialize(int _damage, long totalDamage)
	{
		damageLabel.gameObject.SetActive(true);
		damageLabel.text = _damage.ToString();

		damage = _damage;

		// For example, 250 out of 1000 gives a fill of 0.25.
		float progress = (float)_damage / (float)totalDamage;

		expGauge.fillAmount = progress;
	}
}
