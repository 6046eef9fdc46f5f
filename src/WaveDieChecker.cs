/*
 * Condition met when the monsters collected from the related waves have died, combining waves and
 * monsters by the AND or OR modes set in Initialize.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaveDieChecker : WaveConditionChecker {
	public override WaveConditionChecker.CHECKER_TYPE checkType
	{
		get
		{
			return WaveConditionChecker.CHECKER_TYPE.DIE;
		}
	}
	
	public override void InMonster(int waveNo, PlayerController monster) {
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

		// Starts once every related wave has at least one recorded monster and no wave holds more
		// than its needed amount.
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

		bool ret = false;
		if(relation_type == WaveConditionChecker.RELATION_TYPE.AND){
			foreach(var withWaveNosKeyValue in check_monsters){
				foreach(var monster in withWaveNosKeyValue.Value){
					if(argument_type == WaveConditionChecker.RELATION_TYPE.AND){
						if(monster.characterInfo.HP > 0) {	
							ret = true;
							break;
						}
					}else if(monster.characterInfo.HP <= 0){
						ret = false;
						break;
					}
				}
			}
			return !ret;
		}
			
		// OR relation: with argument AND it is true when some wave has all recorded monsters at HP
		// 0 or below; with argument OR, when some wave has any such monster.
		foreach(var withWaveNosKeyValue in check_monsters){
			if(argument_type == WaveConditionChecker.RELATION_TYPE.AND){
				ret = false;
			}
			else{
				ret = true;
			}
			foreach(var monster in withWaveNosKeyValue.Value)
			{
				if(argument_type == WaveConditionChecker.RELATION_TYPE.AND){
					if(monster.characterInfo.HP > 0){
						ret = true;
						break;
					}
				}else if(monster.characterInfo.HP <= 0){
					ret = false;
					break;
				}
			}
			if(!ret) return true;
		}
		return !ret;
	}
}
