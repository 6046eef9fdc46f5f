/*
 * Holds one tutorial step: its trigger, condition, Nimue, hand and banner texts, a behavior with
 * its value, touch type, end event and back-key data. The three text properties treat the stored
 * strings as localization keys. Each returns null when its key is null or empty, and otherwise the
 * result of Localization.Get.
 */
using UnityEngine;

public class TutorialData {
    
    public int ID;        
    public string TriggerEvent;// 트리거 
    public string Condition; // 조건
    public string Description_Nimue;    // 닐뮤 텍스트
    public string NimueType;
    public string Description_Hand; //  손 가리키고 말하는 텍스트
    public string Description_Banner;   // 배너 텍스트
    public string Behavior ; // 행동
    public string BehaviorValue; //  행동 값
    public bool AutoNext; // 자동 넥스트
    public string TouchType; //터치 형태
    public string HideEvent; // 종료신호 발생 지점
	public string ScreenData;	//백키 컨트롤

    /// <summary>
    /// Returns null rather than an empty string, so display code must check for null before showing
    /// the text.
    /// </summary>
    public string NIMUE_TALK {
        get {
                if(string.IsNullOrEmpty(Description_Nimue))
                {
                    return null;
                }

                return Localization.Get(Description_Nimue);
        }
    }

    public string HAND_TALK
    {
        get
        {
                if(string.IsNullOrEmpty(Description_Hand))
                {
                    return null;
                }

            return Localization.Get(Description_Hand);
        }
    }

    public string BANNER
    { 
        get {
                if(string.IsNullOrEmpty(Description_Banner))
                {
                    return null;
                }
            return Localization.Get(Description_Banner);
        }
    }
}
