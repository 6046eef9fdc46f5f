/*
 * Condition met when recorded monsters' remaining HP falls to a percentage, given by value, of
 * their maximum HP; monsters are collected the same way as in WaveDieChecker.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaveHPChecker : WaveConditionChecker {
	public override WaveConditionChecker.CHECKER_TYPE checkType
	{
		get
		{
			return WaveConditionChecker.CHECKER_TYPE.HP;
		}
	}

	public override void InMonster(int waveNo, PlayerController monster) {
		// Monsters of related waves are kept when there are no arguments or their PLACE_INDEX is
		// listed.
		if(relatedWaveNo.Contains(waveNo)){
			// placeIndex Check
			bool ignore = false;
			if(args.Count == 0 ){
				ignore = true;
			}
			else if(args.Contains(monster.characterInfo.PLACE_INDEX)){
				ignore = true;
			}
			
			if(!ignore){
				return;
			}
			
			List<PlayerController> withWaveNos = null;
			if(check_monsters.ContainsKey(waveNo)){
				withWaveNos = check_monsters[waveNo];
			}else{
				withWaveNos = new List<PlayerController>(10);
				check_monsters.Add(waveNo,withWaveNos);
			}
			
			withWaveNos.Add(monster);	
		}
		// Starts once each related wave has a recorded monster and none exceeds its needed count.
		if(relatedWaveNo.Count == check_monsters.Count){
			bStart = true;
			foreach(var withWaveNosKeyValue in check_monsters){
				if(((check_needMobAmounts.ContainsKey(withWaveNosKeyValue.Key)) && (check_needMobAmounts[withWaveNosKeyValue.Key] < withWaveNosKeyValue.Value.Count))){
					bStart = false;
				}
			}
		}
	}
	
	public override bool Check() {
		if(!bStart) return false;

		if(relation_type == WaveConditionChecker.RELATION_TYPE.AND){
			int target_hpmax = 0;
			int target_hp = 0;
			foreach(var withWaveNosKeyValue in check_monsters){
				foreach(var monster in withWaveNosKeyValue.Value){
					target_hpmax += monster.characterInfo.HPMaximum;
					target_hp += monster.characterInfo.HP;
				}
			}
			// AND totals HP across all waves; the threshold is truncated to int, so a maximum of
			// 1500 and value 30 give 450, and a combined HP of 450 meets it.
			if(target_hp <= (int)((float)target_hpmax * (value/100f))){
				return true;
			}
		}else if(relation_type == WaveConditionChecker.RELATION_TYPE.OR){
			// OR applies the same test per wave and is met as soon as any one wave passes.
			foreach(var withWaveNosKeyValue in check_monsters){
				int target_hpmax = 0;
				int target_hp = 0;

				foreach(var monster in withWaveNosKeyValue.Value){
					target_hpmax += monster.characterInfo.HPMaximum;
					target_hp += monster.characterInfo.HP;
				}
				if(target_hp <= (int)((float)target_hpmax * (value/100f))){
					return true;
				}
			}
		}

		return false;
	}
}
