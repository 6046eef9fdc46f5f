/*
 * Rebuilds the grid from widgetForScroll's active children in hierarchy order. It places column
 * items per line, groups countPerPage items per culling page, then calls ApplyBounds. column must
 * be nonzero because of the modulo.
 */
using UnityEngine;

public class CSUIElementViewGrid : CSUIElementView
{
    public enum GRID_TYPE { HORIZON, VERTICAL };
    public GRID_TYPE gridType;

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
                if (obj != child) continue;
                page.childs.Remove(obj);
                break;
            }
        }
    }

    public void Reposition()
    {
        // Every tracked child is reactivated first, because culling may have hidden some and the
        // activeSelf check below would otherwise drop them.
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
        for (int i = 0; i < childCount; ++i)
        {
            var childTransform = widgetForScroll.transform.GetChild(i);
            if (!childTransform.gameObject.activeSelf)
                continue;

            if (count == 0)
                BeginPage();

            AddChild(childTransform.gameObject);
            count++;

            // In HORIZON the cursor walks down a column and, after column items, climbs back and
            // steps right. With column 3, height 50 and width 100, items land at y 0, -50 and
            // -100, and the fourth at x 100, y 0. VERTICAL fills rows rightward the same way.
            if (( count % column ) == 0) {
                switch (gridType)
                {
                    case GRID_TYPE.HORIZON:
                        AddHeight(( column - 1 ) * -height);
                        AddWidth(width);
                        break;
                    case GRID_TYPE.VERTICAL:
                        AddWidth(( column - 1 ) * -width);
                        AddHeight(height);
                        break;
                }
            } else {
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

            if (count == countPerPage) {
                EndPage();
                count = 0;
            }
        }

        if (currentPageInfo != null)
            EndPage();

        ApplyBounds();
    }
}
