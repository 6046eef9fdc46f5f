/*
 * Animates the position, scale or rotation of target between start and end over durationTime,
 * eased by an accelaration exponent, after startDelay. OnEnable snapshots the target's local
 * transform, applies optional random jitter to the endpoints and samples the first frame.
 * OnDisable restores the snapshot for the animated property. With isLocal the endpoints are
 * relative to the snapshot: added for position, multiplied per axis for scale, and composed after
 * the initial rotation for rotation.
 */
using UnityEngine;

public class TransformAnimation : MonoBehaviour {
    
	public enum AnimationType {Position, Scale, Rotation}
    public enum AnimationWrap { Once, Loop}

	
	public AnimationWrap animationWrap = AnimationWrap.Loop;

	public Vector3 start = Vector3.zero;
	public Vector3 end = Vector3.zero;
	
	/// <summary>
	/// For example, startJitter (1, 0, 0) adds a random x offset in -1..1 to start, chosen once per
	/// enable.
	/// </summary>
	public Vector3 startJitter = Vector3.zero;
	public Vector3 endJitter = Vector3.zero;
	
	public float accelaration = 0.5f;
	public float durationTime = 0.5f;
	public bool isLocal = true;
	
	public AnimationType animationType;
	public bool enableJitter;
	
	public float startDelay;
	public GameObject target;
	
	/// <summary>
	/// The snapshot is taken on every enable and restored by OnDisable, so the target returns to
	/// its pose from before the animation.
	/// </summary>
	private Vector3 initalScale;
	private Quaternion initalRotation;
	private Vector3 initalPosition;
	
	private float startTime;
	
	private Vector3 startN;
	private Vector3 endN;
	
	void OnEnable() {
        if (target == null)
        {
            target = gameObject;
        }

        initalScale = target.transform.localScale;
        initalRotation = target.transform.localRotation;
        initalPosition = target.transform.localPosition;
        
    	startTime = Time.time;
    	
    	startN = start;
    	endN = end;
    	
    	if(enableJitter) {
    		startN += new Vector3(Random.Range(-startJitter.x, startJitter.x), Random.Range(-startJitter.y, startJitter.y), Random.Range(-startJitter.z, startJitter.z));
			endN += new Vector3(Random.Range(-endJitter.x, endJitter.x), Random.Range(-endJitter.y, endJitter.y), Random.Range(-endJitter.z, endJitter.z));

		}

		// Applies the start pose at once, unless a startDelay is still pending.
		Update();
	}

	void OnDisable() {
		switch(animationType) {
		case AnimationType.Scale:
			target.transform.localScale = initalScale;
			break;
		case AnimationType.Position:
            target.transform.localPosition = initalPosition;
			break;
		case AnimationType.Rotation:
			target.transform.localRotation = initalRotation;
			break;
			
		}
	}

    void Start()
    {
    }

	/// <summary>
	/// Component-wise product, so local scale endpoints act as multipliers: initial (2, 2, 2) times
	/// end (1.5, 1, 1) gives (3, 2, 2).
	/// </summary>
	Vector3 Vec3Mul(Vector3 a, Vector3 b) {
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	void Update() {
    	float curTime = Time.time - startDelay - startTime;
    	if(curTime < 0) return;
    	
    	float durationTime = this.durationTime;
    	
    	// The end pose is written exactly before looping or stopping. With Once, every later frame
    	// rewrites it and returns.
    	if(curTime > durationTime) {

			switch(animationType) {
			case AnimationType.Scale:
				if(isLocal) target.transform.localScale = Vec3Mul(initalScale, endN);
				else target.transform.localScale = endN;
				break;
			case AnimationType.Position:
                if (isLocal) target.transform.localPosition = initalPosition + endN;
				else target.transform.localPosition = endN;
				break;
			case AnimationType.Rotation:
				if(isLocal) target.transform.localRotation = initalRotation * Quaternion.Euler(endN);
				else target.transform.localRotation = Quaternion.Euler(endN);
				break;				
			}
    		
    		switch(animationWrap) {
    		case AnimationWrap.Once:
    			return;
    		case AnimationWrap.Loop:
    			// The loop restarts from now, so startDelay comes before each cycle. This frame
    			// keeps the old curTime, and Vector3.Lerp clamps n, so it still shows the end
    			// pose.
    			startTime = Time.time;
    			break;
    		}
    		
    	}
    	
    	// Easing: accelaration 0.5 at half time gives n of about 0.71, so the motion starts fast;
    	// values above 1 start slow.
    	float n = Mathf.Pow(curTime / durationTime, accelaration);
    	
    	switch(animationType) {
    	case AnimationType.Scale:
			if(isLocal) target.transform.localScale = Vec3Mul(initalScale, Vector3.Lerp(startN, endN, n));
			else target.transform.localScale = Vector3.Lerp(startN, endN, n);
    		break;
    	case AnimationType.Position:
            if (isLocal) target.transform.localPosition = initalPosition + Vector3.Lerp(startN, endN, n);
    		else target.transform.localPosition = Vector3.Lerp(startN, endN, n);
    		break;
    	case AnimationType.Rotation:
    		// Euler angles are interpolated before conversion, so a 0 to 360 range turns a full
    		// circle instead of taking the short path.
    		Vector3 euler = Vector3.Lerp(startN, endN, n);
			if(isLocal) target.transform.localRotation =  initalRotation * Quaternion.Euler(euler);
			else target.transform.localRotation = Quaternion.Euler(euler);			
    		break;
    	}
    }
}
