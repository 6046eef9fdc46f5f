/*
 * Shows the combo attendance panel from the user's stored combo information. It shows the current
 * round number, up to three progress marks, the round's reward text and icon, and a cleared badge
 * once the combo reaches three. A new event shows the badge after two seconds with a tween;
 * otherwise the badge appears at once. A separate detail view marks which of ten rounds are
 * cleared.
 */
using UnityEngine;


public class ComboAttendanceScript : MonoBehaviour {
	public	UILabel	roundCountLabel;
	public	GameObject[]	progressionObjects;
	public	GameObject	rewardClear;
	public	UITweener	rewardTween;
	public	UILabel		rewardText;
	public	GameObject[]	rewardIcons;

	public	GameObject	comboAttendanceAllInfo;
	public	GameObject[]	comboAttendanceAllInfo_clear;

	public void Initialize() {
		// All reward icons are hidden first so that only the current round's icon stays visible.
		rewardClear.SetActive( false );
		for( int i = 0; i < rewardIcons.Length; i++ ) {
			if( rewardIcons[i].activeSelf == true ) {
				rewardIcons[i].SetActive( false );
			}
		}

		ComboAttendanceInformation comboInformation	= UserDataManager.Instance().comboAttendanceInformation;

		roundCountLabel.text					= comboInformation.progress.ToString();

		// combo is the number of marks shown; combo 2 shows the first two marks and hides the
		// third.
		progressionObjects[0].SetActive( comboInformation.combo >= 1 );
		progressionObjects[1].SetActive( comboInformation.combo >= 2 );
		progressionObjects[2].SetActive( comboInformation.combo >= 3 );
		
		rewardText.text		= Localization.Get( "Text_ComboAttendanceReward_" + comboInformation.progress );
		// progress is 1-based here: progress 1 shows rewardIcons[0], and it also forms the suffix
		// of the reward text key.
		rewardIcons[comboInformation.progress-1].SetActive( true );

		if( comboInformation.combo == 3 ) {
			if( comboInformation.new_event == true ) {
				Invoke( "InvokeReward", 2.0f );
			} else {
				rewardClear.SetActive( true );
			}
		}
	}

	public void InvokeReward() {
		rewardClear.SetActive( true );
		rewardTween.enabled = true;
		rewardTween.ResetToBeginning();
		rewardTween.PlayForward();
	}

	public void OnComboAttendanceInfo() {
		ComboAttendanceInformation comboInformation	= UserDataManager.Instance().comboAttendanceInformation;

		comboAttendanceAllInfo.SetActive( true );
		// Exactly ten entries are read, so the clear array needs at least ten. Rounds before the
		// current one are cleared, and the current one too when its combo is 3; progress 4 with
		// combo 3 marks entries 0 to 3.
		for( int i = 0; i < 10; i++ ) {
			comboAttendanceAllInfo_clear[i].SetActive( i < (comboInformation.progress-1) );
			if( i == (comboInformation.progress-1) && comboInformation.combo == 3 ) {
				comboAttendanceAllInfo_clear[i].SetActive( true );
			}
		}
	}

	public void CloseComboAttendanceInfo() {
		comboAttendanceAllInfo.SetActive( false );
	}
}
