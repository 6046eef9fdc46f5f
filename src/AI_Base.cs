/*
 * Drives a combatant's automatic skill use in battle from a list of sequence entries. Each entry
 * is gated by an HP or elapsed-time condition and holds skill slots with cooldowns and targeting
 * rules. ApplyData fills Sequence from parsed data, and Start launches the AI coroutine. Each
 * frame AI picks a sequence entry and runs PlaySkill for its skills one at a time. PlaySkill waits
 * for the cooldown, chooses a target by AggroType, awaits the ReadySkill hook that subclasses
 * override, then fires the skill and waits for it to end. CurrentSkillIndex and CurrentAggroTarget
 * are the shared state that SkillReadyAmount and AggroTarget read while a skill runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using CSDataLibrary;
using CSDataLibraryUnity;


/// <summary>
/// Awake looks up the PlayerController and every Skill component on this same GameObject, so those
/// components are what the AI drives.
/// </summary>
public class AI_Base : MonoBehaviour
{
    /// <summary>
    /// ApplyData casts the number after the slash in a UseSkill item straight to this enum, so
    /// member order is part of the data format: 0 is None, 5 is MinAggroValue, 12 is Totem, and
    /// reordering changes what stored data means.
    /// </summary>
    public enum AggroType
    {
        None,   //공격자 지정 없음
        Melee,  //보스 혹은 탱커
        Ranged, //물리 딜러
        Support,//마법 딜러
        Healer, //힐러
        MinAggroValue, //가장 어그로 수치값이 낮은 적
        MaxAggroValue, //가장 어그로 수치값이 높은 적
        MaxHP,//가장 현재 체력이 높은 적   
        MinHP,//가장 현재 체력이 낮은 적   
        Farthest,//가장 거리가 먼 적
        Random, //랜덤
        Boss, //보스
        Totem, //토템
    }
    /// <summary>
    /// ApplyData parses this by name, ignoring case, so renaming a member breaks existing data.
    /// </summary>
    public enum ConditionType
    {
        HP,      //생명력
        Time,    //시간
    }
    public enum RepeatType
    {
        Loop,   //목록을 반복
        Once,   //한번 발동
        Random, //후보중 하나를 무작위로 발동
    }

    /// <summary>
    /// One step of the AI script; Skills, CoolTimes and AggroTypes are parallel arrays of equal
    /// length, indexed together by AI.
    /// </summary>
    [System.Serializable]
    public struct SequenceData
    {
        /// <summary>
        /// With HP the entry qualifies when ConditionValue is at or above Owner.HPRate; with Time,
        /// when ConditionValue is at or below battle.PlayTime.
        /// </summary>
        public ConditionType Condition;
        public float ConditionValue;
        public string Speech;
        public int[] Skills;
        public float[] CoolTimes;
        public AggroType[] AggroTypes;
        public RepeatType Repeat;
    };

    public bool DisableHPBar;
    public bool DisableMarker;
    /// <summary>
    /// When true, AI sends SequenceIndex back to 0 once no entry from the current index onward
    /// qualifies.
    /// </summary>
    public bool sequenceReset;
    /// <summary>
    /// Replaced wholesale by ApplyData; when null or empty, AI cycles through every enabled skill
    /// instead.
    /// </summary>
    public SequenceData[] Sequence;
    protected PlayerController Owner;
    protected Skill[] Skills;

    /// <summary>
    /// Lowest entry AI will consider; -1 before the first pick, advanced past entries marked Once.
    /// </summary>
    protected int SequenceIndex;
    /// <summary>
    /// Index into Skills of the skill PlaySkill is handling, or -1 when none.
    /// </summary>
    protected int CurrentSkillIndex;
    protected GameObject CurrentAggroTarget;

    /// <summary>
    /// Only read in Start; objects tagged Monster get it forced to true there.
    /// </summary>
    public bool UseAI = false;

    /// <summary>
    /// Cooldown progress of the current skill from 0 to 1, e.g. Cost 8 and RemainTime 2 give 1 -
    /// 0.25 = 0.75; 0 when no skill is current.
    /// </summary>
    public virtual float SkillReadyAmount
    {
        get
        {
            if (0 <= CurrentSkillIndex && CurrentSkillIndex < Skills.Length)
            {
                Skill s = Skills[CurrentSkillIndex];
                return 1.0f - Mathf.Clamp01(s.RemainTime / s.Cost);
            }
            return 0.0f;
        }
    }
    /// <summary>
    /// While the current skill is playing and aims at exactly one target, its first selected target
    /// is returned, so the skill's own pick overrides the AI's; otherwise CurrentAggroTarget.
    /// </summary>
    public virtual GameObject AggroTarget
    {
        get
        {
            if (Owner.IsPlayingSkill)
            {
                if (Skills != null)
                {
                    if (0 <= CurrentSkillIndex && CurrentSkillIndex < Skills.Length)
                    {
                        if (Skills[CurrentSkillIndex].IsPlaying)
                        {
                            if (Skills[CurrentSkillIndex].TargetCount == 1)
                            {
                                GameObject[] targets = Skills[CurrentSkillIndex].SelectedTargets;
                                return (targets != null && 0 < targets.Length) ? targets[0] : null;
                            }
                        }
                    }
                }
            }

            return CurrentAggroTarget;
        }
    }

    /// <summary>
    /// Sorts data.Sequence in place by No so that Sequence order, which AI treats as priority,
    /// follows the data numbering, then converts each entry's key/value parameters into a
    /// SequenceData.
    /// </summary>
    public void ApplyData(CHeroAIData data)
    {
        data.Sequence.Sort((CHeroAIData.SequenceData x, CHeroAIData.SequenceData y) =>
        {
            return x.No - y.No;
        }
        );

        SequenceData[] sequence = new SequenceData[data.Sequence.Count];

        for (int i = 0; i < data.Sequence.Count; ++i)
        {
            // Apply sequence
            CHeroAIData.SequenceData src = data.Sequence[i];
            // SequenceData is a struct, so dst is a copy; the fields set below only reach the
            // array through the write-back at the end of the loop.
            SequenceData dst = sequence[i];

            foreach (var item in src.Params)
            {
                switch (item.Key)
                {
                    // Case-insensitive parse, so "hp" and "HP" give the same condition.
                    case "Condition": dst.Condition = (ConditionType)System.Enum.Parse(dst.Condition.GetType(), item.Value, true); break;
                    case "ConditionValue": dst.ConditionValue = float.Parse(item.Value); break;
                    case "Speech": dst.Speech = item.Value; break;
                    // A comma list of "slot[cooldown/aggro]" items, e.g. "3[2.5/5], 7[0]" yields
                    // slots 3 and 7, cooldowns 2.5 and 0, aggro MinAggroValue and None.
                    case "UseSkill":
                        {
                            string[] sp0 = item.Value.Split(',');

                            dst.Skills = new int[sp0.Length];
                            dst.CoolTimes = new float[sp0.Length];
                            dst.AggroTypes = new AggroType[sp0.Length];
                            for (int j = 0; j < sp0.Length; j++)
                            {
                                string sp0_val = sp0[j].Trim();
                                int pos = sp0_val.IndexOf('[');
                                int pos_end = sp0_val.IndexOf(']');
                                // Text before '[' is the skill slot; text between the brackets is
                                // split on '/' into cooldown and optional aggro number.
                                string skill_idx = sp0_val.Substring(0, pos);

                                string skill_value = sp0_val.Substring(pos+1, pos_end - pos - 1);
                                string[] skill_val = skill_value.Split('/');

                                string delay = skill_val[0];

                                // A missing aggro part defaults to 0, which is AggroType.None.
                                string aggro = 2 <= skill_val.Length ? skill_val[1] : "0";

                                int idx = int.Parse(skill_idx);
                                float skillDelay = float.Parse(delay);
                                int aggroType = int.Parse(aggro);
                                AggroType aggroValue = (AggroType)aggroType;

                                dst.Skills[j] = idx;
                                dst.CoolTimes[j] = skillDelay;
                                dst.AggroTypes[j] = aggroValue;
                            }
                        }
                        break;
                    case "Repeat": dst.Repeat = (RepeatType)System.Enum.Parse(dst.Repeat.GetType(), item.Value, true); break;

                    // Unknown keys are logged and skipped; the remaining parameters of the entry
                    // are still applied.
                    default: Debug.LogError(string.Format("{0}:{1} Unknown parameter", this.gameObject.name, item.Key)); break;
                }
            }

            sequence[i] = dst;
        }

        Sequence = sequence;
    }

    void Awake()
    {
        Owner = GetComponent<PlayerController>();
        Skills = GetComponents<Skill>();
        // -1 marks that no skill is current.
        CurrentSkillIndex = -1;
        CurrentAggroTarget = null;
    }
    /// <summary>
    /// Runs after Awake, so Owner is already set; owners with IsSummonAutoSkill run OnlySkill,
    /// which in this class only waits one frame.
    /// </summary>
    void Start()
    {
        // Start ai brain
        if (CompareTag("Monster"))
        {
            UseAI = true;
        }

        if (UseAI)
        {
            if (Owner.IsSummonAutoSkill)
            {
                StartCoroutine(OnlySkill());
            }
            else
            {
                StartCoroutine(AI());
            }
        }
    }
    /// <summary>
    /// Hook that PlaySkill awaits after choosing a target and before firing the skill; the base
    /// just waits one frame, subclasses override it to move the owner first.
    /// </summary>
    protected virtual IEnumerator ReadySkill(int slotNo)
    {
        yield return null;
    }
    /// <summary>
    /// Runs one skill to completion; AI yields on it, so only one skill is handled at a time and
    /// CurrentSkillIndex stays valid throughout.
    /// </summary>
    protected virtual IEnumerator PlaySkill(int slotNo, float coolTime, AggroType aggroType)
    {
        CurrentSkillIndex = -1;
        CurrentAggroTarget = null;
        // Maps the slot number to an index in Skills; the first skill with that slot wins.
        for (int i = 0; i < Skills.Length; i++)
        {
            if (Skills[i].Slot == slotNo)
            {
                CurrentSkillIndex = i;
                break;
            }
        }

        if (CurrentSkillIndex == -1)
        {
            Debug.LogError("Cannot found skill slot." + slotNo);
            yield break;
        }

        // A positive coolTime overrides the skill's Cost and calls SetSkillTime(0f); zero or
        // negative keeps the skill's own values.
        if (0f < coolTime)
        {
            Skills[CurrentSkillIndex].Cost = coolTime;
            Skills[CurrentSkillIndex].SetSkillTime(0f);
        }

        // Polled once per frame until the cooldown is over and the owner reports CanUseSkill.
        while (0f < Skills[CurrentSkillIndex].RemainTime || !Owner.CanUseSkill)
        {
            yield return null;
        }

        PlayerController aggroTarget = null;
        // With None no target is chosen and CurrentAggroTarget stays null.
        if (aggroType != AggroType.None)
        {
            List<PlayerController> targets = new List<PlayerController>();

            GameObject[] members = null;
            // Candidate pool follows the skill's target type: enemies for Enemy, own team for
            // Team, both joined for All.
            if (Skills[CurrentSkillIndex].Target == Skill.TargetType.Enemy || Skills[CurrentSkillIndex].Target == Skill.TargetType.All)
            {
                members = UtilFunctions.GetPlayers(Owner.EnemyTag);
            }
            if (Skills[CurrentSkillIndex].Target == Skill.TargetType.Team || Skills[CurrentSkillIndex].Target == Skill.TargetType.All)
            {
                GameObject[] team = UtilFunctions.GetPlayers(Owner.MemberTag);
                if( members == null )
                {
                    members = team;
                }
                else
                {
                    members = UtilFunctions.JoinArray(members, team);
                }
            }

            bool retry;
            // At most two passes: if the requested type matches nobody, aggroType becomes Random
            // and the pool is scanned again; Random has no filter, so the second pass takes every
            // living PlayerController, and if that is still empty no target is chosen.
            do
            {
                retry = false;

                foreach (GameObject target in members)
                {
                    if (target == null) 
                    { 
                        continue;
                    }

                    PlayerController pc = target.GetComponent<PlayerController>();
                    if (pc == null) 
                    { 
                        continue;
                    }
                    if (pc.IsDead)
                    {
                        continue;
                    }

                    // Only the role, Boss and Totem types filter here, and continue inside this
                    // switch moves to the next member; the Min/Max/Farthest types accept every
                    // living candidate and are ranked below.
                    switch (aggroType)
                    {
                        case AggroType.Melee: 
                            if (pc.characterInfo.Job != JOB_TYPE.Melee) continue;
                            break;
                        case AggroType.Ranged: 
                            if (pc.characterInfo.Job != JOB_TYPE.Ranged) continue;
                            break;
                        case AggroType.Support: 
                            if (pc.characterInfo.Job != JOB_TYPE.Support) continue;
                            break;
                        case AggroType.Healer: 
                            if (pc.characterInfo.Job != JOB_TYPE.Healer) continue;
                            break;
                        case AggroType.Boss: 
                            if (pc.Boss == false) continue;
                            break;
                        case AggroType.Totem:
                            // Totem matches only the Totem_Heal job.
                            switch( pc.characterInfo.Job )
                            {
                                case JOB_TYPE.Totem_Heal:
                                    break;
                                default:
                                    continue;
                            }
                            break;
                    }

                    targets.Add(pc);
                }


                // 선택된 유형의 대상이 없을 경우에는 랜덤한 유형.
                if (targets.Count == 0 && aggroType != AggroType.Random )
                {
                    aggroType = AggroType.Random;
                    retry = true;
                }
            } while (retry);


            switch (aggroType)
            {
                case AggroType.MinAggroValue:
                    for (int i = 0; i < targets.Count; i++)
                    {
                        // Lowest AggroValue wins; an equal value replaces the current pick when
                        // GetRand returns 0.5 or less.
                        if (aggroTarget == null
                          || aggroTarget.AggroValue > targets[i].AggroValue
                          || (aggroTarget.AggroValue == targets[i].AggroValue && 0.5f >= UtilFunctions.GetRand())
                          )
                        {
                            aggroTarget = targets[i];
                        }
                    }
                    break;
                case AggroType.MaxAggroValue:
                    for (int i = 0; i < targets.Count; i++)
                    {
                        // Because this test uses <=, an equal AggroValue always replaces the pick,
                        // so the last of several equal candidates is kept.
                        if (aggroTarget == null
                          || aggroTarget.AggroValue <= targets[i].AggroValue
                          || (aggroTarget.AggroValue == targets[i].AggroValue && 0.5f >= UtilFunctions.GetRand())
                          )
                        {
                            aggroTarget = targets[i];
                        }
                    }
                    break;
                case AggroType.MinHP:
                    for (int i = 0; i < targets.Count; i++)
                    {
                        // Lowest HPRate wins, with the same coin-flip rule for ties.
                        if (aggroTarget == null
                          || aggroTarget.HPRate > targets[i].HPRate
                          || (aggroTarget.HPRate == targets[i].HPRate && 0.5f >= UtilFunctions.GetRand())
                          )
                        {
                            aggroTarget = targets[i];
                        }
                    }
                    break;
                case AggroType.MaxHP:
                    for (int i = 0; i < targets.Count; i++)
                    {
                        if (aggroTarget == null
                          || aggroTarget.HPRate < targets[i].HPRate
                          || (aggroTarget.HPRate == targets[i].HPRate && 0.5f >= UtilFunctions.GetRand())
                          )
                        {
                            aggroTarget = targets[i];
                        }
                    }
                    break;
                case AggroType.Farthest:
                    for (int i = 0; i < targets.Count; i++)
                    {
                        // dist is the current pick's distance; the MaxValue case never decides
                        // because a null pick is already replaced by the first test.
                        float dist = (aggroTarget == null) ? float.MaxValue : Vector3.Distance(aggroTarget.LandPosition, Owner.LandPosition);
                        float enemyDist = Vector3.Distance(targets[i].LandPosition, Owner.LandPosition);

                        if (aggroTarget == null
                          || dist < enemyDist
                          || (dist == enemyDist && 0.5f >= UtilFunctions.GetRand())
                          )
                        {
                            aggroTarget = targets[i];
                        }
                    }
                    break;

                // These types were already filtered in the scan, so one candidate is drawn at
                // random via GetRandValue.
                case AggroType.Melee:
                case AggroType.Ranged:
                case AggroType.Support:
                case AggroType.Healer:
                case AggroType.Random :
				case AggroType.Boss:
                case AggroType.Totem:
                    if (0 < targets.Count)
                    {
                        aggroTarget = UtilFunctions.GetRandValue(targets);
                    }
                    break;

                default: break;
            }
        }

        // Unity's object conversion, false for null or a destroyed object.
        if (aggroTarget)
        {
            CurrentAggroTarget = aggroTarget.gameObject;
        }

        // Play Skill;
        yield return StartCoroutine(ReadySkill(slotNo));
        // DoSkill(false) is retried every frame until the skill accepts it.
        while (!Skills[CurrentSkillIndex].DoSkill( false))
        {
            yield return null;
        }

        // Waits at most one second for the skill to report IsPlaying, so PlaySkill continues even
        // if the skill never reports starting.
        float timeOut = Time.time + 1.0f;
        while (timeOut > Time.time && !Skills[CurrentSkillIndex].IsPlaying)
        {
            yield return null;
        }

        while (Skills[CurrentSkillIndex].IsPlaying)
        {
            yield return null;
        }

        // Clears the shared state so SkillReadyAmount returns 0 and AggroTarget returns null
        // between skills.
        CurrentAggroTarget = null;
        CurrentSkillIndex = -1;
        yield return null;
    }
    public virtual IEnumerator AI()  // 현재 시퀀스 위치부터 조건을 만족하는 마지막 시퀀스를 찾아 사용.
    {
        // Looked up once; if no battle exists the loop never runs.
        Battle battle = UtilFunctions.GetBattleScript();

        CurrentSkillIndex = -1;
        SequenceIndex = -1;

        while (!Owner.IsDead && battle != null)
        {
            // Yields first so every pass, including skipped ones, waits a frame.
            yield return null;
            if( Owner.bTutorialControl )
            {
                continue;
            }

            if (!enabled)
            {
                continue;
            }

            // Idles until the battle is playing and the owner is neither in WaitEnemies nor in any
            // state whose name contains GoInside.
            if (!battle.IsPlaying || Owner.StateName == "WaitEnemies" || -1 < Owner.StateName.IndexOf("GoInside"))
            {
                continue;
            }

            // Apply AI
            if (Sequence == null || Sequence.Length == 0)
            {
                // Without a script, every enabled skill is played in component order with its own
                // Cost and no aggro rule.
                for (int i = 0; i < Skills.Length; i++)
                {
                    Skill skill = Skills[i];
                    if (skill == null || skill.enabled == false) continue;

                    yield return StartCoroutine(PlaySkill(skill.Slot, skill.Cost, AggroType.None));
                }
            }
            else
            {

                int selectedSeqIndex = -1;
                // Scans from SequenceIndex and keeps the last qualifying entry, e.g. entries HP
                // 1.0 and HP 0.5 with HPRate 0.4 both qualify and index 1 is chosen, while at
                // HPRate 0.8 only index 0 is.
                for( int i =  Mathf.Max( 0, SequenceIndex ) ; i < Sequence.Length ; i++ )
                {
                    SequenceData seq = Sequence[i];

                    switch( seq.Condition ) {
                        case ConditionType.HP:
                            if (seq.ConditionValue >= Owner.HPRate) selectedSeqIndex = i;
                        break;
                        case ConditionType.Time:
                            if (seq.ConditionValue <= battle.PlayTime) selectedSeqIndex =  i;
                        break;
                    }
                }

                if( 0 <= selectedSeqIndex && selectedSeqIndex < Sequence.Length )
                {
                    SequenceIndex = selectedSeqIndex;
                    SequenceData seq = Sequence[selectedSeqIndex];

                    switch( seq.Repeat )
                    {
                        case RepeatType.Loop: 
                        case RepeatType.Once: 
                        {
                            int skillIdx = 0;
                            // Loop and Once play every skill of the entry in order, each awaited
                            // to completion.
                            while( skillIdx < seq.Skills.Length )
                            {
                                yield return StartCoroutine( PlaySkill( seq.Skills[skillIdx], seq.CoolTimes[skillIdx], seq.AggroTypes[skillIdx] ));
                                ++skillIdx;
                            }
                        }
                        break;

                        case RepeatType.Random:
                        {
                            // Range with int bounds excludes the maximum, so the index is already
                            // within the array.
                            int selectedSkillIdx = UnityEngine.Random.Range(0, seq.Skills.Length) % seq.Skills.Length;
                            yield return StartCoroutine( PlaySkill( seq.Skills[selectedSkillIdx], seq.CoolTimes[selectedSkillIdx], seq.AggroTypes[selectedSkillIdx] ));
                        }
                        break;
                    }

                    // Once moves SequenceIndex past this entry so later scans skip it; Loop leaves
                    // it, so the same entry runs again while its condition holds.
                    if( seq.Repeat == RepeatType.Once )
                    {
                        ++SequenceIndex;
                    }
                }
                else if( selectedSeqIndex < 0 && sequenceReset )
                {
                    // Without sequenceReset, a failed scan leaves SequenceIndex as is and the AI
                    // idles that frame.
                    SequenceIndex = 0;
                }
            }
        }
        yield return null;
    }

    public virtual IEnumerator OnlySkill()
    {
        yield return null;
    }
}
