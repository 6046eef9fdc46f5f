/*
 * Slides a widget into its layout position each time it is enabled, starting Amount units away on
 * the chosen side.
 */
using UnityEngine;

public class StartMoveAnimation : MonoBehaviour
{
	public enum TransitionType
	{
		Left,
		Right,
		Top,
		Bottom,
	}
	public TransitionType Transition;
	public float Amount = 600.0f;
	public float Speed = 2;
	public float Acceleration = 2.0f;

	/// <summary>
	/// Entries follow TransitionType order, so Left starts 600 units toward negative x by default.
	/// </summary>
	private Vector3[] TransitionDir = new Vector3[] {new Vector3(-1.0f, 0, 0), new Vector3(1.0f, 0, 0), new Vector3(0.0f, -1.0f, 0), new Vector3(0.0f, 1.0f, 0)};

	private Vector3 InitialPosition = new Vector3();
	private Vector3 StartPosition = new Vector3();

	private float StartTime;
	private float CurSpeed;
	
	void Awake()
	{
		InitialPosition = transform.localPosition;
		StartPosition = InitialPosition + TransitionDir[(int)Transition] * Amount;
		transform.localPosition = StartPosition;
	}

	void OnEnable()
	{
		StartTime = Time.time;
		CurSpeed = Speed;
		transform.localPosition = StartPosition;
	}
	
	// Use this for initialization
	void Start()
	{
		StartTime = Time.time;
		CurSpeed = Speed;
	}
	
	// Update is called once per frame
	void Update()
	{
		// diff is the Lerp fraction, which Lerp clamps at 1. CurSpeed grows by Acceleration per
		// second, so with Speed 2 and no acceleration the move ends after 0.5 s.
		float diff = (Time.time - StartTime) * CurSpeed;
		CurSpeed += Time.deltaTime * Acceleration;
		transform.localPosition = Vector3.Lerp(StartPosition, InitialPosition, diff);
	}
}
