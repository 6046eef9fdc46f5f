/*
 * Launches a bomb on an arc toward a target, lets it bounce on the ground until it stops, then
 * runs a fuse and blasts whatever is in range. A SetTarget overload must run first. It sets the
 * launch velocity and, in the HitInfo forms, the attacker and victim that Explosion and
 * OnTriggerEnter read. FixedUpdate moves the bomb through flight and bounces. Once the bomb rests,
 * it places the range marker and drives the fuse visuals until it calls Explosion, which sends hit
 * messages, notifies the SetNotify handler, spawns the effect and deactivates the object.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(SphereCollider))]
public class BombController : MonoBehaviour
{
	private HitInfo hitInfo;
	public bool InstantBomb = false;
	public enum eBombCondition
	{
		NONE = 0,
		INSTANT_NOT_HEIGHT,
	}
	/// <summary>
	/// Only read when InstantBomb is set: NONE calls Explosion(), while INSTANT_NOT_HEIGHT calls
	/// Explosion(false, false), a flat area blast that ignores height.
	/// </summary>
	public eBombCondition condition = eBombCondition.NONE;

	/// <summary>
	/// True after SetTarget(Vector3): OnTriggerEnter then returns at once, and Explosion sends no
	/// hit messages.
	/// </summary>
	private bool noTarget = false;
	/// <summary>
	/// Height of the bomb's center when it rests on the ground; landing, bouncing and the resting
	/// test all compare against it.
	/// </summary>
	public float centerOffset = 0.5f;
	private Vector3 velocity;
	public float LifeTime = 2f;
	public float attackRange = 2f;
	public float t = 1f;
	private float StartHitTime;

	private float Gravity = 9.8f;
	private Vector3 acceleration;

	public GameObject explosion = null;
	public GameObject areaMarker = null;
	public AudioClip BounceSound = null;

	private Vector3 initialScale;

	private GameObject marker;

	private GameObject notifyHandler;

	// Use this for initialization
	void Start () {
		transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, 0f));
		initialScale = transform.localScale;
	}
	
	void FixedUpdate () {
		
		if (transform.position.y > centerOffset || velocity.magnitude > 0.1f)
		{
			velocity += acceleration * Time.deltaTime;
			velocity += Vector3.down * Gravity * Time.deltaTime;
			// Shrinks the extra push by a factor of (1 - 10·dt) each step, so it fades within a
			// fraction of a second.
			acceleration -= acceleration * Time.deltaTime * 10f;
			Vector3 nextPos = transform.position + velocity * Time.deltaTime;
			// Only a downward crossing of the ground height counts as a landing, so the upward leg
			// after a bounce is not caught again.
			if (nextPos.y < centerOffset && velocity.y <= 0f)
			{
				if (InstantBomb)
				{
					if (condition == eBombCondition.NONE)
					{
						Explosion();
						return;
					}
					else if (condition == eBombCondition.INSTANT_NOT_HEIGHT)
					{
						// 즉시 폭발이고 핏 범위 : 임팩트 방식에 관계 없이 사방 확인
						Explosion(false, false);
						return;
					}
				}
				nextPos.y = centerOffset;
				// Bounce: speed is halved and the vertical part reflected, e.g. (2, -4, 0) becomes
				// (1, 2, 0), until speed drops to 0.1 or below.
				velocity *= 0.5f;
				velocity.y = -velocity.y;
				SoundManager.Instance().PlaySound(BounceSound, this.transform.position);
			}
			if(velocity.magnitude <= 0.1f)
			{
				StartHitTime = Time.time;

				// The marker is never cleared, so the marker and the start tutorial message happen
				// once per bomb.
				if (marker == null &&
				    areaMarker)
				{
					marker = Instantiate(areaMarker,
					                     transform.position - new Vector3(0f, 0.01f, 0f),
					                     areaMarker.transform.rotation) as GameObject;
					if (marker)
					{
						marker.transform.localScale = marker.transform.localScale * attackRange;

						Effect_ExplosionWarningRound effER = marker.GetComponent<Effect_ExplosionWarningRound>();
						if(effER)
							effER.lifeTime = LifeTime;
					}
					UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_BOMB_SKILL_START);
				}
			}

			transform.position = nextPos;
			transform.rotation = transform.rotation * Quaternion.Euler(new Vector3(0f, Time.deltaTime * -200f, 0f));
		}
		else
		{
			// Fuse with LifeTime 2: the red tint ramps up from 0 to 1.5 s, the bomb flashes for
			// the last 0.5 s, and after 2 s it makes an area blast whether or not a victim is set.
			if (StartHitTime + LifeTime < Time.time)
			{
				Explosion(false);
			}
			else if (Time.time - StartHitTime < (LifeTime - 0.5f))
			{
				float alpha = (Time.time - StartHitTime) / (LifeTime - 0.5f);
				renderer.material.SetColor("_AdditiveColor", Color.red * 0.5f * alpha);
			}
			else
			{
				// Flashes with a 0.1 s period: for the first 0.05 s it is scaled to 1.2 and tinted
				// white, and for the rest it is at normal size and tinted red.
				gameObject.transform.localScale = initialScale * ((Time.time - StartHitTime) % 0.1f < 0.05f ? 1.2f : 1f);
				renderer.material.SetColor("_AdditiveColor", ((Time.time - StartHitTime) % 0.1f < 0.05f ? Color.white : Color.red) * 0.5f);
			}
		}
	}

	/// <summary>
	/// OnlyTarget true skips the area damage while a victim is set, leaving the direct hit to
	/// OnTriggerEnter; bheight false measures enemy distance on the ground plane. The damage block
	/// reads hitInfo.Attacker, which only the HitInfo overloads of SetTarget set.
	/// </summary>
	void Explosion(bool OnlyTarget = true, bool bheight = true)
	{
		if (!noTarget && (null == hitInfo.Victim || !OnlyTarget))
		{
			GameObject[] go = UtilFunctions.GetPlayers((hitInfo.Attacker.CompareTag("Player") ? "Monster" : "Player"));

			foreach (var gOne in go)
			{
				var targetpos = transform.position;
				var gOnepos = gOne.transform.position;
				if (!bheight)
				{
					targetpos.y = 0;
					gOnepos.y = 0;
				}

				if (gOne.activeSelf && Vector3.Distance(gOnepos, targetpos) < attackRange)
				{
					// Hit
					PlayerController pc = gOne.GetComponent<PlayerController>();
					if (pc && pc.IsInvisible || !pc.bInit)
					{
						continue;
					}
					HitInfo info = hitInfo;
					info.Projectile = gameObject;
					info.Victim = pc;
					gOne.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver);
				}
			}


			// 팀포지션이 합쳐져도 같이 설정된 거리에 들어오면 때린놈 포함 해서 범위타격줌(시나리오전용 스킬때문에 만듬) 

			GameObject[] go1 = UtilFunctions.GetPlayers((hitInfo.Attacker.CompareTag("Player") ? "Player" : "Monster"));

			foreach (var gOneOne in go1)
			{
				if (gOneOne.activeSelf && Vector3.Distance(gOneOne.transform.position, transform.position) < attackRange)
				{
					// Hit
					HitInfo info = hitInfo;
					info.Victim = gOneOne.GetComponent<PlayerController>();
					gOneOne.SendMessage("OnAllyHit", info, SendMessageOptions.DontRequireReceiver);

				}
			}
		}

		if (notifyHandler)
		{
			notifyHandler.SendMessage("NotifyImpactProjectile", gameObject, SendMessageOptions.DontRequireReceiver);
		}

		if (explosion)
		{
			Instantiate(explosion, transform.position + explosion.transform.position, explosion.transform.rotation);
		}

		// Deactivating stops FixedUpdate at once, so the resting branch cannot call Explosion
		// again during the 0.5 s before destruction.
		gameObject.SetActive(false);
		Destroy(gameObject, 0.5f);
		UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_BOMB_SKILL_BOMB);
	}

	void OnTriggerEnter(Collider collider)
	{
		if (noTarget) {
			return;
		}
		// 타겟팅 된게 있으면.
		if (hitInfo.Victim != null &&
		    hitInfo.Victim.gameObject == collider.gameObject)
		{
			if (!hitInfo.Victim.IsDead && null != hitInfo.Attacker)
			{
				PlayerController target = collider.gameObject.GetComponent<PlayerController>();


				if (InstantBomb)
				{
					if (condition == eBombCondition.NONE)
					{
						// With a victim set, Explosion() skips the area blast, and the victim is
						// struck directly below: OnAllyHit if it shares the attacker's tag,
						// otherwise OnHit.
						Explosion();
					}
					else if (condition == eBombCondition.INSTANT_NOT_HEIGHT)
					{
						Explosion(false, false);
						return;
					}
					if (hitInfo.Victim.tag == hitInfo.Attacker.tag)
					{
						collider.gameObject.SendMessage("OnAllyHit", hitInfo, SendMessageOptions.DontRequireReceiver);
					}
					else
					{
						collider.gameObject.SendMessage("OnHit", hitInfo, SendMessageOptions.DontRequireReceiver);
					}
				}
				else
				{
					// Deflection: horizontal velocity is reversed and scaled by 0.1, or by 0.5 in
					// the defense states, e.g. x = 4 becomes -0.4 or -2; vertical motion is kept.
					float resitStrenth = 0.1f;

					if (target && target.StateName == "Defense" || target.StateName == "HitDefense")
						resitStrenth = 0.5f;

					if (velocity.magnitude > 0.1f)
					{
						// take hit
						velocity.x *= -1f * resitStrenth;
						velocity.z *= -1f * resitStrenth;
						
						SoundManager.Instance().PlaySound(BounceSound, this.transform.position);

						HitInfo damageInfo = new HitInfo(hitInfo.Attacker, target, 0);
						damageInfo.bNoDamageInfo = true;
						collider.gameObject.SendMessage("OnHit",
						                                damageInfo,
						                                SendMessageOptions.DontRequireReceiver);
					}
				}

			}
		}
	}

	public void SetTarget(HitInfo inHitInfo)
	{
		hitInfo = inHitInfo;
		noTarget = false;
		hitInfo.Projectile = gameObject;
		Vector3 TargetPosition = inHitInfo.Victim.gameObject.transform.position;
		EffectController ec = inHitInfo.Victim.GetComponent<EffectController>();
		if (ec)
		{
			TargetPosition = ec.CenterPosition;
		}
		Vector3 distance = TargetPosition - transform.position;
		
		// Solves p(t) = p0 + v·t − ½·g·t² for v, so the arc reaches the target after t seconds;
		// e.g. t = 1 and distance (4, 0, 0) give v = (4, 4.9, 0), which is back at y = 0 when x =
		// 4.
		velocity = distance / t + Vector3.up * 0.5f * Gravity * t;
		
		acceleration = Vector3.zero;

	}

	public void SetTarget(Vector3 targetPosition)
	{
		noTarget = true;
		Vector3 distance = targetPosition - transform.position;
		
		velocity = distance / t + Vector3.up * 0.5f * Gravity * t;
		
		acceleration = Vector3.zero;
	}

	public void SetTarget(HitInfo inHitInfo, Vector3 targetPosition)
	{
		hitInfo = inHitInfo;
		noTarget = false;
		hitInfo.Projectile = gameObject;
		Vector3 distance = targetPosition - transform.position;
		
		velocity = distance / t + Vector3.up * 0.5f * Gravity * t;
		
		acceleration = Vector3.zero;
	}
	
	public void SetNotify(GameObject handler)
	{
		notifyHandler = handler;
	}
}
