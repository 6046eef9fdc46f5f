/*
 * Drives one animator float parameter. On the main screen, or when this object is untagged, the
 * parameter holds InsideValue. In battle it switches to InsideValue on entering BackToStart or
 * FirstGoInside, and to EndValue on leaving them.
 */
using UnityEngine;

public class GameInsideAnimParam : MonoBehaviour
{
	public string ParamName;
	public float InsideValue;
	public float EndValue = 1.0f;
	int ID_Param;
	PlayerController PC;
	Animator animator;

	void Awake()
	{
		// Hashing once in Awake avoids a string lookup on every SetFloat call.
		ID_Param = Animator.StringToHash(ParamName);
		PC = GetComponent<PlayerController>();
		animator = GetComponent<Animator>();
	}

	void Start()
	{
		if (UtilFunctions.GetBattleScript() == null || CompareTag("Untagged"))
		{
			// 메인 화면일 경우
			animator.SetFloat(ID_Param, InsideValue);
		}
	}

	void OnStateChange(string newStateName)
	{
		if (UtilFunctions.GetBattleScript() == null || CompareTag("Untagged"))
			return;		// 메인 화면일 경우

		string prevStateName = PC.PrevStateName;
		if (prevStateName == "BackToStart" || prevStateName == "FirstGoInside")
		{
			animator.SetFloat(ID_Param, EndValue);
		}
		// This check runs after the previous-state check, so a move between the two states ends on
		// InsideValue.
		if (newStateName == "BackToStart" || newStateName == "FirstGoInside")
		{
			animator.SetFloat(ID_Param, InsideValue);
		}
	}
}
