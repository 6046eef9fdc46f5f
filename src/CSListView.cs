using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Document side of a CSListView: the number of rows and how to fill the object of one row.
/// </summary>
public interface CListDocInterface
{
	int GetObjectCount();
	void OnShowObject(int idx, GameObject showObject);
}

/// <summary>
/// Scrolling list of one template object per document row, laid out by a grid.
/// </summary>
public class CSListView : MonoBehaviour
{
	public UIScrollView ScrollView;
	public UIGrid grid;
	public GameObject itemTemplate;

	protected CListDocInterface doc;
	protected List<GameObject> items = new List<GameObject>();

	public void SetDoc(CListDocInterface listDoc)
	{
		doc = listDoc;
	}

	/// <summary>
	/// Removes every row object.
	/// </summary>
	public void Clear()
	{
		foreach (GameObject item in items)
		{
			if (item != null)
			{
				item.SetActive(false);
				NGUITools.Destroy(item);
			}
		}
		items.Clear();
	}

	/// <summary>
	/// Makes one row object per document row (reusing the existing ones), lets the document fill
	/// each, and lays them out again.
	/// </summary>
	public void Reposition()
	{
		int count = doc == null ? 0 : doc.GetObjectCount();
		Transform parent = grid != null ? grid.transform : transform;

		while (items.Count < count)
		{
			GameObject item = Object.Instantiate(itemTemplate) as GameObject;
			item.transform.parent = parent;
			item.transform.localPosition = Vector3.zero;
			item.transform.localRotation = Quaternion.identity;
			item.transform.localScale = itemTemplate.transform.localScale;
			item.name = string.Format("{0:D4}", items.Count);
			items.Add(item);
		}
		while (items.Count > count)
		{
			GameObject last = items[items.Count - 1];
			items.RemoveAt(items.Count - 1);
			last.SetActive(false);
			NGUITools.Destroy(last);
		}

		for (int i = 0; i < count; ++i)
		{
			items[i].SetActive(true);
			doc.OnShowObject(i, items[i]);
		}

		if (grid != null)
		{
			grid.Reposition();
		}
	}
}
