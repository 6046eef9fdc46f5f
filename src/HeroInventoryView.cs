/*
 * Draws a scrolling grid of hero slots by recycling a small set of cloned slot objects, and only
 * for the indices the grid reports as visible. On each Update, once doc is set, it sizes the
 * background to the row count. It then releases slots that scrolled out of view, gives visible
 * hero indices an idle or newly cloned slot, and refreshes each one from doc. After that it fills
 * visible positions past the hero list with empty placeholders and places lock markers on the row
 * after the last one. Both pools use the same bookkeeping: an idle list, an in-use list and a map
 * from grid index to slot. The template objects are hidden every frame, so only their clones
 * appear.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class HeroInventoryView : MonoBehaviour
{
    public bool InventoryMode = false;  // 실제 디바이스에 저장된 캐릭터 목록조회용
    public bool SelectSellMode = false; // 실제 디바이스에 저장된 캐릭터 판매시, 빈 슬롯을 채우기 위함.
    public UIWidget backScroll;
    public HeroSlot heroSlot;
    public HeroSlot heroSlotForFriend;

    public GameObject emptyBase;
    public LockSlotScript[] slotLock;

    public HeroInventoryDoc doc;
    /// <summary>
    /// Supplies the column count, row height, visible index range and cell positions that every
    /// update step reads.
    /// </summary>
    public CSEmptyGrid grid;
    public UIScrollView ScrollView;

    /// <summary>
    /// The hero pool holds clones of heroSlot or heroSlotForFriend, and the empty pool holds clones
    /// of emptyBase.
    /// </summary>
    protected Pool<HeroSlot> heroSlotPool = new Pool<HeroSlot>();
    protected Pool<GameObject> emptySlotPool = new Pool<GameObject>();

    /// <summary>
    /// Pairs a pooled slot with the template it was cloned from and the grid index it currently
    /// shows. Only hero slots set origin, and viewIdx stays -1 until the slot is first assigned.
    /// </summary>
    protected class SlotInfo<T> where T : class
    {
        public T slot;
        public T origin;
        public int viewIdx = -1;
    }

    /// <summary>
    /// Slots move between slotPool and usedSlotPool, and viewInfoDict holds only in-use slots,
    /// keyed by grid index.
    /// </summary>
    protected class Pool<T> where T : class
    {
        public LinkedList<SlotInfo<T>> slotPool = new LinkedList<SlotInfo<T>>();                          // 재활용중(유휴상태)
        public LinkedList<SlotInfo<T>> usedSlotPool = new LinkedList<SlotInfo<T>>();                      // 사용중

        public Dictionary<int, SlotInfo<T>> viewInfoDict = new Dictionary<int, SlotInfo<T>>();      // 사용중

        /// <summary>
        /// Returns every in-use slot to the idle list without hiding or destroying it. The next
        /// Update hides these slots and assigns the visible indices from scratch.
        /// </summary>
        public void Clear()
        {
            viewInfoDict.Clear();

            for (var node = usedSlotPool.First; node != null; node = node.Next)
            {
                slotPool.AddLast(node.Value);
            }
            usedSlotPool.Clear();
        }

        /// <summary>
        /// Moves in-use slots to the idle list first, so every slot is destroyed. Hero slots are
        /// reached through their MonoBehaviour, and placeholders directly as GameObjects.
        /// </summary>
        public void DestroyAll()
        {
            Clear();

            for (var node = slotPool.First; node != null; node = node.Next)
            {
                if (node.Value.slot is MonoBehaviour)
                {
                    var mono = node.Value.slot as MonoBehaviour;
                    mono.gameObject.SetActive(false);
                    Destroy(mono.gameObject);
                }
                else if (node.Value.slot is GameObject)
                {
                    var go = node.Value.slot as GameObject;
                    go.SetActive(false);
                    Destroy(go);
                }
            }
            slotPool.Clear();
        }
    }

    /// <summary>
    /// With bDestroyAll false the clones are kept for reuse. With true they are destroyed, and
    /// later frames clone new ones as needed.
    /// </summary>
    public void Clear(bool bDestroyAll = false)
    {
        if (bDestroyAll)
        {
            heroSlotPool.DestroyAll();
            emptySlotPool.DestroyAll();
        }
        else
        {
            heroSlotPool.Clear();
            emptySlotPool.Clear();
        }
    }

    void Update()
    {
        // Nothing is sized, assigned or refreshed until doc is assigned. Each step reads the grid
        // afresh, so a scroll takes effect in the same frame.
        if (null == doc) return;
        UpdateBase();
        UpdateHeroSlot();
        UpdateEmpty();
        UpdateLock();
    }

    protected virtual int GetHeroCount()
    {
        // In inventory mode the total is the user's HERO_SLOTS capacity, not the number of loaded
        // entries, so positions past doc.heroInfos count toward placeholders, lock placement and
        // scroll height.
        return InventoryMode? UserDataManager.Instance().userinfo.HERO_SLOTS : doc.heroInfos.Count;
    }

    void UpdateBase()
    {
        // backScroll
        if (null != backScroll)
        {
            var heroSize = GetHeroCount();           // 총 수
            // Rounds up to whole rows, and inventory mode adds one extra row. Example: 13 heroes
            // with 5 per line gives 2 + 1 = 3 rows, plus 1 in inventory mode, so 4 rows and a
            // height of 4 × cellHeight.
            var countLine = heroSize / grid.maxPerLine + ((heroSize % grid.maxPerLine > 0) ? 1 : 0) + ((InventoryMode) ? 1 : 0);
            var heightNow = (int)(countLine * grid.cellHeight);
            if (backScroll.height != heightNow)
            {
                backScroll.height = heightNow;
            }
        }
    }

    void UpdateHeroSlot()
    {
        int indexMin = -1, indexMax = -1;
        grid.GetViewIndicesRange(out indexMin, out indexMax);

        // 현재 보여지는게 아니라면 유휴상태로 변경
        for (var node = heroSlotPool.usedSlotPool.First; node != null;)   // 소유자 정보가 바뀌었을 때
        {
            var slotInfo = node.Value;
            // Next is saved before the node is unlinked, because Remove clears the node's links.
            var nodeTemp = node.Next;

            if (slotInfo.viewIdx < indexMin || indexMax < slotInfo.viewIdx)
            {
                heroSlotPool.usedSlotPool.Remove(node);
                // The same node object moves to the idle list, so releasing a slot allocates
                // nothing.
                heroSlotPool.slotPool.AddLast(node);
                if (heroSlotPool.viewInfoDict.ContainsKey(slotInfo.viewIdx))
                    heroSlotPool.viewInfoDict.Remove(slotInfo.viewIdx);
            }

            node = nodeTemp;
        }

        // 보여지는 아이템이면 갱신해준다.
        for (int viewIdx = indexMin; viewIdx <= indexMax; ++viewIdx)
            if (!heroSlotPool.viewInfoDict.ContainsKey(viewIdx))
            {
                // Indices past the loaded entries get no hero slot; UpdateEmpty handles them.
                if (doc.heroInfos.Count <= viewIdx)
                    continue;

                var heroInfo = doc.heroInfos[viewIdx];

                SlotInfo<HeroSlot> slotInfo = null;
                HeroSlot slotSelect = heroSlot;
                if ( heroInfo.IsFriend && heroSlotForFriend != null )
                {
                    slotSelect = heroSlotForFriend;
                }

                var idleNode = heroSlotPool.slotPool.First;
                while (idleNode != null && idleNode.Value.origin != slotSelect)
                    idleNode = idleNode.Next;

                if (idleNode != null)
                {
                    // 유휴목록에서 선택
                    slotInfo = idleNode.Value;
                    heroSlotPool.slotPool.Remove(idleNode);
                }
                else
                {
                    // 없으면 새로 만들어야 한다.
                    slotInfo = new SlotInfo<HeroSlot>();

                    // The template is picked first. Only an idle slot cloned from that same
                    // template is reused.
                    var newGo = slotSelect.gameObject.MakeClone();
                    slotInfo.slot = newGo.GetComponent<HeroSlot>();
                    slotInfo.origin = slotSelect;
                }
                slotInfo.viewIdx = viewIdx;

                // sorted insert
                var node = heroSlotPool.usedSlotPool.First;
                // Only the head is compared: an index smaller than the first in-use slot's index
                // goes to the front, and any other index goes to the back.
                if (null != node && viewIdx < node.Value.viewIdx)
                {
                    heroSlotPool.usedSlotPool.AddFirst(slotInfo);
                }
                else
                {
                    heroSlotPool.usedSlotPool.AddLast(slotInfo);
                }

                Vector3 localPos;

                grid.GetViewPos(viewIdx, out localPos);
                // Only x and y come from the grid; the clone keeps its own z.
                slotInfo.slot.transform.localPosition = new Vector3(localPos.x, localPos.y, slotInfo.slot.transform.localPosition.z);

                heroSlotPool.viewInfoDict.Add(viewIdx, slotInfo);
            }


        // Slots still idle after this frame's assignment are hidden. In-use slots are shown again
        // inside RefreshInfo.
        for (var node = heroSlotPool.slotPool.First; node != null; node = node.Next)
        {
            node.Value.slot.gameObject.SetActive(false);
        }

        for (var node = heroSlotPool.usedSlotPool.First; node != null; node = node.Next)
        {
            // Every visible hero slot is refreshed every frame, not only newly assigned ones, so
            // changes in doc appear without an explicit call.
            RefreshInfo(node.Value.viewIdx);
        }

        // The templates are hidden so they never display next to their clones.
        if ( heroSlot != null && heroSlot.gameObject.activeSelf)
        {
            heroSlot.gameObject.SetActive(false);
        }

        if ( heroSlotForFriend != null && heroSlotForFriend.gameObject.activeSelf)
        {
            heroSlotForFriend.gameObject.SetActive(false);
        }
    }

    public void RefreshInfo( int idx )
    {
        // Does nothing when idx is past the loaded entries or has no assigned slot, that is, when
        // it is out of view.
        if (doc.heroInfos.Count <= idx)
            return;

        var heroInfo = doc.heroInfos[idx];

        if (heroSlotPool.viewInfoDict.ContainsKey(idx))
        {
            var slotInfo = heroSlotPool.viewInfoDict[idx];
            if (!slotInfo.slot.gameObject.activeSelf)
                slotInfo.slot.gameObject.SetActive(true);

            // Friend entries are initialized from FRIENDINFO and all others from CHARINFO,
            // whichever template the slot was cloned from.
            if ( heroInfo.IsFriend )
            {
                slotInfo.slot.Initialize(heroInfo.FRIENDINFO);
            }
            else
            {
                slotInfo.slot.Initialize(heroInfo.CHARINFO);
            }

            slotInfo.slot.SetLock(heroInfo.bLocked);
            slotInfo.slot.SetDisable(heroInfo.bDisabled);
            slotInfo.slot.SetBanned(heroInfo.bBanned);
            slotInfo.slot.SetArenaIcon(heroInfo.bDefenceJoin);
            slotInfo.slot.SetJoin(heroInfo.bJoined);
            slotInfo.slot.SetAlwaysAvailUseForGuild(heroInfo.alwaysUseForGuild);
            slotInfo.slot.SetRepresentativeIcon(heroInfo.bRepresentative);

            // SELECT_MAIN shows the default marker, SELECT_SUB shows marker 1, and any other type
            // hides the marker.
            if (heroInfo.selectType == HeroInventoryDoc.HeroSlotInfo.SelectType.SELECT_MAIN)
            {
                slotInfo.slot.ShowSelectMarker(true);
            }
            else if (heroInfo.selectType == HeroInventoryDoc.HeroSlotInfo.SelectType.SELECT_SUB)
            {
                slotInfo.slot.ShowSelectMarker(1,true);
            }
            else
            {
                slotInfo.slot.ShowSelectMarker(false);
            }
        }
    }

    void UpdateEmpty()
    {
        // Uses the same release-then-assign pattern as UpdateHeroSlot, but with a single template,
        // so any idle placeholder can be reused.
        if (null == emptyBase) return;

        int indexMin = -1, indexMax = -1;
        grid.GetViewIndicesRange(out indexMin, out indexMax);

        // 현재 보여지는게 아니라면 유휴상태로 변경
        for (var node = emptySlotPool.usedSlotPool.First; node != null; )   // 소유자 정보가 바뀌었을 때
        {
            var slotInfo = node.Value;
            var nodeTemp = node.Next;

            // A placeholder is also released when its index now falls within the loaded entries,
            // for example after heroes are added, so it does not sit under a hero slot.
            if (slotInfo.viewIdx < indexMin || indexMax < slotInfo.viewIdx || slotInfo.viewIdx < doc.heroInfos.Count)
            {
                emptySlotPool.usedSlotPool.Remove(node);
                emptySlotPool.slotPool.AddLast(node);
                if (emptySlotPool.viewInfoDict.ContainsKey(slotInfo.viewIdx))
                    emptySlotPool.viewInfoDict.Remove(slotInfo.viewIdx);
            }

            node = nodeTemp;
        }

        // 보여지는 아이템이면 갱신해준다.  List에 없는 경우 Empty로 채워넣는다.
        for (int viewIdx = indexMin; viewIdx <= indexMax; ++viewIdx)
            if (!emptySlotPool.viewInfoDict.ContainsKey(viewIdx))
            {
                // Example: in inventory mode with HERO_SLOTS 20 and 13 loaded entries, only
                // visible indices 13 to 19 get placeholders. In sell-select mode outside inventory
                // mode both checks are skipped, so every visible index without a placeholder
                // receives one.
                if (!SelectSellMode || InventoryMode)      // 판매모드 아닐 경우 빈 Empty로 채워넣지 않는다.
                {
                    if (viewIdx < doc.heroInfos.Count)          // 데이터의 보유 수량보다 많으면 추가해넣지 않는다.
                        continue;

                    if (viewIdx >= GetHeroCount())              // view Count 크기의 Empty만 넣을 수 있다.
                        continue;
                }

                SlotInfo<GameObject> slotInfo = null;
                if (emptySlotPool.slotPool.Count > 0)
                {
                    // 유휴목록에서 선택
                    slotInfo = emptySlotPool.slotPool.First();
                    emptySlotPool.slotPool.RemoveFirst();
                }
                else
                {
                    // 없으면 새로 만들어야 한다.
                    slotInfo = new SlotInfo<GameObject>();

                    var newGo = emptyBase.MakeClone();
                    slotInfo.slot = newGo;
                }
                slotInfo.viewIdx = viewIdx;

                // sorted insert
                var node = heroSlotPool.usedSlotPool.First;
                if (null != node && viewIdx < node.Value.viewIdx)
                {
                    emptySlotPool.usedSlotPool.AddFirst(slotInfo);
                }
                else
                {
                    emptySlotPool.usedSlotPool.AddLast(slotInfo);
                }

                Vector3 localPos;

                grid.GetViewPos(viewIdx, out localPos);
                slotInfo.slot.transform.localPosition = new Vector3(localPos.x, localPos.y, slotInfo.slot.transform.localPosition.z);

                emptySlotPool.viewInfoDict.Add(viewIdx, slotInfo);
            }

        for (var node = emptySlotPool.slotPool.First; node != null; node = node.Next)
        {
            node.Value.slot.SetActive(false);
        }

        for (var node = emptySlotPool.usedSlotPool.First; node != null; node = node.Next)
        {
            // Placeholders are activated only when they are hidden.
            if (!node.Value.slot.activeSelf)
                node.Value.slot.SetActive(true);
        }

        if (null != emptyBase && emptyBase.gameObject.activeSelf)
        {
            emptyBase.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Places lock markers on consecutive cells, starting at the first cell of the row after the
    /// last counted slot.
    /// </summary>
    void UpdateLock()
    {
        if (null == slotLock || 0 == slotLock.Length)
            return;

        // When the count is exactly 600, every marker is hidden and none are placed.
        if (GetHeroCount() == 600)
        {
            for (int i = 0; i < slotLock.Length; ++i)
            {
                if (null != slotLock[i] && slotLock[i].gameObject.activeSelf)
                {
                    slotLock[i].gameObject.SetActive(false);
                }
            }

            return;
        }

        int heroSize = GetHeroCount();           // 총 수
        // Example: 13 slots with 5 per line gives 3 rows, so the markers go to cells 15, 16 and
        // onward.
        int countLine = heroSize / grid.maxPerLine + ((heroSize % grid.maxPerLine > 0) ? 1 : 0);

        for (int i = 0; i < slotLock.Length; ++i)
        {
            Vector3 localPos;
            // Only inactive markers are positioned and initialized, so an active marker stays
            // where it is until RefreshEmptyLockSlot hides it. A marker is shown only when
            // GetViewPos returns true for its cell.
            if (null != slotLock[i] && !slotLock[i].gameObject.activeSelf)
            {
                if (grid.GetViewPos(countLine * grid.maxPerLine + i, out localPos))
                {
                    slotLock[i].gameObject.transform.localPosition = new Vector3(localPos.x, localPos.y, slotLock[i].gameObject.transform.localPosition.z);
                    slotLock[i].gameObject.SetActive(true);
                    slotLock[i].Initialize();
                }
            }
        }
    }

    public HeroSlot GetHeroSlot(int idx)
    {
        // Returns null for any index without an assigned slot, which includes entries scrolled out
        // of view.
        if (heroSlotPool.viewInfoDict.ContainsKey(idx))
        {
            return heroSlotPool.viewInfoDict[idx].slot;
        }

        return null;
    }

    public void RefreshEmptyLockSlot()
    {
        // Hiding the markers makes the next UpdateLock reposition and reinitialize them, for
        // example after the slot count changes.
        for (int i = 0; i < slotLock.Length; ++i)
        {
            if (null != slotLock[i])
            {
                slotLock[i].gameObject.SetActive(false);
            }
        }
    }

    //	Urgent 화면 돌리기 대응
    public void Resposition()
    {
        // Only the background height is recomputed here; slots already placed keep their
        // positions.
        UpdateBase();
    }
}
