/*
 * Each frame, moves and spins the attached object at constant rates scaled by frame time, so
 * motion speed doesn't depend on frame rate.
 */
using UnityEngine;

public class Effect_Movement : MonoBehaviour {

	public bool ableMove;
	public float moveX;
	public float moveY;
	public float moveZ;
	public bool ableRotate;
	public float rotateX;
	public float rotateY;
	public float rotateZ;
	
	
	void Update () 
	{
		if(ableMove == true) //Translate == 이동 명령어. 해당 오브젝트, x방향(좌우)이동, y방향(상하)이동, z방향(전후)이동.
			transform.Translate(moveX*Time.deltaTime, moveY*Time.deltaTime, moveZ*Time.deltaTime);
		// Rotation rates are in full turns per second, because they are multiplied by 360 degrees:
		// for example, a rotateY of 0.5 gives 180 degrees per second.
		if(ableRotate == true)
			transform.Rotate(rotateX*Time.deltaTime*360f, rotateY*Time.deltaTime*360f, rotateZ*Time.deltaTime*360f);
	}
}
