/*
 * Activates the panel, fills its HeroSlot from the character, shows details for that slot's UID
 * and resets position.
 */
using UnityEngine;

public class HeroInfoScript : BaseInfoScript
{
	public void Open(CharacterInformation info)
	{
		gameObject.SetActive(true);
		
		HeroSlot slot = GetComponent<HeroSlot>();
		slot.Initialize(info);
		
		HeroInformationScript informationScript = GetComponent<HeroInformationScript>();
		informationScript.ShowInformation(slot.UID);
		
		ResetPosition();
	}
}
