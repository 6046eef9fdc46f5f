using UnityEngine;
using System.Collections;

/// <summary>
/// Exp bar of one hero on the battle result: Play fills the bar with the reward exp, levelling up
/// (and showing the level-up mark) each time the bar is full, until the exp table of the star
/// ends (GetMaxExp gives 0 past the last level).
/// </summary>
public class HeroLevelupSlot : MonoBehaviour
{
	public UISlider expBar;
	public UILabel levelLabel;
	public GameObject levelUpMark;
	// Seconds to fill one whole bar.
	public float fillTime = 0.5f;

	protected int star;
	protected int level;
	protected int exp;
	protected int rewardExp;

	bool completed = true;
	public bool COMPLETED { get { return completed; } }

	public void Initialize(int starRate, int level, int exp, int rewardExp, int transLevel, int transFusionLevel)
	{
		this.star = starRate;
		this.level = level;
		this.exp = exp;
		this.rewardExp = rewardExp;
		completed = true;
		if (levelUpMark != null)
		{
			levelUpMark.SetActive(false);
		}
		Show();
	}

	public void Play()
	{
		completed = false;
		StartCoroutine(ProcessPlay());
	}

	IEnumerator ProcessPlay()
	{
		int remain = rewardExp;
		int maxExp = GameDataTable.Instance().GetMaxExp(star, level);
		while (remain > 0 && maxExp > 0)
		{
			int need = Mathf.Max(0, maxExp - exp);
			int gain = Mathf.Min(need, remain);
			float from = (float)exp / maxExp;
			float to = (float)(exp + gain) / maxExp;
			float duration = fillTime * Mathf.Max(0.0f, to - from);
			for (float t = 0.0f; t < duration; t += Time.deltaTime)
			{
				if (expBar != null)
				{
					expBar.value = Mathf.Lerp(from, to, t / duration);
				}
				yield return null;
			}
			exp += gain;
			remain -= gain;
			if (exp >= maxExp)
			{
				exp = 0;
				++level;
				maxExp = GameDataTable.Instance().GetMaxExp(star, level);
				if (levelUpMark != null)
				{
					levelUpMark.SetActive(true);
				}
			}
			Show();
		}
		completed = true;
	}

	void Show()
	{
		if (levelLabel != null)
		{
			levelLabel.text = string.Format("Lv.{0}", level);
		}
		if (expBar != null)
		{
			int maxExp = GameDataTable.Instance().GetMaxExp(star, level);
			expBar.value = maxExp > 0 ? (float)exp / maxExp : 1.0f;
		}
	}
}
