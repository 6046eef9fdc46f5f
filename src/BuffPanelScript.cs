/*
 * Builds the list of active buffs or hot-time bonuses shown in this panel, with one cloned slot
 * per entry. Initialize hides the panel, empties buffList and hands off to Init_Buff or
 * Init_Hottime. Each of those fills buffList from UserDataManager data and switches the titles. It
 * then clones the matching template slot for every entry and passes the entry to
 * BuffSlotScript.Initialize. Last, it hides the template again and shows the panel. BUFF_INFO
 * works out its expiry and remaining time from UserDataManager's Now, and OnClose hides the panel
 * and releases its prefab asset.
 */
using UnityEngine;

public class BuffPanelScript : MonoBehaviour 
{
	public enum BUFF_TYPE
	{
		HOTTIME,
		BUFF
	}
	
	public enum VALUE_TYPE
	{
		EXP,
		GOLD
	}
	
	/// <summary>
	/// One display entry. The HOTTIME kind uses both a date range and a daily time-of-day window;
	/// the BUFF kind uses only endDate.
	/// </summary>
	public class BUFF_INFO
	{
		public BUFF_TYPE buffType;
		public VALUE_TYPE type;
		public int value;
		public string category;
		public System.DateTime startDate;
		public System.DateTime endDate;

		/// <summary>
		/// Set after the first parse of startTime and endTime, so the cached spans are reused on
		/// later reads even when parsing failed.
		/// </summary>
		protected bool bSetTimeSpan = false;
		public string startTime;
		public string endTime;
		protected System.TimeSpan startTimeSpan;
		protected System.TimeSpan endTimeSpan;

		/// <summary>
		/// HOTTIME entries count as active only when now is inside startDate..endDate and its time
		/// of day is inside startTime..endTime, with both ends inclusive. For example, with a
		/// window of "18:00:00" to "20:00:00" inside the date range, 19:30 is active and 21:00 is
		/// expired. BUFF entries expire once endDate is at or before now, so equal ticks already
		/// count as expired.
		/// </summary>
		public bool EXPIRED
		{
			get 
			{
				if(buffType == BUFF_TYPE.HOTTIME)
				{
					if(!bSetTimeSpan)
					{
						// TimeSpan.TryParse yields TimeSpan.Zero when the text does not parse, and
						// the result is not checked.
						System.TimeSpan.TryParse(startTime, out startTimeSpan);
						System.TimeSpan.TryParse(endTime, out endTimeSpan);
						bSetTimeSpan = true;
					}
					
					System.DateTime now = UserDataManager.Instance().Now;
					if(startDate <= now && now <= endDate)
					{
						// 날짜는 정상 범위다.
						System.TimeSpan nowTime = new System.TimeSpan(now.Hour, now.Minute, now.Second);
						if(startTimeSpan <= nowTime && nowTime <= endTimeSpan)
						{
							// 시간도 정상 범위라면 적용 된 상태다.
							return false;
						}
					}
					return true;
				}
				else
				{
					return endDate.Ticks - UserDataManager.Instance().Now.Ticks <= 0;
				}
			}
		}
		
		/// <summary>
		/// Counts down to endDate even for hot-time entries, not to the end of today's window. It
		/// is zero while expired and clamped at zero if the ticks go negative.
		/// </summary>
		public System.TimeSpan REMAIN_TIME 
		{ 
			get
			{
				if(EXPIRED)
					return new System.TimeSpan(0);
				else
				{
					long ticks = endDate.Ticks - UserDataManager.Instance().Now.Ticks;
					return new System.TimeSpan(ticks<0?0:ticks);
				}
			}
		}
	}
	
	/// <summary>
	/// Rebuilt on each Initialize and read only during the cloning loops below.
	/// </summary>
	protected System.Collections.Generic.List<BUFF_INFO> buffList = new System.Collections.Generic.List<BUFF_INFO>();
	
	public Color FrameBGcolor;
	public Color SlotBGcolor;
	
	public UISprite FrameBg;
	public UISprite SlotBoxBg;
	
	public GameObject HotTimeSlot;
	public GameObject BuffSlot;
	
	public GameObject HottimeTitle;
	public GameObject BuffTitle;
	
	public void Initialize(BUFF_TYPE type)
	{
		// The panel stays hidden while it is rebuilt; Init_Buff and Init_Hottime show it again
		// when they finish.
		gameObject.SetActive(false);
		UserInfo user = UserDataManager.Instance().userinfo;
		buffList.Clear();
		
		if(type == BUFF_TYPE.BUFF)
		{
			Init_Buff();
		}
		else if(type == BUFF_TYPE.HOTTIME)
		{
			Init_Hottime();
		}
	}
	
	protected void Init_Buff()
	{
		UserInfo user = UserDataManager.Instance().userinfo;
		
		// Only the guild gold and guild exp keys are read, and each only when it is present and
		// not expired.
		System.Collections.Generic.Dictionary<WORLD_BUFF_TYPE, BuffInfo> worldBuff = user.world_buff;
		if(worldBuff != null)
		{
			if(worldBuff.ContainsKey(WORLD_BUFF_TYPE.GUILD_GOLD))
			{
				if(!worldBuff[WORLD_BUFF_TYPE.GUILD_GOLD].EXPIRED)
				{
					//골드
					BUFF_INFO buffInfo = new BUFF_INFO();
					buffInfo.buffType = BUFF_TYPE.BUFF;
					buffInfo.type = VALUE_TYPE.GOLD;
					// The stored value is divided by 100 and truncated, so 2000 becomes 20 and 150
					// becomes 1.
					buffInfo.value = (int)(worldBuff[WORLD_BUFF_TYPE.GUILD_GOLD].buff_val / 100f);
					buffInfo.category = WORLD_BUFF_TYPE.GUILD_GOLD.ToString();
					buffInfo.endDate = worldBuff[WORLD_BUFF_TYPE.GUILD_GOLD].expire_date;
					buffList.Add(buffInfo);
				}
			}
			
			if(worldBuff.ContainsKey(WORLD_BUFF_TYPE.GUILD_EXP))
			{
				if(!worldBuff[WORLD_BUFF_TYPE.GUILD_EXP].EXPIRED)
				{
					//경험치
					BUFF_INFO buffInfo = new BUFF_INFO();
					buffInfo.buffType = BUFF_TYPE.BUFF;
					buffInfo.type = VALUE_TYPE.EXP;
					buffInfo.value = (int)(worldBuff[WORLD_BUFF_TYPE.GUILD_EXP].buff_val / 100f);
					buffInfo.category = WORLD_BUFF_TYPE.GUILD_EXP.ToString();
					buffInfo.endDate = worldBuff[WORLD_BUFF_TYPE.GUILD_EXP].expire_date;
					buffList.Add(buffInfo);
				}
			}
		}
		
		// The exp bonus always shows a fixed value of 50, ending at exp_bonus_expire.
		if(!user.EXP_BONUS_EXPIRED)
		{
			BUFF_INFO buffInfo = new BUFF_INFO();
			buffInfo.buffType = BUFF_TYPE.BUFF;
			buffInfo.type = VALUE_TYPE.EXP;
			buffInfo.value = 50;
			buffInfo.category = "EXP_BONUS";
			buffInfo.endDate = user.exp_bonus_expire;
			buffList.Add(buffInfo);
		}
		
		HottimeTitle.SetActive(false);
		BuffTitle.SetActive(true);
		// The template is active only while it is being cloned. It is hidden again afterward so
		// that it never shows as an entry itself.
		BuffSlot.SetActive(true);
		
		for(int i = 0; i < buffList.Count; i++)
		{
			GameObject newBuff = UtilFunctions.MakeClone(BuffSlot);
			BuffSlotScript script = newBuff.GetComponent<BuffSlotScript>();
			script.Initialize(buffList[i]);
		}
		
		BuffSlot.SetActive(false);
		gameObject.SetActive(true);
	}
	
	protected void Init_Hottime()
	{
		System.Collections.Generic.List<HotTimeInfo> hottimeList = UserDataManager.Instance().hotTimeInfos;
		
		// Only entries whose IsHotTime is true are listed. Every active hot time adds one or two
		// rows.
		foreach(HotTimeInfo info in hottimeList)
		{
			if(info.IsHotTime)
			{
				// When both rates are positive, the hot time splits into an EXP row and a GOLD row
				// with the same category and times. A rate of 0.5 becomes a value of 50.
				if(info.ExpRate > 0 && info.GoldRate > 0)
				{
					//경험치
					BUFF_INFO buffInfo = new BUFF_INFO();
					buffInfo.buffType = BUFF_TYPE.HOTTIME;
					buffInfo.type = VALUE_TYPE.EXP;
					buffInfo.value = (int)(info.ExpRate*100);
					buffInfo.category = info.category;
					buffInfo.startDate = info.startDate;
					buffInfo.endDate = info.endDate;
					buffInfo.startTime = info.startTime;
					buffInfo.endTime = info.endTime;
					buffList.Add(buffInfo);
					
					//골드
					buffInfo = new BUFF_INFO();
					buffInfo.buffType = BUFF_TYPE.HOTTIME;
					buffInfo.type = VALUE_TYPE.GOLD;
					buffInfo.value = (int)(info.GoldRate*100);
					buffInfo.category = info.category;
					buffInfo.startDate = info.startDate;
					buffInfo.endDate = info.endDate;
					buffInfo.startTime = info.startTime;
					buffInfo.endTime = info.endTime;
					buffList.Add(buffInfo);
				}
				else
				{
					// When neither rate is positive, type keeps its default of EXP and value is
					// ExpRate*100, for example 0.
					BUFF_INFO buffInfo = new BUFF_INFO();
					buffInfo.buffType = BUFF_TYPE.HOTTIME;
					
					if(info.ExpRate > 0)
					{
						buffInfo.type = VALUE_TYPE.EXP;
					}
					else if(info.GoldRate > 0)
					{
						buffInfo.type = VALUE_TYPE.GOLD;
					}
					
					if(buffInfo.type == VALUE_TYPE.EXP)
					{
						buffInfo.value = (int)(info.ExpRate*100);
					}
					else if(buffInfo.type == VALUE_TYPE.GOLD)
					{
						buffInfo.value = (int)(info.GoldRate*100);
					}
					
					buffInfo.category = info.category;
					buffInfo.startDate = info.startDate;
					buffInfo.endDate = info.endDate;
					buffInfo.startTime = info.startTime;
					buffInfo.endTime = info.endTime;
					buffList.Add(buffInfo);
				}
			}
		}
		
		// Only the hot-time mode applies the frame and slot background colors; the buff mode
		// leaves them as they are.
		FrameBg.color = FrameBGcolor;

		SlotBoxBg.color = SlotBGcolor;
		
		HottimeTitle.SetActive(true);
		BuffTitle.SetActive(false);
		HotTimeSlot.SetActive(true);
		
		for(int i = 0; i < buffList.Count; i++)
		{
			GameObject newBuff = UtilFunctions.MakeClone(HotTimeSlot);
			BuffSlotScript script = newBuff.GetComponent<BuffSlotScript>();
			script.Initialize(buffList[i]);
		}
		
		HotTimeSlot.SetActive(false);
		gameObject.SetActive(true);
	}
	
	public void OnClose()
	{
		gameObject.SetActive(false);

		// The panel's prefab is released under UtilFunctions.HotTimeBuffPanelAssetName once it is
		// hidden.
		UtilFunctions.GetPrefabLoadManager().Release(UtilFunctions.HotTimeBuffPanelAssetName);
	}
}
