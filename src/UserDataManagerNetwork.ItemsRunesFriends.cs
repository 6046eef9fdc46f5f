/*
 * Coroutines that carry out server actions for favorite parties, equipment items, runes and game
 * friends, and keep the client caches in step with the results. Each one builds a NetworkForm
 * whose "act" field names the action, adds its parameters, yields ServerRequest and parses the
 * reply with GetResultData. A null parse goes to NetworkFail("NetworkUnknown") and stops with no
 * callback. When r is true the shared caches (heroFavorites, newItemInfo, runeInfo, charInfo,
 * friendInfos, userinfo balances) are updated from the reply. When r is false the error code e is
 * logged and, in most methods, shown in a message box. Local state changes only after the server
 * reports success, so callers must run these methods through StartCoroutine and wait for them to
 * finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class UserDataManagerNetwork : UserDataManager
{
	/// <summary>
	/// On success, removes each UID from its favorite-slot list in heroFavorites, pairing
	/// slotIndices[i] with favoriteHeroes[i]. The callback receives true on success and false on a
	/// server error; it is not called when the reply cannot be parsed.
	/// </summary>
	public override IEnumerator ReleaseFavoriteHeroes(List<int> slotIndices, List<long> favoriteHeroes, System.Action<bool> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "party/releaseFavorite");

		// UIDs are added only when both lists are non-null, non-empty and the same length;
		// otherwise the request carries just the act field.
		if (slotIndices != null && favoriteHeroes != null && slotIndices.Count > 0 && slotIndices.Count == favoriteHeroes.Count)
		{
			for (int i = 0; i < slotIndices.Count; ++i)
			{
				// Only the UID goes to the server; the slot index is used locally after success.
				long heroUID = favoriteHeroes[i];

				req.AddField("ids[]", heroUID.ToString());
			}
		}

		var res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<DefaultResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if (result.r == true)
		{
			// For example, slotIndices {0,2} with favoriteHeroes {11,22} removes 11 from
			// heroFavorites[0] and 22 from heroFavorites[2].
			for (int i = 0; i < slotIndices.Count; ++i)
			{
				int slotIndex = slotIndices[i];
				long heroUID = favoriteHeroes[i];

				heroFavorites[slotIndex].Remove(heroUID);
			}

			response(true);
		}
		else
		{
			response(false);

			Debug.LogError(result.e);

			// If the error code exists as a localization key, the box shows its translation;
			// otherwise noLocalization makes the box show the raw code. Every later error box
			// built this way follows the same rule.
			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}

	/// <summary>
	/// The server numbers favorite slots from 1, so slotIndex 0 is sent as favoriteNum 1.
	/// </summary>
	public override IEnumerator UnlockFavoriteSlot(int slotIndex, System.Action<bool> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "party/openFavoritePartySlot");

		req.AddField("favoriteNum", slotIndex + 1);

		var res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<DefaultResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if (result.r == true)
		{
			// The reply carries the new cash balance, which overwrites the local one.
			userinfo.cash = result.cash;

			// The new empty favorites list is appended at the end of heroFavorites, whatever
			// slotIndex was passed.
			heroFavorites.Add(new List<long>());

			response(true);
		}
		else
		{
			response(false);

			Debug.LogError(result.e);

			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}

	/// <summary>
	/// Reloads the whole item inventory into newItemInfo and carries the bNewItem flags over from
	/// the previous contents.
	/// </summary>
	public override IEnumerator GetItems()
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getItemInfo");

		var res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		// Records which cached items are flagged new, because the dictionary is replaced wholesale
		// below and the fresh entries would otherwise lose those flags.
		HashSet<long> oldNewItem = new HashSet<long>();
		foreach (var v in newItemInfo)
		{
			if (v.Value.bNewItem)
			{
				oldNewItem.Add(v.Key);
			}
		}

		// After a failed refresh newItemInfo keeps its previous contents.
		var prevItemInfo = newItemInfo;
		// newItemInfo stays null until one of the branches below runs, and both failure branches
		// restore prevItemInfo.
		newItemInfo = null;

		var result = GetResultData<ItemInfoResult>(res);
		if (result == null)
		{
			newItemInfo = prevItemInfo;
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r)
		{
			if(result.itemInfo != null)
			{
				// Keys arrive as strings and are parsed to long; long.Parse throws on a key that
				// is not numeric.
				newItemInfo = result.itemInfo.ToDictionary(e => long.Parse(e.Key), e => e.Value);
			}
			else
			{
				// A successful reply with no item map leaves an empty dictionary rather than null.
				newItemInfo = new Dictionary<long, NewItemInformation>();
			}

			foreach (var v in newItemInfo)
			{
				// If items 5 and 9 were flagged new before and the reply holds items 5 and 12,
				// item 5 is flagged again, item 9 is gone, and item 12 keeps whatever flag the
				// server data gave it.
				if (oldNewItem.Contains(v.Key))
				{
					v.Value.bNewItem = true;
				}
			}
		}
		else
		{
			newItemInfo = prevItemInfo;
			Debug.LogError(result.e);
		}
	}

	/// <summary>
	/// Sells the listed items. On success, removes each one from newItemInfo and takes the gold
	/// balance from the reply. Server errors are only logged.
	/// </summary>
	public override IEnumerator SellItem(List<long> ids)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "sellItem");			
		foreach (var id in ids)
		{
			req.AddField("ids[]", id.ToString());
		}

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<ItemSellResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			foreach (var id in ids)
			{
				newItemInfo.Remove(id);
			}
			userinfo.gold = result.gold;
		}
		else
		{
			Debug.LogError (result.e);
		}
	}
	/// <summary>
	/// Equips itemID into slot slotIdx of hero heroID and updates the cache on success. Both IDs
	/// must already be keys in charInfo and newItemInfo, or the indexers below throw.
	/// </summary>
	public override IEnumerator EquipItemTo(long heroID, long itemID, int slotIdx)
	{
		NetworkForm req	= new NetworkForm ();
		req.AddField("act", "equipItem");			
		req.AddField("itemId", itemID.ToString());
		req.AddField("characterId", heroID.ToString());
		req.AddField("characterItemSlot", slotIdx);

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<DefaultResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			CharacterInformation hero = charInfo[heroID];
			long prevEquipped = 0;
			// A slotIdx outside 0 to 5 changes no slot field and leaves prevEquipped at 0.
			switch (slotIdx)
			{
				case 0:
					prevEquipped = hero.itemSlot0;
					hero.itemSlot0 = itemID;
					break;
				case 1:
					prevEquipped = hero.itemSlot1;
					hero.itemSlot1 = itemID;
					break;
				case 2:
					prevEquipped = hero.itemSlot2;
					hero.itemSlot2 = itemID;
					break;
				case 3:
					prevEquipped = hero.itemSlot3;
					hero.itemSlot3 = itemID;
					break;
				case 4:
					prevEquipped = hero.itemSlot4;
					hero.itemSlot4 = itemID;
					break;
				case 5:
					prevEquipped = hero.itemSlot5;
					hero.itemSlot5 = itemID;
					break;
			}

			// A value of 0 means the slot was empty.
			if(prevEquipped != 0)
			{
				newItemInfo.Remove(prevEquipped);
			}

			// Records the owner on the item so that UnequipItem can later find the hero.
			newItemInfo[itemID].equip_char_id = heroID;

			bTutorialEnd = true;
		}
		else
		{
			Debug.LogError (result.e);
		}
	}

	/// <summary>
	/// Finds the owning hero through the item's cached equip_char_id and clears the slot that
	/// item.SLOT_IDX names. The item must still be in newItemInfo with that owner when the reply
	/// arrives.
	/// </summary>
	public override IEnumerator UnequipItem(long itemID)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "unEquipItem");			
		req.AddField("itemId", itemID.ToString());

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<UnequipResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			NewItemInformation item = newItemInfo[itemID];
			CharacterInformation hero = charInfo[item.equip_char_id];
			switch (item.SLOT_IDX)
			{
				case 0:
					hero.itemSlot0 = 0;
					break;
				case 1:
					hero.itemSlot1 = 0;
					break;
				case 2:
					hero.itemSlot2 = 0;
					break;
				case 3:
					hero.itemSlot3 = 0;
					break;
				case 4:
					hero.itemSlot4 = 0;
					break;
				case 5:
					hero.itemSlot5 = 0;
					break;
			}
			item.equip_char_id = 0;
			// The unequip reply carries a gold balance, which overwrites the local one.
			userinfo.gold = result.gold;
		}
		else
		{
			Debug.LogError (result.e);
		}
	}

	/// <summary>
	/// Fuses the materials into target. On success, the server's updated item replaces the cached
	/// entry and gold is overwritten.
	/// </summary>
	public override IEnumerator FusionItem(long target, long[] materials)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "fusionItem");			
		req.AddField("targetItem", target.ToString());
		if(materials != null && materials.Length > 0)
		{
			foreach(var material in materials)
			{
				req.AddField("materials[]", material.ToString());
			}
		}

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<FusionItemResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			if(result.updateItem != null)
			{
				newItemInfo[result.updateItem.id] = result.updateItem;
				// Materials are removed only when the reply includes updateItem.
				foreach(var material in materials)
				{
					newItemInfo.Remove(material);
				}
			}

			userinfo.gold = result.gold;
		}
		else
		{
			// ERR_ALREADY_MAX_LEVEL shows a fixed localized message and returns without logging.
			// Any other code is only logged.
			switch(result.e)
			{
				case "ERR_ALREADY_MAX_LEVEL":
					yield return MessageBox.ShowOk("Text_AlreadyMaxLevel", _ => { }, "Text_OK", 10000);
					yield break;
			}

			Debug.LogError (result.e);
		}
	}

	/// <summary>
	/// Sends the lock state as 1 or 0 and mirrors it into the cached item on success. target must
	/// be a key in newItemInfo.
	/// </summary>
	public override IEnumerator LockItem(long target, bool is_lock)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "lockItem");			
		req.AddField("target", target.ToString());
		req.AddField("lock", is_lock ? 1 : 0);

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<DefaultResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r)
		{
			newItemInfo[target].is_lock = is_lock;
		}
		else
		{
			Debug.LogError (result.e);
		}
	}

	/// <summary>
	/// Re-rolls the options of an item. Each locked option is sent under opt_lock[] as its 1-based
	/// slot number.
	/// </summary>
	public override IEnumerator ChangeItemOption(long target, bool lockSlot1, bool lockSlot2, bool lockSlot3, bool lockSlot4)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "item/resetOption");			
		req.AddField("itemId", target.ToString());
		bool noLock	= true;
		if(lockSlot1)
		{
			req.AddField("opt_lock[]", 1);
			noLock	= false;
		}
		if(lockSlot2)
		{
			req.AddField("opt_lock[]", 2);
			noLock	= false;
		}
		if(lockSlot3)
		{
			req.AddField("opt_lock[]", 3);
			noLock	= false;
		}
		if(lockSlot4)
		{
			req.AddField("opt_lock[]", 4);
			noLock	= false;
		}
		// With nothing locked, a single 0 is sent so that opt_lock[] always has at least one
		// value. For example, locking slots 2 and 4 sends 2 then 4, and locking none sends 0.
		if(noLock)
		{
			req.AddField("opt_lock[]", 0);
		}

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<ItemOptionChangeResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r)
		{
			if (result.updateItem != null) 
			{
				// The whole cached entry is replaced by the server copy, so client-side fields
				// such as bNewItem take the server's values.
				newItemInfo [result.updateItem.id] = result.updateItem;
			}
		}
		else
		{
			Debug.LogError (result.e);

			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}

	/// <summary>
	/// Refreshes runeInfo in the same way GetItems refreshes items, except that runeInfo is never
	/// cleared during the request. On failure runeInfo is left as it was and an error box is shown.
	/// </summary>
	public override IEnumerator GetRunes ()
	{
		NetworkForm req = new NetworkForm ();
		req.AddField ("act", "rune/getInfo");

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		// Saves the new-rune flags before runeInfo is replaced below.
		HashSet<long> oldRuneItem = new HashSet<long>();
		foreach(var v in runeInfo)
		{
			if(v.Value.bNewItem)
			{
				oldRuneItem.Add(v.Key);
			}
		}

		var result = GetResultData<RuneInfoResult>(res);
		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r)
		{
			if(result.RuneInfo != null)
			{
				// Rune keys arrive as strings and are parsed to long, as item keys are.
				runeInfo = result.RuneInfo.ToDictionary (e => long.Parse (e.Key), e => e.Value);
			}
			else
			{
				runeInfo = new Dictionary<long, RuneInformation>();
			}

			foreach(var v in runeInfo)
			{
				if(oldRuneItem.Contains(v.Key))
				{
					v.Value.bNewItem	= true;
				}
			}
		} 
		else
		{
			Debug.LogError (result.e);

			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}

	/// <summary>
	/// Sells the listed runes. On success, removes each one from runeInfo and overwrites gold.
	/// </summary>
	public override IEnumerator SellRune(List<long> ids)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "rune/sell");			
		foreach (var id in ids) 
		{
			req.AddField("ids[]", id.ToString());
		}

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<RuneSellResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			foreach (var id in ids)
			{
				runeInfo.Remove(id);
			}
			userinfo.gold = result.gold;
		}
		else
		{
			Debug.LogError (result.e);

			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}

	/// <summary>
	/// Only characterId is sent. On success the hero record returned by the server replaces the
	/// cached one, and onResponse is called with true only on that path.
	/// </summary>
	public override IEnumerator OpenRuneSlot(long heroID, int slotIdx, System.Action<bool> onResponse)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "rune/openHeroRuneSlot");
		req.AddField("characterId", heroID.ToString());

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<OpenRuneSlotResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			charInfo[heroID] = result.hero;

			onResponse(true);
		}
		else
		{
			Debug.LogError (result.e);

			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}

	/// <summary>
	/// Puts runeID into runeSlot0, runeSlot1 or runeSlot2 of hero heroID. Both IDs must be cached,
	/// and a slotIdx above 2 changes no slot.
	/// </summary>
	public override IEnumerator EquipRuneTo(long heroID, long runeID, int slotIdx)
	{
		NetworkForm req	= new NetworkForm ();
		req.AddField("act", "rune/equip");			
		req.AddField("itemId", runeID.ToString());
		req.AddField("characterId", heroID.ToString());
		req.AddField("slot", slotIdx);

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<DefaultResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			CharacterInformation hero = charInfo[heroID];
			long prevEquipped = 0;
			switch(slotIdx)
			{
				case 0:
					prevEquipped = hero.runeSlot0;
					hero.runeSlot0 = runeID;
					break;
				case 1:
					prevEquipped = hero.runeSlot1;
					hero.runeSlot1 = runeID;
					break;
				case 2:
					prevEquipped = hero.runeSlot2;
					hero.runeSlot2 = runeID;
					break;
			}

			// A value of 0 means the rune slot was empty.
			if(prevEquipped != 0)
			{
				runeInfo.Remove(prevEquipped);
			}

			// Records the owner so that UnequipRune can find the hero.
			runeInfo[runeID].equip_char_id = heroID;
		}
		else
		{
			Debug.LogError (result.e);

			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}

	/// <summary>
	/// Finds the slot by comparing runeID against each runeSlot field in turn, so no stored slot
	/// index is needed. Only the first match is cleared.
	/// </summary>
	public override IEnumerator UnequipRune(long runeID)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "rune/unequip");			
		req.AddField("itemId", runeID.ToString());

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<UnequipRuneResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			RuneInformation rune = runeInfo[runeID];
			CharacterInformation hero	= charInfo[rune.equip_char_id];
			if(hero.runeSlot0 == runeID)
			{
				hero.runeSlot0	= 0;
			}
			else if(hero.runeSlot1 == runeID)
			{
				hero.runeSlot1	= 0;
			}
			else if(hero.runeSlot2 == runeID)
			{
				hero.runeSlot2	= 0;
			}
			rune.equip_char_id	= 0;
			// The rune unequip reply carries a soulcoin balance rather than gold.
			userinfo.soulcoin = result.soulcoin;
		}
		else
		{
			Debug.LogError (result.e);

			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}

	/// <summary>
	/// Rune fusion works like FusionItem: the returned rune replaces the target and each material
	/// is removed when updateRune is present. Here, however, every failure is logged and shown.
	/// </summary>
	public override IEnumerator EnhanceRune(long target, long[] materials)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "rune/fusion");			
		req.AddField("targetItem", target.ToString());
		if(materials != null && materials.Length > 0)
		{
			foreach(var material in materials)
			{
				req.AddField("materials[]", material.ToString());
			}
		}

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<FusionRuneResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			if(result.updateRune != null)
			{
				runeInfo[result.updateRune.id] = result.updateRune;
				foreach(var material in materials)
				{
					runeInfo.Remove(material);
				}
			}

			userinfo.gold = result.gold;
		}
		else
		{
			// ERR_ALREADY_MAX_LEVEL shows the fixed max-level text. Any other code is shown as its
			// localization or as the raw code.
			switch(result.e)
			{
				case "ERR_ALREADY_MAX_LEVEL":
					Debug.LogError(result.e);
					yield return MessageBox.ShowOk("Text_AlreadyMaxLevel", _ => { }, "Text_OK", 10000);
					yield break;
				default:
					Debug.LogError(result.e);

					var bNoLocalization = !Localization.Exists(result.e);
					yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
					yield break;
			}
		}
	}
	/// <summary>
	/// Promotion replaces target and material with a rune that has a new id. If target was
	/// equipped, the hero slot that held it is pointed at the new id. This path overwrites gold.
	/// </summary>
	public override IEnumerator RandomPromoteRune(long target, long material, System.Action<RuneInformation> onResponse)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "rune/promote");			
		req.AddField("targetItemId", target.ToString());
		req.AddField("materialItemId", material.ToString());
		req.AddField("method", "random");

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<RandomPromoteRuneResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			if(result.rune != null)
			{
				// The owner is read before the Remove calls, because it is lost once the entry is
				// gone. For example, if target 100 is worn by hero 7 in runeSlot1 and the server
				// returns rune 205, runeInfo loses 100 and the material and gains 205, and hero
				// 7's runeSlot1 becomes 205.
				long equippedCharId = runeInfo[target].equip_char_id;
				runeInfo.Remove(target);
				runeInfo.Remove(material);
				// Dictionary.Add throws if the new id is already a key.
				runeInfo.Add(result.rune.id, result.rune);
				if(equippedCharId != 0)
				{
					CharacterInformation equippedChar	= charInfo[equippedCharId];
					if(equippedChar.runeSlot0 == target)
					{
						equippedChar.runeSlot0	= result.rune.id;
					}
					else if(equippedChar.runeSlot1 == target)
					{
						equippedChar.runeSlot1	= result.rune.id;
					}
					else if(equippedChar.runeSlot2 == target)
					{
						equippedChar.runeSlot2	= result.rune.id;
					}
				}
			}
			// Gold is overwritten and onResponse is called even when result.rune is null, in which
			// case the callback receives null.
			userinfo.gold = result.gold;
			onResponse(result.rune);
		}
		else
		{
			Debug.LogError (result.e);

			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}
	/// <summary>
	/// Identical to RandomPromoteRune except that method is "fixed" and the reply overwrites
	/// soulcoin instead of gold.
	/// </summary>
	public override IEnumerator FixedPromoteRune(long target, long material, System.Action<RuneInformation> onResponse)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "rune/promote");			
		req.AddField("targetItemId", target.ToString());
		req.AddField("materialItemId", material.ToString());
		req.AddField("method", "fixed");

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<FixedPromoteRuneResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if(result.r)
		{
			if(result.rune != null)
			{
				long equippedCharId = runeInfo[target].equip_char_id;
				runeInfo.Remove(target);
				runeInfo.Remove(material);
				runeInfo.Add(result.rune.id, result.rune);
				if(equippedCharId != 0)
				{
					CharacterInformation equippedChar	= charInfo[equippedCharId];
					if(equippedChar.runeSlot0 == target)
					{
						equippedChar.runeSlot0	= result.rune.id;
					}
					else if(equippedChar.runeSlot1 == target)
					{
						equippedChar.runeSlot1	= result.rune.id;
					}
					else if(equippedChar.runeSlot2 == target)
					{
						equippedChar.runeSlot2	= result.rune.id;
					}
				}
			}
			userinfo.soulcoin = result.soulcoin;
			onResponse(result.rune);
		}
		else
		{
			Debug.LogError (result.e);

			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}

	/// <summary>
	/// Sends the lock state as 1 or 0 and mirrors it into runeInfo on success. target must be
	/// cached.
	/// </summary>
	public override IEnumerator LockRune(long target, bool is_lock)
	{
		NetworkForm req = new NetworkForm ();
		req.AddField("act", "rune/lock");			
		req.AddField("target", target.ToString());
		req.AddField("lock", is_lock ? 1 : 0);

		var res = new NetworkResponse ();
		yield return StartCoroutine (ServerRequest (req, res));

		var result = GetResultData<DefaultResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r)
		{
			runeInfo[target].is_lock = is_lock;
		}
		else
		{
			Debug.LogError (result.e);

			var bNoLocalization = !Localization.Exists(result.e);
			yield return MessageBox.ShowOk(result.e, _ => { }, null, 100000, noLocalization:bNoLocalization);
		}
	}

	/// <summary>
	/// The callback receives the filtered list on success and null on a server error. It is not
	/// called when the reply cannot be parsed.
	/// </summary>
	public override IEnumerator GetRecommendFriendList(System.Action<List<FriendInformation>> responseSuccess)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "requestRecommendedFriend");

		var res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<RecommendFriendResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if (result.r == true)
		{
			// Drops the player's own entry, any entry whose leader has vnum, star_rate or level
			// equal to 0, and anyone already in friendInfos. friendInfos must be non-null here.
			result.recommendedFriendList.RemoveAll(e=>e.nfguid == userinfo.nfguid || e.leaderInfo.vnum == 0 || e.leaderInfo.star_rate == 0 || e.leaderInfo.level == 0 || friendInfos.ContainsKey(e.nfguid));
			responseSuccess(result.recommendedFriendList);
		}
		else
		{
			Debug.LogError(result.e);
			responseSuccess(null);
		}
	}

	/// <summary>
	/// Rebuilds friendInfos from the server's current friend list. The list is cleared in place, so
	/// anything holding the same dictionary sees the new contents. Server errors leave the old list
	/// untouched.
	/// </summary>
	public override IEnumerator GetGameFriendList()
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "requestCurrentFriend");

		var res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<CurrentFriendResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if (result.r == true)
		{
			if(friendInfos == null)
			{
				friendInfos = new Dictionary<long, FriendInformation>();
			}
			friendInfos.Clear();

			if(result.friendList != null)
			{
				foreach (var friend in result.friendList)
				{
					// Dictionary.Add throws if the reply repeats an nfguid. Each leader is tagged
					// with its friend's nfguid as owner.
					friendInfos.Add(friend.nfguid, friend);
					friendInfos[friend.nfguid].leaderInfo.owner = friend.nfguid;
				}
			}
		}
		else
		{
			Debug.LogError(result.e);
		}
	}

	/// <summary>
	/// Sends a friend request. The callback receives result.r only after any error box has closed.
	/// </summary>
	public override IEnumerator RequestAddFriend(long targetNID, System.Action<bool> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "addgamefriend");
		req.AddField("target_nid", targetNID.ToString());

		var res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<AddFriendResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r == true)
		{
			Debug.Log(result.status);
		}
		else
		{
			Debug.LogError(result.e);

			// Waits for the player to dismiss the box before reporting failure.
			yield return MessageBox.ShowOk(result.e, e => { }, "Text_OK", resourcePriority:15000);
		}

		response(result.r);
	}

	/// <summary>
	/// Sends the same request as RequestAddFriend, but the error box is not awaited and uses
	/// priority 150010, so response runs immediately.
	/// </summary>
	public virtual IEnumerator RequestAddFriendForChat(long targetNID, System.Action<bool> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "addgamefriend");
		req.AddField("target_nid", targetNID.ToString());

		var res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<AddFriendResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r == true)
		{
			Debug.Log(result.status);
		}
		else
		{
			Debug.LogError(result.e);

			MessageBox.ShowOk(result.e, _=>{}, "Text_OK", resourcePriority:150010);
		}

		response(result.r);
	}

	/// <summary>
	/// Fetches pending friend requests. The callback runs only on success.
	/// </summary>
	public override IEnumerator GetAddAwaitingList(System.Action<List<FriendInformation>> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "requestAwaitingAnswerFriend");

		var res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<FriendListResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		if (result.r == true)
		{
			foreach (var item in result.friendList)
			{
				// Replaces each leaderInfo with a new object that copies only level, star_rate,
				// vnum, cnum and bHideCostume; every other field takes its default.
				item.leaderInfo = new CharacterInformationFriend
				{
					level        = item.leaderInfo.level,
					star_rate   = item.leaderInfo.star_rate,
					vnum        = item.leaderInfo.vnum,
					cnum        = item.leaderInfo.cnum,
					bHideCostume = item.leaderInfo.bHideCostume,
				};
			}

			response(result.friendList);
		}
		else
		{
			Debug.LogError(result.e);
		}
	}

	/// <summary>
	/// The callback receives the list on success and null on a server error.
	/// </summary>
	public override IEnumerator GetRequestAddFriendList(System.Action<List<FriendInformation>> response)
	{
		NetworkForm req = new NetworkForm();
		req.AddField("act", "getRequestAddFriendList");

		var res = new NetworkResponse();
		yield return StartCoroutine(ServerRequest(req, res));

		var result = GetResultData<FriendListResult>(res);

		if (result == null)
		{
			yield return StartCoroutine(NetworkFail("NetworkUnknown"));
			yield break;
		}
		else if (result.r == true)
		{
			foreach (var item in result.friendList)
			{
				// This copy keeps only vnum, cnum and bHideCostume, so level and star_rate are
				// reset to their defaults.
				item.leaderInfo = new CharacterInformationFriend
				{
					vnum        = item.leaderInfo.vnum,
					cnum        = item.leaderInfo.cnum,
					bHideCostume = item.leaderInfo.bHideCostume,
				};
			}

			response(result.friendList);
		}
		else
		{
			Debug.LogError(result.e);

			response(null);
		}
	}
}
