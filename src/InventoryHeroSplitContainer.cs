/*
 * Splits a hero list into fixed-size pages of grid objects and keeps per-hero selection flags for
 * them. Initialize filters and sorts the heroes through ApplySort, clones one page per chunk of
 * MaxCountPerPage heroes and resets the selection table. Each frame, Update checks which pages lie
 * near the visible screen band, refreshes only those grids and redraws their selection markers
 * from heroStatusDict. SetSelectHeroStatus changes those flags, and UpdateViews shows the change
 * on the next frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class InventoryHeroSplitContainer : MonoBehaviour
{
    /// <summary>
    /// The first five filters keep heroes by proto.Job and the last five by proto.Prop; ALL keeps
    /// every hero.
    /// </summary>
    public enum FilterType
    {
        ALL = 0,
        TANKER,
        MELEE,
        RANGED,
        SUPPORT,
        HEALER,
        FIRE,
        WATER,
        FOREST,
        LIGHT,
        DARK
    }

    public enum SortType
    {
        DATE = 0,
        STAR,
        LEVEL,
        NAME,
        ATK,
        HP,
    }

    /// <summary>
    /// Serializable so the cellSizes array can be edited in the Inspector; each entry is one grid
    /// layout chosen through SELECTED_GRID.
    /// </summary>
    [System.Serializable]
    public struct CellWidthHeight
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// Two flags per hero id: selected drives marker 0 and fusionSelected drives marker 1 in
    /// UpdateViews.
    /// </summary>
    protected struct InformationStatus
    {
        public bool selected;
        public bool fusionSelected;
    }

    public UIScrollView scrollView;
    public UIGrid PageGrid;
    public GameObject PageObject;
    public int MaxCountPerPage = 10;
    protected int selected_grid = 0;
    public List<CharacterInformation> heroInfos = new List<CharacterInformation>();
    protected List<GameObject> heroPages = new List<GameObject>();
    /// <summary>
    /// Maps each cloned page to the HeroGridScript found under it, so UpdateViews can reach the
    /// grid without searching again.
    /// </summary>
    protected Dictionary<GameObject, HeroGridScript> heroGridScripts = new Dictionary<GameObject, HeroGridScript>();

    public FilterType filterType = FilterType.ALL;
    public SortType sortType = SortType.DATE;
    public bool bSortAsc = true;

    public CellWidthHeight[] cellSizes;

    /// <summary>
    /// Filled only by ClearSelectedInfo, so it has entries only for heroes that passed the current
    /// filter.
    /// </summary>
    protected Dictionary<long, InformationStatus> heroStatusDict = new Dictionary<long, InformationStatus>();

    #region PROPERTY

    public int SELECTED_GRID
    {
        get
        {
            return selected_grid;
        }

        set
        {
            if (cellSizes == null || cellSizes.Length == 0)
            {
                selected_grid = 0;
                return;
            }

            // Clamped at the top only: with 3 cell sizes, a value of 5 becomes 2.
            selected_grid = Mathf.Min(cellSizes.Length - 1, value);
        }
    }
    #endregion


    public void Initialize(CharacterInformation[] heroes)
    {
        heroInfos.Clear();
        heroInfos.AddRange(heroes);
        // Filtering and sorting happen before paging, so pages and selection entries cover only
        // the heroes the current filterType keeps.
        CharacterInformation[] newHeroes = ApplySort(heroInfos.ToArray());
        heroInfos.Clear();
        heroInfos.AddRange(newHeroes);
        int pages = heroInfos.Count / MaxCountPerPage;
        // Rounds the page count up: 23 heroes at 10 per page gives 2 full pages plus 1, so 3.
        if (heroInfos.Count % MaxCountPerPage > 0) pages++;

        foreach (var item in heroPages)
        {

            // Unity's Destroy takes effect at the end of the frame, so the old page is also
            // deactivated and renamed right away.
            Destroy(item);
            item.SetActive(false);
            item.name = "Deleted";
        }

        heroPages.Clear();
        heroGridScripts.Clear();

        //Create Pages
        PageObject.SetActive(true);
        for (int i = 0; i < pages; i++)
        {
            GameObject clone = UtilFunctions.MakeClone(PageObject, false);
            clone.name = "Split" + i;
            heroPages.Add(clone);

            HeroGridScript heroGridSc = clone.GetComponentInChildren<HeroGridScript>();

            int curPageRemainCount = MaxCountPerPage;
            if (heroInfos.Count < ((i * MaxCountPerPage) + MaxCountPerPage))
            {
                // Only the last page can be short: with 23 heroes, page 2 gets 23 - 20 = 3 heroes.
                curPageRemainCount = heroInfos.Count - (i * MaxCountPerPage);
            }

            heroGridScripts.Add(clone, heroGridSc);

            List<CharacterInformation> curPageHeros = heroInfos.GetRange(i * MaxCountPerPage, curPageRemainCount);
            heroGridSc.Initialize(curPageHeros.ToArray());
        }
        PageObject.SetActive(false);

        // With no cell sizes configured, the grid keeps its own cell width and height.
        if (cellSizes != null && cellSizes.Length > 0)
        {
            PageGrid.cellWidth = cellSizes[SELECTED_GRID].width;
            PageGrid.cellHeight = cellSizes[SELECTED_GRID].height;
        }

        PageGrid.Reposition();
        PageGrid.repositionNow = true;

        scrollView.ResetPosition();
        // Every earlier selection is dropped, because the hero list may have changed.
        ClearSelectedInfo();
    }


    // Update is called once per frame
    void Update()
    {
        UpdateViews();
    }

    private void UpdateViews()
    {
        var cam = NGUITools.FindInParents<Camera>(gameObject);
        if (cam == null) return;


        float min = 0;
        // The visible band runs from the screen bottom to half a screen above the top, so with a
        // height of 1080 the limit is 1620 and pages just above the view are prepared early.
        float max = Screen.height + (Screen.height * 0.5f);
        foreach (var scroll in heroPages)
        {
            UIWidget w = scroll.GetComponent<UIWidget>();
            Bounds b = w.CalculateBounds();
            // The bounds keep their computed size but are re-centred on the page's screen
            // position, so the test below compares screen-space y values.
            b.center = cam.WorldToScreenPoint(scroll.transform.position);

            float minY = b.min.y;
            float maxY = b.max.y;

            if (maxY <= min || minY >= max)
            {
                // Off-band pages only hide their grid; the page object stays, so the scroll layout
                // does not change.
                heroGridScripts[scroll].gameObject.SetActive(false);
            }
            else
            {
                heroGridScripts[scroll].SELECTED_GRID = selected_grid;
                heroGridScripts[scroll].UpdateGrid();
                heroGridScripts[scroll].gameObject.SetActive(true);
                
                HeroSlot[] heroSlots = heroGridScripts[scroll].GetComponentsInChildren<HeroSlot>();
                
                foreach (var slot in heroSlots)
                {
                    bool bSelected = IsSelectedHero(slot.UID, false);
                    bool bSelectedMtl = IsSelectedHero(slot.UID, true);
                    
                    // A hero marked both ways shows only marker 0, since the plain selection is
                    // checked first.
                    if (bSelected)
                        slot.ShowSelectMarker(0, true);
                    else if (bSelectedMtl)
                        slot.ShowSelectMarker(1, true);
                    else
                    {
                        slot.ShowSelectMarker(0, false);
                        slot.ShowSelectMarker(1, false);
                    }
                }
            }
        }
    }

    public void ClearSelectedInfo()
    {
        heroStatusDict.Clear();

        foreach (var item in heroInfos)
        {
            // Dictionary.Add throws on a repeated key, so each hero id in heroInfos must be
            // unique.
            heroStatusDict.Add(item.id, new InformationStatus());
        }
    }

    public bool IsSelectedHero(long heroUID, bool bFusionSelected, bool bFriend = false, bool bScenario = false)
    {
        if (heroStatusDict.ContainsKey(heroUID))
        {
            if (bFusionSelected) return heroStatusDict[heroUID].fusionSelected;
            else return heroStatusDict[heroUID].selected;
        }
        // Ids that are not on the current pages always count as unselected.
        return false;
    }

    public void SetSelectHeroStatus(long heroUID, bool bSelect, bool bFusion)
    {
        if (heroStatusDict.ContainsKey(heroUID))
        {
            // InformationStatus is a struct, so this is a copy; it has to be written back to the
            // dictionary for the change to stick.
            InformationStatus status = heroStatusDict[heroUID];
            if (bFusion)
            {
                status.fusionSelected = bSelect;
            }
            else
            {
                status.selected = bSelect;
            }

            heroStatusDict[heroUID] = status;
        }
    }

    public void SetGridNo(int no)
    {
        // Goes through the clamping setter; the new cell size is applied to PageGrid only on the
        // next Initialize, while grids read it every frame.
        SELECTED_GRID = no;
    }

    public CharacterInformation[] ApplySort(CharacterInformation[] infos)
    {
        List<CharacterInformation> sortResult = new List<CharacterInformation>(infos.Length);

        foreach (var item in infos)
        {
            //Apply FilterType
            if(filterType == FilterType.ALL)
            {
                sortResult.Add(item);
            }
            else if(filterType == FilterType.TANKER && item.proto.Job == CSDataLibrary.JOB_TYPE.Tanker)
            {
                sortResult.Add(item);
            }
            else if(filterType == FilterType.MELEE && item.proto.Job == CSDataLibrary.JOB_TYPE.Melee)
            {
                sortResult.Add(item);
            }
            else if(filterType == FilterType.RANGED && item.proto.Job == CSDataLibrary.JOB_TYPE.Ranged)
            {
                sortResult.Add(item);
            }
            else if(filterType == FilterType.SUPPORT && item.proto.Job == CSDataLibrary.JOB_TYPE.Support)
            {
                sortResult.Add(item);
            }
            else if(filterType == FilterType.HEALER && item.proto.Job == CSDataLibrary.JOB_TYPE.Healer)
            {
                sortResult.Add(item);
            }
            else if(filterType == FilterType.FIRE && item.proto.Prop == CSDataLibrary.PROPERTY_TYPE.Fire)
            {
                sortResult.Add(item);
            }
            else if(filterType == FilterType.WATER && item.proto.Prop == CSDataLibrary.PROPERTY_TYPE.Water)
            {
                sortResult.Add(item);
            }
            else if(filterType == FilterType.FOREST && item.proto.Prop == CSDataLibrary.PROPERTY_TYPE.Forest)
            {
                sortResult.Add(item);
            }
            else if(filterType == FilterType.LIGHT && item.proto.Prop == CSDataLibrary.PROPERTY_TYPE.Light)
            {
                sortResult.Add(item);
            }
            else if(filterType == FilterType.DARK && item.proto.Prop == CSDataLibrary.PROPERTY_TYPE.Dark)
            {
                sortResult.Add(item);
            }
        }

        //Apply Sort
        if (sortType == SortType.NAME)
        {
            // OrderBy is a stable sort, so heroes with the same localized name keep their filtered
            // order.
            if (bSortAsc)
                return sortResult.OrderBy(o => Localization.Get(o.proto.NAME)).ToArray();
            else
                return sortResult.OrderByDescending(o => Localization.Get(o.proto.NAME)).ToArray();
        }
        else
        {
            // List.Sort does not keep the order of equal items, so heroes with equal values may
            // come out in any order.
            sortResult.Sort(OtherSortComparer);

            return sortResult.ToArray();
        }
    }

    /// <summary>
    /// SortType.NAME never reaches this comparer because ApplySort handles it first; if it did,
    /// both values would stay 0 and every hero would compare as equal.
    /// </summary>
    private int OtherSortComparer(CharacterInformation a, CharacterInformation b)
    { 
        long aSortVal = 0;
        long bSortVal = 0;

        switch (sortType)
        { 
            case SortType.DATE:
                // The id stands for the date order here, so higher ids count as later.
                aSortVal = a.id;
                bSortVal = b.id;
                break;
            case SortType.STAR:
                aSortVal = a.star_rate;
                bSortVal = b.star_rate;
                break;
            case SortType.LEVEL:
                aSortVal = a.level;
                bSortVal = b.level;
                break;
            case SortType.ATK:
                aSortVal = a.STAT.ATK;
                bSortVal = b.STAT.ATK;
                break;
            case SortType.HP:
                aSortVal = a.STAT.HPMaximum;
                bSortVal = b.STAT.HPMaximum;
                break;
        }

        if (aSortVal == bSortVal)
        {
            return 0;
        }
        else if (aSortVal < bSortVal)
        {
            // With bSortAsc true the smaller value sorts after the larger one: levels 30 and 50
            // return 1, so 50 comes first. This is the reverse of the NAME branch, where bSortAsc
            // puts A before Z.
            return bSortAsc ? 1 : -1;
        }
        else
        {
            return bSortAsc ? -1 : 1;
        }
    }

}
