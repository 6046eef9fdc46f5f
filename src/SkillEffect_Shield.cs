/*
 * Spawns a ring of shield objects and spins them. Awake sets the live count to MaxCount, and Start
 * then instantiates that many copies at even angles and passes them the current target. SetTarget
 * and SetCount update the shields later, and Update rotates each live shield every frame.
 * SetDuration schedules removal of every shield and then of this object.
 */
using UnityEngine;

public class SkillEffect_Shield : MonoBehaviour {

    public GameObject ShieldPrefab;
    public int MaxCount = 4;
    public float Speed = 1.0f;

    private GameObject[] shields;
    /// <summary>
    /// This counts the live shields. It can only go down, because SetCount ignores larger values.
    /// </summary>
    private int shieldCount;
    /// <summary>
    /// This is still null when Start runs unless SetTarget was called earlier, and the shields then
    /// receive null.
    /// </summary>
    private GameObject target;

    void Awake()
    {
        shieldCount = MaxCount;
    }

    void Start()
    {
        if (ShieldPrefab != null)
        {
            shields = new GameObject[MaxCount];
            for (int i = 0; i < shieldCount; i++)
            {
                // The angle uses integer division. MaxCount 4 gives 0, 90, 180 and 270 degrees,
                // while 7 gives steps of 51 degrees and leaves a larger final gap.
                Quaternion rot = Quaternion.Euler(0, (360 / shieldCount)*i, 0);
                GameObject obj = Instantiate(ShieldPrefab, transform.position + ShieldPrefab.transform.position, ShieldPrefab.transform.rotation * rot) as GameObject;
                obj.SendMessage("SetTarget", target, SendMessageOptions.DontRequireReceiver);
                shields[i] = obj;
            }
        }
    }

    public void SetTarget(GameObject inTarget)
    {
        target = inTarget;
        if(shields == null)
        {
            return;
        }
        for (int i = 0; i < shields.Length && i < shieldCount; ++i)
        {
            if (shields[i] == null)
                continue;
            // The target is broadcast, so child objects of each shield also get SetTarget.
            shields[i].BroadcastMessage("SetTarget", target, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void SetCount(int count)
    {
        if (count < shieldCount)
        {
            if (shields != null)
            {
                // Shields from index count upward are told to end with a duration of 0, and their
                // slots are cleared. Calling SetCount(0) removes all of them.
                for (int i = count; i < shieldCount; i++)
                {
                    if (shields.Length > i)
                    {
                        GameObject obj = shields[i];
                        if (obj == null)
                            continue;
                        obj.SendMessage("SetDuration", 0, SendMessageOptions.DontRequireReceiver);
                        shields[i] = null;
                    }
                }
            }

            shieldCount = count;
        }
    }

    public void SetDuration(float time)
    {
        CancelInvoke("PlzDestroy");
        Invoke("PlzDestroy", time);
    }

    void PlzDestroy()
    {
        // All shields are released first, so they are not left behind when this object is
        // destroyed.
        SetCount(0);
        Destroy(this.gameObject);
    }

    void Update()
    {
        if (shields == null)
        {
            return;
        }
        for (int i = 0; i < shields.Length && i < shieldCount; i++)
        {
            if (shields[i] == null)
                continue;
            // Each shield spins about its own Y axis at Speed turns per second, so a Speed of 1
            // gives one full turn, or 360 degrees, per second.
            shields[i].transform.Rotate(0, 360.0f * Speed * Time.deltaTime, 0);
        }
    }
}
