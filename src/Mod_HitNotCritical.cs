/// <summary>
/// Its hit hook returns the hit info unchanged and alters nothing.
/// </summary>
public class Mod_HitNotCritical : Modifier
{
	private PassiveScript Owner;

	public Mod_HitNotCritical(PassiveScript inOwner)
	{
		Owner = inOwner;
	}

	public override HitInfo OnHit(PlayerController PC, HitInfo inHitInfo)
	{
		return inHitInfo;
	}
}
