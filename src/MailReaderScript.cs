/*
 * Shows one mail in a popup and lets the user close it, delete it or collect its rewards.
 * Initialize marks an unread mail as read, picks the plain or reward layout, fills the texts,
 * starts an optional image download and rebuilds the reward slots from three templates. Update
 * then refreshes the remaining time and reruns the right-to-left reward layout every frame. Every
 * close goes through PlayClose, which reverses the tween and deactivates the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CSFramework;
using CSFramework.Define;

public class MailReaderScript : MonoBehaviour {

	public UILabel				titleLabel;
	public UILabel				senderLabel;
	public UIScrollView		textScrollView;
	public UIScrollView		textScrollViewForReward;
	public UILabel				remainTimeLabel;
	public UILabel				textLabel;
	public UILabel				textLabelForReward;
	public UITexture			mailImage;
	public UITexture			mailImageForReward;
	public UITweener			openCloseTween;
	public MailScript			mailScript;
	public GameObject			DeleteButton;
	public GameObject			CloseButton;
	public GameObject			RecieveButton;
	
	public GameObject			RewardWidget;
	public UITable				RewardTable;
	public RewardSlot 			goldRewardBase;
	public RewardSlot 			expRewardBase;
	public RewardSlot 			rewardBase;
	public float padding_right = 19f;
	public float goldexp_padding_right = 18f;
	public float background_padding = 27f;
	public GameObject backgroundObj;

	public MailInformation currentMailInfo;
	
	public void Initialize(MailInformation mailInfo)
	{
		// The buttons are re-enabled here because PlayClose disabled them when the previous mail
		// was closed.
		DeleteButton.GetComponent<UIButton>().isEnabled = true;
		RecieveButton.GetComponent<UIButton>().isEnabled = true;
		CloseButton.GetComponent<UIButton>().isEnabled = true;

		if(mailInfo.isRead == false)
		{
			StartCoroutine(UserDataManager.Instance().ReadMail(mailInfo.id));
		}
		
		UIScrollView TargetScrollView = textScrollView;
		UILabel TargetTextLabel = textLabel;

		UITexture TargetImage = mailImage;
		bool BRewardMail = false;
		if(mailInfo.rewards != null && mailInfo.rewards.Count > 0)
		{
			DeleteButton.SetActive(false);
			RecieveButton.SetActive(true);
			textScrollView.gameObject.SetActive(false);
			textScrollViewForReward.gameObject.SetActive(true);
			TargetScrollView = textScrollViewForReward;
			TargetTextLabel = textLabelForReward;
			TargetImage = mailImageForReward;
			RewardWidget.SetActive(true);
			BRewardMail = true;
		}
		else
		{
			DeleteButton.SetActive(true);
			RecieveButton.SetActive(false);
			textScrollView.gameObject.SetActive(true);
			textScrollViewForReward.gameObject.SetActive(false);
			RewardWidget.SetActive(false);
		}
		openCloseTween.PlayForward();
		
		currentMailInfo = mailInfo;
		
		this.titleLabel.text	 = MailSlot.ConvertTitleToString(mailInfo);
		if(senderLabel != null)
		{
			// A nickname that is a localization key is translated; otherwise it is shown as
			// stored.
			senderLabel.text		 = Localization.Exists(mailInfo.sender_nickname) ? Localization.Get(mailInfo.sender_nickname) : mailInfo.sender_nickname;
		}
		if(string.IsNullOrEmpty(mailInfo.msg))
			TargetTextLabel.text	 = titleLabel.text;
		else
			TargetTextLabel.text	 = mailInfo.msg;
		
		if(string.IsNullOrEmpty(mailInfo.ImageURL))
		{
			textLabel.gameObject.SetActive(true);
			TargetImage.gameObject.SetActive(false);
		}
		else
		{
			textLabel.gameObject.SetActive(false);
			TargetImage.gameObject.SetActive(true);
			// The texture is cleared so that the previous mail's image is not shown while the new
			// one downloads.
			TargetImage.mainTexture = null;
			StartCoroutine(LoadImageURL(TargetImage));
		}
		
		TargetScrollView.ResetPosition();

		RewardSlot[] childs = RewardTable.GetComponentsInChildren<RewardSlot>();
		foreach (RewardSlot child in childs)
		{
			// Clones from the previous mail are deactivated before Destroy. Destroy only finishes
			// at the end of the frame, and GetComponentsInChildren skips inactive objects, so the
			// layout pass below does not count these clones.
			if (child != rewardBase && child != goldRewardBase && child != expRewardBase)
			{
				child.gameObject.SetActive(false);
				Destroy(child.gameObject);
			}
		}

		if(BRewardMail == true)
		{
			// Ranks USER_EXP first, GOLD second and everything else last. List.Sort is not stable,
			// so the order within the last group is not kept.
			mailInfo.rewards.Sort((RewardInfo a, RewardInfo b) => {
				int rankA = a.reward == CSDataLibrary.REWARD_TYPE.USER_EXP ? 0 : (a.reward == CSDataLibrary.REWARD_TYPE.GOLD ? 1 : 2);
				int rankB = b.reward == CSDataLibrary.REWARD_TYPE.USER_EXP ? 0 : (b.reward == CSDataLibrary.REWARD_TYPE.GOLD ? 1 : 2);
				return rankA.CompareTo(rankB);
			});

			// The templates are enabled while cloning and during the first layout pass, so that
			// pass includes them, and they are hidden again afterwards.
			rewardBase.gameObject.SetActive(true);
			expRewardBase.gameObject.SetActive(true);
			goldRewardBase.gameObject.SetActive(true);

			foreach(RewardInfo reward in mailInfo.rewards)
			{
				RewardSlot targetSlot = rewardBase;

				if(reward.reward == CSDataLibrary.REWARD_TYPE.GOLD) targetSlot = goldRewardBase;
				if(reward.reward == CSDataLibrary.REWARD_TYPE.USER_EXP) targetSlot = expRewardBase;

				GameObject obj = UtilFunctions.MakeClone(targetSlot.gameObject, false);
				RewardSlot script = obj.GetComponent<RewardSlot>();
				script.Initialize(reward.reward, reward.value0, reward.value1, true);
			}
			
			UpdateGrid();

			rewardBase.gameObject.SetActive(false);
			expRewardBase.gameObject.SetActive(false);
			goldRewardBase.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the bounding box of a widget and all its active descendants in the UI root panel's
	/// local space. Corners follow NGUI's order of bottom-left, top-left, top-right, bottom-right,
	/// and each child's box widens the result through a per-corner min or max.
	/// </summary>
	protected Vector3[] GetUICorners(GameObject obj)
	{
		UIPanel p = UtilFunctions.GetUIRoot().GetComponent<UIPanel>(); 
		Matrix4x4 parentToLocal = p.transform.worldToLocalMatrix;
		UIRect area = obj.GetComponent<UIRect>();
		Vector3[] corners = area.worldCorners;
		
		for (int j = 0; j < 4; ++j)
		{
			corners[j] = parentToLocal.MultiplyPoint3x4(corners[j]);
		}
		
		for(int i = 0, imax = obj.transform.childCount; i < imax; ++i)
		{
			Transform t = obj.transform.GetChild(i);
			if(!t.gameObject.activeSelf)
				continue;
			
			Vector3[] childCorners = GetUICorners(t.gameObject);
			
			corners[0].x = Mathf.Min(corners[0].x, childCorners[0].x);
			corners[0].y = Mathf.Min(corners[0].y, childCorners[0].y);
			
			corners[1].x = Mathf.Min(corners[1].x, childCorners[1].x);
			corners[1].y = Mathf.Max(corners[1].y, childCorners[1].y);
			
			corners[2].x = Mathf.Max(corners[2].x, childCorners[2].x);
			corners[2].y = Mathf.Max(corners[2].y, childCorners[2].y);
			
			corners[3].x = Mathf.Max(corners[3].x, childCorners[3].x);
			corners[3].y = Mathf.Min(corners[3].y, childCorners[3].y);
		}
		return corners;
	}

	/// <summary>
	/// Places active reward slots leftward from x = 0. Right-pivoted slots sit at the running edge,
	/// with goldexp_padding_right added before every one but the first. Other slots are centered
	/// half their width left of the edge, and the first slot also shifts by padding_right. A first
	/// centered slot 60 wide gets toX -30 - 19 = -49 and moves the edge to -79. A following
	/// right-pivoted slot 80 wide then sits at -97 and moves the edge to -177.
	/// </summary>
	private void UpdateGrid()
	{
		RewardSlot[] children = RewardTable.GetComponentsInChildren<RewardSlot>();
		float currentX = 0;
		bool bFirst = true;
		foreach(RewardSlot child in children)
		{
			Vector3[] corners = GetUICorners(child.gameObject);
			float slotwidth = System.Math.Abs(corners[3].x - corners[0].x);
			float toX = currentX;
			UIWidget widget =child.gameObject.GetComponent<UIWidget>();
			if(widget.pivot == UIWidget.Pivot.Right || widget.pivot == UIWidget.Pivot.BottomRight || widget.pivot == UIWidget.Pivot.TopRight)
			{
				if(bFirst == false)
				{
					currentX -= goldexp_padding_right;
				}
				toX = currentX;
			}
			else
			{
				toX = currentX - slotwidth * 0.5f;
			}
			if(bFirst == true)
			{
				toX -= padding_right;
				currentX -= padding_right;
				bFirst = false;
			}
			
			currentX -= slotwidth;
			child.transform.localPosition = new Vector3(toX, child.transform.localPosition.y, child.transform.localPosition.z ); 
			
		}
		//	backgroundObj set
		Vector3[] bg_corners = GetUICorners(backgroundObj);
		float bg_width = System.Math.Abs(bg_corners[3].x - bg_corners[0].x);
		// The background sits past the last slot by its own width plus background_padding. With
		// the edge at -177, a background 100 wide and padding of 27, it lands at -304.
		float offset = currentX - bg_width - background_padding;
		
		backgroundObj.transform.localPosition = new Vector3(offset, backgroundObj.transform.localPosition.y, backgroundObj.transform.localPosition.z);
	}
	
	private IEnumerator LoadImageURL(UITexture image)
	{
		Texture2D texture = null;
		// The download coroutine hands back the texture through the callback, and the widget is
		// then resized to the texture's pixel size.
		yield return StartCoroutine(AssetBundleManager.Instance().GetImageFromURL(currentMailInfo.ImageURL, delegate(Texture2D r) 
		{
			texture = r;
		} ));
		
		image.width = texture.width;
		image.height = texture.height;
		image.mainTexture = texture;
	}
	
	public void OnTouchImage()
	{
		Application.OpenURL(currentMailInfo.LinkURL_ANDROID);
	}

	public void OnCloseButton()
	{
		this.PlayClose();
	}
	
	public void OnDeleteButton()
	{
		this.mailScript.OnDelete(this.currentMailInfo.id);
		this.PlayClose();
	}
	
	private void PlayClose()
	{
		// The buttons are disabled so none of them can fire again while the closing tween plays.
		DeleteButton.GetComponent<UIButton>().isEnabled = false;
		RecieveButton.GetComponent<UIButton>().isEnabled = false;
		CloseButton.GetComponent<UIButton>().isEnabled = false;
		openCloseTween.PlayReverse();
		// InvokeClose runs by name once the tween's duration has passed.
		this.Invoke("InvokeClose", openCloseTween.duration);
	}
	
	private void InvokeClose()
	{
		this.gameObject.SetActive(false);
	}
	
	public void OnRecieveButton()
	{
		this.mailScript.OnMailReceive(currentMailInfo);
		this.PlayClose();
	}
	
	protected void UpdateRemainTime()
	{
		long ticks = currentMailInfo.ExpiredTS.Ticks - UserDataManager.Instance().Now.Ticks;
		// Once the mail has expired, the label keeps its last text.
		if (ticks <= 0)
		{
			return;
		}
		
		System.TimeSpan diff = new System.TimeSpan(currentMailInfo.ExpiredTS.Ticks - UserDataManager.Instance().Now.Ticks);
		
		if(this.remainTimeLabel != null)
		{
			string d = string.Empty;
			string h = string.Empty;
			string m = string.Empty;

			if(diff.Days > 0)
			{
				d = string.Format(Localization.Get("Text_Mail_Days"), diff.Days);
			}
			
			if(diff.Hours > 0)
			{
				h = string.Format(Localization.Get("Text_Mail_Hours"), diff.Hours);
			}
			
			// Minutes appear only when there is no days part, and less than a minute still shows
			// 1. For 2 days, 3 hours and 10 minutes, only the days and hours parts are filled.
			if(string.IsNullOrEmpty(d))
			{
				if(diff.Minutes > 0)
				{
					m = string.Format(Localization.Get("Text_Mail_Minutes"), diff.Minutes);
				}
				else
				{
					m = string.Format(Localization.Get("Text_Mail_Minutes"), 1);
				}
			}
			
			remainTimeLabel.text = string.Format(Localization.Get("Text_Mail_RemainTime"), d, h, m );
		}
	}

	private void Update()
	{
		UpdateRemainTime();
		UpdateGrid();
	}
};
