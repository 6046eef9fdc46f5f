/*
 * Each time the component is enabled, it waits StartTime seconds and then shakes the main camera
 * through its CameraController.
 */
using UnityEngine;

public class ShakeScript : MonoBehaviour {

    public float StartTime = 0.0f;
    public float Intensity = 0.1f;
    public float Duration = 1.0f;


    void OnEnable()
    {
        // Any pending shake is cancelled first, so enabling again restarts the delay instead of
        // queuing two shakes.
        CancelInvoke("DoShake");
        Invoke("DoShake", StartTime);
    }
    void DoShake()
    {
        if (Camera.main != null)
        {
            CameraController camera = Camera.main.GetComponent<CameraController>();

            if (camera)
            {
                camera.SetShakeIntensity(Intensity, Duration);
            }
        }
    }
}
