/*
 * Shows the attendance reward book and the combo attendance panel from user data. Initialize
 * refreshes the slot list, then shows the combo panel in every case except progress 10, combo 3
 * with no new event. RefreshList loads the reward rows for the user's book id and fills one slot
 * per row, up to the number of slots. It then sets the accumulated-day count, and sets the title
 * only for books 1 and 2.
 */
using System;
using UnityEngine;
using CSCommonLib;
using CSDataLibrary;

public class AttendanceScript : MonoBehaviour 
{
	public UILabel					AccumDay;
	public AttendanceSlotScript[]	slots;
	public UIGrid					SlotViewGrid;
	
	public GameObject[]		daySelectedObj;
    public ComboAttendanceScript comboAttendanceScript;
    public UILabel TitleLabel;
	
    public void Initialize()
    {
        ComboAttendanceInformation comboInfo = UserDataManager.Instance().comboAttendanceInformation;
        RefreshList();

        //  comboAttendanceScript 호출 (progress 10 && combo 3 && new_event false 인경우 비노출 처리 이외 전부 노출 처리)
        if (comboInfo.progress == 10 && comboInfo.combo == 3 && comboInfo.new_event == false)
        {
            comboAttendanceScript.gameObject.SetActive(false);
        }
        else
        {
            comboAttendanceScript.gameObject.SetActive(true);
            comboAttendanceScript.Initialize();
        }
    }
	
	public void RefreshList()
	{
        // Because isNew is true, the current day's slot is marked new only when new_event is true.
        Boolean isNew = true;
        AttendanceInformation attendanceInfo = UserDataManager.Instance().attendanceInfomation;

        if (attendanceInfo == null)
        {
            Debug.LogWarning("[AttendanceScript.RefreshList]AttendanceInfo is null.");
            return;
        }
		
		CAttendanceInfoProto[] attendanceProto = GameDataTable.Instance().GetAttendanceProtos(attendanceInfo.book_id);
		
        if (attendanceProto == null)
        {
            Debug.LogWarning("[AttendanceScript.RefreshList]attendanceProto is null : book_id = " + attendanceInfo.book_id);
            return;
        }
		
		if(attendanceProto != null)
		{
			//우선 슬롯을 비활성화한다.
			foreach (AttendanceSlotScript slot in slots)
			{
				// All slots are hidden first, so a book with fewer rows than slots leaves the
				// extra slots hidden; rows beyond the slot count are ignored.
				slot.gameObject.SetActive(false);
			}
			
			for (int i = 0; i < attendanceProto.Length; ++i)
			{				
				if (i >= slots.Length)
					break;
				
				//slot을 활성화한다.
				slots[i].gameObject.SetActive(true);
				
				CAttendanceInfoProto attendanceElement = attendanceProto[i];
                // A row counts as reached when its progression is at most the user's; for example
                // at progression 3, rows 1 to 3 are reached and row 3 is also marked new if
                // new_event is set.
                slots[i].Initialize(
                    attendanceElement.reward_type,
                    attendanceElement.reward_value0,
                    attendanceElement.reward_value1,
                    attendanceElement.progression,
                    (attendanceElement.progression <= attendanceInfo.progression),
                    (attendanceElement.progression == attendanceInfo.progression) && (attendanceInfo.new_event == isNew)
                );
            }
		}
		
		SlotViewGrid.Reposition();
		
		AccumDay.text = attendanceInfo.progression.ToString();
        // Book ids other than 1 and 2 leave the title text unchanged.
        if (attendanceInfo.book_id == 1)
        {
            TitleLabel.text = Localization.Get("Text_Attendance_Title");
        }
        else if (attendanceInfo.book_id == 2)
        {
            TitleLabel.text = Localization.Get("Text_Attendance_Title2");
        }
	}

    public void ShowContinueReward()
    {
    }
	
	public void OnClose()
	{
        gameObject.SetActive(false);
	}
}
