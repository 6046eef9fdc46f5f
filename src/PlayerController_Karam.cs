/*
 * Handles damage for a character that takes the usual hits but adds a weakness rule, a damage cap
 * and body parts that vanish as HP drops. OnHit runs each hit through a fixed order: weakness
 * bonuses, battle log, ModifyHit, heal-mode projectiles, shield, forced push, exchange and bleed,
 * then OnDamage, damage statistics, aggro, the hit-motion decision and finally SetHitState.
 * ApplyDamage applies LimitDamage-style capping and calls CheckHPRate with the HP ratio the hit
 * will leave, before HP is reduced. CheckHPRate walks hideObject forward from curIndex_hideParts,
 * so stages fire once each and in list order. UpdateDotDamage combines the Addicted, Poison and
 * Venom ticks into one capped OnDamage call and uses SetDotDps to report each attacker's share.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerController_Karam : PlayerController
{
	/// <summary>
	/// When positive, caps damage in UpdateDotDamage, CheckLimitDamage, ApplyDamage (when
	/// bLimitDamage is set) and the value OnHit passes to OnDamage; zero or less means no cap.
	/// </summary>
	public int	LimitDamage;			// 몬스터 인디대미지(몬, 스kill 공격 동일).

	/// <summary>
	/// One HP stage: once a hit leaves the HP ratio below amountHP, every Transform in Trans is
	/// scaled to zero and fxObj, if set, is spawned offset by fxPos.
	/// </summary>
	[System.Serializable]
	public struct hideParts
	{
		public List<Transform>	Trans;
		public float			amountHP;
		public GameObject		fxObj;
		public Transform		fxPos;
	}

	/// <summary>
	/// ----- 까랑이 약점 관련 추가 -----
	/// </summary>

	// 제한
	public Skill.EffectType weaknessType;			// 약점 등록한 속성
	/// <summary>
	/// Applies only while the effect named by weaknessType is on this character, the hit is not
	/// already critical and it has an attacker.
	/// </summary>
	public bool weaknessCritical;					// 크리티컬 허용 여부
	/// <summary>
	/// Grants full defense ignore (amount 1.0) under the same weakness condition.
	/// </summary>
	public bool weaknessIgnoreDefPoint;				// 이그노어 허용 여부
	// 강제 넉백 루틴 관련
	public float pushPowerAmount;

	/// <summary>
	/// Must be ordered by descending amountHP, because CheckHPRate stops at the first stage whose
	/// threshold is not above the current ratio.
	/// </summary>
	public List<hideParts> hideObject;
	/// <summary>
	/// Index of the first stage not yet triggered; it only grows, so hidden parts never come back.
	/// </summary>
	[System.NonSerialized]
	private int curIndex_hideParts = 0;

	/// <summary>
	/// ----- 까랑이 약점 관련 추가 -----
	/// </summary>

	public override void SetPushPower(Vector3 pushPower, bool bLimit, eForceDirection _force)
	{
		// Only inward point pushes are applied; a push with any other direction returns without
		// reaching the base, so it has no effect.
		if(_force == eForceDirection.Point_InSide
		   || _force == eForceDirection.Point_InSide_Axis)
		{
			// 강제로 밀림 현상 추가
			Vector3 bounced = Vector3.zero;
			// Only x and z are boosted: pushPower (2,1,4) with pushPowerAmount 0.5 gives bounced
			// (1,0,2) and a final push of (3,1,6); with an amount of zero or less the push passes
			// unchanged.
			if(pushPowerAmount > 0.0f)
			{
				bounced.x = pushPower.x * pushPowerAmount;
				bounced.z = pushPower.z * pushPowerAmount;
			}
			pushPower = pushPower + bounced;

			base.SetPushPower(pushPower, bLimit, _force);
		}
	}

	override protected void OnHit(HitInfo info)
	{
		// A dead character ignores hits entirely, including heals from heal-mode projectiles.
		if (IsDead) {
			return;
		}
		
		//---------------------------
		// 까랑이 약점 관련 추가
		//---------------------------
		
		// 지정한 이펙트에 걸린 상태인지
		if( weaknessType != Skill.EffectType.None )
		{
			// Set when any entry in the status list matches weaknessType; the loop stops at the
			// first match.
			bool enableWeakness = false;

			// 리스트를 불러와서 체크한다.
			List<StatusEffectManager.Status> list = Status.GetStatusList();
			for( int i = 0 ; i < list.Count ; i++ )
			{
				if( list[i].type == weaknessType )
				{
					enableWeakness = true;
					break;
				}
			}
			
			// 맞는 상태이상임
			if( enableWeakness )
			{
				// 해당 공격에 치명타 기능을 추가 한다.
				if( weaknessCritical && !info.bCritical && info.Attacker != null )
				{
					// Needs an attacker, since the bonus uses the attacker's critical damage rate.
					info.Damage += (int)(info.Damage * info.Attacker.CRIDMG_RATE);
					// The bonus adds Damage × CRIDMG_RATE, so 100 damage at a rate of 0.5 becomes
					// 150; the flag also makes OnDamage receive the hit as critical.
					info.bCritical = true;
				}
				
				// 방어구 무시 기능 추가
				if( weaknessIgnoreDefPoint )
				{
					// Both the flag and a full amount are needed for the defense to be ignored
					// completely.
					info.IgnoreDefPoint = true;
					info.IgnoreDefPointAmount = 1.0f;
				}
			}
		}

		//---------------------------
		// 까랑이 약점 관련 추가
		//---------------------------



		if (info.Attacker != null) {
			// Logged before ModifyHit, so these values include the weakness bonus but not later
			// changes.
			UserDataManager.Instance().AddBattleLog("[HITINFO:" + info.Attacker.characterInfo.NAME + " => " + this.characterInfo.NAME + "]");
			UserDataManager.Instance().AddBattleLog("DAMAGE : " + info.Damage);
			UserDataManager.Instance().AddBattleLog("CRITICAL : " + info.bCritical);
			UserDataManager.Instance().AddBattleLog("SKILL : " + info.bSkill);
		}
		else {
			UserDataManager.Instance().AddBattleLog("[HITINFO : ATTACKER IS NULL!]");
		}
		
		//---------------------------
		info = ModifyHit(info);
		
		// A projectile in heal mode turns the whole hit into a heal of info.Damage and returns
		// before the playing check, the shield and every later step.
		ProjectileController projectilectrl = info.Projectile == null ? null : info.Projectile.GetComponent<ProjectileController>();
		if (info.Projectile != null && projectilectrl != null && projectilectrl.HealMode) {
			//힐러속성 추가.
			HITReportInfo reportInfo = new HITReportInfo(info.Damage, info, Skill.EffectType.None);
			this.OnHeal(reportInfo);
			return;
		}
		// Outside active play, non-heal hits stop here without damage, push or motion.
		if (BattleScript && !BattleScript.IsPlaying)
			return;

		// An active shield spends 1.0 of its amount and zeroes all damage, but the hit continues,
		// so push, OnDamage with zero and the motion logic still run.
		if (Status[Skill.EffectType.Shield].isActive) {
			Status.DecAmount(Skill.EffectType.Shield, 1.0f );
			info.Damage = 0;
			info.FixedDamage = 0;
			info.bSkill = true;
			info.bForceDamageMotion = false;
			info.Accuracy = 0.0f;

			gameObject.SendMessage("OnShield", info, SendMessageOptions.DontRequireReceiver);
		}
		
		// Any nonzero forced push goes through this class's SetPushPower, so only inward point
		// directions move the character.
		if( 0.0f < info.ForcePushPower.magnitude )
		{
			// 강제 넉백
			SetPushPower( info.ForcePushPower, false, info.forceDirection );
		}

		// Converts the total damage into a heal: Damage 80 plus FixedDamage 20 at amount 0.5 heals
		// 50, then damage is zeroed and bNoDamageInfo is passed inverted to OnDamage.
		if (Status[Skill.EffectType.ExchangeDamage].isActive) {
			int actualDamage = info.Damage + info.FixedDamage;
			int exchangeDamage = Mathf.RoundToInt(actualDamage * Status[Skill.EffectType.ExchangeDamage].Amount);
			
			UserDataManager.Instance().AddBattleLog("[ExchangeDamage]");
			HITReportInfo reportInfo = new HITReportInfo(exchangeDamage, Skill.EffectType.ExchangeDamage, characterInfo.Id, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero);
			this.OnHeal(reportInfo);
			info.Damage = 0;
			info.FixedDamage = 0;
			info.bNoDamageInfo = true;
		}
		// Bleed heals the attacker by Amount × total damage, unless Curse is also active or the
		// attacker is missing or dead; after an exchange the total is already zero.
		if (Status[Skill.EffectType.Bleed].isActive)
		{
			bool bleed = true;
			if( Status[Skill.EffectType.Curse].isActive )
				bleed = false;
			if( bleed )
			{
				int damage = info.Damage + info.FixedDamage;
				int bleedAmount = Mathf.RoundToInt(Status[Skill.EffectType.Bleed].Amount * damage);
				if (info.Attacker && !info.Attacker.IsDead)
				{
					UserDataManager.Instance().AddBattleLog("[Bleed]");
					HITReportInfo reportInfo = new HITReportInfo(bleedAmount, Skill.EffectType.Bleed, MyReportID, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero);
					info.Attacker.OnHeal(reportInfo);
				}
			}
		}

		// resultDamage is taken from the real HP change rather than OnDamage's return, and Max
		// clamps it at zero if HP rose.
		int prevCharacterInfoHp = characterInfo.HP;
		HITReportInfo hitReportInfo = new HITReportInfo(info.Damage, info, Skill.EffectType.DamageReflection);
		int realDamage = OnDamage (hitReportInfo, false, !info.bNoDamageInfo, info.bCritical, false, false, true, LimitDamage, info.exInfo);
		int resultDamage = Mathf.Max(0, prevCharacterInfoHp-characterInfo.HP);
		
		// From here on, info.Damage is the HP actually lost, which is what Addicted stacks,
		// statistics and OnVictimDamage receive.
		info.Damage = resultDamage;

		// Addicted stacks grow only when the hit carries the ADDICTENABLE flag; with
		// StatusReflection and an addicted attacker, the stacks go to the attacker instead.
		if ((info.exInfo & HitInfo.HIT_EXINFO_ADDICTENABLE) != 0 && Status[Skill.EffectType.Addicted].isActive)  {
			// Reflection needs an attacker to pass the stacks to.
			if (Status[Skill.EffectType.StatusReflection].isActive && info.Attacker != null && info.Attacker.Status[Skill.EffectType.Addicted].isActive) {
				info.Attacker.Status.ModifyStatusAmount(Skill.EffectType.Addicted, info.Damage);
			}
			else{
				Status.ModifyStatusAmount(Skill.EffectType.Addicted, info.Damage);
			}
		}
		// Records per-attacker totals and counts, split into normal and skill hits; the sample
		// list keeps only the first 30 normal hits. This character's own totals use xdata_3 and
		// xdata_4.
		if (info.Attacker != null)
		{
			if (!info.bSkill) {
				info.Attacker.characterInfo.xdata += resultDamage;
				info.Attacker.characterInfo.xdata_count++;
				if (info.Attacker.characterInfo.xdata_sample.Count < 30)
					info.Attacker.characterInfo.xdata_sample.Add(resultDamage);
			}
			else {
				info.Attacker.characterInfo.xdata_2 += resultDamage;
				info.Attacker.characterInfo.xdata2_count++;
			}

			if (!info.bSkill) {
				characterInfo.xdata_3 += resultDamage;
				characterInfo.xdata3_count++;
			}
			else {
				characterInfo.xdata_4 += resultDamage;
				characterInfo.xdata4_count++;
			}
		}
		
		// 딜레이 해서 때릴 시.
		if (StateName == "Idle" && !IsDead && !bTutorialControl) {
			// 다단히트때 .. 너무 뻣뻣하게 굳지 않도록...
			SetFreeze(0.1f, false);
		}
		
		// In arena mode any attacker draws aggro unless this character is afraid; elsewhere only
		// characters tagged Monster retarget.
		if (BattleScript && BattleScript.ArenaMode) {
			if (!IsFear && info.Attacker) {
				TryAggroTarget(info.Attacker.gameObject);
			}
		}
		else {
			// 몬스터는 때리는놈을 빡종스킬 대상으로 돌릴 수 있다.
			if (this.CompareTag("Monster")) {
				if (!IsFear && info.Attacker) {
					TryAggroTarget(info.Attacker.gameObject);
				}
			}
		}
		//---------------------------
		
		if (BattleScript && BattleScript.AILogEnable && info.Attacker != null) Debug.Log("[=ATK=]" + info.Attacker.name + " >> " + this.name + "("+info.Damage+")");
		
		// Starts from HitMotionFilter; the branches below can cancel the motion, and later steps
		// can force it back on or cancel it again.
		bool bHitMotion = HitMotionFilter(info);
		
		if (bHitMotion) {
			// 피격모션시만...
			bool bForceImmune = (info.Type == HitInfo.DamageType.Crush
			                     || info.Type == HitInfo.DamageType.FlyDamage)
			&& IsImmune(ImmuneType.Knockback);
			// For skill hits, if there is no attacker or CheckAccuracy_CrushMulti returns true,
			// the motion is cancelled, accuracy drops to zero and the character is pushed away
			// from the projectile or attacker.
			if (info.bSkill) {
				if (info.Attacker != null) {
					if (!CheckAccuracy_CrushMulti(info.Attacker.HitRate, false)) {
						if (!Status[Skill.EffectType.StatusBarrier].isActive) {
							// Stun is stripped from the hit when this character is immune to it,
							// and also whenever the knockback-immunity branch below runs.
							if (info.bStun && IsImmune(ImmuneType.Stun)) {
								info.bStun = false;
							}
							if (bForceImmune) {
								if (bHitMotion && this.hud != null && info.bUseHitEffect) {
									if (IsImmune(ImmuneType.Knockback)) {
										this.hud.OnImmune(this, ImmuneType.Knockback);
									}
									else {
										this.hud.OnPhysResist(this);
									}
								}
								bHitMotion = false;
								info.Accuracy = 0.0f;
								if (info.Attacker) {
									// 튕겨내기
									float defenseFactor = 1.0f;
									GameObject from = info.Projectile ? info.Projectile : info.Attacker.gameObject;

									Vector3 dir;
									// The push points from the source toward this character,
									// scaled by Power: a source at the origin, this at (3,0,4) and
									// Power 2 give (1.2,0,1.6).
									dir = (transform.position - from.transform.position).normalized * info.Power * defenseFactor;

									SetPushPower(dir, false, info.forceDirection);
								}
								info.bStun = false;
							}
							else {
								// A skill hit that gets past the accuracy and barrier checks
								// without knockback immunity is marked fully accurate.
								info.Accuracy = 1.0f;
							}
						}
					}
					else {
						bHitMotion = false;
						info.Accuracy = 0.0f;
						if (info.Attacker) {
							// 튕겨내기
							float defenseFactor = 1.0f;
							GameObject from = info.Projectile ? info.Projectile : info.Attacker.gameObject;
							
							Vector3 dir;
							dir = (transform.position - from.transform.position).normalized * info.Power * defenseFactor;

							SetPushPower(dir, false, info.forceDirection);
						}
					}
				}
				else {
					bHitMotion = false;
					info.Accuracy = 0.0f;
					if (info.Attacker) {
						// 튕겨내기
						float defenseFactor = 1.0f;
						GameObject from = info.Projectile ? info.Projectile : info.Attacker.gameObject;
						
						Vector3 dir;
						dir = (transform.position - from.transform.position).normalized * info.Power * defenseFactor;

						SetPushPower(dir, false, info.forceDirection);
					}
				}
			}
			else {
				// For normal hits, only Crush and FlyDamage types are checked; plain Hit types
				// keep their motion.
				if (info.Type == HitInfo.DamageType.Crush || info.Type == HitInfo.DamageType.FlyDamage) {
					if (info.Attacker != null) {
						if (!CheckAccuracy_Crush(info.Attacker.HitRate, false)) {
							if (!Status[Skill.EffectType.StatusBarrier].isActive) {
								if (bForceImmune) {
									if (bHitMotion && this.hud != null && info.bUseHitEffect) {
										if (IsImmune(ImmuneType.Knockback)) {
											this.hud.OnImmune(this, ImmuneType.Knockback);
										}
										else {
											this.hud.OnPhysResist(this);
										}
									}
									bHitMotion = false;
									info.Accuracy = 0.0f;
								}
							}
						}
						else {
							bHitMotion = false;
							info.Accuracy = 0.0f;
						}
					}
					else {
						bHitMotion = false;
						info.Accuracy = 0.0f;
					}
				}
			}
		}
		else {
			// PC상태이상 처리...
			if (info.bSkill) {
				// Without a hit motion, skill hits become fully accurate, while normal stun hits
				// apply Stun for StunLength using Resist.
				info.Accuracy = 1.0f;
			}
			else if (info.bStun) {
				ActiveStatus(info.Attacker, Skill.EffectType.Stun, 1.0f, info.StunLength, 0.0f, Resist);
			}
			// A frozen character hit with a relative-front push is pushed away from the source at
			// twice Power.
			if (IsFrozen && info.forceDirection == eForceDirection.Direction_Relative_Front && (info.Projectile || info.Attacker)) {
				GameObject from = info.Projectile ? info.Projectile : info.Attacker.gameObject;
				Vector3 dir = transform.position - from.transform.position;
				dir = dir.normalized * info.Power;
				SetPushPower(dir * 2, false, info.forceDirection);
			}
		}
		
		
		UserDataManager.Instance().AddBattleLog("ResultDamage : " + (float)info.Damage);
		
		// 공중고정 중인 놈은 기본적으로 강제드랍모션.
		if (IsAirHolding) {
			// An air-held character always plays the drop motion, even if it was cancelled above.
			bHitMotion = true;
		}
		
		if (IsSleep) {
			// Any hit that gets this far wakes a sleeping character.
			Status.ClearStatus(Skill.EffectType.Sleep);
		}

		// 넉백 면역 판정 후, 이펙트 무시하도록 추가
		if ( bHitMotion && info.Type != HitInfo.DamageType.Hit )
		{
			// Knockback-immune characters still play the motion, but downgraded to a plain Hit
			// type.
			bool bForceImmune = IsImmune(ImmuneType.Knockback);
			if ( bForceImmune ) {
				info.Type = HitInfo.DamageType.Hit;
			}
		}
		
		// 계단에서 맞았으면 올라가게...
		if (bHitMotion && IsFallDown) {
			// A falling character skips the hit motion.
			bHitMotion = false;
		}
		
		SetHitState(info, bHitMotion);
		
		if(info.Attacker)
		{
			// The attacker gets the final info, in which Damage is the HP actually lost.
			info.Attacker.SendMessage( "OnVictimDamage", info, SendMessageOptions.DontRequireReceiver );
		}
	}

	public override void UpdateDotDamage()
	{		
		int totalDotDamage = 0;
		int damageValue = 0;
		int curHPValue = HP;
		
		// Each call uses up 2.0 of dotDamageTime.
		dotDamageTime-=2.0f;
		
		// totalDotDamage accumulates over the three effects and is capped after each one;
		// damageValue is the part each effect adds under the cap. With LimitDamage 100, Addicted
		// 60 and Poison 70, the total caps at 100 and Poison reports 40.
		if (Status[Skill.EffectType.Addicted].isActive) {
			int addicted_dmg = Mathf.RoundToInt(Status[Skill.EffectType.Addicted].Amount);
			totalDotDamage += addicted_dmg;

			if ((LimitDamage > 0) && (totalDotDamage > LimitDamage)) totalDotDamage = LimitDamage;

			damageValue = totalDotDamage;

			SetDotDps(Skill.EffectType.Addicted, ref curHPValue, damageValue);
		}
		if (Status[Skill.EffectType.Poison].isActive) {
			// Poison scales with current HP, while Venom scales with HPMaximum.
			int poison_dmg = Mathf.RoundToInt(HP * Status[Skill.EffectType.Poison].Amount);
			totalDotDamage += poison_dmg;
			
			if ((LimitDamage > 0) && (totalDotDamage > LimitDamage)) totalDotDamage = LimitDamage;

			damageValue = totalDotDamage - damageValue;
			if(damageValue < 0)
				damageValue = 0;

			SetDotDps(Skill.EffectType.Poison, ref curHPValue, damageValue);
		}
		if (Status[Skill.EffectType.Venom].isActive) {
			int venom_dmg = Mathf.RoundToInt(characterInfo.HPMaximum * Status[Skill.EffectType.Venom].Amount);
			totalDotDamage += venom_dmg;

			if ((LimitDamage > 0) && (totalDotDamage > LimitDamage)) totalDotDamage = LimitDamage;
		
			damageValue = totalDotDamage - damageValue;
			if(damageValue < 0)
				damageValue = 0;
	
			SetDotDps(Skill.EffectType.Venom, ref curHPValue, damageValue);
		}
		
		// SetDotDps only reports and reduces the local curHPValue; HP actually changes only
		// through this single combined OnDamage call.
		if (0 < totalDotDamage) {
			HITReportInfo reportInfo = new HITReportInfo(totalDotDamage, Skill.EffectType.None, 0, 0, false, false);
			this.OnDamage(reportInfo, true, true, false, false, true, true, LimitDamage);
		}
	}
	
	/// <summary>
	/// Reports DOT damage for each attacker registered for the effect. Each value is recomputed
	/// from that attacker's own amount, reduced by InvincibilityHealth, zeroed by Invincibility,
	/// Shield or Stone, and clamped to the HP left in _curHP. Because _curHP is passed by reference
	/// across the three effects, reported amounts never exceed the HP present at the start of the
	/// tick.
	/// </summary>
	override protected void SetDotDps(Skill.EffectType type, ref int _curHP, int _damageValue)
	{
		int attackerCnt = 0;
		Dictionary<PlayerController, float> dic = Status.GetStatus_Attacker(type, out attackerCnt);

		if(attackerCnt > 0)
		{
			int value = 0;

			foreach(KeyValuePair<PlayerController, float> pair in dic)
			{
				if(type == Skill.EffectType.Addicted)
				{
					value = Mathf.RoundToInt(pair.Value);
				}
				else if(type == Skill.EffectType.Poison)
				{
					value = Mathf.RoundToInt(HP * pair.Value);
				}
				else if(type == Skill.EffectType.Venom)
				{
					value = Mathf.RoundToInt(characterInfo.HPMaximum * pair.Value);
				}
				
				if(Status[Skill.EffectType.InvincibilityHealth].isActive)
				{
					// The value becomes whatever DecAmount returns after drawing on
					// InvincibilityHealth.
					float amount = Status.DecAmount(Skill.EffectType.InvincibilityHealth, value);
					value = Mathf.RoundToInt(amount);
				}

				if(Status[Skill.EffectType.Invincibility].isActive)
				{
					value = 0;
				}
				else if(Status[Skill.EffectType.Shield].isActive)
				{
					value = 0;
				}
				else if(Status[Skill.EffectType.Stone].isActive)
				{
					value = 0;
				}

				// With 50 HP left and a value of 80, the report records 50 and _curHP drops to 0.
				if(_curHP > value)
				{
					_curHP = _curHP - value;
				}
				else
				{
					value = _curHP;
					_curHP = 0;
				}

				// Entries whose attacker is gone still use up _curHP but produce no report.
				if(pair.Key)
				{
					BattleReportTableScript.Instance().Input(BattleReportTableScript.DAMAGETYPE.DAMAGE_DOT, value, new ReportIDInfo(this.MyReportID, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero), new HITReportInfo(_damageValue, type, pair.Key.MyReportID, pair.Key.characterInfo.No, pair.Key.characterInfo.friendHero, pair.Key.characterInfo.scenarioHero));
				}
			}
		}
	}

	/// <summary>
	/// Moves the character by ForcePushPower for this frame. With bForceLimit set, x and z are
	/// clamped to forceLimitPos in the allowed direction, a NONE direction freezes that axis, and
	/// live characters in the way block movement toward them. Without the limit, live characters
	/// hit are pushed along. LimitMove applies the final position in both cases.
	/// </summary>
	override protected void CheckObjectCollision()
	{
		Vector3 moveAmount = ForcePushPower * Time.deltaTime;
		Vector3 nextPos = transform.position + moveAmount;

		if(bForceLimit)
		{
			// 밀림 제한 방향 처리
			if(ForceLimitInfo.eRight == sForcePushLimit.eDIRECTION.LEFT)
			{
				// LEFT keeps x from going below the limit: with a limit at -5 and a next x of -6,
				// x becomes -5. RIGHT mirrors this.
				if(ForceLimitInfo.forceLimitPos.x > nextPos.x)
					nextPos.x = ForceLimitInfo.forceLimitPos.x;
			}
			else if(ForceLimitInfo.eRight == sForcePushLimit.eDIRECTION.RIGHT)
			{
				if(ForceLimitInfo.forceLimitPos.x < nextPos.x)
					nextPos.x = ForceLimitInfo.forceLimitPos.x;
			}
			else if(ForceLimitInfo.eRight == sForcePushLimit.eDIRECTION.NONE)
			{
				nextPos.x = transform.position.x;
			}

			// UP and DOWN clamp z the same way, from above and from below.
			if(ForceLimitInfo.eUp == sForcePushLimit.eDIRECTION.UP)
			{
				if(ForceLimitInfo.forceLimitPos.z < nextPos.z)
					nextPos.z = ForceLimitInfo.forceLimitPos.z;
			}
			else if(ForceLimitInfo.eUp == sForcePushLimit.eDIRECTION.DOWN)
			{
				if(ForceLimitInfo.forceLimitPos.z > nextPos.z)
					nextPos.z = ForceLimitInfo.forceLimitPos.z;
			}
			else if(ForceLimitInfo.eUp == sForcePushLimit.eDIRECTION.NONE)
			{
				nextPos.z = transform.position.z;
			}

			List<GameObject> collided;
			if(GetCollideObstacle(nextPos, new GameObject[]{ gameObject }, out collided, 1.0f))
			{
				foreach(GameObject obj in collided)
				{
					PlayerController other = obj.GetComponent<PlayerController>();
					// Non-characters and dead characters neither block nor get pushed.
					if(other == null || other.IsDead)
						continue;

					// 부딪힌 대상 방향으로는 밀리지 않는다.
					if(ForceLimitInfo.eRight == sForcePushLimit.eDIRECTION.LEFT)
					{
						if(other.transform.position.x < transform.position.x)
							nextPos.x = transform.position.x;
					}
					else if(ForceLimitInfo.eRight == sForcePushLimit.eDIRECTION.RIGHT)
					{
						if(other.transform.position.x > transform.position.x)
							nextPos.x = transform.position.x;
					}

					if(ForceLimitInfo.eUp == sForcePushLimit.eDIRECTION.UP)
					{
						if(other.transform.position.z > transform.position.z)
							nextPos.z = transform.position.z;
					}
					else if(ForceLimitInfo.eUp == sForcePushLimit.eDIRECTION.DOWN)
					{
						if(other.transform.position.z < transform.position.z)
							nextPos.z = transform.position.z;
					}
				}
			}
		}
		else
		{
			List<GameObject> collided;
			if(GetCollideObstacle(nextPos, new GameObject[]{ gameObject }, out collided, 1.0f))
			{
				foreach(GameObject obj in collided)
				{
					PlayerController other = obj.GetComponent<PlayerController>();
					if(other == null || other.IsDead)
						continue;

					// 부딪힌 대상을 함께 밀어낸다.
					Vector3 dir = (other.LandPosition - LandPosition).normalized;
					// The scaling is per component: ForcePushPower (4,0,0), movement along +x and
					// dir (0.6,0,0.8) give (2.4,0,0), so any axis that is zero in either direction
					// adds nothing.
					Vector3 push = Vector3.Scale(ForcePushPower, Vector3.Scale(moveAmount.normalized, dir));
					other.SetPushPower(push, false, eForceDirection.Direction_Relative_Back);
				}
			}
		}

		LimitMove(nextPos);
	}
	
	override public int ApplyDamage(int damage, int LimitDamageValue, long id, bool bFriend, bool bDotDamage, bool bLimitDamage)
	{
		// The cap applies only when a positive limit is given and bLimitDamage is set.
		if ((LimitDamageValue > 0)&&(bLimitDamage)) {
			if(damage > LimitDamageValue)
				damage = LimitDamageValue;
		}

		// The ratio of HP left after the hit, taken before HP is reduced: 500 HP of 1000 with 200
		// damage gives 0.3.
		float r = (float)(characterInfo.HP - damage) / characterInfo.HPMaximum;
		
		// 체력 히든 파츠 처리.
		CheckHPRate(r, (uint)damage);

		characterInfo.HP -= damage;

		return damage;
	}

	/// <summary>
	/// Advances tempIndex past every stage whose threshold is above _rate, so one large hit can
	/// trigger several stages. With thresholds 0.7, 0.4 and 0.1, an index of 0 and a rate of 0.3,
	/// stages 0 and 1 are hidden and the index becomes 2. Always returns true.
	/// </summary>
	public override bool CheckHPRate(float _rate, uint _damage)
	{
		int tempIndex = curIndex_hideParts;

		while(tempIndex < hideObject.Count)
		{
			if(hideObject[tempIndex].amountHP > _rate)
			{
				tempIndex++;
			}
			else
			{
				break;
			}
		}

		if(curIndex_hideParts < tempIndex)
		{
			for(int z = curIndex_hideParts ; z < tempIndex ; z++)
			{
				int cnt = hideObject[z].Trans.Count;
				for(int i = 0 ; i < cnt ; i++)
				{
					hideObject[z].Trans[i].localScale = Vector3.zero;
				}

				if(hideObject[z].fxObj)
				{
					// fxPos must be assigned whenever fxObj is set. The effect is placed at the
					// prefab's position plus fxPos's world position, with the two rotations
					// combined.
					GameObject fxObj = MonoBehaviour.Instantiate(hideObject[z].fxObj, hideObject[z].fxObj.transform.position + hideObject[z].fxPos.position, hideObject[z].fxObj.transform.rotation * hideObject[z].fxPos.rotation) as GameObject;
				}
			}
			curIndex_hideParts = tempIndex;
		}

		return true;
	}

	public override int CheckLimitDamage(int _damage)
	{
		// The same cap as ApplyDamage, using this character's own LimitDamage.
		if ((LimitDamage > 0)&&(_damage > LimitDamage))
			_damage = LimitDamage;
		return _damage;
	}
}
