// Replacement for NGUI's UIPanel, UIScrollView, UIDragScrollView, UIRoot, UIViewport and UICamera (including the host's entry point for delivering clicks: UICamera.Notify / UICamera.Click).
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public enum Clipping
	{
		None,
		TextureMask,
		SoftClip,
		ConstrainButDontClip,
	}

	public delegate void OnClippingMoved(UIPanel panel);

	/// <summary>Called whenever clipOffset changes.</summary>
	public OnClippingMoved onClipMove;

	[SerializeField] private float mAlpha = 1f;
	[SerializeField] private int mDepth = 0;
	[SerializeField] private Clipping mClipping = Clipping.None;
	[SerializeField] private Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] private Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (mClipOffset.x != value.x || mClipOffset.y != value.y)
			{
				mClipOffset = value;
				if (onClipMove != null) onClipMove(this);
			}
		}
	}

	/// <summary>Clip rectangle (center x, center y, width, height) before the offset.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>Clip rectangle (center x, center y, width, height) with the offset applied; the screen when not clipped (the
	/// offset keeps it in place while a scroll view moves the content).</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping != Clipping.None)
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
			return new Vector4(mClipOffset.x, mClipOffset.y, Screen.width, Screen.height);
		}
	}

	public float width { get { return finalClipRegion.z; } }
	public float height { get { return finalClipRegion.w; } }

	public override Vector3[] localCorners
	{
		get
		{
			Vector4 r = finalClipRegion;
			float x0 = r.x - 0.5f * r.z, y0 = r.y - 0.5f * r.w, x1 = x0 + r.z, y1 = y0 + r.w;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			for (int i = 0; i < 4; i++)
				corners[i] = transform.TransformPoint(corners[i]);
			return corners;
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public bool disableDragIfFits = false;

	private UIPanel mPanel;
	private bool mHasStart;
	private Vector3 mStartPosition;
	private Vector2 mStartClipOffset;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	private void Awake()
	{
		RememberStart();
	}

	private void RememberStart()
	{
		if (mHasStart) return;
		mHasStart = true;
		mStartPosition = transform.localPosition;
		mStartClipOffset = panel != null ? panel.clipOffset : Vector2.zero;
	}

	/// <summary>Moves the content by the offset, the clip region following it the other way.</summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		RememberStart();
		transform.localPosition += relative;
		if (panel != null)
		{
			Vector2 co = panel.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			panel.clipOffset = co;
		}
	}

	/// <summary>Puts the content back where it started.</summary>
	public void ResetPosition()
	{
		RememberStart();
		transform.localPosition = mStartPosition;
		if (panel != null) panel.clipOffset = mStartClipOffset;
	}

	/// <summary>Nothing is laid out beyond the panel here, so the content is always within bounds.</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		return false;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

public class UIRoot : MonoBehaviour
{
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public bool fitWidth = false;
	public bool fitHeight = true;
}

public class UIViewport : MonoBehaviour
{
	public Transform topLeft;
	public Transform bottomRight;
}

/// <summary>NGUI's event dispatcher. Nothing reads a real pointer here: the host delivers events with Notify or Click.</summary>
public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public GameObject current;
		public GameObject pressed;
	}

	private static readonly List<UICamera> list = new List<UICamera>();

	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -100;
	public static List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();
	public static RaycastHit lastHit;
	public static Ray currentRay;
	public static Vector3 lastWorldPosition = Vector3.zero;
	public static GameObject hoveredObject;

	/// <summary>True while an event delivered by the host is over a UI object.</summary>
	public static bool isOverUI
	{
		get { return hoveredObject != null; }
	}

	/// <summary>The camera of the first UICamera.</summary>
	public static Camera mainCamera
	{
		get
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] != null)
				{
					Camera cam = list[i].GetComponent<Camera>();
					if (cam != null) return cam;
				}
			}
			return null;
		}
	}

	private void OnEnable()
	{
		list.Add(this);
	}

	private void OnDisable()
	{
		list.Remove(this);
	}

	public static bool IsPressed(GameObject go)
	{
		for (int i = 0; i < activeTouches.Count; i++)
			if (activeTouches[i].pressed == go) return true;
		return false;
	}

	public static void RemoveTouch(int id)
	{
		if (id >= 0 && id < activeTouches.Count) activeTouches.RemoveAt(id);
	}

	/// <summary>Sends an NGUI event (OnClick, OnPress, OnSubmit, ...) to the object as NGUI does: a message to its components when it is active.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>The host's click: press, release and click on the object, with hoveredObject, currentTouch and lastWorldPosition set for the handlers.</summary>
	public static void Click(GameObject go)
	{
		if (go == null) return;
		MouseOrTouch touch = new MouseOrTouch();
		touch.current = go;
		touch.pressed = go;
		currentTouch = touch;
		currentTouchID = -1;
		hoveredObject = go;
		lastWorldPosition = go.transform.position;
		activeTouches.Add(touch);
		Notify(go, "OnPress", true);
		activeTouches.Remove(touch);
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
		currentTouch = null;
		currentTouchID = -100;
		hoveredObject = null;
	}
}
