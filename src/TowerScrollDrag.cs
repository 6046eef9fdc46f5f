/*
 * Forwards drag deltas received by this object to a TowerScrollScript through SendMessage.
 */
using UnityEngine;

public class TowerScrollDrag : MonoBehaviour {
	//inspector
	public TowerScrollScript destScrollScript = null;

	void OnDrag (Vector2 delta)
    {
		if( destScrollScript != null )
			destScrollScript.SendMessage( "OnDrag", delta );
	}

}
