/*
 * Shows a capped stack counter as a ring of particle effects around this object. Initialize resets
 * the count and pre-spawns the hidden effects once. AddCount raises the count up to stackCount and
 * spaces the active effects evenly around the vertical axis. Reset zeroes the count and ends the
 * effects, and Update spins the active ones.
 */
using UnityEngine;

public class PassiveStack : MonoBehaviour
{
	public enum StackType
	{
		None,
		AttackPoint,
		HPTarget,
		HPTargetMaximum,
		ignoreDef,
		Critical,
		StatusEffect,
		FixedDamage,
	}
	
	
	public int stackCount;
	public StackType passiveType;
	public GameObject stackEffect;
	public GameObject	effect;
	public GameObject	projectile;
	public float Speed = 1.0f;
	/// <summary>
	/// Holds one slot per possible stack. The array is created only once, by the first Initialize
	/// that has a stackEffect.
	/// </summary>
	ParticleTerminator[] effects;
			
	/// <summary>
	/// Stays between 0 and stackCount.
	/// </summary>
	int curCount;
	
	// Use this for initialization
	public void Initialize () 
	{
		curCount = 0;

		// Later Initialize calls reuse the existing array and only reset the count.
		if (stackEffect != null && effects == null)
		{
			int stackLine = stackCount;
			effects = new ParticleTerminator[stackLine];
			for (int i = 0 ; i < stackLine; ++i)
			{
				GameObject stackEffect_ = Instantiate(stackEffect) as GameObject;
                stackEffect_.transform.parent = gameObject.transform;
				effects[i] = stackEffect_.GetComponent<ParticleTerminator>();
				effects[i].gameObject.SetActive(false);		
			}
		}		
	}
	
	public void AddCount()
	{
		++curCount;
		if (curCount > stackCount)
		{
			curCount = stackCount;
		}

		if (effects != null)
		{
			for (int i = 0; i < curCount; ++i)
			{
				// Slots emptied after Reset are spawned again here.
				if (!effects[i])
				{
					GameObject stackEffect_ = Instantiate(stackEffect) as GameObject;
					stackEffect_.transform.parent = gameObject.transform;
					effects[i] = stackEffect_.GetComponent<ParticleTerminator>();
				}
				if (effects[i])
				{
					effects[i].gameObject.SetActive(true);		
					effects[i].Play();
					
					// With 3 stacks the step is 360 / 3 = 120, giving angles 0, 120 and 240.
					// Integer division makes 7 stacks step by 51.
					Quaternion quat = Quaternion.Euler(0f, ((360 / curCount) * i), 0f);
					
					// The prefab's own position serves as the offset from this object.
					effects[i].transform.position = transform.position + stackEffect.transform.position;
					effects[i].transform.rotation = stackEffect.transform.rotation * quat;
				}
			}
		}
	}
	
	public void Reset()
	{
		curCount = 0;

		if (effects != null)
		{
			for (int i = 0; i < stackCount; ++i)
			{
				if (effects[i])
				{
					// The effects are destroyed or recycled; AddCount makes again any that
					// were destroyed.
					effects[i].PlzDestroy();
				}
			}
		}
	}
	
	void Update()
	{
		if (effects == null)	return;
		
		for (int i = 0; i < effects.Length && i < curCount; i++)
		{
			if (effects[i] == null)
			{
				continue;
			}
			
			// Speed 1 turns each effect a full circle per second.
			effects[i].transform.Rotate(0f, 360 * Speed * Time.deltaTime, 0f);
		}
	}
}
