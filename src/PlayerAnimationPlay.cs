/*
 * Turns comma-separated string commands into actions on objects picked by index from targetList:
 * Animator speed, Animator bool parameters, playing a state, broadcasting a message, or swapping
 * two objects' active state. The first part of each string is the index. GetAnimator resolves that
 * index to the first Animator on the object or its children. It returns null when the list, index
 * or slot is missing, and the caller then does nothing.
 */
using UnityEngine;

public class PlayerAnimationPlay : MonoBehaviour {

	public GameObject[] targetList;
	
	Animator GetAnimator(string idxString)
	{
		if(targetList == null) return null;
		
		int idx = int.Parse(idxString);
		
		if(idx >= targetList.Length || idx < 0 || targetList[idx] == null)
			return null;
		
		return targetList[idx].GetComponentInChildren<Animator>();
	}	
	
	public void SetAnimatorSpeed(string objIdx_stateName)
	{
		string [] parts = objIdx_stateName.Split(',');
		
		Animator target = GetAnimator(parts[0]);
		if(target != null)
		{
			float speed = float.Parse( parts[1] );
			target.speed = speed;
		}
	}
	
	public void SetAnimatorParamsBool(string objIdx_paramName_bool)
	{
		string [] parts = objIdx_paramName_bool.Split(',');
		
		Animator target = GetAnimator(parts[0]);
		
		if(target == null) return;
		
		// The match ignores case, so "True" or "TRUE" sets true, and any other text, e.g. "1",
		// sets false.
		if( parts[2].ToUpper() == "TRUE")
			target.SetBool(parts[1], true);
		else
			target.SetBool(parts[1], false);
	}	
	
	public void SetState(string objIdx_stateName)
	{
		string [] parts = objIdx_stateName.Split(',');
		
		Animator target = GetAnimator(parts[0]);
		if(target != null)
			target.Play(parts[1]);
		
	}
	
	public void OnSendEvent(string objIdx_stateName)
	{
		string [] parts = objIdx_stateName.Split(',');
		int idx = int.Parse(parts[0]);
		
		if(targetList == null || idx >= targetList.Length || idx < 0 || targetList[idx] == null)
			return;
		
		GameObject target = targetList[idx];
		
		if(target != null)
		{
			target.BroadcastMessage(parts[1], SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void OnSendTransSwap()
	{
		if(targetList.Length != 2)
			return;
		
		if(targetList[1] == null || targetList[0] == null) return;
		
		targetList[1].SetActive(false);
		targetList[0].SetActive(true);
	}
}
