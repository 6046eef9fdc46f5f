/*
 * Recycles a small pool of item pages inside an NGUI scroll view so that a list of maxCount
 * entries can be shown with only elementCount pages. Callers open a page with BeginPage, place
 * objects with AddChild and AddWidth or AddHeight, close it with EndPage, and then call
 * ApplyBounds to record each page's bounds and index. On each clip move of the panel, UpdateViews
 * first lets SetSplit jump pages that drifted too far from the view center to the far side, giving
 * them a new index. It then shows, hides or refills the pages whose bounds meet the clip rect,
 * refilling through eventFunc.
 */
using UnityEngine;
using System.Collections.Generic;

public class CSUIElementView_Repeat : MonoBehaviour
{
    public delegate void SetSlotChange(int beforeIndex, int changeIndex, int swapIndex, string _name);
    /// <summary>
    /// Returning true marks the page VISIBLE and records index as its execIndex; returning false
    /// hides it and marks it HIDE.
    /// </summary>
    public delegate bool SetDataSlot(List<GameObject> childs, int index, int beforeIndex);
    public delegate void SetSlotDelete(int index);

    public SetSlotChange slotChangeFunc = null;
    public SetSlotDelete slotDeleteFunc = null;
    public SetDataSlot eventFunc;
    public UIScrollView scrollView;
    public UIWidget widgetForScroll;
    public enum GRID_TYPE { HORIZON, VERTICAL }

    public GRID_TYPE gridType = GRID_TYPE.HORIZON;

    protected int maxCount;
    /// <summary>
    /// Lowest rounded position quotient SetSplit accepts; SetElementInfo and deleteElement keep it
    /// at 1 - maxCount, so negated indices run from 0 to maxCount - 1.
    /// </summary>
    int lastIndex;
    /// <summary>
    /// Number of pooled pages; together with elementSize it sets the span across which SetSplit
    /// wraps pages.
    /// </summary>
    protected int elementCount;
    protected float elementSize;
    protected float currentWidth;
    protected float currentHeight;
    public float offsetX;
    public float offsetY;
    /// <summary>
    /// Change in a page's min and max edge per step of index along the grid axis, measured by
    /// ApplyBounds from the first two pages so SetSplit can shift bounds without remeasuring.
    /// </summary>
    protected int elementMinGap, elementMaxGap;



    protected List<CullPageInfo> pages = new List<CullPageInfo>(100);

    protected CullPageInfo currentPageInfo = null;
    // Use this for initialization
    public void Start()
    {

        if (scrollView != null)
        {
            UIPanel panel = scrollView.GetComponent<UIPanel>();

            // Assignment replaces any handler already set on onClipMove; without a scrollView
            // nothing calls UpdateViews on scroll.
            panel.onClipMove = OnMove;
        }
    }

    public void Initialize()
    {
        this.Clear();
    }

    /// <summary>
    /// Example: _max 10 gives lastIndex -9, so SetSplit accepts page indices 0 to 9.
    /// </summary>
    protected void SetElementInfo(int _max, int _elementCount, float _elementSize)
    {
        elementCount = _elementCount;
        elementSize = _elementSize;
        lastIndex = -(_max) + 1;
        maxCount = _max;
    }

    /// <summary>
    /// Shrinks the list by one while keeping lastIndex at 1 - maxCount, e.g. 10 and -9 become 9 and
    /// -8; once fewer entries than pooled pages remain, elementCount drops to match, which narrows
    /// the wrap span.
    /// </summary>
    protected void deleteElement()
    {
        lastIndex ++;
        maxCount--;
        if (maxCount < elementCount)
        {
            elementCount = maxCount;
        }
    }

    public void InitDelegate(SetDataSlot func,SetSlotChange changeFunc = null, SetSlotDelete deleteFunc = null)
    {
        eventFunc = func;
        slotChangeFunc = changeFunc;
        slotDeleteFunc = deleteFunc;
    }
    /// <summary>
    /// Must precede AddChild; the page joins pages only when EndPage runs.
    /// </summary>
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
        // Height grows downward: the cursor becomes more negative and AddChild places objects at
        // -offsetY + currentHeight.
        currentHeight -= height;

    }

    public void AddWidth(float width)
    {


        currentWidth += width;

    }

    /// <summary>
    /// Places each non-null object one width further along, then subtracts the same total so
    /// currentWidth ends where it began; e.g. three objects with width 50 land at +0, +50 and +100,
    /// and the cursor returns to +0. Null entries take no slot.
    /// </summary>
    public void AddChild(GameObject[] game_objects,float width)
    {
        if (currentPageInfo == null)
            throw new System.Exception("[CSUIElementView] currentPageInfo is null");
        int _index = 0;
        for (int i = 0; i < game_objects.Length; i++)
        {
            if (game_objects[i] == null)
                continue;
            AddChild(game_objects[i]);
            AddWidth(width);
            _index++;
        }
        AddWidth(-_index * width);
    }

    public void AddChild(GameObject go)
    {
        if (currentPageInfo == null)
            throw new System.Exception("[CSUIElementView] currentPageInfo is null");

        Vector3 pos = go.transform.localPosition;


        pos.y = -offsetY + currentHeight;
        pos.x = offsetX + currentWidth;
        go.transform.localPosition = pos;
        go.SetActive(true);

        currentPageInfo.childs.Add(go);

    }

    public void UpdateViews()
    {

        // Requires scrollView; panel corners are moved into this transform's space, the same space
        // ApplyBounds uses for page bounds.
        Vector3[] corners = scrollView.panel.worldCorners;
        for (int i = 0; i < 4; ++i)
        {
            Vector3 v = corners[i];
            v = transform.InverseTransformPoint(v);
            corners[i] = v;
        }
        // Corners 0 and 2 are opposite corners of the clip rect, so their midpoint is its center;
        // corner 0 gives the minimum x and y, corner 1 the top edge and corner 2 the right edge.
        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);

        float centerMinY = corners[0].y;
        float centerMaxY = corners[1].y;
        float centerMinX = corners[0].x;
        float centerMaxX = corners[2].x;
        if (pages != null)
        {
            // Runs before the sort and the visibility pass because it can change page indices and
            // bounds.
            SetSplit(center);

            // Orders pages by index, so list positions seen by SetElement and SetElementType from
            // here on follow index order.
            pages.Sort(delegate (CullPageInfo left, CullPageInfo right)
            {
                if (left.index > right.index)
                    return 1;
                else if (left.index < right.index)
                    return -1;
                else
                    return 0;
            });

            for (int i = 0; i < pages.Count;i++)
            {
                CullPageInfo page = pages[i];

                // Overlap test between stored page bounds and the clip rect; pages that only touch
                // an edge count as outside.
                if ((page.MaxY > centerMinY) && (page.MinY < centerMaxY) && (page.MaxX > centerMinX) && (page.MinX < centerMaxX))
                {
                    // A page moved by SetSplit is INIT: it is shown only if eventFunc accepts the
                    // new index, and it stays INIT while eventFunc is null.
                    if (page.status == CullPageInfo.STATUS.INIT)
                    {
                        if (eventFunc != null)
                        {
                            if (eventFunc(page.childs, page.index, page.execIndex))
                            {

                                page.execIndex = page.index;
                                SetElement(i, true);
                                page.status = CullPageInfo.STATUS.VISIBLE;
                            }
                            else
                            {
                                SetElement(i, false);
                                page.status = CullPageInfo.STATUS.HIDE;
                            }
                        }
                       
                    }
                    else if (page.status == CullPageInfo.STATUS.HIDE)
                    {
                        // A hidden page is shown again without calling eventFunc; pages whose
                        // index is at or past maxCount, e.g. after deleteElement, stay hidden.
                        if (page.index < maxCount)
                        {
                            SetElement(i, true);
                            page.status = CullPageInfo.STATUS.VISIBLE;
                        }
                    }
                }
                else
                {
                    // A page whose first object is pressed is left in its current state; every
                    // page needs at least one object here.
                    if (UICamera.IsPressed(page.childs[0]))
                    {
                        continue;
                    }
                    if (page.status == CullPageInfo.STATUS.VISIBLE)
                    {
                        SetElement(i, false);
                        page.status = CullPageInfo.STATUS.HIDE;
                    }
                    else if(page.status == CullPageInfo.STATUS.INIT)
                    {
                        // Off-screen INIT pages are deactivated but keep INIT, so eventFunc fills
                        // them when they next come into view.
                        SetElement(i, false);
                    }
                }
            }
        }
    }
    protected virtual void OnMove(UIPanel panel)  /// UIPanel 이동히벤트
    {
        // Hooked to the panel's onClipMove in Start.
        UpdateViews();
    }

    /// <summary>
    /// Must run after the pages are built and before UpdateViews: it numbers pages 0, 1, 2 in list
    /// order, sets execIndex to -1 so the first eventFunc call has no previous index, and stores
    /// the union of each page's child widget bounds rounded to whole units.
    /// </summary>
    public void ApplyBounds()
    {
        int index = 0;
        foreach (var page in pages)
        {
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            float minX = float.MaxValue;
            float maxX = float.MinValue;

            foreach (GameObject child in page.childs)
            {
                Bounds bs = NGUIMath.CalculateRelativeWidgetBounds(this.transform, child.transform);

                Vector3 min = bs.min;
                Vector3 max = bs.max;

                minY = Mathf.Min(min.y, minY);
                maxY = Mathf.Max(max.y, maxY);
                minX = Mathf.Min(min.x, minX);
                maxX = Mathf.Max(max.x, maxX);
            }

            page.MinX = Mathf.RoundToInt(minX);
            page.MaxX = Mathf.RoundToInt(maxX);
            page.MinY = Mathf.RoundToInt(minY);
            page.MaxY = Mathf.RoundToInt(maxY);
            page.index = index++;
            page.execIndex = -1;
        }

        // Example: if page 0 has MinX 0 and page 1 has MinX -100, elementMinGap is 100, so
        // SetSplit moving a page from index 1 to 4 shifts its MinX by (1 - 4) × 100, to -400. With
        // fewer than two pages the gaps are 0.
        if(pages.Count > 1)
        {
            if (gridType == GRID_TYPE.HORIZON)
            {
                elementMinGap = Mathf.RoundToInt(pages[0].MinX - pages[1].MinX);
                elementMaxGap = Mathf.RoundToInt(pages[0].MaxX - pages[1].MaxX);
            }
            else
            {
                elementMinGap = Mathf.RoundToInt(pages[0].MinY - pages[1].MinY);
                elementMaxGap = Mathf.RoundToInt(pages[0].MaxY - pages[1].MaxY);
            }
        }
        else
        {
            elementMinGap = 0;
            elementMaxGap = 0;
        }
        
        if (widgetForScroll != null)
        {
            // Set to 2 by 2 before measuring, so the cross-axis size taken from the bounds is not
            // inflated by the widget's previous size.
            widgetForScroll.width = 2;
            widgetForScroll.height = 2;
            Bounds bs = NGUIMath.CalculateRelativeWidgetBounds(widgetForScroll.transform);
           
            

            if (gridType == GRID_TYPE.HORIZON)
            {
                // The scroll length covers every entry, not only the pooled pages; the cast
                // truncates elementSize before multiplying, e.g. 99.6 and 10 give 990.
                widgetForScroll.width = (int)elementSize * maxCount;
                widgetForScroll.height = (int)( bs.size.y);
            }
            
            else
            {
                widgetForScroll.width = (int)(bs.size.x);
                widgetForScroll.height = (int)elementSize * maxCount;

            }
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
    public void Clear()
    {
        pages.Clear();
        currentHeight = 0.0f;
        currentWidth = 0.0f;

    }

    void OnSizeChange()
    {
        // Bounds must be recomputed first, since UpdateViews tests against them.
        ApplyBounds();
        UpdateViews();
    }

    /// <summary>
    /// _index is a list position, not page.index, and _nType is cast directly to STATUS (NONE 0,
    /// VISIBLE 1, HIDE 2, INIT 3, SETTING 4); pages start as NONE, which UpdateViews and SetSplit
    /// ignore.
    /// </summary>
    public void SetElementType(int _index, int _nType)
    {
        pages[_index].status = (CullPageInfo.STATUS)_nType;
    }

    public void SetElement(int _index, bool _bAble)
    {
        foreach (GameObject child in pages[_index].childs)
        {

            child.SetActive(_bAble);

        }
    }

    /// <summary>
    /// Wraps pages around the view center across a span of elementSize × elementCount; e.g. size
    /// 100 and count 6 give a half span of 300, so a page whose first object sits 350 left of
    /// center moves 600 right, to 250 past it.
    /// </summary>
    bool SetSplit(Vector3 center)
    {
        float centerMaxSize = elementSize * elementCount * 0.5f;
        float changeValue = centerMaxSize * 2.0f;
        bool bSuccess = true;
        for (int i = 0; i < pages.Count; i++)
        {
            CullPageInfo page = pages[i];
            if (page.status == CullPageInfo.STATUS.NONE)
                continue;

            if (gridType == GRID_TYPE.HORIZON)
            {
                Transform firstChild = page.childs[0].transform;
                float gap = firstChild.localPosition.x - center.x;
                Vector3 pos = firstChild.localPosition;
                bool bChangeXValue = false;
                if (gap < -centerMaxSize)
                {
                    pos.x += changeValue;
                    bChangeXValue = true;
                }
                else if (gap > centerMaxSize)
                {
                    pos.x -= changeValue;
                    bChangeXValue = true;
                }
                if (bChangeXValue)
                {
                    gap = pos.x - center.x;

                    // The new index is the position divided by elementSize, accepted only from
                    // lastIndex to 0 and then negated; e.g. x -300 with size 100 gives -3, so
                    // index 3. Out-of-range positions leave the page where it is and make the
                    // result false.
                    int index = Mathf.RoundToInt(pos.x / elementSize);
                    if ((index <= 0) && (index >= lastIndex))
                    {
                        index = -index;
                        if (page.index != index)
                        {
                            // Only the first object is moved, and the bounds shift by the measured
                            // gaps times the index change; status INIT makes UpdateViews refill
                            // the page.
                            firstChild.localPosition = pos;
                            int offset = page.index - index;
                            page.index = index;

                            page.MinX = page.MinX + offset * elementMinGap;
                            page.MaxX = page.MaxX + offset * elementMaxGap;
                            page.status = CullPageInfo.STATUS.INIT;
                        }
                    }
                    else
                    {
                        bSuccess = false;
                    }
                }
            }
            else
            {
                Transform firstChild = page.childs[0].transform;
                float gap = firstChild.localPosition.y - center.y;
                Vector3 pos = firstChild.localPosition;
                bool bChangeYValue = false;
                if (gap < -centerMaxSize)
                {
                    bChangeYValue = true;
                    pos.y += changeValue;
                }
                else if (gap > centerMaxSize)
                {
                    bChangeYValue = true;
                    pos.y -= changeValue;
                }
                if (bChangeYValue)
                {
                    gap = pos.y - center.y;

                    // Same rule applied to y; since height grows downward, y -300 with size 100
                    // maps to index 3.
                    int index = Mathf.RoundToInt(pos.y / elementSize);
                    if ((index <= 0) && (index >= lastIndex))
                    {
                        index = -index;

                        if (page.index != index)
                        {
                            firstChild.localPosition = pos;

                            int offset = page.index - index;

                            page.index = index;

                            page.MinY = page.MinY + offset * elementMinGap;
                            page.MaxY = page.MaxY + offset * elementMaxGap;

                            page.status = CullPageInfo.STATUS.INIT;
                        }
                    }
                    else
                    {
                        bSuccess = false;
                    }

                }
            }

        }

        return bSuccess;

    }


    /// <summary>
    /// One pooled page: its objects, its bounds in the view's local space, the entry index it
    /// stands for now, and execIndex, the index eventFunc last accepted.
    /// </summary>
    protected class CullPageInfo
    {
        public enum STATUS
        {
            NONE,
            VISIBLE,
            HIDE,
            INIT,
            SETTING
        }
        public STATUS status = STATUS.NONE;
        public float MinY = 0.0f;
        public float MaxY = 0.0f;
        public float MinX = 0.0f;
        public float MaxX = 0.0f;
        public int index;
        public int execIndex;
        public List<GameObject> childs = new List<GameObject>(20);
    }
}
