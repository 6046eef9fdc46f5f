/*
 * Drives a battle camera. Start caches the battle, the camera and a target object that it moves to
 * the scene root, and snapshots the camera pose. Unless the battle is a test game, it then runs
 * the CameraProcess coroutine, which waits for combatants, shows talk boxes and sends GameReady
 * and GameStart. Each Update refreshes the registered hide objects and then picks one mode: an
 * animated cinematic it leaves alone, an intro blend, a win blend started by SetWinCamera, or
 * normal play. In normal play Calculate fits the combatants into the frustum by moving the target
 * and changing the field of view, then orbits the camera around the target from stored angles and
 * adds shake. SaveCamera's fields are the start pose of the intro-to-game and win blends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("ZalneVan/Script/Controller/CameraController")]
public class CameraController : MonoBehaviour {

	public bool Force2DCam;
	private Camera cameraComponent;
	/// <summary>
	/// Calculate clamps the automatic field of view between these two values, and their difference
	/// is also the most it may widen per second (10 degrees per second with the defaults).
	/// </summary>
	public float zoom_in_fov = 35.0f;
	public float zoom_out_fov = 45.0f;

	private Vector3 viewDirection;
	private GameObject cameraTargetObject;
	private Vector3 targetPosition;

	private Battle	battleScript;

	public Texture fadeTexture;

	// -----> 카메라 시작부분 변경하기 위한 추가 변수

	private Vector3 savedTargetPosition;
	private Vector3 savedPosition;
	private float savedTargetFov;
	private Matrix4x4 savedMatrix;

	// 카메라 흔들림 효과
	bool bShake = false;
	/// <summary>
	/// Shake state shared by SetShakeIntensity and both shake paths in Calculate; the shake fades
	/// linearly from shake_StartTime over shake_DurationTime seconds.
	/// </summary>
	float shake_DurationTime = 0; // 시간
	float shake_StartTime = 0;
	float shake_Intensity = 0; // 흔들리는 진폭 세기
	private Vector3 shake_Position = Vector3.zero;
	/// <summary>
	/// OriginalLocalCamPos is only used through its magnitude, as the orbit radius;
	/// SavedBattleCamPos keeps the Start value so the intro and win modes can restore it.
	/// </summary>
	protected Vector3 OriginalLocalCamPos = Vector3.zero;
	protected Vector3 SavedBattleCamPos = Vector3.zero;

	public Camera IntroCamera;
	public Camera WinCameraEnd;
	public Camera VictoryCamera;

	/// <summary>
	/// WinCameraTime and StartTime are the Time.time origins of the win blend and the first-battle
	/// intro blend.
	/// </summary>
	private float WinCameraTime;
	private bool bWinCameraMode;
	private float StartTime;
	public bool IntroCameraComplete;
	public bool FixedCamera;

	/// <summary>
	/// Automatic rotation in degrees added on every Calculate call, and thus per frame; a positive
	/// limit makes RoteteCamera swing the angle back and forth between minus and plus that limit.
	/// </summary>
	public float rotateX = 0;
	public float rotateY = 0;
	public float limitRotateX = 0;
	public float limitRotateY = 0;
	private bool reverseRotateX;
	private bool reverseRotateY;

	/// <summary>
	/// OriginalAngles holds the accumulated orbit pitch and yaw; only DestAngles.y is read, eased
	/// in over one second after RotStartT.
	/// </summary>
	private Vector2 DestAngles = (Vector2) Vector3.zero;
	private float RotStartT;
	private Vector2 OriginalAngles = Vector2.zero;

	/// <summary>
	/// Pose saved when a skill camera object is set; it is restored only when the same object is
	/// unset.
	/// </summary>
	private GameObject SkillCameraPos;
	private Vector3 savedSkillCamPos;
	private Quaternion savedSkillcamRot;

	// cinematic mode
	private bool cinematicMode;

	// --------------------------------------------------------------------------------

	void RegisterHideObject(HideObject obj)
	{
		// The duplicate check keeps each hide object to one UpdateVisibility call per frame.
		if(!hideObjects.Contains(obj)){
			hideObjects.Add(obj);
		}
	}

	void SetWinCamera()
	{
		WinCameraTime = Time.time;
		bWinCameraMode = true;
		// With the freecam preference and no next stage, the camera goes back to the battle
		// position from Start. SaveCamera then captures that position as the start of the victory
		// blend.
		if(PlayerPrefsScript.GetInt("freecam") == 1){
			if(!battleScript.HasNextStage()){
				OriginalLocalCamPos = SavedBattleCamPos;
				transform.position = OriginalLocalCamPos;
			}
		}
		SetupIntroUI(1);
		SaveCamera();
	}

	void SaveCamera()
	{
		savedTargetPosition = cameraTargetObject.transform.position;
		savedTargetFov = cameraComponent.fieldOfView;
		savedPosition = transform.position;
		savedMatrix = cameraComponent.projectionMatrix;
	}

	public void SetShakeIntensity(float intensity, float times)
	{
		// 가로로 덜 살랑살랑 거리도록 이 부분을 */0.35로 바꾼다.
		intensity *= 0.35f;
		// An existing shake is merged rather than replaced. For example, with intensity 0.7 and
		// duration 0.7 started 0.35 s ago, the intensity becomes 0.7*0.5=0.35 and the duration
		// 0.35; a new call with intensity 2 (0.7 after scaling) and times 0.7 then raises both
		// back to 0.7.
		float timeElapsed = Time.time - shake_StartTime;
		shake_Intensity *= timeElapsed / shake_DurationTime;

		shake_StartTime = Time.time;
		shake_DurationTime -= timeElapsed;

		shake_Intensity = Mathf.Max(shake_Intensity, intensity);
		shake_DurationTime = Mathf.Max(shake_DurationTime, times);

		// 필드의 흔들림을 위한 코드.

		if(FixedCamera){
			// 필드에서는 카메라가 움직이니까 고정될 장소를 정해준다.
			if(!bShake){
				// The anchor is captured only when no shake is running, so an overlapping shake
				// does not anchor on an already displaced position.
				shake_Position = transform.position;
			}
		}else{
			// 스킬카메라의 흔들림을 위한 코드.
			shake_Position = cameraTargetObject.transform.position;
		}

		bShake = true;
	}

	void SetShake(float intensity) {
		// Shake with a fixed duration of 0.7 seconds.
		SetShakeIntensity(intensity, 0.7f);
	}

	void OnSelectTarget(Vector3 targetLandPosition)
	{
	}

	void SetSkillCameraPos(GameObject gameObject)
	{
		SkillCameraPos = gameObject;
	
		savedSkillCamPos = transform.position;
		savedSkillcamRot = transform.rotation;
	}
	
	void UnsetSkillCameraPos(GameObject gameObject)
	{
		// Only the object that set the skill camera can restore the saved pose.
		if(SkillCameraPos == gameObject)
		{
			transform.position = savedSkillCamPos;
			transform.rotation = savedSkillcamRot;
		}
	}

	void SetSkillCameraTarget(GameObject gameObject)
	{
	}

	bool bInteractionMode = false;
	float InteractionStartRealTime = 0.0f;
	int InteractionModeRefCount = 0;
	float INTERACTION_FACTOR
	{
		get{
			if(!bInteractionMode){
				return 0.0f;
			}
			// Ramps from 0 to 1 over one second of real time since the mode began, so time scaling
			// and pause do not affect it; for example, 0.25 s after the start it returns 0.25.
			return Mathf.Clamp01((Time.realtimeSinceStartup - InteractionStartRealTime) / 1.0f);
		}
	}

	void StartInteractionMode()
	{
		// Nested starts keep the first start time; the mode ends only when every start has been
		// matched by an end.
		if(!bInteractionMode){
			bInteractionMode = true;
			InteractionStartRealTime = Time.realtimeSinceStartup;
		}
		InteractionModeRefCount++;
	}
	
	void EndInteractionMode()
	{
		InteractionModeRefCount--;
		if(InteractionModeRefCount == 0){
			bInteractionMode = false;
		}
	}
	
	float GetOptimalFieldOfView(Bounds bounds)
	{
		// Camera distance to the box centre minus the extents projected on the view direction,
		// roughly the distance to the near face of the box.
		float distance = (transform.position - bounds.center).magnitude - Vector3.Scale(bounds.extents, transform.forward).magnitude;
		float v = Vector3.Scale(bounds.size, transform.up).magnitude;
		float h = Vector3.Scale(bounds.size, transform.right).magnitude;
		
		// Each angle uses the full box size over the distance, and the horizontal angle is divided
		// by the main camera's aspect so it can be compared as a vertical angle. For example, v=2
		// at distance 10 gives atan2(2,10), about 11.3 degrees.
		float fov_v = Mathf.Atan2(v, distance);
		float fov_h = Mathf.Atan2(h, distance) / Camera.main.aspect;
		return Mathf.Max(fov_v, fov_h) * Mathf.Rad2Deg;
	}
	
	float additional_y = 0;
	float additional_x = 0;
	
	UIBattleHUD hud;
	
	void BuildCenterAndRadius(out Bounds outBounds)
	{
		GameObject[] players	= UtilFunctions.GetPlayers("Player");
		GameObject[] monsters 	= UtilFunctions.GetPlayers("Monster");
		GameObject[] items		= GameObject.FindGameObjectsWithTag("Item"); 
		
		// Players, monsters and any tagged items are all framed.
		GameObject[] targets = UtilFunctions.JoinArray<GameObject>(players, monsters);
		
		if(0 < items.Length){
			targets = UtilFunctions.JoinArray<GameObject>(targets, items);
		}
		
		// find box
		Bounds skillBounds = new Bounds();
		bool bFirst = true;
		if(hud == null){
			hud = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
		}
		
		// While a skill is being chosen, the box starts from the skill object's collider, and the
		// framed set narrows to the chosen targets when there are any.
		if(hud && hud.CurrentSkillObject)
		{
			skillBounds = hud.CurrentSkillObject.collider.bounds;
			if(0 < hud.choiceTargets.Count){
				targets = hud.choiceTargets.ToArray();
			}
			// base on SkillObject transform (center, radius) instead of targets!
			bFirst = true;
		}

		
		// bFirst is true on every path, so each target is encapsulated into skillBounds. Without a
		// skill object that box starts as a zero-size box at the world origin, so the origin is
		// always inside the result.
		foreach(GameObject target in targets){
			if(target == null){ continue; }
			
			Collider collider = target.collider;
			if(collider == null){ continue; }
			
			Bounds tbounds = collider.bounds;
			
			
			PlayerController pc = target.GetComponent<PlayerController>();
			if(pc){
				// if the target is the player, use the static size, 
				// not the box bound.(which could be weird)
				
				// if the player belongs in battle box, use constant bound
				// if animation was playin, the box size is unpredicatble.
				// if the target is not in the battle box, use actual size(for summon, etc.)

				// calculate visible range of the player controller move_radius

				float skinRadius = (pc.skinCollider)?pc.skinCollider.radius : 0f;
				
				if(battleScript){
					// Players farther from the centre than the ground size plus their skin radius
					// are left out of the framing.
					if(pc.LandPosition.magnitude > battleScript.GroundSize + skinRadius){
						continue;
					}
				}

				// Horizontal size comes from the move radius so animation does not change the box;
				// for example, move_radius 1.5 gives a 3 by 3 footprint with the collider's
				// height.
				tbounds.size = new Vector3
					(pc.move_radius *2, tbounds.size.y, pc.move_radius*2);
				
			}
			
			if(bFirst){ 
				skillBounds.Encapsulate(tbounds);
			}
			else{ 
				skillBounds = tbounds;
				bFirst = true;
			}
		}
		
		// adjust center position for monsters with big size, not to being cut.
		
		float min_y = skillBounds.center.y - skillBounds.extents.y;
		// A box reaching below the ground is cut at y=0 and its top kept. For example, centre y 1
		// with extent 2 has bottom -1, so the new centre is y 1.5 and the height is 3, spanning 0
		// to 3.
		if(min_y < 0){
			min_y = Mathf.Abs(min_y);
			skillBounds = new Bounds
				(skillBounds.center + Vector3.up * min_y/2, skillBounds.size - Vector3.up * min_y);
		}
		
		outBounds = skillBounds;
		
	}
	
	// determine target position and camera fov
	
	Vector3 adjustTargetPos = Vector3.zero;
	
	bool CalcFrustumDistances(Bounds targetBounds, out Plane[] planes, out float[] distances)
	{
	
		Camera cam = GetComponent<Camera>();
		
    	// Unity returns the planes in the order left, right, bottom, top, near, far, with normals
    	// facing inward; only the first four are checked.
    	planes = GeometryUtility.CalculateFrustumPlanes(cam);
		bool passedBounds = true;
		distances = new float[4];
		
		for(int i=0; i<4; ++i)
		{
			Vector3[] points = new Vector3[8];
			Vector3 mn = targetBounds.min;
			Vector3 mx = targetBounds.max;
			points[0] = targetBounds.min;
			points[1] = targetBounds.max;

			points[2] = new Vector3(mn.x, mn.y, mx.z);
			points[3] = new Vector3(mn.x, mx.y, mn.z);
			points[4] = new Vector3(mx.x, mn.y, mn.z);
			points[5] = new Vector3(mn.x, mx.y, mx.z);
			points[6] = new Vector3(mx.x, mn.y, mx.z);
			points[7] = new Vector3(mx.x, mx.y, mn.z);
			
			Plane p = planes[i];
			float near_d = float.MaxValue;
			// The smallest signed distance over the eight box corners is the margin on that side;
			// a negative value means a corner is outside the plane.
			for(int j=0; j<points.Length; j++) {
				near_d = Mathf.Min(near_d, p.GetDistanceToPoint(points[j]));
			}
			
			if(near_d < 0){
				passedBounds = false;
			}
			distances[i] = near_d;
		}
		
		return passedBounds;
	}
	
	// --------------------------------------------------------------------------------
	
	bool bIntroCam = true;
	float IntroToGameCamTime;
	bool bIntroCamTransition;

	void Calculate(Vector3 blend_pos, Quaternion blend_rot, float alpha)
	{
		// A fixed camera only shakes in place around shake_Position and returns early, with no
		// framing or orbit.
		if(FixedCamera){
			if(bShake){
				float ratio = 1 - (Time.time - shake_StartTime)/shake_DurationTime;
				// Each axis rounds to -1, 0 or 1, and is then scaled by the field of view relative
				// to 35 and by the fading intensity. For example, fov 45, intensity 0.35 and ratio
				// 0.5 give steps of about 0.225.
				Vector3 adding_position = new Vector3
					(Mathf.Round( UnityEngine.Random.Range(-1f,1f) )
					 ,Mathf.Round( UnityEngine.Random.Range(-1f,1f) )
					 ,Mathf.Round( UnityEngine.Random.Range(-1f,1f) ));
				
				adding_position *= camera.fieldOfView / 35f;
				adding_position *= shake_Intensity * ratio;
				if(shake_StartTime + shake_DurationTime > Time.time){
					// 흔들림이 끝나지 않았다면 흔들림 진행. 이때 기준되는 위치값(shake_Position)은 변하지 않는다.
					transform.position = shake_Position + adding_position;
				}else{
					// 흔들릴 시간이 지나버렸거나 아닌경우이다.
					transform.position = shake_Position;
					shake_Intensity = 0;
					bShake = false;
				}
			}
			return;
		}

		// Framing is skipped while the intro runs, so the field of view is driven only by Update's
		// blends then.
		if(!bIntroCam){
			
			// calculate center and radius for camera target
			Bounds targetBounds;
			BuildCenterAndRadius(out targetBounds);
			Vector3 targetPos = cameraTargetObject.transform.position;
			
			// determine new camera calculating frustum plane and
			// move camera to be placed in the frustumed center
			// new adjustTargetPos = c0 + c1 + c2 + c3
			// c0 = near distance of plane0
			// c1 = near distance of plane1
			// c2 = near distance of plane2
			// c3 = near distance of plane3

			
			Plane[] planes;
			float[] distances;
			CalcFrustumDistances(targetBounds, out planes, out distances);

			// Moving by the left margin minus the right margin along the camera's right, and by
			// the bottom margin minus the top margin along the ground direction perpendicular to
			// it, centres the box in view.
			adjustTargetPos = Vector3.zero;
			// C1
			adjustTargetPos += distances[0] * transform.right;
			// C2
			adjustTargetPos += distances[1] * -transform.right;
			// C3
			Vector3 bottomDir = Vector3.Cross(transform.right, Vector3.up).normalized;
			adjustTargetPos += distances[3] * -bottomDir;
			// C4
			adjustTargetPos += distances[2] * bottomDir;

			targetPos += adjustTargetPos;
			
			// set previous target position with new target calculated
			
			float W = 1.0f;
			// The farther the target is from its goal, the faster it moves, with the speed capped
			// at 1. For example, 0.5 units away at deltaTime 0.02 gives a lerp factor of 0.01.
			float speed = Mathf.Min(
				(cameraTargetObject.transform.position - targetPos).magnitude / W, 1.0f);
			cameraTargetObject.transform.position = Vector3.Lerp(
				cameraTargetObject.transform.position, targetPos, speed * Time.deltaTime
				);
			
			// zoom in/out
			
			float vertical = distances[0] + distances[1];
			float horizontal = distances[2] + distances[3];
			horizontal *= cameraComponent.aspect;
			
			float h = Mathf.Max(-vertical, -horizontal);
			float theta = (zoom_out_fov - zoom_in_fov) * Time.deltaTime;
			float dest_field = cameraComponent.fieldOfView + Mathf.Min(h, theta);
			
			// zoom in change is slower then zoom out.
			float vel = 1.0f;
			if(cameraComponent.fieldOfView > dest_field){
				vel = Time.deltaTime * 2.0f;
			}
			
			dest_field = Mathf.Clamp(dest_field, zoom_in_fov, zoom_out_fov);
			cameraComponent.fieldOfView = Mathf.Lerp(cameraComponent.fieldOfView, dest_field, vel);
		}
		
		

		targetPosition = (cameraTargetObject == null) ? Vector3.zero : cameraTargetObject.transform.position;
		
		// Sine ease from 0 to 1 over one second after RotStartT, used to blend in DestAngles.y.
		float RotationPM = Mathf.Min(1.0f, (Time.time - RotStartT) / 1.0f);
		RotationPM = Mathf.Sin( RotationPM * Mathf.PI / 2.0f );
		
		// rotate camera to be added by rotateX, rotateY
		RoteteCamera(rotateX, rotateY);
		float cam_y = OriginalAngles.y + DestAngles.y * RotationPM + additional_y;
		cam_y %= 360;
		if(cam_y < 0){
			cam_y += 360;
		}if(cam_y > 360){
			cam_y -= 360;
		}
		
		float cam_x = OriginalAngles.x + additional_x;
		cam_x %= 360;
		if(cam_x < 0){
			cam_x += 360;
		}if(cam_x > 360){
			cam_x -= 360;
		}
		// Angles above 270 are pitches below the horizon and collapse to 0, so the clamp below
		// holds the pitch between 10 and 85 degrees. For example, -20 wraps to 340, becomes 0 and
		// ends as 10.
		if(270 < cam_x){
			cam_x = 0;
		}
		cam_x = Mathf.Clamp(cam_x, 10, 85);
		
		Quaternion rotateY_quaternion = Quaternion.AngleAxis(cam_y, Vector3.up); 
		Quaternion rotateX_quaternion = Quaternion.AngleAxis(cam_x, Vector3.left); 
		
		// Yaw about up and pitch about left turn forward into a direction above the target; the
		// orbit radius is the distance of the Start position from the world origin.
		Vector3 pos_offset = rotateY_quaternion * rotateX_quaternion * Vector3.forward * OriginalLocalCamPos.magnitude;
		
		// Shake is held during slow motion and while deltaTime is zero, so it also cannot expire
		// then.
		if(bShake && !battleScript.IsSlomo && Time.deltaTime > 0){
			float ratio = 1 - (Time.time - shake_StartTime)/shake_DurationTime;
			Vector3 adding_position = new Vector3
				(Mathf.Round( UnityEngine.Random.Range(-1f,1f) )
				 ,Mathf.Round( UnityEngine.Random.Range(-1f,1f) )
				 ,Mathf.Round( UnityEngine.Random.Range(-1f,1f) ));
			
			adding_position *= camera.fieldOfView / 35f;
			adding_position *= shake_Intensity * ratio;
			if(shake_StartTime + shake_DurationTime > Time.time){
				// 흔들리는 시간이 끝나지 않았다면 흔들리게 한다.
				targetPosition += adding_position;
			}else{
				// 흔들리는 시간이 지나갔다면 원상복귀.
				shake_Intensity = 0;
				bShake = false;
			}
		}
		
		transform.position = targetPosition + pos_offset;
		viewDirection = (targetPosition - transform.position).normalized;
		transform.rotation = Quaternion.LookRotation(viewDirection);
		// alpha 1 keeps the computed orbit pose; smaller values pull toward the given blend pose,
		// which is how the intro and victory modes mix in their cameras.
		transform.position = Vector3.Lerp(blend_pos, transform.position, alpha);
        transform.rotation = Quaternion.Lerp(blend_rot, transform.rotation, alpha);
		// Mouse and automatic deltas are folded into the stored angles once per frame and then
		// cleared, so they accumulate.
		OriginalAngles.y += additional_y;
		OriginalAngles.x += additional_x;
		additional_x = 0;
		additional_y = 0;

	}

	
	// ------------------------------------------------
	
	void Start()
	{
		battleScript = UtilFunctions.GetBattleScript();
	
		StartTime = Time.time;
		
		cameraComponent = GetComponent<Camera>();
		// Requires a CameraTargetController in the children; the camera orbits and frames around
		// that object.
		cameraTargetObject = GetComponentInChildren<CameraTargetController>().gameObject;
		
		OriginalLocalCamPos = Camera.main.transform.position;
		SavedBattleCamPos = OriginalLocalCamPos;
		
		// Pitch and yaw of the direction from the world origin to the camera. For example, an
		// elevation of 30 degrees gives eulerAngles.x 330, so OriginalAngles.x is -330, which
		// Calculate wraps back to a pitch of 30.
		Quaternion angles = Quaternion.LookRotation(transform.position.normalized);
		OriginalAngles.x = -angles.eulerAngles.x; // 칼자르기. x가 +면 아랫방향, -면 윗방향. (3D Max와 반대)
		OriginalAngles.y = angles.eulerAngles.y; // 좌우 회전. y가 +면 왼쪽으로, -면 오른쪽으로 회전. (3D Max와 마찬가지)
		DestAngles = Vector3.zero;
		DestAngles.x = angles.eulerAngles.x; // 원상복귀용
		
		// the camera target object must be in root, not be
		// child of the camera, to avoid conflict by cascades scaling
		cameraTargetObject.transform.parent = null;
		
		// This snapshot is the start pose of the intro-to-game blend in Update.
		SaveCamera();
		
		// A legacy animation already playing marks a cinematic intro; Update then leaves the
		// camera to that animation.
		if(animation != null && animation.isPlaying){
			cinematicMode = true;
		}
		
		if(!battleScript.TestGame){
			StartCoroutine(CameraProcess());
		}
		else{
			// load finished
			SetupIntroUI(0);
		}
	}
	
	void OnDestroy()
	{
		// The target was moved to the root in Start, so it would not be destroyed with the camera.
		Destroy(cameraTargetObject);
	}
	
	/// <summary>
	/// Row-by-row linear blend of two projection matrices, equal to blending each element. alpha 0
	/// gives from and 1 gives to; an element going from 0.5 to 1.5 is 1.0 at alpha 0.5.
	/// </summary>
	Matrix4x4 UpdatePerspectiveOtho(Matrix4x4 from, Matrix4x4 to, float alpha)
	{
		Vector4 m0 = from.GetRow(0);
		Vector4 m1 = from.GetRow(1);
		Vector4 m2 = from.GetRow(2);
		Vector4 m3 = from.GetRow(3);
		
		Vector4 n0 = to.GetRow(0);
		Vector4 n1 = to.GetRow(1);
		Vector4 n2 = to.GetRow(2);
		Vector4 n3 = to.GetRow(3);
		
		Vector4 p0 = Vector4.Lerp(m0, n0, alpha);
		Vector4 p1 = Vector4.Lerp(m1, n1, alpha);
		Vector4 p2 = Vector4.Lerp(m2, n2, alpha);
		Vector4 p3 = Vector4.Lerp(m3, n3, alpha);
		
		Matrix4x4 result = new Matrix4x4();
		result.SetRow(0, p0);
		result.SetRow(1, p1);
		result.SetRow(2, p2);
		result.SetRow(3, p3);
		return result;
	}
	
	void SetupIntroUI(int group)
	{
		// Both cinematic bars must exist for their tweens to start, but the HUD fade message is
		// sent in any case. Group 0 is used when the game starts and group 1 on a win.
		GameObject topObject = GameObject.Find("TopCine");
		GameObject bottomObject = GameObject.Find("BottomCine");
		
		if(topObject && bottomObject)
		{
			TweenPosition[] tw0 = topObject.GetComponents<TweenPosition>();
			TweenPosition[] tw1 = bottomObject.GetComponents<TweenPosition>();
			
			foreach(TweenPosition tw in tw0){
				if(tw.tweenGroup == group){
					tw.enabled = true;
				}
			}
			foreach(TweenPosition tw in tw1){
				if(tw.tweenGroup == group){
					tw.enabled = true;
				}
			}
		}
		
		// setup hud ui
		{
			UtilFunctions.GetUIRoot().SendMessage("FadeGamePanel", group);
		}
	}
	
	public void PlayIntroMotion()
	{
		// Only bosses with an Animator receive the trigger, and only in cinematic mode.
		if(cinematicMode){
			// 보스들에게 인트로모션을 걸어준다.
			GameObject[] monsters	= UtilFunctions.GetPlayers("Monster");
			
			foreach(GameObject monster in monsters){
				if(monster == null){ continue; }
				
				PlayerController pc = monster.GetComponent<PlayerController>();
				if(pc && pc.Boss){
					Animator ani = monster.GetComponent<Animator>();
					if(ani){
						int id = Animator.StringToHash("Intro_Motion");
						ani.SetTrigger(id);
					}
				}
			}
		}
	}

	bool IsFirstBattleCam
	{ 
		// True only in zone 1 with an intro camera assigned and the 2D camera not forced.
		get{ return Battle.Zone == 1 && IntroCamera && !Force2DCam; } 
	}
	List<HideObject> hideObjects = new List<HideObject>();
	
	void Update(){
		foreach(HideObject obj in hideObjects){
			obj.UpdateVisibility();
		}
		
		// Hide objects keep updating during the cinematic; the camera pose is left to its
		// animation.
		if(cinematicMode){ return; }
		
		if(bIntroCam){
			
			if(IsFirstBattleCam){
				// 첫 게임시 연출용 카메라 시퀀스.

				float time = Mathf.Clamp01((Time.time - StartTime -2.0f));
		
				float alpha = Mathf.Sin(time * Mathf.PI/2.0f);
		
				cameraComponent.fieldOfView = Mathf.Lerp(IntroCamera.fieldOfView, savedTargetFov, alpha);
				OriginalLocalCamPos = SavedBattleCamPos;
				Calculate(IntroCamera.transform.position, IntroCamera.transform.rotation, alpha);
				
		
				if(time >= 1.0f){
					IntroCameraComplete = true;
					bIntroCam = false;
				}
			}else{
				// Cosine ease from 1 to 0 over two seconds after the coroutine sets
				// IntroToGameCamTime. For example, after one second it is about 0.71. Before the
				// transition starts it is held at 1, keeping the camera at the WinCameraEnd pose.
				float _alpha = Mathf.Clamp01((Time.time - IntroToGameCamTime) / 2.0f);
				_alpha = Mathf.Cos(_alpha * Mathf.PI/2.0f);
					
				if(!bIntroCamTransition){
					
					// the game is not loaded.
					_alpha = 1.0f;
				}

				cameraComponent.projectionMatrix =
					UpdatePerspectiveOtho(savedMatrix, WinCameraEnd.projectionMatrix, _alpha);
				cameraComponent.fieldOfView = 
					Mathf.Lerp(savedTargetFov, WinCameraEnd.fieldOfView, _alpha);
				cameraComponent.orthographic =
					WinCameraEnd.orthographic;
				// An orthographic end camera is matched by scaling the transform up to twice its
				// orthographic size.
				if(WinCameraEnd.orthographic){
					cameraComponent.transform.localScale 
						= Vector3.Lerp(Vector3.one, Vector3.one * WinCameraEnd.orthographicSize * 2.0f, _alpha);
				}
				
				cameraComponent.transform.position = Vector3.Lerp
					(savedPosition, WinCameraEnd.transform.position, _alpha);
				cameraComponent.transform.rotation = Quaternion.Slerp
					(Quaternion.LookRotation(savedTargetPosition - savedPosition),  
					 WinCameraEnd.transform.rotation, _alpha);
				OriginalLocalCamPos = SavedBattleCamPos;
				// Calculate weights the orbit pose by 1-_alpha, so the camera ends fully on the
				// computed battle pose when _alpha reaches 0.
				Calculate(cameraComponent.transform.position, cameraComponent.transform.rotation, 1.0f - _alpha);
				
				// The custom projection, orthographic flag and scale are undone only once the
				// blend has fully returned.
				if(bIntroCamTransition && _alpha <= 0.0f){
					
					cameraComponent.ResetProjectionMatrix();
					cameraComponent.orthographic = false;
					cameraComponent.transform.localScale = Vector3.one;

					bIntroCam = false;
					UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_INTRO_CAMERA_END);
				}
			
			}
		}else if(bWinCameraMode){
			// 이겼을때 해당 카메라 워킹
			
			// the battle camera does not move anymore.
			OriginalLocalCamPos = SavedBattleCamPos;
			
			float alpha;
			// With a next stage, the camera blends over one second with a sine ease from the saved
			// pose to WinCameraEnd, and Calculate is not called, so it stops following the fight.
			if(battleScript.HasNextStage() && WinCameraEnd != null){
				alpha = Mathf.Sin(Mathf.Clamp01((Time.time - WinCameraTime - 0.0f) / 1.0f) * Mathf.PI / 2.0f);
				// 마지막 카메라가 셋팅되는 순간.
				
				cameraComponent.projectionMatrix =
					UpdatePerspectiveOtho(savedMatrix, WinCameraEnd.projectionMatrix, alpha);
				cameraComponent.orthographic =
					WinCameraEnd.orthographic;
				if(WinCameraEnd.orthographic){
					cameraComponent.transform.localScale 
						= Vector3.Lerp(Vector3.one, Vector3.one * WinCameraEnd.orthographicSize * 2.0f, alpha);
				}
				cameraComponent.fieldOfView = 
					Mathf.Lerp(savedTargetFov, WinCameraEnd.fieldOfView, alpha);
				cameraComponent.transform.position = Vector3.Lerp
					(savedPosition, WinCameraEnd.transform.position, alpha);
				cameraComponent.transform.rotation = Quaternion.Slerp
					(Quaternion.LookRotation(savedTargetPosition - savedPosition),  
					 WinCameraEnd.transform.rotation, alpha);
			} else if (VictoryCamera != null){
				// 최종 승리시 카메라 위치
				alpha = Mathf.Sin(Mathf.Clamp01(Time.time - WinCameraTime) * Mathf.PI / 2.0f);
				
				// Calculate runs first because its framing also sets the field of view; the
				// victory fov written after it is the one that stays.
				Calculate(VictoryCamera.transform.position, VictoryCamera.transform.rotation, 1.0f - alpha);
				cameraComponent.fieldOfView = Mathf.Lerp(savedTargetFov, VictoryCamera.fieldOfView, alpha);
			}
		}else{
			// With alpha 1 the blend pose is ignored and the orbit pose is used as computed.
			Calculate(Vector3.zero, Quaternion.identity, 1.0f);
		}
	}

	IEnumerator CameraProcess()
	{
		if(cinematicMode){
			// Polls every frame until monsters exist. The loop body then runs once, through to
			// yield break.
			while(true){
				GameObject[] monsters	= UtilFunctions.GetPlayers("Monster");
			
				yield return null;

				if(monsters == null || monsters.Length == 0){
					continue;
				}
			
				foreach(GameObject monster in monsters){
					if(monster == null){ continue; }
						
					PlayerController pc = monster.GetComponent<PlayerController>();
					if(pc && pc.Boss){
						Animator ani = monster.GetComponent<Animator>();
						if(ani){
							int id = Animator.StringToHash("Intro_Idle");
							ani.SetTrigger(id);
						}
						
						GetComponent<UIBattleScript>().OnTalk(pc.gameObject, GameDataTable.Instance().GetHeroTalkBoxMsg(pc.characterInfo.No));
					}
				}
				
				// Waits for the cinematic animation to finish before handing control back to
				// Update.
				while(animation != null && animation.isPlaying){
					yield return null;
				}
				
				cinematicMode = false;
				yield return null;
				
				cameraComponent.fieldOfView = savedTargetFov;
				
				UtilFunctions.GetUIRoot().SendMessage("GameReady");
				SetupIntroUI(0);
				
				if(battleScript){
					battleScript.ShowLeaderSkill();
				}
			
				// The UI and the battle get GameStart one second after GameReady;
				// IntroCameraComplete and the tutorial event follow half a second later.
				yield return new WaitForSeconds(1.0f);
				
				UtilFunctions.GetUIRoot().SendMessage("GameStart");
				battleScript.gameObject.SendMessage("GameStart");
				
				yield return new WaitForSeconds(0.5f);
				
				IntroCameraComplete = true;
				UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_INTRO_CAMERA_END);
				
				yield break;
			}
		}

		bIntroCam = true;
		
		while(true){
			
			// Polls at each fixed update until there is at least one player and one monster.
			bool bReadyPlayers = battleScript.Players != null && battleScript.Players.Length > 0;
			GameObject[] Monsters	= UtilFunctions.GetPlayers("Monster");
			
			if(bReadyPlayers && Monsters.Length > 0){
				break;
			}
			yield return new WaitForFixedUpdate();
		}

		GameObject player_leader = null;
		// The leader here is the first living player with a controller, and may stay null.
		foreach(GameObject p in battleScript.Players){
			PlayerController PC = p.GetComponent<PlayerController>();
			
			if(PC && !PC.IsDead){
				player_leader = p;
				break;
			}
		}
		
		yield return new WaitForSeconds(0.4f);
		
		// Starts the cosine blend from WinCameraEnd back to the battle camera in Update.
		bIntroCamTransition = true;
		IntroToGameCamTime = Time.time;
		Party party = UserDataManager.Instance().ActiveParty;
		// A party leader index of -1 means there is no leader, and the talk box goes to the first
		// player instead.
		if(party.leader != -1){
			long leaderId = party[party.leader];
			CharacterInformation hero = UserDataManager.Instance().charInfo[leaderId];
			int player_ledaerVnum = hero.vnum;
			GetComponent<UIBattleScript>().OnTalk
				(player_leader, GameDataTable.Instance().GetHeroTalkBoxMsg(player_ledaerVnum));
		}else{
			GameObject ch   = battleScript.Players[0];
			
			if(ch != null){
				PlayerController PC = ch.GetComponent<PlayerController>();
				GetComponent<UIBattleScript>().OnTalk(ch, GameDataTable.Instance().GetHeroTalkBoxMsg(PC.characterInfo.No));
			}
		}
		
		while(true){
			// Waits until no living player is still walking in before the leader skill and the
			// start messages.
			bool bAllPlayersReady = true;
			foreach(GameObject player in battleScript.Players){
				if(player == null){ continue; }
				PlayerController pc = player.GetComponent<PlayerController>();
				if(pc == null || pc.IsDead){ continue; }
				
				if(pc.bStartWalking){
					bAllPlayersReady = false;
				}
			}
			if(bAllPlayersReady){ break; }
			yield return new WaitForFixedUpdate();
		}

		if(battleScript){
			battleScript.ShowLeaderSkill();
		}
		// GameReady, the intro UI and GameStart follow each other half a second apart, and
		// IntroCameraComplete is set half a second after GameStart.
		yield return new WaitForSeconds(0.5f);
		
		UtilFunctions.GetUIRoot().SendMessage("GameReady");
		
		yield return new WaitForSeconds(0.5f);
		
		SetupIntroUI(0);

		yield return new WaitForSeconds(0.5f);
		
		UtilFunctions.GetUIRoot().SendMessage("GameStart");
		battleScript.gameObject.SendMessage("GameStart");
		
		yield return new WaitForSeconds(0.5f);
		
		IntroCameraComplete = true;
		yield return null;
	}
	
	void CameraControl(Vector3 moveMouseDelta)
	{
		if(bIntroCam || bWinCameraMode){ return; }
		
		// 0.1 degree per unit of mouse movement; vertical movement is inverted for pitch.
		additional_y += moveMouseDelta.x * 0.1f;
		additional_x -= moveMouseDelta.y * 0.1f;
		
		// Any value below 360 gets 360 added, and values above 360 then lose it. For example, 5
		// becomes 365 and then 5 again, while -5 becomes 355; Calculate's modulo wraps the result
		// anyway.
		if(additional_y < 360){ additional_y += 360; }
		if(additional_x < 360){ additional_x += 360; }
		if(360 < additional_y){ additional_y -= 360; }
		if(360 < additional_x){ additional_x -= 360; }
	}
	
	void RoteteCamera(float rotateX, float rotateY)
	{
		// The parameters shadow the public fields of the same names; only positive speeds rotate.
		if(bIntroCam || bWinCameraMode){ return; }
	
		// rotateX+ : Ceiling View
		// rotateY+ : Right sight
		
		if(0 < rotateX){
			// 제한이 걸려있는경우 최대 회전각도에 이르렀는지 체크해서
			// 회전방향을 변경 시켜준다.
			if(0 < limitRotateX){
				// Swings back and forth by the accumulated angle, which is not wrapped. For
				// example, with limit 30 and speed 0.5, the angle grows by 0.5 per frame until it
				// passes 30, then shrinks until it drops below -30.
				if(reverseRotateX){
					if(OriginalAngles.x < -limitRotateX){
						reverseRotateX = false;
					}else{
						rotateX *= -1;	
					}
				}else if(OriginalAngles.x > limitRotateX){
					reverseRotateX = true;
					rotateX *= -1;	
				}
			}
			additional_x += rotateX;
		}
		if(0 < rotateY){
			// 제한이 걸려있는경우 최대 회전각도에 이르렀는지 체크해서
			// 회전방향을 변경 시켜준다.
			if(0 < limitRotateY){
				
				// Same back-and-forth as pitch, applied to the yaw.
				if(reverseRotateY){
					if(OriginalAngles.y < -limitRotateY){
						reverseRotateY = false;
					}else{
						rotateY *= -1;	
					}
				}else if(OriginalAngles.y > limitRotateY){
					reverseRotateY = true;
					rotateY *= -1;	
				}
			}
			additional_y += rotateY;
		}
	}
}
