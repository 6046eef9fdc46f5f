/*
 * Plays a short victory-then-idle animation on a character model when it is touched, ignoring
 * touches while an animation is already playing.
 */
using UnityEngine;
using System.Collections;

public class ModelTouchAnimSlot : MonoBehaviour {

	protected bool bPlayingAnim = false;
	protected WorldMapScript.ECurrentMenu StartingMenu;

	public void Initialize()
	{
		if(bPlayingAnim == true)
			return;
		
		bPlayingAnim = true;
		StartCoroutine(StartAnimation());
	}

	private void OnEnable()
	{
		StartingMenu = WorldMapScript.currentMenu;
	}

	private IEnumerator StartAnimation()
	{
		PlayerController pc = this.gameObject.GetComponent<PlayerController>();
		if(pc)
		{
			Animator aniController = this.gameObject.GetComponent<Animator>();
			if(aniController)
			{
				aniController.Play("Victory01");
				yield return StartCoroutine(pc.WaitForAnimState("Victory01"));
				pc.SendMessage("OnTalk", SendMessageOptions.DontRequireReceiver);
			}
		
			// This wait runs even when there is no Animator.
			yield return StartCoroutine(pc.WaitForAnimLength(0.9f));
			
			if(aniController != null)
			{
				aniController.CrossFade("Idle", 0.1f);
				yield return StartCoroutine(pc.WaitForAnimState("Idle"));
			}
		}
		
		this.bPlayingAnim = false;
	}

	private void OnDisable()
	{
		// Deactivating the GameObject stops the coroutine before it can clear bPlayingAnim. The
		// flag is therefore cleared here, but only when the world map menu has changed since
		// OnEnable recorded it.
		if(StartingMenu != WorldMapScript.currentMenu)
			bPlayingAnim = false;
	}
};
