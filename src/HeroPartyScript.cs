using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Party page of the hero inventory: picking heroes puts them into or takes them out of the shown
/// party. Edited parties are kept in savedParties, keyed "TYPE_no", and the inventory sends them
/// to the server when the page closes.
/// </summary>
public class HeroPartyScript : MonoBehaviour
{
	public HeroSlot[] partySlots;
	public WorldInventoryScript invScript;

	public Dictionary<string, Party> savedParties = new Dictionary<string, Party>();

	protected PARTY_TYPE partyType;
	protected int partyNo;
	protected Party currentParty;

	public void Initialize(PARTY_TYPE type, int no)
	{
		partyType = type;
		partyNo = no;
		// A new dictionary, since a save started when the page last closed may still be reading
		// the old one.
		savedParties = new Dictionary<string, Party>();

		Party party = UserDataManager.Instance().GetParty(type, no);
		currentParty = (party != null) ? new Party(party) : new Party();

		RefreshSlots();
		if (invScript != null)
			invScript.UpdateSelectedPartyInventory();
	}

	/// <summary>
	/// A hero already in the party leaves it; any other hero takes the first empty place.
	/// </summary>
	public void OnHero(CharacterInformation hero)
	{
		int slot = currentParty.GetPartySlot(hero.id);
		if (slot > 0)
		{
			currentParty[slot - 1] = 0;
		}
		else
		{
			int empty = currentParty.GetPartySlot(0);
			if (empty == 0)
				return;
			currentParty[empty - 1] = hero.id;
		}
		currentParty.RefreshLeader();

		savedParties[partyType.ToString() + "_" + partyNo.ToString()] = new Party(currentParty);

		RefreshSlots();
		if (invScript != null)
			invScript.UpdateSelectedPartyInventory();
	}

	public Party GetCurrentParty()
	{
		return currentParty;
	}

	public HeroSlot[] GetCurrentSlots()
	{
		return partySlots;
	}

	protected void RefreshSlots()
	{
		Dictionary<long, CharacterInformation> heroes = UserDataManager.Instance().charInfo;
		for (int i = 0; i < partySlots.Length; ++i)
		{
			CharacterInformation info = null;
			heroes.TryGetValue(currentParty[i], out info);
			partySlots[i].Initialize(info);
		}
	}
}
