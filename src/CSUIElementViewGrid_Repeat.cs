/*
 * Lays out a grid whose pages carry a data index and are recycled when data is deleted. InitChild
 * and Reposition pass the data count, a slot count and the step along the scroll axis (width for
 * HORIZON, height otherwise) to SetElementInfo, then walk the same grid cursor as the
 * non-repeating grid. Only InitChild places children and forms pages. DeleteElement closes the gap
 * left by a deleted index by moving later pages back one slot and reusing the deleted page at the
 * end. It reports moves through slotChangeFunc and slotDeleteFunc, then calls UpdateViews.
 */
using UnityEngine;

public class CSUIElementViewGrid_Repeat : CSUIElementView_Repeat
{
    public int   column;
    public float width;
    public float height;

    public int   countPerPage;

    public void RemoveItem(GameObject obj)
    {
        foreach (var page in pages)
        {
            foreach (var child in page.childs)
            {
                // The loop breaks right after Remove because the list has just changed and
                // continuing the foreach would throw; only the first match in each page is
                // removed.
                if (obj != child) continue;
                page.childs.Remove(obj);
                break;
            }
        }
    }

    public void InitChild(int _dataCount, int _maxCount)
    {
        // Reactivating first keeps children hidden by culling from failing the activeSelf check
        // below.
        foreach (var page in pages)
        {
            foreach (var child in page.childs)
            {
                child.SetActive(true);
            }
        }

        Initialize();

        var count = 0;
        int childCount = widgetForScroll.transform.childCount;
        var min = 0.0f;

        if (gridType == GRID_TYPE.HORIZON)
        {
            min = width;
        }
        else
        {
            min = height;
        }

        SetElementInfo(_dataCount, _maxCount, min);

        
        for (int i = 0; i < childCount; ++i)
        {
            var childTransform = widgetForScroll.transform.GetChild(i);

            // Inactive children are logged by name and left out of both layout and paging.
            if (!childTransform.gameObject.activeSelf)
            {
                Debug.Log("DisAbleActive -" + childTransform.gameObject.name);
                continue;
            }

            if (count == 0)
                BeginPage();

            AddChild(childTransform.gameObject);
            count++;

            if ((count % column) == 0)
            {
                switch (gridType)
                {
                    case GRID_TYPE.HORIZON:
                        AddHeight((column - 1) * -height);
                        AddWidth(width);
                        break;
                    case GRID_TYPE.VERTICAL:
                        AddWidth((column - 1) * -width);
                        AddHeight(height);
                        break;
                }
            }
            else
            {
                switch (gridType)
                {
                    case GRID_TYPE.HORIZON:
                        AddHeight(height);
                        break;
                    case GRID_TYPE.VERTICAL:
                        AddWidth(width);
                        break;
                }
            }

            if (count == countPerPage)
            {
                EndPage();
                count = 0;
            }
        }

        if (currentPageInfo != null)
            EndPage();

        ApplyBounds();
    }

    public void Reposition(int _dataCount)
    {
        Initialize();

        var count = 0;
        int childCount = widgetForScroll.transform.childCount;
        var min = 0.0f;

        if (gridType == GRID_TYPE.HORIZON)
        {
            min = width;
        }
        else
        {
            min = height;
        }

        SetElementInfo(_dataCount, childCount, min);


        // Only the cursor advances here: no child is moved and no page is begun or ended. The
        // cursor ends at the extent of childCount slots; in HORIZON with column 2 and width 100,
        // four slots leave the width cursor at 200.
        for (int i = 0; i < childCount; ++i)
        {
            count++;

            if ((count % column) == 0)
            {
                switch (gridType)
                {
                    case GRID_TYPE.HORIZON:
                        AddHeight((column - 1) * -height);
                        AddWidth(width);
                        break;
                    case GRID_TYPE.VERTICAL:
                        AddWidth((column - 1) * -width);
                        AddHeight(height);
                        break;
                }
            }
            else
            {
                switch (gridType)
                {
                    case GRID_TYPE.HORIZON:
                        AddHeight(height);
                        break;
                    case GRID_TYPE.VERTICAL:
                        AddWidth(width);
                        break;
                }
            }

            // The count reset follows InitChild's page cadence, though no page is ended here.
            if (count == countPerPage)
            {
                count = 0;
            }
        }
        
        ApplyBounds();
    }

    public void DeleteElement(int _deleteIndex, bool execFunc)
    {

        // The scan finds the highest index among pages whose status is not NONE, capped at
        // maxCount - 1, and the page holding _deleteIndex. If no page holds it, deleteIndex and
        // pageIndex both stay 0. Live pages with indices 0 to 7 and maxCount 20 give maxIndex 7.
        var pageIndex = 0;
        var lastIndex = -1;
        var deleteIndex = 0;
        var maxIndex = 0;
        for(int i = 0; i < pages.Count; ++i)
        {
            if (pages[i].index > maxIndex && pages[i].status != CullPageInfo.STATUS.NONE)
            {
                maxIndex = pages[i].index;
                if (maxIndex >= maxCount) maxIndex = maxCount - 1;
            }
            if (pages[i].index == _deleteIndex)
            {
                deleteIndex = pages[i].index;
                pageIndex = i;
            }
        }
        
        deleteElement();

        var position = Vector3.zero;

        if (gridType == GRID_TYPE.HORIZON)
        {
            for (int i = 0; i < pages.Count; ++i)
            {
                // Each page strictly between the deleted index and maxIndex moves back one slot.
                // Its index, and its execIndex when set, drop by one; its bounds shift by the
                // element gaps; its first child moves by elementSize. When execFunc is set,
                // slotChangeFunc receives the old index (index + 1) and the new one. Deleting 3
                // with maxIndex 7 turns 4, 5 and 6 into 3, 4 and 5.
                if (pages[i].index > deleteIndex && pages[i].index < maxIndex)
                {
                    --pages[i].index;
                    if (pages[i].execIndex > -1) --pages[i].execIndex;
                    pages[i].MinX += elementMinGap;
                    pages[i].MaxX += elementMaxGap;
                    position = pages[i].childs[0].transform.localPosition;
                    position.x += elementSize;
                    pages[i].childs[0].transform.localPosition = position;
                    if (execFunc)
                    {
                        if (slotChangeFunc != null) slotChangeFunc(pages[i].index + 1, pages[i].index, deleteIndex, pages[i].childs[0].name);
                    }
                }
                else if (pages[i].index == maxIndex)
                {
                    // The page at maxIndex is only remembered here; it is handled after the loop.
                    lastIndex = i;
                }
            }

            if (lastIndex > -1)
            {
                if (execFunc)
                {
                    if (slotDeleteFunc != null) slotDeleteFunc(pages[lastIndex].index);
                }
                
                // When the deleted page is not the last one, it takes over the last page's index,
                // execIndex, bounds and position. Its status becomes NONE once elementCount
                // reaches maxCount and INIT otherwise. The last page then moves back one slot like
                // the rest, so in the example the reused page holds 7 and the old page 7 holds 6.
                if (pageIndex != lastIndex)
                {
                    pages[pageIndex].index = pages[lastIndex].index;
                    pages[pageIndex].execIndex = pages[lastIndex].execIndex;
                    pages[pageIndex].MinX = pages[lastIndex].MinX;
                    pages[pageIndex].MaxX = pages[lastIndex].MaxX;
                    if (elementCount >= maxCount)
                    {
                        pages[pageIndex].status = CullPageInfo.STATUS.NONE;
                    } else 
                    {
                        pages[pageIndex].status = CullPageInfo.STATUS.INIT;
                    }
                    pages[pageIndex].childs[0].transform.localPosition = pages[lastIndex].childs[0].transform.localPosition;
                    SetElement(pageIndex, false);

                    --pages[lastIndex].index;
                    if (pages[lastIndex].execIndex > -1) --pages[lastIndex].execIndex;
                    pages[lastIndex].MinX += elementMinGap;
                    pages[lastIndex].MaxX += elementMaxGap;
                    position = pages[lastIndex].childs[0].transform.localPosition;
                    position.x += elementSize;
                    pages[lastIndex].childs[0].transform.localPosition = position;

                    // Both moves are reported. A reused page left at NONE gets index -1 only
                    // inside this block, so only when execFunc and slotChangeFunc are both set.
                    if (execFunc && slotChangeFunc != null)
                    {
                        slotChangeFunc(pages[lastIndex].index + 1, pages[lastIndex].index, deleteIndex, pages[lastIndex].childs[0].name);
                        slotChangeFunc(deleteIndex, pages[pageIndex].index, deleteIndex, pages[pageIndex].childs[0].name);
                        if (pages[pageIndex].status == CullPageInfo.STATUS.NONE)
                        {
                            pages[pageIndex].index = -1;
                        }
                    }
                }
                else
                {
                    // When the deleted page is itself the last one it stays put: it becomes NONE
                    // with index -1 once elementCount reaches maxCount, otherwise INIT with its
                    // index kept.
                    if (elementCount >= maxCount)
                    {
                        pages[pageIndex].status = CullPageInfo.STATUS.NONE;
                        pages[pageIndex].index = -1;
                        SetElement(pageIndex, false);

                    }
                    else
                    {
                        pages[pageIndex].status = CullPageInfo.STATUS.INIT;
                        SetElement(pageIndex, false);
                    }
                }
            }


            // The cast applies to elementSize alone, so 100.6 with maxCount 10 gives width 1000.
            widgetForScroll.width = (int)elementSize * maxCount;
        }
        else
        {
            for (int i = 0; i < pages.Count; ++i)
            {
                if (pages[i].index > deleteIndex && pages[i].index < maxIndex)
                {
                    // The vertical branch mirrors the horizontal one on y. The difference is that
                    // SetInitPage runs on each shifting page, and on the last page, before its
                    // index drops, so eventFunc sees the index from before the shift.
                    SetInitPage(i);

                    --pages[i].index;
                    if (pages[i].execIndex > -1) --pages[i].execIndex;
                    pages[i].MinY += elementMinGap;
                    pages[i].MaxY += elementMaxGap;
                    position = pages[i].childs[0].transform.localPosition;
                    position.y += elementSize;
                    pages[i].childs[0].transform.localPosition = position;
                    if (execFunc)
                    {
                        if (slotChangeFunc != null) slotChangeFunc(pages[i].index + 1, pages[i].index, deleteIndex, pages[i].childs[0].name);
                    }
                }
                else if (pages[i].index == maxIndex)
                {
                    lastIndex = i;
                }
            }

            if (lastIndex > -1)
            {
                if (execFunc)
                {
                    if (slotDeleteFunc != null) slotDeleteFunc(pages[lastIndex].index);
                }

                if (pageIndex != lastIndex)
                {
                    pages[pageIndex].index = pages[lastIndex].index;
                    pages[pageIndex].execIndex = pages[lastIndex].execIndex;
                    pages[pageIndex].MinY = pages[lastIndex].MinY;
                    pages[pageIndex].MaxY = pages[lastIndex].MaxY;
                    if(elementCount >= maxCount)
                    {
                        pages[pageIndex].status = CullPageInfo.STATUS.NONE;
                    }
                    else
                    {
                        pages[pageIndex].status = CullPageInfo.STATUS.INIT;
                    }
                    pages[pageIndex].childs[0].transform.localPosition = pages[lastIndex].childs[0].transform.localPosition;
                    SetElement(pageIndex, false);

                    SetInitPage(lastIndex);

                    --pages[lastIndex].index;
                    if (pages[lastIndex].execIndex > -1) --pages[lastIndex].execIndex;
                    pages[lastIndex].MinY += elementMinGap;
                    pages[lastIndex].MaxY += elementMaxGap;
                    position = pages[lastIndex].childs[0].transform.localPosition;
                    position.y += elementSize;
                    pages[lastIndex].childs[0].transform.localPosition = position;

                    if (execFunc && slotChangeFunc != null)
                    {
                        slotChangeFunc(pages[lastIndex].index + 1, pages[lastIndex].index, deleteIndex, pages[lastIndex].childs[0].name);
                        slotChangeFunc(deleteIndex, pages[pageIndex].index, deleteIndex, pages[pageIndex].childs[0].name);
                        if (pages[pageIndex].status == CullPageInfo.STATUS.NONE)
                        {
                            pages[pageIndex].index = -1;
                        }
                    }
                    
                }
                else
                {
                    if (elementCount >= maxCount)
                    {
                        pages[pageIndex].status = CullPageInfo.STATUS.NONE;
                        pages[pageIndex].index = -1;
                        SetElement(pageIndex, false);

                    }
                    else
                    {
                        pages[pageIndex].status = CullPageInfo.STATUS.INIT;
                        SetElement(pageIndex, false);
                    }
                }
            }


            widgetForScroll.height = (int)elementSize * maxCount;
        }

        UpdateViews();
    }
    
    /// <summary>
    /// Acts only on an INIT page whose execIndex is set (above -1) and differs from its index, and
    /// only when eventFunc exists. eventFunc receives the children, index and execIndex. A true
    /// result syncs execIndex to index and shows the page through SetElement(true); false hides it.
    /// </summary>
    void SetInitPage(int _index)
    {
        if (pages[_index].execIndex > -1 && pages[_index].execIndex != pages[_index].index && pages[_index].status == CullPageInfo.STATUS.INIT && eventFunc != null)
        {
            if (eventFunc(pages[_index].childs, pages[_index].index, pages[_index].execIndex))
            {
                pages[_index].execIndex = pages[_index].index;
                SetElement(_index, true);
                pages[_index].status = CullPageInfo.STATUS.VISIBLE;
            }
            else
            {
                SetElement(_index, false);
                pages[_index].status = CullPageInfo.STATUS.HIDE;
            }
        }
    }
}
