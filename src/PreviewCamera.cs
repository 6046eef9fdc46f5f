/*
 * Points a camera at a chosen object and zooms by its collider size: each frame it looks at the
 * bounds center and sets the field of view to the starting value times the length of the bounds'
 * half-size.
 */
using UnityEngine;

public class PreviewCamera : MonoBehaviour {

    private Camera cam;
    private GameObject target;
    private float initialFov = 1.0f;

    void Awake()
    {
        cam = GetComponent<Camera>();
        // Kept as a per-unit factor rather than a fixed view: a starting 30 with extents of length
        // 2 gives 60.
        initialFov = cam.fieldOfView;
    }

	void Update () {

        if (target != null)
        {
            transform.rotation = Quaternion.LookRotation(GetTargetPosition() - transform.position);

            if (target.collider != null)
            {
                Bounds bounds = target.collider.bounds;
                cam.fieldOfView = initialFov * bounds.extents.magnitude;
            }
        }
	}

    public void SetTarget(GameObject newTarget)
    {
        target = newTarget;

        if (target.collider != null)
        {
            Bounds bounds = target.collider.bounds;
            cam.fieldOfView = initialFov * bounds.extents.magnitude;
        }
    }

    /// <summary>
    /// Bounds center when the target has a collider, else its pivot, else the world origin.
    /// </summary>
    private Vector3 GetTargetPosition()
    {
        if (target != null)
        {
            if (target.collider != null)
            {
                return target.collider.bounds.center;
            }

            return target.transform.position;
        }

        return Vector3.zero;
    }

    private void DragRotation(Vector2 rot)
    {
        if (target != null)
        {
            transform.Rotate(new Vector3(0, rot.x, 0));

            float distance = Vector3.Distance(transform.position, GetTargetPosition());
            transform.position = GetTargetPosition() - transform.forward * distance;
        }
    }
}
