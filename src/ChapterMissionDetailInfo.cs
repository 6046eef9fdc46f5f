/*
 * Fills a quest detail panel from a QuestInformation and tweens it open. OnClose plays the tween
 * in reverse and deactivates the object after the tween's duration; bClosing blocks repeated
 * closes until the next Initialize.
 */
using UnityEngine;

public class ChapterMissionDetailInfo : MonoBehaviour 
{
	public UILabel title;
    public UILabel content;
    public UILabel summary;
	public UISprite progress;
	public UILabel progressLabel;
	public UITweener opencloseTween;
	
	protected bool bClosing;
	protected QuestInformation currentInfo;
	
	public GameObject CloseBtn;
	protected int HistoryStage = 0;
	
	public void Initialize(QuestInformation info)
	{
		currentInfo = info;
		title.text = Localization.Get(info.proto.NameDesc);
        content.text = Localization.Get(info.proto.ContentDesc);
        summary.text = Localization.Get(info.proto.SummaryDesc);
		// Progress is count over require_cnt: 3 of 4 fills 0.75. A require_cnt of 0 gives infinity
		// or NaN rather than an exception.
		float fProgress = info.count / (float)info.proto.require_cnt;
		progress.fillAmount = fProgress;
		progressLabel.text = info.count.ToString() + " / " + info.proto.require_cnt;
		
		opencloseTween.PlayForward();
		bClosing = false;
	}
	
	public void OnClose()
	{
		if(bClosing)
			return;
		
		bClosing = true;
		opencloseTween.PlayReverse();
		Invoke("InvokeClose", opencloseTween.duration);
	}
	
	private void InvokeClose()
	{
		gameObject.SetActive(false);
	}
}
