/*
 * Drives the arena battle header: names, levels, tier badge, game time and two animated HP bars.
 * Init fills the fixed labels. SetMaxHP must run before UpdateHP, because it sets the current,
 * target and maximum HP that the bars use. UpdateHP gives a bar a new target whenever a new HP
 * value arrives, and Update moves each drawn HP toward its target every frame and writes the ratio
 * to the bar's fill amount.
 */
using UnityEngine;
using ARENA_TIER = CSDataLibrary.CArenaDefine.ARENA_TIER;

public class ArenaInfoScript : MonoBehaviour
{
	public UILabel myName;

	public UILabel myLV;

	public UILabel myCurHPLabel;

	public UILabel enemyName;

	public UILabel enemyLV;

	public UILabel enemyCurHPLabel;

	public UILabel GameTime;

	public UILabel AttackTime;

	public UISprite sprMyHP;

	public UISprite sprEnemyHP;

	public UISprite sprTier;

	public GameObject goTierBG;

	private float curHP;

	private float destHP;

	private float maxHP;

	private float enemyHP;

	private float destenemyHP;

	private float maxEnemyHP;

	protected float SetStartT;

	protected float SetEnemyStartT;

	public float meterSpeed = 0.3f;

	/// <summary>
	/// Only offense arena sets the tier badge from the user's stored grade; a missing arena record
	/// or an unlisted grade falls back to the Linen sprite.
	/// </summary>
	public void Init(string _myName, int _lv, string _enemyName, int _enemyLv, WORLD_TYPE worldType)
	{
		myName.text = _myName;
		myLV.text = string.Format("Lv.{0}", _lv.ToString());
		enemyName.text = _enemyName;
		enemyLV.text = string.Format("Lv.{0}", _enemyLv.ToString());
		if (worldType == WORLD_TYPE.ARENA_OFFENSE)
		{
			goTierBG.SetActive(true);
			ArenaInfomation arenaInfomation = UserDataManager.Instance().arenaInfomation;
			ARENA_TIER aRENA_TIER = (arenaInfomation != null) ? arenaInfomation.grade : ARENA_TIER.LINEN;
			if (aRENA_TIER == ARENA_TIER.LINEN)
			{
				sprTier.spriteName = "Linen";
			}
			else if (aRENA_TIER == ARENA_TIER.LEATHER)
			{
				sprTier.spriteName = "Leather";
			}
			else if (aRENA_TIER == ARENA_TIER.IRON)
			{
				sprTier.spriteName = "Iron";
			}
			else if (aRENA_TIER == ARENA_TIER.CHROME)
			{
				sprTier.spriteName = "Inox";
			}
			else
			{
				sprTier.spriteName = "Linen";
			}
		}
		else if (worldType == WORLD_TYPE.GUILDARENA)
		{
			goTierBG.SetActive(false);
		}
		else if (worldType == WORLD_TYPE.FRIEND_BATTLE)
		{
			sprTier.spriteName = "Linen";
		}
	}

	public void SetMaxHP(int myTotalHP, int enemyTotalHP)
	{
		enemyCurHPLabel.text = UtilFunctions.GetMoneyUnit(enemyTotalHP);
		enemyHP = enemyTotalHP;
		destenemyHP = enemyTotalHP;
		maxEnemyHP = enemyTotalHP;
		myCurHPLabel.text = UtilFunctions.GetMoneyUnit(myTotalHP);
		curHP = myTotalHP;
		destHP = myTotalHP;
		maxHP = myTotalHP;
	}

	public void UpdateHP(bool bEnemy, int _HP)
	{
		if (bEnemy)
		{
			// The label jumps to the new value at once, while the bar restarts its animation from
			// the previous target rather than from the value currently drawn.
			if ((float)_HP != destenemyHP)
			{
				enemyHP = destenemyHP;
				destenemyHP = _HP;
				SetEnemyStartT = Time.time;
				enemyCurHPLabel.text = UtilFunctions.GetMoneyUnit((int)destenemyHP);
			}
		}
		else if ((float)_HP != destHP)
		{
			curHP = destHP;
			destHP = _HP;
			SetStartT = Time.time;
			myCurHPLabel.text = UtilFunctions.GetMoneyUnit((int)destHP);
		}
	}

	public void UpdateTime(string _strTime)
	{
		GameTime.text = _strTime;
	}

	/// <summary>
	/// t grows from 0 to 1 over meterSpeed seconds after the last UpdateHP; 0.15 s into a 0.3 s
	/// meter gives t = 0.5. Each frame lerps from the already moved value, so the bar covers most
	/// of the gap early and lands on the target once t reaches 1.
	/// </summary>
	public void Update()
	{
		if (curHP != destHP)
		{
			float t = Mathf.Clamp01((Time.time - SetStartT) / meterSpeed);
			curHP = Mathf.Lerp(curHP, destHP, t);
			sprMyHP.fillAmount = curHP / maxHP;
		}
		if (enemyHP != destenemyHP)
		{
			float t2 = Mathf.Clamp01((Time.time - SetEnemyStartT) / meterSpeed);
			enemyHP = Mathf.Lerp(enemyHP, destenemyHP, t2);
			sprEnemyHP.fillAmount = enemyHP / maxEnemyHP;
		}
	}
}
