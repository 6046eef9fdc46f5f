/*
 * Keeps a list of typed points relative to this object and, in the editor, draws them as connected
 * line segments. A small cube marks the first point and a blue cube marks the last.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LinePoint
{
	public enum LinePointType
	{
		None = 0,
		BattleStage,
		Event,
		Boss,
	}
	
	public Vector3 pt;
	public LinePointType type;
}

public class LineObject : MonoBehaviour
{
	public List<LinePoint> lines = new List<LinePoint>();

	void OnDrawGizmos()
	{
		// With fewer than two points nothing is drawn, cubes included.
		if (lines.Count < 2)
		{
			return;
		}

		for (int i=0; i<lines.Count-1; ++i)
		{
			Gizmos.DrawLine(transform.position + lines[i].pt, transform.position + lines[i + 1].pt);
		}

		// This repeats the final segment already drawn by the loop.
		Gizmos.DrawLine(transform.position + lines[lines.Count - 2].pt, transform.position + lines[lines.Count - 1].pt);

		Gizmos.DrawCube(transform.position + lines[0].pt, new Vector3(0.025f, 0.025f, 0.025f));
		Gizmos.color = Color.blue;
		Gizmos.DrawCube(transform.position + lines[lines.Count - 1].pt, new Vector3(0.025f, 0.025f, 0.025f));
	}

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
