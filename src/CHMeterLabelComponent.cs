/*
 * Animates an integer label with a prefix and postfix. SetDestMeter starts a linear count from the
 * previous target to the new one over meterSpeed seconds, so 100 to 200 shows 150 after 0.15 s.
 * Update rewrites the text only when the rounded value changes.
 */
using UnityEngine;

public class CHMeterLabelComponent : MonoBehaviour
{
	public UILabel meter;

	public string prefix;

	public string postfix;

	protected int currentMeter;

	protected int destMeter;

	protected float meterStartT;

	protected int last_meter;

	public float meterSpeed = 0.3f;

	private void Start()
	{
		meter.text = prefix + currentMeter + postfix;
	}

	public void SetDestMeter(int meter)
	{
		if (destMeter == meter)
		{
			return;
		}
		currentMeter = destMeter;
		destMeter = meter;
		meterStartT = Time.time;
	}

	public void Update()
	{
		float t = Mathf.Clamp01((Time.time - meterStartT) / meterSpeed);
		int meterValue = Mathf.RoundToInt(Mathf.Lerp(currentMeter, destMeter, t));
		if (meterValue != last_meter)
		{
			meter.text = prefix + meterValue + postfix;
			last_meter = meterValue;
		}
	}
}
