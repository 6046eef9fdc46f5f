/*
 * Handles a battle character's combat side: resolving incoming hits, launching attacks, and the
 * timed states of invisibility, groggy, sleep, frost and air hold. OnAttack either spawns a
 * projectile and gives it the HitInfo through a SetTarget message, or sends OnHit directly to one
 * target or to every enemy inside the area cone. OnHit then runs shield, exchange, bleed and
 * damage in order, decides whether a hit motion plays, passes that to SetHitState and echoes
 * OnVictimDamage to the attacker. Pushes are requested through SetPushPower, and FixedUpdate
 * decays ForcePushPower each physics step. While the battle is playing, FixedUpdate also ticks
 * statuses and fires auto skills. Charmed flips the enemy and ally tags, which changes whom area
 * attacks, heals and trigger redirects reach.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Turns a hit into a push according to info.forceDirection. Point_InSide pulls toward
    /// TargetPoint and Point_OutSide pushes away from it. Point_InSide_Axis pulls and also sets a
    /// stopping position. Any other value pushes away from the projectile, or from the attacker
    /// when there is no projectile. The push length equals info.Power because the direction is
    /// normalized first; when the two points coincide, the push is zero.
    /// </summary>
    void SetPushPowerInfo(HitInfo info)
    {
        if (info.forceDirection == eForceDirection.Point_InSide)
        {
            Vector3 vForcePush = (info.TargetPoint - transform.position).normalized * info.Power;
            SetPushPower(vForcePush, false, info.forceDirection);
        }
        else if (info.forceDirection == eForceDirection.Point_OutSide)
        {
            Vector3 vForcePush = (transform.position - info.TargetPoint).normalized * info.Power;
            SetPushPower(vForcePush, false, info.forceDirection);
        }
        else if (info.forceDirection == eForceDirection.Point_InSide_Axis)
        {
            Vector3 vForcePush = (info.TargetPoint - transform.position).normalized * info.Power;
            SetPushPower(vForcePush, true, info.forceDirection);

            // Each condition is 0 when that push component is zero, 1 when positive and 2 when
            // negative. The sign is read after multiplying by Power, so a negative Power flips it
            // and a zero Power leaves both at 0.
            int Condition_X = 0;
            int Condition_Z = 0;

            if (vForcePush.x > 0)
                Condition_X = 1;//x 축을 중심으로 밂
            else if (vForcePush.x < 0)
                Condition_X = 2;

            if (vForcePush.z > 0)
                Condition_Z = 1;//z 축을 중심으로 밂
            else if (vForcePush.z < 0)
                Condition_Z = 2;

            // The limit sits short of TargetPoint, on the approaching side, by the attacker's
            // move_radius plus 0.2. Example: TargetPoint x 5, position x 2 and move_radius 0.5
            // give Condition_X 1 and fOffsetX 5 - 0.7 = 4.3. With equal z, Condition_Z stays 0 and
            // fOffsetZ keeps the current z. The y of the limit is always 0.
            float fOffsetX = 0.0f;
            float fOffsetZ = 0.0f;
            if (Condition_X == 1)
                fOffsetX = info.TargetPoint.x - (info.Attacker.move_radius + 0.2f);
            else if (Condition_X == 2)
                fOffsetX = info.TargetPoint.x + (info.Attacker.move_radius + 0.2f);
            else
                fOffsetX = transform.position.x;

            if (Condition_Z == 1)
                fOffsetZ = info.TargetPoint.z - (info.Attacker.move_radius + 0.2f);
            else if (Condition_Z == 2)
                fOffsetZ = info.TargetPoint.z + (info.Attacker.move_radius + 0.2f);
            else
                fOffsetZ = transform.position.z;


            SetForceLimitPos(new Vector3(fOffsetX, 0.0f, fOffsetZ), Condition_X, Condition_Z);

        }
        else
        {
            // Needs either a Projectile or an Attacker; with neither, reading Attacker.gameObject
            // throws.
            GameObject weaponObject = info.Projectile ? info.Projectile : info.Attacker.gameObject;
            Vector3 vForcePush = (transform.position - weaponObject.transform.position).normalized * info.Power;
            SetPushPower(vForcePush, false, info.forceDirection);
        }
    }
    /// <summary>
    /// Resolves one incoming hit, and dead characters ignore it. Heal projectiles go to OnHeal.
    /// Otherwise, while the battle plays, shield, exchange, bleed and damage run in that order, the
    /// HP actually lost is written back into info.Damage, and aggro is updated. After that the hit
    /// motion decision is made and passed to SetHitState, and the attacker gets OnVictimDamage with
    /// the final info.
    /// </summary>
    protected virtual void OnHit(HitInfo info)
    {
        if (IsDead) return;

        // Being hit ends stay mode unless the character is in its move state.
        if (!bMoveState)
            StayMode = false;

        if (null != info.Attacker)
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

        // Every later step works on the HitInfo returned by ModifyHit, not on the one passed in.
        info = ModifyHit(info);

        var proj = info.Projectile == null ? null : info.Projectile.GetComponent<ProjectileController>();

        // A projectile flagged HealMode, as OnAttack sets for heal shots, turns the hit into a
        // heal of info.Damage and skips the whole damage branch. The hit motion decision below
        // still runs for it.
        if (null != info.Projectile && null != proj && proj.HealMode)
        {
            HITReportInfo repInfo = new HITReportInfo(info.Damage, info, Skill.EffectType.None);
            OnHeal(repInfo);
        }
        else
        {
            // Once the battle has stopped, a damaging hit returns here with no push, damage, hit
            // motion or OnVictimDamage message. With no battleScript at all, the hit goes on.
            if (battleScript && !battleScript.IsPlaying) return;
            // A shield charge absorbs the whole hit: one unit of Shield is spent, both damage
            // fields become zero, and bSkill is set so the hit takes the skill path below. Because
            // damage is zeroed first, the exchange, bleed and addicted steps that follow all see
            // zero.
            if (Status[Skill.EffectType.Shield].isActive)
            {
                Status.DecAmount(Skill.EffectType.Shield, 1f);
                info.Damage = 0;
                info.FixedDamage = 0;
                info.bSkill = true;
                info.bForceDamageMotion = false;
                info.Accuracy = 0f;
                gameObject.SendMessage("OnShield", info, SendMessageOptions.DontRequireReceiver);
            }

            // Any push carried by the hit is requested before damage is taken, whenever it has a
            // nonzero length.
            if (0 < info.ForcePushPower.magnitude)
                SetPushPower(info.ForcePushPower, false, info.forceDirection);

            // Exchange converts the whole hit into healing for this character. Example: Damage 40
            // and FixedDamage 10 with Amount 0.6 give a heal of RoundToInt(30) = 30. Both damage
            // fields are then zeroed, and bNoDamageInfo is set, which OnDamage receives inverted
            // as its third argument.
            if (Status[Skill.EffectType.ExchangeDamage].isActive)
            {
                int orgDamage = info.Damage + info.FixedDamage;
                int HealValue = Mathf.RoundToInt(orgDamage * Status[Skill.EffectType.ExchangeDamage].Amount);

                UserDataManager.Instance().AddBattleLog("[ExchangeDamage]");

                var health = new HITReportInfo(HealValue, Skill.EffectType.ExchangeDamage, characterInfo.Id, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero);
                OnHeal(health);

                info.Damage = 0;
                info.FixedDamage = 0;
                info.bNoDamageInfo = true;
            }
            // Bleed heals the attacker by Amount times the damage still left after the shield and
            // exchange steps. It is skipped when Curse is active on this character or when the
            // attacker is missing or dead. It does not reduce the damage this character takes.
            if (Status[Skill.EffectType.Bleed].isActive)
            {
                if (!Status[Skill.EffectType.Curse].isActive)
                {
                    int orgDamage = info.Damage + info.FixedDamage;
                    int HealValue = Mathf.RoundToInt(Status[Skill.EffectType.Bleed].Amount * orgDamage);

                    if (info.Attacker && !info.Attacker.IsDead)
                    {
                        UserDataManager.Instance().AddBattleLog("[Bleed]");
                        var HealInfo = new HITReportInfo(HealValue, Skill.EffectType.Bleed, (MyReportID), characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero);
                        info.Attacker.OnHeal(HealInfo);
                    }
                }
            }

            // HP is sampled before OnDamage so the real loss can be measured afterwards.
            var hpBefore = characterInfo.HP;

            var HitReport = new HITReportInfo(info.Damage, info, Skill.EffectType.DamageReflection);
            HitReport.fixedDamage = info.FixedDamage;
            int dmg = OnDamage(HitReport,
                false,
                !info.bNoDamageInfo,
                info.bCritical);

            // The lost HP replaces info.Damage, so every later step, OnVictimDamage included, sees
            // what was actually taken. Example: HP 100 before and 70 after gives 30. If HP rose or
            // stayed the same, the result floors at 0.
            var diff_dmg = Mathf.Max(0, hpBefore - characterInfo.HP);
            info.Damage = diff_dmg;
            // The AddictedPostDamage flag of exInfo feeds the lost HP into an addicted status. It goes onto the attacker
            // when status reflection is up, otherwise onto this character.
            if ((info.exInfo & (int)HitInfo.eExInfo.AddictedPostDamage) != 0)
            {
                if (Status[Skill.EffectType.StatusReflection].isActive)
                {
                    if (info.Attacker != null && info.Attacker.Status[Skill.EffectType.Addicted].isActive)
                        info.Attacker.Status.ModifyStatusAmount(Skill.EffectType.Addicted, info.Damage);
                }
                else
                {
                    if (Status[Skill.EffectType.Addicted].isActive)
                        Status.ModifyStatusAmount(Skill.EffectType.Addicted, info.Damage);
                }
            }

            // The attacker's xdata and xdata_2 totals collect damage dealt, split by bSkill. This
            // character's xdata_3 and xdata_4 collect damage received the same way. Only the first
            // 30 non-skill values are kept in xdata_sample.
            if (info.Attacker != null)
            {
                if (info.bSkill == false)
                {
                    info.Attacker.characterInfo.xdata += diff_dmg;
                    info.Attacker.characterInfo.xdata_count++;
                    if (info.Attacker.characterInfo.xdata_sample.Count < 30)
                        info.Attacker.characterInfo.xdata_sample.Add(diff_dmg);
                }
                else
                {
                    info.Attacker.characterInfo.xdata_2 += diff_dmg;
                    info.Attacker.characterInfo.xdata2_count++;
                }

                if (info.bSkill == false)
                {
                    characterInfo.xdata_3 += diff_dmg;
                    characterInfo.xdata3_count++;
                }
                else
                {
                    characterInfo.xdata_4 += diff_dmg;
                    characterInfo.xdata4_count++;
                }

            }

            // An idle character hit outside tutorial control only freezes for 0.1 seconds and
            // returns. It gains no aggro, plays no hit motion, skips SetHitState and sends no
            // OnVictimDamage.
            if (StateName == "Idle" && !IsDead && !bTutorialControl)
            {
                SetFreeze(0.1f, false);
                return;
            }

            // In arena mode, any character that is not feared aggroes onto its attacker. Elsewhere
            // only Monster-tagged characters do, and not while in the FirstGoInside state.
            if ((bool)battleScript && battleScript.ArenaMode)
            {
                if (!IsFear && info.Attacker)
                {
                    TryAggroTarget(info.Attacker.gameObject, false);
                }
            }
            else
            {
                if (StateName.Equals("FirstGoInside"))
                {
                }
                else if (CompareTag("Monster") && !IsFear && info.Attacker)
                {
                    TryAggroTarget(info.Attacker.gameObject, false);
                }
            }
        }

        if (battleScript && battleScript.AILogEnable && info.Attacker)
        {
            Debug.Log("[=ATK=]" + info.Attacker.name + " >> " + name + "(" + info.Damage + ")");
        }

        //기본 공격 판정 방식 선정
        bool bHitMotion = HitMotionFilter(info);
        // From here on, bHitMotion starts from HitMotionFilter and can only be cleared by the
        // checks below, until air hold forces it back on near the end.
        if (bHitMotion)
        {
            // Crush and FlyDamage are the knockdown types. bNoDrawbackReturn is true when such a
            // hit meets a Knockback-immune target, which cancels the motion and shows the immune
            // mark when hit effects are on.
            bool bBindReturn = (info.Type == HitInfo.DamageType.Crush || info.Type == HitInfo.DamageType.FlyDamage) ? true : false;
            bool bNoDrawbackReturn = IsImmune(ImmuneType.Knockback) && (bBindReturn == true) ? true : false;

            // A skill with an attacker and no StatusBarrier goes through three checks. Stun is
            // dropped if the target is immune. Knockback immunity or a true CheckAccuracy_Crush
            // cancels the motion. A cancelled motion counts as a miss, with Accuracy 0, no stun
            // and a plain push away from the weapon. A StatusBarrier cancels the motion outright
            // and gives the same push.
            if (info.bSkill)
            {
                //스킬 데미지인 경우 명중접전을 받는다

                if (null != info.Attacker)
                {
                    if (!Status[Skill.EffectType.StatusBarrier].isActive)
                    {

                        if (info.bStun)//면역띄우기...
                        {
                            if (IsImmune(ImmuneType.Stun))
                                info.bStun = false;
                        }

                        if (bNoDrawbackReturn)
                        {
                            if (hud != null && info.bUseHitEffect)
                            {
                                if (IsImmune(ImmuneType.Knockback))
                                    hud.OnImmune(this, ImmuneType.Knockback);
                                else
                                    hud.OnPhysResist(this);
                            }

                            bHitMotion = false;
                        }
                        else if (CheckAccuracy_Crush(info.Attacker.HitRate))
                        {
                            bHitMotion = false;
                        }

                        if (bHitMotion == false)
                        {
                            //명중하지 못함
                            info.Accuracy = 0f;
                            if (info.Attacker)
                            {
                                float r = 1f;
                                GameObject weaponObject = info.Projectile ? info.Projectile : info.Attacker.gameObject;

                                Vector3 vForcePush = (transform.position - weaponObject.transform.position).normalized * info.Power * r;
                                SetPushPower(vForcePush, false, info.forceDirection);
                            }
                            info.bStun = false;
                        }
                        else
                        {
                            info.Accuracy = 1f;
                        }
                    }
                    else
                    {
                        //방어막에 스킬 공격 무효
                        bHitMotion = false;
                        info.Accuracy = 0f;

                        if (info.Attacker)
                        {
                            float r = 1f;
                            GameObject weaponObject = info.Projectile ? info.Projectile : info.Attacker.gameObject;
                            Vector3 vForcePush = (transform.position - weaponObject.transform.position).normalized * info.Power * r;
                            SetPushPower(vForcePush, false, info.forceDirection);

                        }
                    }

                }
                else
                {
                    //어택커 없는 스킬데미지는..
                    if (Status[Skill.EffectType.StatusBarrier].isActive)
                    {
                        // With no attacker, a StatusBarrier is the only thing that cancels a
                        // skill's hit motion.
                        bHitMotion = false;
                        info.Accuracy = 0f;
                        if (info.Attacker)
                        {
                            float r = 1f;
                            GameObject weaponObject = info.Projectile ? info.Projectile : info.Attacker.gameObject;
                            Vector3 vForcePush = (transform.position - weaponObject.transform.position).normalized * info.Power * r;
                            SetPushPower(vForcePush, false, info.forceDirection);
                        }
                    }


                }
            }
            else
            {
                // Non-skill hits are checked only for Crush and FlyDamage; any other type keeps
                // the motion HitMotionFilter gave. The checks match the skill path but apply no
                // push and never touch Stun.
                if (info.Type == HitInfo.DamageType.Crush
                || info.Type == HitInfo.DamageType.FlyDamage)
                {
                    //밀어내짐...
                    if (null != info.Attacker)
                    {
                        if (!Status[Skill.EffectType.StatusBarrier].isActive)
                        {

                            //면역 판정
                            if (bNoDrawbackReturn)
                            {
                                if (bHitMotion && hud != null && info.bUseHitEffect)
                                {
                                    if (IsImmune(ImmuneType.Knockback))
                                        hud.OnImmune(this, ImmuneType.Knockback);
                                    else
                                        hud.OnPhysResist(this);
                                }

                                bHitMotion = false;
                                info.Accuracy = 0f;
                            }
                            else if (CheckAccuracy_Crush(info.Attacker.HitRate))
                            {
                                bHitMotion = false;
                                info.Accuracy = 0f;
                            }
                        }
                        else
                        {
                            bHitMotion = false;
                            info.Accuracy = 0f;
                        }

                    }
                    else
                    {
                        //어택커 없이 넘어지는 경우는?
                        if (Status[Skill.EffectType.StatusBarrier].isActive)
                        {
                            bHitMotion = false;
                            info.Accuracy = 0f;
                        }
                    }
                }
            }
        }
        else
        {
            // When no hit motion was chosen from the start, a skill counts as a full hit. Only a
            // non-skill hit applies its stun here, for info.StunLength seconds, through
            // ActiveStatus.
            if (info.bSkill)
            {
                info.Accuracy = 1f;
            }
            else
            {
                if (info.bStun)//기절은 hit판정때만...
                    ActiveStatus(info.Attacker, Skill.EffectType.Stun, 1f, info.StunLength);

            }
            if (0f < info.ForcePushPower.magnitude)
                SetPushPower(info.ForcePushPower, false, info.forceDirection);


            //냉각 또는 동결 처리...
            if (IsFrozen)
            {
                // A frozen target hit with no preset direction slides away from the projectile, or
                // from the attacker when there is no projectile, at twice info.Power.
                if (info.forceDirection == eForceDirection.None && (info.Projectile || info.Attacker))
                {
                    //냉각에 의한 밀려남
                    GameObject weaponObject = info.Projectile ? info.Projectile : info.Attacker.gameObject;
                    Vector3 vCollisionPush = (transform.position - weaponObject.transform.position).normalized * info.Power;
                    SetPushPower(vCollisionPush * 2f, false, info.forceDirection);
                }
            }
        }

        // Logs the damage after the HP-loss rewrite, or the unchanged heal amount for heal
        // projectiles.
        UserDataManager.Instance().AddBattleLog("ResultDamage : " + info.Damage);
        //끝으로 데미지 결과를 적용하고 상태를 결정한다.
        if (IsAirHolding)//트램폴린 효과...
            bHitMotion = true;

        // Air hold has just forced the motion back on whatever the checks above decided. Any hit
        // also clears Sleep, which ends the wait loop in Sleep.
        if (IsSleep)
            Status.ClearStatus(Skill.EffectType.Sleep);

        // A knockback-immune target still plays a motion, but knockdown types are downgraded to a
        // plain Hit. Example: FlyDamage on an immune target becomes Hit.
        if (bHitMotion && info.Type != HitInfo.DamageType.Hit)
        {
            bool bNoDrawback = IsImmune(ImmuneType.Knockback);

            if (bNoDrawback)
                info.Type = HitInfo.DamageType.Hit;
        }

        // A character that has already fallen down gets no new motion.
        if (bHitMotion)
        {
            if (IsFallDown)
                bHitMotion = false;
        }

        SetHitState(info, bHitMotion);

        // The attacker receives the final info. On the damage path, its Damage equals the HP
        // actually lost.
        if (info.Attacker)
            info.Attacker.SendMessage("OnVictimDamage", info, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Needs a non-null Attacker. The hit is only forwarded to the attacker as OnAllyDamage.
    /// </summary>
    protected virtual void OnAllyHit(HitInfo info)
    {
        info.Attacker.SendMessage("OnAllyDamage", info, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Spends HP without ever killing. HP 5 minus 10 becomes 1, and HP already at 1 stays at 1.
    /// </summary>
    protected virtual void OnUseDamage(int Damage)
    {
        characterInfo.HP = Mathf.Max(characterInfo.HP - Damage, 1);
    }

    // 특수 공격 처리
    protected virtual HitInfo SetSpecialStatusEffect(HitInfo info)
    {
        // 방어무시 추가 - 확률적
        if (Random.Range(0f, 1f) <= characterInfo.ignoreDefRate)
        {
            // Each roll is an independent uniform draw from 0 to 1 inclusive. A rate of 1 or more
            // always succeeds, and a rate of 0.25 succeeds about a quarter of the time.
            info.IgnoreDefPoint = true;
            info.IgnoreDefPointAmount = 1f;
        }
        // The stun chance is rolled separately from ignore-defence, so both can land on the same
        // hit. StunLength comes from characterInfo.stunSeconds.
        if (Random.Range(0f, 1f) <= characterInfo.stunRate)
        {
            info.bStun = true;
            info.StunLength = characterInfo.stunSeconds;
        }

        return info;
    }

    // 공격할 대상을 때림(검, 활 등의 무기를 붙여서..전사의 경우는 광역효과에 대한 것)
    protected virtual void OnAttack(int nType)
    {
        // This is always true, so a heal needs bHealer to be true and the target to share
        // MemberTag.
        bool PLAYER_OR_MONSTER = true;



        // Blind or no target means the attack does nothing at all, and invisibility is not broken
        // either.
        if (!Status[Skill.EffectType.Blind].isActive && attackTarget != null)
        {
            int Damage = AttackPoint;


            // Attacking breaks invisibility through the UnInvisible message before anything is
            // spawned.
            if (IsInvisible) gameObject.SendMessage("UnInvisible", SendMessageOptions.DontRequireReceiver);


            bool bProjectile = false;
            // 원거리 공격
            if (null != projectile)
            {
                // Without a bone, the spawn point is the character position plus the collider
                // centre plus the projectile prefab's own position, which acts as an offset.
                Vector3 pos = (null != projectileBone) ? projectileBone.transform.position : transform.position + skinCollider.center + projectile.transform.position;
                Quaternion rot = (null != projectileBone) ? projectileBone.transform.rotation : transform.rotation;
                GameObject proj = null;

                bool isHeal = (attackTarget.CompareTag(MemberTag) && bHealer == PLAYER_OR_MONSTER);
                HitInfo info = new HitInfo(this, attackTarget.GetComponent<PlayerController>());
                info.Damage = Damage;

                info = ModifyAttack(info, isHeal);

                //힐일 경우.
                if (isHeal)
                {
                    // Falls back to the damage projectile and stores it in projectile_heal for
                    // later heal shots.
                    if (null == projectile_heal)
                        projectile_heal = projectile;

                    proj = Instantiate(projectile_heal, pos, rot) as GameObject;
                    proj.GetComponent<ProjectileController>().HealMode = true;
                }
                else if (projectile != null)
                {
                    // A pending stack passive uses the projectile of the first enabled
                    // PassiveStack if it has one, and the normal projectile otherwise. The passive
                    // is consumed either way.
                    if (bStackPassive)
                    {
                        var stacks = GetComponents<PassiveStack>();
                        PassiveStack stack = null;

                        for (int i = 0; i < stacks.Length; ++i)
                        {
                            if (stacks[i].enabled == true)
                            {
                                stack = stacks[i];
                                break;
                            }
                        }

                        if (null != stack && null != stack.projectile)
                        {
                            proj = Instantiate(stack.projectile, pos, rot) as GameObject;
                        }
                        else
                        {
                            proj = Instantiate(projectile, pos, rot) as GameObject;
                        }

                        bStackPassive = false;

                    }
                    else
                    {
                        proj = Instantiate(projectile, pos, rot) as GameObject;
                    }
                }

                info = SetSpecialStatusEffect(info);

                EffectController effectController = GetComponent<EffectController>();
                if (effectController)
                    effectController.PlayAttackSound(false);

                // The HitInfo reaches the projectile through SetTarget. bProjectile then stops the
                // melee branch from also hitting.
                if (proj != null)
                {
                    proj.SendMessage("SetTarget", info, SendMessageOptions.DontRequireReceiver);
                    bProjectile = true;
                }
            }
            // 근거리 공격
            // 원거리 공격 아군이었으먼 스킵
            if (false == bProjectile && CanBeAttack(attackTarget))
            {
                // Area attacks give each live enemy-tagged object inside IsInAreaAttackRadius its
                // own HitInfo. Only the current attackTarget is aggroed.
                if (AreaAttackEnable)
                {
                    foreach (GameObject obj in UtilFunctions.GetPlayers(EnemyTag))
                    {
                        if (obj == null || obj == gameObject) continue;

                        if (IsInAreaAttackRadius(obj))
                        {
                            PlayerController pc = obj.GetComponent<PlayerController>();
                            if (null == pc || pc.IsDead) continue;

                            HitInfo info = new HitInfo(this, pc, Damage);
                            // This is integer division: AttackPoint 100 with AttackCount 3 deals
                            // 33 per hit.
                            if (1 < AttackCount)
                                info.Damage = (info.Damage / AttackCount);//설정된 공격 횟수로 나눠서 타격치에 준다..

                            info.Power = AttackMove;
                            info = ModifyAttack(info, false);
                            // 방어무시 추가 - 확률적
                            if (Random.Range(0f, 1f) < characterInfo.ignoreDefRate) // 확률
                            {
                                // Together with the roll inside SetSpecialStatusEffect,
                                // ignore-defence is rolled twice for melee hits, and either roll
                                // can set it. At rate 0.2 the combined chance is 1 - 0.8 × 0.8 =
                                // 0.36.
                                info.IgnoreDefPoint = true;
                                info.IgnoreDefPointAmount = 1f;
                            }

                            EffectController effectController = GetComponent<EffectController>();
                            if (effectController)
                            {
                                // hitEffects is indexed by nType. An out-of-range nType leaves
                                // ImpactEffect unchanged.
                                if (effectController.hitEffects != null && nType < effectController.hitEffects.Length)
                                    info.ImpactEffect = effectController.hitEffects[nType];

                                effectController.PlayAttackSound(info.bCritical);
                            }

                            info = SetSpecialStatusEffect(info);

                            obj.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver);

                            if (attackTarget == obj)
                                TryAggroTarget(attackTarget);
                        }
                    }
                }
                else
                {
                    // Single-target melee uses the same damage split and rolls. This attacker then
                    // freezes for 0.15 seconds before OnHit is sent and aggro is taken.
                    HitInfo info = new HitInfo(this, attackTarget.GetComponent<PlayerController>(), Damage);
                    if (1 < AttackCount)
                        info.Damage = (info.Damage / AttackCount);//설정된 공격 횟수로 나눠서 타격치에 준다..

                    // 방어무시 추가 - 확률적
                    if (Random.Range(0f, 1f) < characterInfo.ignoreDefRate) // 확률
                    {
                        info.IgnoreDefPoint = true;
                        info.IgnoreDefPointAmount = 1f;
                    }

                    EffectController effectController = GetComponent<EffectController>();

                    info.Power = AttackMove;
                    info = ModifyAttack(info, false);

                    if (effectController)
                    {
                        if (effectController.hitEffects != null && nType < effectController.hitEffects.Length)
                            info.ImpactEffect = effectController.hitEffects[nType];

                        effectController.PlayAttackSound(info.bCritical);
                    }


                    if (battleScript && battleScript.AILogEnable && AttackMove == 0f)
                    {
                        Debug.Log(name + " >> " + AttackMove);
                    }

                    info = SetSpecialStatusEffect(info);

                    SetFreeze(0.15f, false);
                    attackTarget.SendMessage("OnHit", info, SendMessageOptions.DontRequireReceiver);
                    TryAggroTarget(attackTarget);
                }
            }
            else
            {
                // When a projectile was fired or the target cannot be attacked, arena mode still
                // aggroes the target.
                if (battleScript && battleScript.ArenaMode)
                    TryAggroTarget(attackTarget);
            }
        }
    }

    /// <summary>
    /// First compares the distance between the two LandPosition values with AreaAttackRadius plus
    /// the target's move_radius. Then, for cones under 360 degrees, it checks the facing. Objects
    /// without a PlayerController use their transform position and a radius of 0.
    /// </summary>
    public bool IsInAreaAttackRadius(GameObject target)
    {
        if (target == null) return false;
        var playerController = target.GetComponent<PlayerController>();
        Vector3 landPos = playerController ? playerController.LandPosition : target.transform.position;
        float radius = playerController ? playerController.move_radius : 0f;

        if (Vector3.Distance(LandPosition, landPos) <= AreaAttackRadius + radius)
        {
            if (AreaAttackDegree < 360)
            {
                // The direction runs from transform.position, not LandPosition, and is a full 3D
                // vector, so a height difference lowers the dot.
                float dot = Vector3.Dot((landPos - transform.position).normalized, transform.forward);

                if (0 <= dot)
                {
                    // In front, the threshold is 1 - min(180, degree)/180. Example: 90 gives 0.5,
                    // so the dot must exceed 0.5, which means within 60 degrees of forward. 180
                    // gives 0, so anything strictly ahead passes.
                    float a = 1f - Mathf.Min(180, AreaAttackDegree) / 2f / 90f;
                    if (a < dot)
                        return true;
                }
                else
                {
                    // Back half only counts when the cone exceeds 180 degrees. For 270 the
                    // threshold is -(90/2/90) = -0.5, so targets behind with dot above -0.5 are
                    // hit; for 180 or less the threshold is 0 and nothing behind qualifies.
                    float a = -(Mathf.Max(0, AreaAttackDegree - 180) / 2f / 90f);
                    if (a < dot)
                        return true;
                }

                return false;
            }

            // A cone of 360 or more means every target in range counts.
            return true;
        }

        return false;
    }

    protected virtual void OnAttackEnd()
    {
        Attacking = false;
    }

    public bool CanBeGroggy { get { return !IsDead; } }

    public bool IsStone { get { return Status[Skill.EffectType.Stone].isActive && !IsDead; } }

    public bool IsFrozen { get { return Status[Skill.EffectType.Frost].isActive && !IsDead; } }

    /// <summary>
    /// IsNonTarget keeps the character invisible with no timer. Otherwise it stays invisible until
    /// Time.time passes InvisibleRemainTime.
    /// </summary>
    public bool IsInvisible { get { return IsNonTarget || (InvisibleRemainTime > Time.time); } }

    /// <summary>
    /// Any opposing character that targets this one through any of its three targets drops all
    /// three. The marker and floor effect are hidden, and a timer calls UnInvisible after times
    /// seconds. Calling again restarts the timer from now. Opponents are chosen by this object's
    /// tag, not by EnemyTag.
    /// </summary>
    public virtual void OnInvisible(float times)
    {
        GameObject[] players = UtilFunctions.GetPlayers(CompareTag("Player") ? "Monster" : "Player");

        foreach (GameObject obj in players)
        {
            if (obj == null) continue;
            PlayerController pc = obj.GetComponent<PlayerController>();
            if (pc == null || pc.IsDead) continue;

            if (pc.attackTarget == gameObject || pc.moveTarget == gameObject || pc.selectedTarget == gameObject)
            {
                pc.attackTarget = null;
                pc.moveTarget = null;
                pc.selectedTarget = null;
            }
        }

        InvisibleRemainTime = Time.time + times;
        CancelInvoke("OnInvisibleEnd");
        Invoke("OnInvisibleEnd", times);

        if (Marker)
            Marker.SetActive(false);

        if (floorCondition)
            floorCondition.SetActive(false);

        // This character also drops its own targets.
        attackTarget = null;
        moveTarget = null;
        selectedTarget = null;
    }

    /// <summary>
    /// Sent as a message, so every component on this object that has UnInvisible runs it.
    /// </summary>
    void OnInvisibleEnd()
    {
        gameObject.SendMessage("UnInvisible", SendMessageOptions.DontRequireReceiver);
    }

    public virtual void UnInvisible()
    {
        if (Marker)
            Marker.SetActive(true);

        if (floorCondition)
            floorCondition.SetActive(true);

        CancelInvoke("OnInvisibleEnd");
        // Zeroing the time ends invisibility at once unless IsNonTarget holds it.
        InvisibleRemainTime = 0;
    }

    /// <summary>
    /// Clears targets and movement and holds the Groggy animator flag while IsGroggy stays true,
    /// checking each physics step. Afterwards it hands control to DoNextAI through SetState.
    /// </summary>
    public virtual IEnumerator Groggy()
    {
        bMoveState = false;
        attackTarget = null;
        moveTarget = null;
        selectedTarget = null;

        animator.SetBool(ID_Move, false);
        animator.SetBool(ID_Groggy, true);

        while (IsGroggy) yield return new WaitForFixedUpdate();

        animator.SetBool(ID_Groggy, false);

        SetState(DoNextAI());

        yield return null;
    }

    /// <summary>
    /// Works like Groggy but waits on IsSleep and cross-fades to Groggy01. A hit clears Sleep in
    /// OnHit, which ends the wait.
    /// </summary>
    protected virtual IEnumerator Sleep()
    {
        bMoveState = false;
        attackTarget = null;
        moveTarget = null;
        selectedTarget = null;

        animator.SetBool(ID_Move, false);
        animator.SetBool(ID_Groggy, true);
        animator.CrossFade("Groggy01", 0.3f);

        while (IsSleep) yield return new WaitForFixedUpdate();

        animator.SetBool(ID_Groggy, false);

        SetState(DoNextAI());

        yield return null;
    }

    /// <summary>
    /// While Frost lasts, the character is frozen in slices of at least 0.1 seconds, renewed every
    /// frame. When Frost ends, a Hit with no attacker, no power and no hit effect runs, so the
    /// character recovers through the normal hit state.
    /// </summary>
    public virtual IEnumerator Frozen()
    {
        IsFallDown = false;
        bMoveState = false;
        attackTarget = null;
        moveTarget = null;
        selectedTarget = null;

        while (IsFrozen)
        {
            SetFreeze(Mathf.Max(Time.deltaTime, 0.1f));
            yield return null;
        }

        HitInfo info = new HitInfo(null, this);
        info.Type = HitInfo.DamageType.Hit;
        info.Power = 0f;
        info.bUseHitEffect = false;

        SetState(Hit(info));

        yield return null;
    }

    public bool IsAirHolding { get { return Status[Skill.EffectType.AirHold].isActive && !IsDead; } }

    /// <summary>
    /// DamageReflection is cleared on entry. While AirHold lasts, the character rises 1 unit per
    /// second, clamped between 0 and 2; the wait comes first, so the rise starts one frame later.
    /// When AirHold ends, the character comes down through a FlyDamage hit with no attacker.
    /// </summary>
    public virtual IEnumerator AirHold()
    {
        if (Status[Skill.EffectType.DamageReflection].isActive)
        {
            Status.ClearStatus(Skill.EffectType.DamageReflection);
        }
        IsFallDown = false;
        attackTarget = null;
        moveTarget = null;
        selectedTarget = null;
        animator.SetBool(ID_Move, false);
        animator.CrossFade(ID_AirHold, 0.3f);

        bMoveState = false;
        bJump = true;

        while (IsAirHolding)
        {
            yield return null;
            Vector3 newPos = transform.position;
            newPos.y += 1f * Time.deltaTime;
            newPos.y = Mathf.Clamp(newPos.y, 0f, 2f);
            transform.position = newPos;
        }

        HitInfo info = new HitInfo(null, this);
        info.Type = HitInfo.DamageType.FlyDamage;
        info.bUseHitEffect = false;

        SetState(Hit(info));

        yield return null;
    }

    /// <summary>
    /// Every skill in the slot gets OnSkill, so two skills that share a slot both fire.
    /// </summary>
    protected virtual void OnSkillButton(int slot)
    {
        foreach (Skill skill in skills)
        {
            if (skill.Slot == slot)
                skill.SendMessage("OnSkill", slot, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Scales all GUI drawing from a 1280 by 720 layout. At 1920 by 1080, both scale factors are
    /// 1.5.
    /// </summary>
    void OnGUI()
    {
        GUI.matrix = Matrix4x4.TRS(Vector3.zero,
            Quaternion.identity,
            new Vector3(Screen.width / 1280f, Screen.height / 720f, 1));
    }


    /// <summary>
    /// Cancels skills, clears the fall-down flag and starts the walk to the next stage.
    /// </summary>
    void OnNextStage()
    {
        gameObject.SendMessage("OnSkillCancel", false, SendMessageOptions.DontRequireReceiver);

        IsFallDown = false;
        animator.CrossFade("Idle", 0.1f);
        SetState(MoveNextStage());
    }

    /// <summary>
    /// Waits for Idle, sets the target three GroundSize lengths along x from StartPosition, pauses
    /// one AI second, then runs. The footstep flag lives on battleScript, so only the first
    /// character to reach Run starts the looping sound.
    /// </summary>
    IEnumerator MoveNextStage()
    {
        yield return WaitForAnimState("Idle", float.MaxValue);
        moveTargetPos = StartPosition + new Vector3(battleScript.GroundSize * 3f, 0f, 0f);

        yield return WaitForAISeconds(1f);
        bMoveState = true;

        animator.SetBool(ID_Move, true);

        yield return WaitForAnimState("Run", float.MaxValue);

        if (battleScript.FootstepSound && !battleScript.bFootstepPlaying)
        {
            battleScript.bFootstepPlaying = true;
            PlayFootstep = SoundManager.Instance().PlaySound(battleScript.FootstepSound, gameObject, 1f, true);
        }

        while (true) yield return new WaitForFixedUpdate(); // 다음 스테이지 이동중(버프 유지를 위해 종료는 하지 않음)
    }

    /// <summary>
    /// Any tag other than Player has Player as its enemy. Charmed swaps the result, so a charmed
    /// Player attacks Players.
    /// </summary>
    public string EnemyTag
    {
        get
        {
            string enemyTag = (tag == "Player") ? "Monster" : "Player";
            if (Status[Skill.EffectType.Charmed].isActive)
                enemyTag = (enemyTag == "Player") ? "Monster" : "Player";

            return enemyTag;
        }
    }

    /// <summary>
    /// Charmed turns Player into Monster and any other tag into Player.
    /// </summary>
    public string MemberTag
    {
        get
        {
            string memberTag = tag;
            if (Status[Skill.EffectType.Charmed].isActive)
                memberTag = (memberTag == "Player") ? "Monster" : "Player";

            return memberTag;
        }
    }

    //게임상 적 진영을 기준으로 충돌처리...(스킬사용 위치)
    void OnTriggerEnter(Collider collider)
    {
        // With bIgnoreCollider set, triggers go straight to skill forwarding.
        if (!bIgnoreCollider)
        {
            if (StateName == "MoveTarget" || StateName == "SearchTarget")
            {
                GameObject obj = collider.gameObject;
                // The check is against EnemyTag, so this redirects onto touched enemies with
                // HP. The return then skips skill trigger forwarding while searching or moving.
                if (obj.tag == EnemyTag)
                {
                    PlayerController pc = obj.GetComponent<PlayerController>();
                    if (pc != null && 0 < pc.characterInfo.HP)
                    {
                        SetState(MoveTarget(obj, false));
                    }
                }
                return;
            }
        }

        if (IsPlayingSkill)
            SendMessage("OnSkillTriggerEnter", collider, SendMessageOptions.DontRequireReceiver);
    }

    void OnTriggerStay(Collider collider)
    {
        if (IsPlayingSkill)
            SendMessage("OnSkillTriggerStay", collider, SendMessageOptions.DontRequireReceiver);
    }

    void OnTriggerExit(Collider collider)
    {
        if (IsPlayingSkill)
            SendMessage("OnSkillTriggerExit", collider, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Because this callback exists, Unity does not apply root motion by itself. Moving frames add
    /// the animator's step length to MoveAccumulate. Frames inside a skill other than SkillMove,
    /// and frames without movement, go through UpdateDeltaPosition instead.
    /// </summary>
    protected virtual void OnAnimatorMove()
    {
        if (null == battleScript) return;
        // delta position 체크...(position 정보와 delta position을 비교해 갈수 있는 경로인지)
        // 중점과 맵행렬 position 중점과 비교해 갈수 있는지...없으면 다른 타겟으로
        if (null != animator)
        {
            if (animator.GetBool(ID_Move))
            {
                if (!IsPlayingSkill || (IsPlayingSkill && StateName == "SkillMove"))
                {
                    MoveAccumulate += animator.deltaPosition.magnitude;
                }
                else
                {
                    UpdateDeltaPosition();
                }
            }
            else
            {
                UpdateDeltaPosition();
            }
        }
    }

    /// <summary>
    /// Statuses tick only while the battle is playing. LastAggroTime counts down only while the
    /// aggro target is alive and moving.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (battleScript && battleScript.IsPlaying)
        {
            StatusProcess(Time.fixedDeltaTime);

            if (LastAggroTarget)
            {
                if (0f < LastAggroTime)
                {
                    PlayerController pc = LastAggroTarget.GetComponent<PlayerController>();
                    if (pc && pc.IsMove && !pc.IsDead)
                        LastAggroTime -= Time.fixedDeltaTime;
                }
            }
        }

        // The push decays by 10 percent each physics step, and x and z snap to zero once they fall
        // below 1 in size. Example: x 10 goes 9, 8.1 and so on, reaching zero on the 22nd step.
        // Stone and air hold cancel the push at once. bForceLimit clears when x and z are both
        // zero, even if y remains.
        if (0f < ForcePushPower.magnitude)
        {
            if (IsStone || IsAirHolding)
            {
                ForcePushPower = Vector3.zero;
                bForceLimit = false;
            }
            else
            {
                ForcePushPower -= ForcePushPower * 0.1f;

                if (ForcePushPower.x > -1 && ForcePushPower.x < 1)
                    ForcePushPower.x = 0;

                if (ForcePushPower.z > -1 && ForcePushPower.z < 1)
                    ForcePushPower.z = 0;

                if (ForcePushPower.x == 0 && ForcePushPower.z == 0)
                    bForceLimit = false;
            }
        }


        //자동스킬 관련
        if (battleScript && battleScript.IsPlaying && AutoSkillMode)
        {
            // Auto skills run for players, for anyone in arena mode, and for monsters with
            // IsSummonAutoSkill set.
            if (CompareTag("Player") || battleScript.ArenaMode || (CompareTag("Monster") && IsSummonAutoSkill))
            {
                if (CanUseSkill && !bStayMode)
                {
                    // Picks the ready skill with the lowest GetSkillRate; on a tie, the earlier
                    // entry in skills wins. DoSkill runs at most once per step.
                    Skill selectedSkill = null;
                    for (int i = 0; i < skills.Length; i++)
                    {
                        Skill skill = skills[i];
                        if (skill && skill.enabled && skill.EnoughCost && !skill.Waiting)
                        {
                            if (null == selectedSkill || skill.GetSkillRate() < selectedSkill.GetSkillRate())
                                selectedSkill = skill;
                        }
                    }

                    if (selectedSkill != null)
                        selectedSkill.DoSkill(true);
                }
            }
        }
    }
}
