/*
 * Builds one meter row per nonzero hero id in the parties by cloning a template row, and keeps the
 * rows in a dictionary keyed by id. UpdateDamageMeter sets one hero's bar to its share of the
 * total. It then sorts all rows by damage, highest first, stacks them and rescales the other bars
 * against the same total. Refresh reads damage plus damage over time from the battle report and
 * passes it to UpdateDamageMeter. DieHero flags a row and shows its disabled overlay.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UIWorldBossDamageMeter : MonoBehaviour
{
	public GameObject baseHeroMeter;
	public UIGrid grid;

	private Dictionary<long, UIDamageMeterHeroInfo> dicDamageMeter = new Dictionary<long, UIDamageMeterHeroInfo>();

	public void Init(Party[] parts, int maxIndex)
	{
		var battle = UtilFunctions.GetBattleScript();

		// The battle's set of heroes is replaced on each Init and filled with the same ids that
		// get rows.
		battle.remindHero = new HashSet<long>();

		// The template is active while it is cloned and is hidden again afterwards.
		baseHeroMeter.SetActive(true);
		for (int i = 0; i < parts.Length; i++)
		{
			for (int j = 0; j < maxIndex; j++)
			{
				long id = parts[i][j];
				if (id != 0)
				{
					battle.remindHero.Add(id);

					var obj = UtilFunctions.MakeClone(baseHeroMeter);
					var info = UserDataManager.Instance().charInfo[id];
					var data = GameDataTable.Instance().GetHeroInfo(info.vnum);

					var heroInfo = obj.GetComponent<UIDamageMeterHeroInfo>();
					heroInfo.Init(info.FACE, data.Prop, info.level, info.trans_level);

					// Dictionary.Add throws if the same id appears twice in the parties.
					dicDamageMeter.Add(id, heroInfo);
				}
			}
		}
		baseHeroMeter.SetActive(false);

		grid.repositionNow = true;
	}

	// id, total, damage
	public void UpdateDamageMeter(long _id, long _total, int _damage)
	{
		// Example: 250 damage out of a 1000 total gives a fill of 0.25.
		float amount = _damage / (float)_total;
		if (dicDamageMeter.ContainsKey(_id))
		{
			dicDamageMeter[_id].UpdateDPS(amount, _damage);
		}

		int i = 0;
		Vector3 pos = Vector3.zero;
		foreach (var kv in dicDamageMeter.OrderByDescending(entry => entry.Value.damage))
		{
			// Rows sit 54 units apart in sorted order, so the third row (i = 2) is placed at y =
			// -108.
			pos.y = -54 * i++;
			if (kv.Key != _id)
			{
				float val = (float)kv.Value.damage / _total;
				kv.Value.UpdateDieHeroDPS(val);
			}
			kv.Value.gameObject.transform.localPosition = pos;
		}

		grid.repositionNow = true;
	}

	public void DieHero(long _id)
	{
		if (dicDamageMeter.ContainsKey(_id))
		{
			dicDamageMeter[_id].bDie = true;
			dicDamageMeter[_id].disabelSprite.gameObject.SetActive(true);
		}
	}

	public void Refresh(long id, bool bFriend, long totalDamage)
	{
		var Info = BattleReportTableScript.Instance().GetBattleInfo(id, bFriend);
		if (Info != null)
		{
			// The meter value is direct damage plus damage over time.
			int _d = Info.Damage + Info.DamageDot;
			UpdateDamageMeter(id, totalDamage, _d);
		}
	}
}
