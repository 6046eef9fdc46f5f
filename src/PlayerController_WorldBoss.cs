/*
 * A world boss built on PlayerController that ignores push force and takes hits through its own
 * pipeline. OnHit applies weakness bonuses, shield, exchange and bleed, records damage, then
 * decides the hit motion. ApplyDamage caps each hit and keeps an overshooting hit from emptying
 * HP. ApplyDamage also calls CheckHPRate, which starts a "crazy" phase once the remaining HP
 * fraction drops below crazyHPRate. That phase debuffs and knocks back every Player-tagged object
 * and runs the Recovery coroutine. Recovery advances curCrazyStep, which indexes both crazyFXList
 * and crazyImmuneList, raises stats and refills HP. While bCrazy is set, hits are ignored and HP
 * is not reduced.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PlayerController_WorldBoss : PlayerController
{
    /// <summary>
    /// Per-step stat growth applied by IncreaseStat. ATK and HP are fractions of the current value,
    /// while the other fields are added flat.
    /// </summary>
    [Serializable]
    public struct IncreaseValue
    {
	    public float		ATK;        
	    public float		HP;
	    public float		CriRate;
	    public float		CriDmgRate;
        
        public int			DEF;
        public int			AccuracyRate;   
		public int			ResistRate;
	}

    /// <summary>
    /// Bit flags, so several can be combined in crazySkillEffect.
    /// </summary>
    public enum CrazyType
    {
        Frost = 1,
        Stone = 2,
        Stun = 4,
        Sleep = 8,
    }

    /// <summary>
    /// One effect prefab per crazy step, with index 0 shown from the start. The count minus one is
    /// the number of steps that can be reached.
    /// </summary>
    public List<GameObject> crazyFXList;

    GameObject              curFX;
    public IncreaseValue    increaseValue;
    /// <summary>
    /// Compared against the HP fraction left after a hit, in the range 0 to 1.
    /// </summary>
    public float            crazyHPRate;
    /// <summary>
    /// A positive value caps the damage of a single hit and of each damage-over-time tick. Zero or
    /// below means no cap.
    /// </summary>
    public int              LimitDamage;

    /// <summary>
    /// Immune flags per crazy step, indexed by curCrazyStep. It needs an entry for step 0 and for
    /// every step SetCrazyFX can reach.
    /// </summary>
    [SerializeField]
    [EnumFlagsAttribute(typeof(ImmuneType))]
    public List<int>        crazyImmuneList;

    /// <summary>
    /// Starts at 0. It only grows, and at most up to maxCrazyStep.
    /// </summary>
    int                     curCrazyStep;
    int                     maxCrazyStep;
    /// <summary>
    /// True from the moment a crazy phase triggers until Recovery has refilled HP.
    /// </summary>
    bool                    bCrazy;

    /// <summary>
    /// The lowest set flag in the order Frost, Stone, Stun, Sleep chooses the debuff cast on
    /// players.
    /// </summary>
    [SerializeField]
    [EnumFlagsAttribute(typeof(CrazyType))]
    public int              crazySkillEffect;
    public float            crazySkillEffectDuration;
    public float            crazyEffectPower;
    /// <summary>
    /// Battle time after which every player is killed. A value of 0 turns this off.
    /// </summary>
    public float            specialDieHeroTime;

    bool                    bSpecialTime;

    /// <summary>
    /// While any active status on the boss matches weaknessType, hits can be forced critical or
    /// made to ignore defence.
    /// </summary>
    public Skill.EffectType weaknessType;
    public bool             weaknessCritical;
    public bool             weaknessIgnoreDefPoint;


    /// <summary>
    /// Spawns the step-0 effect, sets the step-0 immunities and resets the shared damage total.
    /// Both lists must have an element 0, or indexing throws.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        // With three prefabs this is 2, so two crazy phases can raise stats.
        maxCrazyStep = crazyFXList.Count - 1;
        if (crazyFXList[curCrazyStep] != null)
        {
            curFX = Instantiate(crazyFXList[curCrazyStep]) as GameObject;
            curFX.transform.parent = gameObject.transform;
            curFX.transform.localRotation = crazyFXList[curCrazyStep].transform.localRotation;
            curFX.transform.localPosition = crazyFXList[curCrazyStep].transform.localPosition;

            ParticleSystem particle = curFX.GetComponent<ParticleSystem>();
            EffectPlayStop stop = curFX.GetComponent<EffectPlayStop>();
            ParticleTerminator terminator = curFX.GetComponent<ParticleTerminator>();
            if(terminator != null)
            {
                terminator.Play();
            }
            if (particle != null)
            {
                particle.Play();
            }
            if(stop != null)
            {
                stop.Play();
            }
        }

        // The total shared with the battle script restarts, so the damage meter counts only this
        // boss.
        battleScript.accumulationDamage = 0;
        ImmuneFlags = crazyImmuneList[curCrazyStep];
        bSpecialTime = false;
        // Marking special time as already passed stops CheckSpecialTime from ever firing.
        if(specialDieHeroTime == 0)
        {
            bSpecialTime = true;
        }


        hud.worldBossImmuneInfo.Init();
        hud.worldBossImmuneInfo.SetImmune(ImmuneFlags);
    }

    /// <summary>
    /// The boss is never pushed. Every push in this class goes through this override, so those push
    /// calls move nothing.
    /// </summary>
    public override void SetPushPower(Vector3 pushPower, bool bLimit, eForceDirection _force)
    {
        return;
    }

    /// <summary>
    /// Dead bosses ignore hits. During a crazy phase a hit only clears StayMode and stops there. If
    /// the battle is not playing, a damaging hit also stops before any damage is dealt.
    /// </summary>
    protected override void OnHit(HitInfo info)
    {
        if(IsDead)
        {
            return;
        }

        if(!bMoveState)
        {
            StayMode	= false;
        }
        
        // Returning here means the crazy phase takes no damage, no logs and no hit motion.
        if(bCrazy)
        {
            return;
        }

        // The list is scanned linearly, and one matching status is enough to turn the weakness on.
        if(weaknessType != Skill.EffectType.None)
        {
            bool bActiveWeakness = false;
            List<StatusEffectManager.Status> statusList = Status.GetStatusList();
            for(int i = 0; i < statusList.Count; ++i)
            {
                if (statusList[i].type == weaknessType)
                {
                    bActiveWeakness = true;
                    break;
                }
            }

            if(bActiveWeakness)
            {
                if (weaknessCritical && !info.bCritical && info.Attacker != null)
                {
                    // A non-critical 100-damage hit from an attacker with CRIDMG_RATE 0.5 becomes
                    // 150 and is flagged critical. Hits that are already critical are left
                    // unchanged.
                    info.Damage += Mathf.RoundToInt(info.Damage * info.Attacker.CRIDMG_RATE);
                    info.bCritical = true;
                }
                if (weaknessIgnoreDefPoint)
                {
                    info.IgnoreDefPoint = true;
                    info.IgnoreDefPointAmount = 1.0f;
                }
            }
        }

        if (info.Attacker != null)
        {
            UserDataManager.Instance().AddBattleLog("[HITINFO:" + info.Attacker.characterInfo.NAME + " => " + characterInfo.NAME + "]");
            UserDataManager.Instance().AddBattleLog("DAMAGE : " + info.Damage);
            UserDataManager.Instance().AddBattleLog("CRITICAL : " + info.bCritical);
            UserDataManager.Instance().AddBattleLog("SKILL : " + info.bSkill);
        }
        else
        {
            UserDataManager.Instance().AddBattleLog("[HITINFO : ATTACKER IS NULL!]");
        }

        info = ModifyHit( info );
        
        ProjectileController projectileController = info.Projectile != null ? info.Projectile.GetComponent<ProjectileController>() : null;

        // A heal projectile heals the boss by the damage value and skips all the damage handling
        // below.
        if( info.Projectile != null && projectileController != null && projectileController.HealMode)
        {
            HITReportInfo recvInfo = new HITReportInfo(info.Damage, info, Skill.EffectType.None);
            OnHeal(recvInfo);
        }
        else
        {
            if(battleScript && !battleScript.IsPlaying)
            {
                return;
            }

            // The shield consumes one unit and zeroes the damage. The hit is then treated as a
            // skill with no motion and no accuracy.
            if(Status[Skill.EffectType.Shield].isActive)
            { 
                Status.DecAmount(Skill.EffectType.Shield, 1);
                info.Damage = 0;

                info.bSkill = true;
                info.bForceDamageMotion = false;
                info.Accuracy = 0f;
                gameObject.SendMessage("OnShield", info, SendMessageOptions.DontRequireReceiver);
            }

            // Damage becomes healing. With 200 damage plus 50 fixed and Amount 0.4, the boss heals
            // 100 and takes 0. This runs after the shield check, so a shielded hit heals nothing.
            if(Status[Skill.EffectType.ExchangeDamage].isActive)
            {
                int iTempDamage = (info.Damage + info.FixedDamage);
                int iRecoverableHP = Mathf.RoundToInt(iTempDamage * Status[Skill.EffectType.ExchangeDamage].Amount);

                UserDataManager.Instance().AddBattleLog("[ExchangeDamage]");

                HITReportInfo recvInfo = new HITReportInfo(iRecoverableHP, Skill.EffectType.ExchangeDamage, characterInfo.Id, 
                                                        characterInfo.No,
                                                        characterInfo.friendHero,
                                                        characterInfo.scenarioHero);

                OnHeal(recvInfo);
                info.Damage = 0;
                info.FixedDamage = 0;
                info.bNoDamageInfo = true;
            }


            // Bleed heals a living attacker by a share of the damage that is left after shield and
            // exchange. A zeroed hit therefore heals nothing, and Curse on the boss blocks the
            // heal.
            if(Status[Skill.EffectType.Bleed].isActive)
            {
                // 출혈중에 독은 무시.
                if (!Status[Skill.EffectType.Curse].isActive)
                {
                    int iTempDamage = (info.Damage + info.FixedDamage);
                    int iRecoverableHP = Mathf.RoundToInt(Status[Skill.EffectType.Bleed].Amount * iTempDamage);

                    if (info.Attacker && !info.Attacker.IsDead)
                    {
                        UserDataManager.Instance().AddBattleLog("[Bleed]");
                        HITReportInfo recvInfo = new HITReportInfo(iRecoverableHP, Skill.EffectType.Bleed, MyReportID, 
                                                                characterInfo.No,
                                                                characterInfo.friendHero,
                                                                characterInfo.scenarioHero);
                        info.Attacker.OnHeal(recvInfo);
                    }					
                }
            }

            // HP is captured before OnDamage, so realDamage is the HP actually lost. For example,
            // 1000 to 880 gives 120. It is clamped at 0 if HP did not fall.
            int damage = characterInfo.HP;
            HITReportInfo recvhitInfo = new HITReportInfo(info.Damage, info, Skill.EffectType.DamageReflection);
            recvhitInfo.fixedDamage = info.FixedDamage;
            OnDamage(recvhitInfo, false, !info.bNoDamageInfo, info.bCritical, false, false, true, LimitDamage, 0);
            
            int realDamage = Mathf.Max(0, damage - characterInfo.HP );
            info.Damage = realDamage;

            // 중독.
            if((info.exInfo & (int)HitInfo.EX_TYPE.STATUS_DMG) == (int)HitInfo.EX_TYPE.STATUS_DMG )
            {
                // Status damage feeds the Addicted amount. With StatusReflection it goes to the
                // attacker's Addicted, if that is active; otherwise it goes to the boss's own
                // Addicted.
                if (Status[Skill.EffectType.StatusReflection].isActive)
                {
                    if (info.Attacker != null && info.Attacker.Status[Skill.EffectType.Addicted].isActive)
                    {
                        info.Attacker.Status.ModifyStatusAmount(Skill.EffectType.Addicted, info.Damage);
                    }
                }
                else if(Status[Skill.EffectType.Addicted].isActive)
                {
                    Status.ModifyStatusAmount(Skill.EffectType.Addicted, info.Damage);
                }
            }

            // Damage actually lost is added to running totals and counts. Normal hits and skill
            // hits are split, both on the attacker and on the boss.
            if( info.Attacker != null )
            {
                if(!info.bSkill)
                {
                    info.Attacker.characterInfo.xdata += realDamage;
                    info.Attacker.characterInfo.xdata_count++;

                    // Only the first 30 normal-hit values are kept as samples. Later ones still
                    // count toward the totals.
                    if(info.Attacker.characterInfo.xdata_sample.Count < 30)
                    {
                        info.Attacker.characterInfo.xdata_sample.Add(realDamage);
                    }
                }
                else
                {
                    info.Attacker.characterInfo.xdata_2 += realDamage;
                    info.Attacker.characterInfo.xdata2_count++;
                }

                if(!info.bSkill)
                {
                    characterInfo.xdata_3 += realDamage;
                    characterInfo.xdata3_count++;
                }
                else
                {
                    characterInfo.xdata_4 += realDamage;
                    characterInfo.xdata4_count++;
                }
            }

            // An idle boss only freezes for 0.1 s. The return skips hit motion, the result log and
            // the OnVictimDamage message.
            if (StateName == "Idle" && !IsDead && !bTutorialControl)
            {
                SetFreeze(0.1f);
                return;
            }
            else if(battleScript && battleScript.ArenaMode)
            {
                if(!IsFear && info.Attacker)
                {
                    TryAggroTarget(info.Attacker.gameObject);
                }
            }
            else if (CompareTag("Monster"))
            {
                if (!IsFear && info.Attacker)
                {
                    TryAggroTarget(info.Attacker.gameObject);
                }
            }
        }

        if( battleScript && battleScript.AILogEnable && info.Attacker )
        {
            Debug.Log("[=ATK=]" + info.Attacker.name + " >> " + name + "(" + info.Damage + ")");
        }
  
        // The filter result is only a starting point. Resist, immunity and the status checks below
        // can still cancel or force the motion.
        bool bHitMotion = HitMotionFilter( info );

        if(bHitMotion)
        {
            bool bBySkillPower = (info.Type == HitInfo.DamageType.Crush || info.Type == HitInfo.DamageType.FlyDamage) ? true : false;
            // This is true only for crush or fly hits against a boss that is immune to knockback.
            bool bImmuneCheck = (IsImmune(ImmuneType.Knockback) && bBySkillPower) ? true : false;

            if(info.bSkill)
            {                
                // 저항 체크 
                if(info.Attacker != null && !CheckAccuracy_Crush(info.Attacker.HitRate))
                {
                    // The inner block runs only when the attacker's crush accuracy check fails and
                    // no StatusBarrier is active. In every other case, including a null attacker,
                    // the motion is cancelled.
                    if( !Status[Skill.EffectType.StatusBarrier].isActive)
                    {
                        if(info.bStun && IsImmune(ImmuneType.Stun))
                        {
                            info.bStun	= false;
                        }
                        
                        if(bImmuneCheck)
                        {
			                if (hud != null && info.bUseHitEffect)
			                {
				                // 크러시류에서 제거된 저항 HUD 처리.
                                if (IsImmune(ImmuneType.Knockback))
                                {
                                    hud.OnImmune(this, ImmuneType.Knockback);
                                }
                                else
                                {
                                    hud.OnPhysResist(this);		
                                }
			                }
                            
                            // A knockback-immune boss cancels the motion and zeroes accuracy. Any
                            // stun is dropped.
                            bHitMotion = false;
                            info.Accuracy = 0f;

                            if(info.Attacker)
                            {
						        float forcePowerFactor		= 1.0f;
						        GameObject pushEffect 		= info.Projectile ? info.Projectile : info.Attacker.gameObject;
						        Vector3 dir	                = (transform.position - pushEffect.transform.position).normalized;

						        Vector3 pushPower           = (dir * info.Power) * forcePowerFactor;
						        SetPushPower(pushPower, false, info.forceDirection);
					        }

                            info.bStun	= false;
                        }
                        else
                        {
                            // The skill hits fully when no knockback immunity applies.
                            info.Accuracy	= 1f;
                        }
                    }
                    else
                    {
                        // 불사조.
                        bHitMotion = false;
                        info.Accuracy = 0f;

                        if(info.Attacker)
                        {
					        float forcePowerFactor		= 1.0f;
					        GameObject pushEffect = info.Projectile ? info.Projectile : info.Attacker.gameObject;
					        Vector3 dir					= (transform.position - pushEffect.transform.position).normalized;

					        Vector3 pushPower           = (dir * info.Power) * forcePowerFactor;
					        SetPushPower(pushPower, false, info.forceDirection);
                        }
                    }
                }
                else
                {
                    // 불사조.
                    bHitMotion = false;
                    // A passing accuracy check or a missing attacker also cancels the motion.
                    info.Accuracy = 0f;

                    if(info.Attacker)
                    {
				        float forcePowerFactor		= 1.0f;
				        GameObject pushEffect       = info.Projectile ? info.Projectile : info.Attacker.gameObject;
				        Vector3 dir					= (transform.position - pushEffect.transform.position).normalized;

				        Vector3 pushPower           = (dir * info.Power) * forcePowerFactor;
				        SetPushPower(pushPower, false, info.forceDirection);
                    }
                }
            }
			else if(info.Type == HitInfo.DamageType.Crush || info.Type == HitInfo.DamageType.FlyDamage)
			{
                // 저항 체크 
                if(info.Attacker != null && !CheckAccuracy_Crush(info.Attacker.HitRate))
                {
                    if( !Status[Skill.EffectType.StatusBarrier].isActive)
                    {
                        if(bImmuneCheck)
                        {
				            // 크러시류에서 제거된 저항 HUD 처리.
		                    if(bHitMotion == true && hud != null && info.bUseHitEffect)
		                    {
			                    if(IsImmune(ImmuneType.Knockback))
			                    {
				                    hud.OnImmune(this, ImmuneType.Knockback);
			                    }
			                    else
			                    {
				                    hud.OnPhysResist(this);
			                    }
		                    }

                            // A crush or fly hit on a knockback-immune boss loses its motion and
                            // accuracy. A non-immune boss keeps the motion.
                            bHitMotion = false;
                            info.Accuracy = 0f;
                        }
                    }
                    else
                    {
                        // 불사조.
                        bHitMotion = false;
                        info.Accuracy = 0f;
                    }
                }
                else
                {
                    // 불사조.
                    bHitMotion = false;
                    info.Accuracy = 0f;
                }
			}

		}
		else
		{
            if(info.bSkill)
            {
                info.Accuracy	= 1f;
            }
            else if(info.bStun)
            {
                // Without a hit motion, a non-skill stun hit is applied as a Stun status instead.
                ActiveStatus(info.Attacker, Skill.EffectType.Stun, 1f, info.StunLength, 0, Resist);
            }

            // A frozen boss hit in the default direction gets twice the push, but SetPushPower
            // here does nothing.
            if( IsFrozen && info.forceDirection == eForceDirection.Direction_Default && (info.Projectile || info.Attacker) )
            {
                GameObject pushEffect = info.Projectile ? info.Projectile : info.Attacker.gameObject;
                Vector3 dir					= (transform.position - pushEffect.transform.position).normalized;

                Vector3 pushPower           = (dir * info.Power);
                SetPushPower(pushPower * 2, false, info.forceDirection);
            }
		}

		UserDataManager.Instance().AddBattleLog("ResultDamage : " + info.Damage);

		// Groggy and air-holding states force a hit motion even where it was cancelled above.
		if( IsGroggy )
		{
			bHitMotion	= true;
		}

		if( IsAirHolding )
		{
			bHitMotion	= true;
		}

		if( IsSleep )
		{
			// Any hit wakes the boss. It plays the hit motion unless it is already down.
			Status.ClearStatus(Skill.EffectType.Sleep);
			
			if(!IsFallDown)
			{
				bHitMotion	= true;
			}
		}

		if(bHitMotion && info.Type != HitInfo.DamageType.None )
		{
            // Knockback immunity downgrades any motion type to a plain hit.
            bool bImmuneCheck = IsImmune(ImmuneType.Knockback);
            if(bImmuneCheck)
            {
                info.Type   = HitInfo.DamageType.Hit;
            }
		}

		// This runs last, so a fallen boss never plays a new hit motion, even when one was forced
		// above.
		if( bHitMotion && IsFallDown)
		{
			bHitMotion = false;
		}

		// The motion flag and the possibly changed damage type are handed to the shared hit-state
		// logic.
		SetHitState(info, bHitMotion);

		if( info.Attacker )
		{
			// The attacker is told about the final hit info, including the damage that was
			// actually lost.
			info.Attacker.SendMessage("OnVictimDamage", info, SendMessageOptions.DontRequireReceiver);
		}
    }

    /// <summary>
    /// Advances to the next crazy step and swaps its effect. It returns false without changes at
    /// the last step, so IncreaseStat is skipped there.
    /// </summary>
    bool SetCrazyFX()
    {
        if(curCrazyStep >= maxCrazyStep)
        {
            return false;
        }

        if (curFX != null)
        {
            Destroy(curFX);
        }

        // The new step is then used to index both the effect list and the immune list.
        curCrazyStep++;

        if (hud && hud.worldBossCrazyLabel)
        {
            hud.worldBossCrazyLabel.gameObject.SetActive(false);
            // The label shows the step number. It is set inactive before the text changes and
            // active again afterwards.
            hud.worldBossCrazyLabel.text = string.Format("{0}차 광폭화",curCrazyStep);
            hud.worldBossCrazyLabel.gameObject.SetActive(true);
        }

        // After parenting, the copy takes the prefab's local rotation and position. It plays
        // whichever of the three effect components it has.
        if (crazyFXList[curCrazyStep] != null)
        {
            curFX      = Instantiate(crazyFXList[curCrazyStep]) as GameObject;
            curFX.transform.parent = gameObject.transform;
            curFX.transform.localRotation = crazyFXList[curCrazyStep].transform.localRotation;
            curFX.transform.localPosition = crazyFXList[curCrazyStep].transform.localPosition;

            ParticleSystem particle = curFX.GetComponent<ParticleSystem>();
            EffectPlayStop stop = curFX.GetComponent<EffectPlayStop>();
            ParticleTerminator terminator = curFX.GetComponent<ParticleTerminator>();
            if(terminator != null)
            {
                terminator.Play();
            }
            if (particle != null)
            {
                particle.Play();
            }
            if(stop != null)
            {
                stop.Play();
            }
        }

        return true;
    }

    /// <summary>
    /// ATK and max HP grow by a fraction of the current value; for example, ATK 1000 with 0.2
    /// becomes 1200. The other stats are added flat. Growth compounds over steps.
    /// </summary>
    void IncreaseStat()
    {
        characterInfo.ATK += Mathf.RoundToInt(characterInfo.ATK * increaseValue.ATK);
        characterInfo.DEF += increaseValue.DEF;
        characterInfo.HPMaximum += Mathf.RoundToInt(characterInfo.HPMaximum * increaseValue.HP);
        characterInfo.CriRate += increaseValue.CriRate;
        characterInfo.CriDmgRate += increaseValue.CriDmgRate;
        characterInfo.AccuracyRate  += increaseValue.AccuracyRate;
        characterInfo.ResistRate    += increaseValue.ResistRate;
        // Immunities are replaced by the new step's entry, not merged with the old ones.
        ImmuneFlags = crazyImmuneList[curCrazyStep];

        hud.worldBossImmuneInfo.SetImmune(ImmuneFlags);
    }

    /// <summary>
    /// Runs once per crazy trigger. It wipes statuses, waits 0.2 s, advances the step, then refills
    /// HP to the new maximum.
    /// </summary>
    IEnumerator Recovery()
    {
        // All statuses are removed, including ones that were damaging the boss.
        Status.Clear();
        yield return new WaitForSeconds(0.2f);
        if(SetCrazyFX())
        {
            IncreaseStat();
        }

        float t = 0;
        int curHP = characterInfo.HP;
        int maxHP = characterInfo.HPMaximum;

        // t grows by 0.4 per second, so the refill takes about 2.5 s. The HP is truncated to int
        // on each frame.
        while(t < 1)
        {
            t += Time.deltaTime * 0.4f;
            var fValue = Mathf.Lerp(curHP, maxHP, t);
            characterInfo.HP = (int)fValue;

            yield return null;
        }

        // The final exact assignment covers truncation and the last frame. Clearing bCrazy lets
        // hits through again and allows the next trigger.
        characterInfo.HP = characterInfo.HPMaximum;
        bCrazy = false;
    }

    // true면 크레이지 발동!
    public override bool CheckHPRate(float _rate, uint _damage)
    {
        // This triggers only once per phase, because bCrazy stays true until Recovery finishes.
        if(_rate < crazyHPRate && !bCrazy)
        {
            bCrazy = true;
            GameObject[] targetList = GameObject.FindGameObjectsWithTag("Player");
            Skill.EffectType eType = Skill.EffectType.None;
            
            // With crazySkillEffect 6 (Stone and Stun), Stone is chosen. With no flag set, None is
            // passed.
            if( (crazySkillEffect & (int)CrazyType.Frost) != 0 )
            {
                eType = Skill.EffectType.Frost;
            }
            else if( (crazySkillEffect & (int)CrazyType.Stone) != 0 )
            {
                eType = Skill.EffectType.Stone;
            }
            else if( (crazySkillEffect & (int)CrazyType.Stun) != 0)
            {
                eType = Skill.EffectType.Stun;
            }
            else if( (crazySkillEffect & (int)CrazyType.Sleep) != 0)
            {
                eType = Skill.EffectType.Sleep;
            }        

            foreach (GameObject obj in targetList)
            {
                PlayerController player = obj.GetComponent<PlayerController>();
                if(player)
                {
			        player.SetChangeDebuffStatus(this, eType, 1f, crazySkillEffectDuration, false, false);

                    //넉백.
			        HitInfo info = new HitInfo(this, player, 0);
                    // Each player receives a zero-damage hit carrying crazyEffectPower, a 0.5 s
                    // stun and a push backward relative to the boss.
                    info.Power              = crazyEffectPower;
			        info.bStun		        = true;
			        info.StunLength			= 0.5f;
                    info.forceDirection	    = eForceDirection.Direction_Relative_Back;
			        obj.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver);
                }
            }

            // Recovery finishes over later frames, so this call returns true while HP is still
            // unchanged.
            StartCoroutine(Recovery());
        }

        // Each checked hit adds to the shared total even during a crazy phase. The HUD shows that
        // total.
        battleScript.accumulationDamage += _damage;
        if(hud)
        {
            hud.SetDamage_WorldBoss(battleScript.accumulationDamage);        
        }

        // This is true both on the triggering hit and for every call during Recovery. ApplyDamage
        // then skips subtracting HP.
        return bCrazy;
    }

    /// <summary>
    /// Once the battle time passes specialDieHeroTime, every Player-tagged object is told to die, a
    /// single time.
    /// </summary>
    public override void CheckSpecialTime(float _curTime)
    {
        if(!bSpecialTime && specialDieHeroTime < _curTime)
        {
            bSpecialTime = true;
            GameObject[] targetList = GameObject.FindGameObjectsWithTag("Player");
            foreach (GameObject obj in targetList)
            {
                  obj.GetComponent<PlayerController>().SetDie(gameObject);
            }
        }
    }

    /// <summary>
    /// Recovery is reported as in progress for the whole crazy phase.
    /// </summary>
    public override bool IsRecovery()
    {
        return bCrazy;
    }

    /// <summary>
    /// Sums one tick of Addicted, Poison and Venom damage. The running total is capped at
    /// LimitDamage, each type's share is reported, and the total is dealt as a single OnDamage.
    /// </summary>
    public override void UpdateDotDamage()
    {
        int iSumRealDamage = 0;
        int iPreDamage = 0;
        int curHP = HP;
        
        dotDamageTime	-= 2;
        
        if( Status[Skill.EffectType.Addicted].isActive )
        {
            // Addicted deals its stored amount as flat damage. Poison uses current HP times its
            // amount, and Venom uses max HP times its amount.
            int AddictedDamage = Mathf.RoundToInt(Status[Skill.EffectType.Addicted].Amount);

            iSumRealDamage += AddictedDamage;

            if(LimitDamage > 0 && iSumRealDamage > LimitDamage)
            {
                iSumRealDamage = LimitDamage;
            }

            iPreDamage = iSumRealDamage;
            SetDotDps(Skill.EffectType.Addicted, ref curHP, iPreDamage);
        }

        if( Status[Skill.EffectType.Poison].isActive )
        {
            int PoisonDamage = Mathf.RoundToInt(HP * Status[Skill.EffectType.Poison].Amount);

            iSumRealDamage += PoisonDamage;
            if(LimitDamage > 0 && iSumRealDamage > LimitDamage)
            {
                iSumRealDamage = LimitDamage;
            }

            // With a 1000 cap, Addicted 600 and Poison 700 give a total capped at 1000, so
            // Poison's reported share is 400. Without Addicted, the share is the whole running
            // total.
            iPreDamage = (iSumRealDamage - iPreDamage);

            if(iPreDamage < 0)
            {
                iPreDamage = 0;
            }

            SetDotDps(Skill.EffectType.Poison, ref curHP, iPreDamage);
        }

        if( Status[Skill.EffectType.Venom].isActive )
        {
            int VenomDamage = Mathf.RoundToInt(characterInfo.HPMaximum * Status[Skill.EffectType.Venom].Amount);

            iSumRealDamage += VenomDamage;
            if(LimitDamage > 0 && iSumRealDamage > LimitDamage)
            {
                iSumRealDamage = LimitDamage;
            }

            iPreDamage = (iSumRealDamage - iPreDamage);
            if(iPreDamage < 0)
            {
                iPreDamage = 0;
            }

            SetDotDps(Skill.EffectType.Venom, ref curHP, iPreDamage);
        }

        if(0 < iSumRealDamage)
        {
            // Nothing is dealt when the sum is 0. The damage goes through OnDamage, where the
            // limit value is applied again.
            HITReportInfo recvInfo = new HITReportInfo(iSumRealDamage, Skill.EffectType.None, 0, 0, false, false);
            OnDamage(recvInfo, true, true, false, false, true, true, LimitDamage, 0);
        }
    }

    /// <summary>
    /// Splits one damage-over-time type among the attackers recorded on the status. It reports each
    /// attacker's damage and reduces only the local HP passed in, not the boss's HP.
    /// </summary>
    protected override void SetDotDps(Skill.EffectType type, ref int _curHP, int _damageValue)
    {
        int AttackerCount = 0;
        // When no attacker is recorded, nothing is reported.
        Dictionary<PlayerController, float> damageTable = Status.GetStatus_Attacker(type, out AttackerCount);
        if(0 < AttackerCount)
        {
            int realDamage = 0;
            foreach(KeyValuePair<PlayerController, float> temp in damageTable)
            {
                if(type == Skill.EffectType.Addicted)
                {
                    realDamage = Mathf.RoundToInt(temp.Value);
                }
                else if(type == Skill.EffectType.Poison)
                {
                    realDamage = Mathf.RoundToInt(HP * temp.Value);
                }
                else if(type == Skill.EffectType.Venom)
                {
                    realDamage = Mathf.RoundToInt(characterInfo.HPMaximum * temp.Value);
                }

                // InvincibilityHealth absorbs damage first, and the amount returned from DecAmount
                // becomes the damage. Invincibility, Shield or Stone then zero it.
                if( Status[Skill.EffectType.InvincibilityHealth].isActive )
			    {
				    float fAmount = Status.DecAmount(Skill.EffectType.InvincibilityHealth, realDamage);
				    realDamage		= Mathf.RoundToInt( fAmount );
			    }
			    
			    if( Status[Skill.EffectType.Invincibility].isActive )
			    {
				    realDamage		= 0;
			    }
			    else if(Status[Skill.EffectType.Shield].isActive)
			    {
				    realDamage		=  0;
			    }
			    else if( Status[Skill.EffectType.Stone].isActive )
			    {
				    realDamage        = 0;
			    }

                // Clamping to the running HP keeps the reported total at or below the HP left. The
                // HP is shared by reference across the three calls in UpdateDotDamage.
                if(_curHP > realDamage)
                {
                    _curHP	            = (_curHP - realDamage);
                }
                else
                {
                    realDamage = _curHP;
                    _curHP              = 0;
                }

                if(temp.Key)
                {
                    BattleReportTableScript.Instance().Input(BattleReportTableScript.DAMAGETYPE.DAMAGE_DOT,
                                                            realDamage, new ReportIDInfo(MyReportID,
                                                            characterInfo.No,
                                                            characterInfo.friendHero,
                                                            characterInfo.scenarioHero),
                                                            new HITReportInfo( _damageValue, type,
                                                            temp.Key.MyReportID,
                                                            temp.Key.characterInfo.No,
                                                            temp.Key.characterInfo.friendHero,
                                                            temp.Key.characterInfo.scenarioHero ));

                    // The damage meter refresh uses the shared accumulated total, and only runs in
                    // world-boss battles.
                    if (battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS)
                    {
                        hud.worldBossDamageMeter.Refresh(temp.Key.MyReportID, temp.Key.characterInfo.friendHero, battleScript.accumulationDamage);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Caps the damage and keeps the boss alive through an overshoot. HP is subtracted only when
    /// CheckHPRate reports no crazy phase. The value returned is the damage after those limits.
    /// </summary>
    public override int ApplyDamage(int damage, int LimitDamageValue, long id, bool bFriend, bool bDotDamage, bool bLimitDamage)
    {
        if(LimitDamageValue > 0 && bLimitDamage)
        {
            if(damage > LimitDamageValue)
            {
                damage = LimitDamageValue;
            }
        }

        // An overshooting hit leaves 1 HP: HP 3 takes 2. With HP 2 or less it deals 0.
        if (damage > characterInfo.HP)
        {
            damage = characterInfo.HP - 1 > 1 ? characterInfo.HP - 1 : 0;
        }
        
        float fDamageRate   = (characterInfo.HP - damage) / (float)characterInfo.HPMaximum;

        // With HPMaximum 10000, HP 3000, a damage of 1000 and crazyHPRate 0.25, the rate is 0.2.
        // That triggers the phase, so HP stays 3000 until Recovery refills it.
        if (!CheckHPRate(fDamageRate , (uint) damage))
        {
            characterInfo.HP -= damage;
        }

        if(!bDotDamage)
        {
            if(bDotDamage == false)
            {
                BattleReportScript.BattleInfo info = BattleReportTableScript.Instance().GetBattleInfo(id, bFriend);
                if (info != null && hud)
                {
                    // The meter total adds this hit to the attacker's reported direct and
                    // damage-over-time damage. When the report or HUD is missing, it is only
                    // logged.
                    int totalDamage = info.Damage + info.DamageDot + damage;
                    hud.worldBossDamageMeter.UpdateDamageMeter(id, battleScript.accumulationDamage, totalDamage);
                }
                else
                {
                    string strLog = string.Format("WorldBoss Damage null {0}{1}",id, bFriend);
                    Debug.Log(strLog);
                }
            }
        }

        return damage;
    }

    /// <summary>
    /// The same cap rule as ApplyDamage. It is applied only when LimitDamage is positive.
    /// </summary>
    public override int CheckLimitDamage(int _damage)
    {
        if(LimitDamage > 0 && _damage > LimitDamage)
        {
            _damage     = LimitDamage;
        }

        return _damage;
    }
}
