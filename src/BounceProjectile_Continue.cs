/*
 * Extends the bounce projectile for chain skills that keep going. Dead targets are skipped, and
 * when the list runs out the owner's Skill_ChainTeamContinue or Skill_ChainEnemyContinue, chosen
 * by TeamProjectile, is asked through SetFindTarget for more. ResetTargets installs a new list.
 * Hits are counted over all lists in allCount, and after MaxHitCount of them the projectile turns
 * aside, sets isOut, leaves the owner's registry through DeleteProjectileDic and ends beyond
 * GroundSize.
 */
using UnityEngine;

public class BounceProjectile_Continue : BounceProjectileController
{
	private Vector3 targetLandPos = Vector3.zero;

	private int allCount = 0;
	private bool isOut = false;
	private GameObject targetObj;

	/// <summary>
	/// Key under which the owner tracks this projectile; it is passed back in SetFindTarget and
	/// DeleteProjectileDic.
	/// </summary>
	private int projectileIndex;

	public bool TeamProjectile = false;
	
	protected override void Update ()
	{
		if (isDeaded)
		{
			if (null == particleTerminator)
			{
				Destroy(gameObject);
			}
			else
			{
				particleTerminator.PlzDestroy();
			}
		}

		// While paused after a hit, it follows the last target's x and z at 2 units per second and
		// stops within 0.5, so the next leg starts near that target.
		if(waitTime > Time.time)
		{

			if(targetObj != null)
			{
				targetLandPos.x = targetObj.transform.position.x;
				targetLandPos.z = targetObj.transform.position.z;

				Vector3 currPos = new Vector3(transform.position.x, 0, transform.position.z);
				float targetDist = Vector3.Distance(targetLandPos, currPos);
				
				if(targetDist > 0.5f)
				{
					Vector3 targetVec = ( targetLandPos - currPos ).normalized;
					
					transform.position += (targetVec * 2f * Time.deltaTime);					
				}
			}
			return;
		}

		targetLandPos = Vector3.zero;

		Vector3 dir = lastDir;;
		if (!isDeaded && !isOut)
		{
			// Advances past every dead target until a living one or the end of the list is
			// reached.
			while(true)
			{
				if(currentTarget != null)
				{
					if(currentTarget.GetComponent<PlayerController>().IsDead == true)
					{
						CurrentTargetIdx++;			
					}
					else
						break;	// 죽지 않았으면 break한다.
				}
				else
				{
					break;
				}
			}
			
			if (currentTarget)
			{
				PlayerController CurrentTargetController = currentTarget.GetComponent<PlayerController>();
				Vector3 targetPosition = CurrentTargetController ? CurrentTargetController.LandPosition : currentTarget.transform.position;
					dir = (targetPosition - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
					lastDir = dir.magnitude < 1f ? transform.forward : dir;

				targetLandPos = CurrentTargetController.LandPosition;
				targetObj = CurrentTargetController.gameObject;
			}
			else
			{
				//다른 타겟을 찾아준다.
				if(TeamProjectile == true)
					owner.GetComponent<Skill_ChainTeamContinue>().SetFindTarget(projectileIndex, targetObj);
				else
					owner.GetComponent<Skill_ChainEnemyContinue>().SetFindTarget(projectileIndex, targetObj );

				targetObj = null;

				if (currentTarget)
				{
					PlayerController CurrentTargetController = currentTarget.GetComponent<PlayerController>();
					Vector3 targetPosition = CurrentTargetController ? CurrentTargetController.LandPosition : currentTarget.transform.position;
					dir = (targetPosition - new Vector3(transform.position.x, 0, transform.position.z)).normalized;
					lastDir = dir.magnitude < 1f ? transform.forward : dir;
				}
			}
		}
		
		// Once out of hits, it no longer steers and ends when farther from the origin than
		// GroundSize.
		if(isOut)
		{
			Battle targetBattle = UtilFunctions.GetBattleScript();
			if (targetBattle)
			{
				if (transform.position.magnitude > targetBattle.GroundSize)
				{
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
					// Running out of duration also removes the projectile from the owner's
					// registry.
					if(TeamProjectile)
						owner.GetComponent<Skill_ChainTeamContinue>().DeleteProjectileDic( projectileIndex );
					else
						owner.GetComponent<Skill_ChainEnemyContinue>().DeleteProjectileDic( projectileIndex );
				}
			}
		}
	}
	
	protected override void ProcessCollide(GameObject collider)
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
			
			CurrentTargetIdx++;
			// Unlike CurrentTargetIdx, allCount survives ResetTargets, so MaxHitCount limits hits
			// across all target lists.
			allCount++;

			Speed = Mathf.Min(MaxSpeed, Speed + HitIncreaseSpeed);
			
			if (0f < NextTargetDelay)
			{
				waitTime = Time.time + NextTargetDelay;
			}
			
			// Reaching the limit turns the projectile aside, stops targeting and removes it from
			// the owner's registry; the isOut check in Update then ends it.
			if (MaxHitCount <= allCount)
			{
				transform.Rotate(0f, 45f * (UtilFunctions.GetRand() < 0.5f ? -1 : 1), 0f);
				lastDir = transform.forward;

				isOut = true;

				if (TeamProjectile == true)
				{
					owner.GetComponent<Skill_ChainTeamContinue>().DeleteProjectileDic( projectileIndex );
				}
				else
				{
					owner.GetComponent<Skill_ChainEnemyContinue>().DeleteProjectileDic( projectileIndex );
				}
			}
		}
	}

	public void SetTargets(GameObject owner, HitInfo[] inHitInfos, GameObject[] targets, int _projectileIndex)
	{
		CurrentTargetIdx = 0;
		isOut = false;
		
		this.owner = owner;
		this.targets = targets;

		// This lowers MaxHitCount on the component for good, and later calls with more targets do
		// not raise it again.
		if(targets.Length == 1)	//유니크 스킬 시나리오 2차 2절 1막 투르만 시나리오로 인하여 타겟이 한명일 때는 강제적으로 최대 타격 수를 1로 설정한다.
		   MaxHitCount = 1;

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
		projectileIndex = _projectileIndex;
	}


	/// <summary>
	/// Gives a running projectile a new target list and restarts the index at 0, keeping allCount
	/// and isOut.
	/// </summary>
	public void ResetTargets(HitInfo[] inHitInfos, GameObject[] targets)
	{
		CurrentTargetIdx = 0;
		
		this.targets = null;
		hitInfos = null;

		this.targets = targets;
		
		if(targets.Length == 1)	//유니크 스킬 시나리오 2차 2절 1막 투르만 시나리오로 인하여 타겟이 한명일 때는 강제적으로 최대 타격 수를 1로 설정한다.
			MaxHitCount = 1;
		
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
}
