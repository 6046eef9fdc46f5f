/*
 * Keeps a shared static list of enabled back-button components in the order they were enabled, so
 * only the most recently enabled one reacts to Escape, by sending OnClick to its own enabled
 * UIButton. Escape is ignored during tutorials, while loading is in progress, or while the shared
 * bBackDisable flag is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class BackBtnComponent : MonoBehaviour 
{
	protected bool bBackBtnPressed;
	protected static List<BackBtnComponent> backBtns = new List<BackBtnComponent>(100);
	protected static bool bBackDisable = false;
	
	public static int BackBtnsCount()
	{
		return backBtns.Count;
	}
	
	void OnEnable()
	{
		bBackBtnPressed = false;
		
		// Re-enabling moves this instance to the end of the list, which makes it the one that
		// answers Escape.
		if(backBtns.Contains(this))
			backBtns.Remove(this);
		
		backBtns.Add(this);
	}
	
	void OnDisable()
	{
		if(backBtns.Contains(this))
			backBtns.Remove(this);
	}
	
	public void BtnSoundPlay()
	{
		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_BackBtTouch);
	}
	protected virtual void Update()
	{
		if(bBackBtnPressed)
			return;
		if(TutorialScript.IsPlayingTutorial)
			return;
		
		bool bInput = Input.GetKeyDown(KeyCode.Escape);
		bool bLast	= (backBtns.Last() == this);
		
		if(bLast && bInput)
		{
			if(LoadingProgressScript.LoadingCount > 0) return;
			if(bBackDisable) return;
			
			UIButton otherBtn = GetComponent<UIButton>();
			if(otherBtn && otherBtn.isEnabled)
			{
				otherBtn.SendMessage("OnClick");
				bBackBtnPressed = true;
				
				UICamera.currentTouch = null;
				UICamera.currentTouchID = -100;
				for(int i = 0; i < UICamera.activeTouches.Count; i++)
					UICamera.RemoveTouch(i);
			}
		}
	}
}
