/*
 * Holds a path of points relative to this object and draws it with gizmos. Start runs
 * CalculateLines to store each segment's length and each point's cumulative distance. While
 * playing, Update maps elapsed time through speedCurve to a distance along the path and prints it.
 */
using UnityEngine;

[System.Serializable]
public class TransformLinePoint
{
	public Vector3  pt;
	public float	distance{get;set;} //내꺼와 다음것과의 거리
	/// <summary>
	/// Path length from the first point up to this point.
	/// </summary>
	public float	distancePosition{get;set;}
}
public class TransformLinePath : ObjectAnimator
{
	public TransformLinePoint[] lines;
	public AnimationCurve speedCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
	public float	lapsedTime;
	public float	durationTime = 1;
	public GameObject pathMovingObject;
	public bool	 isAutoDestruction = true;
	public bool  isCurve = false;

	Vector3 currentPosition = Vector3.zero;//현재진행되는 좌표

	float startTime;
	float distanceDelta; // 1대비 한칸 진행의 비율
	float totalDistance; // 라인을 모두 그린 거리
	
	void OnDrawGizmos() 
	{
		if( lines == null || lines.Length <= 1 )
			return;

		for( int t = 0; t < lines.Length-1 ;t ++ )
		{
			Gizmos.DrawLine( transform.position+lines[t].pt , transform.position + lines[t+1].pt );
		}
		Gizmos.DrawLine( transform.position+lines[lines.Length-2].pt , transform.position + lines[lines.Length-1].pt );

		Gizmos.DrawCube(transform.position+lines[0].pt,new Vector3(0.025f,0.025f,0.025f));
		
		Gizmos.color = Color.blue;
		Gizmos.DrawCube(transform.position+lines[lines.Length-1].pt,new Vector3(0.025f,0.025f,0.025f));

		Gizmos.DrawCube(currentPosition, new Vector3(0.35f,0.35f,0.35f));

	}

	void OnEnable()
	{
		if( isPlayOnAwake == true )
		{
			Play();
		}
	}

	public 	override void Play()
	{
		isStopRequest = false;
		isPlaying = true;
		lapsedTime = 0;
		startTime = Time.time;
	}
	
	/// <summary>
	/// Requires lines to hold at least one point. For points (0,0,0), (3,0,0) and (3,4,0), the
	/// lengths are 3 and 4, the cumulative distances are 0, 3 and 7, and distanceDelta is 1/7.
	/// </summary>
	void CalculateLines()
	{
		totalDistance = 0;
		for( int t = 0; t < lines.Length-1 ;t ++ )
		{
			lines[t].distancePosition = totalDistance; //그린 거리
			lines[t].distance = ( lines[t+1].pt - lines[t].pt ).magnitude;
			totalDistance += lines[t].distance; 
		}
		distanceDelta = 1/totalDistance; // 0 .. 1 까지의 진행에대한 %

		lines[lines.Length-1].distancePosition = totalDistance;
		lines[lines.Length-1].distance = 0;

	}

	void Start () 
	{
		CalculateLines();

		Update ();
	}

	void Update ()
	{
		if( isPlaying == true )
		{
			lapsedTime = Time.time - startTime;
			float t = speedCurve.Evaluate(lapsedTime/durationTime);
			// Dividing by distanceDelta multiplies by totalDistance, so on the 7-unit path a curve
			// value of 0.5 gives 3.5.
			t/=distanceDelta;
			
			print(t);
		}
	}
}
