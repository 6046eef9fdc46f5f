/*
 * Shows a reward slot in one of three states: closed at full opacity with no tween, open with its
 * scale tween played forward, or cleared at 0.6 panel alpha.
 */
using UnityEngine;

public class TowerOfExamSlotRewardScript : MonoBehaviour {
	//insepctor
	public OpenCondition SlotCondition = OpenCondition.CLEAR;

	public TweenScale tweenScale;
	public UIPanel uiPanel;

	public enum OpenCondition
	{
		CLOSE,
		OPEN,
		CLEAR
	}

	/// <summary>
	/// Falls back to components on the same object when the inspector fields are empty, then
	/// applies the state; ConditionEffect only logs a warning if either is still missing.
	/// </summary>
	public void Initialize( OpenCondition con )
	{
		if( tweenScale == null )
			tweenScale = GetComponent<TweenScale>();
		if( uiPanel == null )
			uiPanel = GetComponent<UIPanel>();

		SlotCondition = con;
		ConditionEffect();
	}

	public void ConditionEffect()
	{
		if( uiPanel == null || tweenScale == null )
		{ 
			Debug.LogWarning( "Null !!!!!" );
			return;
		}

		switch( SlotCondition )
		{
			case OpenCondition.CLOSE:
				tweenScale.enabled = false;
				uiPanel.alpha = 1.0f;
				break;

			case OpenCondition.OPEN:
				tweenScale.enabled = true;
				tweenScale.PlayForward();
				uiPanel.alpha = 1.0f;
				break;

			case OpenCondition.CLEAR:
				tweenScale.enabled = false;
				uiPanel.alpha = 0.6f;
				break;		
		}
	}
}
