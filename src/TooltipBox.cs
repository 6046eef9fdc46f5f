/*
 * Shows a timed tooltip at a given position, picking one of four arrow variants by screen region
 * unless the caller forces one. The tooltip destroys itself after the timeout or on a later mouse
 * press.
 */
using UnityEngine;

public class TooltipBox : MonoBehaviour
{
	public GameObject top;
	public GameObject bottom;
	public GameObject left;
	public GameObject right;

	private bool unCollider = false;

	public void Initialize(Vector3 position, string text, float timeout, bool TBReverse = false, bool LRreverse = false, int TBLR = 0)
	{
		// Cancelling first means calling Initialize again restarts the timeout instead of stacking
		// Close calls.
		CancelInvoke("Close");
		Invoke("Close", timeout);

		GameObject obj = top;

		GameObject uiRoot = UtilFunctions.GetUIRoot();
		if(uiRoot)
		{
			Camera cam = uiRoot.GetComponentInChildren<Camera>();
			if(cam)
			{
				// The position is offset by the UI camera's x and y before the viewport test.
				position.x += cam.transform.position.x;
				position.y += cam.transform.position.y;

				Vector3 screenPos = cam.WorldToViewportPoint(position);
				// Later checks override earlier ones, so x takes priority over y. For example,
				// viewport (0.2, 0.8) first picks bottom, then left.
				if(screenPos.y < 0.5f)
				{
					obj = top;
				}
				if(screenPos.y > 0.5f)
				{
					obj = bottom;
				}
				if(screenPos.x < 0.3f)
				{
					obj = left;
				}
				if(screenPos.x > 0.7f)
				{
					obj = right;
				}

				// TBLR 1 to 4 forces top, bottom, left or right. Any other value keeps the choice
				// made from screen position.
				if(TBLR != 0){
					if(TBLR == 1){
						obj = top;
					}
					else if (TBLR == 2){
						obj = bottom;
					}
					else if(TBLR == 3){
						obj = left;
					}
					else if(TBLR == 4){
						obj = right;
					}
				}
			}
		}

		if(obj)
		{
			obj.SetActive(true);
			UILabel label = obj.GetComponentInChildren<UILabel>();
			if(label)
			{
				label.text = text;
			}
			obj.transform.position = position;

			// Flips the arrow 180 degrees on X, Y or both, and turns the label the same way.
			if(TBReverse && !LRreverse){
				obj.transform.eulerAngles = new Vector3(180f,0f,0f);
				label.transform.localEulerAngles = new Vector3(180f, 0f, 0f);
			}else if(!TBReverse && LRreverse){
				obj.transform.eulerAngles = new Vector3(0f,180f,0f);
				label.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			}else if(TBReverse && LRreverse){
				obj.transform.eulerAngles = new Vector3(180f,180f,0f);
				label.transform.localEulerAngles = new Vector3(180f, 180f, 0f);
			}
		}
	}

	private void Close()
	{
		this.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(this.gameObject);
	}

	private void UnCollider()
	{
		this.collider.enabled = false;

		Collider [] colliders = this.GetComponentsInChildren<Collider>();
		foreach(Collider c in colliders)
		{
			c.enabled = false;
		}
	}

	private void Update()
	{
		// The first mouse release disables the root collider and all child colliders, just once.
		if(!unCollider && Input.GetMouseButtonUp(0))
		{
			unCollider = true;
			UnCollider();
		}
		// Any mouse press while the tooltip is active closes it.
		if(Input.GetMouseButtonDown(0) && this.gameObject.activeSelf)
		{
			Close();
		}
	}
}
