/*
 * Makes child leaves sway gently around their starting pose. Start finds each child whose name is
 * longer than and begins with the 11-character "Forest_Leap" prefix. It stores each one's
 * transform, rotation, position and a random phase offset in parallel arrays. Update then rotates
 * each leaf about its forward axis by a cosine of time and shifts its local position by a small
 * amount.
 */
using UnityEngine;

public class BG_LeaftAnimation : MonoBehaviour 
{


	private Transform[] leafs;
	
	private float[] leafDistance;
	
	private Quaternion[] originalRotation;
	
	private Vector3[] originalPosition;
	
	private float[] randomTimes;
	
	public float range = 2.5f;
	
	public float speed = 1.75f;
	
	private float minDistance = float.MaxValue;

	// Use this for initialization
	private void Start () 
	{
		int childMatched = 0;
		
		// The first pass only counts matches so the arrays can be sized exactly. The second pass
		// must use the same test so its indices stay in range.
		for(int iNum=0 ; iNum<this.gameObject.transform.childCount ; iNum++ )
		{
			Transform childTransform = this.gameObject.transform.GetChild(iNum);
			// The length check guards Substring(0,11) on short names, and a name equal to the
			// prefix alone is skipped.
			if(childTransform.name.Length > 11 &&
				childTransform.name.Substring(0,11) == "Forest_Leap" )
				{
					childMatched++;
				}
		}
		
		this.leafs = new Transform[childMatched];
		this.leafDistance = new float[childMatched];
		this.originalRotation = new Quaternion[childMatched];
		this.randomTimes = new float[childMatched];
		this.originalPosition = new Vector3[childMatched];
		
		childMatched = 0;
		for(int iNum=0 ; iNum<this.gameObject.transform.childCount ; iNum++ )
		{
			Transform childTransform = this.gameObject.transform.GetChild(iNum);
			if(childTransform.name.Length > 11 &&
				childTransform.name.Substring(0,11) == "Forest_Leap" )
				{
					this.leafs[childMatched] = this.gameObject.transform.GetChild(iNum);
					this.leafDistance[childMatched] = this.leafs[childMatched].position.magnitude;
					// Integer arguments give a whole-number phase from 0 to 999, so the leaves
					// sway out of step.
					this.randomTimes[childMatched] = Random.Range(0,1000);
					this.originalRotation[childMatched] = this.leafs[childMatched].rotation;
					this.originalPosition[childMatched] = this.leafs[childMatched].position;
					
					this.minDistance = Mathf.Min(this.leafDistance[childMatched], this.minDistance);
					childMatched++;
				}
		}
	}
	
	// Update is called once per frame
	private void Update () 
	{
		
		for (int i=0;i<this.leafs.Length;i++){
			
			float timer = Time.fixedTime + this.randomTimes[i];
			Transform targetTransform = this.leafs[i];
			// For example, range 2.5 swings delta between -2.5 and 2.5 degrees, and speed 1.75
			// gives a period near 3.6 seconds.
			float delta = Mathf.Cos( timer * this.speed) * this.range;
			targetTransform.rotation = this.originalRotation[i] * Quaternion.AngleAxis(delta, Vector3.forward);
			targetTransform.localPosition += new Vector3(delta/8000,delta/10000,0);
	
		}
	}
}
