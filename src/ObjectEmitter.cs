/*
 * Spawns copies of emitObject as children of this object at a randomised rate, keeping at most
 * maxCount alive in fixed slots. Each Update turns elapsed time into a number of emissions, fills
 * empty slots with instances placed by ComputePosition, carries leftover time forward and picks a
 * new rate. Destroyed instances compare equal to null, so their slot is refilled. OnDisable
 * destroys the instances still held.
 */
using UnityEngine;

public class ObjectEmitter : MonoBehaviour
{
	
	public enum SHAPE {
		None,
		Sphere,
		Cylinder,
		Box,
	}
	
	public enum EMIT_FROM {
		Base,
		Base_Shell,
		Volume,
		Volume_Shell,
	}
	
	public SHAPE shape;
	public EMIT_FROM emitFrom;
	public float shapeSize = 1.0f;
	public float shapeHeight = 1.0f;
	public float shapeDepth = 1.0f;
	public float rate = 1.0f;
	public float rateRandomRange = 0;
	public GameObject emitObject;

	float rateNow;
	float 	startTime;
	public int maxCount = 4;

	GameObject[]   objs; // 생성된 놈중 삭제한놈은 null로 만들면 다시 대체해서 생성해줌

	void OnEnable()
	{
		// rate counts emissions per second; rate 2 with rateRandomRange 1 picks a value from 2 to
		// 3.
		rateNow = Random.Range(rate , rate+rateRandomRange );
		startTime = Time.time;
	}
	
	void OnDisable()
	{
		if( objs != null )
		{
			// Min keeps the loop inside the array if maxCount was raised after Start sized it.
			for( int n = 0; n < Mathf.Min(objs.Length,maxCount) ; n++ )
			{
				if( objs[n] != null)
				{
					Destroy( objs[n] );
				}
				objs[n] = null;
			}
		}
	}

	void Start()
	{
		objs = new GameObject[maxCount];
		for( int n = 0; n < maxCount; n++ )
		{
			objs[n]  = null;
		}
	}


	void OnDrawGizmosSelected()
	{
		if( shape == SHAPE.Box )
		{
			Gizmos.DrawWireCube(transform.position, new Vector3(shapeSize, shapeHeight, shapeDepth));
		}
	}

	Vector3 ComputePosition()
	{
		Vector3 pos = Vector3.zero;
		// Sphere and None leave the offset at zero.
		switch(shape)
		{
		case SHAPE.Cylinder:
			float f = Random.Range(0,Mathf.PI*2);
			// The angle covers a full turn, so the points lie on a circle with
			// radius shapeSize.
			pos.x = Mathf.Cos(f)*shapeSize;
			pos.y = Mathf.Sin(f)*shapeSize;
				
			break;
		case SHAPE.Box:

			pos.x = Random.Range(-shapeSize/2,shapeSize/2);
			pos.y = Random.Range(-shapeHeight/2,shapeHeight/2);
			pos.z = Random.Range(-shapeDepth/2,shapeDepth/2);
			
			break;
		}
		return pos;
	}

	void Update()
	{
		float t = Time.time - startTime; 
		float et = 1/rateNow;
		if( t > et )
		{
			// Rate 4 gives et 0.25, so an elapsed t of 0.6 gives k 2. Each emission takes the
			// first empty slot, and once all slots are full the remaining emissions are dropped.
			int k = (int)(t/et);

			for( int m = 0; m < k; m ++ )
			{
				for(int n = 0; n< maxCount; n++ )
				{
					if( objs[n] == null)
					{
						Vector3 pos = ComputePosition();

						objs[n] = (GameObject)Instantiate ( emitObject );
						objs[n].transform.parent = gameObject.transform;
						objs[n].transform.rotation = emitObject.transform.rotation * gameObject.transform.rotation;
						
						// The offset is added to emitObject's world position, but the sum is set
						// as a local position under this object.
						objs[n].transform.localPosition =  emitObject.transform.position +pos;
						break;
					}
				}
			}


			// In the example, t % et leaves 0.1, so startTime is set 0.1 s ahead of now.
			startTime = Time.time+t%et;
			rateNow = Random.Range(rate , rate+rateRandomRange );
			
		}
	}
	
}
