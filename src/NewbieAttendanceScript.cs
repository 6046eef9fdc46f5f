/*
 * Shows the newbie attendance board: one clear mark per completed day, a remaining-days count, and
 * the mark for the current day. For a new event the current day's mark appears after one second
 * with its tween enabled; otherwise it appears at once.
 */
using UnityEngine;

public class NewbieAttendanceScript : MonoBehaviour {
	public UILabel	remainDays;
	public GameObject[] clearObjects = new GameObject[8];

	public void Initialize() {
		NewbieAttendanceInformation newbieInformation	= UserDataManager.Instance().newbieAttendanceInformation;

		foreach( var gameObject in clearObjects ) {
			gameObject.SetActive( false );
		}
		// Marks days 0 to progress-1, skipping indexes past the array and empty entries.
		for( int i = 0; i < newbieInformation.progress; i++ ) {
			if( i < clearObjects.Length && clearObjects[i] != null ) {
				clearObjects[i].SetActive( true );
			}
		}

		if( remainDays != null ) {
			// Example: end_progress 7 with progress 2 shows 4.
			remainDays.text = (newbieInformation.end_progress - newbieInformation.progress - 1).ToString();
		}

		if( newbieInformation.new_event == true ) {
			Invoke( "InvokeClear", 1 );
		} else {
			// progress also indexes the current day's mark, so that mark is shown along with the
			// earlier ones.
			int index = newbieInformation.progress;
			if( index < clearObjects.Length && clearObjects[index] != null ) {
				clearObjects[index].SetActive( true );
			}
		}
	}

	private void InvokeClear() {
		NewbieAttendanceInformation newbieInformation	= UserDataManager.Instance().newbieAttendanceInformation;

		// progress is read again at call time rather than reusing the value Initialize saw.
		int index = newbieInformation.progress;
		if( index < clearObjects.Length && clearObjects[index] != null ) {
			clearObjects[index].SetActive( true );

			UITweener tween = clearObjects[index].GetComponent<UITweener>();
			if( tween ) {
				tween.enabled = true;
			}
		}
	}

	public void OnClose() {
		gameObject.SetActive( false );
	}
}
