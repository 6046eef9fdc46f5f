/*
 * Steps through a fixed sequence of tutorial images. Each newly shown image keeps its collider off
 * for one second of real time. A touch on the last image ends the tutorial and can remove the
 * whole object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialUI : MonoBehaviour 
{
	public UITexture[] Textures;
	int count;
	public bool bEndTutorial = false;
	public bool bSelfDestroy = true;

	void Start()
	{
		StartCoroutine(StartImage(Textures));
	}

	public void Touch()
	{
		StartCoroutine(NextImage(Textures));
	}

	IEnumerator StartImage(UITexture[] TutorialList)
	{
		TutorialList[count].gameObject.collider.enabled = false;
		// Real time keeps the one-second lockout running even when Time.timeScale is zero.
		float realTime = Time.realtimeSinceStartup;
		while (true)
		{
			if (realTime + 1f <= Time.realtimeSinceStartup)
				break;
			yield return null;
		}
		TutorialList[count].gameObject.collider.enabled = true;
	}

	IEnumerator NextImage(UITexture[] TutorialList)
	{
		// With three textures, touches move count from 0 to 1 and from 1 to 2, and the touch at
		// count 2 ends the tutorial.
		if (count + 1 == TutorialList.Length)
		{
			bEndTutorial = true;
			TutorialList[count].gameObject.SetActive(false);
			if (bSelfDestroy)
				Destroy(gameObject);
			yield break;
		}
		TutorialList[count].gameObject.SetActive(false);
		TutorialList[++count].gameObject.collider.enabled = false;
		TutorialList[count].gameObject.SetActive(true);

		float realTime = Time.realtimeSinceStartup;
		while (true)
		{
			if (realTime + 1f <= Time.realtimeSinceStartup)
				break;
			yield return null;
		}
		TutorialList[count].gameObject.collider.enabled = true;
	}
}
