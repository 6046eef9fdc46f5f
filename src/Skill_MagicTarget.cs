/*
 * Runs the random spell skill with its target side chosen per object through skillTarget.
 */
using UnityEngine;

public class Skill_MagicTarget : Skill_MagicRandom
{
    public TargetType skillTarget;

    public override TargetType Target
    {
        get { return skillTarget; }
    }
}
