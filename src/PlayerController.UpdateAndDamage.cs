/*
 * Runs a battle character's per-frame upkeep, movement, damage, healing and targeting. Update
 * ticks the revive, back-to-end, damage-over-time and heal-over-time timers, then sets animator
 * parameters, turns toward targets and sets animation speed. UpdateDeltaPosition scales the
 * animator's root motion by the current state, applies jumps, knockback, collision and Hold, and
 * sends the result through LimitMove, which keeps the character out of block regions and inside
 * the ground circle. OnDamage and OnHeal pass amounts through status effects before changing HP,
 * then update the HUD, battle report and arena HP records. SetState and AI run the character's
 * behaviour as nested coroutine states that a state change can cut short.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class PlayerController : MonoBehaviour {
    /// <summary>
    /// Moves the character only when battleScript is set and bAbleMove is true. Each block info is
    /// applied in array order, and each one sees the point already adjusted by the ones before it.
    /// The point is then pulled onto the ground circle when needed.
    /// </summary>
    public void LimitMove(Vector3 position) {
        if (battleScript != null && bAbleMove) {

            if (moveManager && moveManager.BlockInfos != null) {
                Vector3 point1 = LandPosition;
                Vector3 point2 = position;
                // Height is zeroed so the block tests work on the XZ plane only. The original
                // height is restored after the loop.
                point2.y = 0f;

                for (int i = 0; i < moveManager.BlockInfos.Length; i++) {
                    MoveManager.BlockInfo blockInfo = moveManager.BlockInfos[i];
                    if (blockInfo.bRect) {
                        point2 = moveManager.LimitBlock_Rect(point2 , blockInfo.listRect.ToArray());
                    } else {
                        point2 = moveManager.LimitBlock_Radius(point1 , point2 , blockInfo.center , blockInfo.radius , false);
                    }
                }
                point2.y = position.y;
                position = point2;
            }

            Vector3 temppos = position;
            temppos.y = 0f;
            // Clamping happens only when the target is farther from the world origin than
            // LandPosition and is also at or beyond GroundSize horizontally. Example: with
            // GroundSize 10, LandPosition (3,0,0) and target (12,0,5), the horizontal length is
            // 13, so the character is placed at (12,0,5)/13*10 ≈ (9.23,0,3.85) at the target's
            // height.
            bool l_minus_origin  = LandPosition.magnitude < position.magnitude;
            bool gizmos_r_bigger = temppos.magnitude >= battleScript.GroundSize;
            if (l_minus_origin && gizmos_r_bigger)
            {
                Vector3 gizmospos = temppos.normalized * battleScript.GroundSize;
                gizmospos.y = position.y;
                transform.position = gizmospos;
            } else
            {
                transform.position = position;
            }
        } 
    }

    /// <summary>
    /// Same block and ground clamping as LimitMove, but without the bAbleMove check, so a teleport
    /// is applied even while normal movement is disabled.
    /// </summary>
    public void LimitTeleportPos(Vector3 position) {
        if (battleScript != null)
        {
            if (moveManager && moveManager.BlockInfos != null)
            {
                Vector3 point1 = LandPosition;
                Vector3 point2 = position;
                point2.y = 0f;

                for (int i = 0; i < moveManager.BlockInfos.Length; i++)
                {
                    MoveManager.BlockInfo blockInfo = moveManager.BlockInfos[i];
                    if (blockInfo.bRect)
                    {
                        point2 = moveManager.LimitBlock_Rect(point2, blockInfo.listRect.ToArray());
                    }
                    else
                    {
                        point2 = moveManager.LimitBlock_Radius(point1, point2, blockInfo.center, blockInfo.radius, false);
                    }
                }
                point2.y = position.y;
                position = point2;
            }

            Vector3 temppos = position;
            temppos.y = 0f;
            bool l_minus_origin = LandPosition.magnitude < position.magnitude;
            bool gizmos_r_bigger = temppos.magnitude >= battleScript.GroundSize;
            if (l_minus_origin && gizmos_r_bigger)
            {
                Vector3 gizmospos = temppos.normalized * battleScript.GroundSize;
                gizmospos.y = position.y;
                transform.position = gizmospos;
            }
            else
            {
                transform.position = position;
            }
        }
    }

    /// <summary>
    /// Applies animator root motion to the transform. It does nothing while ManualDeltaPositionMode
    /// is set.
    /// </summary>
    void UpdateDeltaPosition() {
        if (ManualDeltaPositionMode)
            return;
        
        // calc animation
        string[] rootMotionStates = new string[] { 
            "Attack" , "Hit" , "Stone" , "Frozen"
        };
        // Root motion is applied only in the Attack, Hit, Stone or Frozen states, or while any
        // skill is playing.
        bool applyMotion = false;
        foreach (string o in rootMotionStates)
        {
            if (o == StateName)
            {
                applyMotion = true;
                break;
            }
        }
        if (IsPlayingSkill)
        {
            applyMotion = true;
        }
        if (applyMotion)
        {
            // position control
            bool Freezing = FreezeTime > Time.time;
            // Dividing by localScale on x and z keeps horizontal root-motion distance from growing
            // with the model's scale. The y axis is left unscaled.
            Vector3 posdel = animator.deltaPosition;
            posdel.x /= transform.localScale.x;
            posdel.z /= transform.localScale.z;
            if (StateName == "Attack") {
                // AttackMove is a field, so setting it to zero here also carries over to later
                // frames. It is not restored in this method.
                if (attackTarget != null && attackTarget.GetComponent<PlayerController>().IgnoreAttackMove) {
                    AttackMove = 0f;
                }
                posdel *= AttackMove;
            } 
            else if (StateName == "Hit" || StateName == "Stone" || StateName == "Frozen")
            {
                // Stone and Frozen clear the local Freezing flag, so jump and knockback keep
                // running for them even before FreezeTime has passed. Hit still respects the
                // freeze.
                posdel *= HitPower;
                switch (StateName) {
                    case "Stone":
                    case "Frozen":
                        Freezing = false;
                        break;
                }

                if (bJump && !Freezing) {
                    // JumpPower acts as vertical speed and loses 19.6 per second. Example: a
                    // starting power of 5 at 60 fps rises about 0.083 on the first frame, and the
                    // power reaches zero after about 0.26 s.
                    posdel.y += JumpPower * Time.deltaTime;
                    JumpPower -= 19.6f * Time.deltaTime;

                    // check if player reached the bottom
                    float gnd = transform.position.y + (skinCollider.center.y - skinCollider.height / 2f) * transform.lossyScale.y;
                    // gnd is the world height of the bottom of skinCollider. Landing is detected
                    // only while falling, once this frame's drop would take that bottom below
                    // zero, and the fly-damage animation flag is then cleared.
                    if (0f > JumpPower && 0f > gnd + posdel.y) {
                        bJump = false;
                        animator.SetBool(ID_FlyDamage , false);
                    }
                }

                if (0f<ForceHitPower && !Freezing && StateName == "Hit")
                {
                    // The knockback pushes backwards along the character's facing. It loses the
                    // fraction deltaTime of itself each frame, so a power of 10 at 60 fps moves
                    // about 0.167 and then becomes about 9.83.
                    posdel += -transform.forward * ForceHitPower * Time.deltaTime;
                    ForceHitPower -= ForceHitPower * Time.deltaTime;
                }
            }
            // When the character is not jumping, the y delta cancels the current height so the
            // character lands at y = 0.
            if (!bJump)
                posdel.y = -transform.position.y;	//adjust height

            // check collide
            GameObject[] temp2 = null;
            if (IsPlayingSkill)
            {
                temp2 = UtilFunctions.GetPlayers(tag);
                for (int j = 0; skills != null && j < skills.Length; j++)
                {
                    if (skills[j].IsPlaying && skills[j].SelectedTargets!=null)
                    {
                        bool selectme = false;
                        if (0 < skills[j].SelectedTargets.Length)
                        {
                            temp2 = UtilFunctions.JoinArray<GameObject>(temp2, UtilFunctions.GetPlayers(EnemyTag));
                            for (int l = 0; l < temp2.Length; l++)
                            {
                                for (int k = 0; k < skills[j].SelectedTargets.Length; k++)
                                {
                                    if (skills[j].SelectedTargets[k].Equals(
                                        base.gameObject)) {

                                        // A skill whose only selected target is this character
                                        // sets selectme, so the loop moves on to the next skill.
                                        // Any other playing skill with a non-null target list,
                                        // even an empty one, stops the loop after it has been
                                        // processed.
                                        if (skills[j].SelectedTargets.Length == 1) {
                                            selectme = true;
                                        }

                                    } else if (temp2[l] == skills[j].SelectedTargets[k]) {

                                        temp2[l] = null;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!selectme) {
                            break;
                        }
                        else {
                            continue;
                        }
                    }
                }
            } else {
                temp2 = new GameObject[] { base.gameObject };
            }
            // moveDelta_multiply scales only the horizontal delta, after the jump and height
            // adjustments have been made.
            posdel.x *= moveDelta_multiply;
            posdel.z *= moveDelta_multiply;
            List<GameObject> colliders = null;
            // The collision test is skipped while IsHit is true, and also during a skill when
            // bIgnoreRootMotionCollision is set. A hit cancels the whole horizontal move; the
            // character does not slide along the obstacle.
            if (!IsHit) {

                if (!IsPlayingSkill || !bIgnoreRootMotionCollision) {
                    if (GetCollideObstacle(transform.position + posdel , temp2 , out colliders)) {
                        posdel.x = 0;
                        posdel.z = 0;
                    }
                }
            }
            // Hold stops horizontal movement unless the character is groggy. Vertical movement
            // such as jump height still applies.
            if (Status[Skill.EffectType.Hold].isActive && !IsGroggy) {
                posdel.x = 0;
                posdel.z = 0;
            }

            // Because this goes through LimitMove, root motion is dropped entirely while bAbleMove
            // is false.
            LimitMove(transform.position + posdel);
        }
    }

    /// <summary>
    /// Returns the damage actually applied after status effects, modifiers and ApplyDamage. It
    /// returns 0 when the battle is not playing or when ExchangeDamage turns the hit into a heal.
    /// The status checks run in a fixed order, and each one works on the values left by the one
    /// before.
    /// </summary>
    public int OnDamage(HITReportInfo hitInfo , 
                            bool smart = true , 
                            bool useDisplay = true , 
                            bool bCritical = false , 
                            bool bDamageReflection = false ,
                            bool bDotDamage = false  ,
                            bool bLimitDamage = false , 
                            int LimitDamageValue = 0,
                            int exInfo = 0 )
    {
        // HP is taken before any change so the HP actually lost can be worked out later for the
        // battle report and the arena totals.
        int hp = characterInfo.HP;
        int damage = hitInfo.value;
        int fixedDamage = hitInfo.fixedDamage;
		if (battleScript && !battleScript.IsPlaying)
		{
			return 0;
		}
        // Damage Effect Applying
        if (Status[Skill.EffectType.Invincibility].isActive) {
            damage = 0;
            fixedDamage = 0;
            useDisplay = true;
        }
        if (Status[Skill.EffectType.InvincibilityHealth].isActive)
        {
            damage += fixedDamage;
            fixedDamage = 0;
            // Normal and fixed damage are merged, and whatever DecAmount returns, rounded, becomes
            // the damage that continues on.
            float rest = Status.DecAmount(Skill.EffectType.InvincibilityHealth, damage);
            damage = Mathf.RoundToInt(rest);
            useDisplay = true;
        }
        if (Status[Skill.EffectType.Shield].isActive)
        {
            damage = 0;
            fixedDamage = 0;
            useDisplay = true;
        }
        if (Status[Skill.EffectType.Stone].isActive)
        {
            damage = 0;
            fixedDamage = 0;
            useDisplay = true;
        }
        // DamageAbsorb scales only the normal part, then merges in fixed damage. Example: damage
        // 200, fixed 50, Amount 0.3 gives round(200*0.7)+50 = 190. It is skipped when the SKILL
        // bit is set, which OnHeal's Curse path sets.
        if (Status[Skill.EffectType.DamageAbsorb].isActive &&
            (exInfo&(int)HitInfo.EX_INFO.SKILL)==0 ) {
                int rest = Mathf.RoundToInt(damage * Mathf.Clamp01(1f - Status[Skill.EffectType.DamageAbsorb].Amount));
                damage = rest;
                damage += fixedDamage;
                fixedDamage = 0;
        }
        // With reflection and ExchangeDamage active, damage times Amount becomes a heal on self
        // through OnHeal, and the method returns before HP, HUD or reports change. Example: damage
        // 100 with Amount 0.5 sends a heal of 50, which OnHeal scales further.
        if (bDamageReflection)
        {
            if (Status[Skill.EffectType.ExchangeDamage].isActive)
            {
                int rest = Mathf.RoundToInt(damage * Status[Skill.EffectType.ExchangeDamage].Amount);
                UserDataManager.Instance().AddBattleLog("[ExchangeDamage]");
                HITReportInfo healinfo = new HITReportInfo(rest, Skill.EffectType.ExchangeDamage, characterInfo.Id, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero);
                OnHeal(healinfo);
                damage = 0;
                return damage;
            }
        }
        damage += fixedDamage;
        fixedDamage = 0;
        if (reviveNoDamage)
        {
            damage = 0;    // for revive
        }

        // Modifiers run in list order, each one receiving the previous result. They run only when
        // damage is positive, so zeroed hits skip them and ApplyDamage.
        if (0 < damage)
        {
            foreach (Modifier m in modifiers)
            {
                damage = m.Damage(this, damage);
            }
            //HP
            damage = ApplyDamage(damage , LimitDamageValue , hitInfo.AttakerInfo.id , hitInfo.AttakerInfo.Friend , bDotDamage , bLimitDamage );
            // TUTORIAL UNDEAD
            if ( bTutorialUndead || ( tag == "Player" && TutorialScript.IsInTutorials ) )
            {
                characterInfo.HP = Mathf.Max(1, characterInfo.HP);
            }

        }

        // The battle report is written only for hits that are not damage over time. World boss
        // fights record the raw damage; other modes record the HP actually lost. Example: at 80 HP
        // a 100 hit leaves -20, so 80 is recorded, or 100 against a world boss.
        if (hud && useDisplay) {
            hud.OnDamage(this, damage, bCritical);

            if (!bDotDamage) {
                // HP が 0 以下になった場合 負の値を記録されてしまうので・・・
                int hp_work = Mathf.Max(0, characterInfo.HP);
                int sub_hp_work = 0;
                if ( battleScript.BATTLE_INFO.world == WORLD_TYPE.WORLDBOSS){
                    sub_hp_work = damage;
                } else {
                    sub_hp_work = hp - hp_work;
                }
                BattleReportTableScript.Instance().Input(BattleReportTableScript.DAMAGETYPE.DAMAGE , sub_hp_work, new ReportIDInfo(MyReportID, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero), hitInfo);
                
            }
        }
        
        // OnDamaged is sent whether or not anything is displayed, even when the damage is zero.
        this.gameObject.SendMessage("OnDamaged", damage ,SendMessageOptions.DontRequireReceiver );
        
        // Runs after the report and the OnDamaged message, so both see the HP before this floor.
        // Example: HPMaximum 1000 with Amount 0.1 keeps HP at 100 or above.
        if (Status[Skill.EffectType.FixMinHp].isActive)
        {
            int minHP = Mathf.RoundToInt(characterInfo.HPMaximum * Status[Skill.EffectType.FixMinHp].Amount);
            characterInfo.HP = Mathf.Max(characterInfo.HP, minHP);
        }

        if (smart)
        {
            // Enters the Hit state with a HitInfo that has no attacker and a value of 0.
            if (characterInfo.HP <= 0)
            {
                HitInfo hitInfo2 = new HitInfo(null, this, 0 );

                SetState(Hit(hitInfo2));
            }
        }

        // In arena modes, HP lost by Monster-tagged characters adds to ArenaOwnerDeals and HP lost
        // by Player-tagged ones adds to ArenaEnemyDeals. Summoned heroes count toward these totals
        // but are left out of the stored current HP. The true/false argument picks the side by
        // tag.
        if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE || 
            battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA) {
            int minus_hp = Mathf.Max(0, hp - characterInfo.HP); // HP が 0 以下になった場合 負の値を記録されてしまうので・・・
            int cur_hp = Mathf.Max(0, characterInfo.HP);// HP が 0 以下になった場合 負の値を記録されてしまうので・・・
            if (tag == "Monster")
            {
                battleScript.ArenaOwnerDeals += minus_hp;
                if (!summon_Hero)
                {
                    battleScript.SetBattleCurHP(true, characterInfo.PLACE_INDEX, cur_hp);
                }
            } 
            else if (tag == "Player")
            {
                battleScript.ArenaEnemyDeals += minus_hp;
                if (!summon_Hero)
                {
                    battleScript.SetBattleCurHP(false, characterInfo.PLACE_INDEX, cur_hp);
                }
            }
        } else if (battleScript.BATTLE_INFO.world == WORLD_TYPE.FRIEND_BATTLE) {
            
            if (!summon_Hero)
            {
                int cur_hp = Mathf.Max(0, characterInfo.HP);// HP が 0 以下になった場合 負の値を記録されてしまうので・・・
                if (tag == "Monster")
                {
                    battleScript.SetBattleCurHP(true, characterInfo.PLACE_INDEX, cur_hp);
                }
                else if (tag == "Player")
                {
                    battleScript.SetBattleCurHP(false, characterInfo.PLACE_INDEX, cur_hp);
                }
            }
        }
        return damage;
    }

    // Update is called once per frame
    void Update() {
        // The timers below run only while the character is alive. Animator and movement handling
        // after this block still run after death.
        if (!IsDead) {
            if (reviveNoDamage)
            {
                // When reviveTime runs out, the HUD unbeatable mark for this slot is cleared and
                // OnDamage stops zeroing damage.
                reviveTime -= Time.deltaTime;
                if (reviveTime < 0f)
                {
                    UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>().SetUnbeatable(characterInfo.PLACE_INDEX, false);
                    reviveNoDamage = false;
                }
            }
            if (bBackToEndEvent)
            {
                passTime_BackToEnd -= Time.deltaTime;
                if (passTime_BackToEnd < 0)
                {
                    passTime_BackToEnd = 0;
                    bBackToEndComplete = true;
                }
            }
            // damage over time
            dotDamageTime += Time.deltaTime;
            // Damage over time is handed to UpdateDotDamage once at least 2 seconds have
            // accumulated.
            if (2f <= dotDamageTime) {
                UpdateDotDamage();
            }
            // heal over time
            dotHealTime += Time.deltaTime;
            // Heal over time ticks once per second. Subtracting 1 rather than resetting keeps the
            // leftover fraction, so 1.3 s leaves 0.3 s toward the next tick.
            if (1f <= dotHealTime) {
                int damage = ModifyDotHeal(0);

                dotHealTime -= 1f;
                if (0 < damage) {

                    if (hud != null && hud.EffectInfos.ContainsKey(Skill.EffectType.DotHeal))
                    {
                        UIBattleHUD.StatusEffectInfo info = hud.EffectInfos[Skill.EffectType.DotHeal];
                        if (info.Body)
                        {
                            // The effect is spawned from the HUD's DotHeal entry and sized to half
                            // of skinHeight. It is told which object to follow through messages
                            // that may have no receiver.
                            GameObject effect = Instantiate(info.Body, transform.position, transform.rotation) as GameObject;
                            effect.BroadcastMessage("SetTarget", base.gameObject, SendMessageOptions.DontRequireReceiver);
                            effect.BroadcastMessage("SetSize", skinHeight / 2f, SendMessageOptions.DontRequireReceiver);
                        }
                    }

                    // The heal carries EffectType.None and zero attacker ids, and still passes
                    // through OnHeal's NotHeal, recovery and Curse handling.
                    HITReportInfo healinfo = new HITReportInfo(damage, Skill.EffectType.None, 0 , 0, false, false );
                    OnHeal(healinfo);
                }
            }
            

        }

        // change animator parameter
        if (!IsFallDown) {
            // The groggy parameter is left unchanged while the character is fallen down. The
            // EscapeJam variant ignores sleep and is not updated during that state.
            animator.SetBool(ID_Groggy , IsGroggy || IsSleep);
        }
        if (StateName != "EscapeJam") {
            animator.SetBool(ID_Groggy_EscapeJam, IsGroggy );
        }
        // object moving
        Vector3 deltaPos = Vector3.zero;
        bool flagLocal = false;
        bool flagRotate = false;
        bool flagCalcAnim = false;
        if (ManualDeltaPositionMode)
        {
            flagCalcAnim = true;
        }
        else
        {
            // While waiting, the character turns 10% of the remaining angle toward WaitLookDir
            // each frame. It does not rotate toward targets or update animator speed.
            if (StateName == "WaitEnemies")
            {
                flagLocal = false;
                flagRotate = false;
                flagCalcAnim = false;
                if (0.01f < WaitLookDir.magnitude)
                {
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(WaitLookDir), 0.1f);
                }

            }
            else if (IsPlayingSkill || IsPreventMove)
            {
                flagLocal = false;
                flagRotate = false;
                flagCalcAnim = true;
            }
            else
            {
                // Turning toward a target happens only in the Attack state while Attacking is
                // true.
                if (StateName == "Attack" && Attacking)
                {
                    flagRotate = true;
                }
                else if (StateName == "Hit")
                {
                    flagRotate = false;
                }
                flagCalcAnim = true;
            }
            // Push handling runs only while some push force remains and the character is neither
            // held in the air nor turned to stone.
            if (0f < ForcePushPower.magnitude && !IsAirHolding && !IsStone && !ManualDeltaPositionMode)
            {
                CheckObjectCollision();
            }
        }
        if (flagLocal)
        {
            if (!bJump)
                deltaPos.y = -transform.position.y;

            // scale control
            deltaPos.x /= transform.localScale.x;
            deltaPos.z /= transform.localScale.z;

            List<GameObject> colliders;
            if (Status[Skill.EffectType.Hold].isActive || GetCollideObstacle(transform.position + deltaPos, new GameObject[] { base.gameObject}, out colliders))
            {
                deltaPos.x = 0;
                deltaPos.z = 0;
            }

            LimitMove(transform.position + deltaPos);
        }
        if (flagRotate)
        {
            // attackTarget takes priority over moveTarget when it is alive, and a dead look target
            // is dropped. Heights are flattened so only yaw changes, and each frame turns halfway
            // toward the target.
            GameObject lookTarget = null;
            if (moveTarget != null)
            {
                lookTarget = moveTarget;
            }
            if (attackTarget != null && !attackTarget.GetComponent<PlayerController>().IsDead)
            {
                lookTarget = attackTarget;
            }
            if (lookTarget != null && lookTarget.GetComponent<PlayerController>() != null && lookTarget.GetComponent<PlayerController>().IsDead)
            {
                lookTarget = null;
            }
            if (lookTarget != null)
            {
                Vector3 a = transform.position;
                Vector3 b = lookTarget.transform.position;
                a.y = 0;
                b.y = 0;
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(b - a), 0.5f);
            }
        }
        if (flagCalcAnim && !IsPlayingCinematicSkill)
        {
            // Animation stops until FreezeTime has passed. Otherwise the speed goes through
            // ModifyAnimSpeed.
            if (FreezeTime >= Time.time)
            {
                animator.speed = 0f;
            }
            else
            {
                animator.speed = ModifyAnimSpeed(animSpeed);
            }
            if (StateName == "ForceAttack")
            {
                // Dividing by Time.timeScale makes ForceAttack play at animSpeed in real time and
                // overrides the freeze above. Example: with timeScale 0.5 and animSpeed 1, the
                // animator speed becomes 2.
                animator.speed = animSpeed / Time.timeScale;
            }

            // The health-warning blend moves toward 1 or 0 at one unit per second and is clamped,
            // so a full fade takes one second.
            float warn = Mathf.Clamp01(animator.GetFloat(ID_HealthWarn) + (IsHealthWarn ? 1f : -1f) * Time.deltaTime);
            animator.SetFloat(ID_HealthWarn, warn);
        }
    }

    /// <summary>
    /// Keeps only the yaw of the given rotation and applies it at once. DesiredRotationTime of 1
    /// makes a later blend toward DesiredRotation land exactly on it.
    /// </summary>
    public void SetRotation(Quaternion newRotation) {
        newRotation = Quaternion.Euler(new Vector3(0 , newRotation.eulerAngles.y , 0));
        transform.rotation = newRotation;
        DesiredRotation = newRotation;
        DesiredRotationTime = 1f;
    }

    public void SetRotation(Vector3 towardPosition) {
        Vector3 pos = transform.position;
        pos.y = 0;
        towardPosition.y = 0;
        Vector3 diff = towardPosition - pos;
        // Positions within 0.01 horizontally are ignored, so no turn is made toward a point the
        // character is standing on.
        if (0.01 < diff.magnitude) SetRotation(Quaternion.LookRotation(diff));
    }

    public void SetDesiredRotation(Quaternion newRotation) {
        newRotation = Quaternion.Euler(new Vector3(0 , newRotation.eulerAngles.y , 0));
        // First blends the current rotation toward the previous desired rotation by the stored
        // amount, then stores the new yaw-only target with an amount of 0.
        transform.rotation = Quaternion.Slerp(transform.rotation, DesiredRotation, DesiredRotationTime);
        DesiredRotation = newRotation;
        DesiredRotationTime = 0f;
    }

    public void SetDesiredRotation(Vector3 towardPosition) {
        Vector3 diff = towardPosition - transform.position;
        if (0.01 < diff.magnitude) SetDesiredRotation(Quaternion.LookRotation(diff));
    }

    /// <summary>
    /// The new coroutine only becomes active through AI, which notices the state swap and stops
    /// feeding the old nested iterators. Leaving EscapeJam turns ManualDeltaPositionMode back off.
    /// </summary>
    public void SetState(IEnumerator newState) {

        prevState = state;
        state = newState;
        prevStateName  = GetStateName(prevState);
        curStateName = GetStateName(state);
        if (PrevStateName == "EscapeJam")
        {
            ManualDeltaPositionMode = false;
        }
        this.SendMessage("OnStateChange", StateName ,SendMessageOptions.DontRequireReceiver );
    }

    public string GetStateName(IEnumerator State ) {
        if (State == null)
        {
            return string.Empty;
        }
        // The iterator's ToString gives its type name, and the text between the first '<' and the
        // next '>' is taken. A name like "X+<Attack>Y" yields "Attack". A name with no brackets is
        // returned whole, and null gives an empty string.
        string request = State.ToString();
        int start = request.IndexOf('<');
        int end = request.IndexOf('>', start + 1);
        if (start != -1 && end != -1)
        {
            return request.Substring(start + 1, end - start - 1);
        }
        return request;
    }

    /// <summary>
    /// Runs the current state and expands any yielded IEnumerator up to two levels deep. Deeper
    /// values are yielded to Unity as they are. The inner loops stop as soon as SetState replaces
    /// state, and the outer loop then advances the new state. The coroutine ends when state is null
    /// or finishes, and leaves state null.
    /// </summary>
    public IEnumerator AI() {
        if (battleScript && battleScript.AILogEnable)
            Debug.Log("[AI] " + gameObject.name + " Start");
        IEnumerator lastState = state;
        while (state != null && state.MoveNext()) {
            IEnumerator saveState = state;
            if (state.Current is IEnumerator) {
                IEnumerator subState = state.Current as IEnumerator;
                while (saveState == state && subState.MoveNext()) {
                    if (subState.Current is IEnumerator) {
                        IEnumerator subSubState = subState.Current as IEnumerator;
                        while (saveState == state && subSubState.MoveNext()) {
                            yield return subSubState.Current;
                        }
                    } else {
                        yield return subState.Current;
                    }
                }
            } else {
                yield return state.Current;
            }

            if (state != lastState) {
                if (battleScript && battleScript.AILogEnable)
                    Debug.Log("[AI] " + gameObject.name + " new State:" + StateName );
                lastState = state;
            }

            if (state != null) LastStateName = StateName;
        }

        state = null;
        if (battleScript && battleScript.AILogEnable)
            Debug.Log("[AI] " + gameObject.name + " Finish");
    }

    /// <summary>
    /// Counts fixed steps rather than real time. Example: goalTime 0.5 with fixedDeltaTime 0.02
    /// waits 25 FixedUpdate ticks, even if frames run late.
    /// </summary>
    public IEnumerator WaitForAISeconds(float goalTime) {
        float curTime = 0f;
        while (curTime < goalTime) {
            curTime += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
    }

    public IEnumerator WaitForAnimState(string State , float timeout = float.MaxValue) {
        // Waits for layer 0 to enter the named state, or until the timeout runs out. A null
        // animator ends the wait at once, and the default timeout is effectively unlimited.
        while (animator != null && !animator.GetCurrentAnimatorStateInfo(0).IsName(State) && 0 < timeout) {
            yield return new WaitForFixedUpdate();
            timeout -= Time.fixedDeltaTime;
        }
    }

    public IEnumerator WaitForAnimLength(float Length, float timeout = float.MaxValue) {
        // normalizedTime 1 means one full play of the clip, and looping clips keep rising past it.
        while (animator != null && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < Length && 0 < timeout) {
            yield return new WaitForFixedUpdate();
            timeout -= Time.fixedDeltaTime;
        }
    }

    public void OnHeal(HITReportInfo hitInfo) {
        OnHeal(hitInfo, true);
    }

    /// <summary>
    /// Dead or stoned characters ignore heals. The amount grows by the recovery rate, is truncated
    /// and then modified: 100 with rate 0.2 gives 120 before ModifyHealAmount.
    /// </summary>
    public void OnHeal(HITReportInfo hitInfo , bool useDisplay) {
        int amount = hitInfo.value;
        if (IsDead || IsStone)
            return;

        if (Status[Skill.EffectType.NotHeal].isActive)
        {
            amount = 0;
        }
        // skill limit
        float recv = ModifyRecoveryRate(characterInfo.RecoveryRate);
        int baseHeal = amount + (int)((float)amount * recv);
        int heal = ModifyHealAmount(baseHeal);
        if (Status[Skill.EffectType.Curse].isActive) {
            // Under Curse with ExchangeDamage the heal drops to 0, but the HUD, report and arena
            // sync below still run.
            if (Status[Skill.EffectType.ExchangeDamage].isActive) {
                heal = 0;
            } else {

                // Under Curse alone, the heal becomes damage of Amount times heal. The sender is
                // the same-tag player whose Id matches the attacker id, or null if none matches.
                // The hit ignores defence fully and carries the SKILL bit that OnDamage's
                // DamageAbsorb step checks.
                int dam = (int)(Status[Skill.EffectType.Curse].Amount * heal);
                amount = 0;

                // find sender
                PlayerController sender = null;
                foreach (GameObject g in UtilFunctions.GetPlayers(tag)) {

                    if (g == null) continue;
                    PlayerController p = g.GetComponent<PlayerController>();

                    if (null == p) continue;

                    if (hitInfo.AttakerInfo.id == p.characterInfo.Id) {
                        sender = p;
                        break;
                    }
                }
                
                
                HitInfo i = new HitInfo(sender, this, dam);
                i.IgnoreDefPoint = true;
                i.IgnoreDefPointAmount = 1f;
                i.exInfo|=(int)(HitInfo.EX_INFO.SKILL); // for absorb ratio
                OnHit(i);
                return;
            }
        }

        UserDataManager.Instance().AddBattleLog("HEAL : " + heal);
        // HP never rises above HPMaximum.
        characterInfo.HP = Mathf.Min(characterInfo.HPMaximum, characterInfo.HP + heal);

        if (hud && useDisplay) {

            hud.OnHeal(this, heal);
            BattleReportTableScript.Instance().Input(BattleReportTableScript.DAMAGETYPE.HEAL, heal, new ReportIDInfo(MyReportID, characterInfo.No, characterInfo.friendHero, characterInfo.scenarioHero), hitInfo);
        }

        // Only arena modes sync HP after a heal, and only for characters that are not summons.
        if (!summon_Hero)
        {
            if (battleScript.BATTLE_INFO.world == WORLD_TYPE.ARENA_OFFENSE ||
                battleScript.BATTLE_INFO.world == WORLD_TYPE.GUILDARENA)
            {
                if (tag == "Monster")
                {
                    battleScript.SetBattleCurHP(true, characterInfo.PLACE_INDEX, characterInfo.HP);
                }
                else if (tag == "Player")
                {
                    battleScript.SetBattleCurHP(false, characterInfo.PLACE_INDEX, characterInfo.HP);
                }
            }
        }
    }

    public void TryAggroTarget(GameObject newTarget, bool force = false)
    {
        if (newTarget)
        {
            PlayerController newTargetController = newTarget.GetComponent<PlayerController>();
            if (null == newTargetController) return;

            // A healer keeps an ally target whose HPRate is 0.9 or lower. A rate of float.MaxValue
            // does not count.
            if (bHealer && attackTarget != null && attackTarget.tag == base.gameObject.tag)
            {
                float hpRate = attackTarget.GetComponent<PlayerController>().HPRate;
                if (0.9f >= hpRate && float.MaxValue > hpRate)
                {
                    return;
                }
            }

            // When the move is not forced and nothing is latched yet, the current enemy moveTarget
            // is latched for 3 s if it is the new target or has the higher aggro. Example:
            // moveTarget aggro 5 and new aggro 8 latches 5, then the check below switches to the
            // new target.
            if (!force && LastAggroTarget==null && moveTarget && moveTarget.CompareTag(EnemyTag)) {
                if (moveTarget.Equals(newTargetController.gameObject) || moveTarget.GetComponent<PlayerController>().AggroValue > newTargetController.AggroValue) {
                    LastAggroTarget = moveTarget;
                    LastAggroValue = moveTarget.GetComponent<PlayerController>().AggroValue;
                    LastAggroTime = 3f;
                    if ((heroSpecialInfo & (int)(HERO_SPECIAL_INFO.GUARD)) != 0 && battleScript && !battleScript.ArenaMode && (base.tag == "Player")) //仇恨目標為守護targetid
                    {
                        SelectTarget(LastAggroTarget);
                    }
                }
            }
                // Just aggro the highest value
            if (newTargetController && newTargetController.AggroValue > LastAggroValue)
            {
                // OnAggroDamage is sent only when the new target is not already the latched,
                // selected or attack target.
                if (LastAggroTarget != newTarget && selectedTarget != newTarget && attackTarget != newTarget)
                {
                    EffectController effCon = GetComponent<EffectController>();
                    if(effCon)
                    {
                        effCon.SendMessage("OnAggroDamage", newTarget);
                    }
                }
               LastAggroTarget = newTarget;
               LastAggroValue = newTargetController.AggroValue;
               SelectTarget(LastAggroTarget);
            }

            // Keep aggro goal step
            if (LastAggroTarget == newTarget)
            {
					LastAggroTime = 3f;
            }
        }
    }

    public void ResetAggroTarget()
    {
        LastAggroTarget = null;
    }

    /// <summary>
    /// Forces a target with aggro 10 for 5 s. Healers also get an aggroResetCount of 2.
    /// </summary>
    void OnAggro(GameObject target)
    {
        LastAggroTarget = target;
        LastAggroTime = 5f;
        LastAggroValue = 10;
        if(characterInfo != null && bHealer)
        {
            aggroResetCount = 2;
        }
        SelectTarget(target);
    }

    void OnSkillAggro(GameObject target)
    {
        OnAggro(target);
    }

    [System.Obsolete("Deprecated" , true)]
    void SetDeadTimer(float times) {
        Invoke("OnDeadTimer" , times);
    }

    [System.Obsolete("Deprecated" , true)] 
    void OnDeadTimer() {
        characterInfo.HP = 0;
        this.gameObject.BroadcastMessage("OnDead", SendMessageOptions.DontRequireReceiver);
        this.gameObject.BroadcastMessage("OnDestroy", SendMessageOptions.DontRequireReceiver);
        this.gameObject.SetActive(false);
    }

    protected Vector3 GetFormationPosition(Vector3 center, Vector3 dir)
    {
        // The place map is looked up with PLACE_INDEX + 1. Without a slot the character keeps its
        // current position.
        Transform placeSlot = battleScript.player_placemap.ContainsKey(characterInfo.PLACE_INDEX + 1) ? battleScript.player_placemap[characterInfo.PLACE_INDEX + 1] : null;
        if (placeSlot == null)
        {
            return this.transform.position;
        }
        // xmax , zmax , xmin , zmin
        Vector3 min = transform.position;
        Vector3 max = transform.position;
        
        foreach(KeyValuePair<int , Transform> pair in battleScript.player_placemap)
        {
            Transform t = pair.Value;
            if (min.x > t.position.x)
            {
                min.x = t.position.x;
            }
            if (min.z > t.position.z)
            {
                min.z = t.position.z;
            }
            if (max.x < t.position.x)
            {
                max.x = t.position.x;
            }
            if (max.z < t.position.z)
            {
                max.z = t.position.z;
            }
        }

        min.y = 0f;
        max.y = 0f;

        Vector3 normalized = new Vector3(-4.5f, 0, 0);
        // Subtracting (-4.5,0,0) moves the slot 4.5 along x before it is rotated toward dir and
        // placed relative to center. Example: slot (1,0,2) with dir (0,0,1) gives center +
        // (5.5,0,2); with dir (1,0,0) it gives center + (2,0,-5.5).
        Vector3 crosspos = placeSlot.position - normalized;

        Quaternion q = Quaternion.LookRotation(dir);
        return (q * crosspos) + center;
    }

    public void OnWave(float wave_direction)
    {
        bReadyToWave = true;
        WaveDirection = wave_direction;
    }

    public bool MoveLowPriority(GameObject other) {
        PlayerController controller = other.GetComponent<PlayerController>();
        if (controller == null)
            return false;
        // && binds tighter than ||, so both characters must be moving. The other character must
        // also have a lower PLACE_INDEX, or be Player-tagged while this one is Monster-tagged.
        return ((controller.characterInfo.PLACE_INDEX < characterInfo.PLACE_INDEX ||
            other.CompareTag("Player") && CompareTag("Monster")) &&
            IsMove && controller.IsMove);
    }

    void OnMoveCollide(GameObject collider)
    {
        // A move collision restarts the AI with DoNextAI except during FirstGoInside.
        if (StateName != "FirstGoInside")
        {
            SetState(DoNextAI());
        }
    }

    #region Tutorial_Parameter
    public void OnTutorialControl(string evt_name, string arg)
    {
        // Event names are matched after upper-casing, so case does not matter.
        switch (evt_name.ToUpper())
        {
            case "DO_TUTORIAL_BATTLE":
                InitTutorialFlags();
                bTutorialControl = true;
                break;
            case "DO_TUTORIAL_BATTLE_ALLOW_MOVE":
                bTutorialAllowMove = true;
                break;
            // Allowing attack or heal clears both targets and turns off the earlier allow flags.
            case "DO_TUTORIAL_BATTLE_ALLOW_ATTACK":
                attackTarget = null;
                moveTarget = null;
                bTutorialAllowMove = false;
                bTutorialAllowAttack = true;
                break;
            case "DO_TUTORIAL_BATTLE_ALLOW_HEAL":
                attackTarget = null;
                moveTarget = null;
                bTutorialAllowMove = false;
                bTutorialAllowAttack = false;
                bTutorialAllowHeal = true;
                break;
            case "DO_TUTORIAL_BATTLE_ALLOW_SKILL":
                bTutorialAllowSkill = true;
                break;
            // Ends tutorial control. Player-side characters become undead, which OnDamage honours
            // by keeping their HP at 1 or more.
            case "DO_BATTLE_START":
                bTutorialControl = false;
                if (tag == "Player")
                {
                    bTutorialUndead = true;
                }
                break;
            case "DO_TUTORIAL_BATTLE_SET_GOBLINKING":
                // Only the character with No 6310 gets the Tutorial immunity bit and the undead
                // flag.
                if (characterInfo.No == 6310)
                {
                    ImmuneFlags |= (int)Skill.TargetConditionType.Tutorial;
                    bTutorialUndead = true;
                }
                break;
            case "DO_TUTORIAL_BATTLE_UNSET_GOBLINKING":
                if (characterInfo.No == 6310)
                {
                    bTutorialUndead = false;
                }
                break;
        }
    }
    #endregion

    public void SetFloorCondition(BATTLE_FLOOR_CONDITION _eFlag)
    {
        // Runs only when the condition actually changes. The old effect instance is destroyed
        // first.
        if (eFloorCondition != _eFlag)
        {
            if ((bool)floorCondition)
            {
                Destroy(floorCondition);
                floorCondition = null;
            }

            // add new effect (initialize position as character's center)
            if ((bool)Battle.Current.floorConditionFX && _eFlag != 0)
            {
                GameObject fx = Battle.Current.floorConditionFX;
                floorCondition = Instantiate(fx) as GameObject;
                floorCondition.transform.parent = transform;
                floorCondition.transform.localPosition = fx.transform.localPosition;
                floorCondition.transform.localRotation = fx.transform.localRotation;
                floorCondition.transform.localScale = Vector3.one;
                floorCondition.name = "floorCondition";
            }
            eFloorCondition = _eFlag;
        }
    }
}
