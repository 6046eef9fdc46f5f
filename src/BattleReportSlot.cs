/*
 * Fills one report row from a BattleInfo record: the hero portrait, the value and per-second
 * figure for the selected ReportType, and a bar showing that value's share of the team total. When
 * the row starts, it counts the label and bar up from zero.
 */
using UnityEngine;
using System.Collections;

public class BattleReportSlot : MonoBehaviour 
{
	public HeroSlot heroSlot;
	
	public UILabel value;
	public UILabel perSecondLabel;
	public UISlider slider;
	
	public int ReportValue;
	
	protected BattleReportScript.ReportType myReportType;
	
	protected int perSecondValue;
	protected float SliderValue;
	protected float ActionLengthT = 1.0f;
	
	public void Initialize(BattleReportScript.BattleInfo battleInfo, BattleReportScript.ReportType reportType, int totalValue)
	{
		if( battleInfo == null )
        {
			return;
        }
		
		myReportType = reportType;

		int starCount = battleInfo.Star;
		
		// Stars above 12 mark a force-awakened unit: a Star of 15 shows 3 stars with the awaken
		// flag set.
		if(battleInfo.Star > 12)
		{
			heroSlot.SetForceAwaken(true);
			starCount -= 12;
		}
		
		heroSlot.Initialize(battleInfo.Vnum, battleInfo.Level, starCount, false, battleInfo.bFriend, 
		                    battleInfo.bScenario, (battleInfo.Transce == 0) ? false : true, battleInfo.Transce, 
		                    battleInfo.Cnum, battleInfo.LimitBreak);
		
		
		switch(myReportType)
		{
		case BattleReportScript.ReportType.DAMAGE:
			ReportValue = battleInfo.Damage + battleInfo.DamageDot;
			perSecondValue = battleInfo.Dps + battleInfo.DpsDot;
			break;
			
		case BattleReportScript.ReportType.RECDAMAGE:
			ReportValue = battleInfo.RecDamage;
			perSecondValue = battleInfo.Eps;
			break;
			
		case BattleReportScript.ReportType.RECRECOVERY:
			ReportValue = battleInfo.RecRecovery;
			perSecondValue = battleInfo.Rps;
			break;

		case BattleReportScript.ReportType.HEAL:
			ReportValue = battleInfo.Heal;
			perSecondValue = battleInfo.Hps;
			break;
		}

		value.text = ReportValue.ToString();
		perSecondLabel.text = Localization.Format("Text_Report_PerSecond_" + myReportType.ToString(), perSecondValue);

		// The bar fraction is the unit's share of the team total; for example, 200 of 800 gives
		// 0.25. A zero on either side leaves the bar empty and avoids dividing by zero.
		if(totalValue == 0 || ReportValue == 0)
		{
			SliderValue = 0;
		}
		else
		{		
			SliderValue = ReportValue / (float)totalValue;	
		}
		
		slider.value = SliderValue;
	}
		
	/// <summary>
	/// Unity runs Start as a coroutine before the clone's first Update, after the Initialize call
	/// made right after cloning, so ReportValue and SliderValue are already set when the count-up
	/// begins.
	/// </summary>
	IEnumerator Start ()
	{
		float ActionTime = 0.0f;
		
		while(true)
		{
			if(ActionTime < ActionLengthT)
			{
				ActionTime += Time.deltaTime;

				if(ReportValue != 0)
				{
					value.text = ((int)Mathf.Lerp(0.0f, ReportValue, ActionTime / ActionLengthT)).ToString();
				}
				if(SliderValue != 0)
				{
					slider.value = Mathf.Lerp(0.0f, SliderValue, ActionTime / ActionLengthT);
				}
				yield return null;
			}
			
			else
			{//end				
				ActionTime = ActionLengthT;
				
				if(ReportValue != 0)
				{
					value.text = ReportValue.ToString();
				}
				if(SliderValue != 0)
				{
					slider.value = SliderValue;
				}
				break;
			}
		}
	}
}
