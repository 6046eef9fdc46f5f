/*
 * Keeps the timed status effects on one PlayerController. Each ActiveStatus call appends a Status
 * entry to StatusList and bumps StatusCount for its type; removing, stealing and clearing only
 * zero an entry's duration, and StatusProcess later drops every inactive entry, lowers the counts
 * and sends OnStatusEnd. The indexer and GetStatus_Attacker sum the active entries of a type, with
 * StatusCount bounding the scan. IsBuff and IsDebuff split the types for the group operations, and
 * the Owner hears of starts, amount changes and ends through SendMessage.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectManager
{

    #region Variables
	
	/// <summary>
	/// Receives the OnStatusActive, OnStatusAmountChanaged and OnStatusEnd messages; with no owner
	/// none are sent.
	/// </summary>
	protected PlayerController Owner;
    /// <summary>
    /// One entry per application, in application order; entries of the same type stack side by
    /// side.
    /// </summary>
    protected List<Status> StatusList = new List<Status>();
    /// <summary>
    /// Entries per type still in StatusList, active or awaiting removal; the key is dropped when
    /// its count reaches 0, so ContainsKey means at least one entry exists.
    /// </summary>
    protected Dictionary<Skill.EffectType, int> StatusCount = new Dictionary<Skill.EffectType, int>();

    /// <summary>
    /// Bit flags stored in Status.exInfo.
    /// </summary>
    public enum eExStatus
    {
        amountSkillType_1  = 1<<0,
        amountSkillType_2  = 1<<1,
        AddictedPostDamage = 1 << 2,
    };
    /// <summary>
    /// A value type: every change must be copied out of StatusList, edited and written back.
    /// </summary>
    public struct Status
    {
        public Skill.EffectType type;
        public float duration;
        public float Amount;
        public bool  isActive;
        public int exInfo;
        public PlayerController Attacker;
    }

    #endregion  
    public StatusEffectManager(PlayerController inOwner)
    {
        Owner = inOwner;
    }
    /// <summary>
    /// Stacked view of one type: Amount and duration are sums over its active entries, and isActive
    /// is true when the summed duration is positive. Active Poison entries of 5 and 3 with 4 and 2
    /// seconds left read as Amount 8, duration 6. The scan stops after as many active matches as
    /// StatusCount holds, and a type with no key reads as all zeros.
    /// </summary>
    public Status this[Skill.EffectType type]
    {
        get
        {
            Status ret = new Status() ;
            ret.type = type;
            ret.Amount = 0;
            ret.duration = 0;
            if (StatusCount.ContainsKey(type))
            {
                int count = StatusCount[type];
                for (int i = 0; (i < StatusList.Count) && (0 < count); i++)
                {
                    if (StatusList[i].type == type)
                    {
                        if (StatusList[i].isActive)
                        {
                            ret.Amount += StatusList[i].Amount;
                            ret.duration += StatusList[i].duration;
                            count--;
                        }
                    }
                }
            }
            ret.isActive = (0 < ret.duration);
            return ret;
        }
    }
    /// <summary>
    /// Totals active Amount per Attacker, so entries of 10 and 10 from one attacker and 5 from
    /// another give 20 and 5. _count is the StatusCount value, which can include entries already
    /// ended but not yet removed, or 0 when the type is absent. Attacker is a dictionary key, so
    /// every active entry of the type needs a non-null attacker.
    /// </summary>
    public Dictionary<PlayerController, float> GetStatus_Attacker(Skill.EffectType type, out int _count)
    {
        Dictionary<PlayerController, float> ret = new Dictionary<PlayerController, float>();
        if (StatusCount.ContainsKey(type))
        {
            _count = StatusCount[type];
            int count = _count;
            for (int i = 0; (i < StatusList.Count) && (0 < count); i++)
            {
                var status = StatusList[i];
                if (status.type == type)
                {
                    var status1 = StatusList[i];
                    if (status1.isActive)
                    {
                        if (!ret.ContainsKey(StatusList[i].Attacker))
                        {
                            ret.Add(StatusList[i].Attacker, StatusList[i].Amount);
                        }
                        else
                        {
                            ret[StatusList[i].Attacker] += StatusList[i].Amount;
                        }
                        count--;
                    }
                }
            }
        }
        else
        {
            _count = 0;
        }
        return ret;
    }

    /// <summary>
    /// True while any type has a counted entry, including entries already ended that StatusProcess
    /// has not yet removed.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return 0 < StatusCount.Count;
        }
    }

    /// <summary>
    /// Returns the live list itself, so a caller's edits change this manager's state.
    /// </summary>
    public List<Status> GetStatusList()
    {
        return StatusList;
    }

    /// <summary>
    /// Whitelist for ActiveStatus; any type not listed, InterruptCost and AddDurationDebuff
    /// included, is refused with an error log.
    /// </summary>
    public bool IsAllow(Skill.EffectType type)
    {
        switch (type)
        {
            case Skill.EffectType.AttackPointUp   :
            case Skill.EffectType.DefPointUp      :
            case Skill.EffectType.AttackSpeedUp   :
            case Skill.EffectType.MoveSpeedUp     :
            case Skill.EffectType.SkillCostUp     :
            case Skill.EffectType.CriticalUp      :
            case Skill.EffectType.ResistUp        :
            case Skill.EffectType.HitRateUp       :
            case Skill.EffectType.TakeHealUp      :
            
            case Skill.EffectType.AttackPointDown :
            case Skill.EffectType.DefPointDown    :
            case Skill.EffectType.AttackSpeedDown :
            case Skill.EffectType.MoveSpeedDown   :
            case Skill.EffectType.SkillCostDown   :
            case Skill.EffectType.CriticalDown    :
            case Skill.EffectType.ResistDown      :
            case Skill.EffectType.HitRateDown     :
            case Skill.EffectType.TakeHealDown    :
                                                    
            case Skill.EffectType.Bleed           :
            case Skill.EffectType.Charmed         :
            case Skill.EffectType.Fear            :
            case Skill.EffectType.Hold            :
            case Skill.EffectType.Frost           :
            case Skill.EffectType.Stone           :
            case Skill.EffectType.Stun            :
            case Skill.EffectType.Sleep           :
            case Skill.EffectType.Blind           :
            case Skill.EffectType.Silence         :
            case Skill.EffectType.NotHeal         :
            case Skill.EffectType.NotAdd          :
            case Skill.EffectType.Addicted        :
            case Skill.EffectType.Poison          :
            case Skill.EffectType.Venom           :
            case Skill.EffectType.Bomb            :
            case Skill.EffectType.AirHold         :
            
            case Skill.EffectType.Invincibility     :
            case Skill.EffectType.InvincibilityHealth:
            case Skill.EffectType.StatusBarrier     :
            case Skill.EffectType.Shield            :
            case Skill.EffectType.DotHeal           :
            case Skill.EffectType.DamageReflection  :
            case Skill.EffectType.DamageAbsorb      :
            case Skill.EffectType.FixMinHp          :
            case Skill.EffectType.ExchangeDamage    :
            case Skill.EffectType.StatusReflection  :
            case Skill.EffectType.Curse   :
                return true;
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// Stone is excluded up front, so it is neither buff nor debuff. Curse and any unlisted type
    /// fall through to false, which makes IsDebuff count them as debuffs.
    /// </summary>
    public bool IsBuff(Skill.EffectType type)
    {
        if (type == Skill.EffectType.Stone)
            return false;
        switch (type)
        {
            case Skill.EffectType.AttackPointUp   :
            case Skill.EffectType.DefPointUp      :
            case Skill.EffectType.AttackSpeedUp   :
            case Skill.EffectType.MoveSpeedUp     :
            case Skill.EffectType.SkillCostUp     :
            case Skill.EffectType.CriticalUp      :
            case Skill.EffectType.ResistUp        :
            case Skill.EffectType.HitRateUp       :
            case Skill.EffectType.TakeHealUp      :
                return true;

            case Skill.EffectType.AttackPointDown:
            case Skill.EffectType.DefPointDown:
            case Skill.EffectType.AttackSpeedDown:
            case Skill.EffectType.MoveSpeedDown:
            case Skill.EffectType.SkillCostDown:
            case Skill.EffectType.CriticalDown:
            case Skill.EffectType.ResistDown:
            case Skill.EffectType.HitRateDown:
            case Skill.EffectType.TakeHealDown:
                return false;

            case Skill.EffectType.Bleed   :
            case Skill.EffectType.Charmed :
            case Skill.EffectType.Fear    :
            case Skill.EffectType.Hold    :
            case Skill.EffectType.Frost   :
            case Skill.EffectType.Stone   :
            case Skill.EffectType.Stun    :
            case Skill.EffectType.Sleep   :
            case Skill.EffectType.Blind   :
            case Skill.EffectType.Silence :
            case Skill.EffectType.NotHeal :
            case Skill.EffectType.NotAdd  :
            case Skill.EffectType.Addicted:
            case Skill.EffectType.Poison :
            case Skill.EffectType.Venom :
            case Skill.EffectType.Bomb :
            case Skill.EffectType.AirHold :
                return false;

            case Skill.EffectType.Invincibility:
            case Skill.EffectType.InvincibilityHealth:
            case Skill.EffectType.StatusBarrier     :
            case Skill.EffectType.Shield            :
            case Skill.EffectType.DotHeal           :
            case Skill.EffectType.DamageReflection  :
            case Skill.EffectType.DamageAbsorb      :
            case Skill.EffectType.FixMinHp          :
            case Skill.EffectType.ExchangeDamage    :
            case Skill.EffectType.StatusReflection  :
                return true;

            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// This check keeps Stone out of both groups, so RemoveDebuff, StealBuff, ShareDebuff and
    /// IncDurationDebuff never touch it.
    /// </summary>
    public bool IsDebuff(Skill.EffectType type)
    {
        if (type == Skill.EffectType.Stone)
            return false;
        return !IsBuff(type);
    }

    /// <summary>
    /// True for the Down types, the control and damage-over-time group, InterruptCost,
    /// AddDurationDebuff and Curse; Stone is included here although IsBuff and IsDebuff leave it
    /// out.
    /// </summary>
    public bool IsReflectionEffectType(Skill.EffectType type)
    {
        switch (type)
        {
            case Skill.EffectType.AttackPointDown   :
            case Skill.EffectType.DefPointDown      :
            case Skill.EffectType.AttackSpeedDown   :
            case Skill.EffectType.MoveSpeedDown     :
            case Skill.EffectType.SkillCostDown     :
            case Skill.EffectType.CriticalDown      :
            case Skill.EffectType.ResistDown        :
            case Skill.EffectType.HitRateDown       :
            case Skill.EffectType.TakeHealDown      :
                                                
            case Skill.EffectType.Bleed           :
            case Skill.EffectType.Charmed         :
            case Skill.EffectType.Fear            :
            case Skill.EffectType.Hold            :
            case Skill.EffectType.Frost           :
            case Skill.EffectType.Stone           :
            case Skill.EffectType.Stun            :
            case Skill.EffectType.Sleep           :
            case Skill.EffectType.Blind           :
            case Skill.EffectType.Silence         :
            case Skill.EffectType.NotHeal         :
            case Skill.EffectType.NotAdd          :
            case Skill.EffectType.Addicted        :
            case Skill.EffectType.Poison          :
            case Skill.EffectType.Venom           :
            case Skill.EffectType.Bomb            :
            case Skill.EffectType.AirHold         :
            case Skill.EffectType.InterruptCost   :
            case Skill.EffectType.AddDurationDebuff   :
            case Skill.EffectType.Curse   :
                return true;

            default:
                break;
        }
        return false;
    }
    /// <summary>
    /// A zero or negative duration still adds an inactive entry and counts it; StatusProcess
    /// removes it on its next run with an OnStatusEnd.
    /// </summary>
    public void ActiveStatus(Skill.EffectType type, float amount, float duration, PlayerController attacker, int amountSkillType = 0)
    {
        if (IsAllow(type) == false)
        {
            Debug.LogError("[Status] Not alloed status " + type);
            return;            
        }


        Status newItem = new Status();
        newItem.type = type;
        newItem.Amount = amount;
        newItem.duration = duration;
        newItem.isActive = 0 < newItem.duration;
        newItem.Attacker = attacker;
        // exInfo starts at 0, so this just stores the caller's eExStatus bits.
        newItem.exInfo |= amountSkillType;

        StatusList.Add(newItem);
        // OnStatusActive fires before StatusCount is raised, so for the first entry of a type the
        // indexer still reads zero while that message is handled.
        OnStatusActive(StatusList.Count - 1);

        if (StatusCount.ContainsKey(type))
        {
            StatusCount[type] = StatusCount[type] + 1;
        }
        else
        {
            StatusCount.Add(type, 1);
        }
    }
    /// <summary>
    /// Zeroes every entry but leaves the entries and their counts in place; StatusProcess removes
    /// them and sends OnStatusEnd for each.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < StatusList.Count; i++)
        {
            Status temp = StatusList[i];
            temp.Amount = 0;
            temp.duration = 0;
            temp.isActive = false;
            StatusList[i] = temp;
        }
    }
    /// <summary>
    /// Ends every entry of the type, active or not, and leaves removal to StatusProcess.
    /// </summary>
    public void ClearStatus(Skill.EffectType type)
    {
        for (int i = 0; i < StatusList.Count; i++)
        {
            Status temp = StatusList[i];
            if (temp.type == type)
            {
                temp.Amount = 0;
                temp.duration = 0;
                temp.isActive = false;
                StatusList[i] = temp;
            }
        }
    }
    /// <summary>
    /// Scales the Amount of each entry of this type carrying AddictedPostDamage, then clears that
    /// bit with XOR, so each entry is scaled at most once; Amount 4 with _amount 2.5 becomes 10.
    /// Active state is not checked and no message is sent.
    /// </summary>
    public void ModifyStatusAmount(Skill.EffectType type, float _amount)
    {
        for (int i = 0; i < StatusList.Count; i++)
        {
            Status temp = StatusList[i];
            if ( temp.type == type ) 
            {
                if( (temp.exInfo & (int)StatusEffectManager.eExStatus.AddictedPostDamage) != 0)
                {
                    temp.Amount = _amount* temp.Amount;
                    temp.exInfo ^= (int)StatusEffectManager.eExStatus.AddictedPostDamage;
                    StatusList[i] = temp;
                }
            }
        }
    }
   

 
    #region Notify Status
    
    /// <summary>
    /// Sends a copy of the entry at idx, so it must be called while that index is valid.
    /// </summary>
    public void OnStatusActive(int idx)
    {
        Status item = StatusList[idx];
        if ( Owner )
            Owner.SendMessage("OnStatusActive", item, SendMessageOptions.DontRequireReceiver);
    }
    public void OnStatusEnd(int idx)
    {
        Status item = StatusList[idx];
        if (Owner)
            Owner.SendMessage("OnStatusEnd", item, SendMessageOptions.DontRequireReceiver);
    }
    public void OnStatusAmountChanaged(int idx)
    {
        Status item = StatusList[idx];
        if (Owner)
            Owner.SendMessage("OnStatusAmountChanaged", item, SendMessageOptions.DontRequireReceiver);
    }

    #endregion
    /// <summary>
    /// Drains amount across every active entry of the type, carrying only the overflow onward. With
    /// entries of 30 and 50 and decAmount 40, the first drops to 0 and ends, and the second takes
    /// the leftover 10 and stays at 40. Returns whatever could not be absorbed, 0 if something
    /// absorbed it all.
    /// </summary>
    public float DecAmount(Skill.EffectType type, float decAmount)
    {
        // A drained entry keeps isActive until StatusProcess, so a second call in the same frame
        // passes straight through it. Every active entry of the type triggers
        // OnStatusAmountChanaged, even after decAmount is used up.
        for (int i = 0; i < StatusList.Count; i++ )
        {
            Status temp = StatusList[i];
            if (temp.type == type && temp.isActive)
            {
                temp.Amount -= decAmount;
                decAmount = 0;
                if (temp.Amount <= 0)
                {
                    decAmount = -temp.Amount;
                    temp.Amount = 0;
                    temp.duration = 0;
                }
                StatusList[i] = temp;
                OnStatusAmountChanaged(i);
            }
        }
        return decAmount;
    }
    /// <summary>
    /// Adds the same time to each active entry of the type; a negative value shortens them, and
    /// StatusProcess ends any that reach 0.
    /// </summary>
    public void IncDuration(Skill.EffectType type, float incDuration)
    {
        for (int i = 0; i < StatusList.Count; i++)
        {
            Status temp = StatusList[i];
            if (temp.type == type && temp.isActive)
            {
                temp.duration += incDuration;
                StatusList[i] = temp;
            }
        }            
    }
    /// <summary>
    /// Ends up to count active buffs in list order by zeroing duration only, leaving Amount as it
    /// was; returns true if at least one ended. With count 2 and three buffs, the first two end.
    /// </summary>
    public bool RemoveBuff(int count)
    {
        int needCount = count;
        for (int i = 0; (i < StatusList.Count) && (0 < count); i++)
        {
            Status temp = StatusList[i];
            if (IsBuff(temp.type) && temp.isActive)
            {
                temp.duration = 0;
                temp.isActive = 0 < temp.duration;
                StatusList[i] = temp;
                count--;                
            }
        }            
        return count < needCount;
    }
    /// <summary>
    /// Same as RemoveBuff for debuffs, except Amount is zeroed too.
    /// </summary>
    public bool RemoveDebuff(int count)
    {
        int needCount = count;
        for (int i = 0; (i < StatusList.Count) && (0 < count); i++)
        {
            Status temp = StatusList[i];
            if (IsDebuff(temp.type) && temp.isActive)
            {
                temp.duration = 0;
                temp.Amount = 0;
                temp.isActive = 0 < temp.duration;
                StatusList[i] = temp;
                count--;
            }
        }
        return count < needCount;
    }
    /// <summary>
    /// Picks count random active buffs, or debuffs when isBuff is false, from a snapshot, then ends
    /// the matching live entries. Matching uses struct equality over all fields and a zeroed entry
    /// stops matching, so if two identical entries are both picked, both live entries end. The
    /// returned copies keep their Amount and duration from before zeroing. Returns null when
    /// StatusList is empty.
    /// </summary>
    public Status[] StealBuff(int count, bool isBuff)
    {
        if (StatusList.Count > 0)
        {
            List<Status> tmpStatusList = new List<Status>();
            for (int i = 0; i < StatusList.Count; i++)
            {
                Status temp = StatusList[i];
                if(isBuff){
                    if (IsBuff(temp.type) && temp.isActive)
                    {
                        tmpStatusList.Add(temp);
                    }
                }else if(isBuff == false){
                    if (IsDebuff(temp.type) && temp.isActive)
                    {
                        tmpStatusList.Add(temp);
                    }
                }
            }
            Status[] erased = UtilFunctions.GetRandomIndex(tmpStatusList, count);
            for (int i = 0; i < erased.Length; i++)
            {
                for (int j = 0; j < StatusList.Count; j++)
                {
                    if (erased[i].Equals(StatusList[j]))
                    {
                        Status temp = StatusList[j];
                        temp.duration = 0;
                        temp.Amount = 0;
                        temp.isActive = false;
                        StatusList[j] = temp;
                        break;
                    }
                }
            }
            return erased;
        }
        return null;
    }

    /// <summary>
    /// Same selection and ending as StealBuff, for debuffs only and returned as a list; null when
    /// StatusList is empty.
    /// </summary>
    public List<Status> ShareDebuff(int count)
    {
        if (StatusList.Count > 0)
        {
            List<Status> tmpStatusList = new List<Status>();
            for (int i = 0; i < StatusList.Count; i++)
            {
                Status temp = StatusList[i];
                if (IsDebuff(temp.type) && temp.isActive)
                {
                    tmpStatusList.Add(temp);
                }
            }
            List<Status> erased = UtilFunctions.GetRandomListIndex(tmpStatusList, count);
            for (int i = 0; i < erased.Count; i++)
            {
                for (int j = 0; j < StatusList.Count; j++)
                {
                    if (erased[i].Equals(StatusList[j]))
                    {
                        Status temp = StatusList[j];
                        temp.duration = 0;
                        temp.Amount = 0;
                        temp.isActive = false;
                        StatusList[j] = temp;
                        break;
                    }
                }
            }
            return erased;
        }
        return null;
    }
    /// <summary>
    /// Same selection and ending as StealBuff, returning only how many entries ended, or 0 when
    /// StatusList is empty.
    /// </summary>
    public int buffChange(int count, bool isBuff)
    {
        if (StatusList.Count > 0)
        {
            List<Status> tmpStatusList = new List<Status>();
            for (int i = 0; i < StatusList.Count; i++)
            {
                Status temp = StatusList[i];
                if (isBuff)
                {
                    if (IsBuff(temp.type) && temp.isActive)
                    {
                        tmpStatusList.Add(temp);
                    }
                }
                else if (isBuff == false)
                {
                    if (IsDebuff(temp.type) && temp.isActive)
                    {
                        tmpStatusList.Add(temp);
                    }
                }
            }
            Status[] erased = UtilFunctions.GetRandomIndex(tmpStatusList, count);
            for (int i = 0; i < erased.Length; i++)
            {
                for (int j = 0; j < StatusList.Count; j++)
                {
                    if (erased[i].Equals(StatusList[j]))
                    {
                        Status temp = StatusList[j];
                        temp.duration = 0;
                        temp.Amount = 0;
                        temp.isActive = false;
                        StatusList[j] = temp;
                        break;
                    }
                }
            }
            return erased.Length;
        }
        return 0;
    }

    /// <summary>
    /// Extends every active buff by inDuration and reports whether any was found.
    /// </summary>
    public bool IncDurationBuff(float inDuration)
    {
        int count = 0;
        for (int i = 0; i < StatusList.Count; i++)
        {
            Status temp = StatusList[i];
            if (IsBuff(temp.type) && temp.isActive)
            {
                temp.duration += inDuration;
                StatusList[i] = temp;
                count++;
            }
        }
        return 0 < count;
    }
    /// <summary>
    /// Debuff counterpart of IncDurationBuff.
    /// </summary>
    public bool IncDurationDebuff(float inDuration)
    {
        int count = 0;
        for (int i = 0; i < StatusList.Count; i++)
        {
            Status temp = StatusList[i];
            if (IsDebuff(temp.type) && temp.isActive)
            {
                temp.duration += inDuration;
                StatusList[i] = temp;
                count++;
            }
        }
        return 0 < count;
    }



    #region process Status
    /// <summary>
    /// Call once per tick with the elapsed time. The first pass counts down active entries: 0.5
    /// seconds left with a 0.6 delta leaves -0.1 and ends it. The second pass removes every
    /// inactive entry, including those ended by the other methods.
    /// </summary>
    public void StatusProcess(float deltaTime)
    {
        for (int i = 0; i < StatusList.Count; i++ )
        {
            Status temp = StatusList[i];
            if (temp.isActive)
            {
                temp.duration -= deltaTime;
                temp.isActive = 0 < temp.duration;
                StatusList[i] = temp;
            }
        }
        for (int i = 0; i < StatusList.Count; i++)
        {
            Status temp = StatusList[i];
            if (!temp.isActive)
            {
                if (StatusCount.ContainsKey(temp.type))
                {
                    // Keeps StatusCount in step with StatusList, dropping the key at 0 so the
                    // indexer and IsActive see the type as gone.
                    int count = StatusCount[temp.type];
                    count--;
                    if (count <= 0)
                    {
                        StatusCount.Remove(temp.type);
                    }
                    else
                    {
                        StatusCount[temp.type] = count;
                    }
                }

                // OnStatusEnd reads StatusList[idx], so it must run before RemoveAt.
                OnStatusEnd(i);
                StatusList.RemoveAt(i);
                // Restarts the scan at index 0 after each removal, since later entries shift down
                // one place.
                i = -1;
            }    
        }
    }
    #endregion

}
