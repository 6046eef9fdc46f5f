/*
 * Lets the player pick one hero, filtered by job, from a select scroll attached to a mail, and
 * claims the mail reward for that hero. Refresh reads the scroll group and summon type from the
 * first SELECT_SCROLL reward, clones heroBase once per listed hero and fills lookupVnum.
 * OnSelectHero copies the clicked slot into heroInfo, which the detail, forum and confirmation
 * actions all read. OnSummonHero starts UseSelectScroll, which sends the mapped vnum, shows the
 * summon presentation for the returned hero and closes the window. Initialize must run first so
 * that mailInfo is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SummonSelectScript : MonoBehaviour
{
	public UIToggle firstToggle;
	public GameObject userForumPrefab;
	public GameObject summonPrefab;
	public CSUIElementViewGrid elementViewScript;
	public HeroSlot heroInfo;
	public HeroSlot heroBase;
	public CommonHeroPopup heroPopup;
	public GameObject messagePopup;
	public HeroSlot popupHeroInfo;

	protected HeroSlot lastSelectedSlot = null;
	protected MailInformation mailInfo = null;
	protected UserForumScript userForumScript = null;

	/// <summary>
	/// Set while UseSelectScroll runs, so that a second start returns at once instead of claiming
	/// the mail twice.
	/// </summary>
	private System.Boolean useSelectScrollProcessing = false;
	private List<HeroSlot> selectHeroList = new List<HeroSlot>();
	/// <summary>
	/// Maps the vnum a slot displays to the vnum sent to the server; for summon types 0 and 1 both
	/// are the same.
	/// </summary>
	private Dictionary<int, int> lookupVnum = new Dictionary<int, int>();

	public void Initialize(MailInformation mailInfo)
	{
		this.mailInfo = mailInfo;
		// When the first toggle is off, this only switches it on and returns without calling
		// Refresh; only when it is already on is the list built here for JOB_TYPE.None.
		if (firstToggle.value == false)
		{
			firstToggle.value = true;
			return;
		}

		Refresh(CSDataLibrary.JOB_TYPE.None);
	}

	void Refresh(CSDataLibrary.JOB_TYPE jobType)
	{
		// heroBase is the clone template, so it is skipped and only the clones from the previous
		// list are destroyed.
		foreach (var hs in selectHeroList)
		{
			if (hs == heroBase)
				continue;
			hs.gameObject.SetActive(false);
			Destroy(hs.gameObject);
		}
		selectHeroList.Clear();
		// The selected hero keeps its scroll vnum even when the new job list does not show it.
		CharacterInformation selectedInfo = heroInfo.GetCharacterInformation();
		int selectedScrollVnum = 0;
		// Read before the Clear below, because after that the mapping of the selected hero would
		// be lost.
		bool keepSelected = selectedInfo != null && lookupVnum.TryGetValue(selectedInfo.vnum, out selectedScrollVnum);
		lookupVnum.Clear();

		RewardInfo selectScrollReward = null;
		// Only the first SELECT_SCROLL reward is used: value0 holds the group index and value1 the
		// summon type, and a failed parse of either shows an error and closes the window.
		foreach (RewardInfo reward in mailInfo.rewards)
		{
			if (reward.reward == CSDataLibrary.REWARD_TYPE.SELECT_SCROLL)
			{
				selectScrollReward = reward;
				break;
			}
		}

		if (selectScrollReward == null)
		{
			MessageBox.ShowOk("ERR_NO_SELECT_SCROLL_MAIL", delegate (bool _) { }, null); //선택서 정보가 없습니다.
			OnClose();
			return;
		}

		int nScrollGroupIdx = 0;
		if (int.TryParse(selectScrollReward.value0, out nScrollGroupIdx) == false)
		{
			MessageBox.ShowOk("ERR_UNKNOWN_SELECT_SCROLL_VALUE", delegate (bool _) { }, null); //선택서 정보가 올바르지 않습니다.
			OnClose();
			return;
		}

		int nSummonType = 0;
		if (int.TryParse(selectScrollReward.value1, out nSummonType) == false)
		{
			MessageBox.ShowOk("ERR_UNKNOWN_SELECT_SCROLL_TYPE", delegate (bool _) { }, null); //선택서 정보가 올바르지 않습니다.
			OnClose();
			return;
		}

		CSelectHeroData[] scrollHeroList = GameDataTable.Instance().GetSelectHeroData_Job(nScrollGroupIdx, jobType);

		elementViewScript.Initialize();
		// The template is shown only while it is cloned and hidden again after the loop, so it
		// never appears in the list itself.
		heroBase.gameObject.SetActive(true);
		foreach (CSelectHeroData selectHeroData in scrollHeroList)
		{
			GameObject newHero = UtilFunctions.MakeClone(heroBase.gameObject);
			HeroSlot heroSlot = newHero.GetComponent<HeroSlot>();

			if (nSummonType == 0 || nSummonType == 1)
			{
				heroSlot.Initialize(selectHeroData.vnum, 1, selectHeroData.StartStarRate);
				// Dictionary.Add throws if the same vnum is listed twice.
				lookupVnum.Add(selectHeroData.vnum, selectHeroData.vnum);
			}
			else {
				CSDataLibrary.CHeroData heroData = GameDataTable.Instance().GetHeroInfo(selectHeroData.vnum);
				// Follows AwakeDest until it is 0 and shows that final form at 4 stars. Example: A
				// awakens to B, and B to C, whose AwakeDest is 0; the slot shows C and lookupVnum
				// maps C to A.
				while (heroData.AwakeDest != 0) {
					heroData = GameDataTable.Instance().GetHeroInfo(heroData.AwakeDest);
				}
				heroSlot.Initialize(heroData.vnum, 1, 4);
				lookupVnum.Add(heroData.vnum, selectHeroData.vnum);
			}
			selectHeroList.Add(heroSlot);
		}

		// Keeps the earlier selection claimable when the new filter does not list it.
		if (keepSelected && lookupVnum.ContainsKey(selectedInfo.vnum) == false)
			lookupVnum.Add(selectedInfo.vnum, selectedScrollVnum);

		heroBase.gameObject.SetActive(false);
		elementViewScript.Reposition();
		elementViewScript.scrollView.ResetPosition();
	}

	public void OnJobType(UIToggle toggle)
	{
		// Only the toggle turning on rebuilds the list, so a tab switch, which turns one toggle
		// off and another on, refreshes once.
		if (toggle.value == false)
			return;

		// The toggle's GameObject name must equal a JOB_TYPE member name, or Enum.Parse throws.
		CSDataLibrary.JOB_TYPE jobType = (CSDataLibrary.JOB_TYPE)(int)System.Enum.Parse(typeof(CSDataLibrary.JOB_TYPE), toggle.gameObject.name);
		Refresh(jobType);
	}

	public void OnSelectHero(HeroSlot heroSlot)
	{
		CharacterInformation characterInfo = heroSlot.GetCharacterInformation();

		if (lastSelectedSlot != null)
			lastSelectedSlot.ShowSelectMarker(false);
		heroSlot.ShowSelectMarker(true);

		lastSelectedSlot = heroSlot;
		// A slot without character information still gets the marker, but heroInfo keeps the
		// previously selected hero.
		if (characterInfo != null)
		{
			heroInfo.Initialize(characterInfo);
		}
	}

	public void OnDetailInfo()
	{
		CharacterInformation characterInfo = heroInfo.GetCharacterInformation();
		if (characterInfo == null)
			return;
		heroPopup.gameObject.SetActive(true);
		heroPopup.Initialize(characterInfo, true, true, false);
	}

	public void OnHeroForum()
	{
		CharacterInformation characterInfo = heroInfo.GetCharacterInformation();
		if (characterInfo == null)
			return;

		// The forum is created once as a child carrying the prefab's local transform; later calls
		// reopen it and load the current hero.
		if (userForumScript == null)
		{
			if (userForumPrefab != null)
			{
				GameObject newInst = UtilFunctions.MakeClone(userForumPrefab);
				if (newInst)
				{
					newInst.transform.parent = this.gameObject.transform;
					newInst.transform.localPosition = userForumPrefab.transform.localPosition;
					newInst.transform.localRotation = userForumPrefab.transform.localRotation;
					newInst.transform.localScale = userForumPrefab.transform.localScale;
					userForumScript = newInst.GetComponent<UserForumScript>();
					UILoadManager.Instance().Open(newInst);
					userForumScript.Initialize(characterInfo.vnum);
					userForumScript.BringToFront();
				}
			}
		}
		else
		{
			UILoadManager.Instance().Open(userForumScript.gameObject);
			userForumScript.Initialize(characterInfo.vnum);
		}
	}

	public void OnSummonMessagePopup()
	{
		CharacterInformation characterInfo = heroInfo.GetCharacterInformation();
		if (characterInfo == null)
		{
			MessageBox.ShowOk("Text_SelectHero_NotSelect", delegate (bool _) { }, "Text_OK", 10000, false); // 다시 선택바랍니다.
			return;
		}

		messagePopup.SetActive(true);
		popupHeroInfo.Initialize(characterInfo);
	}

	public void OnCloseMessagePopup()
	{
		messagePopup.SetActive(false);
	}

	public void OnSummonHero()
	{
		OnCloseMessagePopup();
		StartCoroutine(UseSelectScroll());
	}

	private IEnumerator UseSelectScroll()
	{
		if (useSelectScrollProcessing)
			yield break;
		useSelectScrollProcessing = true;

		GameObject loading = UtilFunctions.GetLoadingProgress();
		RewardInformation recievedReward = null;
		List<string> optional_values = new List<string>();
		foreach (RewardInfo v in mailInfo.rewards)
		{
			// For the SELECT_SCROLL reward the mapped vnum is added; if no hero is selected or it
			// has no mapping, nothing is added for that reward.
			if (v.reward == CSDataLibrary.REWARD_TYPE.SELECT_SCROLL)
			{
				CharacterInformation charInfo = heroInfo.GetCharacterInformation();
				if (charInfo != null && lookupVnum.ContainsKey(charInfo.vnum))
					optional_values.Add(lookupVnum[charInfo.vnum].ToString());
			}
			else
			{
				optional_values.Add(string.Empty);
			}
		}
		yield return StartCoroutine(
			UserDataManager.Instance().GetMailReward(mailInfo.id, delegate (RewardInformation r) { recievedReward = r; }, optional_values)
		);

		// An empty or missing hero list shows an error, removes the loading indicator and closes
		// the window.
		if (recievedReward == null || recievedReward.HERO == null || recievedReward.HERO.Count == 0)
		{

			yield return MessageBox.ShowOk("Text_Error_Select_Scroll", delegate (bool r) { }, null);
			loading.SendMessage("SetDestroy");
			OnClose();
			yield break;
		}

		loading.SendMessage("SetDestroy");

		var hero = recievedReward.HERO.First();

		GameObject newInst = UtilFunctions.MakeClone(summonPrefab);
		newInst.SetActive(true);

		CriticalSummonScript summonCardScript = newInst.GetComponent<CriticalSummonScript>();
		summonCardScript.Initialize(hero, null, SUMMON_TYPE.SELECT_SCROLL, null);

		while (newInst != null && newInst.activeSelf == true)
			yield return null;
		OnClose();

		useSelectScrollProcessing = false;
	}

	public void OnClose()
	{
		UILoadManager.Instance().Close(gameObject);
		Destroy(gameObject);
		useSelectScrollProcessing = false;
	}
}
