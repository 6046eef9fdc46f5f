/*
 * Shows or hides this guide object from Initialize, based on the chosen condition, the tutorial
 * state and the player's stage and inventory data. CheckCondition looks at the record for easy
 * dungeon 1-4 and may set ForcedDisable. Once that flag is set, later Initialize calls hide the
 * object while tutorials are running. When SUMMON_SHOP has "Tutor_Basic" set to 1, the tutorial
 * checks are skipped.
 */
using UnityEngine;

public class TutorialGuideMaker : MonoBehaviour {
	public enum CONDITION
	{
		ADVENTURE,			//冒険が失敗がTrue
		SUMMON_SHOP,		//サモンがTrueになる
		RESULT_TOLOBBY,		//クエスト後のロビーのハント Trueは片手永久設置なので注意
	}
	public CONDITION Condition;
	
	/// <summary>
	/// Nothing here resets this flag once CheckCondition sets it.
	/// </summary>
	protected bool ForcedDisable;	//強制的に終了させるため
	//チュートリアルチェック
	public void Initialize() {
		if(Condition == CONDITION.SUMMON_SHOP) {
			int limited = PlayerPrefsScript.GetInt("Tutor_Basic", 0);
			if(limited == 1) {
				gameObject.SetActive(CheckCondition());
				return ;
			}
		}

		if (!TutorialScript.IsInTutorials) {
			gameObject.SetActive(false);
			return;
		}
		
		if(ForcedDisable) {
			gameObject.SetActive(false);
			return ;		
		}
		
		gameObject.SetActive(CheckCondition());
	}
	
	//クリアの条件
	protected bool CheckCondition() {
		StageInfo sInfo = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 4, DUNGEON_DIFFICULTY.EASY);
		switch(Condition) {
		case CONDITION.ADVENTURE:
			// With no record, the stage counts as not yet played, and the guide needs at least
			// three characters.
			if(sInfo == null) {
				//初回は3キャラ以上居ればOK
				if(UserDataManager.Instance().charInfo.Count >= 3) {
					return true;	
				}
				return false;
			}
			else {
				//すでにクリアしてたら表示させない
				if(sInfo != null && sInfo.clear == true) {
					ForcedDisable = true;
					return false;
				}
			}
			// A record that exists but is not cleared falls through to return true.
			break;
		case CONDITION.SUMMON_SHOP:
			if(sInfo != null && sInfo.clear == true && TutorialScript.CheckCondition("Tutor_6") == false) {
				//レベル５超えてるか
				if(UserDataManager.Instance().userinfo.level > 5) {
					return false;
				}
				//レアスクロール持ってるか
				if(UserDataManager.Instance().userSummonResourceInformation.rare_scroll >= 1) {
					return true;
				}
				else {
					// Setting the pref back to 0 makes later Initialize calls go through the
					// tutorial checks again.
					gameObject.SetActive(false);
					PlayerPrefsScript.SetInt("Tutor_Basic", 0);
					ForcedDisable = true;
					return false;
				}
			}
			else {
				//お使いがクリアしてなかったら表示しない
				return false;
			}
		case CONDITION.RESULT_TOLOBBY:
			if(sInfo == null) {
				// The guide shows only if stage 1-3 has a record that is not cleared, and a
				// missing record hides it.
				StageInfo sInfok = UserDataManager.Instance().GetStageInfo(WORLD_TYPE.DUNGEON, 1, 3, DUNGEON_DIFFICULTY.EASY);
				//0,1,2をクリアしてるか(クエスト説明のために必須
				if(sInfok != null && sInfok.clear == false) {
					return true;
				}
				else {
					return false;
				}
				
			}
			else {
				//クエスト実施してない
				if(sInfo != null && sInfo.clear == false) {
					return false;
				}
				//すでにターン感シーンを見てるか
				if(sInfo != null && sInfo.clear == true) {
					// The object shows on this call, but the flag hides it on later calls during
					// tutorials.
					ForcedDisable = true;
					return true;
				}
			}
			
			break;
			
		}
		
		return true;
	}
}
