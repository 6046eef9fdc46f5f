/*
 * Shows one monster row in the practice list: the monster's portrait and a gauge of damage dealt
 * as a percentage of its HP.
 */
using UnityEngine;
using GameDataEnum;

public class GuildRaidPracticeSlot : MonoBehaviour {
    public HeroSlot heroSlot;
    public UISprite gauge;
    public UILabel gaugeLabel;
    
	public void Initialize(SMonsterInfo mobInfo, int mobHP, int currentHP) {
        bool nonCreatedMob = mobHP == 0 && currentHP == 0;

        float damageRate = 0.0f;
        int damageInt = 0;

        // Damage is counted only when currentHP is below mobHP. For example, 1000 and 250 give
        // 0.75, shown as 75%. Equal values, or a currentHP above mobHP, show 0.
        if(mobHP > currentHP) {
            damageRate = Mathf.Clamp01((float)(mobHP - currentHP) / mobHP);
            damageInt = Mathf.RoundToInt(damageRate * 100.0f);
        }

        if(heroSlot != null) {
            heroSlot.InitializeMob(mobInfo, true);
        }

        if(gauge != null) {
            gauge.fillAmount = nonCreatedMob ? 0.0f : damageRate;
        }
        if(gaugeLabel != null) {
            gaugeLabel.text = nonCreatedMob ? "0%" : damageInt.ToString() + "%";
        }
    }
}
