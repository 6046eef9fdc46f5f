/*
 * Extends the passive fields with settings triggered on defense. The Obsolete attribute makes
 * compilers warn on every use.
 */
using UnityEngine;

[System.Obsolete("Deprecated!")]
public class PassiveScriptDefense : PassiveScript
{
	public bool		StatusEffectWhenDefense;
	public float	StatusEffectAmount = 0.15f;
	public float	ChargeSPAmountWhenDefense;	// 방어시 차징 양
	public float	StatusEffectDuration = 5.0f;
	public GameObject	ChargeSPEffect;
}
