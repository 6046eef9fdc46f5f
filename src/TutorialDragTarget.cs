/*
 * Stretches this object from a source point to a target point and moves a UI hand panel back and
 * forth between the screen positions of those two points, fading it in and out as it goes.
 * Initialize stores both world positions once, and Update does nothing until it has run. On the
 * first Update the hand panel is moved under the UI root, and it is hidden on any frame that has
 * no main camera.
 */
using UnityEngine;

public class TutorialDragTarget : MonoBehaviour
{
	public GameObject dragSource;
	public GameObject dragTarget;
	
	public UIPanel dragHandPanel;
	public float DragHandSpeed = 1.0f;
	protected float DragHandT = 0.0f;
	
	protected Vector3 sourcePos;
	protected Vector3 targetPos;
	
	protected bool bInitialize = false;
	
	public void Initialize(GameObject dragSource, GameObject dragTarget)
	{
		sourcePos = dragSource.transform.position;
		targetPos = dragTarget.transform.position;
		
		// If source and target are the same object, the target is put 3 units away along the (x,
		// -z) diagonal, about (2.12, 0, -2.12), so the direction and length in Update are not
		// zero.
		if(dragTarget == dragSource)
		{
			//回転
			targetPos = sourcePos + new Vector3(0.5f, 0.0f, -0.5f).normalized * 3.0f;
		}
		
		bInitialize = true;
	}
	
	void Update ()
	{
		if(bInitialize == false) {
			return;
		}
		
		transform.position = sourcePos;
		Vector3 dir = (targetPos - sourcePos).normalized;
		float length = Vector3.Distance(targetPos, sourcePos);
		transform.rotation = Quaternion.LookRotation(dir);
		// The z scale equals the distance, so points 4 units apart give a scale of (1, 1, 4).
		transform.localScale = new Vector3(1.0f, 1.0f, length);
		
		GameObject uiRoot = UtilFunctions.GetUIRoot();
		
		if(dragHandPanel.transform.parent != uiRoot.transform)
		{
			dragHandPanel.gameObject.SetActive(true);
			dragHandPanel.transform.parent = uiRoot.transform;
			dragHandPanel.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			dragHandPanel.transform.localRotation = Quaternion.identity;
			dragHandPanel.transform.localPosition = new Vector3(1.0f, 1.0f, 1.0f);
		}
		
		if(Camera.main != null)
		{
			dragHandPanel.gameObject.SetActive(true);
			Vector3 screenPositionSource = Camera.main.WorldToScreenPoint(sourcePos);
			Vector3 screenPositionTarget = Camera.main.WorldToScreenPoint(targetPos);
			// The point is projected to the screen with the scene camera and then back through the
			// UI camera, so the panel sits over the scene point.
			Vector3 uiPositionSource = UICamera.mainCamera.ScreenToWorldPoint(screenPositionSource);
			Vector3 uiPositionTarget = UICamera.mainCamera.ScreenToWorldPoint(screenPositionTarget);
			
			// With a speed of 1, half a second after a reset gives t = 0.5.
			float t = Mathf.Clamp01(DragHandT / DragHandSpeed);
			dragHandPanel.transform.position = Vector3.Lerp(uiPositionSource, uiPositionTarget, t);
			// Unscaled time keeps the hand moving while Time.timeScale is 0.
			DragHandT += Time.unscaledDeltaTime;
			if(DragHandT > 1.0f)
			{
				DragHandT = 0.0f;
			}
			
			if(t < 0.2f)
			{
				// Fades in over the first fifth of the motion, so t = 0.1 gives an alpha of 0.5.
				float alpha = Mathf.Clamp01(t / 0.2f);
				dragHandPanel.alpha = alpha;
			}
			else if(t > 0.8f)
			{
				float alpha = Mathf.Clamp01(t -4.0f);
				dragHandPanel.alpha = alpha;
			}
			else
			{
				dragHandPanel.alpha = 1.0f;
			}
			
		}
		else
		{
			//タッチできない
			dragHandPanel.gameObject.SetActive(false);
		}
	}
	
	private void SetDestroy()
	{
		dragHandPanel.transform.parent = transform;
		gameObject.SetActive(false);
		Destroy(gameObject);
	}
};
