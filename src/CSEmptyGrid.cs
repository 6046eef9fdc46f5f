using UnityEngine;

/// <summary>
/// Grid without children of its own: it only computes cell positions (row by row, maxPerLine cells
/// per row, cell 0 at the local origin) and which cell indices lie inside the parent panel's clip
/// area, so a list can place pooled slots on the visible cells.
/// </summary>
public class CSEmptyGrid : MonoBehaviour
{
	public int cellWidth = 200;
	public int cellHeight = 200;
	public int maxPerLine = 1;

	protected UIPanel panel;

	/// <summary>
	/// Both bounds are inclusive; when no row is visible indexMin is greater than indexMax.
	/// </summary>
	public void GetViewIndicesRange(out int indexMin, out int indexMax)
	{
		if (panel == null)
			panel = NGUITools.FindInParents<UIPanel>(gameObject);

		Vector3[] corners = panel.worldCorners;
		float top = transform.InverseTransformPoint(corners[1]).y;
		float bottom = transform.InverseTransformPoint(corners[0]).y;

		// Row r is centred on y = -r * cellHeight, so it is visible while its upper edge is above
		// the panel bottom and its lower edge below the panel top.
		int rowMin = Mathf.Max(0, Mathf.CeilToInt((-top - cellHeight * 0.5f) / cellHeight));
		int rowMax = Mathf.FloorToInt((cellHeight * 0.5f - bottom) / cellHeight);

		indexMin = rowMin * maxPerLine;
		indexMax = (rowMax + 1) * maxPerLine - 1;
	}

	/// <summary>
	/// Returns the local position of the cell and whether the cell is inside the visible range.
	/// </summary>
	public bool GetViewPos(int index, out Vector3 localPos)
	{
		localPos = new Vector3((index % maxPerLine) * cellWidth, -(index / maxPerLine) * cellHeight, 0f);

		int indexMin, indexMax;
		GetViewIndicesRange(out indexMin, out indexMax);
		return indexMin <= index && index <= indexMax;
	}

	/// <summary>
	/// Called after the cell layout changed; the panel is looked up again on the next query.
	/// </summary>
	public void ResetPosition()
	{
		panel = null;
	}
}
