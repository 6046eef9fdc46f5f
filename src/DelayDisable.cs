/*
 * Deactivates its GameObject a set number of seconds after each enable.
 */
using UnityEngine;
using GameMessage;

public class DelayDisable : MonoBehaviour
{
	public float Delay = 1.0f;

	void OnEnable()
	{
		// Cancelling a pending call restarts the countdown instead of stacking timers.
		if (this.IsInvoking("OnDisable"))
		{
			this.CancelInvoke("OnDisable");
		}

		this.Invoke("OnDisable", Delay);
	}

	void OnDisable()
	{
		this.gameObject.SetActive(false);
	}
}
