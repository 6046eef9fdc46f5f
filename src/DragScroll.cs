/*
 * Moves an orthographic camera by horizontal drag with momentum, zooms it by pinch or scroll
 * wheel, and keeps the view inside a world-space rectangle. Each frame Update runs
 * UpdatePinchMove, then DragMove if no pinch is active, then PicnhZoom. It then adds the decaying
 * moveForce to the position and clamps the result. Input is skipped while a widget other than the
 * UI Root is hovered, but momentum and clamping still run.
 */
using UnityEngine;

public class DragScroll : MonoBehaviour{
	/// <summary>
	/// Velocity added to the position each frame, then multiplied by moveSliding, so with 0.7 a
	/// push of 1 becomes 0.7, 0.49 and so on.
	/// </summary>
	Vector3 moveForce = new Vector3(0,0,0);
	public float moveSliding = 0.7f;
	public float dragMoveSpeed = 20;
	public float limited_Left = -1;
	public float limited_Up = 1;
	public float limited_Right = 1;
	public float limited_Down = -1;
	public float maxCameraSize = 2.0f;
	public float minCameraSize = 1.0f;
	Vector3 lastMousePosition = Vector3.zero;
	public float zoomSliding = 0.3f;
	float mouseMovedX;
	Vector3 DragStartMousePosition = Vector3.zero;
	// スプリング機能のON/OFF
	public bool springMode = false;

	/// <summary>
	/// Zoom step added to orthographicSize each frame, shrinking by zoomSliding once no pinch is
	/// active.
	/// </summary>
	float zoomed = 0.0f;
	Camera myCam;
	bool bDragMode = false;
	public bool Dragged = false;
	bool bPinchZoom = false;
	float lastDistance = 0;


	protected virtual void OnDrawGizmos ()
	{
		
		Gizmos.DrawLine(new Vector3(limited_Left, limited_Up, 0), new Vector3(limited_Right, limited_Up, 0));
		Gizmos.DrawLine(new Vector3(limited_Left, limited_Down, 0), new Vector3(limited_Right, limited_Down, 0));
		Gizmos.DrawLine(new Vector3(limited_Left, limited_Up, 0), new Vector3(limited_Left, limited_Down, 0));
		Gizmos.DrawLine(new Vector3(limited_Right, limited_Up, 0), new Vector3(limited_Right, limited_Down, 0));
	}


	protected virtual void	Start ()
	{
		myCam = this.GetComponent <Camera> ();
		lastMousePosition = Input.mousePosition;
	}


	/// <summary>
	/// While there are touches, the finger with fingerId 0 acts as the mouse; otherwise the mouse
	/// position is used.
	/// </summary>
	protected	virtual	Vector3	getMousePosition ()
	{
		if (0 < Input.touches.Length) {
			foreach	(Touch touch in Input.touches) {
				if	(touch.fingerId == 0) {
					return (Vector3) touch.position;
				}
			}
		}
		return Input.mousePosition;
	}

	protected	virtual	bool	getMouseButton ()
	{
		if (0 < Input.touches.Length) {
			foreach	(Touch touch in Input.touches) {
				if	(touch.fingerId == 0) {
					return true;
				}
			}
			return false;
		}
		return Input.GetMouseButton (0);
	}



	protected virtual void DragMove ()
	{
		if (!bDragMode) {         // スワイプ移動していない
			if (getMouseButton ()) {
				Dragged = false;
				bDragMode = true;
				bRealDragMode = false;
				lastMousePosition = getMousePosition ();
				DragStartMousePosition = lastMousePosition;
			}
		} else {
			if (bDragMode) {           // スワイプモード
				if (getMouseButton ()) {
					// A drag only begins after the pointer moves more than 10 pixels from where it
					// went down. bRealDragMode then keeps it going even if the pointer comes back.
					if (bRealDragMode || (DragStartMousePosition - getMousePosition ()).magnitude > 10.0f) {
						Vector3 mouseDelta = getMousePosition () - lastMousePosition;
					
						bRealDragMode = true;
					
						// Converts the pixel delta to world units, since the view is 2 * aspect *
						// orthographicSize wide: on an 800-pixel screen with aspect 1.5 and size
						// 1, 80 pixels gives 80/800*2*1.5 = 0.3.
						mouseMovedX = mouseDelta.x / (float)myCam.pixelWidth * 2.0f * myCam.aspect * myCam.orthographicSize;
					
						Vector3 lastMousePositionLast = lastMousePosition;
						lastMousePosition = getMousePosition ();
					
						// DragActionとClickActionを区別して、DragActionの時は誤動作防止
						if (Vector3.Distance (lastMousePosition, lastMousePositionLast) > 0) {
							Dragged = true;
						}
					
						// 移動時の反発力向上
						if (springMode) {
							Vector3 pos = transform.position;
						
							float ScrnSizeX = myCam.aspect * myCam.orthographicSize;
							float limitPixel_L = limited_Left;
							float limitPixel_R = limited_Right;
						
							bool bSET = false;
							if (pos.x < limitPixel_L + ScrnSizeX) {
								bSET = true;
							}
							if (pos.x > limitPixel_R - ScrnSizeX) {
								bSET = true;
							}
						
							if (bSET) {
								// Near either horizontal limit a drag moves only 30 percent as
								// far, which gives resistance at the edges.
								mouseMovedX *= 0.3f;
							}
						}
					
						// Negated so the map follows the finger: dragging right moves the camera
						// left.
						moveForce.x = -mouseMovedX * dragMoveSpeed;
					}
				} else {
					bDragMode = false;
				}
			}
		}
	}

	bool bRealDragMode = false;

	protected virtual void UpdatePinchMove ()
	{
		if (2 <= Input.touches.Length) {
			float distance = Vector3.Distance (Input.touches [0].position, Input.touches [1].position);
			
			if (bPinchZoom) {
				float moveValue = lastDistance - distance;
				if (Mathf.Abs (moveValue) > 1.0f) {
					// Fingers moving apart make moveValue negative and shrink orthographicSize,
					// which zooms in.
					zoomed = moveValue / (float)myCam.pixelWidth * 2.0f * myCam.orthographicSize;
				}
			} else {
				bPinchZoom = true;
			}
			lastDistance = distance;
		} else {
			bPinchZoom = false;
		}
		
		float move = Input.GetAxis ("Mouse ScrollWheel");
		if (Mathf.Abs (move) > 0.0f) {
			zoomed = move;
		}
	}

	protected virtual void PicnhZoom ()
	{
		myCam.orthographicSize = Mathf.Clamp ((myCam.orthographicSize + zoomed), minCameraSize, maxCameraSize);
		if (!bPinchZoom) {
			zoomed *= zoomSliding;
		}
	}




	protected virtual void Update ()
	{
		Vector3 pos = transform.position;		

		//GUIの上にカーソルがなかったら
		if (UICamera.hoveredObject == null || UICamera.hoveredObject.name.IndexOf("UI Root") != -1)
		{
			UpdatePinchMove ();
		
			if (!bPinchZoom) {
				DragMove ();
			} else {
				bDragMode = false;
			}
		
			PicnhZoom ();
		}




		pos += moveForce;              // 移動力を、移動量に加算

		moveForce *= moveSliding;     // 移動力を減衰


		// Half the view's width and height in world units, so that the view's edges, not its
		// centre, stay inside the limits.
		float ScrnSizeX = myCam.aspect * myCam.orthographicSize;		// 画面のサイズを、指定したピクセル数で求める
		float ScrnSizeY = 1.0f * myCam.orthographicSize;		// 画面のサイズを、指定したピクセル数で求める

		float limitPixel_L = limited_Left;
		float limitPixel_R = limited_Right;

		Vector3 LimittedPos = pos;		// 制限した移動量

		// While dragging in spring mode, the view may overshoot each horizontal limit by 0.5.
		if (springMode && bDragMode) {
			limitPixel_L = limited_Left - 0.5f;
			limitPixel_R = limited_Right + 0.5f;
		}

		if (pos.x < limitPixel_L + ScrnSizeX) {
			LimittedPos.x = limitPixel_L + ScrnSizeX;
		}
		if (pos.x > limitPixel_R - ScrnSizeX) {
			LimittedPos.x = limitPixel_R - ScrnSizeX;
		}

		if (pos.y > limited_Up - ScrnSizeY) {
			LimittedPos.y = limited_Up - ScrnSizeY;
		}
		if (pos.y < limited_Down + ScrnSizeY) {
			LimittedPos.y = limited_Down + ScrnSizeY;
		}


		// バーを引っ張ってる時
		if (springMode && bDragMode) {
			pos = LimittedPos;
		} else {
			// Otherwise momentum stops past the 0.5 overshoot band, and the position eases 10
			// percent of the way back each frame.
			limitPixel_L = limited_Left - 0.5f;
			limitPixel_R = limited_Right + 0.5f;
			if (pos.x < limitPixel_L + ScrnSizeX) {
				moveForce.x = 0.0f;
			}
			if (pos.x > limitPixel_R - ScrnSizeX) {
				moveForce.x = 0.0f;
			}
			pos = Vector3.Lerp (pos, LimittedPos, 0.1f);
		}





		lastMousePosition = Input.mousePosition;
	
		transform.position = pos;
	}
}
