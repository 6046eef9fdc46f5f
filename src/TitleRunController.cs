/*
 * Moves the object by its animator's root motion times speed. A runner flagged lastChecker, once
 * it is lastCheckerDistance from its start, schedules Reposition one second later. Reposition
 * broadcasts Repose to every Player-tagged object, so each object with this script snaps back to
 * its own starting position.
 */
using UnityEngine;

public class TitleRunController : MonoBehaviour
{
    public bool lastChecker;
    public float speed = 1.0f;
    public float lastCheckerDistance = 64;
    private Vector3 original_pos;
    private Animator animator;
    void Awake()
    {
        animator = GetComponent<Animator>();
        original_pos = transform.position;
    }
    void OnAnimatorMove()
    {
        transform.position += animator.deltaPosition * speed;
        if (lastChecker == true)
        {
	        if (Vector3.Distance( transform.position, original_pos ) >= lastCheckerDistance)
	        {
	            Invoke("Reposition", 1);
	        }
        }
    }
    void Reposition()
    {
        GameObject[] children = GameObject.FindGameObjectsWithTag("Player");

        foreach (GameObject go in children)
        {
            go.BroadcastMessage("Repose");
        }
    }
    void Repose()
    {
        transform.position = original_pos;
    }
}
