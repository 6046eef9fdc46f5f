/*
 * Places a timed area buff. While its lifetime and HP last, each frame it sends a defense or
 * power-up message and adds a modifier to every PlayerController that carries its tag and is
 * within Radius. It removes the modifier from those outside Radius. When either lifetime or HP
 * runs out, it spawns the explosion effect and destroys itself. The class is marked obsolete with
 * error set, so any reference to it fails to compile.
 */
using UnityEngine;

[System.Obsolete("Deprecated", true)]
public class AgentController : MonoBehaviour
{
	public enum AgentType
	{
		BuffDef, BuffPower
	}
	public AgentType Type;
	public int HP = 100;
	public float LifeTime = 10;
	public float Radius = 5.0f;
	public float IncreaseRate = 0.3f;

	public GameObject ExplosionEffect;
	public GameObject Marker;
	Modifier modifier;

	// Use this for initialization
	void Start()
	{
		if (Marker)
		{
			// The prefab's own position and rotation act as an offset from this agent.
			GameObject marker = Instantiate(Marker, transform.position + Marker.transform.position,
				transform.rotation * Marker.transform.rotation) as GameObject;
			UtilFunctions.SetParent(marker, gameObject);
			ParticleScaler particleScaler = marker.GetComponent<ParticleScaler>();
			if (particleScaler)
			{
				// The marker's particle size is set to Radius, matching the buff area.
				particleScaler.size = Radius;
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Counts down before the check, so a LifeTime of 0 ends the agent on its first frame.
		LifeTime -= Time.deltaTime;
		if (LifeTime <= 0 || HP <= 0)
		{
			Terminate();
		}
		else
		{
			// Searches every object that carries the same tag as this agent.
			GameObject[] objs = GameObject.FindGameObjectsWithTag(tag);
			foreach (GameObject obj in objs)
			{
				PlayerController pc = obj.GetComponent<PlayerController>();
				if (Vector3.Distance(transform.position, obj.transform.position) <= Radius)
				{
					if (pc)
					{
						string setStatus = null;
						switch(Type)
						{
							case AgentType.BuffDef:
								setStatus = "OnDefenseMode";
								break;
							case AgentType.BuffPower:
								setStatus = "OnPowerupMode";
								break;
						}
						if (!string.IsNullOrEmpty(setStatus))
							obj.SendMessage(setStatus, 0.1f, SendMessageOptions.DontRequireReceiver);
						pc.AddModifier(modifier);
					}
				}
				else
				{
					if (pc)
					{
						// Each frame, targets out of range get the modifier removed, whether or
						// not it was added.
						pc.RemoveModifier(modifier);
					}
				}
			}
		}
	}

	void Terminate()
	{
		if (ExplosionEffect)
		{
			Instantiate(ExplosionEffect, transform.position + ExplosionEffect.transform.position,
				transform.rotation * ExplosionEffect.transform.rotation);
		}
		Destroy(gameObject);
	}
}
