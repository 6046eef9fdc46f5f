/*
 * Keeps a body part hidden by scaling it to zero and shows it for a set time. Start records the
 * part's scale and collapses it. ShowPart restores the scale, schedules HidePart after the given
 * duration and spawns a show effect parented to the part. HidePart collapses the part again and
 * parents the hide effect to the transform passed to ShowPart. CancelSkill drops the pending timer
 * and hides the part at once.
 */
using UnityEngine;

public class Hero_HideParts : MonoBehaviour
{
	public enum ReferenceDuration_TYPE
	{
		None		= 0,
		Status1		= 1,
		Status2		= 2,
		Status3		= 3,			
		AddStatus	= 4,
	}

	public Transform hidePart;
	public GameObject showFxObj;
	public GameObject hideFxObj;
	public ReferenceDuration_TYPE duration_type;
	public int selectSkillSlot = 0;

	Vector3 originalSize = Vector3.zero;

	Transform ownerTransform = null;

	void Start ()
	{
		if(hidePart)
		{
			originalSize = hidePart.transform.localScale;
			hidePart.transform.localScale = Vector3.zero;
		}
	}

	public void ShowPart(float duration, Transform tr)
	{
		// This transform is kept for HidePart. If ShowPart never ran, it stays null and the hide
		// effect is placed at the scene root.
		ownerTransform = tr;

		if(hidePart)
	    {
		    hidePart.transform.localScale = originalSize;
		    // A second ShowPart adds a second Invoke without cancelling the first, so the earlier
		    // timer still fires and hides the part.
		    Invoke("HidePart", duration);
		}

		if (showFxObj != null)
		{
		    // The prefab's own position is used as an offset from the part's world position, and
		    // its rotation is combined with the part's rotation.
		    GameObject fxObj = Instantiate(showFxObj, showFxObj.transform.position + hidePart.position, hidePart.transform.rotation * showFxObj.transform.rotation) as GameObject;
			fxObj.transform.parent = hidePart.transform;
		}
	}

	public void HidePart()
	{
		if(hidePart)
		{
			hidePart.transform.localScale = Vector3.zero;
		}

		if(hideFxObj != null)
		{
			GameObject FxObject = Instantiate(hideFxObj, hideFxObj.transform.position + hidePart.position, hidePart.transform.rotation * hideFxObj.transform.rotation) as GameObject;
			FxObject.transform.parent = ownerTransform;    
		}
	}
	
	public void CancelSkill()
	{
		// The pending timer is cancelled first so that HidePart does not run a second time later.
		CancelInvoke("HidePart");
		HidePart();
	}
	
}
