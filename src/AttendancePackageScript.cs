/*
 * Builds the attendance package reward list for one product type from the user's attendance status
 * and the table's per-day rewards. Slot objects are cloned from SlotBase once, kept in `slots` and
 * reused on later calls; any extra slots are hidden. A per-product day key gates the stamp effect:
 * it is checked first and stored at the end of a successful build, so the comparison always runs
 * against the previous display.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttendancePackageScript : MonoBehaviour 
{
	// Text_LuckMall_EndTime2
	public UILabel EndTimeLabel;
	public UIGrid SlotGrid;
	public GameObject SlotBase;
	
	private List<AttendancePackageRewardSlot> slots = new List<AttendancePackageRewardSlot>();
	
	public void Initialize(CProductData.PRODUCT_TYPE productType)
	{
		string AnotherDayKey = string.Format("AttendancePackageEffect_{0}", productType);
		bool showEffect = UtilFunctions.CheckAnotherDay(AnotherDayKey);
		
		this.gameObject.SetActive(true);
		
		AttendanceProductStatusInfo attendanceInfo = null;
		// With no status for this product, or a bonus that has already expired, the panel is
		// hidden again and no slots are touched.
		if (UserDataManager.Instance().attendanceProductsInformation.TryGetValue(productType, out attendanceInfo) == false)
		{
			this.gameObject.SetActive(false);
			return;
		}

		System.DateTime now = UserDataManager.Instance().Now;
		System.TimeSpan left = attendanceInfo.bonus_expire - now;
		if (left.Ticks < 0)
		{
			this.gameObject.SetActive(false);
			return;
		}
		// Text_LuckMall_EndTime2
		EndTimeLabel.text = Localization.Format("Text_LuckMall_EndTime2", (int)left.TotalDays);
		
		List<CAttendancePackageData> datas = GameDataTable.Instance().GetAttendancePackageDatas(productType);
		
		// maxPerLine tracks the 1-based column of the current slot. The arrow is shown unless the
		// slot ends a row or is the last slot. With 4 per line, columns 1 to 3 get arrows, column
		// 4 does not, and the counter wraps to 1. If the grid's maxPerLine is 0 the counter never
		// matches, so every slot except the last gets one.
		int slotNum = 0;
		int maxPerLine = 1;
		int maxGridPerline = SlotGrid.maxPerLine;
		int last = datas.Count - 1;
		
		foreach (CAttendancePackageData data in datas)
		{
			if (slots.Count > slotNum)
			{
				AttendancePackageRewardSlot slot = slots[slotNum];
				slot.gameObject.SetActive(true);
				// A day counts as received when last_receive_level has reached data.Day. The last
				// slot never plays the effect.
				slot.Initialize(data, attendanceInfo.last_receive_level >= data.Day, maxPerLine != maxGridPerline && slotNum != last, slotNum != last && showEffect);
			}
			else
			{
				GameObject newSlotObj = UtilFunctions.MakeClone(SlotBase);
				
				newSlotObj.SetActive(true);
				
				AttendancePackageRewardSlot slot = newSlotObj.GetComponent<AttendancePackageRewardSlot>();
				slots.Add(slot);
				
				slot.Initialize(data, attendanceInfo.last_receive_level >= data.Day, maxPerLine != maxGridPerline && slotNum != last, slotNum != last && showEffect);
			}
			
			slotNum++;
			
			if (maxPerLine == maxGridPerline)
				maxPerLine = 1;
			else	
				maxPerLine++;
		}
		
		// Slots left over from an earlier, longer list are hidden rather than destroyed, so they
		// can be reused.
		for (; slotNum < slots.Count; slotNum++)
		{
			AttendancePackageRewardSlot slot = slots[slotNum];
			
			slot.gameObject.SetActive(false);
		}
		
		SlotGrid.repositionNow = true;
		
		UtilFunctions.StoreNowDateTime(AnotherDayKey);
	}
	
	public void OnClose()
	{
		UILoadManager.Instance().Close(this.gameObject);
	}
}
