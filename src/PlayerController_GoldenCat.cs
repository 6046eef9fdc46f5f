/*
 * Drives an enemy that alternates between waiting and wandering in random directions, and turns
 * damage into coin drops. Damage is pooled, and each full damagePerCoin becomes one coin and
 * forces a hit reaction. A forced hit also reports the coin total to the HUD and user data and
 * makes the next AI step a move. Coins are spawned one at a time, 0.1 s apart.
 */
using UnityEngine;
using System.Collections;

public class PlayerController_GoldenCat : PlayerController {
	public GameObject	goldencat_coin;

	/// <summary>
	/// Flipped after each AI step so that waiting and moving alternate. A forced hit sets it to
	/// false, so the next SetNextAI picks a move.
	/// </summary>
	protected bool		GoldenCat_WaitMode		= true;

	/// <summary>
	/// Damage left over below one coin's worth, carried into the next hit.
	/// </summary>
	protected int		currentDamage		= 0;

	public float		GoldenCat_WaitTime		= 3.0f;
	public float		GoldenCat_MoveUnits		= 3.0f;
	public int			damagePerCoin			= 100;

	protected class CAINextLink
	{
		public CAINextLink			next_link;
	}


	protected override bool HitMotionFilter(HitInfo info)
	{
		// Only critical, stun or forced-motion hits pass this filter.
		bool	bAttack		=  (info.bCritical || info.bStun || info.bForceDamageMotion);
		return bAttack;
	}

	protected virtual Vector3 FindNextDestTarget()
	{
		float rand_deg = Random.Range(0.0f, 360.0f);
		Vector3 dir		= Quaternion.AngleAxis( rand_deg , Vector3.up) * Vector3.forward;
		// The target lies GoldenCat_MoveUnits from the origin, not from the current position, in a
		// random horizontal direction. It is clamped to GroundSize, so 3 units on a ground size of
		// 2 gives 2.
		Vector3 desttarget	= dir.normalized * GoldenCat_MoveUnits;

		float dist = desttarget.magnitude;

		if (dist > battleScript.GroundSize)
		{
			desttarget = desttarget.normalized * battleScript.GroundSize;
		}

		return desttarget;
	}

	protected override IEnumerator SetNextAI()
	{
		moveTarget = null;

		if( GoldenCat_WaitMode )
		{
			// In wait mode the cat idles for GoldenCat_WaitTime and then hands off to the next AI;
			// otherwise it starts a move. Each call uses the mode it found on entry and then flips
			// it.
			yield return WaitForAISeconds(GoldenCat_WaitTime);

			SetState(DoNextAI());
		}
		else
		{
			SetState(MoveTargetPos( FindNextDestTarget(), false ));
		}

		GoldenCat_WaitMode	= !GoldenCat_WaitMode;

		yield return null;
	}

	protected IEnumerator SpawnCoin(int amount)
	{
		if( goldencat_coin )
		{
			for(int i =0;i< amount; i++)
			{
				GameObject newCoin	= Instantiate(goldencat_coin) as GameObject;
				int angle			= Random.Range(0, 360);
				Vector3 spawn_dir	= Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;
				// add_spawn only supplies a direction: move_dir normalizes it again, and every
				// coin starts at LandPosition.
				Vector3 add_spawn	= spawn_dir.normalized * skinCollider.radius;

				newCoin.transform.position	= LandPosition;
				newCoin.transform.localScale	= goldencat_coin.transform.localScale;
				newCoin.transform.localRotation	= goldencat_coin.transform.localRotation;
				newCoin.tag						= "Item";

				CoinController coinController	= newCoin.GetComponent<CoinController>();
				if(coinController)
				{
					coinController.move_dir						= add_spawn.normalized;
					// Vertical speed and travel distance are each raised by a random 0 to 20
					// percent of the coin's own values, which spreads the coins apart.
					coinController.verticalUpDownward_Velocity	= coinController.verticalUpDownward_Velocity + coinController.verticalUpDownward_Velocity * Random.Range(0.0f, 0.2f);
					coinController.move_units					= coinController.move_units + coinController.move_units * Random.Range(0.0f, 0.2f);
				}

				yield return new WaitForSeconds(0.1f);
			}
		}
	}

	protected override void SetHitState(HitInfo info, bool forceHitMotion)
	{
		// Example with damagePerCoin 100: a carried 40 plus a 250 hit gives 290, which yields 2
		// coins and carries 90 over.
		currentDamage						+= info.Damage;
		int derservedCoin					 = 0;

		if(currentDamage >= damagePerCoin)
		{
			derservedCoin					 = currentDamage / damagePerCoin;
			currentDamage					 = currentDamage % damagePerCoin;
			forceHitMotion					 = true;
		}

		// Reaching zero HP also takes this path, even when no coin was earned.
		if( forceHitMotion || characterInfo.HP <= 0)
		{

			if (IsDead)
			{
				if (Marker)
				{
					Marker.SetActive(false);
				}

				if (floorCondition)
				{
					floorCondition.SetActive(false);
				}
			}

			SetState(Hit(info));

			if(characterInfo.HP <= 0)
			{
				// A killing hit drops a fixed 30 coins instead of the earned count.
				StartCoroutine(SpawnCoin(30));
			}
			else
			{
				StartCoroutine(SpawnCoin(derservedCoin));
			}

			// The collected total is the HP lost, with negative HP counted as zero; HPMaximum 1000
			// and HP -50 gives 1000.
			int coinCollected =  characterInfo.HPMaximum - Mathf.Max(0, characterInfo.HP);

			hud.SendMessage("SetGoldencatCoin", coinCollected);
			UserDataManager.Instance().SetGoldenCatCoinCurrentBattle(coinCollected);

			GoldenCat_WaitMode	= false;
		}
		else if (!info.bNoFreeze)
		{
			// Hits below a coin's worth only freeze briefly, unless bNoFreeze is set. Push-type
			// skill hits with an attacker also push the cat away from that attacker, scaled by
			// Power.
			if( info.bSkill && info.Type == (HitInfo.DamageType)HitInfo.TYPE.PUSH && info.Attacker)
			{
				Vector3 add_power = 	(transform.position - info.Attacker.transform.position).normalized * info.Power;
				SetPushPower(add_power, false, info.forceDirection);
			}

			SetFreeze(0.1f, false);
		}
	}
}
