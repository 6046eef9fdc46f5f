/*
 * Fills one quest row from a QuestInformation: the name, the progress count as (count/required),
 * the new marker and the status widgets. Initialize stores the quest before calling
 * ShowReceiveBtn, because ShowReceiveBtn reads questInfo. The lock tooltip appears on request and
 * a two-second coroutine hides it again.
 */
using UnityEngine;
using System.Collections;

public class QuestInfoSlot : MonoBehaviour {
	public UILabel questCategoryLabel;
	public UILabel questRequireCount;
	
	public UILabel in_ProgressLabel;
	public UILabel completedLabel;
	public UILabel finishLabel;
	
	public GameObject newObj;
	public GameObject clearObj;
	public GameObject disable;
	public GameObject shortcut;//바로가기

	public GameObject slotSelected;
	
	public GameObject lockTooltip;
	public UILabel lockTooltipLabel;
	
	public QuestInformation questInfo;
	
	public void Initialize(QuestInformation data)
	{
		// A repeat call with the same quest object returns here without redrawing, so a changed
		// count on that object shows only after a different object is passed.
		if(data == null || questInfo == data) return;

		questInfo = data;
		
		ShowReceiveBtn();
		

		questCategoryLabel.text = Localization.Get(data.proto.NameDesc);
		// For example, count 3 and require_cnt 10 give "(3/10)".
		questRequireCount.text = "(" + questInfo.count.ToString() + "/" + questInfo.proto.require_cnt.ToString() + ")";
	
		newObj.SetActive(questInfo.bNew);
		
		if (lockTooltip) {
			lockTooltip.SetActive(false);
		}
	}
	
	public void ShowNew(bool bShow)
	{
		newObj.SetActive(bShow);
	}
	
	public void ShowSelectMarker(bool bActive)
	{
		slotSelected.SetActive(bActive);
	}
	
	/// <summary>
	/// Takes channel values from 0 to 255 and scales them to Unity's 0 to 1 range, so 40 becomes
	/// about 0.157.
	/// </summary>
	protected Color ConvertColor(float r, float g, float b)
	{
		return new Color(r/255, g/255, b/255);
	}
	
	/// <summary>
	/// Chooses one of four looks. In progress with a shortcut_type other than NORMAL shows the
	/// shortcut; any other in-progress quest shows the in-progress label. Completed shows the
	/// completed label with clearObj. Any other status shows the finish label with the disable
	/// cover and darkened text.
	/// </summary>
	protected void ShowReceiveBtn()
	{
		if( questInfo == null ) return;
		
		if( questInfo.status == global::QUEST_STATUS.IN_PROGRESS ) {
			if( questInfo.proto.shortcut_type != (global::QUEST_SHORTCUT)global::QUEST_CATEGORY.NORMAL ) {
				// 바로가기 동작
				in_ProgressLabel.gameObject.SetActive(false);
				completedLabel.gameObject.SetActive(false);
				finishLabel.gameObject.SetActive(false);
				clearObj.SetActive(false);
				disable.SetActive(false);
				shortcut.SetActive(true);
			}
			else {
				in_ProgressLabel.gameObject.SetActive(true);
				completedLabel.gameObject.SetActive(false);
				finishLabel.gameObject.SetActive(false);
				clearObj.SetActive(false);
				disable.SetActive(false);
				shortcut.SetActive(false);
			}
		}
		else if( questInfo.status == QUEST_STATUS.COMPLETED) {
			in_ProgressLabel.gameObject.SetActive(false);
			completedLabel.gameObject.SetActive(true);
			finishLabel.gameObject.SetActive(false);
			clearObj.SetActive(true);
			disable.SetActive(false);
			shortcut.SetActive(false);
		}
		else {
			in_ProgressLabel.gameObject.SetActive(false);
			completedLabel.gameObject.SetActive(false);
			finishLabel.gameObject.SetActive(true);
			clearObj.SetActive(false);
			disable.SetActive(true);
			shortcut.SetActive(false);
			
			questCategoryLabel.color = ConvertColor(40, 32, 25);
			questRequireCount.color = ConvertColor(40, 32, 25);
		}
	}
	
	public void ShowLockTooltip(string message) 
	{
		// Ignored while the tooltip is already showing, so a second request neither changes the
		// text nor starts a second hide timer.
		if (lockTooltip && lockTooltipLabel && !lockTooltip.activeSelf) {
			lockTooltipLabel.text = message;
			
			lockTooltip.SetActive(true);
			StartCoroutine(AutoDisappearDesc());
		}
	}
	
	private IEnumerator AutoDisappearDesc()
	{
		yield return new WaitForSeconds(2.0f);
		lockTooltip.SetActive(false);
	}
}
