/*
 * Drives the ring under a character: it sets an HP gauge shader value, toggles a selection ring,
 * and keeps an arrow at the collider height of the parent's PlayerController. The child objects
 * are looked up by name in Start, so SetHPGage and ShowSelectionRing need Start to have run first.
 */
using UnityEngine;

public class CharacterBottomRing : MonoBehaviour
{
	public GameObject ArrowObject;
	
	private GameObject hpObject;
	private GameObject selectionRing;
	
	public void SetHPGage(float v)
	{
		// The value is inverted before it reaches the shader: v = 0.25 writes 0.75.
		hpObject.renderer.material.SetFloat("TimerValue0", 1.0f - v);
	}
	
	public void ShowSelectionRing( bool isShow )
	{
		selectionRing.SetActive( isShow );
	}
	
	void Start()
	{
		hpObject = UtilFunctions.GetChildObjectByName(gameObject, "HP", false);
		selectionRing = UtilFunctions.GetChildObjectByName(gameObject, "SelectionRing", false);
	}
	
	void Update()
	{
		GameObject parentObject = transform.parent.gameObject;
		if ( parentObject && ArrowObject )
		{
			PlayerController parentController = parentObject.GetComponent<PlayerController>();
			if ( parentController )
			{
				// The arrow is repositioned every frame, so it follows any change in the collider
				// height.
				ArrowObject.transform.localPosition = new Vector3( 0.0f, parentController.skinCollider.height, 0.0f );
			}
		}
	}
}
