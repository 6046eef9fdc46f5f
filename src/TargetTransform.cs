/*
 * Each frame, keeps this object distance behind a target point along view, facing along view. The
 * point comes from targetObject when set, else from SetTargetPosition, and RotationX/RotationY
 * turn view by degrees. With following off, view becomes the direction from this object to the
 * point, so the object only turns toward it.
 */
using UnityEngine;

public class TargetTransform : MonoBehaviour {
    
    public GameObject targetObject;
    Vector3 targetPosition;
    
    public float distance = 2;

    public bool isFollowingTarget = true;
    public float smoothFollowIntensity = 0.5f; // 0.0f is not follow

    Vector3 view = Vector3.forward;
    
	// Use this for initialization
	void Start () {
	}
    
    public void SetTargetPosition(Vector3 pos)
    {
        targetPosition = pos;
    }
    
    public void SetView(Vector3 v)
    {
        view = v.normalized;
    }
    
    public void SetTarget(GameObject go)
    {
        targetObject = go;
    }

    public void RotationY(float v)
    {
        Quaternion view_quat = Quaternion.AngleAxis(v, Vector3.up);
        view = view_quat * view;
    }

    public void RotationX(float v)
    {
        Quaternion view_quat = Quaternion.AngleAxis(v, Vector3.left);
        view = view_quat * view;
    }

    public void SetRotationX(float v)
    {
    }

    // Update is called once per frame
    void Update () {
        if(targetObject) {
            targetPosition = targetObject.transform.position;
        }
        if(isFollowingTarget == true) {
            // Below 1 the object covers that fraction of the remaining gap each frame, so 0.5
            // halves the gap per frame and the speed depends on frame rate. A value of 1 or more
            // snaps straight to the spot.
            if(smoothFollowIntensity < 1.0f) {
                Vector3 toP = (view * distance * -1) + targetPosition;
                gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, toP, smoothFollowIntensity);
            } else {
                gameObject.transform.position = (view * distance * -1);
                gameObject.transform.position += targetPosition;
            }
        } else {
            view = targetPosition - gameObject.transform.position;
        }
        gameObject.transform.rotation = Quaternion.LookRotation (view);
	}
}
