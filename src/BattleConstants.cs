using UnityEngine;

public class BattleConstants{
	// 황금고양이
	public const float GOLDENCAT_PLAYTIME = 90.0f;
	// 길드레이드
	public const float GUILDRAID_PLAYTIME = 600.0f;
	// 일반전투
	public const float BATTLE_PLAYTIME = 180.0f;
	// 길드전
	public const float GUILDARENA_PLAYTIME = 300.0f;
	// 월드보스전
	public const float WORLDBOSS_PLAYTIME = 600.0f;

	/// <summary>
	/// Indexed [target, attacker], each as its PROPERTY_TYPE value minus one; rows follow the order
	/// of the comments. Values above 1 count as an advantage below, and values below 1 as a
	/// disadvantage.
	/// </summary>
	public static float[,] PropertyBuff = new float[,]{
		{ 1.0f, 0.8f, 1.2f, 1.0f, 1.0f }, // 불
		{ 1.2f, 1.0f, 0.8f, 1.0f, 1.0f }, // 물
		{ 0.8f, 1.2f, 1.0f, 1.0f, 1.0f }, // 나무
		{ 1.0f, 1.0f, 1.0f, 1.0f, 1.2f }, // 빛
		{ 1.0f, 1.0f, 1.0f, 1.2f, 1.0f }, // 어둠
	};
	
	public static float[,] SoulPropertyAttack = new float[,]{
		//빛 . 어둠은 소환 상대가 바뀌므로, 곡물, 불, 물, 금으로 공격 유리일때의 공식을 추가한다.
		{ 1f, 1.2f, 0.5f, 1.0f, 1.0f }, // 불
		{ 0.5f, 1f, 1.2f, 1.0f, 1.0f }, // 물
		{ 1.2f, 0.5f, 1f, 1.0f, 1.0f }, // 나무
		{ 1.0f, 1.0f, 1.0f, 1.0f, 0.5f }, // 빛
		{ 1.0f, 1.0f, 1.0f, 0.5f, 1.0f }, // 어둠
	};
	
	public static float[,] SoulPropertyTarget = new float[,]{
		//빛 . 어둠은 소환 상대가 바뀌므로, 곡물, 불, 물, 금으로 공격 유리일때의 공식을 추가한다.
		{ 1f, 0.8f, 2f, 1.0f, 1.0f }, // 불
		{ 2f, 1f, 0.8f, 1.0f, 1.0f }, // 물
		{ 0.8f, 2f, 1f, 1.0f, 1.0f }, // 나무
		{ 1.0f, 1.0f, 1.0f, 1.0f, 2.0f }, // 빛
		{ 1.0f, 1.0f, 1.0f, 2.0f, 1.0f }, // 어둠
	};
	
	/// <summary>
	/// Maps a soul battle's Act to its element. Act is clamped into 0..5 before the lookup.
	/// </summary>
	public static CSDataLibrary.PROPERTY_TYPE[] SoulActToProperty = {
		CSDataLibrary.PROPERTY_TYPE.None,
		CSDataLibrary.PROPERTY_TYPE.Fire,
		CSDataLibrary.PROPERTY_TYPE.Water,
		CSDataLibrary.PROPERTY_TYPE.Forest,
		CSDataLibrary.PROPERTY_TYPE.Light,
		CSDataLibrary.PROPERTY_TYPE.Dark
	};
	

	public static float GetDEF(int value){
		// Turns defence into a damage multiplier. Example: 5000 gives 0.667, raised to 0.85 is
		// 0.708, so 70.8 rounds to 71 percent and 0.29 is returned. 0 returns 1; 10000 and above
		// return 0.
		float dValue = (float)value;
		float resulte1 = dValue / (dValue + 10000.0f) * 2.0f; // 0~2
		float resulte2 = Mathf.Pow(resulte1,0.7f + 0.3f*(dValue/10000.0f)); 
		float resulte3 = resulte2 * 100.0f;	
		// Truncates to one decimal place before rounding to a whole percent.
		int result4int = (int)(resulte3*10);
		float result5 = result4int/10f;
		return Mathf.Clamp01(1.0f - Mathf.RoundToInt(result5)/100f);
	}
	
	public static float GetATKBuff(CSDataLibrary.PROPERTY_TYPE attacker_type, CSDataLibrary.PROPERTY_TYPE target_type, float addPropBuff, float decPropDebuff){
		
		// A side with no element returns 0, not the neutral 1.
		if(attacker_type == CSDataLibrary.PROPERTY_TYPE.None || target_type == CSDataLibrary.PROPERTY_TYPE.None){
			return 0f;
		}
		bool enableCounterType = false;
		// Light against Dark, in either direction, is the counter pair that gets special handling
		// below.
		if(attacker_type == CSDataLibrary.PROPERTY_TYPE.Light && target_type == CSDataLibrary.PROPERTY_TYPE.Dark)
			enableCounterType = true; 
		else if(attacker_type == CSDataLibrary.PROPERTY_TYPE.Dark && target_type == CSDataLibrary.PROPERTY_TYPE.Light)
			enableCounterType = true; 

		int attack_element = (int)attacker_type - 1;
		int target_element = (int)target_type - 1;
		//-1을 하는 이유는 0번째 배열이 속성타입의 후순위 요소여서 계산오차가 발생하기 때문
		//가장 앞 배열로 iEnumProperty를 하나씩 후순위로 움직이기 때문에, 1칸후 순위로 땡겨오는 작업이 필요하다.
		
		float value = 1;
		
		value = PropertyBuff[target_element, attack_element];
		
		//소울 배틀의 특별 보정치 를 따로 계산한다.
		EnterBattleInfo ebi = UtilFunctions.GetBattleInfo();
		// In soul battles the field's element overrides the table value. The target check runs
		// second, so it wins when both match.
		if(ebi.world == WORLD_TYPE.SOUL){
			CSDataLibrary.PROPERTY_TYPE soul_prop = SoulActToProperty[Mathf.Clamp(ebi.Act, 0, SoulActToProperty.Length - 1)];
			
			int soul_element = (int)soul_prop - 1;
			//-1을 하는 이유는 0번째 배열이 속성타입의 후순위 요소여서 계산오차가 발생하기 때문
			//가장 앞 배열로 iEnumProperty를 하나씩 후순위로 움직이기 때문에, 1칸후 순위로 땡겨오는 작업이 필요하다.
			
			if(soul_element == attack_element) //배틀타입과 몬스터 속성 비교
				value = SoulPropertyAttack[soul_element, target_element];
			if(soul_element == target_element) //배틀타입과 플레이어 속성 비교
				value = SoulPropertyTarget[soul_element, attack_element];
		}				
	
		bool enAdd = false;
		bool enDec = false;
		// A value above 1 gains addPropBuff and a value below 1 loses decPropDebuff. Exactly 1
		// gets neither unless it is a counter pair.
		if(value < 1.0f){
			enDec = true; // 원래 불리
		}
		else if(value > 1.0f){
			enAdd = true; // 원래 유리
		}

		// For a counter pair, any debuff forces the decrease, even when the pair is at an
		// advantage.
		if(enableCounterType == true ){
			if(decPropDebuff > 0)
				enDec = true;
		}
	
		if(enAdd){
			value += addPropBuff;
		}
		if(enDec){
			value -= decPropDebuff;
		}	
		
		if(enableCounterType == true ){
			// A counter pair with both a buff and a debuff ends at 1.2, whatever was computed
			// above.
			if(addPropBuff > 0 && decPropDebuff > 0)
				value = 1.2f;
		}
		return value;
	}
}
