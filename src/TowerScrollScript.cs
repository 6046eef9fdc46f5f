/*
 * Scrolls scrollObject vertically from drags. Each frame it shows the up arrow while y is above
 * MaxY and the down arrow while y is below MinY.
 */
using UnityEngine;

public class TowerScrollScript : MonoBehaviour {
	public GameObject scrollObject;
	public float MinY;
	public float MaxY;
	public GameObject availUpArrow = null;
	public GameObject availDownArrow = null;

	public float ScrollFactor = 1;

	protected float pressed_y = 0;
	protected float pressed_t = 0;

	void OnDrag (Vector2 delta)
    {
		Vector3 localPos = scrollObject.transform.localPosition;
		localPos.y += delta.y * ScrollFactor;
		// Min against MinY, then Max against MaxY, keeps y within [MaxY, MinY]: with MinY 0, MaxY
		// -500, y -10 and delta 20 at factor 1, y becomes 10, then 0.
		localPos.y = Mathf.Min( MinY, localPos.y );
		localPos.y = Mathf.Max( MaxY, localPos.y );
		scrollObject.transform.localPosition = localPos;
    }

	void OnPress (bool isDown)
    {		
		if ( isDown ) {
			pressed_y = Input.mousePosition.y;
			pressed_t = Time.time;
		}
	}

	void Update()
	{
		if ( scrollObject.transform.localPosition.y > MaxY ) {
			availUpArrow.SetActive( true );
		} else {
			availUpArrow.SetActive( false );
		}

		if ( scrollObject.transform.localPosition.y < MinY ) {
			availDownArrow.SetActive( true );
		} else {
			availDownArrow.SetActive( false );
		}
	}
}
