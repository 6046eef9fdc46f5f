using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One material slot of a hero mix recipe. It holds the recipe's material condition (none means
/// the slot is not used) and the hero placed into it.
/// </summary>
public class HeroMixMtlSlot : MonoBehaviour
{
	public HeroSlot heroSlot;
	public GameObject injectEffectObj;

	protected CHeroMixMaterial material;
	protected CharacterInformation charInfo;
	protected CHeroMixMaterial.MATCH_INFO matchInfo;

	public bool DISABLED { get { return material == null; } }
	public bool Empty { get { return charInfo == null; } }
	public CharacterInformation CHARINFO { get { return charInfo; } }
	/// <summary>
	/// Details of the last MATCH call.
	/// </summary>
	public CHeroMixMaterial.MATCH_INFO MATCHINFO { get { return matchInfo; } }

	public void Initialize(CHeroMixMaterial material)
	{
		this.material = material;

		if (injectEffectObj != null)
			injectEffectObj.SetActive(false);

		SetMaterial(null);
	}

	public void SetMaterial(CharacterInformation info)
	{
		charInfo = info;

		if (heroSlot != null)
			heroSlot.Initialize(info);
	}

	public bool MATCH(CharacterInformation info)
	{
		if (material == null)
			return false;

		return material.MATCH(info, out matchInfo);
	}

	/// <summary>
	/// Heroes this slot offers: those meeting the condition, and for a hero-id condition also the
	/// same hero that does not meet it yet (the caller shows those disabled).
	/// </summary>
	public CharacterInformation[] GetVaildMtlSlot(CharacterInformation[] infos)
	{
		List<CharacterInformation> result = new List<CharacterInformation>();
		if (material == null)
			return result.ToArray();

		foreach (CharacterInformation info in infos)
		{
			CHeroMixMaterial.MATCH_INFO info_match;
			if (material.MATCH(info, out info_match) || info_match.bMatchBaseVnum)
			{
				result.Add(info);
			}
		}

		return result.ToArray();
	}
}
