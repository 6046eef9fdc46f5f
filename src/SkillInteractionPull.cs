/*
 * Stretches and turns this object toward a drag point. StartInteraction faces the object away from
 * the attached object's forward and records that object's position on the ground plane. Each Pull
 * call then lengthens the local Z scale with the drag distance and turns the object to point from
 * the drag point toward the recorded position, copying the new forward into TargetDirection.
 */
using UnityEngine;

class SkillInteractionPull : MonoBehaviour
{
    public GameObject PullEff;
    private Vector3 capturedPos;
    public Vector3 TargetDirection = Vector3.forward;

    public void StartInteraction(GameObject AttachObj)
    {
        gameObject.transform.rotation = Quaternion.LookRotation(-AttachObj.transform.forward);
        capturedPos = AttachObj.transform.position;
        // The height is dropped so the stored point lies on the y = 0 plane.
        capturedPos.y = 0;
        TargetDirection = gameObject.transform.forward;
    }

    public void EndInteraction()
    {
    }

    public void Pull(Vector3 original, Vector3 current)
    {
        // For example, a 20-unit drag gives dt = 2 and a Z scale of 3, while no drag leaves the
        // scale at 1.
        float dt = Vector3.Distance(original, current) / 10f;
        float z = dt + 1f;
        Vector3 scale = transform.localScale;
        scale.z = z;
        transform.localScale = scale;

        Quaternion look = Quaternion.LookRotation(capturedPos - current);
        // Only the yaw of the look rotation is kept, so a height difference never tilts the
        // object.
        Quaternion rot = Quaternion.AngleAxis(look.eulerAngles.y, Vector3.up);
        transform.rotation = rot;
        TargetDirection = gameObject.transform.forward;
    }
}
