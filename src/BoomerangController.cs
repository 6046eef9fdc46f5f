/*
 * Flies a projectile along a loop that starts and ends at its spawn point and hits objects of the
 * opposing tag it touches, or heals them in HealMode. SetTarget must run before any contact, since
 * OnTriggerEnter reads the attacker from the stored HitInfo. When the loop completes, or Duration
 * runs out in bDurationMode, Update hands the object to its ParticleTerminator or destroys it.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(ParticleTerminator))]
[System.Obsolete("Deprecated", true)]
public class BoomerangController : MonoBehaviour
{
	private bool isDeaded;
	
	public float Speed = 7f;
	public float Duration = 5f;
	private float rotationSpeed;

	public float rotationAcceleration = 1f;
	
	private ParticleTerminator particleTerminator;
	public GameObject impactParticle;

	public float InitialRotationSpeed = 0f;

 	private HitInfo hitInfo;

	public bool HealMode = false;

	public HitInfo.DamageType ForceDamageType = HitInfo.DamageType.FlyDamage;

	public EStatusType Status = EStatusType.Max;
	public float StatusAmount = 1f;
	public float StatusDuration = 10f;
	
	public float TargetDistance = 5f;
	public float Range = 3f;
	public int MaxHitCount = 2;
	
	public bool bDurationMode;

	public bool bForceDamageType;
	private bool bInstantMode;
	
	public bool enableMoveToTargetCenter = true;
	Vector3 startPos = Vector3.zero;

	float CurrentDist = 0f;

	// Use this for initialization
	void Start ()
	{
		particleTerminator = GetComponent<ParticleTerminator>();
		rotationSpeed = InitialRotationSpeed;
		startPos = transform.position;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (isDeaded)
		{
			if (null == particleTerminator)
			{
				Destroy(gameObject);
			}
			else
				particleTerminator.PlzDestroy();
			return;
		}

		

		rotationSpeed += 0.005f * rotationAcceleration;

		CurrentDist += Speed * Time.deltaTime;
		// Path progress is 0 at launch and 1 once CurrentDist reaches TargetDistance.
		float targetRate = CurrentDist / TargetDistance;
		float curveWeight = Mathf.Sin(Mathf.PI * targetRate);
		float rotWeight = Mathf.Sin(2 * Mathf.PI * targetRate);

		// Offsets from startPos use the current facing. At progress 0.25 the projectile is
		// 0.71·TargetDistance ahead and 0.3·TargetDistance to the right. At 0.5 it is
		// TargetDistance ahead on the center line, at 0.75 it is coming back on the left, and at 1
		// it is back at startPos.
		transform.position = startPos + (transform.forward.normalized * curveWeight * TargetDistance)
			+ (transform.right * rotWeight * TargetDistance * 0.3f);
		if (targetRate >= 1f)
		{
			isDeaded = true;
		}
		if (bDurationMode)
		{
			Duration -= Time.deltaTime;
			if (Duration < 0f)
			{
				isDeaded = true;
			}
		}
	}

	public void SetTarget(HitInfo inHitInfo)
	{
		hitInfo = inHitInfo;
		hitInfo.Projectile = gameObject;

		if (bForceDamageType)
		{
			hitInfo.bForceDamageMotion = true;
			hitInfo.Type = ForceDamageType;
		}
	}

	void OnTriggerEnter(Collider collider)
	{
		if (isDeaded) return;
		if (bInstantMode) return;
		// Hits go only to the tag opposite the attacker's.
		string FindTag = hitInfo.Attacker.tag == "Player" ? "Monster" : "Player";
		if (collider.gameObject.tag == FindTag)
		{
			GameObject target = collider.gameObject;

			if (bForceDamageType)
			{
				hitInfo.Type = ForceDamageType;
			}
			if (HealMode)
			{
				// 치료.
				PlayerController pc = target.GetComponent<PlayerController>();
				if (pc)
				{
					HITReportInfo heal = new HITReportInfo(hitInfo.Damage, hitInfo, Skill.EffectType.None);
					target.SendMessage("OnHeal", heal);
				}
			}
			else
			{
				target.SendMessage("OnHit", hitInfo);				
				// A status effect is applied only when bForceDamageType is set and Status is not
				// Max.
				if (bForceDamageType && Status != EStatusType.Max)
				{
					PlayerController pc = target.GetComponent<PlayerController>();
					if (pc)
					{
						pc.ActiveStatus(Status, StatusAmount, StatusDuration);
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds the two directions from start that pass 1° outside the tangents to a circle around
	/// center, returned in l_line and r_line. For example, radius 1 at distance 2 gives asin(0.5) =
	/// 30°, so the lines lie at ±31°. The left line is returned when its angle to the start→end
	/// direction is no more than its angle to the center direction; otherwise the right line is
	/// returned.
	/// </summary>
	Vector3 GetOutsideDir(Vector3 start, Vector3 end, Vector3 center, float radius, out Vector3 l_line, out Vector3 r_line)
	{
		Vector3 result;;
		Vector3 se = Vector3.Normalize(center - start);
		Vector3 dir = Vector3.Normalize(end - start);

		float sc = Vector3.Distance(center, start);

		float bb = Mathf.Asin(Mathf.Min(1f, radius/sc));;
		float rot = (bb/Mathf.PI) * 180f;

		l_line = Quaternion.AngleAxis(rot + 1f, Vector3.up) * se;
		result = l_line;

		float lsedir = Mathf.Acos(Vector3.Dot(result, se));
		float ldir = Mathf.Acos(Vector3.Dot(result, dir));

		r_line = Quaternion.AngleAxis(lsedir/Mathf.PI * 180f * -2f, Vector3.up) * result;

		if (ldir > lsedir)
		{
			result = r_line;
		}

		return result;
	}
}
