/*
 * Plays a staggered battle-start intro. Each sub object activates once its startTimes offset has
 * passed since Start. The first sub slides right one unit per frame and is destroyed past x 50.
 * The whole object is removed after allDeleteTime seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI_Battle_Start : MonoBehaviour
{
	private float myTime;
	public List<GameObject> subs = new List<GameObject>();
	public List<float> startTimes = new List<float>();
	public float allDeleteTime = 6.5f;

	void Start ()
	{
		myTime = Time.time;
		foreach (GameObject sub in subs)
		{
			if (sub)
			{
				sub.SetActive(false);
			}
		}
	}
	
	void Update ()
	{
		for (int i = 0; i < subs.Count; ++i)
		{
			if (subs[i])
			{
				if (startTimes[i] + myTime < Time.time)
				{
					subs[i].SetActive(true);
					// This makes offset plus myTime equal float.MaxValue, so the check never
					// passes again and each sub activates only once.
					startTimes[i] = float.MaxValue - myTime;
				}
			}
		}
		// Requires subs to have at least one entry.
		if (subs[0])
		{
			if (subs[0].activeSelf)
			{
				Vector3 pos = subs[0].transform.position;
				pos.x += 1.0f;
				subs[0].transform.position = pos;
				if (pos.x > 50.0f)
				{
					Destroy(subs[0]);
				}
			}
		}
		if (allDeleteTime + myTime < Time.time)
		{
			Destroy(gameObject);
		}
	}
}
