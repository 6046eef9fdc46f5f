/*
 * Summons allied units. Start looks up the summon's stats for SummonId at the owner's star rate
 * and level, and takes its prefab from the battle cache or loads it asynchronously. Each attack
 * event, while live summons are below SummonMaxCount, queues SummonCount summons at random spots
 * around the target or owner. Each spot is queued either directly through SummonOne or through a
 * projectile whose impact calls NotifyImpactProjectile. Update instantiates due entries, sets them
 * up as minions on the owner's side, and calls SummonAfter once the queue empties; SetupStatus and
 * SummonAfter are the hooks subclasses change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Skill_Summon : Skill
{
	public GameObject SummonProjectileBone;
	public GameObject SummonProjectile;

	public int SummonId;
	/// <summary>
	/// Checked once per attack event against live summons only, before the whole batch is queued,
	/// e.g. 4 live, max 5 and SummonCount 3 queue 3 more.
	/// </summary>
	public int SummonMaxCount = 5;
	public int SummonCount = 1;
	/// <summary>
	/// Scales the summon's own HPMaximum in the base SetupStatus; the state subclasses apply it to
	/// the owner's HPMaximum instead.
	/// </summary>
	public float SummonHPRate = 1.0f;
	public float SummonATKRate = 1.0f;
	public float SummonDEFRate = 1.0f;
	public float SummonResistRate = 1.0f;
	public float SummonAccuracyRate = 1.0f;
	/// <summary>
	/// Seconds between SummonOne and the unit being created in Update.
	/// </summary>
	public float SummonDelay;
	/// <summary>
	/// Passed to the minion AI as LifeTIme.
	/// </summary>
	public float SummonTime = 20;
	/// <summary>
	/// Copied to the summon's IsNonTarget.
	/// </summary>
	public bool SummonHide = false;
	public bool SummonHPShow = true;
	public bool SummonAutoSkill = false;

	/// <summary>
	/// These summon IDs only have their prefabs preloaded in Start.
	/// </summary>
	public int[] otherSummonId = null;

	/// <summary>
	/// May still be null while the asynchronous load runs.
	/// </summary>
	private GameObject summonPrefab = null;
	/// <summary>
	/// Created units; dead or destroyed ones are pruned by CalcSummonObjectCount.
	/// </summary>
	private List<GameObject> summonObjects = new List<GameObject>();
	
	/// <summary>
	/// Template cloned into every summon by SetupStatus.
	/// </summary>
	protected CharacterStatInfo	summonHeroInfo = null;

	/// <summary>
	/// Pending summons, each waiting for its summonTime.
	/// </summary>
	private List<SummonInfo> summonInfos = new List<SummonInfo>();

	/// <summary>
	/// Kept from the last attack event whose index was in range, and spawned by SummonOne.
	/// </summary>
	private GameObject impactEffect = null;

	public override TargetType Target
	{
		get 
		{
			return TargetType.Team;
		}
	}

	/// <summary>
	/// Projectile origin: the skill's own bone, else the owner's projectile bone.
	/// </summary>
	private GameObject SummonBone
	{
		get
		{
			return (SummonProjectileBone != null) ? SummonProjectileBone : Owner.projectileBone;
		}
	}

	protected override void Start()
	{
		base.Start();
		GameDataTable dataTable = GameDataTable.Instance();
		EnterBattleInfo InEnterBattleInfo = UtilFunctions.GetBattleInfo();
		if ( InEnterBattleInfo != null )
		{
			CharacterStatInfo statInfo = dataTable.GetCharacterInfo(Owner.characterInfo.STAR_RATE, SummonId, Owner.characterInfo.LEVEL);

			if ( statInfo != null)
			{
				// A prefab cached for the battle is reused; otherwise the loader callback fills
				// summonPrefab later.
				if ( InEnterBattleInfo.LoadedMobPrefabs.ContainsKey( statInfo.prefab_path ) )
				{
					summonPrefab = InEnterBattleInfo.LoadedMobPrefabs[ statInfo.prefab_path ];
				}
				else
				{
					StartCoroutine(AssetBundleManager.Instance().LoadHero( statInfo.prefab_path, delegate ( GameObject inPrefab ) { summonPrefab = inPrefab;} ) );
				}

				summonHeroInfo = statInfo;
				// Stamps the owner's report ID on the template so every clone carries it.
				summonHeroInfo.OwenrReportID = Owner.MyReportID;
			}

			if (otherSummonId != null)
			{
				for (int i = 0; i < otherSummonId.Length; i++)
				{
					CharacterStatInfo statInfo2 = dataTable.GetCharacterInfo(Owner.characterInfo.STAR_RATE, otherSummonId[i], Owner.characterInfo.LEVEL);

					// Preload only: the callback discards the loaded prefab.
					if (!InEnterBattleInfo.LoadedMobPrefabs.ContainsKey(statInfo2.prefab_path))
					{
						StartCoroutine(AssetBundleManager.Instance().LoadHero(statInfo2.prefab_path, delegate(GameObject inPrefab) { }));
					}
				}
			}
		}
	}

	protected override void OnSkillAttack (int impactIndex)
	{
		base.OnSkillAttack (impactIndex);

		if(inSkillAction)
		{
			AddSkillEffects(Owner);
			AddStatusEffects(Owner);

			// Counting also prunes dead entries from summonObjects.
			if(CalcSummonObjectCount() < SummonMaxCount)
			{
				EffectController controller = GetComponent<EffectController>();
				if(0 <= impactIndex && impactIndex < controller.hitEffects.Length)
				{
					impactEffect = controller.hitEffects[impactIndex];
				}

				for(int i = 0 ; i < SummonCount ; ++i)
				{
					// Spots are scattered around the current target, or around the owner when
					// there is none.
					Vector3 summonPosition = CalcSummonPosition((target ? target :  Owner));

					// 검기로 생성
					if(SummonProjectile != null)
					{
						// Without a bone the projectile starts at the effect controller's center,
						// rotated -90 degrees about X.
						Vector3 position = (SummonBone != null) ? SummonBone.transform.position : controller.CenterPosition;
						Quaternion rotation	= (SummonBone != null) ? SummonBone.transform.rotation : Quaternion.Euler(-90f, 0f, 0f);
						GameObject sumonProjectileObj = Instantiate(SummonProjectile , position , rotation) as GameObject;
						// The hash-code suffix lets NotifyImpactProjectile accept only this
						// skill's projectiles.
						sumonProjectileObj.name = string.Format("{0}_{1}",sumonProjectileObj.name, this.GetHashCode());
						sumonProjectileObj.SendMessage("SetNotify", this.gameObject, SendMessageOptions.DontRequireReceiver);
						sumonProjectileObj.SendMessage("SetTarget", summonPosition, SendMessageOptions.DontRequireReceiver);
					}
					else
					{
						// 일반 즉시 소환
						SummonOne(summonPosition);
					}
				}
			}
		}
	}

	/// <summary>
	/// Each removal restarts the scan from index 0 and resets the count, so the result counts
	/// survivors only, e.g. [alive, dead, alive] gives 2.
	/// </summary>
	private int CalcSummonObjectCount()
	{
		int Result = 0;

		for(int i = 0; i < summonObjects.Count; ++i)
		{
			if( summonObjects[i] == null )
			{
				summonObjects.RemoveAt(i);
				i = -1;
				Result = 0;
				continue;
			}

			PlayerController pc = summonObjects[i].GetComponent<PlayerController>();
			
			if(pc == null || pc.IsDead)
			{
				summonObjects.RemoveAt(i);
				i = -1;
				Result = 0;
				continue;
			}

			Result++;
		}

		return Result;
	}

	private Vector3 CalcSummonPosition(PlayerController inTarget)
	{
		// With a null target the offset is taken from the world origin.
		Vector3 position = Vector3.zero;
		
		if(inTarget)
		{
			position = inTarget.LandPosition;
		}

		// X and Z offsets each fall in [-Radius, Radius] and are rotated about Y by 90 * GetRand()
		// degrees; the moveManager clamp then keeps the point inside the move limits.
		position += Quaternion.Euler(0, 90 * UtilFunctions.GetRand(), 0) * new Vector3(UnityEngine.Random.Range(-Radius, Radius), 0f, UnityEngine.Random.Range(-Radius, Radius));
		
		if(Owner.moveManager)
		{
			position = Owner.moveManager.LimitPosition(position);
		}

		return position;
	}

	/// <summary>
	/// A queued summon: when it becomes due and where it appears.
	/// </summary>
	private struct SummonInfo
	{
		public float summonTime;
		public Vector3 position;
	}

	// 검기로 소환하는 경우.
	virtual protected void NotifyImpactProjectile(GameObject go)
	{
		// Only projectiles named with this instance's hash code summon; the impact point is
		// dropped to y = 0.
		if ( go.name.EndsWith(this.GetHashCode().ToString()))
		{
		    Vector3 position = go.transform.position;
		    position.y = 0f;

			SummonOne(position);
		}
	}

	/// <summary>
	/// The impact effect appears at once, while the unit itself comes later through Update.
	/// </summary>
	private void SummonOne(Vector3 position)
	{
		if(impactEffect != null)
		{
			Instantiate(impactEffect, position, 
			            transform.rotation * impactEffect.transform.rotation);
		}

		SummonInfo summonInfo = new SummonInfo() { 
			summonTime = Time.time + SummonDelay,
			position = position
		};

		summonInfos.Add(summonInfo);
	}

	/// <summary>
	/// HP is round(template HPMaximum * SummonHPRate) with a minimum of 1, e.g. 1000 * 0.5 = 500,
	/// and the summon starts at full HP.
	/// </summary>
	virtual protected void SetupStatus(PlayerController pc)
	{
		pc.characterInfo = CharacterStatInfo.Clone(summonHeroInfo);
		int hpBonus = Mathf.RoundToInt(pc.characterInfo.HPMaximum * SummonHPRate);
		pc.characterInfo.HPMaximum = Mathf.Max(1, hpBonus);	// 일단 최대 체력으로 시작
		pc.characterInfo.HP = pc.characterInfo.HPMaximum;
		pc.characterInfo.OwenrReportID = Owner.MyReportID;
		pc.characterInfo.friendHero = Owner.characterInfo.friendHero;
		pc.characterInfo.scenarioHero = Owner.characterInfo.scenarioHero;
	}

	protected override void Update ()
	{
		// RemoveAt followed by --i keeps the index on the next entry.
		for(int i = 0 ; i < summonInfos.Count ; ++i)
		{
			if(summonInfos[i].summonTime <= Time.time)
			{

				Vector3 position = summonInfos[i].position;

				// When the prefab is not loaded yet, the entry is still removed below, so that
				// summon never appears.
				if(summonPrefab != null)
				{
					GameObject go = (GameObject)Instantiate(summonPrefab, position, transform.rotation);
					PlayerController pc = go.GetComponent<PlayerController>();
					
					pc.ignoreStartPosition = true;
					pc.bStartWalking = false;

					// Tag and layer are copied so the summon sides with the owner.
					go.tag = Owner.MemberTag;
					go.layer = Owner.gameObject.layer;
					
					SetupStatus(pc);

					// The prefab's own AI is removed because AI_Minion is added below.
					AI_Base ai_tPrefab = go.GetComponent<AI_Base>();
					if(ai_tPrefab)	Destroy(ai_tPrefab);

					// 스킬은 복사해서 넣는다.
					GameDataTable dataTable = GameDataTable.Instance();
					Skill[] skills = go.GetComponents<Skill>();
					for(int j = 0 ; j < skills.Length ; ++j)
					{
						// Each skill gets level-1 data for its slot from SummonId's table.
						CSDataLibrary.CHeroSkillLevelData skFunc = dataTable.GetSkillLevelData(SummonId, skills[j].Slot, 1);
						if(skFunc != null)	skills[j].ApplySkillData(skFunc);
					}
					
					// 패시브
					PassiveScript psObj = go.GetComponent<PassiveScript>();
					if(psObj)
					{
						// Passive data is read from slot 101.
						CSDataLibrary.CHeroSkillLevelData skPassive = dataTable.GetSkillLevelData(SummonId, 101, 1);
						if(skPassive != null)	psObj.ApplySkillData(skPassive);
					}
					
					// 몬스터 관련 스크립트 추가. (소환 몹)
					AI_Minion ai_tSummonnedEnemy = go.AddComponent<AI_Minion>();
					if(ai_tSummonnedEnemy)
					{
						ai_tSummonnedEnemy.UseAI = true;
						ai_tSummonnedEnemy.LifeTIme = SummonTime;
						ai_tSummonnedEnemy.DisableHPBar = (SummonHPShow == false);

						pc.IsNonTarget = SummonHide;
						pc.IsSummonAutoSkill = SummonAutoSkill;
					}

					go.AddComponent<SetupEnvironmentMaterial>();

					bool bheroChoiceNotApply = false;

					EffectController effectController = go.GetComponent<EffectController>();

					if (effectController)
					{
						SkinnedMeshRenderer[] heroSkinMeshs = effectController.GetComponentsInChildren<SkinnedMeshRenderer>();

						// The flag is set if any skinned mesh's shader matches a name in
						// HeroChoiceNotShaderList.
						foreach (SkinnedMeshRenderer heroMesh in heroSkinMeshs)
						{
							for (int tArrayCounter = 0; tArrayCounter < Constants.HeroChoiceNotShaderList.Length; ++tArrayCounter)
							{
								if (heroMesh.material.shader.name.Equals(Constants.HeroChoiceNotShaderList[tArrayCounter]))
								{
									bheroChoiceNotApply = true;
									break;
								}
							}
						}
					}

					pc.heroChoiceNotApply = bheroChoiceNotApply;

					// Summons from the Player side, or from anyone in arena mode, are marked as
					// heroes.
					if (Owner.MemberTag.Equals("Player") || battle.ArenaMode) // 몬스터들이 소환하는 경우로는 아레나 말고는 없으므로 추가. (피아식별)
					{
						pc.summon_Hero = true; 
					}

					// Copies the owner's charmed state as it is at spawn time.
					if (Owner.Status[Skill.EffectType.Charmed].isActive)
					{
						pc.charm_summon_Hero = true;
					}
					else
					{
						pc.charm_summon_Hero = false;
					}

					summonObjects.Add(go);

				}

				summonInfos.RemoveAt(i); --i;
				// Fires each time the queue empties, so once per batch when all its entries come
				// due together.
				if(0 == summonInfos.Count)
				{
					SummonAfter();
				}
			}

		}
	}

	/// <summary>
	/// Hook run after a batch is spawned; empty here.
	/// </summary>
	virtual protected void SummonAfter()
	{
		return;
	}
}
