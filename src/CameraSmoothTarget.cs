/*
 * Turns the camera each physics step toward a set target or, without one, toward the midpoint
 * between the players' center and the monsters' center. Start fills both arrays once; FixedUpdate
 * picks the point, raises it two units, then snaps when QuickTargetLook was called or eases
 * otherwise.
 */
using UnityEngine;

public class CameraSmoothTarget : MonoBehaviour
{
	public GameObject[] players;
	public GameObject[] monsters;
	public GameObject target;

	public float height = 1;

	private bool quickTargetLook = false;

	// Use this for initialization
	void Start()
	{
		this.players = UtilFunctions.GetPlayers("Player");
		this.monsters = UtilFunctions.GetPlayers("Monster");
	}

	public void QuickTargetLook()
	{
		// Read by the next FixedUpdate, which snaps once and clears it.
		this.quickTargetLook = true;
	}

	Vector3 GetMinPos(ref GameObject[] objs)
	{
		// Starting at the largest float lets the first live object set every component; destroyed
		// entries are skipped.
		Vector3 minPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		foreach (GameObject go in objs)
		{
			if (go)
				minPos = Vector3.Min(go.transform.position, minPos);
		}

		return minPos;
	}

	Vector3 GetMaxPos(ref GameObject[] objs)
	{
		Vector3 maxPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (GameObject go in objs)
		{
			if (go)
				maxPos = Vector3.Max(go.transform.position, maxPos);
		}
		return maxPos;
	}

	Vector3 GetCenterPos(ref GameObject[] objs)
	{
		Vector3 pos = new Vector3(0, 0, 0);
		int i = 0;
		foreach (GameObject go in objs)
		{
			if (go)
			{
				pos += go.transform.position;
				i++;
			}
		}

		return pos / i;
	}

	void FixedUpdate()
	{
		// Uses the third player when no target is set and at least three players exist.
		if (!this.target && this.players.Length > 2)
			this.target = this.players[2];

		Vector3 targetPos;

		if (this.target)
		{
			targetPos = this.target.transform.position;
		}
		else
		{
			int iNum = 0;

			targetPos = GetCenterPos(ref this.players);
			iNum += 1;
			targetPos += GetCenterPos(ref this.monsters);
			iNum += 1;

			// Both groups weigh the same whatever their sizes: player center (0,0,0) and monster
			// center (10,0,4) give (5,0,2).
			targetPos = targetPos / iNum;
		}

		targetPos.y += 2;

		Quaternion rot = Quaternion.LookRotation(targetPos - transform.position);

		if (this.quickTargetLook)
		{
			transform.rotation = rot;
			this.quickTargetLook = false;
		}
		else
		{
			// Covers 30% of the remaining angle each physics step.
			transform.rotation = Quaternion.Slerp(transform.rotation, rot, 0.3f);
		}

	}
}
