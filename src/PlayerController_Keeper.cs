/*
 * Keeps a character in place: it can't be attacked, can't move, ignores pushes, and SelectTarget
 * only records the target and cancels any reserved move. LateUpdate runs after animation and,
 * outside skills, eases the body back toward a -180° yaw while turning the neck toward the current
 * target.
 */
using UnityEngine;

public class PlayerController_Keeper : PlayerController
{
	/// <summary>
	/// Seconds since the last skill ended; once clamped to 0..1, it drives the easing.
	/// </summary>
	private float	lastUpdate = 0.0f;
	/// <summary>
	/// When false, the body is snapped to -180° yaw while a skill plays.
	/// </summary>
	public bool		enableRotation = true;

	public override bool CanBeAttack(GameObject Target)
	{
		return false;
	}

	override protected bool CanMove()
	{
		return false;
	}

	public override void SetPushPower(Vector3 pushPower, bool bLimit, eForceDirection _force)
	{
	
	}

	public override void SelectTarget(GameObject Target, bool bRetainDirection)
	{
		selectedTarget = Target;
		bReservedMove = false;
		ReservedMoveTarget = null;
	}

	protected void LateUpdate()
	{
		/********
  		 목 위치를 가져와서 대상 쪽으로 돌린다.
		 *******/
		GameObject	neck		= UtilFunctions.FindChild (gameObject, "Bip001 Neck1");
		// The target is chosen in this order: the AI_Base aggro target, this character's own
		// AggroTarget, attackTarget, then selectedTarget.
		AI_Base		ai_base		= GetComponent<AI_Base>();
		GameObject	handling	= this.AggroTarget;
		if (ai_base && ai_base.AggroTarget) {
			handling = ai_base.AggroTarget;
		}
		if (handling == null) {
			handling = this.attackTarget;
		}
		if (handling == null) {
			handling = selectedTarget;
		}

		if (!IsPlayingSkill) {
			lastUpdate += Time.deltaTime;
			float incr = UtilFunctions.SinFactor(Mathf.Clamp01(lastUpdate));
			transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.Euler (0.0f, -180.0f, 0.0f), incr);
			if (neck != null && handling != null) {
				Vector3 dir = (neck.transform.position - handling.transform.position).normalized;
				// The neck turns by -dir.x × 90°, so a target fully to one side gives about 90° of
				// yaw.
				Quaternion rot = Quaternion.Euler (0.0f, -dir.x * 90.0f, 0.0f) * neck.transform.localRotation;
				neck.transform.localRotation = Quaternion.Slerp(neck.transform.localRotation, rot, incr);
			}
		}
		else {
			if (!enableRotation) {
				transform.rotation = Quaternion.Euler (0.0f, -180.0f, 0.0f);
			}
			// Reset so the easing starts over once the skill ends.
			lastUpdate = 0.0f;
		}
	}

	protected override void Initialize()
	{
		base.Initialize();
		_move_radius = 5.0f;
		// Set after base.Initialize so the base values are overwritten.
		bAbleMove = false;
	}
}
