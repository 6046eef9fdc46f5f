/*
 * Flies a projectile along its facing, speeding up and bending toward a target, and delivers a hit
 * or heal on trigger contact. A SetTarget call comes first: the HitInfo form homes on the victim,
 * while the point forms fly to a spot and impact within 0.5 units. PierceShot passes through
 * enemies on a per-target timer; bDurationMode hops to the next unhit enemy after each impact.
 * isDeaded defers destruction to the next FixedUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof (Rigidbody))]
[RequireComponent (typeof (ParticleTerminator))]
[RequireComponent (typeof (SphereCollider))]
public class ProjectileController : MonoBehaviour {

	/// <summary>
	/// Set by Impact and by the duration and range checks; the object is destroyed on the following
	/// FixedUpdate.
	/// </summary>
	private bool isDeaded = false;
	private float rotationSpeed = 0f;
	private ParticleTerminator particleTerminator = null;

	public bool 	enableMoveToTargetCenter = true;   // 타겟의 중심으로 이동하는가? (false times : target의 position)
	public bool 	PierceShot = false;                // 관통형 발사체?
	public float    PierceShotInterval = 1f;           // 동일 타겟 공격 간격
	public int      PierceShotMaxCount = 4;            // 동일 타겟 공격 가능 횟수
	public GameObject impactParticle = null;           // 타격형 파티클
	public float Speed = 7f;                           // 추적시 속도
	public float MaxSpeed = 15f;                       // 추적시 최대 속도
	public float Acceleration = 0.1f;                  // 추적체의 가속도

	public float InitialRotationSpeed = 0f;            // 화살표 초기 회전 속도
	public float Duration = 5f;                        // 지속형 시간
	public float rotationAcceleration = 1f;            // 가속도 증가

	public bool HealMode         = false;              // 치료모드?
	public bool bDurationMode    = false;              // 지속형
	public bool bForceDamageType = false;              // 강제로 데미지 형태로 공격한다.
	public HitInfo.DamageType ForceDamageType = HitInfo.DamageType.FlyDamage; // 강제적으로 사용하는 데미지 형태

	public bool StatusEffectEnable = false;   // 스테이터스 추가
	public float StatusAmount = 1f;           // 액수 증가
	public float StatusDuration = 10f;        // 지속 시간;

	public Vector3[] IndexRotation          ; // 인덱스별 회전

	GameObject Target = null;            // 타겟
	Vector3 TargetPosition = Vector3.zero;
	HitInfo           hitInfo;           // 타겟 히트 정보
	bool              bInstantMode;      // 즉시 히트
	GameObject        HandleObject;      // 타격 알림을 받을 오브젝트

	private float startTime = 0f;

	private struct HitObjectInfo
	{
		public GameObject go;
		public float HitTime;				// 타격 시간
		public int Count;					// 타격 카운트
        public HitObjectInfo(GameObject inGo, float inHitTime)
        {
            go = inGo;
            HitTime = inHitTime;
            Count = 1;
        }
	}

	/// <summary>
	/// Targets already struck: per-target hit time and count in pierce mode, the visited set for
	/// duration-mode hopping.
	/// </summary>
	List<HitObjectInfo> hitList = new List<HitObjectInfo>();
	void Start()
	{
		particleTerminator = GetComponent<ParticleTerminator>();
		rotationSpeed = InitialRotationSpeed;
		startTime = Time.time;
	}

	void FixedUpdate()
	{
		if (isDeaded)
		{
			// Without a ParticleTerminator, Destroy runs instead of PlzDestroy.
			if(null == particleTerminator)
				Destroy(gameObject);
			else
				particleTerminator.PlzDestroy();
			return;
		}

		// 타겟 체크
		if(!PierceShot && Target)
		{
			PlayerController playerController = Target.GetComponent<PlayerController>();
			// Follows the living target each step, so the target needs an EffectController. Once
			// the victim dies the target is dropped, and later steps impact only if the projectile
			// comes within 0.5 of the last point.
			TargetPosition = Target.GetComponent<EffectController>().CenterPosition;
			// 타겟이 없다면
			if(playerController && playerController.IsDead)
				Target = null;
		}
		else if(Vector3.Distance(TargetPosition, transform.position) < 0.5f && !isDeaded)
			Impact();

		// 회전 가속도
		rotationSpeed += 0.005f * rotationAcceleration * Time.deltaTime / 0.016666668f;

		// 회전
		if (!PierceShot)
		{
			// The turn factor grows by 0.005 times rotationAcceleration per 60 fps frame, so at 1
			// it gains 0.3 a second and, from 0, reaches 1 after about 3.3 seconds, where Slerp
			// turns straight onto the point. Steering runs while a target exists, and for the
			// first second toward TargetPosition without one.
			if(Target || (Time.time - startTime) < 1f)
			{
				Vector3 v = TargetPosition - transform.position;
				// Skips the turn when already on the point, where LookRotation would get a zero
				// vector.
				if(0.01f < v.magnitude)
				{
					transform.rotation = Quaternion.Slerp(
						transform.rotation,
						Quaternion.LookRotation(v),
						rotationSpeed);
				}
			}
		}

		// 이동
		transform.position = transform.position + transform.forward.normalized * Speed * Time.deltaTime;
		
		// 속도 증가
		Speed += Speed * Time.deltaTime * Acceleration;
		// Growth compounds: Speed 7 with Acceleration 0.1 and a 0.02 step becomes 7.014, about 10
		// percent a second, until MaxSpeed.
		Speed = Mathf.Min(Speed, MaxSpeed);

		if(bDurationMode)
		{
			// Counts down the public Duration field itself, so this instance consumes its own
			// setting.
			Duration-= Time.deltaTime;
			if(Duration < 0f)
            {
				isDeaded = true;
            }
		}

		if(PierceShot)
		{
            // Piercing shots end once more than 30 units from the world origin on the ground
            // plane, ignoring height.
            if (new Vector3(transform.position.x, 0f, transform.position.z).magnitude > 30f)
            {
                isDeaded = true;
            }
		}
 	}

	//...... Shot Projectile .....//////////////////////////////////////////////////////////////////
	public void SetTarget(HitInfo inHitInfo)
	{
        hitInfo = inHitInfo;
        hitInfo.Projectile = gameObject;

		if(inHitInfo.Victim != null)
		{
			Target = inHitInfo.Victim.gameObject;
			// Only here does a forced type also set bForceDamageMotion; Impact and the trigger
			// path reapply just the type.
			if(bForceDamageType)
			{
				hitInfo.bForceDamageMotion = true;
				hitInfo.Type = ForceDamageType;
			}
        }
	}
	public void SetTarget(GameObject pos)
	{
		// Instant mode: trigger contacts are ignored and only reaching the point impacts; with no
		// Target, Impact just notifies and ends the shot.
		bInstantMode = true;
		TargetPosition = pos.transform.position;
	}
	public void SetTarget(Vector3 pos)
	{
		bInstantMode = true;
		TargetPosition = pos;
	}
	public void SetNotify(GameObject handleObject)
	{
		HandleObject = handleObject; 
	}
    public void SetIndex(int index)
    {
        // Indices past the end of IndexRotation are ignored; a match adds that extra rotation.
        if (IndexRotation != null && index < IndexRotation.Length)
        {
            Vector3 rotation = IndexRotation[index];
            transform.Rotate(rotation);
        }
    }
	//...... Shot Projectile .....//////////////////////////////////////////////////////////////////

	void Impact()
	{
		if(HandleObject != null)
		{
			HandleObject.SendMessage("NotifyImpactProjectile", gameObject, SendMessageOptions.DontRequireReceiver);
		}
		// Pierce and duration shots survive an impact; others die on the next step.
		if(!bDurationMode && !PierceShot)
			isDeaded = true;

        if (Target)
        {
            if (impactParticle)
            {
                // The prefab's own position is added as a world-space offset, and its rotation is
                // combined with the projectile's.
                GameObject go = (GameObject)Instantiate(impactParticle,
                    transform.position + impactParticle.transform.position,
                    impactParticle.transform.rotation * transform.rotation);
                go.SendMessage("SetTarget", Target, SendMessageOptions.DontRequireReceiver);
            }
            hitInfo.Victim = Target.GetComponent<PlayerController>();
            if (bForceDamageType)
            {
                hitInfo.Type = ForceDamageType;
            }
            hitInfo.Attacker.gameObject.SendMessage("OnImpactProjectile", hitInfo, SendMessageOptions.DontRequireReceiver);

            // Duration chaining: the struck target joins hitList and the first enemy of the
            // attacker's opposing tag not yet hit becomes Target; the shot ends when none remains.
            if (bDurationMode && !PierceShot)
            {
                hitList.Add(new HitObjectInfo(Target, Time.time));
                Target = null;
                foreach (var enemy in UtilFunctions.GetPlayers(hitInfo.Attacker.CompareTag("Player") ? "Monster" : "Player"))
                {
                    if (hitList.Exists(x => x.go == enemy))
                        continue;
                    Target = enemy;
                    break;
                }
                if (Target == null)
                {
                    isDeaded = true;
                }
            }
        }
	}

	/// <summary>
	/// Runs every physics step while overlapping, which is why pierce hits are throttled through
	/// hitList.
	/// </summary>
	void OnTriggerStay(Collider collider)
	{
		if(isDeaded) return;
		if(bInstantMode) return;
		if(hitInfo.Attacker == null) return;
        PlayerController playerController = collider.gameObject.GetComponent<PlayerController>();
        if (playerController && playerController.IsInvisible)
        {
            return;
        }
        bool isAttackObject = false;
		string enemyTag = hitInfo.Attacker.EnemyTag;
		if(HealMode)
			enemyTag = hitInfo.Attacker.MemberTag;

		if(PierceShot)
		{
			isAttackObject = (collider.gameObject.CompareTag(enemyTag));
			if(isAttackObject)
			{
                int index = hitList.FindIndex(x => x.go == collider.gameObject);
				// First touch records Count 1 and hits; later touches hit only after
				// PierceShotInterval and while Count is below PierceShotMaxCount. With interval 1
				// and max 4 a lingering enemy is hit near 0, 1, 2 and 3 seconds, then no more.
				if(index == -1)	// No data
					hitList.Add(new HitObjectInfo(collider.gameObject, Time.time));
				else if(Time.time < hitList[index].HitTime + PierceShotInterval)
					isAttackObject = false;
				else if(hitList[index].Count < PierceShotMaxCount)
				{
				    // List indexing yields struct copies, so the changed entry must be written
				    // back.
				    HitObjectInfo tempInfo = hitList[index];
				    tempInfo.HitTime = Time.time;
				    tempInfo.Count++;
				    hitList[index] = tempInfo;
				}
				else
				{
					isAttackObject = false;
				}
			}
			
		}
		else
		{
			// Non-piercing shots hit only their current Target; duration mode also skips targets
			// already hit and anything sharing the attacker's tag.
			isAttackObject = (collider.gameObject == Target);
			if(bDurationMode)
			{
				isAttackObject = isAttackObject && !hitList.Exists(x => x.go == collider.gameObject);
				isAttackObject = isAttackObject && (collider.gameObject.tag != hitInfo.Attacker.tag);
			}
		}


		if(isAttackObject)
		{
			// For pierce shots the enemy just struck becomes Target so Impact spawns its effect
			// there.
			Target = collider.gameObject;

			if(bForceDamageType) hitInfo.Type = ForceDamageType;

			if(HealMode)
			{
				PlayerController Victim = Target.GetComponent<PlayerController>();
				if(Victim)
				{
					HITReportInfo report = new HITReportInfo();
					// The heal amount comes from the hit's Damage value; the number is shown
					// unless bNoDamageInfo is set.
					report.value = hitInfo.Damage;

					Victim.OnHeal(report, !hitInfo.bNoDamageInfo);

					if(hitInfo.Attacker != null)
					{
						hitInfo.Victim = Victim;
						hitInfo.Attacker.SendMessage("OnHealTarget", hitInfo, SendMessageOptions.DontRequireReceiver);
					}						
				}
			}
			else
			{
				if(Target != null)
					hitInfo.Victim = Target.GetComponent<PlayerController>();

				Target.SendMessage("OnHit", hitInfo);
			}

			Impact();
		}
	}
}
