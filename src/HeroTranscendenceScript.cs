using UnityEngine;
using System.Collections;

using CSDataLibrary;

public class HeroTranscendenceScript : MonoBehaviour {

	// hero slot
	public HeroSlot targetSlot;						// Target Hero slot
	public HeroSlot mtlSlot;						// Material Hero slot
	
	// labels
	public UILabel topInfoLabel;					// description or target transcendence stat
	public UILabel bottomInfoLabel;					// describe target-level description
	public UILabel transInfoLabel;					// describe status after transcendence
	public UILabel[] priceLabels;					// transcendence price labels
	public UILabel transLevelLabel;					// trans level label
	
	// change status 
	public UILabel currentLevel;					// current level
	public UILabel nextLevel;						// next level
	public UILabel hp;								// current hp stat
	public UILabel atk;								// current atk stat
	public UILabel def;								// current def stat
	public UILabel cri;								// current cri stat
	public UILabel cri_dmg;							// current cri damage stat
	public UILabel resist;							// current resist stat
	public UILabel accuracy;						// current accuracy stat
	public UILabel atk_speed;						// current atk speed stat
	public UILabel recovery;						// current recovery stat
	public UILabel move_speed;						// current move speed stat
	public UILabel result_hp;						// after hp stat
	public UILabel result_atk;						// after atk stat
	public UILabel result_def;						// after def stat
	public UILabel result_cri;						// after cri stat
	public UILabel result_cri_dmg;					// after cri damage stat
	public UILabel result_resist;					// after resist stat
	public UILabel result_accuracy;					// after accuracy stat
	public UILabel result_atk_speed;				// after atk speed stat
	public UILabel result_recovery;					// after recovery stat
	public UILabel result_move_speed;				// after move speed stat
	
	public UIToggle[] transLevelToggle;				// trans level check object
	public GameObject[] transLevelLocks;			// trans limit show object
	public GameObject transDisableButton;			// trans current toggle disabled
	public GameObject transToggleContainer;			// trans level toggle parent

	public GameObject statContainer;						// change status object parent
	public WorldInventoryScript invScript;					// inventory script

	
	public GameObject TranscendanceEffectPrefab;
	
	public UILabel MltText;
	
	/// <summary>
	/// check target hero is exist
	/// </summary>
	public bool EMPTY_TARGET {
		get {
				return targetSlot.GetCharacterInformation() == null;
		}
	}
	
	/// <summary>
	/// check material hero is exist
	/// </summary>
	public bool EMPTY_MATERIAL {
		get {
			return mtlSlot.GetCharacterInformation() == null;
		}
	}
	
	////////// event handler
	/// <summary>
	/// Initialize Transcendence
	/// </summary>
	public void Initialize (CharacterInformation targetInfo) {
		SetTargetHero(targetInfo);
		OnMtlCancel();
	}

	/// <summary>
	/// Sets the target hero.
	/// </summary>
	/// <param name='target'>
	/// Target.
	/// </param>
	public void SetTargetHero(CharacterInformation target) {
		if(target != null) {
			targetSlot.Initialize(target);
			mtlSlot.Initialize(null);
			
			//set the target label 
			if(target.IS_NAMED) {
				MltText.text = Localization.Get("Text_Inv_TranscendenceAbyss_MaterialCondition");
			}
			else {
				MltText.text = Localization.Get("Text_Inv_Transcendence_MaterialCondition");
			}
			
			// A hero at trans level 5 or above, or one flagged as unable to transcend, gets the
			// "impossible" panel and zero prices, and the method returns before any toggle is
			// indexed by trans_level.
			if((target.trans_level >= 5) ||
			   target.CAN_TRANSCENDENCE == false) {
				//hide the transcendence target panel
				statContainer.SetActive(false);
				transLevelLabel.gameObject.SetActive(false);
				transInfoLabel.gameObject.SetActive(false);
				
				//set the transcendence condition panel
				topInfoLabel.gameObject.SetActive(true);
				bottomInfoLabel.gameObject.SetActive(true);
				transToggleContainer.SetActive(false);
				
				//set the text
		        topInfoLabel.text = Localization.Get("Text_Inv_Transcendence_Impossible_Top");
				topInfoLabel.fontSize = 30;
		        bottomInfoLabel.text = Localization.Get("Text_Inv_Transcendence_Impossible_Bottom");
				
				foreach (UILabel label in priceLabels) {
					if(label == null) continue;
					label.text = "0";
				}
				
				return;
			}
			
			//show the transcendence target panel
			statContainer.SetActive(true);
			transLevelLabel.gameObject.SetActive(true);
			transInfoLabel.gameObject.SetActive(true);
			
			//hide the transcendence condition panel
			topInfoLabel.gameObject.SetActive(false);
			bottomInfoLabel.gameObject.SetActive(false);
			transToggleContainer.SetActive(true);
			
			//다른 캐릭터로 변신해야할 경우
			if((target.vnum%10 == 3 && target.trans_level == 4 && target.proto.trans_to == 0) ||
			   (target.vnum%10 == 3 && target.IS_NAMED && target.proto.trans_to == 0))
			{
				//trans 체크박스 막음
				transLevelToggle[target.trans_level - 1].value = true;
				SetTransInformation(target.trans_level - 1);
			}
			else if(transLevelToggle[target.trans_level].value == false) {
				transLevelToggle[target.trans_level].value = true;
				SetTransInformation(target.trans_level);
			}
			else {
				SetTransInformation(target.trans_level);
			}
			
			//트랜스페디아에 존재하는 특정 캐릭터일 경우
			int transHeroVnum = 0;
			// At trans level 0 the hero's own vnum has no transcendence rows, so the linked trans
			// hero's vnum is looked up instead; without a link the lock icons are left as they
			// were.
			if(target.trans_level == 0) {
				CHeroData tranData = GameDataTable.Instance().GetFindTransHero(target.vnum);
				if(tranData == null) {
					return;
				}
				transHeroVnum = tranData.vnum;
			}
			else {
				transHeroVnum = target.vnum;
			}
			
			CHeroTranscendenceData[] trans = GameDataTable.Instance().GetHeroTranscendence(transHeroVnum);
			
			//GDE 압생트 안되면 6성 3돌이면
			int transLimitLevel = 1;
			foreach (CHeroTranscendenceData d in trans) {
				if(transLimitLevel < d.Transcendence) {
					transLimitLevel = d.Transcendence;
				}
			}
			
			for (int i = 0; i < transLevelLocks.Length; ++i) {
				// Index i is locked when it is past the row count or past limit - 1. The i >
				// trans.Length test still leaves index Length unlocked, so the limit check does
				// the real work when the data is contiguous.
				if(i > trans.Length || i > transLimitLevel - 1) {
					transLevelLocks[i].SetActive(true);
					// The collider is looked up on the parent so the whole toggle stops taking
					// clicks, not just the lock icon.
					Collider c = transLevelLocks[i].GetComponentInParent<Collider>();
					c.enabled = false;
				}
				else {
					transLevelLocks[i].SetActive(false);
					Collider c = transLevelLocks[i].GetComponentInParent<Collider>();
					c.enabled = true;
				}
			}
		}
		else {
			//hide the transcendence target panel
			statContainer.SetActive(false);
			transLevelLabel.gameObject.SetActive(false);
			transInfoLabel.gameObject.SetActive(false);
			
			//set the transcendence condition panel
			topInfoLabel.gameObject.SetActive(true);
			bottomInfoLabel.gameObject.SetActive(true);
			transToggleContainer.SetActive(false);
			
			//set the text
	        topInfoLabel.text = Localization.Get("Text_Inv_Transcendence_TranscendenceCondition");
			topInfoLabel.fontSize = 22;
	        bottomInfoLabel.text = Localization.Get("Text_Inv_Transcendence_PleaseSelectTarget");
			
			targetSlot.Initialize(null);
			mtlSlot.Initialize(null);
			
			foreach (UILabel label in priceLabels) {
				if(label == null) continue;
				label.text = "0";
			}
		}
	}
	
	/// <summary>
	/// Sets the trans information.
	/// </summary>
	/// <param name='transLevel'>
	/// Trans level.
	/// </param>
	private void SetTransInformation(int transLevel) {
		// UpdateNextStat and the label code below both read the target slot, so nothing runs
		// without a target.
		if(EMPTY_TARGET) return;

		UpdateNextStat(transLevel);
		
		CharacterInformation targetInfo = targetSlot.GetCharacterInformation();
		
		//현재 트리거 레벨과 같을 경우 disable
		transDisableButton.SetActive(!(transLevel == targetInfo.trans_level));
		
		string transString = "Text_Transcendence_H";
		
		int transNext = transLevel + 1;
		// At trans level 0 the text key is built from the linked trans hero's vnum. Without a
		// linked trans hero the hero's own vnum is used.
		if(targetInfo.trans_level == 0) {
			//트랜스페디아에 발견되지 않은 허수아비일 경우 이므로 무조건 6성 3돌진화 됨
			CHeroData tranData = GameDataTable.Instance().GetFindTransHero(targetInfo.vnum);
			
			// The key has the form "Text_Transcendence_H<vnum>_<transLevel+1>", e.g. vnum 1234 at
			// level 2 gives "Text_Transcendence_H1234_3".
			transString += (tranData != null ? tranData.vnum : targetInfo.vnum).ToString() + "_" + transNext.ToString();
		}
		else {
			transString += targetInfo.vnum.ToString() + "_" + transNext.ToString();
		}
		
		transInfoLabel.text = Localization.Get(transString);
		transLevelLabel.text = string.Format(Localization.Get("Text_Inv_Transcendence_TransLevel"), transNext, GameDataTable.Instance().GetStarMaxLevel(6, transNext));

		foreach (UILabel label in priceLabels) {
			if(label == null) continue;
			// The price uses the chosen level, not the hero's current trans level, so it follows
			// the selected toggle.
			label.text = UtilFunctions.GetMoneyUnit(Constants.GetNextTranscendencePrice(transLevel, targetInfo.proto.StartStarRate)).ToString();
		}
	}
	
	/// <summary>
	/// Updates next stat infomation
	/// </summary>
	private void UpdateNextStat(int transLevel) {
		CharacterInformation targetInfo = targetSlot.GetCharacterInformation();
		
		int vnum = 0;
		if(targetInfo.trans_level == 0) {
			//트랜스페디아에 발견되지 않은 허수아비일 경우 이므로 무조건 6성 3돌진화 됨
			CHeroData tranData = GameDataTable.Instance().GetFindTransHero(targetInfo.vnum);
			
			// 출전 에픽만 예외처리로 2차변신 없음
			if(tranData == null) {
				return;
			}
			vnum = tranData.vnum;
		}
		else {
			vnum = targetInfo.vnum;
		}
		
		CharacterInformation currentInfo = new CharacterInformation();
		
		currentInfo.vnum = vnum;
		currentInfo.trans_level = transLevel;
		currentInfo.star_rate = 6;
		// MAX_LEVEL is read after vnum, trans_level and star_rate are set, since it is taken from
		// this object.
		currentInfo.level = currentInfo.MAX_LEVEL;
		currentInfo.owner = targetInfo.owner;
		
		currentInfo.itemSlot0 = targetInfo.itemSlot0;
		currentInfo.itemSlot1 = targetInfo.itemSlot1;
		currentInfo.itemSlot2 = targetInfo.itemSlot2;
		currentInfo.itemSlot3 = targetInfo.itemSlot3;
		currentInfo.itemSlot4 = targetInfo.itemSlot4;
		currentInfo.itemSlot5 = targetInfo.itemSlot5;
		currentInfo.runeSlot0 = targetInfo.runeSlot0;
		currentInfo.runeSlot1 = targetInfo.runeSlot1;
		currentInfo.runeSlot2 = targetInfo.runeSlot2;
		
		CharacterStatInfo currentStat = currentInfo.STAT;

		currentLevel.text = "Lv." + currentInfo.MAX_LEVEL;
		hp.text = currentStat.HP.ToString();
		atk.text = currentStat.ATK.ToString();
		def.text = currentStat.DEF.ToString();
		// Crit, crit damage and recovery are shown as percentages (0.15 -> "15%"); resist and
		// accuracy are only rounded.
		cri.text = Mathf.RoundToInt(currentStat.CriRate * 100).ToString() + "%";
		cri_dmg.text = Mathf.RoundToInt(currentStat.CriDmgRate * 100).ToString() + "%";
		resist.text = Mathf.RoundToInt(currentStat.ResistRate).ToString();
		accuracy.text = Mathf.RoundToInt(currentStat.AccuracyRate).ToString();
		atk_speed.text = currentStat.AtkSpeed.ToString();
		recovery.text = Mathf.RoundToInt(currentStat.RecoveryRate * 100).ToString() + "%";
		move_speed.text = currentStat.MoveSpeed.ToString();

		CharacterInformation nextInfo = new CharacterInformation();
		
		nextInfo.vnum = vnum;
		nextInfo.trans_level = transLevel + 1;
		nextInfo.star_rate = 6;
		nextInfo.level = nextInfo.MAX_LEVEL;
		nextInfo.owner = targetInfo.owner;

		nextInfo.itemSlot0 = targetInfo.itemSlot0;
		nextInfo.itemSlot1 = targetInfo.itemSlot1;
		nextInfo.itemSlot2 = targetInfo.itemSlot2;
		nextInfo.itemSlot3 = targetInfo.itemSlot3;
		nextInfo.itemSlot4 = targetInfo.itemSlot4;
		nextInfo.itemSlot5 = targetInfo.itemSlot5;
		nextInfo.runeSlot0 = targetInfo.runeSlot0;
		nextInfo.runeSlot1 = targetInfo.runeSlot1;
		nextInfo.runeSlot2 = targetInfo.runeSlot2;
		
		CharacterStatInfo nextStat = nextInfo.STAT;

		nextLevel.text = "Lv." + nextInfo.MAX_LEVEL;
		result_hp.text = nextStat.HP.ToString();
		result_atk.text = nextStat.ATK.ToString();
		result_def.text = nextStat.DEF.ToString();
		result_cri.text = Mathf.RoundToInt(nextStat.CriRate * 100).ToString() + "%";
		result_cri_dmg.text = Mathf.RoundToInt(nextStat.CriDmgRate * 100).ToString() + "%";
		result_resist.text = Mathf.RoundToInt(nextStat.ResistRate).ToString();
		result_accuracy.text = Mathf.RoundToInt(nextStat.AccuracyRate).ToString();
		result_atk_speed.text = nextStat.AtkSpeed.ToString();
		result_recovery.text = Mathf.RoundToInt(nextStat.RecoveryRate * 100).ToString() + "%";
		result_move_speed.text = nextStat.MoveSpeed.ToString();
	}
	
	public void OnTransLevelButton (UIToggle toggle) {
		if(toggle.value) {
			string[] split = toggle.name.Split('_');
			// The toggle name must begin with a 1-based level number before '_', e.g. "3_..."
			// selects level index 2. int.Parse throws on any other format.
			int level = int.Parse(split[0]) - 1;
			SetTransInformation(level);
		}
	}
	

	/// <summary>
	/// Sets the mtl hero.
	/// </summary>
	/// <param name='mtlInfo'>
	/// Mtl info.
	/// </param>
	public void SetMtlHero(CharacterInformation mtlInfo) {
		mtlSlot.Initialize(mtlInfo);
	}
	
	public void OnTranscedence () {
		StartCoroutine(ProcessTranscendence());
	}

	/// <summary>
	/// 캐릭터의 트랜스밴던스 진행
	/// </summary>
	/// <returns>
	/// The transcendence.
	/// </returns>
	private IEnumerator ProcessTranscendence () {
		CharacterInformation targetInfo = targetSlot.GetCharacterInformation();
		CharacterInformation mtlInfo = mtlSlot.GetCharacterInformation();
		
		if(targetInfo == null) {
			//대상캐릭터가 없습니다..
			yield return 
				MessageBox.ShowOk("Text_Inv_Transcendence_PleaseSelectTarget", delegate(bool r) { return; }); 
			
			yield break;
		}
		
		if(mtlInfo == null) {
			//재료캐릭터가 없습니다..
			yield return 
				MessageBox.ShowOk("Text_Inv_Transcendence_PleaseSelectMaterial", delegate(bool r) { return; }); 
			
			yield break;
		}
		
		// Gold is checked against the price for the current trans level, the same formula
		// SetTransInformation shows for that level.
		if(UserDataManager.Instance().userinfo.gold < Constants.GetNextTranscendencePrice(targetInfo.trans_level, targetInfo.proto.StartStarRate)) {
			//골드가 부족합니다.
			yield return
				MessageBox.ShowOk("Text_Inv_Transcendence_NotEnoughGold", delegate(bool r) { return; });
			
			yield break;
		}
		
		if(targetInfo.trans_level >= 5) {
			//더이상 트랜스할 수 없습니다.
			yield return
				MessageBox.ShowOk("Text_Inv_Transcendence_Limit", delegate(bool r) { return; });
			
			yield break;
		}
		
		//캐릭터 트랜스여부를 재확인 합니다.
		bool bOk = false;

		int transcendenceMaxLevel = GameDataTable.Instance()
			.GetStarMaxLevel(6, (targetInfo.trans_level + 1));

		// The callback stores !r, so a false result from ShowYesNo counts as confirmation here.
		yield return 
			MessageBox.ShowYesNo(Localization.Format("Text_Inv_Transcendence_ReallyTranscendence", new object[] { Localization.Get(targetInfo.proto.NAME), targetInfo.MAX_LEVEL , transcendenceMaxLevel}),
			             delegate(bool r) { bOk = !r;  return;}
					);
		
		if(bOk) {
			CharacterInformation resultInfo = new CharacterInformation();
			bool bSucess = false;
			
			yield return
				StartCoroutine(
					UserDataManager.Instance().TranscendenceHero(targetSlot.UID, mtlSlot.UID, 
							delegate(bool sucess, CharacterInformation charInfo) {
								bSucess = sucess;
								resultInfo = charInfo;
							}
						)
				);

			if(bSucess) {
				// A hero that can still transcend stays selected and the inventory is rebuilt with
				// its valid materials. Otherwise the full inventory returns, non-transcendable
				// heroes are disabled, and both slots are cleared.
				if(resultInfo.CAN_TRANSCENDENCE == true) {
					invScript.heroInventory.Initialize(GetTranscendenceMtl(resultInfo.id));
				
					//set invenotry hero select status
					invScript.heroInventory.SetSelectHeroStatus(resultInfo.id, true);
					invScript.SelectedCharacterID = resultInfo.id;
				
					//set the target info
					SetTargetHero(resultInfo);
					SetMtlHero(null);
				}
				else {
					invScript.RefreshHeroInventory(null);
					invScript.SetCantHeroTransDisable(true, GetCantTransHeroes());
					
					invScript.heroInventory.SetSelectHeroStatus(resultInfo.id, false);
					invScript.SelectedCharacterID = 0;
				
					//set the target info
					SetTargetHero(null);
					SetMtlHero(null);
				}
				
				WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();
				
				if(worldMapScript != null) {
					GameObject transEffectInst = UtilFunctions.MakeClone(TranscendanceEffectPrefab, true);
					transcendenceEffectScript transEffScript = transEffectInst.GetComponent<transcendenceEffectScript>();
					transEffScript.Initialize(resultInfo);
			
					// The effect object hides itself when it is done. The coroutine polls each
					// frame, so the chat message is sent only after the effect is destroyed.
					while(transEffectInst.activeSelf) {
						yield return null;
					}
				
					Destroy(transEffectInst);
				}
				
				//set transcendence chat message
				ChatManager.Instance().SendHeroTranscendence(resultInfo);
			}
		}
	}
	
	public long[] GetCantTransHeroes() {
		System.Collections.Generic.Dictionary<long, CharacterInformation>.ValueCollection heroes 
				= UserDataManager.Instance().charInfo.Values;
		
		System.Collections.Generic.List<long> cantTransUids = new System.Collections.Generic.List<long>();
		
		foreach (CharacterInformation info in heroes) {
			if(!info.CAN_TRANSCENDENCE) {
				cantTransUids.Add(info.id);
			}
		}
		
		return cantTransUids.ToArray();
	}
	
	/// <summary>
	/// Gets the transcendence mtl.
	/// </summary>
	/// <returns>
	/// The transcendence mtl.
	/// </returns>
	public CharacterInformation[] GetTranscendenceMtl(long heroUID) {
		// UID 0 means no hero and gives null, not an empty array.
		if(heroUID == 0) return null;
		
		// The dictionary indexer throws for an unknown UID before the null check below, so that
		// check only catches a stored null value.
		CharacterInformation targetHero = UserDataManager.Instance ().charInfo[heroUID];
		System.Collections.Generic.Dictionary<long, CharacterInformation>.ValueCollection heroes 
				= UserDataManager.Instance().charInfo.Values;

		if(targetHero == null) return null;
		
		System.Collections.Generic.List<CharacterInformation> heroList = new System.Collections.Generic.List<CharacterInformation>();
		
		// A target that cannot transcend gives an empty array rather than null.
		if(!targetHero.CAN_TRANSCENDENCE) {
			return heroList.ToArray();
		}
		
		//장착한 아이템이 있다면 target으로 설정 할 수 없음으로 필터링 하지 않음
		
		//from charinfo
		bool isNamed = targetHero.IS_NAMED;
		
		foreach (CharacterInformation curInfo in heroes) {
			
			//캐릭터 사전 선정 로직
			if(curInfo.trans_level >= 5) continue;
			
			// Heroes at trans level 5 and the target itself are never offered as material.
			if(targetHero == curInfo) continue;
			
			////////// 네임드의 경우의 재료 선정
			if(isNamed) {
				//네임드 재료로(6성 혹은 특수경우 캐릭터) 쓸여 있는지 체크
				
				if(curInfo.proto.vnum == 818400) {
					// For a named target, proto vnum 818400 is always accepted as material. It is
					// also tested against the general rule, so it could be added twice.
					heroList.Add(curInfo);
				}
				
				if(targetHero.proto.Kind == curInfo.proto.Kind &&		//종류 일치
					curInfo.star_rate == 6 &&							//트랜스완료캐릭터
					curInfo.level == curInfo.MAX_LEVEL &&				//최대레벨
					targetHero.proto.Prop == curInfo.proto.Prop &&		//속성 일치
					curInfo.proto.Awaken == 2)							//6성
				{
					heroList.Add(curInfo);
				}
			}
			else {
				//네임드가 아닌 경우는 재료 선정에서 네임드 캐릭터까지만 재료로 쓰이는 버그를 막기 때문에 예외처리 해줌

				if((targetHero.proto.Kind == curInfo.proto.Kind &&		//종류 일치
					curInfo.star_rate == 6 &&							//트랜스완료캐릭터
					curInfo.level == curInfo.MAX_LEVEL &&				//최대레벨
					targetHero.proto.Prop == curInfo.proto.Prop &&		//속성 일치
					curInfo.proto.Awaken == 2) || 						//6성
					(false == targetHero.IS_NAMED && curInfo.proto.Job == CSDataLibrary.JOB_TYPE.Trans &&
						targetHero.proto.StartStarRate == curInfo.proto.StartStarRate)) {
					//용병 출신 타겟의 경우
					//트랜스타입별 트랜스 출신을 필요재료로 추가
					if(curInfo.proto.vnum == 818400) continue;
					
					heroList.Add(curInfo);
				}
			}
		}
		
		return heroList.ToArray();
	}
	
	public bool GetMatchTarget(CharacterInformation targetInfo) {
		if(targetInfo == null) return false;
		
		//트랜스밴던스가 가능하며, 6성, 트랜스레벨이 4이하
		//만렙, 재능만랩 체크
		if(targetInfo.CAN_TRANSCENDENCE == true &&
			targetInfo.star_rate == 6 &&
			targetInfo.trans_level < 5) 
		{
			//만랩체크
			if(UtilFunctions.isTransceHeroVnum(targetInfo.vnum.ToString())) {
				//6성 3돌 만랩 체크
				if(targetInfo.level == GameDataTable.Instance().GetStarMaxLevel(targetInfo.star_rate, targetInfo.trans_level)) {
					return true;
				}
			}
			else {
				//진68이상 재능 만랩 체크
				if(targetInfo.skill_level_0 == targetInfo.skill_max_level_0 &&
					targetInfo.skill_level_1 == targetInfo.skill_max_level_1 &&
					targetInfo.skill_level_2 == targetInfo.skill_max_level_2 &&
					targetInfo.proto.Awaken == 2) {
					return true;
				}
			}
		}
		
		return false;
	}
	
	public bool GetMatchMaterial(CharacterInformation mtlInfo) {
		if(mtlInfo == null || EMPTY_TARGET) return false;
		
		CharacterInformation targetInfo = targetSlot.GetCharacterInformation();
		
		if(mtlInfo.proto.Kind == targetInfo.proto.Kind &&		//종류 일치
			mtlInfo.star_rate == 6 &&							//트랜스완료캐릭터
			mtlInfo.level == mtlInfo.MAX_LEVEL &&				//최대레벨
			mtlInfo.proto.Awaken == 2 &&						//6성
			targetInfo.proto.Prop == mtlInfo.proto.Prop)		//속성 일치
		{
			return true;
		}
		else if(mtlInfo.proto.Job == CSDataLibrary.JOB_TYPE.Trans &&		//트랜스타입분류
				mtlInfo.proto.StartStarRate == targetInfo.proto.StartStarRate) { //같은 트랜스밴던스 페디아 속성(?)
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Raises the target cancel event.
	/// </summary>
	public void OnTargetCancel() {
		// Clears the inventory selection marks for both target and material before
		// Initialize(null) empties the slots, since the UIDs are unreadable afterward.
		if(EMPTY_TARGET) return;
		
		//모든 버튼 재활성화(토글, 대상 취소 버튼)
		transDisableButton.SetActive(true);
		
		//set invenotry hero select status
		CharacterInformation info = targetSlot.GetCharacterInformation();
		
		if(info != null) {
			invScript.heroInventory.SetSelectHeroStatus(info.id, false);
			invScript.SelectedCharacterID = 0;
			
			invScript.RefreshHeroInventory(null);
			invScript.SetCantHeroTransDisable(true, GetCantTransHeroes());
			
			MltText.text = string.Empty;
			
			//return the material character
			CharacterInformation mtlInfo = mtlSlot.GetCharacterInformation();
			
			if(mtlInfo != null) {
				invScript.heroInventory.SetSelectHeroStatus(mtlInfo.id, false);
			}

			//clear slot
			Initialize(null);

			//unselect sound
			UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_SlotOff);
		}
	}
	
	/// <summary>
	/// Raises the mtl cancel event.
	/// </summary>
	public void OnMtlCancel() {
		// Only the material is released, and the target panel stays as it is.
		if(EMPTY_MATERIAL) return;
		
		//update inventory select status
		CharacterInformation mtlInfo = mtlSlot.GetCharacterInformation();
		
		if(mtlInfo != null) {
			invScript.heroInventory.SetSelectHeroStatus(mtlInfo.id, false);
		}
		
		//clear slot
		mtlSlot.Initialize(null);
	}
}
