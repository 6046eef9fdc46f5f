/*
 * Describes one mileage reward entry: an id, a reward grade, six reward slots that each have a
 * type and two string values, and a PerValue weight. DATATYPE lists column kinds that nothing
 * shown here reads.
 */
using CSDataLibrary;
using UnityEngine;

public class MileageData
{
	public enum DATATYPE
	{
		ID,
		GRADE,
		TYPE,
		VALUE0,
		VALUE1,
		PERVALUE,
	}
	
	public enum REWARD_GRADE
	{
		NONE,
		RARE,
		HERO,
		LEGEND,
		/// <summary>
		/// NULL and MAX are aliases of NONE, so all three are the value 0 and compare equal.
		/// </summary>
		NULL = NONE,
		MAX = NONE,
	}

	public int id;
	public REWARD_GRADE Grade;
	public REWARD_TYPE reward_0_type;// 보상 0 타입
	public string reward_0_value_0;	// 보상 0 값
	public string reward_0_value_1;	// 보상 0 값
	public REWARD_TYPE reward_1_type;// 보상 1 타입
	public string reward_1_value_0;	// 보상 1 값
	public string reward_1_value_1;	// 보상 1 값
	public REWARD_TYPE reward_2_type;// 보상 2 타입
	public string reward_2_value_0;	// 보상 2 값
	public string reward_2_value_1;	// 보상 2 값

	public REWARD_TYPE reward_3_type; 
	public string reward_3_value_0;
	public string reward_3_value_1;
	
	public REWARD_TYPE reward_4_type;
	public string reward_4_value_0;
	public string reward_4_value_1;

	public REWARD_TYPE reward_5_type;
	public string reward_5_value_0;
	public string reward_5_value_1;

	public int PerValue;
}
