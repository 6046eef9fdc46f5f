/*
 * Scales this object and moves it along local x so it keeps its place relative to the camera's
 * visible width when the screen aspect differs from the reference size. Init is not called by
 * Unity and must be invoked.
 */
using UnityEngine;

public class MeshResizer : MonoBehaviour
{
	public Camera meshCamera;
	public Vector2 minimumAspect = new Vector2(1280.0f, 720.0f);

	public void Init()
	{
		if(meshCamera == null)
		{
			meshCamera = GetComponentInParent<Camera>();
		}

		if(meshCamera != null)
		{
			OnChange();
		}
	}

	private void OnChange()
	{
		float distance = Vector3.Distance(meshCamera.transform.position, transform.position);
		float frustumHeightNorm = GetFrustumHeight(distance);
		float currentWidth = GetFrustumWidth(frustumHeightNorm, minimumAspect.x/minimumAspect.y) * 0.5f;
		float widthXY = GetFrustumWidth(frustumHeightNorm, meshCamera.aspect) * 0.5f;
		// Frustum height cancels out, so k is the camera aspect over the reference aspect; for 4:3
		// against 16:9, k is 0.75. Each call multiplies scale again, so repeated calls compound.
		float k = widthXY / (float)currentWidth;
		Vector3 meshLocalPos = transform.localPosition;
		transform.localPosition = new Vector3(meshLocalPos.x * k, meshLocalPos.y, meshLocalPos.z);
		transform.localScale *= k;
	}

	#region Frustum Work

	private float GetFrustumHeight(float dis)
	{
		return 2.0f * dis * Mathf.Tan(meshCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
	}

	private float GetFrustumWidth(float frustumHeight, float aspect)
	{
		return frustumHeight * aspect;
	}

	#endregion
}
