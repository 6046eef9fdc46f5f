/*
 * Runs a favorites editor over several hero slots. It keeps an editable copy of each slot's hero
 * id list, seeded from UserDataManager, and compares each copy with the stored list to decide when
 * Save is shown. Initialize must run first: it loads slot 0 and sets up the lock markers. Toggles
 * switch the shown slot, and inventory taps add or remove heroes. SaveProcess sends every changed
 * slot in turn, and UnlockFavoriteSlotProcess buys the next locked slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeroFavoriteEditScript : MonoBehaviour
{
    public WorldInventoryScript heroInventoryScript;
    public HeroInventoryDoc FavoriteInventory_doc;
    public UILabel FavoriteCountLabel;

    public List<UIToggle> SlotToggles;
    public List<GameObject> SlotLocks;
    public GameObject SaveButton;

    /// <summary>
    /// Working copies of each slot, keyed by slot index and filled on first visit. Edits stay here
    /// until SaveProcess sends them.
    /// </summary>
    protected Dictionary<int, List<long>> favorite = new Dictionary<int, List<long>>();
    /// <summary>
    /// This is the same list object as favorite[currentFavoriteIndex], so adding or removing ids
    /// here also updates the cache.
    /// </summary>
    protected List<long> favoriteHeroIds;
    protected int currentFavoriteIndex;
    /// <summary>
    /// Holds one flag per entry of SlotToggles, at the same index. A flag is true while that slot's
    /// copy differs from the stored list.
    /// </summary>
    private List<bool> changes = new List<bool>();


    /// <summary>
    /// Clears the cache and forces a load of slot 0. bForce gets past the early return when
    /// currentFavoriteIndex is already 0. The other handlers depend on favoriteHeroIds being set
    /// here.
    /// </summary>
    public void Initialize()
    {
        this.favorite.Clear();
        this.LoadFavoriteHeroes(0, true);

        // When slot 0's toggle is off, it is switched on and every other toggle is set off. This
        // keeps the visible selection in line with the slot just loaded.
        UIToggle toggle = this.SlotToggles[0];
        if( toggle != null && !toggle.value )
        {
            toggle.value = true;

            for( int i = 1; i < this.SlotToggles.Count; i++ )
            {
                if( this.SlotToggles[i].value )
                    this.SlotToggles[i].Set(false);
            }
        }

        this.SaveButton.SetActive(false);

        this.changes.Clear();
        foreach( UIToggle t in this.SlotToggles )
        {
            this.changes.Add(false);
        }

        // Slots below this index hide their lock object, and the rest show it. For example, with
        // an index of 2 and four locks, locks 0 and 1 are hidden and locks 2 and 3 are shown.
        int firstLockedSlotIndex = UserDataManager.Instance().FIRST_LOCKED_FAVORITE_SLOT_INDEX;
        for( int i = 0; i < firstLockedSlotIndex; i++ )
        {
            if( this.SlotLocks.Count > i && this.SlotLocks[i] )
            {
                this.SlotLocks[i].SetActive(false);
            }
        }

        for( int i = firstLockedSlotIndex; i < this.SlotLocks.Count; i++ )
        {
            if( this.SlotLocks[i] )
            {
                this.SlotLocks[i].SetActive(true);
            }
        }

        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Picking the slot that is already shown does nothing. A locked slot that is not yet cached
    /// throws an exception.
    /// </summary>
    protected void LoadFavoriteHeroes( int slotIndex, bool bForce = false )
    {
        if( !bForce && this.currentFavoriteIndex == slotIndex )
            return;

        this.currentFavoriteIndex = slotIndex;
        // A cached slot reuses its edited list, so unsaved edits survive a switch between slots.
        if( !this.favorite.TryGetValue(slotIndex, out this.favoriteHeroIds) )
        {
            int firstLockedSlotIndex = UserDataManager.Instance().FIRST_LOCKED_FAVORITE_SLOT_INDEX;
            if( firstLockedSlotIndex > slotIndex )
            {
                // Copies the stored list so that edits leave UserDataManager untouched until they
                // are saved.
                this.favoriteHeroIds = new List<long>();
                this.favoriteHeroIds.AddRange(UserDataManager.Instance().heroFavorites[slotIndex]);
                this.favorite[this.currentFavoriteIndex] = this.favoriteHeroIds;
            }
            else
            {
                throw new Exception("Invalid access. Cannot load favorite heroes in locked slot.");
            }
        }

        // Clears every selection mark in the inventory, then marks only this slot's heroes.
        this.heroInventoryScript.heroInventory.ClearSelectedInfo();
        Dictionary<long, CharacterInformation> heroes = UserDataManager.Instance().charInfo;

        CharacterInformation[] cis = new CharacterInformation[this.favoriteHeroIds.Count];
        int i = 0;
        foreach( long id in this.favoriteHeroIds )
        {
            cis[i++] = heroes[id];
            this.heroInventoryScript.heroInventory.SetSelectHeroStatus(id, true, true, false, false);
        }

        this.FavoriteInventory_doc.Initialize(cis, false, false);
        // i ends equal to the number of heroes loaded. The limit of 28 matches the check in
        // OnHeroFromInventory.
        this.FavoriteCountLabel.text = string.Format(
            "{0}/{1}",
            i,
            28 );
    }

    public void OnHero( HeroSlot slot )
    {
        CharacterInformation ci = slot.GetCharacterInformation();
        if( ci != null )
        {
            this.heroInventoryScript.OnHero(slot);
        }
    }

    /// <summary>
    /// Removes the hero if it is already listed, or adds it otherwise. When the list already holds
    /// 28, it shows a tooltip at the hero's inventory slot and returns before anything changes.
    /// </summary>
    public void OnHeroFromInventory( long heroId )
    {
        bool bIsSelected = this.favoriteHeroIds.Contains(heroId);
        if( bIsSelected )
        {
            this.favoriteHeroIds.Remove(heroId);
        }
        else
        {
            if( this.favoriteHeroIds.Count >= 28 )
            {
                HeroSlot findHero = this.heroInventoryScript.heroInventory.GetViewSlot(heroId);
                UtilFunctions.CreateTooltipBox(
                    findHero.transform.position,
                    Localization.Get("Text_Favorite_EditFull"),
                    false,
                    false,
                    0, 1.0f, 5.0f );
                return;
            }

            this.favoriteHeroIds.Add(heroId);
        }

        // !bIsSelected is the hero's new selection state.
        this.heroInventoryScript.heroInventory.SetSelectHeroStatus(heroId, !bIsSelected, true, false, false);

        Dictionary<long, CharacterInformation> heroes = UserDataManager.Instance().charInfo;
        CharacterInformation[] cis = (from id in this.favoriteHeroIds select heroes[id] ).ToArray();

        this.FavoriteInventory_doc.Initialize(cis, false, true);
        this.FavoriteCountLabel.text = string.Format(
            "{0}/{1}",
            this.favoriteHeroIds.Count,
            28 );

        // A null stored list counts as empty.
        List<long> serverFavorite = UserDataManager.Instance().heroFavorites[this.currentFavoriteIndex];
        if( serverFavorite == null )
            serverFavorite = new List<long>();

        // SequenceEqual checks order as well as contents. A hero that is removed and added again
        // goes to the end, so the slot stays changed unless the stored order matches.
        this.changes[this.currentFavoriteIndex] = ! this.favoriteHeroIds.SequenceEqual(serverFavorite);

        // Checks every slot, so the button stays visible while any other slot still has unsaved
        // edits.
        bool bAnyChange = this.changes.Any((bool v) => v);

        this.SaveButton.SetActive(bAnyChange);
    }

    public void OnSave()
    {
        StartCoroutine(this.SaveProcess());
    }

    /// <summary>
    /// Sends the changed slots in index order and waits for each request before the next. Each
    /// success clears that slot's flag, and the first failure stops the loop. bSuccess holds the
    /// result of the last request sent, and the editor closes only when it is true.
    /// </summary>
    private IEnumerator SaveProcess()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress(0);
        bool bSuccess = false;

        for( int i = 0; i < this.SlotToggles.Count; i++ )
        {
            bool change = this.changes[i];
            if( change )
            {
                yield return StartCoroutine(UserDataManager.Instance().EditFavoriteHeroes(i, this.favorite[i], (bool b) => bSuccess = b));

                if( ! bSuccess )
                {
                    bool anyChange = this.changes.Any();
                    this.SaveButton.SetActive(anyChange);
                    break;
                }
                else
                {
                    this.changes[i] = false;
                }
            }
        }

        loading.SendMessage("SetDestroy");

        if( bSuccess )
        {
            this.Close();
        }
    }

    /// <summary>
    /// Ignores a toggle that is turning off, so only the newly chosen slot is loaded.
    /// </summary>
    public void OnSlotSelect( UIToggle toggle )
    {
        if( toggle.value )
        {
            int slotIndex = ParseSlotIndex(toggle.name);
            this.LoadFavoriteHeroes(slotIndex);
        }
    }

    public void UnlockSlot()
    {
        StartCoroutine(this.UnlockFavoriteSlotProcess());
    }

    /// <summary>
    /// Asks for confirmation and checks that cash is at least 300. It then requests that the slot
    /// at FIRST_LOCKED_FAVORITE_SLOT_INDEX be unlocked. On success it hides that slot's lock and
    /// passes the index to the inventory script.
    /// </summary>
    private IEnumerator UnlockFavoriteSlotProcess()
    {
        bool bCancel = true;
        // When the callback reports true, the process ends here.
        yield return MessageBox.ShowYesNo("Text_HeroFavorite_UnlockSlotWarn", (b) => bCancel = b, null, null, false, string.Empty, string.Empty, false, 10000);
        if( bCancel )
            yield break;        // 취소 선택시.

        bool bEnough = (UserDataManager.Instance().userinfo.cash >= 300);
        if( ! bEnough )
        {
            yield return MessageBox.ShowOk(
                "Text_NotEnoughCash",
                (_) => { },
                "Text_OK", 10000, false, string.Empty, string.Empty, false );
            yield break;
        }

        GameObject loading = UtilFunctions.GetLoadingProgress(0);

        int firstLockedSlotIndex = UserDataManager.Instance().FIRST_LOCKED_FAVORITE_SLOT_INDEX;
        bool bSuccess = false;
        yield return StartCoroutine(UserDataManager.Instance().UnlockFavoriteSlot(firstLockedSlotIndex, (b) => bSuccess = b));
        if( bSuccess )
        {
            if( this.SlotLocks.Count > firstLockedSlotIndex && this.SlotLocks[firstLockedSlotIndex]  != null )
            {
                this.SlotLocks[firstLockedSlotIndex].SetActive(false);
            }

            this.heroInventoryScript.UnlockFavoriteSlot(firstLockedSlotIndex);
        }

        loading.SendMessage("SetDestroy");
    }

    /// <summary>
    /// Takes the text after the last underscore as a one-based number. For example, a toggle named
    /// "Slot_3" gives index 2.
    /// </summary>
    private static int ParseSlotIndex(string name)
    {
        string[] splitted = name.Split('_');
        return int.Parse(splitted.Last()) - 1;
    }

    public void OnClose()
    {
        StartCoroutine(this.CheckSaveProcess());
    }

    /// <summary>
    /// A visible Save button means there are unsaved edits. If the answer leads to saving,
    /// SaveProcess decides whether the editor closes. Otherwise the editor closes and the cached
    /// edits are dropped.
    /// </summary>
    private IEnumerator CheckSaveProcess()
    {
        if( this.SaveButton.activeSelf )
        {
            bool bCancel = true;
            yield return MessageBox.ShowYesNo("Text_FavoriteEdit_NoSaveWarn", (b) => bCancel = b, null, null, false, string.Empty, string.Empty, false, 10000);
            if( ! bCancel )
            {
                yield return StartCoroutine(this.SaveProcess());
                yield break;
            }
        }

        this.Close();
    }

    /// <summary>
    /// Only the current slot's heroes carry selection marks, since LoadFavoriteHeroes clears all
    /// marks before marking one slot. So only those heroes are unmarked and refreshed here.
    /// </summary>
    private void Close()
    {
        foreach( long heroId in this.favoriteHeroIds )
        {
            this.heroInventoryScript.heroInventory.SetSelectHeroStatus(heroId, false, true, false, false);
            this.heroInventoryScript.RefreshHeroSlot(heroId);
        }

        this.heroInventoryScript.OnCloseEditFavoriteMenu();
        this.gameObject.SetActive(false);
    }
}
