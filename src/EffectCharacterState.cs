using UnityEngine;

/// <summary>
/// State markers shown over a character (groggy, vengeance, aggro, defense, attack up); one child
/// effect per type, placed at the given position while the state lasts.
/// </summary>
public class EffectCharacterState : MonoBehaviour
{
	public enum TYPE
	{
		Groggy,
		Vengeance,
		Aggro,
		Defense,
		AttackUp,
	}

	// Indexed by TYPE.
	public GameObject[] stateEffects;

	public void Create(TYPE type, Vector3 position)
	{
		GameObject effect = GetEffect(type);
		if (effect == null)
			return;

		effect.transform.position = position;
		effect.SetActive(true);
	}

	public void End(TYPE type)
	{
		GameObject effect = GetEffect(type);
		if (effect == null)
			return;

		effect.SetActive(false);
	}

	protected GameObject GetEffect(TYPE type)
	{
		int index = (int)type;
		if (stateEffects == null || index >= stateEffects.Length)
			return null;

		return stateEffects[index];
	}
}
