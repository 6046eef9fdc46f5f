/*
 * Loads three event tables into the lists EventInfoDatas, EventRewardDatas and EventTriggerDatas
 * from three sources: bundled CSV game data, encoded CSV text decoded with EventCSVDecodeKey, or
 * per-record JSON strings taken from the server's event_resource object. ReadEventData sends the
 * event_version from the cached EventInfoData.json to UserDataManager.GetEventText. It then
 * rebuilds all three tables either from that cache or from the fresh text, and rewrites the cache
 * in the second case. CheckDownloadFileList compares server hashes with downloadCSVMD5Key, which
 * GetDownloadFileMD5 fills from cached files, downloads the encoded CSVs that changed and reloads
 * the matching tables. Every loader clears its list first, so the last loader run decides the
 * contents. The trigger loaders rebuild combined stage data after filling their list, while
 * lookups scan the lists in order.
 */
using EventHandlerClass;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System;
using LitJson;
using UnityEngine;



public partial class GameDataTable : MonoBehaviour
{
	/// <summary>
	/// Key passed to NetworkUtilFunctions.DecodeString and DecodeByte for every encoded event CSV,
	/// whether it comes from a download or from the temporary cache.
	/// </summary>
	const string EventCSVDecodeKey = "CSV_DECODE_KEY_PLACEHOLDER";

	#region EventInfoData
	/// <summary>
	/// Reads the bundled EventInfoData CSV and turns each row into one EventInfoData. A row whose
	/// parsing throws FormatException is logged and dropped, and the remaining rows still load.
	/// </summary>
	public void Initialize_EventInfoDataTable()
	{
		System.GC.Collect();

		UnityEngine.Debug.LogWarning("[Initialize_EventInfoDataTable] Load csv file");		
		string loadCSVText = AssetBundleManager.Instance().LoadGameData("EventInfoData");
		if (string.IsNullOrEmpty(loadCSVText))
		{
			throw new Exception("EventInfoData.csv is null");
		}
		
		CSDataLibrary.CSVReader LoadData = CSDataLibrary.CSVReader.LoadCSV(loadCSVText, true);		

		// Cleared only after the CSV text was found, so an empty or missing CSV throws above and
		// the previous rows stay in place.
		EventInfoDatas.Clear();

		for (int index = 0; index < LoadData.ROWS; ++index)
		{
			try
			{
				EventInfoData _data = new EventInfoData();
				_data.EventID = LoadData.GetData(index, "event_id");
				_data.EventType = LoadData.GetData(index, "event_type");
				_data.EventStartDate = LoadData.GetData(index, "start_date");
				_data.EventEndDate = LoadData.GetData(index, "end_date");
				_data.URL = LoadData.GetData(index, "url");
				_data.ButtonPosition = LoadData.GetDataInt(index, "button_position");

				// The same event_type column is stored twice: as the raw string in EventType and
				// as the EVENT_KIND value used by the kind lookup below.
				_data.EventKind = LoadData.GetDataEnum<EVENT_KIND>(index, "event_type");

				EventInfoDatas.Add(_data);
			}
			catch (FormatException e)
			{
				UnityEngine.Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// Same row mapping as the bundled loader, but the text is encoded. With no argument it reads
	/// the cached file; with text, as CheckDownloadFileList passes a fresh download, it decodes
	/// that text instead.
	/// </summary>
	public void Initialize_EventInfoDataTable_Decoding(string _text = null)
	{
		string loadText = string.Empty;

		if (_text == null)
		{
			// This name must match the file name CheckDownloadFileList writes into
			// temporaryCachePath, or the no-argument load reads a different file.
			string csPath = string.Format("{0}/{1}", Application.temporaryCachePath, "EventInfoData.csv.php");
			StreamReader incodeText = File.OpenText(csPath);

			loadText = NetworkUtilFunctions.DecodeString(incodeText.ReadToEnd(), EventCSVDecodeKey);
		}
		else
		{
			loadText = NetworkUtilFunctions.DecodeString(_text, EventCSVDecodeKey);
		}

		CSDataLibrary.CSVReader LoadData = CSDataLibrary.CSVReader.LoadCSV(loadText, false);

		EventInfoDatas.Clear();

		for (int index = 0; index < LoadData.ROWS; ++index)
		{
			try
			{
				EventInfoData _data = new EventInfoData();
				_data.EventID = LoadData.GetData(index, "event_id");
				_data.EventType = LoadData.GetData(index, "event_type");
				_data.EventStartDate = LoadData.GetData(index, "start_date");
				_data.EventEndDate = LoadData.GetData(index, "end_date");
				_data.URL = LoadData.GetData(index, "url");
				_data.ButtonPosition = LoadData.GetDataInt(index, "button_position");

				_data.EventKind = LoadData.GetDataEnum<EVENT_KIND>(index, "event_type");

				EventInfoDatas.Add(_data);
			}
			catch (FormatException e)
			{
				UnityEngine.Debug.LogError(e.ToString());
			}
		}		
	}

	/// <summary>
	/// Builds one EventInfoData per JSON string, using the first maxCount entries of _text. Fields
	/// are filled by position: the nth token with a non-null Value, in the reader's order, goes to
	/// the nth field. A token whose Value is null does not advance iPosition, so every later value
	/// moves up one slot.
	/// </summary>
	public void Initialize_EventInfoServerData(string[] _text, int maxCount)
	{
		EventInfoDatas.Clear();

		// for each
		int iPosition = 0;
		// maxCount 0 leaves the list empty because it was already cleared.
		for (int i = 0; i < maxCount; ++i)
		{
			LitJson.JsonReader iterator = new LitJson.JsonReader(_text[i]);
			EventInfoData _data = new EventInfoData();
			while (iterator.Read())
			{
				if (iterator.Value != null)
				{
					if (iPosition == 0)
					{
						_data.EventID = iterator.Value.ToString();
					}
					else if (iPosition == 1)
					{
						_data.EventType = iterator.Value.ToString();

						_data.EventKind = EVENT_KIND.NONE;
						// Compares each enum name in upper case with the raw value, so a value not
						// written in upper case matches nothing and EventKind stays NONE.
						foreach (EVENT_KIND _type in Enum.GetValues(typeof(EVENT_KIND)))
						{
							if (_type.ToString().ToUpper() == iterator.Value.ToString())
							{
								_data.EventKind = _type;
								break;
							}
						}
					}
					else if (iPosition == 2)
						_data.EventStartDate = iterator.Value.ToString();
					else if (iPosition == 3)
						_data.EventEndDate = iterator.Value.ToString();
					else if (iPosition == 4)
						_data.URL = iterator.Value.ToString();
					else if (iPosition == 5)
					{
						int _value = 0;
						// A non-integer value leaves ButtonPosition at whatever the new
						// EventInfoData holds by default.
						if (int.TryParse(iterator.Value.ToString(), out _value))
							_data.ButtonPosition = _value;
					}

					iPosition++;
				}
			}			

			EventInfoDatas.Add(_data);
			// Reset so the next record's fields count again from position 0.
			iPosition = 0;
		}
	}

	/// <summary>
	/// Linear scan that returns the first row with this ID, or null when none matches.
	/// </summary>
	public EventInfoData GetEventInfoData(string eventID)
	{
		for (int i = 0; i < EventInfoDatas.Count; ++i)
		{
			EventInfoData _data = EventInfoDatas[i];
			if (_data.EventID == eventID)
				return _data;
		}

		return null;
	}

	/// <summary>
	/// Clears the caller's list before filling it, so old entries never survive. The return value
	/// says whether any row of this kind was found.
	/// </summary>
	public bool GetEventInfoData(EVENT_KIND eventKind, ref List<EventInfoData> result)
	{
		result.Clear();

		for (int i = 0; i < EventInfoDatas.Count; ++i)
		{
			EventInfoData _data = EventInfoDatas[i];
			if (_data.EventKind == eventKind)
			{
				result.Add(_data);
			}
		}

		return result.Count > 0;
	}

	/// <summary>
	/// Uses UserDataManager's Now as the clock, and each row's IsValid decides whether it counts at
	/// that moment.
	/// </summary>
	public bool GetEventInfoDataOfValidDate(ref List<EventInfoData> result)
	{
		result.Clear();

		DateTime currentTime = UserDataManager.Instance().Now;
		for (int i = 0; i < EventInfoDatas.Count; ++i)
		{
			EventInfoData _data = EventInfoDatas[i];
			if (_data.IsValid(currentTime))
			{
				result.Add(_data);
			}
		}

		return result.Count > 0;
	}

	/// <summary>
	/// recv {"result":"00", "event_version":"070820161400", "event_resource":{"EventInfo":[], "EventTrigger":[], "EventReward":[]}}
	/// </summary>
	public IEnumerator WriteFile(string _json)
	{
		// Overwrites the cache file that ReadEventData parses on its next run, storing the raw
		// server JSON unchanged.
		string path = Application.temporaryCachePath + "/" + "EventInfoData.json";
		StreamWriter file = File.CreateText(path);
		file.WriteLine(_json);
		file.Close();

		yield return null;
	}

	/// <summary>
	/// Parses the server reply and expects event_resource to hold the arrays EventInfo,
	/// EventTrigger and EventReward. Each element is serialised back to a JSON string and passed to
	/// the matching server loader. The coroutine yields a frame between tables and refreshes the
	/// event-new state only after all three are loaded.
	/// </summary>
	public IEnumerator RequestEventData(string _text)
	{
		var getData = LitJson.JsonMapper.ToObject(_text);

		#region EventInfo

		int eventInfoMax = getData["event_resource"]["EventInfo"].Count;
		string[] eventInfoArray = new string[eventInfoMax];
		for (int i = 0; i < eventInfoMax; ++i)
		{
			eventInfoArray[i] = getData["event_resource"]["EventInfo"][i].ToJson();
		}

		Instance().Initialize_EventInfoServerData(eventInfoArray, eventInfoMax);

		yield return null;
		#endregion

		#region EventTrigger

		int triggerMax = getData["event_resource"]["EventTrigger"].Count;
		string[] triggerArray = new string[triggerMax];
		for (int i = 0; i < triggerMax; ++i)
		{
			triggerArray[i] = getData["event_resource"]["EventTrigger"][i].ToJson();
		}

		Instance().Initialize_EventTriggerServerData(triggerArray, triggerMax);

		yield return null;
		#endregion

		#region EventReward

		int rewardMax = getData["event_resource"]["EventReward"].Count;
		string[] rewardArray = new string[rewardMax];
		for (int i = 0; i < rewardMax; ++i)
		{
			rewardArray[i] = getData["event_resource"]["EventReward"][i].ToJson();
		}

		Instance().Initialize_EventRewardServerData(rewardArray, rewardMax);

		#endregion

		// Runs after all three tables hold the new data, so the refresh never sees a mix of old
		// and new tables.
		CachedEventNew.Ins.UpdateEventNewAll();
    }

	/// <summary>
	/// Sends the cached version to the server and acts on the callback's success flag. When it is
	/// false and a cache file existed, all tables are rebuilt from the cache. When it is true, the
	/// tables are rebuilt from the returned text and the cache is then rewritten. When it is false
	/// and there is no cache, nothing changes.
	/// </summary>
	public IEnumerator ReadEventData()
	{
		string cacheFilename = Application.temporaryCachePath + "/" + "EventInfoData.json";

		JsonData getData = null;
		// Stays empty when there is no cache file, the JSON fails to parse, or the event_version
		// key is absent; the empty string is what GetEventText then receives.
		string version = string.Empty;
		bool isFile = false;

		if (File.Exists(cacheFilename))
		{
			isFile = true;
			StreamReader mailFile = File.OpenText(cacheFilename);
			if (mailFile != null)
			{
				try
				{
					getData = LitJson.JsonMapper.ToObject(mailFile.ReadToEnd());

					bool isKey = getData.Keys.Contains("event_version");
					if (isKey)
					{
						version = getData["event_version"].ToString();
					}
				}
				catch (JsonException ex)
				{
					UnityEngine.Debug.Log(ex.ToString());
				}
			}
			mailFile.Close();
		}

		bool reloadFile = false;
		string _text = string.Empty;
		// Waits for the request coroutine to finish; the callback is the only place reloadFile and
		// _text get their values.
		yield return StartCoroutine(UserDataManager.Instance().GetEventText(version, (bool isSuccess, string eventData) =>
		{
			reloadFile = isSuccess;
			_text = eventData;
		}));

		if (!reloadFile)
		{
			// Rebuilds from the cached JSON in the same order as RequestEventData (info, trigger,
			// reward), then refreshes the event-new state.
			if (isFile)
			{
				// for each
				int eventInfoMax = getData["event_resource"]["EventInfo"].Count;
				string[] eventInfoArray = new string[eventInfoMax];
				for (int i = 0; i < eventInfoMax; ++i)
				{
					eventInfoArray[i] = getData["event_resource"]["EventInfo"][i].ToJson();
				}

				Instance().Initialize_EventInfoServerData(eventInfoArray, eventInfoMax);

				// for each
				int triggerMax = getData["event_resource"]["EventTrigger"].Count;
				string[] triggerArray = new string[triggerMax];
				for (int i = 0; i < triggerMax; ++i)
				{
					triggerArray[i] = getData["event_resource"]["EventTrigger"][i].ToJson();
				}

				Instance().Initialize_EventTriggerServerData(triggerArray, triggerMax);

				// for each
				int rewardMax = getData["event_resource"]["EventReward"].Count;
				string[] rewardArray = new string[rewardMax];
				for (int i = 0; i < rewardMax; ++i)
				{
					rewardArray[i] = getData["event_resource"]["EventReward"][i].ToJson();
				}

				Instance().Initialize_EventRewardServerData(rewardArray, rewardMax);

				CachedEventNew.Ins.UpdateEventNewAll();
            }
        }
		else
		{
			// Set before the new data is parsed.
			bRequestEventInfo = true;
			yield return StartCoroutine(RequestEventData(_text));
			// The tables from the new text are loaded before the cache file is rewritten with that
			// same text.
			yield return StartCoroutine(WriteFile(_text));
		}
	}

	/// <summary>
	/// Asks the server for the event CSV list. The reply's csv object maps each name in
	/// downloadCSVArray to a hash, and csv_url gives the URL's middle part. A name whose hash is
	/// unknown or different is downloaded, saved to the cache, loaded and has its hash recorded. A
	/// name with an equal hash is loaded from the cache, but only on the first call.
	/// </summary>
	public IEnumerator CheckDownloadFileList()
	{
		bool bSuccess = false;
		string _text = string.Empty;
		yield return StartCoroutine(UserDataManager.Instance().GetEventLocalizationURL((bool isSuccess, string eventData) =>
		{
			bSuccess = isSuccess;
			_text = eventData;
		}));

		if (bSuccess)
		{
			List<KeyValuePair<string, string>> downloadFileList = new List<KeyValuePair<string, string>>();	
			List<string> loadFileList = new List<string>();

			var getData = LitJson.JsonMapper.ToObject(_text);
			var len = downloadCSVArray.Length;
			for (int i = 0; i < len; ++i)
			{
				string strValue = getData["csv"][downloadCSVArray[i]].ToString();

				// A name with no stored hash counts as new and is always downloaded.
				if (strValue != null )
				{
					if (downloadCSVMD5Key.ContainsKey(downloadCSVArray[i]))
					{
						string dicValue = downloadCSVMD5Key[downloadCSVArray[i]];
						if (!strValue.Equals(dicValue))
						{
							downloadFileList.Add(new KeyValuePair<string, string>(downloadCSVArray[i], strValue));
						}
						else
						{													
							// Equal hashes queue a cache load only while isFirstLoadDownDataTable
							// is true; later calls skip these files.
							if (isFirstLoadDownDataTable)
							{
								loadFileList.Add(downloadCSVArray[i]);
							}							
						}
					}
					else
					{
						downloadFileList.Add(new KeyValuePair<string, string>(downloadCSVArray[i], strValue));
					}
				}
			}
			
			// Cleared after the first successful reply, whatever was downloaded or loaded.
			if(isFirstLoadDownDataTable)
			{
				isFirstLoadDownDataTable = false;
			}

			string urlMiddleName = getData["csv_url"].ToString();
			// The download base is serverUrl with its last nine characters removed.
			string subServerUrl = AssetBundleManager.Instance().serverUrl.Substring(0, AssetBundleManager.Instance().serverUrl.Length - 9);

			string log = string.Empty;
			if (downloadFileList.Count > 0)
			{
				log += "DownLoad File - ";
				for(int i = 0; i < downloadFileList.Count; ++i)
				{
					log += downloadFileList[i].Key;
					log += ", ";
				}
				UnityEngine.Debug.Log(log);
			}

			if (downloadFileList.Count > 0)
			{
				for (int i = 0; i < downloadFileList.Count; ++i)
				{
					// Plain concatenation with no separator added: prefix, then csv_url, then the
					// file name, so csv_url must carry any slashes it needs.
					string strURL = string.Format("{0}{1}{2}", subServerUrl, urlMiddleName, downloadFileList[i].Key);

					BestHTTP.HTTPRequest www = new BestHTTP.HTTPRequest(new System.Uri(strURL));
					www.DisableCache = true;
					www.UseStreaming = false;

					// The coroutine polls once per frame until the request state reaches Finished
					// or a later state.
					www.Send();
					while (www.State < BestHTTP.HTTPRequestStates.Finished)
					{
						yield return null;
					}

					// A failed or empty download is skipped without recording its hash, so the
					// next call sees it as changed and tries again.
					if (www.State != BestHTTP.HTTPRequestStates.Finished || www.Response == null)
					{
						continue;
					}

					string csPath = string.Format("{0}/{1}", Application.temporaryCachePath, downloadFileList[i].Key);

					// Saves the encoded bytes unchanged, so GetDownloadFileMD5 and the no-argument
					// loaders later read the same content that was hashed and loaded here.
					System.IO.File.WriteAllBytes(csPath, www.Response.Data);

					yield return null;

					// Routes each file by name to its loader. The Localization file is decoded to
					// bytes for Localization.LoadCSV, and a name not listed here is saved and
					// hashed but not loaded.
					if (downloadFileList[i].Key == "Localization_EVENT.csv.php")
					{
						byte[] byteAfter = NetworkUtilFunctions.DecodeByte(www.Response.DataAsText, EventCSVDecodeKey);
						Localization.LoadCSV(byteAfter, true);
					}
					else if (downloadFileList[i].Key == "EventInfoData.csv.php")
					{
						Initialize_EventInfoDataTable_Decoding(www.Response.DataAsText);
					}
					else if (downloadFileList[i].Key == "EventTriggerData.csv.php")
					{
						Initialize_EventTriggerDataTable_Decoding(www.Response.DataAsText);
					}
					else if (downloadFileList[i].Key == "EventRewardData.csv.php")
					{
						Initialize_EventRewardDataTable_Decoding(www.Response.DataAsText);
					}


					// Records the server's hash only after the file was saved and loaded; the next
					// call compares against this value.
					if (downloadCSVMD5Key.ContainsKey(downloadFileList[i].Key))
					{
						downloadCSVMD5Key[downloadFileList[i].Key] = downloadFileList[i].Value;
					}
					else
					{
						downloadCSVMD5Key.Add(downloadFileList[i].Key, downloadFileList[i].Value);
					}
					
				}
			}

			// Loads the files queued on the first call from the cache; a queued file that is no
			// longer on disk is skipped.
			for (int i = 0; i < loadFileList.Count; ++i)
			{
				string csPath = string.Format("{0}/{1}", Application.temporaryCachePath, loadFileList[i]);
				if (File.Exists(csPath))
				{
					if (loadFileList[i] == "Localization_EVENT.csv.php")
					{
						StreamReader incodeText = File.OpenText(csPath);
						byte[] byteAfter = NetworkUtilFunctions.DecodeByte(incodeText.ReadToEnd(), EventCSVDecodeKey);
						Localization.LoadCSV(byteAfter, true);
					}
					else if (loadFileList[i] == "EventInfoData.csv.php")
					{
						Initialize_EventInfoDataTable_Decoding(null);
					}
					else if (loadFileList[i] == "EventTriggerData.csv.php")
					{
						Initialize_EventTriggerDataTable_Decoding(null);
					}
					else if (loadFileList[i] == "EventRewardData.csv.php")
					{
						Initialize_EventRewardDataTable_Decoding(null);
					}
				}
			}
			// The event-new refresh and bRequestEventInfo happen only if at least one table or the
			// localization was loaded by this call.
			if(downloadFileList.Count > 0 || loadFileList.Count > 0)
			{
				CachedEventNew.Ins.UpdateEventNewAll();
				bRequestEventInfo = true;
			}

			downloadFileList.Clear();
			loadFileList.Clear();
		}
		yield return null;
	}

	/// <summary>
	/// Seeds downloadCSVMD5Key with the MD5 of each cached event CSV. The values are compared as
	/// strings with the server's hashes, so an unchanged file is not downloaded again. A file
	/// missing from the cache gets no entry, and CheckDownloadFileList then treats it as new.
	/// </summary>
	void GetDownloadFileMD5()
	{
		int len = downloadCSVArray.Length;
		for (int i = 0; i < len; ++i)
		{
			string csPath = string.Format("{0}/{1}", Application.temporaryCachePath, downloadCSVArray[i]);
			if (File.Exists(csPath))
			{
				string md5 = string.Empty;
				BuildAssetBundleInfo.GetFileMD5(csPath, out md5);

				if (Instance().downloadCSVMD5Key.ContainsKey(downloadCSVArray[i]))
				{
					Instance().downloadCSVMD5Key[downloadCSVArray[i]] = md5;
				}
				else
				{
					Instance().downloadCSVMD5Key.Add(downloadCSVArray[i], md5);
				}
			}
		}
	}

	#endregion

	#region EventRewardData
	/// <summary>
	/// Reads the bundled EventRewardData CSV. Column type0 becomes RewardType, and type1, type2 and
	/// value fill RewardValue0 to RewardValue2. A row that throws FormatException is logged and
	/// dropped.
	/// </summary>
	public void Initialize_EventRewardDataTable()
	{
		System.GC.Collect();

		UnityEngine.Debug.LogWarning("[Initialize_EventRewardDataTable] Load csv file");
		string loadCSVText = AssetBundleManager.Instance().LoadGameData("EventRewardData");
		if (string.IsNullOrEmpty(loadCSVText))
		{
			throw new Exception("EventRewardData.csv is null");
		}
		
		// EventRewardDatas is cleared only after this point, so a missing CSV throws earlier and
		// keeps the old rows.
		CSDataLibrary.CSVReader LoadData = CSDataLibrary.CSVReader.LoadCSV(loadCSVText, true);

		EventRewardDatas.Clear();

		for (int index = 0; index < LoadData.ROWS; ++index)
		{
			try
			{
				EventRewardData _data = new EventRewardData();
				_data.EventID = LoadData.GetData(index, "event_id");
				_data.RewardID = LoadData.GetData(index, "reward_id");
				_data.Group = LoadData.GetDataInt(index, "group");
				_data.RewardType = LoadData.GetDataEnum<CSDataLibrary.REWARD_TYPE>(index, "type0");
				_data.RewardValue0 = LoadData.GetData(index, "type1");
				_data.RewardValue1 = LoadData.GetData(index, "type2");
				_data.RewardValue2 = LoadData.GetData(index, "value");
				_data.MailText = LoadData.GetData(index, "mail_text");
				_data.RewardText = LoadData.GetData(index, "reward_text");
				_data.RewardIcon = LoadData.GetData(index, "reward_icon");

				EventRewardDatas.Add(_data);
			}
			catch (FormatException e)
			{
				UnityEngine.Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// Encoded counterpart of the reward loader. With no argument it reads EventRewardData.csv.php
	/// from the cache; otherwise it decodes the given download.
	/// </summary>
	public void Initialize_EventRewardDataTable_Decoding(string _text = null)
	{
		string loadText = string.Empty;

		if (_text == null)
		{
			string csPath = string.Format("{0}/{1}", Application.temporaryCachePath, "EventRewardData.csv.php");
			StreamReader incodeText = File.OpenText(csPath);

			loadText = NetworkUtilFunctions.DecodeString(incodeText.ReadToEnd(), EventCSVDecodeKey);
		}
		else
		{
			loadText = NetworkUtilFunctions.DecodeString(_text, EventCSVDecodeKey);
		}

		CSDataLibrary.CSVReader LoadData = CSDataLibrary.CSVReader.LoadCSV(loadText, false);

		EventRewardDatas.Clear();

		for (int index = 0; index < LoadData.ROWS; ++index)
		{
			try
			{
				EventRewardData _data = new EventRewardData();
				_data.EventID = LoadData.GetData(index, "event_id");
				_data.RewardID = LoadData.GetData(index, "reward_id");
				_data.Group = LoadData.GetDataInt(index, "group");
				_data.RewardType = LoadData.GetDataEnum<CSDataLibrary.REWARD_TYPE>(index, "type0");
				_data.RewardValue0 = LoadData.GetData(index, "type1");
				_data.RewardValue1 = LoadData.GetData(index, "type2");
				_data.RewardValue2 = LoadData.GetData(index, "value");
				_data.MailText = LoadData.GetData(index, "mail_text");
				_data.RewardText = LoadData.GetData(index, "reward_text");
				_data.RewardIcon = LoadData.GetData(index, "reward_icon");

				EventRewardDatas.Add(_data);
			}
			catch (FormatException e)
			{
				UnityEngine.Debug.LogError(e.ToString());
			}
		}
	}

	/// <summary>
	/// Fills reward rows by position like the other server loaders, using ten slots. Slot 0 is
	/// EventID, slot 1 RewardID, slot 2 Group, slot 3 RewardType, slots 4 to 6 the three values,
	/// and slots 7 to 9 mail text, reward text and icon.
	/// </summary>
	public void Initialize_EventRewardServerData(string[] _text, int maxCount)
	{
		EventRewardDatas.Clear();

		// Returns after the clear, so an empty input leaves an empty list.
		if (maxCount < 1)
			return;

		// for each
		int iPosition = 0;
		for (int i = 0; i < maxCount; ++i)
		{
			EventRewardData _data = new EventRewardData();
			LitJson.JsonReader iterator = new LitJson.JsonReader(_text[i]);
			while (iterator.Read())
			{
				if (iterator.Value != null)
				{
					if (iPosition == 0)
						_data.EventID = iterator.Value.ToString();
					else if (iPosition == 1)
						_data.RewardID = iterator.Value.ToString();
					else if (iPosition == 2)
					{
						int _value = 0;
						// TryParse sets _value to 0 on failure, so a non-numeric group becomes 0,
						// which GetEventRewardDataByGroupOnce treats as ungrouped.
						int.TryParse(iterator.Value.ToString(), out _value);
						_data.Group = _value;
					}
					else if (iPosition == 3)
					{
						_data.RewardType = CSDataLibrary.REWARD_TYPE.NONE;
						// Only an upper-case value matching an enum name sets RewardType; anything
						// else stays NONE.
						foreach (CSDataLibrary.REWARD_TYPE _type in Enum.GetValues(typeof(CSDataLibrary.REWARD_TYPE)))
						{
							if (_type.ToString().ToUpper() == iterator.Value.ToString())
							{
								_data.RewardType = _type;
								break;
							}
						}
					}
					else if (iPosition == 4)
						_data.RewardValue0 = iterator.Value.ToString();
					else if (iPosition == 5)
						_data.RewardValue1 = iterator.Value.ToString();
					else if (iPosition == 6)
						_data.RewardValue2 = iterator.Value.ToString();
					else if (iPosition == 7)
						_data.MailText = iterator.Value.ToString();
					else if (iPosition == 8)
						_data.RewardText = iterator.Value.ToString();
					else if (iPosition == 9)
						_data.RewardIcon = iterator.Value.ToString();

					iPosition++;
				}
			}
			EventRewardDatas.Add(_data);
			iPosition = 0;
		}
	}

	/// <summary>
	/// Clears result, then collects every row whose event ID and reward ID both compare equal.
	/// Returns true if at least one was found.
	/// </summary>
	public bool GetEventRewardData(string eventID, string rewardID, ref List<EventRewardData> result)
	{
		result.Clear();

		for (int i = 0; i < EventRewardDatas.Count; ++i)
		{
			EventRewardData _data = EventRewardDatas[i];
			if (_data.EventID.CompareTo(eventID) == 0 && _data.RewardID.CompareTo(rewardID) == 0)
			{
				result.Add(_data);
			}
		}

		return result.Count > 0;
	}

	/// <summary>
	/// Single-row form: result is set to null first and then to the first match, so false means no
	/// row matched.
	/// </summary>
	public bool GetEventRewardData(string eventID, string rewardID, ref EventRewardData result)
	{
		result = null;

		for (int i = 0; i < EventRewardDatas.Count; ++i)
		{
			EventRewardData _data = EventRewardDatas[i];
			if (_data.EventID.CompareTo(eventID) == 0 && _data.RewardID.CompareTo(rewardID) == 0)
			{
				result = _data;
				break;
			}
		}

		return result != null;
	}

	/// <summary>
	/// Appends to result without clearing it, and entries already in result count when checking
	/// groups. Group 0 rows are always added, but only the first row of each non-zero group is
	/// kept. For example, matching rows with groups 0, 2, 2, 3, 0 add 0, 2, 3, 0.
	/// </summary>
	public bool GetEventRewardDataByGroupOnce(string eventID, string rewardID, ref List<EventRewardData> result)
	{
		for (int i = 0; i < EventRewardDatas.Count; ++i)
		{
			EventRewardData _data = EventRewardDatas[i];
			if (_data.EventID.CompareTo(eventID) == 0 && _data.RewardID.CompareTo(rewardID) == 0)
			{
				if (_data.Group == 0)
				{
					result.Add(_data);
				}
				else
				{
					bool match = false;
					for (int j = 0; j < result.Count; ++j)
					{
						if (result[j].Group == _data.Group)
						{
							match = true;
							break;
						}
					}

					if (!match)
					{
						result.Add(_data);
					}
				}
			}
		}

		// True whenever result is non-empty, including entries the caller passed in.
		return result.Count > 0;
	}

	#endregion

	#region EventTriggerData

	/// <summary>
	/// Reads the bundled EventTriggerData CSV; the key_type and key_val columns fill Val1 and Val2.
	/// Once the rows are in, MakeAllStageParseData builds the combined stage data for STAGE_CLEAR
	/// triggers.
	/// </summary>
	public void Initialize_EventTriggerDataTable()
	{
		System.GC.Collect();

		UnityEngine.Debug.LogWarning("[Initialize_EventTriggerDataTable] Load csv file");
		
		string loadCSVText = AssetBundleManager.Instance().LoadGameData("EventTriggerData");
		if (string.IsNullOrEmpty(loadCSVText))
		{
			throw new Exception("EventTriggerData.csv is null");
		}

		CSDataLibrary.CSVReader LoadData = CSDataLibrary.CSVReader.LoadCSV(loadCSVText, true);

		EventTriggerDatas.Clear();

		for (int index = 0; index < LoadData.ROWS; ++index)
		{
			try
			{
				EventTriggerData _data = new EventTriggerData();
				_data.EventID = LoadData.GetData(index, "event_id");
				_data.TriggerID = LoadData.GetData(index, "trigger_id");
				_data.StartType = LoadData.GetDataEnum<EVENT_START_TYPE>(index, "start_type");
				_data.StartVal = LoadData.GetData(index, "start_val");
				_data.RepeatType = LoadData.GetData(index, "repeat_type");
				_data.RepeatLimit = LoadData.GetDataInt(index, "repeat_limit");
				_data.EventType = LoadData.GetDataEnum<EVENT_TYPE>(index, "event_type");
				_data.Goal = LoadData.GetDataInt(index, "goal");
				_data.Opt1 = LoadData.GetData(index, "opt1");
				_data.Opt2 = LoadData.GetData(index, "opt2");
				_data.Val1 = LoadData.GetData(index, "key_type");
				_data.Val2 = LoadData.GetData(index, "key_val");

				_data.Shortcut = LoadData.GetDataEnum<QUEST_SHORTCUT>(index, "shortcut");
				// When the shortcut column maps to NONE, its raw text is tried as a dungeon
				// shortcut: DUNGEON_12 gives map id 12. Any other shortcut sets the id to 0.
				if(_data.Shortcut == QUEST_SHORTCUT.NONE)
				{
					_data.Shortcut_DungeonMapID = ExtractDungeonMapID(LoadData.GetData(index, "shortcut"));
				}
				else
				{
					_data.Shortcut_DungeonMapID = 0;
				}

				EventTriggerDatas.Add(_data);
			}
			catch (FormatException e)
			{
				UnityEngine.Debug.LogError(e.ToString());
			}
		}

		MakeAllStageParseData();
	}
	
	/// <summary>
	/// Encoded counterpart of the trigger loader. With no argument it reads
	/// EventTriggerData.csv.php from the cache, and it ends with the same stage-data rebuild.
	/// </summary>
	public void Initialize_EventTriggerDataTable_Decoding(string _text = null)
	{
		string loadText = string.Empty;

		if (_text == null)
		{
			string csPath = string.Format("{0}/{1}", Application.temporaryCachePath, "EventTriggerData.csv.php");
			StreamReader incodeText = File.OpenText(csPath);

			loadText = NetworkUtilFunctions.DecodeString(incodeText.ReadToEnd(), EventCSVDecodeKey);
		}
		else
		{
			loadText = NetworkUtilFunctions.DecodeString(_text, EventCSVDecodeKey);
		}

		CSDataLibrary.CSVReader LoadData = CSDataLibrary.CSVReader.LoadCSV(loadText, false);

		EventTriggerDatas.Clear();

		for (int index = 0; index < LoadData.ROWS; ++index)
		{
			try
			{
				EventTriggerData _data = new EventTriggerData();
				_data.EventID = LoadData.GetData(index, "event_id");
				_data.TriggerID = LoadData.GetData(index, "trigger_id");
				_data.StartType = LoadData.GetDataEnum<EVENT_START_TYPE>(index, "start_type");
				_data.StartVal = LoadData.GetData(index, "start_val");
				_data.RepeatType = LoadData.GetData(index, "repeat_type");
				_data.RepeatLimit = LoadData.GetDataInt(index, "repeat_limit");
				_data.EventType = LoadData.GetDataEnum<EVENT_TYPE>(index, "event_type");
				_data.Goal = LoadData.GetDataInt(index, "goal");
				_data.Opt1 = LoadData.GetData(index, "opt1");
				_data.Opt2 = LoadData.GetData(index, "opt2");
				_data.Val1 = LoadData.GetData(index, "key_type");
				_data.Val2 = LoadData.GetData(index, "key_val");

				_data.Shortcut = LoadData.GetDataEnum<QUEST_SHORTCUT>(index, "shortcut");
				if (_data.Shortcut == QUEST_SHORTCUT.NONE)
				{
					_data.Shortcut_DungeonMapID = ExtractDungeonMapID(LoadData.GetData(index, "shortcut"));
				}
				else
				{
					_data.Shortcut_DungeonMapID = 0;
				}

				EventTriggerDatas.Add(_data);
			}
			catch (FormatException e)
			{
				UnityEngine.Debug.LogError(e.ToString());
			}
		}

		MakeAllStageParseData();
	}

	/// <summary>
	/// Fills trigger rows by position over thirteen slots, 0 to 12, with slot 12 being the
	/// shortcut. An empty input returns right after the clear, without calling
	/// MakeAllStageParseData.
	/// </summary>
	public void Initialize_EventTriggerServerData(string[] _text, int maxCount)
	{
		EventTriggerDatas.Clear();

		if (maxCount < 1)
			return;

		// for each
		int iPosition = 0;
		for (int i = 0; i < maxCount; ++i)
		{
			EventTriggerData _data = new EventTriggerData();
			LitJson.JsonReader iterator = new LitJson.JsonReader(_text[i]);
			while (iterator.Read())
			{
				if (iterator.Value != null)
				{
					if (iPosition == 0)
						_data.EventID = iterator.Value.ToString();
					else if (iPosition == 1)
						_data.TriggerID = iterator.Value.ToString();
					else if (iPosition == 2)
					{
						_data.StartType = EVENT_START_TYPE.NONE;
						foreach (EVENT_START_TYPE _type in Enum.GetValues(typeof(EVENT_START_TYPE)))
						{
							if (_type.ToString().ToUpper() == iterator.Value.ToString())
							{
								_data.StartType = _type;
								break;
							}
						}
						
					}
					else if (iPosition == 3)
						_data.StartVal = iterator.Value.ToString();
					else if (iPosition == 4)
						_data.RepeatType = iterator.Value.ToString();
					else if (iPosition == 5)
					{
						int _value = 0;
						// RepeatLimit falls back to 0 when the value is not an integer.
						if (int.TryParse(iterator.Value.ToString(), out _value))
							_data.RepeatLimit = _value;
						else
							_data.RepeatLimit = 0;
					}
					else if (iPosition == 6)
					{
						_data.EventType = EVENT_TYPE.NONE;
						foreach(EVENT_TYPE _type in Enum.GetValues(typeof(EVENT_TYPE)))
						{
							if (_type.ToString().ToUpper() == iterator.Value.ToString())
							{
								_data.EventType = _type;
								break;
							}
						}
					}
					else if (iPosition == 7)
						_data.Goal = int.Parse(iterator.Value.ToString());
					else if (iPosition == 8)
						_data.Opt1 = iterator.Value.ToString();
					else if (iPosition == 9)
						_data.Opt2 = iterator.Value.ToString();
					else if (iPosition == 10)
						_data.Val1 = iterator.Value.ToString();
					else if (iPosition == 11)
						_data.Val2 = iterator.Value.ToString();
					else if (iPosition == 12)
					{
						_data.Shortcut = QUEST_SHORTCUT.NONE;
						foreach (QUEST_SHORTCUT _type in Enum.GetValues(typeof(QUEST_SHORTCUT)))
						{
							if (_type.ToString().ToUpper() == iterator.Value.ToString())
							{
								_data.Shortcut = _type;
								break;
							}
						}

						// Same shortcut rule as the CSV loaders: a NONE shortcut is tried as
						// DUNGEON_<number>.
						if(_data.Shortcut == QUEST_SHORTCUT.NONE)
						{
							_data.Shortcut_DungeonMapID = ExtractDungeonMapID(iterator.Value.ToString());
						}
						else
						{
							_data.Shortcut_DungeonMapID = 0;
						}
					}

					iPosition++;
				}
			}

			// Runs when fewer than 12 non-null tokens were counted, and reads iterator.Value as
			// the reader left it after the loop. Convert.ToString turns a null into an empty
			// string, which matches no name and gives map id 0.
			if(iPosition < 12)
			{
				_data.Shortcut = QUEST_SHORTCUT.NONE;
				foreach (QUEST_SHORTCUT _type in Enum.GetValues(typeof(QUEST_SHORTCUT)))
				{
					if (_type.ToString().ToUpper() == Convert.ToString(iterator.Value))
					{
						_data.Shortcut = _type;
						break;
					}
				}

				if (_data.Shortcut == QUEST_SHORTCUT.NONE)
				{
					_data.Shortcut_DungeonMapID = ExtractDungeonMapID(Convert.ToString(iterator.Value));
				}
				else
				{
					_data.Shortcut_DungeonMapID = 0;
				}
			}

			EventTriggerDatas.Add(_data);
			iPosition = 0;
		}

		MakeAllStageParseData();
	}

	/// <summary>
	/// Removes every DUNGEON_ from the text and parses what is left as an integer, returning 0 on
	/// any failure. For example, DUNGEON_105 gives 105, while DUNGEON_ alone, DUNGEON_A and
	/// X_DUNGEON_7 (which leaves X_7) all give 0.
	/// </summary>
	int ExtractDungeonMapID(string shortcut)
	{
		if (string.IsNullOrEmpty(shortcut))
		{
			return 0;
		}

		if(shortcut.Contains("DUNGEON_") == false)
		{
			return 0;
		}

		var shortcutAfter = shortcut.Replace("DUNGEON_", string.Empty);
		if(string.IsNullOrEmpty(shortcutAfter))
		{
			return 0;
		}

		int result = 0;
		if(int.TryParse(shortcutAfter, out result) == false)
		{
			return 0;
		}

		return result;
	}

	/// <summary>
	/// For each STAGE_CLEAR trigger, parses Opt1 into stage entries. It stores the first entry with
	/// its Act replaced by all entries' Act values joined with "/"; for example, entries with Act
	/// 1, 2 and 3 give Act "1/2/3". Triggers of other types, or whose Opt1 yields no entries, keep
	/// their current CombinedStageParseData.
	/// </summary>
	void MakeAllStageParseData()
	{
		var builder = new System.Text.StringBuilder();
		var stageParseDataArr = new List<StageParseData>();

		for (int i = 0; i < EventTriggerDatas.Count; ++i)
		{
			EventTriggerData _data = EventTriggerDatas[i];

			if (_data.EventType == EVENT_TYPE.STAGE_CLEAR)
			{
				// The list is shared across triggers and cleared before each parse, so only this
				// trigger's entries are joined.
				stageParseDataArr.Clear();
				EventUtility.ParseStageClear(_data.Opt1, ref stageParseDataArr);
				if (stageParseDataArr.Count > 0)
				{
					// The builder is reused and emptied here before each trigger's Act is built.
					builder = builder.Remove(0, builder.Length);
					for (int j = 0; j < stageParseDataArr.Count; ++j)
					{
						builder.Append(stageParseDataArr[j].Act);
						// The separator goes only between entries, never after the last one.
						if (j + 1 < stageParseDataArr.Count)
							builder.Append("/");
					}

					_data.CombinedStageParseData = stageParseDataArr[0];
					_data.CombinedStageParseData.Act = builder.ToString();
				}
			}
		}
	}

	/// <summary>
	/// Clears result and collects every trigger row for this event ID; returns whether any was
	/// found.
	/// </summary>
	public bool GetEventTriggerData(string eventID, ref List<EventTriggerData> result)
	{
		result.Clear();

		for (int i = 0; i < EventTriggerDatas.Count; ++i)
		{
			EventTriggerData _data = EventTriggerDatas[i];
			if (_data.EventID.CompareTo(eventID) == 0)
			{
				result.Add(_data);
			}
		}

		return result.Count > 0;
	}

	/// <summary>
	/// Returns the first row matching both event ID and trigger ID, or null when none does.
	/// </summary>
	public EventTriggerData GetEventTriggerData(string eventID, string triggerID)
	{
		for (int i = 0; i < EventTriggerDatas.Count; ++i)
		{
			EventTriggerData _data = EventTriggerDatas[i];
			if (_data.EventID.CompareTo(eventID) == 0 && _data.TriggerID.CompareTo(triggerID) == 0)
			{
				return _data;
			}
		}

		return null;
	}
	#endregion
}
