using UnityEngine;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MyInfoPopup : MonoBehaviour
{
	public UILabel nickName;                //유저 닉네임
	public UILabel membershipNumber;        //유저 고유 넘버
	public UILabel heroAmount;              //영웅 보관량

	public GameObject heroInvContainer;     //영웅 인벤토리
	public HeroSlot heroSlot;               //리더 영웅의 정보 슬롯
	public HeroInventoryDoc heroInv_doc;    //영웅 인벤토리 Doc

	protected long heroUID;     //현재 리더 영웅
	protected long prevHeroUID; //이전 리더 영웅

    public void Initialize()
    {
        UserInfo info = UserDataManager.Instance().userinfo;
        // Indexing throws if leaderHeroID is not in charInfo.
        CharacterInformation firstHeroInfo = UserDataManager.Instance().charInfo[info.leaderHeroID];
        heroSlot.Initialize(firstHeroInfo);
        nickName.text = info.username;
		membershipNumber.text = info.kId.ToString();
		heroAmount.text = UserDataManager.Instance().charInfo.Count + "/" + info.HERO_SLOTS;
    }

    //인벤토리에서 영웅 선택했을 때
	public void HeroSelected(HeroSlot slot)
	{
		// Zero means no hero was marked yet. Otherwise the old mark is cleared so only one slot
		// stays highlighted.
		if(prevHeroUID != 0)
            heroInv_doc.SetSelectHeroStatus(prevHeroUID, false);

		prevHeroUID = slot.UID;
        heroInv_doc.SetSelectHeroStatus(slot.UID, true);
		heroUID = slot.UID;
	}

//유저 버튼들
	//유저 고유 넘버 복사
	public void OnCopyMembershipNumber()
	{
		PlatformScript.SetClipboard("CrystalHearts UserID", membershipNumber.text);
		UtilFunctions.CreateTooltipBox(this.gameObject.transform.position, Localization.Get("Text_Copy_Sucess"), false, false);
	}

    //리더 변경 버튼
	public void OnChangeLeaderHero()
	{
		StartCoroutine(ChangeLeaderProcess());
	}

	IEnumerator ChangeLeaderProcess()
	{
		// Picking the current leader again just closes the inventory and sends no request.
		if(heroUID == UserDataManager.Instance().userinfo.leaderHeroID){
			heroInvContainer.SetActive(false);
			yield break;
		}

		//수정할 때까지 대기
		bool bSuccess = false;
		// Waits for the request to finish. bSuccess changes only through the callback, so it stays
		// false if the callback never runs.
		yield return StartCoroutine(UserDataManager.Instance().SetPlayerLeader(heroUID,
                                                                               (bool success) => { bSuccess = success; }));
		if(bSuccess == true)
		{
			//수정 후 내 정보창, 변경 창 재 초기화 및 리프레시
			Initialize();

			//수정 성공 창
			bool bActive = false;
			// The inventory is hidden only when the callback gives false, which the original
			// comment links to pressing OK.
			yield return MessageBox.ShowOk("Text_MyInfo_ChangeLeader_Success", (bool value) => bActive = value);
			
			//OK버튼을 눌렀을때만 변경창 숨김
			if(bActive == false){
				heroInvContainer.SetActive(false);
			}
		}
	}

    //나의 영웅을 모두 보여줌
	public void OnMyHeroInfo()
	{
        //초기화;
		heroUID = UserDataManager.Instance().userinfo.leaderHeroID;
		prevHeroUID = UserDataManager.Instance().userinfo.leaderHeroID;
		heroInvContainer.SetActive(true);
        
        var characterInformation = new List<CharacterInformation>();
        foreach (var info in UserDataManager.Instance().charInfo)
        {
            // Null entries in charInfo are skipped so the inventory gets only real heroes, even
            // though the count label uses charInfo.Count.
            if (info.Value != null)
                characterInformation.Add(info.Value);
        }
        heroInv_doc.Initialize(characterInformation.ToArray());
		heroInv_doc.SetSelectHeroStatus(prevHeroUID, true);
	}

	// 닉네임 변경
	public void OnChangeNickName(GameObject container)
	{
		//크리스탈 상점으로 이동
		WorldMapScript worldscrpt = UtilFunctions.GetWorldMapScript();
		if( null != worldscrpt ) {	
			UILoadManager.Instance().Close(gameObject);

			//	key 구매창 바로 오픈 하도록.
			worldscrpt.OpenCrystalShop(CrystalShopScript.OpendCondition.Worldmap_TopBtnFrom, CrystalShopScript.OpenPageType.KEY);
		}
	}

    //레벨업 보상 팝업 연결
    public void OnLevelUpRewardPanel()
    {
        UtilFunctions.CreateLevelUpRewardPanel(false);
    }

	public void ToLobby()
	{
		WorldMapScript sm = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		
		if(sm != null)
		{
			sm.CloseMyInfoPopup();
		}
	}
	public void OnScenarioReplay()
	{
		WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.Town;
		UtilFunctions.CreateScenarioReplayPanel();
	}
}
