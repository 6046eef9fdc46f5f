/*
 * Declares TransformInfo, a plain holder for position, four rotation components and scale as
 * doubles, and a MonoBehaviour with empty Start and Update.
 */
using UnityEngine;

public class TransformInfo
{
	public double pos_x;
	public double pos_y;
	public double pos_z;
	public double rot_x;
	public double rot_y;
	public double rot_z;
	public double rot_w;
	public double scale_x;
	public double scale_y;
	public double scale_z;
}
public class TransformToClipboard : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
	}
}
