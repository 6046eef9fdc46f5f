/*
 * Shows one notice in a popup and remembers which notices the user hid for the rest of the day.
 * Initialize stores the notice and starts NoticePopup, which fills in either an image downloaded
 * from the notice's URL or its text. It then shows a read-more button only when an Android link
 * exists and reveals the container. The not-today toggle saves or removes an entry in a JSON
 * string kept under the NoticeReadData key, which the static IsNotToday checks against the current
 * date from UserDataManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class NoticeScript : MonoBehaviour {
	public class NoticeReadInfo
	{
		public long notice_id;
		public System.DateTime noReadDay;
		/// <summary>
		/// Builds the JSON by hand, e.g. {"notice_id":42,"noReadDay":"..."}, with the date written
		/// through DateTime.ToString.
		/// </summary>
		public string JSON_STRING
		{
			get
			{
				string json = string.Empty;
				json += "{";
				json += "\"notice_id\":" + notice_id.ToString() +",";
				json += "\"noReadDay\":\"" + noReadDay.ToString() + "\"";
				json += "}";
				return json;
			}
		}
	}

	public class NoticeReadInfos
	{
		public Dictionary<string, NoticeReadInfo> noticeInfos;
		public string JSON_STRING
		{
			get
			{
				string json = string.Empty;
				json += "{";
                json += "\"noticeInfos\":{";

				if(noticeInfos != null)
				{
					bool bFirst = true;
					// A comma goes before every entry but the first, giving e.g.
					// {"noticeInfos":{"42":{...},"57":{...}}}, the shape LoadNotTodayData reads
					// back with JsonMapper.
					foreach(KeyValuePair<string, NoticeReadInfo> item in noticeInfos)
					{
						if(!bFirst)
						{
							json += ",";
						}

                        if (bFirst)
                        {
                            bFirst = false;
                        }

						json += "\"" + item.Key.ToString() + "\":";
                        json += item.Value.JSON_STRING;
                    }
				}

                json += "}";

                json += "}";
				return json;
			}
		}
	}


    public GameObject noticeContainer = null;
    public UILabel TextContentLabel = null;
    public GameObject ImageURLContainer = null;
    public UITexture ImageURLTexture = null;

    public UITweener opencloseTween = null;
    public UIToggle noticeToggle = null;

    public UIButton readMoreBtn = null;

	protected NoticeInformation currentNotice = null;

	protected bool bNoTween = false;

    public void Initialize(NoticeInformation noticeInfo, bool bNoTween)
    {
		this.bNoTween = bNoTween;

        // Unchecks the not-today toggle before the popup is filled, so each shown notice starts
        // unchecked.
        noticeToggle.value = false;
        currentNotice = noticeInfo;
        StartCoroutine(NoticePopup());
    }
	
    protected IEnumerator NoticePopup()
    {
        // Keeps the container hidden while the image downloads, so the popup appears only once its
        // content is set.
        noticeContainer.SetActive(false);

		bool bImageURL = !string.IsNullOrEmpty(currentNotice.ImageURL);
		bool bLinkURL = !string.IsNullOrEmpty(currentNotice.LinkURL_ANDROID);

        if (bImageURL)
        {
			Texture2D texture = null;
			// Waits for the download coroutine to finish; the callback hands back the texture,
			// which can stay null, so the size is copied only when one arrives.
			yield return StartCoroutine(AssetBundleManager.Instance().GetImageFromURL(currentNotice.ImageURL,
				(r)=>{
				texture = r;
			}));

			ImageURLContainer.SetActive(true);
			TextContentLabel.gameObject.SetActive(false);
            ImageURLTexture.mainTexture = texture;
			if(texture != null)
			{
	            ImageURLTexture.width = texture.width;
	            ImageURLTexture.height = texture.height;
			}
        }
        else
        {
			ImageURLContainer.SetActive(false);

			TextContentLabel.gameObject.SetActive(true);
            TextContentLabel.text = currentNotice.msg;
        }
			

		if(readMoreBtn)
		{
			readMoreBtn.gameObject.SetActive(bLinkURL);
		}


        noticeContainer.SetActive(true);

		// With bNoTween set, the container simply appears without playing the open tween.
		if(!bNoTween)
			opencloseTween.PlayForward();

        yield return null;
    }

    public void OnClose()
    {
        InvokeClose();
    }

    protected void InvokeClose()
    {
		gameObject.SetActive(false);
    }

    public void OnReadMore()
    {
        string url = currentNotice.LinkURL_ANDROID;

        if (!string.IsNullOrEmpty(url))
        {
            UtilFunctions.OpenWebView(url, currentNotice.title);
		}
	}

	public void OnToggleNotToday(UIToggle toggle)
	{
		// Checking the toggle records today's date for this notice and deactivates the popup;
		// unchecking drops the entry.
		if(toggle.value)
		{
			SaveNotToday(currentNotice);
			OnClose();
		}
		else
		{
			RemoveNotToday(currentNotice);
		}
	}

	/// <summary>
	/// Returns null when nothing is stored, the stored string is empty, or parsing fails; a failed
	/// parse also overwrites the stored value with an empty string, so later loads return null
	/// early.
	/// </summary>
	protected static NoticeReadInfos LoadNotTodayData()
	{
		if(PlayerPrefsScript.HasKey(@"NoticeReadData"))
		{
			string noticeReadDataString = PlayerPrefsScript.GetString(@"NoticeReadData", null);
			if (!string.IsNullOrEmpty(noticeReadDataString))
			{
				try
				{
					return JsonMapper.ToObject<NoticeReadInfos>(noticeReadDataString);
				}
				catch (System.Exception e)
				{
					Debug.Log(e.ToString());
					PlayerPrefsScript.SetString(@"NoticeReadData", string.Empty);
				}
			}
		}

		return null;
	}

	public static bool IsNotToday(NoticeInformation notice)
	{
		NoticeReadInfos noticeReadInfos = LoadNotTodayData();
		if(noticeReadInfos != null && noticeReadInfos.noticeInfos != null)
		{
			if(noticeReadInfos.noticeInfos.ContainsKey(notice.id.ToString()))
			{
				NoticeReadInfo readInfo = noticeReadInfos.noticeInfos[notice.id.ToString()];
				// Matches only the calendar day, not the time: a notice hidden at 23:50 stays
				// hidden until midnight by Now, and at 00:10 the next day this returns false.
				if(readInfo.noReadDay.Year == UserDataManager.Instance().Now.Year
					&& readInfo.noReadDay.Month == UserDataManager.Instance().Now.Month
                    && readInfo.noReadDay.Day == UserDataManager.Instance().Now.Day)
				{
					return true;
				}
			}
		}

		return false;
	}

	public static void SaveNotToday(NoticeInformation notice)
	{
        NoticeReadInfos noticeReadInfos = LoadNotTodayData();
		if(noticeReadInfos != null && noticeReadInfos.noticeInfos != null)
		{
            // Drops entries from any other day before saving, so the stored data holds only
            // notices hidden on the current day.
            List<string> removeKeys = new List<string>();
            foreach (KeyValuePair<string, NoticeReadInfo> item in noticeReadInfos.noticeInfos)
            {
                NoticeReadInfo readInfo = item.Value;
                if (readInfo.noReadDay.Year != UserDataManager.Instance().Now.Year
                    || readInfo.noReadDay.Month != UserDataManager.Instance().Now.Month
                    || readInfo.noReadDay.Day != UserDataManager.Instance().Now.Day)
                {
                    removeKeys.Add(item.Key);
                }
            }

            foreach (string key in removeKeys)
            {
                noticeReadInfos.noticeInfos.Remove(key);
            }
        }
		else
		{
			noticeReadInfos = new NoticeReadInfos(){ noticeInfos = new Dictionary<string, NoticeReadInfo>() };
		}


        NoticeReadInfo noreadInfo = new NoticeReadInfo(){ notice_id = notice.id, noReadDay = UserDataManager.Instance().Now };

        // Keys are the notice id as a string; a repeat save for the same notice only refreshes its
        // date.
        if (noticeReadInfos.noticeInfos.ContainsKey(notice.id.ToString()) == false)
        {
            noticeReadInfos.noticeInfos.Add(notice.id.ToString(), noreadInfo);
		}
        else
        {
            noticeReadInfos.noticeInfos[notice.id.ToString()].noReadDay = UserDataManager.Instance().Now;
		}

		PlayerPrefsScript.SetString(@"NoticeReadData", noticeReadInfos.JSON_STRING);
	}

	public static void RemoveNotToday(NoticeInformation notice)
	{
		if(notice == null)
		{ return; }

        // Looks up the entry by the same id string that SaveNotToday uses as its key.
        NoticeReadInfos noticeReadInfos = LoadNotTodayData();
		if(noticeReadInfos != null && noticeReadInfos.noticeInfos.ContainsKey(notice.id.ToString()))
		{
			noticeReadInfos.noticeInfos.Remove(notice.id.ToString());
		}
	}
}
