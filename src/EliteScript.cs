/*
 * Gives a player an elite behaviour chosen by Type. With an aura type, it makes nearby same-tag
 * players invincible while the owner can act. With a grow type, it boosts the owner's attack each
 * time a same-tag player dies. Initialize must run before the first Update because Update reads
 * the cached PlayerController without a null check. The obsolete attribute is set with its error
 * flag on, so any reference to this type fails to compile.
 */
using UnityEngine;

[System.ObsoleteAttribute("Depreacted", true)]
public class EliteScript : MonoBehaviour
{
	public EliteType Type = EliteType.None;
	public bool ExcludeSelf = false;
	public float Amount = 1.0f;
	public float Radius = 1.0f;
	[SerializeField]
	[EnumFlagsAttribute(typeof(EliteAllowFlags))]
	public int AllowFlags = -1;
	public GameObject RadiusEffect = null;
	public GameObject Effect = null;

	/// <summary>
	/// This is the spawned instance of the RadiusEffect prefab. UpdateAura shows it or hides it to
	/// match whether the aura is active.
	/// </summary>
	GameObject radiusEffect = null;

	PlayerController PC;
	private float auraLastTime = 0.0f;
	/// <summary>
	/// This holds the number of living same-tag players from the previous grow check. It stays 0
	/// until the first check, so nothing is granted on that frame.
	/// </summary>
	int lastCount = 0;

	public bool IsAllow(EliteAllowFlags flag)
	{
		return (0 != (AllowFlags & (int)flag));
	}

	public void Start()
	{
		if(RadiusEffect)
		{
			GameObject effectObj = Instantiate (RadiusEffect, transform.position, transform.rotation) as GameObject;
			// The effect messages use DontRequireReceiver, so a prefab without SetTarget or
			// SetSize handlers spawns without errors.
			effectObj.SendMessage("SetTarget", gameObject, SendMessageOptions.DontRequireReceiver);
			effectObj.SendMessage("SetSize", Radius, SendMessageOptions.DontRequireReceiver);
			radiusEffect = effectObj;
		}
	}

	public void Initialize()
	{
		PC = gameObject.GetComponent<PlayerController>();
	}

	void Update()
	{
		if (PC.IsDead) return;
		switch (Type) {
		case EliteType.Aura_Invincibility:
			UpdateAura();
			break;
		case EliteType.Grow_AttackSpeed:
		case EliteType.Grow_AttackPoint:
			UpdateGrow();
			break;
		}
	}

	void UpdateAura()
	{
		// The aura, and its visual, are off while the owner is stoned, held in the air, groggy,
		// frozen or dead.
		bool isActive = !(
			PC.IsStone || PC.IsAirHolding || PC.IsGroggy || PC.IsFrozen || PC.IsDead);
		if( radiusEffect)
		{
			radiusEffect.SetActive(isActive);
		}
		if(false == isActive) return;

		// The tag scan runs at most once every 0.1 seconds, not every frame.
		if (Time.time - auraLastTime >= 0.1f) {
			GameObject[] objs = GameObject.FindGameObjectsWithTag(tag);
			foreach (GameObject obj in objs) {
				if (obj == null)
					continue;
				if (ExcludeSelf && obj == gameObject)
					continue;
				PlayerController targetPC = obj.GetComponent<PlayerController>();
				if (targetPC == null || targetPC.IsDead)
					continue;

				// The target's collider radius is added to the range. For example, with Radius 3
				// and a skin radius of 0.5, a target counts as inside up to 3.5 units away.
				if (Vector3.Distance (targetPC.LandPosition, PC.LandPosition) <= Radius + targetPC.skinCollider.radius) {
					targetPC.OnActiveStatus (EStatusType.Invincibility, 0.0f, 1.0f, 0.0f, 1.0f, Effect);
				}
			}
			auraLastTime = Time.time;
		}
	}
	
	void UpdateGrow()
	{
		// count
		int elites = 0;
		GameObject[] objs = GameObject.FindGameObjectsWithTag(tag);
		foreach(GameObject obj in objs)
		{
			if(obj == null)
				continue;
			PlayerController targetPC = obj.GetComponent<PlayerController>();
			if(targetPC == null || targetPC.IsDead)
				continue;
			
			elites++;
		}
		
		// Only a drop pays out, one status per lost player. For example, going from 5 to 3 applies
		// the boost twice. A rise makes lastCount - elites negative, so the loop runs zero times.
		if(0 < lastCount && lastCount != elites)
		{
			for(int i=0; i < lastCount - elites; ++i)
			{
				switch (Type) {
				case EliteType.Grow_AttackSpeed:
					PC.OnActiveStatus(EStatusType.AttackSpeedUp, Amount, 99999.0f, 0.0f, 1.0f, Effect);
					break;
				case EliteType.Grow_AttackPoint:
					PC.OnActiveStatus(EStatusType.AttackPointUp, Amount, 99999.0f, 0.0f, 1.0f, Effect);
					break;
				}
			}
		}


		lastCount = elites;
	}
}
