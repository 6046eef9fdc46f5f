/*
 * Builds the end-of-battle report: a ranked row per unit for each team, and a team total with a
 * share bar. initialize copies both teams' BattleInfo arrays and the table singleton's play time,
 * then RefreshReport rebuilds everything for the current ReportType. Order matters in that
 * rebuild: SetTeamInfo sums a team into the shared totalValue before that team's rows are cloned,
 * both sums add up into SliderTotalValue, and the bar step divides by it last. OnReportMenu
 * switches the type from a toggle, rebuilds, and animates both totals.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BattleReportScript : MonoBehaviour
{
	public class BattleInfo
	{
		public long id;
		public bool bPlayer;
		public bool bFriend;
		public bool bScenario;
		
		public int Vnum; // Normal DB Index
		
		public int Cnum; // custom
		public int Transce; // Custom Transce Array
		public int LimitBreak;
		
		public int Level = 1;
		/// <summary>
		/// BattleReportSlot shows values above 12 as force-awakened, with 12 subtracted.
		/// </summary>
		public int Star = 1;
		public int Damage;
		public int Dps;
		
		public int RecDamage;
		public int Eps;
		
		public int RecRecovery;
		public int Rps;
		
		public int Heal;
		public int Hps;
		
		public int DamageDot;
		public int DpsDot;
	};
	
	/// <summary>
	/// Holds one side's summary widgets plus the total and bar fraction computed for them, which
	/// the count-up coroutine reads.
	/// </summary>
	[Serializable]
	public class TeamTotalInfo
	{
		public UILabel totlaLabel;
		public UILabel value;
		public UILabel perSecondValue;
		public UISlider slider;
		
		public int totalValue = 0;
		public float SliderValue;
	}
	
	/// <summary>
	/// Member names are parsed from toggle names and also build localization keys, so renaming one
	/// affects both.
	/// </summary>
	public enum ReportType
	{
		DAMAGE,
		RECDAMAGE,
		RECRECOVERY,
		HEAL,
		DAMAGE_DOT,
	}
	
	public UIToggle firstToggle;
	
	public BattleReportSlot	myTeamSlot;
	public BattleReportSlot enemyTeamSlot;
	
	protected ReportType reportType = ReportType.DAMAGE;
	
	public UIGrid myTeamGrid;
	public UIGrid enemyTeamGrid;
	
	public UIScrollView myTeamScroll;
	public UIScrollView enemyTeamScroll;
	
	[SerializeField] public TeamTotalInfo myTeamInfo = new TeamTotalInfo();
	public TeamTotalInfo enemyTeamInfo = new TeamTotalInfo();
	
	protected List<BattleInfo> MyTeamInfos;
	/// <summary>
	/// Total of the team last passed to SetTeamInfo; rows receive it as the denominator of their
	/// bars.
	/// </summary>
	protected int totalValue;
	protected int SliderTotalValue;
	protected int myPerSecondValue;
	protected List<BattleReportSlot> slotList_myTeam = new List<BattleReportSlot>();
	
	protected List<BattleInfo> EnemyTeamInfos;
	protected List<BattleReportSlot> slotList_Enemy = new List<BattleReportSlot>();
	
	protected float ActionLengthT = 1.0f;
	protected float playTime;
	
	public bool isInit;
	
	protected bool isShow_Damage;
	protected bool isShow_Heal;
	protected bool ISSHOW_Recdamage;
	protected bool isShow_Rerecovery;
	
	
	/// <summary>
	/// Runs once; later calls return early while isInit is set, and ReOpenInit redisplays the
	/// stored lists.
	/// </summary>
	public void initialize(BattleInfo[] myTeamInfos, BattleInfo[] enemyTeamInfos)
	{
		if(isInit == true)
			return;

		MyTeamInfos = new List<BattleInfo>(myTeamInfos);
		EnemyTeamInfos = new List<BattleInfo>(enemyTeamInfos);
		
		playTime = BattleReportTableScript.Instance().playTime;
		
		RefreshReport();

		isInit = true;
	}

	public void ReOpenInit()
	{
		RefreshReport();

		isInit = true;
	}
	
	public void RefreshReport()
	{
		// Reset before both SetTeamInfo calls add to it; totals of 300 and 100 then give bars of
		// 0.75 and 0.25.
		SliderTotalValue = 0;
		
		RefreshMyTeam();
		RefreshEnemy();
		SetTemasSliderCacle();
	}
	
	protected void RefreshMyTeam()
	{
		foreach(BattleReportSlot slot in slotList_myTeam)
		{
			if(slot == myTeamSlot || slot == enemyTeamSlot)
			{
				continue;
			}
			
			slot.gameObject.SetActive(false);
			GameObject.Destroy(slot.gameObject);
		}
		slotList_myTeam.Clear();
		
		// Must run before cloning, since it sets the totalValue that this team's rows use.
		SetTeamInfo(myTeamInfo, true);
		
		// The template is active only while cloning, so the copies start active while the template
		// stays hidden.
		myTeamSlot.gameObject.SetActive(true);
		
		foreach(BattleInfo info in MyTeamInfos)
		{
			GameObject cloneObj = UtilFunctions.MakeClone(myTeamSlot.gameObject);
			BattleReportSlot parentSlot = cloneObj.GetComponent<BattleReportSlot>();
			
			parentSlot.Initialize(info, reportType, totalValue);
			
			slotList_myTeam.Add(parentSlot);
		}
		
		myTeamSlot.gameObject.SetActive(false);
		
		// The negated comparison orders rows from highest to lowest ReportValue.
		slotList_myTeam.Sort((BattleReportSlot a, BattleReportSlot b) => -(a.ReportValue).CompareTo(b.ReportValue));
		
		for(int i=0; i < slotList_myTeam.Count; i++)
		{
			// The rank prefix makes the grid's alphabetic sort follow the ranking.
			slotList_myTeam[i].name = i.ToString() + "_" + slotList_myTeam[i].name;
		}
		
		myTeamGrid.sorting = UIGrid.Sorting.Alphabetic;
		myTeamGrid.repositionNow = true;
		myTeamScroll.ResetPosition();
	}
	
	protected void RefreshEnemy()
	{
		foreach(BattleReportSlot slot in slotList_Enemy)
		{
			if(slot == myTeamSlot || slot == enemyTeamSlot)
			{
				continue;
			}
			
			slot.gameObject.SetActive(false);
			GameObject.Destroy(slot.gameObject);
		}
		slotList_Enemy.Clear();
		
		SetTeamInfo(enemyTeamInfo, false);
		
		enemyTeamSlot.gameObject.SetActive(true);
		
		foreach(BattleInfo info in EnemyTeamInfos)
		{
			GameObject cloneObj = UtilFunctions.MakeClone(enemyTeamSlot.gameObject);
			
			BattleReportSlot parentSlot = cloneObj.GetComponent<BattleReportSlot>();
			parentSlot.Initialize(info, reportType, totalValue);
			
			slotList_Enemy.Add(parentSlot);
		}
		
		enemyTeamSlot.gameObject.SetActive(false);
		
		slotList_Enemy.Sort((BattleReportSlot a, BattleReportSlot b) => -(a.ReportValue).CompareTo(b.ReportValue));
		
		for(int i=0; i < slotList_Enemy.Count; i++)
		{
			slotList_Enemy[i].name = i.ToString() + "_" + slotList_Enemy[i].name;
		}
		
		enemyTeamGrid.sorting = UIGrid.Sorting.Alphabetic;
		enemyTeamGrid.repositionNow = true;
		enemyTeamScroll.ResetPosition();
	}
	
	/// <summary>
	/// Sums the chosen statistic over one team, with DAMAGE including DamageDot. Writes the total
	/// and per-second labels, and stores the total on teamInfo and in SliderTotalValue.
	/// </summary>
	public void SetTeamInfo(TeamTotalInfo teamInfo, bool isMyTeam)
	{
		teamInfo.totlaLabel.text = Localization.Get("Text_Report_Total_" + reportType.ToString());
		
		totalValue = 0;
		
		if(isMyTeam)
		{//my team
			foreach(BattleInfo info in MyTeamInfos)
			{
				switch(reportType)
				{
				case ReportType.DAMAGE:
				totalValue += info.Damage + info.DamageDot;
				break;
				
				case ReportType.RECDAMAGE:
				totalValue += info.RecDamage;
				break;
				
				case ReportType.RECRECOVERY:
				totalValue += info.RecRecovery;
				break;
				
				case ReportType.HEAL:
				totalValue += info.Heal;
				break;
			}
			}//foreach(BattleInfo info in MyTeamInfos)
		}
		
		else //enemey
		{
			foreach(BattleInfo info in EnemyTeamInfos)
			{
				switch(reportType)
				{
				case ReportType.DAMAGE:
				totalValue += info.Damage + info.DamageDot;
				break;
				
				case ReportType.RECDAMAGE:
				totalValue += info.RecDamage;
				break;
				
				case ReportType.RECRECOVERY:
				totalValue += info.RecRecovery;
				break;
				
				case ReportType.HEAL:
				totalValue += info.Heal;
				break;
			}
			}//foreach(BattleInfo info in EnemyTeamInfos)
		}

		teamInfo.value.text = totalValue.ToString();

		// Uses whole seconds with a floor of one: a playTime of 2.7 divides by 2, so a total of
		// 500 shows 250.
		int perSecond = 0;
		int seconds = 1;
		
		if(playTime > 1)
		{
			seconds = (int)playTime;
		}
		
		if(totalValue != 0)
		{
			perSecond = totalValue / seconds;
		}
		
		teamInfo.perSecondValue.text = Localization.Format("Text_Report_PerSecond_" + reportType.ToString(), perSecond);

		teamInfo.totalValue = totalValue;
		
		SliderTotalValue += totalValue;
	}
	
	/// <summary>
	/// A zero team total gives a zero bar without dividing, which also covers a zero sum.
	/// </summary>
	protected void SetTemasSliderCacle()
	{
		if(myTeamInfo.totalValue != 0)
		{
			myTeamInfo.SliderValue = myTeamInfo.totalValue / (float)SliderTotalValue;
		}
		else
		{
			myTeamInfo.SliderValue = 0;
		}
		myTeamInfo.slider.value = myTeamInfo.SliderValue;
		
		
		if(enemyTeamInfo.totalValue != 0)
		{
			enemyTeamInfo.SliderValue = enemyTeamInfo.totalValue / (float)SliderTotalValue;
		}
		else
		{
			enemyTeamInfo.SliderValue = 0;
		}
		enemyTeamInfo.slider.value = enemyTeamInfo.SliderValue;
	}
		
	/// <summary>
	/// Reacts only when a toggle turns on. The second underscore-separated part of its name must be
	/// a ReportType member, as in Menu_HEAL, or Enum.Parse throws.
	/// </summary>
	public void OnReportMenu(UIToggle toggle)
	{
		if(toggle.value == true)
		{
			string [] nameArray = toggle.name.Split('_');
			
			ReportType type = (ReportType)Enum.Parse(typeof(ReportType), nameArray[1]);
			reportType = type;
			
			RefreshReport();
			
			ActionShow();
		}
	}
	
	public void OnClose()
	{
		gameObject.SetActive(false);
	}
	
	protected void ActionShow()
	{
		StartCoroutine(TeamActionProcess(myTeamInfo));
		StartCoroutine(TeamActionProcess(enemyTeamInfo));
	}
	
	/// <summary>
	/// Counts the label and bar up from zero over ActionLengthT seconds, one step per frame. It
	/// then writes the exact values, since the truncated lerp can stop short. Zero values stay as
	/// SetTeamInfo set them.
	/// </summary>
	IEnumerator TeamActionProcess(TeamTotalInfo teamInfo)
	{
		float ActionTime = 0.0f;
		
		while(true)
		{
			if(ActionTime < ActionLengthT)
			{
				ActionTime += Time.deltaTime;
				
				if(teamInfo.totalValue != 0)
				{
					teamInfo.value.text = ((int)Mathf.Lerp(0.0f, teamInfo.totalValue, ActionTime / ActionLengthT)).ToString();
				}
				if(teamInfo.SliderValue != 0)
				{
					teamInfo.slider.value = Mathf.Lerp(0.0f, teamInfo.SliderValue, ActionTime / ActionLengthT);
				}

				yield return null;
			}
			
			else
			{//end				
				ActionTime = ActionLengthT;
				
				if(teamInfo.totalValue != 0)
				{
					teamInfo.value.text = teamInfo.totalValue.ToString();
				}
				if(teamInfo.SliderValue != 0)
				{
					teamInfo.slider.value = teamInfo.SliderValue;
				}
				
				// Anchors of the per-second label are refreshed once the total label holds its
				// final text.
				teamInfo.perSecondValue.UpdateAnchors();
				
				break;
			}
		}
	}
}
