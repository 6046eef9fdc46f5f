/*
 * After Init, moves its object in a straight line from start toward dest. The distance covered
 * grows as StartVel·t + ½·Gravity·t². Movement stops once one unit is reached, and the optional
 * target then receives endMessage by SendMessage.
 */
using UnityEngine;

public class EffectSpriteStarDest : MonoBehaviour
{
    public Vector3 start;
    public Vector3 dest;
    public Vector3 start_velocity;
    public Vector3 gravity;
    public float Gravity = 9.8f;
    public float StartVel = 4.5f;
    public float timeLength;
    public bool bRoll = false;
    public bool bStart;

    private float currentT;

    public GameObject endMessageTarget;
    public string endMessage;

    public void Init(Vector3 start, Vector3 dest)
    {
        transform.position = start;
        this.start = start;
        this.dest = dest;
        currentT = 0.0f;
        bStart = true;
    }

    void Update()
    {
        if (bStart) {
            currentT += Time.deltaTime;
            float dist = StartVel * currentT + 0.5f * Gravity * currentT * currentT;
            // Distance is in world units and capped at 1, so the object stops one unit from start;
            // with the defaults, t=0.2 gives 0.9+0.196=1.096, which caps to 1 and ends the flight.
            dist = Mathf.Min(dist, 1.0f);
            // If dest equals start, the direction is zero, so the object stays put while the timer
            // still runs to completion.
            Vector3 dir = (dest - start).normalized;
            transform.position = start + (dir * dist);
            if (dist >= 1.0f) {
                if (endMessageTarget != null) {
                    endMessageTarget.SendMessage(endMessage);
                }
                bStart = false;
            }
        }
    }
}
