/*
 * Labels each slot with a localized count text numbered from 1, so the first label gets 1 and the
 * third gets 3.
 */
using UnityEngine;

public class ComboAttendanceInfoScript : MonoBehaviour {
	public UILabel[] SlotsCountLabel;

	// Use this for initialization
	void Start () {
		for( int i = 0; i < SlotsCountLabel.Length; i++ ) {
			SlotsCountLabel[i].text = Localization.Format( "Text_ComboAttendanceInfo_Count", i+1 );
		}
	}
}
