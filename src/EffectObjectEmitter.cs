/*
 * Emits pooled copies of a prefab at random points within a shape, at a randomized rate, for a
 * limited time after an optional delay. The pool of maxCount copies is created on the first enable
 * and then reused, and every enable restarts the timers and hides all copies. Update retires
 * copies older than effectDuration, then spends the time elapsed since the last emission on free
 * slots.
 */
using UnityEngine;

public class EffectObjectEmitter : MonoBehaviour
{
	public float startDelay;

	public float emitterDuration = 5.0f;

	public SHAPE shape;

	public float shapeSize = 1.0f;

	public float shapeHeight = 1.0f;

	public float shapeDepth = 1.0f;

	public EMIT_FROM emitFrom;

	public float rate = 1.0f;

	public float rateRandomRange;

	public int maxCount = 4;

	public GameObject effectObject;

	public float effectDuration = 1.0f;

	public bool isAutomaticDisable;
	
	public enum SHAPE
	{
		None,
		Sphere,
		Cylinder,
		Box,
	}
	
	public enum EMIT_FROM
	{
		Base,
		Base_Shell,
		Volume,
		Volume_Shell
	}

	private float rateNow;
	
	private float emittedTime;

	private float startTime;

	GameObject[] objs;

	float[] objActiveTime;

	void OnEnable ()
	{
		if (objs == null)
		{
			objs = new GameObject[maxCount];

			objActiveTime = new float[maxCount];

			for( int i = 0; i < maxCount; ++i )
			{
				objs[i] = (GameObject)GameObject.Instantiate(effectObject);

				// Passing false keeps the prefab's local transform relative to the emitter instead
				// of its world pose.
				objs[i].transform.SetParent(transform, false);

				objs[i].SetActive(false);
			}
		}

		emittedTime = Time.time;

		startTime = Time.time;

		// The first rate is drawn from [rate, rate + range], as are later draws.
		rateNow = Random.Range(rate, rate + rateRandomRange);

		foreach (var obj in objs)
		{
			obj.SetActive(false);
		}
	}

	void OnDisable ()
	{
		foreach (var obj in objs)
		{
			obj.SetActive(false);
		}
	}

	void OnDrawGizmosSelected ()
	{
		if (shape == SHAPE.Box)
		{
			Gizmos.DrawWireCube(transform.position, new Vector3 (shapeSize, shapeHeight, shapeDepth));
		}
	}

	Vector3 ComputePosition ()
	{
		Vector3 result = Vector3.zero;

		switch (shape)
		{
			case SHAPE.Cylinder :
				// The angle covers only half a turn, and each point lies in the world XY plane at
				// shapeSize times √2 from the emitter.
				float rate = Random.Range(0, Mathf.PI);

				result.x = Mathf.Cos (rate) * shapeSize + Mathf.Sin (rate) * shapeSize;

				result.y = Mathf.Sin (rate) * shapeSize - Mathf.Cos (rate) * shapeSize;
				break;
			
			// Sphere and None fall through and return zero, so their copies appear at the
			// emitter's position.
			case SHAPE.Box :
				result.x = Random.Range ( -shapeSize / 2f, shapeSize / 2f );

				result.y = Random.Range ( - shapeHeight / 2f, shapeHeight / 2);

				result.z = Random.Range ( - shapeDepth / 2f, shapeDepth / 2);
				break;
		}
		
		return result;
	}

	void Update ()
	{
		float nowTime = Time.time;
		
		if (nowTime - startTime < startDelay)
		{
			return;
		}
		
		for (int i = 0; i < maxCount; ++i)
		{
			if (objs[i].activeSelf && Time.time - objActiveTime[i] > effectDuration)
			{
				objs[i].SetActive(false);
			}
		}

		// Past the delay plus the duration nothing new spawns, but each frame the loop above still
		// retires live copies unless the object is disabled here.
		if (nowTime - startTime > emitterDuration + startDelay)
		{
			if (isAutomaticDisable)
			{
				gameObject.SetActive(false);
			}
			
			return;
		}
		
		float interval = Time.time - emittedTime;

		float d = 1.0f / rateNow;

		if (interval > d)
		{
			bool is_emit = false;

			// With rateNow 2, d is 0.5; an interval of 1.3 gives two emissions and leaves 0.3,
			// which is added to the current time to set emittedTime.
			int emitCount = (int)(interval / d);

			for (int j = 0; j < emitCount; j++)
			{
				for (int i = 0; i < maxCount; ++i)
				{
					if (!objs[i].activeSelf)
					{
						Vector3 pos = ComputePosition();

						objActiveTime[i] = Time.time;

						// Pose is taken from the effectObject's rotation times the emitter
						// rotation, and from the emitter's position plus the random offset.
						objs[i].transform.rotation
							= effectObject.transform.rotation * gameObject.transform.rotation;

						objs[i].transform.position = transform.position + pos;

						objs[i].SetActive(true);

						is_emit = true;

						break;
					}
				}
			}

			// If every slot was busy, emittedTime stays put, so the interval keeps growing and the
			// next free slot is filled at once.
			if (is_emit)
			{
				emittedTime = Time.time + interval % d;

				rateNow = Random.Range(rate, rate + rateRandomRange);
			}
		}
	}
}
