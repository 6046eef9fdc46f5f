/*
 * Animates a spawned coin item. Start plays a spawn sound, picks a random spin angle and sets the
 * height to half the capsule's height. The coin then follows a vertical ballistic arc while
 * drifting along move_dir. Once the arc's flight time is up it switches to STAY, where it spins
 * and rests at a floor height. In the last deadTime seconds it sinks, and after lifeTime seconds
 * it is destroyed. Picked slows the spin, clears the tag and plays a sound, and CheckPicked
 * raycasts the mouse against the Item layer to call it.
 */
using UnityEngine;

[AddComponentMenu("ZalneVan/Item/Coin")]
public class CoinController : MonoBehaviour {
	// Time
	public float lifeTime = 3.0f;
	public float deadTime = 1.0f;
	
	// for SLLT V2
	public float verticalUpDownward_Velocity = 7.5f;	// 초기 초당거리.
	public float verticalUpDownward_Gravity = -12.8f;	// 중력 가속도.
	public float verticalUpDownward_TimeScale = 1.0f;
	
	// Sound
	public AudioClip sound_create;
	public AudioClip sound_bounce;
	public AudioClip sound_bounce_picked;
	protected float current_time;
	protected CapsuleCollider capsuleCollider;
	protected SAniSequece currentSequence = SAniSequece.UPDOWNWARD;
	
	// Value
	private Vector3 force = new Vector3(0,0,0);
	private const float valueScale = 0.0033f;
	private float gravity = 0.0039600004f;
	private float rotationSpeed = 17.0f;
	private float rotateValue = 0;
	private bool picked = false;
	private float lapsedFrameFixed = 0;
	private const bool bLiying = true;
	
	// Vertical Up Downward value
	public Vector3 move_dir = Vector3.forward;
	public float move_units = 1.0f;	// 1초당 1유닛 움직인다.
	
	protected float original_y;
	
	protected enum SAniSequece {
		UPDOWNWARD = 0,
		STAY = 1,
	}
	
	public void AddForce(Vector3 value) {
		// The force is scaled down heavily and added to the position each STAY frame, so (8,0,0)
		// moves the coin 0.0033 units per frame.
		this.force += value * valueScale / 8f;
	}
	
	void Start() {
		this.rotateValue = Random.Range(0f, 360f);
		SoundManager.Instance().PlaySound(sound_create, this.transform.position);
		
		this.capsuleCollider = GetComponent<CapsuleCollider>();
		float half_size = 0f;
		if(this.capsuleCollider != null) {
			half_size = this.capsuleCollider.height * 0.5f;
		}
		Vector3 fix_pos = this.transform.position;
		fix_pos.y = half_size;
		this.transform.position = fix_pos;
	}
	
	public void Picked() {
		lapsedFrameFixed = 0f;
		this.renderer.enabled = true;
		this.gameObject.tag = null;
		picked = true;
		this.rotationSpeed = 10f;
		SoundManager.Instance().PlaySound(sound_bounce_picked, this.transform.position);
	}
	
	void Update()
	{
		// Rotate by frame.
		var xRotation = 90.0f;
		// The coin is laid flat by 90 degrees about X and then spun about Y. rotateValue grows per
		// frame rather than per second, so the spin rate follows the frame rate.
		Quaternion tmpRotation = Quaternion.AngleAxis(xRotation, new Vector3(1, 0, 0));
		Quaternion tmpRotation2 = Quaternion.AngleAxis(rotateValue, new Vector3(0, 1, 0)) * tmpRotation;
		rotateValue += this.rotationSpeed;
		this.transform.rotation = tmpRotation2;
		
		if(currentSequence == SAniSequece.UPDOWNWARD) {
			// Up Downward
			this.UpdateVerticalUpDownward();
		}
		else if(currentSequence == SAniSequece.STAY) {
			// 생성 후 일정시간 앉아 있다가 사라짐.
			lapsedFrameFixed += Time.deltaTime;
			float minHeight = 0.23f;
			Vector3 trPos = transform.position;
			// Subtracting gravity from force.y every frame makes the coin fall faster until the
			// floor clamp below catches it.
			force.y -= gravity;
			if(lapsedFrameFixed > (lifeTime - deadTime)) {
				// speed runs from 0 to 1 over the last deadTime seconds. With lifeTime 3 and
				// deadTime 1, at 2.5 seconds speed is 0.5 and minHeight is 0.17·√0.5+0.04 ≈ 0.16.
				float speed = (lapsedFrameFixed - lifeTime + deadTime) / deadTime;
				xRotation = 90.0f + speed * 90.0f;
				this.rotationSpeed += 0.23f;
				minHeight = 0.17f * Mathf.Pow(1f - speed, 0.5f) + 0.04f;
			}
			trPos += force;
			// This clamps the coin to the floor, and each grounded frame bleeds 0.2% off the spin.
			if(trPos.y < minHeight) {
				trPos.y = minHeight;
				this.rotationSpeed *= 0.998f;
			}
			
			if(lapsedFrameFixed > lifeTime) {
				// Destroy takes effect at the end of the frame, so SetActive(false) hides the coin
				// at once.
				Destroy(gameObject);
				//　일정 시간 지나가면　오브젝트 사라짐.
				gameObject.SetActive(false);
			}
			else {
				this.transform.position = trPos;
			}
		}
	}
	
	private void UpdateVerticalUpDownward() {
		current_time += Time.deltaTime * this.verticalUpDownward_TimeScale;
		
		// This uses y = v·t + ½·g·t² measured from 0, so the default arc rises while velocity
		// beats gravity and then falls back.
		float incremental = verticalUpDownward_Velocity * current_time + 0.5f * (verticalUpDownward_Gravity * current_time * current_time);
		var pos = this.transform.position;
		pos.y = incremental;
		float half_size = 0;
		if(this.capsuleCollider != null) {
			half_size = this.capsuleCollider.height * 0.5f;
		}
		if(pos.y < half_size) {
			pos.y = half_size;
		}
		this.transform.position = pos;
		
		// With v 7.5 and g -12.8, height is -2.197 and halfTime is √0.343 ≈ 0.586. The switch
		// therefore comes at about 1.17 s, which equals 2v/-g.
		float height = verticalUpDownward_Velocity * verticalUpDownward_Velocity / (2 * verticalUpDownward_Gravity);
		float halfTime = Mathf.Sqrt(2 * height / verticalUpDownward_Gravity);
		
		if(current_time >= halfTime * 2) {
			currentSequence = SAniSequece.STAY;
		}
		
		this.UpdateMove();
	}
	
	
	// update move
	private void UpdateMove() {
		Vector3 _pos = this.transform.position;
		// This moves move_units per second along move_dir.
		Vector3 _dir = this.move_dir * (this.move_units * Time.deltaTime);
		_pos += _dir;
		this.transform.position = _pos;
	}
	
	private void CheckPicked() {
		if(Input.GetMouseButton(0) && !picked) {
			// This builds a bit mask for the Item layer only. Every coin the 100-unit ray hits
			// that is not yet picked gets Picked.
			int layer = 1 << LayerMask.NameToLayer("Item");
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll (ray, 100f, layer);
			foreach(RaycastHit hit in hits) {
				GameObject hitGameObject = hit.collider.gameObject;
				CoinController hitCoin = hitGameObject.GetComponent<CoinController>();
				if(hitCoin != null) {
					if(hitCoin.picked == false) {
						hitCoin.Picked();
					}
				}
			}
		}
	}
}
