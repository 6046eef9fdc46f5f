/*
 * Lays objects out in a grid and groups every countPerPage of them into a page whose objects are
 * reparented under one of the splits widgets. Each frame, it switches those widgets on or off
 * depending on whether they overlap the scroll view's panel on screen. AddChild handles placement
 * and grouping through the shared cols counter and the width and height cursors. Clear resets that
 * state, and Reposition rebuilds the layout from the objects that remain.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CSUIElementView_Split : MonoBehaviour {


    protected float currentWidth;
	protected float currentHeight;
	public float offsetX;
	public float offsetY;

    [SerializeField]
    public UIScrollView scrollView;
    public UIWidget splitBase;
    public List<UIWidget> splits;

    protected List<CullPageInfo> pages = new List<CullPageInfo>(100);

	protected CullPageInfo currentPageInfo = null;

	protected int cols;

	public enum GRID_TYPE { HORIZON, VERTICAL }

	public int split_pool_count = 20;
	public GRID_TYPE gridType = GRID_TYPE.HORIZON;

	public int column;

	public float width;
	public float height;
	public int countPerPage;

	public void Initialize()
	{
		
		Clear();
	}

	public void AddHeight(float height)
	{
		currentHeight -= height;

	}

	public void AddWidth(float width)
	{
		

		currentWidth += width;

	}

	/// <summary>
	/// Needs countPerPage and column above zero and a non-empty splits list. A new page starts at
	/// each multiple of countPerPage, and once the page number passes the last split, every further
	/// page shares the last widget.
	/// </summary>
	public void AddChild(GameObject go)
	{
        if (cols % countPerPage == 0)
        {
            int parent = cols / countPerPage;
            UIWidget uiWidget = null;

            if (splits.Count <= parent)
                uiWidget = splits.Last();
            else
               uiWidget = splits[parent];
            
            currentPageInfo = new CullPageInfo();
            currentPageInfo.parent = uiWidget.gameObject;
            
            pages.Add(currentPageInfo);
        }

		Vector3 pos = go.transform.localPosition;


		pos.y = -offsetY + currentHeight;
		pos.x = offsetX + currentWidth;
		go.transform.localPosition = pos;
		go.SetActive(true);

		
		
	    currentPageInfo.childs.Add(go);

        go.transform.parent = currentPageInfo.parent.transform;
        
        if (gridType == GRID_TYPE.HORIZON)
			AddWidth(width);
		else
			AddHeight(height);

		cols++;

		// Every column objects the cursor wraps: horizontally it drops a row and resets x, so with
		// column 3, objects 0 to 2 share a row and object 3 starts the next one.
		if ((cols % column) == 0)
		{
			if (gridType == GRID_TYPE.HORIZON)
			{
				AddHeight(height);
				currentWidth = 0;
			}
			else
			{
				AddWidth(width);
				currentHeight = 0;
			}
		}
	}

	void UpdateViews_SplitMode()
	{
        // Falls back to a camera under the UI root and does nothing if none is found.
        var camera = NGUITools.FindInParents<Camera>(gameObject);
        if (camera == null)
        {
            camera = UtilFunctions.GetUIRoot().GetComponentInChildren<Camera>();
        }

        if (camera == null)
        {
            return;
        }

       float screenMaxY = Screen.height;
        float screenMinY = 0;
        float screenMinX = 0;
        float screenMaxX = Screen.width;

        // Panel and page widget corners 0, 1 and 3 are projected to screen to get bottom, left,
        // top and right edges; a widget is deactivated when its rect does not overlap the panel's.
        Vector3[] corners = scrollView.panel.worldCorners;
        Vector3 c0 = camera.WorldToScreenPoint(corners[0]);
        Vector3 c1 = camera.WorldToScreenPoint(corners[1]);
        Vector3 c2 = camera.WorldToScreenPoint(corners[3]);
        screenMaxY = c1.y;
        screenMinY = c0.y;
        screenMinX = c0.x;
        screenMaxX = c2.x;
        

        // The last page is left out of the test and its widget is always activated afterward.
        for (int i = 0; i < pages.Count -1;i++)
        {
            if (pages[i].parent == null)
                continue;

            UIWidget widget = pages[i].parent.GetComponent<UIWidget>();

            Vector3[] corners2 = widget.worldCorners;

            Vector3 _c0 = camera.WorldToScreenPoint(corners2[0]);
            Vector3 _c1 = camera.WorldToScreenPoint(corners2[1]);
            Vector3 _c2 = camera.WorldToScreenPoint(corners2[3]);

            float pageMaxY = _c1.y;
            float pageMinY = _c0.y;
            float pageMinX = _c0.x;
            float pageMaxX = _c2.x;
            if (pageMaxY < screenMinY || pageMinY > screenMaxY || pageMinX > screenMaxX || pageMaxX < screenMinX)
                widget.gameObject.SetActive(false);
            else
                widget.gameObject.SetActive(true);

        }
        if(pages.Count > 0)
        pages.Last().parent.SetActive(true);
    }


    void Update()
	{
		UpdateViews_SplitMode();
	}

	public void Clear()
	{
		pages.Clear();
		currentHeight = 0.0f;
		currentWidth = 0.0f;
		cols = 0;
	}

    /// <summary>
    /// Removes only the first match from its page list; the object is neither destroyed nor
    /// reparented, and page grouping stays as it is until Reposition.
    /// </summary>
    public void RemoveItem(GameObject go)
    {
        for(int i =0; i < pages.Count; i++)
        {
            CullPageInfo page = pages[i];
            for (int k = 0; k < page.childs.Count; k++)
            {
                GameObject target = page.childs[k];

                if (target == go)
                {
                    page.childs.Remove(target);
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Collects the non-null objects in page order, moves them back under this object, then clears
    /// and re-adds them, so pages, parents and positions are all rebuilt.
    /// </summary>
    public void Reposition()
    {
        List<GameObject> tempList = new List<GameObject>();
        for (int i = 0; i < pages.Count; i++)
        {
            CullPageInfo page = pages[i];
            for (int k = 0; k < page.childs.Count; k++)
            {
                GameObject target = page.childs[k];

                if (target != null)
                {
                    target.transform.parent = this.gameObject.transform;
                    tempList.Add(target);
                }
            }
        }
        Clear();

        for (int i =0; i < tempList.Count; i++)
        {
            AddChild(tempList[i]);
        }
    }


    protected class CullPageInfo
    {

        public GameObject parent;
        public List<GameObject> childs = new List<GameObject>(20);
    }
}
