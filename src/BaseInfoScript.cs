/*
 * Shows a popup frame just above the mouse cursor, keeps it inside a local box of ±450 by ±360,
 * and destroys it after AutoCloseTime seconds or on any left-button press. Subclasses fill in the
 * content and then call ResetPosition.
 */
using UnityEngine;

public class BaseInfoScript : MonoBehaviour 
{
	public	float	AutoCloseTime	= 5.0f;

	public GameObject InfoFrame;
	
	private	bool	unCollider;
	
	public void	ResetPosition()
	{
		GameObject	uiRoot = UtilFunctions.GetUIRoot();
		if( uiRoot && InfoFrame)
		{
			Camera	uiCam = uiRoot.GetComponentInChildren<Camera>();
			
			if( uiCam != null)
			{
				BoxCollider c = InfoFrame.GetComponentInChildren<BoxCollider>();
				
				InfoFrame.transform.position = uiCam.ScreenToWorldPoint(Input.mousePosition);
				// Raises the frame by half its collider height above the cursor point.
				InfoFrame.transform.localPosition += Vector3.up * c.size.y/2;
				
				Vector3 redirectPos = InfoFrame.transform.localPosition;
				
				float	min, max, bottom, top;
				min = InfoFrame.transform.localPosition.x - c.size.x/2;
				max = InfoFrame.transform.localPosition.x + c.size.x/2;
				bottom = InfoFrame.transform.localPosition.y - c.size.y/2;
				top = InfoFrame.transform.localPosition.y + c.size.y/2;
				
				// Each edge that crosses the box shifts the frame by half its width or a full
				// height; e.g. a 200-wide frame at x=-400 has min -500, so x becomes -300.
				if(min <= -450)
				{
					redirectPos.x += c.size.x/2;
				}
				
				if(max >= 450)
				{
					redirectPos.x -= c.size.x/2;
				}
				
				if(bottom <= -360)
				{
					redirectPos.y+= c.size.y;
				}
				
				if(top >= 360)
				{
					redirectPos.y -= c.size.y;
				}
				
				InfoFrame.transform.localPosition = redirectPos;
			}
		}
		
		// Schedules Close only once, so repeated ResetPosition calls do not restart the timer.
		if( IsInvoking("Close") == false)
			Invoke("Close", AutoCloseTime);
	}
	
	protected	virtual	void	UnCollider()
	{
		collider.enabled = false;
		
		foreach(var item in GetComponentsInChildren<Collider>())
			item.enabled = false;
		
	}
	
	public	void	Close()
	{
		// Drops the pending timer when a click closes the popup first.
		if( IsInvoking("Close") == true)
			CancelInvoke("Close");
		
		gameObject.SetActive(false);
		Destroy(gameObject);
	}
	
	void	Update()
	{
		if(unCollider == false && Input.GetMouseButtonUp(0))
		{
			unCollider = true;
			UnCollider();
		}
		
		// Any left press closes the popup, including one that lands on the popup itself.
		if(Input.GetMouseButtonDown(0))
		{
			if(gameObject.activeSelf)
				Close();
		}
	}
}
