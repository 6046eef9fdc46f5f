/*
 * Lays out child objects with a cursor and culls them page by page against a scroll view's visible
 * area. A caller resets with Initialize, then for each page calls BeginPage, AddChild with
 * AddWidth/AddHeight between items, and EndPage; AddChild throws outside a page. ApplyBounds then
 * records each page's extent relative to scrollView and resizes widgetForScroll. UpdateViews runs
 * every frame from Update, projects those extents to screen space, and switches each page's
 * children on or off together.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CSUIElementView : MonoBehaviour
{
    /// <summary>
    /// Holds the children that are shown or hidden together. Status starts at NONE, so the first
    /// UpdateViews pass always sets their active state. The Min/Max fields are bounds in
    /// scrollView's local space, filled by ApplyBounds.
    /// </summary>
    protected class CullPageInfo
    {   
        public enum STATUS { NONE, VISIBLE, HIDE }

        public List<GameObject> childs = new List <GameObject>(20);
        public STATUS status = STATUS.NONE;
        public float MinY;
        public float MaxY;
        public float MinX;
        public float MaxX;
    };

    protected List<CullPageInfo> pages = new List <CullPageInfo>(100);
    /// <summary>
    /// Layout cursor. x grows to the right through AddWidth, and y grows downward because AddHeight
    /// subtracts: two AddHeight(50) calls put the next child at y = -offsetY - 100.
    /// </summary>
    protected float currentWidth;
    protected float currentHeight;
    protected CullPageInfo currentPageInfo;

    public float offsetX;
    public float offsetY;
    public UIScrollView scrollView;
    public UIWidget widgetForScroll;
    
    public void Initialize()
    {
        Clear();
    }

    public void BeginPage()
    {
        currentPageInfo = new CullPageInfo();
    }
    
    public void EndPage()
    {
        pages.Add(currentPageInfo);
        currentPageInfo = null;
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
    /// Places the non-null objects side by side, each one width further right, then rewinds the
    /// cursor to the row start. Three objects with width 100 land at offsetX + 0, 100 and 200, and
    /// currentWidth returns to where it began; the caller still moves down with AddHeight.
    /// </summary>
    public void AddChild(GameObject[] game_objects, float width)
    {
        if(currentPageInfo == null)
        {
            throw new System.Exception("[CSUIElementView] currentPageInfo is null");
        }
        int size = 0;
        foreach (var go in game_objects)
        {
            if(go == null) continue;
            AddChild(go);
            
            AddWidth(width);
            ++size;
        }

        AddWidth(-size * width);
    }

    public void AddChild(GameObject go)
    {
        if(currentPageInfo == null)
        {
            throw new System.Exception("[CSUIElementView] currentPageInfo is null");
        }

        var pos      = go.transform.localPosition;
        pos.y        = -offsetY + currentHeight;
        pos.x        = offsetX + currentWidth;
        go.transform.localPosition = pos;
        go.SetActive(true);

        currentPageInfo.childs.Add(go);
    }

    void UpdateViews()
    {
        var mainCamera = NGUITools.FindInParents<Camera>(gameObject);
        if(mainCamera == null) mainCamera = UtilFunctions.GetUIRoot().GetComponentInChildren<Camera>();
        float worldTopY = Screen.height;
        float worldBottomY = 0;
        float worldLeftX = 0;
        float worldRightX = Screen.width;

        var corners      = scrollView.panel.worldCorners;
        Vector3 tr       = mainCamera.WorldToScreenPoint(corners[0]);
        Vector3 tl       = mainCamera.WorldToScreenPoint(corners[1]);
        Vector3 br       = mainCamera.WorldToScreenPoint(corners[3]);

        // Screen y of corners[1] becomes the top edge, corners[0] supplies the bottom and left
        // edges, and corners[3] the right edge, replacing the full-screen defaults above.
        worldTopY       = tl.y;
        worldBottomY    = tr.y;
        worldLeftX      = tr.x;
        worldRightX     = br.x;

        if(pages != null)
        {
            foreach (var page in pages)
            {
                var worldMin     = new Vector3(page.MinX, page.MinY);
                var worldMax     = new Vector3(page.MaxX, page.MaxY);
                worldMin         = scrollView.transform.TransformPoint(worldMin);
                worldMax         = scrollView.transform.TransformPoint(worldMax);

                var posMin       = mainCamera.WorldToScreenPoint(worldMin);
                var posMax       = mainCamera.WorldToScreenPoint(worldMax);

                // A page is outside when it lies wholly above, below, right of or left of the
                // panel on screen.
                if (posMin.y >  worldTopY || posMax.y < worldBottomY || posMin.x > worldRightX || posMax.x < worldLeftX)
                {
                    // The first page keeps its current state instead of being hidden when it lies
                    // past the right or bottom edge, and the last page likewise when it lies past
                    // the left or top edge.
                    if (pages.First() == page) {
                        if (worldRightX <= posMin.x)    continue;
                        if (worldBottomY >= posMin.y)   continue;
                    }

                    if (pages.Last() == page) {
                        if (worldLeftX >= posMax.x)     continue;
                        if (worldTopY <= posMax.y)      continue;
                    }

                    // Children are toggled only when the status changes, so a page already in the
                    // right state costs no SetActive calls.
                    if (page.status != CullPageInfo.STATUS.HIDE)
                    {
                        foreach (var child in page.childs)
                        {
                            if (child != null) {
                                child.SetActive(false);
                            }
                        }

                        page.status    = CullPageInfo.STATUS.HIDE;
                    }
                }
                else
                {
                    if(page.status != CullPageInfo.STATUS.VISIBLE)
                    {
                        foreach (var child in page.childs)
                        {
                            if (child != null) {
                                child.SetActive(true);
                            }
                        }

                        page.status = CullPageInfo.STATUS.VISIBLE;
                    }
                }
            }
        }
    }

    void Update()
    {
        UpdateViews();
    }

    public void ApplyBounds()
    {
        // Update min, max values for each page
        foreach (var page in pages)
        {
            // The limits start at the extreme float values and widen to the union of each child's
            // widget bounds relative to scrollView; a page with no children keeps min above max.
            float min_y = float.MaxValue;
            float max_y = Single.MinValue;
            float min_x = float.MaxValue;
            float max_x = Single.MinValue;

            foreach (var child in page.childs)
            {
                var bounds      = NGUIMath.CalculateRelativeWidgetBounds(scrollView.transform, child.transform);

                var min         = bounds.min;
                var max         = bounds.max;
                
                min_y = Mathf.Min(min.y, min_y);
                max_y = Mathf.Max(max.y, max_y);
                min_x = Mathf.Min(min.x, min_x);
                max_x = Mathf.Max(max.x, max_x);

            }
            
            page.MinX       = min_x;
            page.MaxX       = max_x;
            page.MinY       = min_y;
            page.MaxY       = max_y;
        }

        if(widgetForScroll != null) {
            // Shrinking the widget to 2x2 before measuring keeps its old size from widening the
            // bounds, so it ends up sized to its contents, truncated to whole units.
            widgetForScroll.width = 2;
            widgetForScroll.height = 2;

            var bounds = NGUIMath.CalculateRelativeWidgetBounds(widgetForScroll.transform);
            widgetForScroll.width = (int)bounds.size.x;
            widgetForScroll.height = (int)bounds.size.y;
        }
    }

    public float GetCurrentHeight()
    {
        return currentHeight;
    }

    public float GetCurrentWidth()
    {
        return currentWidth;
    }

    /// <summary>
    /// Resets only the pages and the cursor; children are neither deactivated nor destroyed, and a
    /// page opened by BeginPage stays open.
    /// </summary>
    public void Clear()
    {
        pages.Clear();
        currentHeight = 0f;
        currentWidth = 0f;
    }

    void OnSizeChange()
    {
        ApplyBounds();
    }
};
