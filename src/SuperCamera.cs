/*
 * Runs a scripted close-up camera while enabled. OnEnable hides temp_hideObject and the object
 * named "Main Camera", takes the TargetTransform on camera and calls CameraAnimation with isStart
 * true to set distance, view and timing for mode cameraMoveIdx. Each Update calls it again with
 * isStart false to steer toward targetObject and, if blackScreen is set, starts a fade to black
 * and back. OnDisable shows the hidden objects again.
 */
using UnityEngine;

public class SuperCamera : MonoBehaviour
{
	public GameObject camera;
	public GameObject blackScreen;
	public GameObject targetObject;
	public float distance = 3f;
	public float height;

	public Quaternion rot = Quaternion.identity;
	private TargetTransform superCamera;

	private GameObject mainCamera;
	private float startTime = 0f;

	public GameObject temp_hideObject;

	private float blackScreenStartTime;
	/// <summary>
	/// Fade phase: 0 idle, 1 fading to black, 2 fading back; 3 leaves the color untouched.
	/// </summary>
	private int bBlockScreenStartStep;

	private float blackScreenPlayTimeA = 1f;
	private float blackScreenPlayTimeB = 0.25f;

	// 0: 추적 천천히 회전
	// 1: 전체 천천히 회전
	// 2: 전송 천천히 회전
	// 3: FPS
	private float focusChangeRate = 3;
	private float rotY = -1;
	/// <summary>
	/// Distance change per second; only cases 1 and 2 set it.
	/// </summary>
	private float distanceM;

	private int cameraMoveIdx;


	void OnDisable()
	{
		if (this.mainCamera != null)
			this.mainCamera.SetActive(true);

		this.temp_hideObject.SetActive(true);
	}

	void OnEnable()
	{
		this.temp_hideObject.SetActive(false);

		this.mainCamera = GameObject.Find("Main Camera");
		if (this.mainCamera != null)
			this.mainCamera.SetActive(false);

		this.startTime = Time.time;
		this.superCamera = camera.GetComponent<TargetTransform>();

		CameraAnimation(this.cameraMoveIdx, true);
	}

	void BlackScreenFadeInOut()
	{
		// Reading .material gives the renderer its own material instance, so only this screen's
		// color changes.
		var amterial = this.blackScreen.GetComponent<MeshRenderer>().material;
		var col = amterial.color;

		switch (this.bBlockScreenStartStep)
		{
			case 1:
				// Alpha rises linearly, 0.5 s into the 1 s phase gives 0.5; when time is up it is
				// pinned to 1 and the clock restarts for the fade back.
				col.a = (Time.time - this.blackScreenStartTime) / this.blackScreenPlayTimeA;
				if (Time.time - this.blackScreenStartTime > this.blackScreenPlayTimeA)
				{
					col.a = 1.0f;
					this.bBlockScreenStartStep = 2;
					this.blackScreenStartTime = Time.time;
				}

				amterial.color = col;
				break;
			case 2:
				// 0.1 s into the 0.25 s phase gives 1 - 0.4 = 0.6.
				col.a = 1.0f - (Time.time - this.blackScreenStartTime) / this.blackScreenPlayTimeB;
				if (Time.time - this.blackScreenStartTime > this.blackScreenPlayTimeB)
				{
					col.a = 0.0f;
					this.bBlockScreenStartStep = 0;
				}

				amterial.color = col;
				break;
			case 3:
				break;
		}
	}

	void BlackScreenFadeInOutStart()
	{
		this.blackScreenStartTime = Time.time;
		this.bBlockScreenStartStep = 1;
	}

	void CameraAnimation(int idx, bool isStart)
	{
		EffectController effectController = this.targetObject.GetComponent<EffectController>();
		Vector3 targetPos = Vector3.zero;

		switch (idx)
		{
			
		case 0:
		{
			if (isStart)
			{
				// The int overload of Random.Range excludes its max, so this yields 3, and the (6,
				// 8) calls yield 6 or 7.
				this.focusChangeRate = Random.Range (3, 4);
				superCamera.GetComponent<Camera>().nearClipPlane = 1.0f;
				
				superCamera.isFollowingTarget = true;
				superCamera.distance = this.distance + this.targetObject.GetComponent<CapsuleCollider>().radius * 1.1f;
				this.rotY = Random.Range(-3.0f, 3.0f);

				this.rot = this.targetObject.transform.rotation;
				superCamera.SetView(this.rot * new Vector3(-0.65f, -0.1f, -1.0f));
			}
			else
			{
				// Follows the target's turning at 10% of the remaining rotation per frame.
				this.rot = Quaternion.Lerp(this.rot, this.targetObject.transform.rotation, 0.1f);

				superCamera.distance = this.distance + this.targetObject.GetComponent<CapsuleCollider>().radius * 1.1f;
				superCamera.SetView(this.rot * new Vector3(-0.65f, -0.1f, -1.0f));

				targetPos = effectController.CenterPosition;
				targetPos.y += this.height;
				superCamera.RotationY(this.rotY * Time.deltaTime);

				superCamera.distance += this.distanceM * Time.deltaTime;
			}
		}
		break;

		//피격 장면
		case 1:
		case 2:
		{
			if (isStart)
			{
				this.focusChangeRate = Random.Range (6, 8);
				superCamera.GetComponent<Camera>().nearClipPlane = 1.0f;
				
				superCamera.isFollowingTarget = true;
				superCamera.distance = Random.Range (7.0f, 9.0f) + this.targetObject.GetComponent<CapsuleCollider>().radius;
				this.distanceM = Random.Range (-1.0f, 1.0f);

				this.rotY = Random.Range(-15.0f, 15.0f);

				superCamera.SetView(new Vector3(0.0f, -0.75f, 1.0f));
			}
			else
			{
				targetPos = effectController.CenterPosition;
				superCamera.RotationY(this.rotY * Time.deltaTime);

				superCamera.distance += this.distanceM * Time.deltaTime;
			}
		}
		break;

		//몬스터
		case 3:
		{
			if (isStart)
			{
				this.focusChangeRate = Random.Range (6, 8);
				superCamera.GetComponent<Camera>().nearClipPlane = 0.01f;
				
				superCamera.isFollowingTarget = true;
				superCamera.distance = this.targetObject.GetComponent<CapsuleCollider>().radius * -0.75f;
			}
			else
			{
				Vector3 pos = this.targetObject.transform.rotation * Vector3.forward;
				pos = pos.normalized;	
				superCamera.SetView(pos);
				
				targetPos = effectController.CenterPosition;
				targetPos.y += effectController.Height.y / 2.0f;
			}
		}
		break;
		}

		// On the isStart call no case sets targetPos, so the origin is sent until the first
		// Update.
		superCamera.SetTargetPosition(targetPos);
	}

	void Update()
	{
		if (this.blackScreen != null)
		{
			// With focusChangeRate 3 the fade starts 2 s after enabling, is fully black at 3 s and
			// clear at 3.25 s.
			if (this.bBlockScreenStartStep == 0 && Time.time - startTime > this.focusChangeRate - this.blackScreenPlayTimeA)
				BlackScreenFadeInOutStart();

			BlackScreenFadeInOut();
		}

		CameraAnimation(this.cameraMoveIdx, false);
	}

}
