/*
 * Base for value adjusters. Each virtual hook takes a PlayerController and a value and returns the
 * value to use. This class returns every input unchanged, so a subclass overrides only the hooks
 * it needs and the rest pass values through.
 */
using UnityEngine;

public class Modifier
{
	public virtual float	AnimSpeed( PlayerController PC, float inAnimSpeed )
	{
		return inAnimSpeed;
	}
	public virtual float	ActiveTime( PlayerController PC, float inActiveTime )
	{
		return inActiveTime;
	}
	/// <summary>
	/// HitInfo is a struct, so an override receives a copy, and its changes take effect only
	/// through the returned value.
	/// </summary>
	public virtual HitInfo	OnHit( PlayerController PC, HitInfo inHitInfo )
	{
		return inHitInfo;
	}
	public virtual HitInfo	Attack( PlayerController PC, HitInfo inHitInfo )
	{
		return inHitInfo;
	}

	public virtual float	RunSpeed( PlayerController PC, float inRunSpeed )
	{
		return inRunSpeed;
	}
	public virtual float	BackSpeed( PlayerController PC, float inBackSpeed )
	{
		return inBackSpeed;
	}
	public virtual float	AttackSpeed( PlayerController PC, float inAttackSpeed )
	{
		return inAttackSpeed;
	}
	/// <summary>
	/// These hooks work on int values, so an override that scales them returns no fractional part
	/// to the caller.
	/// </summary>
	public virtual int	    HealAmount( PlayerController PC, int inHeal )
	{
		return inHeal;
	}
	public virtual float	SpAmount( PlayerController PC, float inSP )
	{
		return inSP;
	}

	public virtual int	    DefAmount( PlayerController PC, int inDEF )
	{
		return inDEF;
	}

	public virtual int	    DotHeal( PlayerController PC, int inDotHeal )
	{
		return inDotHeal;
	}
	public virtual int	    AttackPoint( PlayerController PC, int inAttackPoint )
	{
		return inAttackPoint;
	}

	public virtual int	    CriticalPoint( PlayerController PC, int inCritical )
	{
		return inCritical;
	}
	public virtual float	CriticalRate( PlayerController PC, float inCriticalRate )
	{
		return inCriticalRate;
	}
	public virtual float	PhysResist( PlayerController PC, float inResist )
	{
		return inResist;
	}
	public virtual float	HitRate( PlayerController PC, float inHitRate )
	{
		return inHitRate;
	}
	public virtual float	RecoveryRate( PlayerController PC, float inRecovery )
	{
		return inRecovery;
	}
	public virtual int	    Damage( PlayerController PC, int inDamage )
	{
		return inDamage;
	}
}
