/*
 * Draws a line from a start point to an end point, either as a LineRenderer (straight or curved)
 * or as a ParticleSystem stretched to that distance, and keeps the start and end effect objects
 * lined up with it. SetParent and SetTarget choose an object to follow or a fixed point, and
 * Update calls UpdatePosition every frame to read them again. Playing ends after duration or after
 * a PlzDestroy request. The line then fades to black over afterImageTimeRange, and once no child
 * ParticleSystem is playing the object is destroyed or deactivated if asked. Start must run before
 * Stop or the particle checks, since it fills subPS.
 */
using UnityEngine;


/// <summary>
///	ライン
/// </summary>
[AddComponentMenu("ZalneVan/Effect/LineEffect")]
public class LineEffect : MonoBehaviour
{
	public enum LINE_TYPE
	{
		LINEAR,
		CURVE
	}
	public enum RENDER_TYPE
	{
		LINE_RENDER,
		PARTICLE_SYSTEM,
	}
	enum LINE_STATE
	{
		STOPED,
		PLAYING,
		AFTERIMAGE,
	}

	/**************************************************
	 * LineRendererで表現するか、パーティクルで表現する
	 **************************************************/
	public LINE_TYPE lineType;
	public RENDER_TYPE renderType;
	/// <summary>
	/// Despite its name this holds a timestamp: the Time.time when playing began, reset by Stop to
	/// the stop time, so Time.time minus it is the time spent in the current phase.
	/// </summary>
	private float deltaTime;					//時間
	/// <summary>
	/// Set only in particle mode, from the start-to-end distance minus both offsets.
	/// </summary>
	private float lineLength;					//ラインの長さ
	/// <summary>
	/// Set by PlzDestroy and never cleared here, so once it is set, every later enable stops again
	/// on the first Update.
	/// </summary>
	private bool destroyRequest = false;
	/// <summary>
	/// True once the fade is over; from then on Update only polls the particle systems.
	/// </summary>
	private bool bEnded = false;

	/**************************************************
	 * 見た目のデータ
	 *************************************************/
	public GameObject lineObject = null;		//ラインのオブジェクト
	/// <summary>
	/// Number of LineRenderer vertices; UpdatePosition writes the end point at index lineCount - 1,
	/// so the renderer needs at least this many positions.
	/// </summary>
	public int lineCount = 2;					//ラインの数
	public Color startColor = Color.white;		//初期カラー
	public Color endColor = Color.white;		//終端カラー
	LineRenderer lineRenderer;
	ParticleSystem particle;
	/// <summary>演出している発生地点</summary>
	GameObject parentObject;
	/// <summary>着弾地点が座標でない場合のターゲットオブジェクト</summary>
	GameObject targetObject;
	/// <summary>ライン終端地点</summary>
	public Vector3 endPosition;

	/// <summary>脈動部分があるエフェクト群</summary>
	public GameObject[] startPositonEffects;
	/// <summary>
	/// Placed on the end point and turned to face back toward the start.
	/// </summary>
	public GameObject[] endPositionEffects;

	//ランダムなカラーの明るさを付ける場合(LineRendererの場合有効)
	public bool bRandomColorIntensity = false;
	//パーティクル長さオフセット（LIGHTNINGタイプの場合）
	public float lengthSubtract = 0;		//パーティクルの長さが実際の長さをちょっと超えている場合
	/// <summary>
	/// Subtracted from the particle length together with lengthSubtract.
	/// </summary>
	public float effectDistanceOffset = 0;	//表示位置
	/// <summary>
	/// Every ParticleSystem on this object and its children, filled in ScriptInit; Stop stops them
	/// and CheckParticlePlayEnd polls them.
	/// </summary>
	ParticleSystem[] subPS;

	/**************************************************
	 * 挙動のデータ
	 *************************************************/
	public float duration = 0f;			//持続時間
	/// <summary>
	/// Seconds the line takes to fade after stopping; zero or less ends at once with no fade.
	/// </summary>
	public float afterImageTimeRange = 0.5f;
	public bool bPlaying = true;
	/// <summary>
	/// Applies only when isAutoDesturct is false.
	/// </summary>
	public bool isAutoDisable = false;		//パーティクルシステムが終了したら自動的に殺す
	public bool isAutoDesturct = false;		//パーティクルシステムが終了したら自動的にDestroy

	/// <summary>
	/// When set, the curve starts along startVector instead of along the parent's forward axis.
	/// </summary>
	public bool isStartVector = false;
	public Vector3 startVector = Vector3.up;

	/// <summary>
	/// 親オブジェクトのセット
	/// </summary>
	/// <param name="obj">親オブジェクト</param>
	public void SetParent( GameObject obj ){
		parentObject = obj;
		UpdatePosition();
	}
	public void SetParent( Vector3 pos){
		// Clearing the followed object keeps UpdatePosition from moving this object away from the
		// given point.
		parentObject = null;
		transform.position = pos;
		UpdatePosition();
	}
	public void SetTarget( GameObject obj )
	{
		targetObject = obj;
		UpdatePosition();
	}
	public void SetTarget(Vector3 pos)
	{
		// Clearing the target keeps UpdatePosition from overwriting endPosition with the old
		// target's position.
		targetObject = null;
		endPosition = pos;
		UpdatePosition();
	}
	public void Stop(){
		// Restarting the clock here makes the fade in Update count from the moment of stopping.
		deltaTime = Time.time;
		bPlaying = false;
		foreach( ParticleSystem ps  in subPS ) {
			ps.Stop();
		}
	}

	public GameObject GetParent(){ return parentObject; }
	public GameObject GetTarget() { return targetObject; }

	/// <summary>
	/// オブジェクトがアクティブになったら
	/// </summary>
	void OnEnable()
	{
		bEnded = false;
		deltaTime = Time.time;
		bPlaying = true;
		// On the first enable OnEnable runs before Start, so lineRenderer is still null and Start
		// sets the colours instead.
		if (lineRenderer)
		{
			lineRenderer.SetColors(startColor, endColor);
		}
	}

	void ScriptInit()
	{
		bEnded = false;
		deltaTime = Time.time;
		// The result includes this object's own ParticleSystem as well as those of its children.
		subPS = GetComponentsInChildren<ParticleSystem>();

		switch (renderType )
		{
			case RENDER_TYPE.LINE_RENDER:
				// lineObject must be assigned before Start, because each render type reads its
				// component from it.
				lineRenderer = lineObject.GetComponent<LineRenderer>();
				if (lineRenderer)
				{
					lineRenderer.SetPosition(0, lineObject.transform.position);
					lineRenderer.useWorldSpace = true;
				}
				break;

			case RENDER_TYPE.PARTICLE_SYSTEM:
				particle = lineObject.GetComponent<ParticleSystem>();
				break;

			default:
				break;
		}
	}
	void Start()
	{
		ScriptInit();

		if (lineRenderer != null)
		{
			lineRenderer.SetColors(startColor, endColor);
		}
		//目標地点の更新
		UpdatePosition();
	}
	bool CheckParticlePlayEnd()
	{
		// Stays true when subPS is empty or when every entry is destroyed or stopped, so an effect
		// without particles counts as finished right away.
		bool bEnd = true;
		foreach (ParticleSystem ps in subPS)
		{
			if (ps && ps.isPlaying)
			{
				bEnd = false;
				break;
			}
		}
		return bEnd;
	}

	/// <summary>
	/// Bends the line from this object toward endPosition: each step turns the direction part way
	/// toward the target and advances length / (lineCount - 2), filling vertices 1 to lineCount - 2
	/// while UpdatePosition sets the two ends. Needs parentObject, whose forward axis gives the
	/// first direction unless isStartVector is set.
	/// </summary>
	void CalculateCurve()
	{
		Vector3 currentPosition = transform.position;
		Vector3 currentVelocity =
				 isStartVector ? startVector : (parentObject.transform.rotation * Vector3.forward);

		float length = (parentObject.transform.position - endPosition).magnitude;

		lineRenderer.SetPosition(0, currentPosition);
		float vertexCount = lineCount - 2;
		for (int i = 1; i < lineCount - 1; i++) {

			// 飛ばすラインの方向へ曲げる
			Vector3 toTarget = (endPosition - currentPosition).normalized;
			// lineCount / 2 is integer division; lineCount 10 gives 8 steps, each blending 0.2
			// toward the target.
			Vector3 currentVelocity_next = Vector3.Lerp(currentVelocity,
				toTarget, 1f / (lineCount/2));

			// 次の座標を算出
			Vector3 nextPosition =
				currentPosition
				+ (currentVelocity_next * (length / vertexCount));

			// ラインの伸びる先を設定
			lineRenderer.SetPosition(i, nextPosition);
			//　次の始点を現在の終点を設定
			currentPosition = nextPosition; 
			// 角度
			currentVelocity = currentVelocity_next;
		}

		// After the loop currentPosition is the last bent vertex, so the start effects are placed
		// there and the end effects face away from it.
		foreach( GameObject obj in startPositonEffects ) {
			obj.transform.position = currentPosition;
			obj.transform.rotation = parentObject.transform.rotation;
		}

		//終端のエフェクトは着弾地点の法線方向を向ける
		Quaternion rot = Quaternion.LookRotation(currentPosition - endPosition );

		foreach (GameObject obj in endPositionEffects)
		{
			obj.transform.position = endPosition;
			obj.transform.rotation = rot;
		}
	}

	/// <summary>
	/// 描画位置の更新
	/// </summary>
	void UpdatePosition(){
		// A target object, when set, replaces endPosition every frame.
		if (targetObject != null)
		{
			endPosition = targetObject.transform.position;
		}
		if (parentObject != null)
			transform.position = parentObject.transform.position;

		//飛ばすタイプによって取得する方向が変わる
		Quaternion startRot;
		// With no parent, the start effects face the same way as the end effects, along the line
		// from the end toward the start.
		if (parentObject != null) {
			startRot = parentObject.transform.rotation;
		}
		else {
			startRot = Quaternion.LookRotation(transform.position - endPosition);
		}

		foreach (GameObject obj in startPositonEffects)
		{
			obj.transform.position = transform.position;
			obj.transform.rotation = startRot;
		}

		//着弾位置の場合はエフェクト発射位置から着弾位置への法線方向を向けるようにする
		Quaternion endRot = Quaternion.LookRotation( transform.position - endPosition);

		foreach (GameObject obj in endPositionEffects)
		{
			obj.transform.position = endPosition;
			obj.transform.rotation = endRot;
		}

		//描画タイプごとの座標更新&カラー更新
		switch (renderType)
		{
			//LineRendererにより表現
			case RENDER_TYPE.LINE_RENDER:
				if (lineRenderer == null)
					return;

				lineRenderer.SetPosition(lineCount - 1, endPosition);					//終端位置設定
				lineRenderer.SetPosition(0, gameObject.transform.position);		//起点位置設定
				// Only CURVE with a parent adds the inner vertices; random brightness applies only
				// to LINEAR lines.
				if (lineType == LINE_TYPE.CURVE)
				{
					if (parentObject != null)
					{
						CalculateCurve();
					}
				}
				else if (bRandomColorIntensity)
				{
					// A new factor each frame makes the line flicker; RGB is scaled and alpha kept
					// at 1, so white with rand 0.4 gives (0.4, 0.4, 0.4, 1).
					float rand = UnityEngine.Random.Range(0.0f, 1.0f);
					Color sCol = startColor * rand;
					Color eCol = endColor * rand;
					sCol.a = 1.0f;
					eCol.a = 1.0f;
					lineRenderer.SetColors( sCol, eCol );
				}
				break;

			//パーティクルシステムにより表現
			case RENDER_TYPE.PARTICLE_SYSTEM:
				if (particle == null)
					return;

				// Speed = length / lifetime makes each particle reach the end as it dies; for
				// example distance 10, lengthSubtract 1, offset 0 and lifetime 0.5 give speed 18.
				lineObject.transform.rotation = Quaternion.LookRotation(endPosition - gameObject.transform.position);
				//終端位置と起点位置から、長さを求める
				lineLength = (endPosition - gameObject.transform.position).magnitude - lengthSubtract - effectDistanceOffset;
				particle.startSpeed = lineLength / particle.startLifetime;
				break;
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (!bEnded)
		{
			//目標地点の更新
			UpdatePosition();

			//現在の時刻計算
			float currentTime = Time.time - deltaTime;

			//演出中で、持続時間がある場合。もしくは、破棄リクエストが来ている場合、終了にする
			if (bPlaying && duration > 0 && duration < currentTime )
			{
				Stop();
			}
			else if (destroyRequest && bPlaying)
			{
				Stop();
			}

			if (!bPlaying)
			{
				//終了時余韻があるかどうか
				if (afterImageTimeRange > 0.0f)
				{
					if (afterImageTimeRange > currentTime)
					{
						//係数計算
						float rate = 1.0f - (currentTime / afterImageTimeRange);
						//現在色を算出
						if (lineRenderer)
						{
							Color start = startColor * rate; start.a = 1.0f;
							Color end = endColor * rate; end.a = 1.0f;
							lineRenderer.SetColors(start, end);
						}
					}
					else
					{
						if (lineRenderer)
						{
							lineRenderer.SetColors(Color.black, Color.black);
						}

						// If particles are still playing, bEnded is still set, and the last branch
						// of Update keeps polling until they finish.
						if (CheckParticlePlayEnd())
						{
							if (isAutoDesturct)
							{
								Destroy(this.gameObject);
							}
							else if (isAutoDisable)
							{
								gameObject.SetActive(false);
							}
						}
						bEnded = true;
					}
				}
				else
				{
					bEnded = true;
				}
			}
		}
		else if (CheckParticlePlayEnd())
		{
			if (isAutoDesturct)
			{
				Destroy(this.gameObject);
			}
			else if (isAutoDisable)
			{
				gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Asks for an end instead of destroying at once: the next Update stops the effect and lets it
	/// fade. Repeated calls return early, so the request reaches ParticleTerminator only once.
	/// </summary>
	public void PlzDestroy()
	{
		if (destroyRequest)
		{
			return;
		}

		ParticleTerminator term = gameObject.GetComponent<ParticleTerminator>();
		if (term)
		{
			term.PlzDestroy();
		}

		destroyRequest = true;
	}
}
