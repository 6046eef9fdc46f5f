/*
 * Moves a projectile across the ground plane through a list of targets in order, hitting or
 * healing each on arrival with the HitInfo at the same index. SetTargets supplies the owner and
 * both arrays, and CurrentTargetIdx indexes them together. Each frame Update steers toward the
 * current target and calls CheckCollide, which hands an arrival to ProcessCollide. ProcessCollide
 * advances the index, raises speed and turns the projectile aside once the list runs out. Setting
 * isDeaded ends it through ParticleTerminator or Destroy.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(ParticleTerminator))]
public class BounceProjectileController : MonoBehaviour
{
	protected bool isDeaded = false;
	
	// projectile이 접근할 적
	protected GameObject[] targets;
	protected int CurrentTargetIdx = 0;
	
	public float Speed = 7f;
	public float MaxSpeed = 15f;
	public float Duration = 5f;
	
	public float HitIncreaseSpeed;
	
	protected ParticleTerminator particleTerminator;
	public GameObject impactParticle;

 	protected HitInfo[] hitInfos;

	protected GameObject owner;
	public bool HealMode = false;

	public HitInfo.DamageType ForceDamageType = HitInfo.DamageType.FlyDamage;
	
	
	public float StatusAmount = 1f;
	public float StatusDuration = 10f;

	public float NextTargetDelay = 0f;
	
	public float TargetDistance = 5f;
	public float Range = 3f;
	public int MaxHitCount = 2;
	
	public bool bDurationMode;

	public bool bForceDamageType;
	protected bool bInstantMode = false;

	protected float waitTime = 0f;
	protected Vector3 lastDir = Vector3.zero;
	
	public bool enableMoveToTargetCenter = true;

	/// <summary>
	/// Null when no targets are set or the index has passed the end; steering and collision treat
	/// that as having no target.
	/// </summary>
	protected GameObject currentTarget
	{
		get
		{
			if (targets == null)
				return null;
			if (CurrentTargetIdx >= targets.Length)
				return null;
			return targets[CurrentTargetIdx];
		}
	}
	/// <summary>
	/// Pairs with currentTarget by index and gives default(HitInfo) past the end of hitInfos.
	/// </summary>
	protected HitInfo currentHitInfo
	{
		get
		{
			if (hitInfos == null)
				return default(HitInfo);
			if (CurrentTargetIdx < hitInfos.Length)
				return hitInfos[CurrentTargetIdx];
			return default(HitInfo);
		}
	}

	// Use this for initialization
	void Start ()
	{
		lastDir = transform.forward;
		particleTerminator = GetComponent<ParticleTerminator>();
	}
	
	// Update is called once per frame
	protected virtual void Update ()
	{
		if (isDeaded)
		{
			if (null == particleTerminator)
			{
				Destroy(gameObject);
			}
			else
				particleTerminator.PlzDestroy();
		}

		// During the NextTargetDelay pause after a hit, the projectile does not move until
		// waitTime.
		if (waitTime > Time.time) return;

		Vector3 dir = lastDir;;
		if (!isDeaded)
		{
			if (currentTarget)
			{
				PlayerController currentTargetController = currentTarget.GetComponent<PlayerController>();
				Vector3 targetPosition = currentTargetController ? currentTargetController.LandPosition : currentTarget.transform.position;
				// Steering uses the projectile's position with y set to 0, so its height does not
				// change the heading.
				dir = (targetPosition - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
				lastDir = dir.magnitude < 1f ? transform.forward : dir;
			}
			else
			{
				// 타켓이 없으면 맵 밖으로 벗어나도록 뿌림
				Battle targetBattle = UtilFunctions.GetBattleScript();
				if (targetBattle)
				{
					// Without a target it keeps its last heading and ends once it is farther from
					// the world origin than GroundSize.
					if (transform.position.magnitude > targetBattle.GroundSize)
						isDeaded = true;
				}
			}
		}

		transform.position = transform.position + (dir * Speed * Time.deltaTime);

		if (!isDeaded)
		{
			CheckCollide();
			if (bDurationMode)
			{
				Duration -= Time.deltaTime;
				if (Duration < 0f)
				{
					isDeaded = true;
				}
			}
		}
	}
	
	public void SetTargets(GameObject owner, HitInfo[] inHitInfos, GameObject[] targets)
	{
		this.owner = owner;
		this.targets = targets;
		hitInfos = inHitInfos;
		for(int i=0; i<hitInfos.Length; ++i)
		{
			hitInfos[i].Projectile = gameObject;
			if (bForceDamageType)
			{
				hitInfos[i].bForceDamageMotion = true;
				hitInfos[i].Type = ForceDamageType;
			}
		}
	}

	public void CheckCollide()
	{
		if (currentTarget)
		{
			PlayerController CurrentTargetController = currentTarget.GetComponent<PlayerController>();
			Vector3 targetPosition = CurrentTargetController ? CurrentTargetController.LandPosition : currentTarget.transform.position;
			float targetDist = (targetPosition - new Vector3(transform.position.x, 0, transform.position.z)).magnitude;
			// Arrival is a horizontal distance within the SphereCollider radius, not a physics
			// trigger.
			if (targetDist <= GetComponent<SphereCollider>().radius)
			{
				ProcessCollide(currentTarget);
			}
		}
		else
		{
			// 타겟이 없는경우 맵크기 비례해서 못맞추면 지우는걸로.
			Battle targetBattle = UtilFunctions.GetBattleScript();
			// This bound is twice GroundSize, or 10 with no Battle, so when a Battle exists the
			// GroundSize test in Update ends the projectile first.
			float targetDist = targetBattle ? targetBattle.GroundSize * 2f : 10f;
			if (transform.position.magnitude > targetDist)
			{
				isDeaded = true;
			}
		}
	}

	protected virtual void ProcessCollide(GameObject collider)
	{
		if (isDeaded) return;
		if (bInstantMode) return;

		if (collider == currentTarget)
		{
			GameObject target = collider;
			
			if (impactParticle)
			{
				Instantiate(impactParticle, collider.transform.position, collider.transform.rotation);
			}
				
			if (HealMode)
			{
				// 치료.
				PlayerController pc = target.GetComponent<PlayerController>();
				if (pc)
				{
					HITReportInfo heal = new HITReportInfo(currentHitInfo.Damage, currentHitInfo, Skill.EffectType.None);
					target.SendMessage("OnHeal", heal, SendMessageOptions.DontRequireReceiver);
					if (owner != null)
						owner.SendMessage("OnAllyHeal", pc, SendMessageOptions.DontRequireReceiver);
				}
			}
			else
			{
				target.SendMessage("OnHit", currentHitInfo, SendMessageOptions.DontRequireReceiver);
			}	
			
			// Advancing the index moves both currentTarget and currentHitInfo to the next pair.
			// Speed grows by HitIncreaseSpeed per hit, capped at MaxSpeed; e.g. 7 plus 3 per hit
			// with MaxSpeed 15 gives 10, 13, 15.
			CurrentTargetIdx++;

			Speed = Mathf.Min(MaxSpeed, Speed + HitIncreaseSpeed);
			
			if (0f < NextTargetDelay)
			{
				waitTime = Time.time + NextTargetDelay;
			}

			if (currentTarget == null)
			{
				transform.Rotate(0f, 45f * (UtilFunctions.GetRand() < 0.5f ? -1 : 1), 0f);
				lastDir = transform.forward;
				// The projectile ends here only if the list runs out after exactly MaxHitCount
				// hits. Otherwise it flies on after a random ±45° turn until the distance or
				// duration checks end it.
				if (MaxHitCount == CurrentTargetIdx)
				{
					isDeaded = true;
				}
			}
		}
	}
}
