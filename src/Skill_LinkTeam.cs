/*
 * Links a group of teammates to one chosen centre character for a limited time. When the skill
 * fires, OnSkillAttack takes the first found target as the centre and puts one shared Mod_Link
 * modifier on every living found character. Each of them is recorded in linkInfos with its own
 * countdown and, apart from the centre, a line effect drawn from the centre. While the battle is
 * playing, Update counts those timers down, ends entries whose time ran out or whose character
 * died, and ends the whole link once the centre is gone. ClearEffects is the common teardown: it
 * stops the effects, removes the modifier and resets mod and linkTarget.
 */
using UnityEngine;
using System.Collections.Generic;

public class Skill_LinkTeam : Skill
{
    /// <summary>
    /// Chooses how damage is shared among linked characters; within this class only ExceptOwner
    /// changes behaviour, in Update.
    /// </summary>
    public enum DamageLinkType
    {
        Uniform,    // 자신을 포함한 대상 전부에게 데미지 적용
        OnlyOwner,  // 자신에게만 데미지 적용
        ExceptOwner,// 자신을 제외한 대상에게 데미지 적용
        DivisionOwner, // 입은 대미지의 일정비율만 받고 나머지는 나눔.
    }
    public DamageLinkType LinkType = DamageLinkType.Uniform;

    /// <summary>
    /// Seconds each link entry lasts; it is copied into every TargetInfo when the entry is made, so
    /// changing it later does not extend existing links.
    /// </summary>
    public float LinkDuration = 10.0f;
    public GameObject LinkEffect = null;

    /// <summary>
    /// Centre character of the current link; Update ends every entry when it becomes null or dead.
    /// </summary>
    protected PlayerController linkTarget = null;
    protected List<TargetInfo> linkInfos = new List<TargetInfo>();
    /// <summary>
    /// One modifier instance shared by every linked character, so RemoveModifier must be given this
    /// same object; ClearEffects sets it back to null.
    /// </summary>
    protected Modifier mod = null;

    /// <summary>
    /// A struct, so code that changes an entry must write the copy back into linkInfos, as Update
    /// does.
    /// </summary>
    public struct TargetInfo
    {
        public PlayerController PC;
        public GameObject Effect;
        public float Duration;
    }

    public override TargetType Target
    {
        get { return TargetType.Team; }
    }

    public List<TargetInfo> LinkedInfos
    {
        get { return linkInfos; }
    }

    /// <summary>
    /// Ends all links when this object receives OnDead, so no modifier stays on teammates.
    /// </summary>
    void OnDead()
    {
        ClearEffects();
    }

    protected override void OnSkillAttack(int impactIndex)
    {
        base.OnSkillAttack(impactIndex);

        if (inSkillAction)
        {
            // A new cast first ends the previous link, so its modifiers and line effects are not
            // left behind.
            ClearEffects();

            List<PlayerController> targets = FindTargets();
            if (0 < targets.Count)
            {
                // The first found character becomes the centre and is the only one given the
                // status and skill effects.
                target = targets[0];
                AddStatusEffects(target, false, 0);
                AddSkillEffects(target);
            }            

            // If no targets were found, target keeps its earlier value; linkTarget and mod are
            // then set, but the loop adds no entries.
            if (target)
            {
                linkTarget = target;

                List<PlayerController> list = targets;

                mod = new Mod_Link(this, target);

                for (int i = 0; i < list.Count; i++)
                {
                    PlayerController pc = list[i];
                    if (pc == null || pc.IsDead == true)
                    {
                        continue;
                    }
                    GameObject linkEffect = null;
                    // The centre gets no line effect, and its entry keeps Effect null; each other
                    // character gets a line from the centre's centerObject, or its root object, to
                    // its own centerObject or root.
                    if (LinkEffect != null && pc != target)
                    {
                        EffectController eCtrl = target.GetComponent<EffectController>();
                        GameObject center = (eCtrl != null) ? eCtrl.centerObject : (null);
                        if (center == null)
                        {
                            center = target.gameObject;
                        }
                        GameObject enemy1 = (GameObject)Object.Instantiate(LinkEffect, center.transform.position, center.transform.rotation);
                        LineEffect line1 = enemy1.GetComponent<LineEffect>();
                        if (line1)
                        {
                            EffectController pcController = pc.GetComponent<EffectController>();
                            line1.SetParent(center);
                            line1.SetTarget((pcController && pcController.centerObject) ? pcController.centerObject : pc.gameObject);
                        }
                        linkEffect = enemy1;
                    }
                    // Every living found character, the centre included, receives the same mod.
                    pc.AddModifier(mod);
                    linkInfos.Add(new TargetInfo() { PC = pc, Effect = linkEffect, Duration = LinkDuration });
                }
            }
        }
    }

    protected void ClearEffects()
    {
        for (int i = 0; i < linkInfos.Count; i++)
        {
            TargetInfo info = linkInfos[i];
            if (info.Effect)
            {
                info.Effect.SendMessage("SetDuration", 0, SendMessageOptions.DontRequireReceiver);
            }
            if (info.PC && mod != null)
            {
                info.PC.RemoveModifier(mod);
            }
        }
        linkInfos.Clear();

        mod = null;
        linkTarget = null;
    }

    protected override void Update()
    {
        base.Update();

        if (battle && battle.IsPlaying)
        {
            // Losing the centre ends the whole link at once, not entry by entry.
            if (linkTarget == null || linkTarget.IsDead == true)
            {
                if (0 < linkInfos.Count)
                {
                    ClearEffects();
                }

                return;
            }

            for (int i = 0; i < linkInfos.Count; i++)
            {
                TargetInfo info = linkInfos[i];
                // Example: with LinkDuration 10 at 60 frames per second, each entry loses about
                // 0.0167 per frame and expires after about 600 frames.
                info.Duration -= Time.deltaTime;

                // Entries that ran out of time, or whose character died or was destroyed, are
                // ended here but kept with Duration 0, so the next loop can remove them.
                if (0.0f >= info.Duration ||
                    info.PC == null ||
                    info.PC.IsDead == true)
                {
                    if (info.Effect != null)
                    {
                        info.Effect.SendMessage("SetDuration", 0, SendMessageOptions.DontRequireReceiver);
                    }

                    if (info.PC != null)
                    {
                        info.PC.RemoveModifier(mod);
                    }

                    info.Duration = 0.0f;
                }

                // Writes the changed struct copy back; without this the countdown would never
                // accumulate.
                linkInfos[i] = info;
            }

            // 죽거나, 시간이 다 된놈은 지움.
            for (int i = 0; i < linkInfos.Count; i++)
            {
                TargetInfo info = linkInfos[i];

                if (0.0f >= info.Duration)
                {
                    linkInfos.RemoveAt(i);
                    // After a removal the index is set to -1, so the scan restarts from the first
                    // entry after the loop's i++.
                    i = -1;
                    continue;
                }
            }

            // Under ExceptOwner, a link reduced to one entry is ended too: that entry's effect is
            // stopped, its modifier is removed and it is taken out of the list.
            if (LinkType == DamageLinkType.ExceptOwner &&
                1 == linkInfos.Count)
            {
                if (linkInfos[0].Effect != null)
                {
                    linkInfos[0].Effect.SendMessage("SetDuration", 0, SendMessageOptions.DontRequireReceiver);
                }
                if (linkInfos[0].PC != null)
                {
                    linkInfos[0].PC.RemoveModifier(mod);
                }
                linkInfos.RemoveAt(0);
            }
        }
    }
}
