/*
 * Runs the hero mix screen. Initialize clones one target slot per mix table entry into a grid and
 * records each slot's mix id in targetLookup. Selecting a target in OnMixHeroInfo sets
 * currentMixID, lays out the material slots from that entry and rebuilds the inventory with
 * non-matching heroes disabled. Tapping inventory heroes fills or empties material slots through
 * ProcessOnHero, which runs leader, lock, duplicate, party and favorite checks; once every enabled
 * slot is filled the mix button appears, and ProcessMixHero asks the server to mix. A favorite
 * filter saved in player prefs narrows the inventory, and changing it replays the placed
 * materials.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;

public class HeroMixScript : MonoBehaviour
{
    public UILabel[] mixGoldLabels;
    public HeroInventoryDoc heroInventory_Doc;

    public HeroSlot mixHeroBase;
    public HeroSlot specialBase;
    public HeroSlot specialBase2;

    public HeroSlot heroMixInfo;
    public HeroSlot specialMixInfo;
    public HeroSlot specialMixInfo2;

    /// <summary>
    /// Maps each cloned target slot in the grid to the id of the mix table entry it was built from;
    /// OnMixHeroInfo reads it to find the entry for a tapped slot.
    /// </summary>
    protected Dictionary<HeroSlot, int> targetLookup = new Dictionary<HeroSlot, int>(200);

    public CSUIElementViewGrid elementViewScript;

    public CommonHeroPopup heroPopup;
    public CommonHeroPopup heroConditionPopup;
    public GameObject mixOnObj;
    public GameObject criticalSummonPrefab;

    public HeroMixMtlSlot[] mtlSlots;

    public GameObject[] mtlEmptySlots;
    protected bool IsHiddenMtlslot;

    public GameObject mixEffectPrefab;
    public GameObject mixedEffectObj;

    /// <summary>
    /// Zero means no target is selected; ProcessOnHero and ProcessMixHero stop when they see it.
    /// </summary>
    protected int currentMixID;
    /// <summary>
    /// Set just before the post-mix Initialize so that call keeps the grid's scroll position;
    /// Initialize clears it again, so it applies once.
    /// </summary>
    protected bool MixProcessingAfter;

    public GameObject favoriteMenuPanel;
    public GameObject[] favoriteLocks;
    public UILabel favoriteMenuLabel;

    List<CharacterInformation> tempCharInfos = new List<CharacterInformation>();
    List<CharacterInformation> tempMaterials = new List<CharacterInformation>();
    Dictionary<long, int> tempFavoriteHeroes = new Dictionary<long, int>();
    List<long> tempMixCharIDs = new List<long>();

    /// <summary>
    /// The target slot whose select marker is on. OnMixHeroInfo uses it to tell a new selection
    /// from a second tap on the same slot.
    /// </summary>
    private HeroSlot lastShowMixHero = null;

    /// <summary>
    /// Read from player prefs on every access, with -1 meaning no favorite filter. Setting it also
    /// rewrites the menu label.
    /// </summary>
    public int selectedFavoriteIndex
    {
        get { return PlayerPrefsScript.GetInt("SelectedFavoriteIndex", -1); }
        set
        {
            PlayerPrefsScript.SetInt("SelectedFavoriteIndex", value);
            RefreshFavoriteMenuLabel(value);
        }
    }

    /// <summary>
    /// Rebuilds the screen from scratch: clears the target grid, empties the gold labels, material
    /// slots and selection, and reloads the inventory under the current favorite filter.
    /// </summary>
    public void Initialize()
    {
        currentMixID = 0;
        lastShowMixHero = null;

        HeroSlot[] heroSlots = elementViewScript.GetComponentsInChildren<HeroSlot>();
        foreach (HeroSlot item in heroSlots)
        {
            // The three template slots are kept for cloning; every other slot in the grid is a
            // clone from an earlier call.
            if (item == mixHeroBase || item == specialBase || item == specialBase2)
                continue;

            // Destroy only takes effect at the end of the frame, so the clone is deactivated first
            // to drop out of view right away.
            item.gameObject.SetActive(false);
            Destroy(item.gameObject);
        }

        // 합성 골드
        if (mixGoldLabels != null)
        {
            foreach (var item in mixGoldLabels)
            {
                if (item != null)
                    item.text = null;
            }
        }

        specialMixInfo.gameObject.SetActive(false);
        specialMixInfo2.gameObject.SetActive(false);
        heroMixInfo.gameObject.SetActive(true);
        heroMixInfo.Initialize(null);

        mixOnObj.SetActive(false);

        MakeFavoriteCharInfos(ref tempCharInfos);
        CharacterInformation[] arrCharacterInfos = tempCharInfos.ToArray();
        // No disabled list is passed because no target is selected yet, so every hero in the
        // filtered inventory stays selectable.
        RefreshInventory(arrCharacterInfos.ToArray());

        CHeroMixData[] mixDatas = GameDataTable.Instance().GetHeroMixDatas();

        // The templates are active only while they are cloned, then hidden again at the end of the
        // loop.
        mixHeroBase.gameObject.SetActive(true);
        specialBase.gameObject.SetActive(true);
        specialBase2.gameObject.SetActive(true);

        elementViewScript.Initialize();

        foreach (CHeroMixData data in mixDatas)
        {
            GameObject slotObj = null;
            // Special entries clone specialBase, or specialBase2 when mixHeroStar is
            // "RANDOM_SCROLL_5". They skip Initialize and keep the template's look.
            if (data.bSpecial)
            {
                if (data.mixHeroStar == "RANDOM_SCROLL_5")
                    slotObj = UtilFunctions.MakeClone(specialBase2.gameObject);
                else
                    slotObj = UtilFunctions.MakeClone(specialBase.gameObject);
            }
            else
            {
                slotObj = UtilFunctions.MakeClone(mixHeroBase.gameObject);
            }

            HeroSlot heroSlot = slotObj.GetComponent<HeroSlot>();

            if (!data.bSpecial)
                heroSlot.Initialize(data.HeroVnum, data.mixHeroLevel, data.StarRate, false, false, false, false);

            // Each key is a freshly cloned slot, so this Add never meets an existing key even
            // though Initialize runs many times.
            targetLookup.Add(heroSlot, data.id);
        }

        mixHeroBase.gameObject.SetActive(false);
        specialBase.gameObject.SetActive(false);
        specialBase2.gameObject.SetActive(false);

        ResetMaterial();
        elementViewScript.Reposition();

        if (MixProcessingAfter)
        {
            MixProcessingAfter = false;
        }
        else
        {
            elementViewScript.scrollView.ResetPosition();
        }

        heroInventory_Doc.SetSortMenu(false);

        favoriteMenuPanel.SetActive(false);
        // Assigns the property to itself so the setter runs and the favorite label matches the
        // stored index.
        selectedFavoriteIndex = selectedFavoriteIndex;
        RefreshFavoriteLocks();
    }

    /// <summary>
    /// Disabled heroes are cleared before the inventory is rebuilt, so disabled state from a
    /// previous target never carries over.
    /// </summary>
    private void RefreshInventory(CharacterInformation[] infos, long[] disableUIDs = null)
    {
        heroInventory_Doc.ClearDisableHeroes();
        heroInventory_Doc.Initialize(infos);

        if (disableUIDs != null)
            heroInventory_Doc.SetDisableHeroes(disableUIDs);
    }

    /// <summary>
    /// Fills each material slot with the same-index entry of the current mix's material list, or
    /// with null past its end. For example, with 5 materials, slots 0 to 4 get entries and slots 5
    /// and 6 get null and are hidden. A 7-entry list turns the two extra slots on.
    /// </summary>
    void ResetMaterial()
    {
        CHeroMixData mixData = GameDataTable.Instance().GetHeroMixData(currentMixID);
        
        if (mixData.materialList.Count == 7)
        {
            HiddenSlotOn();
        }
        else
        {
            HiddenSlotOff();
        }

        for (int i = 0; i < mtlSlots.Length; ++i)
        {
            HeroMixMtlSlot mtlSlot = mtlSlots[i];
            if (i >= mixData.materialList.Count)
            {
                mtlSlot.Initialize(null);
            }
            else
            {
                mtlSlot.Initialize(mixData.materialList[i]);
            }
        }
    }

    /// <summary>
    /// Writes the same formatted price into every gold label that is present.
    /// </summary>
    protected void SetMixPrice(int price)
    {
        if (mixGoldLabels != null)
        {
            foreach (var item in mixGoldLabels)
            {
                if (item != null)
                    item.text = UtilFunctions.GetMoneyUnit(price);
            }
        }
    }

    // 합성하려는 대상 슬롯을 선택했을때 처리
    public void OnMixHeroInfo(HeroSlot heroSlot)
    {
        bool BOOL = true;
        // When a different target is tapped, the old marker and the mix button are cleared before
        // the new target is set up.
        if (lastShowMixHero != null && lastShowMixHero != heroSlot)
        {
            lastShowMixHero.ShowSelectMarker(false);

            if (mixOnObj.activeSelf)
                mixOnObj.SetActive(false);
        }

        // A second tap on the already selected target deselects it and resets the whole screen
        // through Initialize.
        if (lastShowMixHero != null && lastShowMixHero == heroSlot)
        {
            lastShowMixHero.ShowSelectMarker(false);

            Initialize();
            return;
        }

        heroSlot.ShowSelectMarker(BOOL);
        lastShowMixHero = heroSlot;

        CharacterInformation charInfo = heroSlot.GetCharacterInformation();
        // Throws KeyNotFoundException if the slot is not one of the clones registered in
        // targetLookup.
        CHeroMixData mixData = GameDataTable.Instance().GetHeroMixData(targetLookup[heroSlot]);
        currentMixID = mixData.id;

        bool bRandomScroll = mixData.mixHeroStar == "RANDOM_SCROLL_5";

        specialMixInfo.gameObject.SetActive(mixData.bSpecial && bRandomScroll == false);
        specialMixInfo2.gameObject.SetActive(mixData.bSpecial && bRandomScroll == BOOL);
        heroMixInfo.gameObject.SetActive(!mixData.bSpecial);

        heroMixInfo.Initialize(charInfo);

        // 합성 골드
        SetMixPrice(mixData.mixGold);

        // ResetMaterial reinitializes every material slot, so any materials already placed are
        // dropped when the target changes.
        ResetMaterial();

        MakeFavoriteCharInfos(ref tempCharInfos);
        CharacterInformation[] arrCharacterInfos = tempCharInfos.ToArray();

        // charInfos gathers the candidate heroes of every slot without duplicates. A hero that no
        // offering slot MATCHes is disabled, which makes it visible but not selectable.
        List<CharacterInformation> charInfos = new List<CharacterInformation>(200);
        List<long> disableIds = new List<long>();

        foreach (HeroMixMtlSlot mtlSlot in mtlSlots)
        {
            // Each slot offers its own candidates from the filtered inventory, so one hero can
            // come up under several slots.
            CharacterInformation[] slotInfos = mtlSlot.GetVaildMtlSlot(arrCharacterInfos);

            foreach (var slotInfo in slotInfos)
            {
                if (charInfo != null)
                {
                    // Target-specific exclusions: for target vnum 815500, candidates with vnum
                    // 815500, 816500 or 818400 are skipped. For target 816500, only candidates
                    // with vnum 815500 are kept.
                    if (charInfo.vnum == 815500)
                    {
                        if (slotInfo.vnum == 815500 ||
                            slotInfo.vnum == 816500 ||
                            slotInfo.vnum == 818400)
                        {
                            continue;
                        }
                    }
                    else if (charInfo.vnum == 816500)
                    {
                        if (slotInfo.vnum != 815500)
                        {
                            continue;
                        }
                    }
                }

                // Example: hero H is offered by slot 0, which does not MATCH it, and later by slot
                // 2, which does. H is added and disabled at slot 0, then re-enabled at slot 2. If
                // the matching slot comes first, H stays enabled, because a later non-matching
                // slot neither adds nor disables it again.
                if (charInfos.Contains(slotInfo) == false)
                {
                    if (mtlSlot.MATCH(slotInfo) == false && disableIds.Contains(slotInfo.id) == false)
                    {
                        disableIds.Add(slotInfo.id);
                    }
                    charInfos.Add(slotInfo);
                }
                else if (mtlSlot.MATCH(slotInfo))
                {
                    disableIds.Remove(slotInfo.id);
                }
            }
        }

        RefreshInventory(charInfos.ToArray(), disableIds.ToArray());
    }

    // 사용될 히어로 팝업 처리
    public void OnHeroPopup_LongPress(HeroSlot heroSlot)
    {
        CharacterInformation charInfo = heroSlot.GetCharacterInformation();
        heroPopup.gameObject.SetActive(true);
        heroPopup.Initialize(charInfo);
    }

    public void OnHero(HeroSlot heroSlot)
    {
        StartCoroutine(OnHero_co(heroSlot, true));
    }

    /// <summary>
    /// Refuses a hero the current inventory marks as disabled by showing a tooltip at the slot.
    /// ProcessOnHero runs as its own coroutine, so a caller waiting on this one resumes when
    /// ProcessOnHero first yields or ends.
    /// </summary>
    private IEnumerator OnHero_co(HeroSlot heroSlot, bool checkWarning)
    {
        CharacterInformation charInfo = heroSlot.GetCharacterInformation();

        var disableUIDs = heroInventory_Doc.GetDisableHeroUIDs();
        if (disableUIDs != null && disableUIDs.Contains(heroSlot.GetCharacterInformation().id) == true)
        {
            UtilFunctions.CreateTooltipBox(heroSlot.transform.position, Localization.Get("Text_HeroMix_Material_NotEnoughCondition"));
            yield break;
        }

        StartCoroutine(ProcessOnHero(charInfo, checkWarning));
    }

    /// <summary>
    /// Finds the enabled, filled material slot that holds this exact CharacterInformation object,
    /// or returns null.
    /// </summary>
    protected HeroMixMtlSlot GetSelectedMtlSlot(CharacterInformation ci)
    {
        foreach (HeroMixMtlSlot mslot in mtlSlots)
        {
            if (mslot.DISABLED || mslot.Empty)
                continue;

            if (mslot.CHARINFO == ci)
                return mslot;
        }

        return null;
    }

    /// <summary>
    /// Returns true when every enabled slot is filled. If every slot is disabled, it also returns
    /// true.
    /// </summary>
    protected bool IsMixReady()
    {
        foreach (HeroMixMtlSlot mslot in mtlSlots)
        {
            if (mslot.DISABLED)
                continue;

            if (mslot.Empty)
                return false;
        }

        return true;
    }

    // 인벤토리 히어로 선택에 대한 처리
    private IEnumerator ProcessOnHero(CharacterInformation charInfo, bool checkWarning)
    {
        if (currentMixID == 0)
            yield break;

        // 리더 불가 처리
        if (UserDataManager.Instance().userinfo.leaderHeroID == charInfo.id)
        {
            yield return MessageBox.ShowOk("Text_HeroMix_LeaderCantBeMtl", delegatefunc: delegate(bool b)
                {
                    return;
                });
            yield break;
        }

        // 잠김 처리
        if (charInfo.is_lock == true)
        {
            yield return MessageBox.ShowOk("Text_HeroMix_HeroisLocked", delegatefunc: delegate(bool b)
                {
                    return;
                });
            yield break;
        }

        // Runs before the duplicate check, so tapping a placed hero always removes it. Removing
        // any material also hides the mix button.
        HeroMixMtlSlot oldSlot = GetSelectedMtlSlot(charInfo);
        if (oldSlot != null)
        {
            oldSlot.SetMaterial(null);
            heroInventory_Doc.SetSelectHeroStatus(charInfo.id, false, false, false, false);

            mixOnObj.SetActive(false);
            yield break;
        }

        // 중복선택 불가
        CHeroMixData mix_data = GameDataTable.Instance().GetHeroMixData(currentMixID);

        if (!mix_data.canOverlapMaterial)
        {
            foreach (HeroMixMtlSlot mtSlot in mtlSlots)
            {
                if (!mtSlot.Empty)
                {
                    // Integer division by 10 puts vnums that differ only in the last digit in one
                    // group. For example, 123451 and 123459 both give 12345, so a second hero from
                    // that group is refused.
                    if (mtSlot.CHARINFO.vnum / 10 == charInfo.vnum / 10)
                    {
                        yield return MessageBox.ShowOk("Text_HeroMix_Mix_Warning_1", delegatefunc: delegate(bool b)
                        {
                            return;
                        });

                        yield break;
                    }
                }
            }
        }

        HeroMixMtlSlot selectedSlot = null;
        foreach (HeroMixMtlSlot mtlSlot in mtlSlots)
        {
            if (mtlSlot.DISABLED)
                continue;

            if (mtlSlot.Empty && mtlSlot.MATCH(charInfo))
            {
                selectedSlot = mtlSlot;
                break;
            }
        }

        // Stops silently when no enabled empty slot accepts the hero.
        if (selectedSlot == null)
            yield break;

        if (checkWarning == true)
        {
            if (selectedSlot.MATCHINFO.bOverStar || selectedSlot.MATCHINFO.bOverAwaken || selectedSlot.MATCHINFO.bOverTrans)
            {
                bool bCancel = false;
                yield return MessageBox.ShowYesNo("Text_HeroMix_Mix_Warring",
                    (delegate(bool b) { bCancel = b; }),
                    "Text_Yes", "Text_No",
                    sfxID: 10000
                    );

                // The message box callback passes true for the No choice, so true here means the
                // player declined.
                if (bCancel)
                {
                    yield break;
                }
            }

            // 파티에서 해제처리 필요
            if (UserDataManager.Instance().IsPartyMember(charInfo.id) == true)
            {
                CharacterInformation heroInfo = UserDataManager.Instance().charInfo[charInfo.id];
                // Heroes in the arena or guild arena defence party are refused outright. Any other
                // party membership can be released after the player confirms.
                if ( UserDataManager.Instance().IsInParty(PARTY_TYPE.ARENA_DEFENCE, heroInfo) )
                {
                    MessageBox.ShowOk("Text_FusionMtlArenaMember", delegatefunc: (delegate(bool r) { return; }));

                    yield break;
                }
                else if (UserDataManager.Instance().IsInParty(PARTY_TYPE.GUILD_ARENA_DEFENCE, heroInfo))
                {
                    MessageBox.ShowOk("Text_FusionMaterial_GuildWarDefencePartyMember", delegatefunc: (delegate (bool r) { return; }));

                    yield break;
                }

                bool bCancel = false;
                yield return MessageBox.ShowYesNo("Text_FusionMaterialPartyMemberRelease",
                    (delegate(bool r) { bCancel = r; }),
                    "Text_OK", "Text_Cancel",
                    sfxID: 10000
                    );

                if (bCancel == false)
                {
                    GameObject loading = UtilFunctions.GetLoadingProgress();
                    // The party is released on the server before the inventory slot drops its
                    // party mark and the loading indicator is removed.
                    yield return StartCoroutine(UserDataManager.Instance().ReleaseParty(charInfo.id));

                    heroInventory_Doc.SetJoinHeroSlot(charInfo.id, false);
                    loading.SendMessage("SetDestroy");
                }
                else
                {
                    yield break;
                }
            }

            if (WorldInventoryScript.IsFavoriteHero(charInfo.id) == true)
            {
                bool bCancel = false;
                yield return MessageBox.ShowYesNo("Text_RemoveFavoriteHero",
                    delegatefunc: (delegate(bool r) { bCancel = r; })
                    );

                if (bCancel == false)
                {
                    bool bSuccess = false;
                    GameObject loading = UtilFunctions.GetLoadingProgress();
                    yield return StartCoroutine(UserDataManager.Instance().ReleaseFavorite(charInfo.id,
                        delegate(bool b) { bSuccess = b; }
                        ));

                    loading.SendMessage("SetDestroy");

                    // If releasing the favorite fails, the hero is not placed.
                    if (bSuccess == false)
                        yield break;
                }
                else
                {
                    yield break;
                }
            }
        }

        selectedSlot.SetMaterial(charInfo);
        // Deactivating and reactivating the effect object restarts it for each new material.
        if (selectedSlot.injectEffectObj)
        {
            selectedSlot.injectEffectObj.SetActive(false);
            selectedSlot.injectEffectObj.SetActive(true);
        }

        heroInventory_Doc.SetSelectHeroStatus(charInfo.id, true, false, false, false);

        // The mix button appears only when this placement fills the last enabled slot.
        if (IsMixReady())
            mixOnObj.SetActive(true);
    }

    /// <summary>
    /// Handles a tap on a material slot. A filled slot gives its hero back to the inventory. An
    /// empty slot that still returns character info opens the condition popup with it.
    /// </summary>
    public void OnMaterialCondition(HeroSlot heroSlot)
    {
        var charInfo = heroSlot.GetCharacterInformation();

        if (charInfo == null)
            return;

        if (!heroSlot.isEmpty)
        {
            HeroMixMtlSlot mslot = GetSelectedMtlSlot(charInfo);
            if (mslot != null)
            {
                mslot.SetMaterial(null);
                heroInventory_Doc.SetSelectHeroStatus(charInfo.id, false, false, false, false);

                mixOnObj.SetActive(false);
            }

            return;
        }

        heroConditionPopup.gameObject.SetActive(true);
        heroConditionPopup.Initialize(charInfo);

        return;
    }

    public void OnMixHero()
    {
        StartCoroutine(ProcessMixHero());
    }

    /// <summary>
    /// Checks run in order: a target is selected, there is enough gold, and every enabled slot is
    /// filled. The checks happen before the player is asked to confirm. Material ids are sent to
    /// the server in slot order.
    /// </summary>
    private IEnumerator ProcessMixHero()
    {
        if (currentMixID == 0)
        {
            yield return MessageBox.ShowOk("Text_HeroMix_PleaseSelectMixHero", delegatefunc: delegate(bool b) { return; });
            yield break;
        }

        CHeroMixData mixHeroData = GameDataTable.Instance().GetHeroMixData(currentMixID);

        if (UserDataManager.Instance().userinfo.gold < mixHeroData.mixGold)
        {
            yield return MessageBox.ShowOk("Text_NotEnoughGold", delegatefunc: delegate(bool b) { return; });
            yield break;
        }

        UserDataManager userDataMgr = UserDataManager.Instance();

        tempMixCharIDs.Clear();
        foreach (HeroMixMtlSlot mtSlot in mtlSlots)
        {
            if (mtSlot.DISABLED)
                continue;

            if (mtSlot.Empty)
            {
                yield return MessageBox.ShowOk("Text_HeroMix_NotEnoughMaterials", delegatefunc: delegate(bool b) { return; });
                yield break;
            }

            CharacterInformation ci = mtSlot.CHARINFO;

            tempMixCharIDs.Add(ci.id);
        }

        bool bOk = false;

        yield return MessageBox.ShowYesNo("Text_HeroMix_HeroMix",
            (delegate(bool r) { bOk = !r; }),
            "Text_OK", "Text_Cancel",
            sfxID: 10000
            );

        if (!bOk)
            yield break;

        CharacterInformation retHero = null;
        yield return StartCoroutine(UserDataManager.Instance().HeroMix(currentMixID,
            tempMixCharIDs.ToArray(),
            delegate(CharacterInformation b) { retHero = b; }));

        // A null result means the server mix failed, and the screen is left unchanged.
        if (retHero == null)
            yield break;

        // When the result has vnum 802400 and the effect prefab is set, effects fly from each
        // filled slot to the mix button. The same target is then reselected so more mixes can
        // follow. Any other result plays the critical summon presentation and resets the screen.
        if (retHero.vnum == 802400 && mixEffectPrefab != null)
        {
            float duration = 0.0f;
            foreach (var slot in mtlSlots)
            {
                if (slot.Empty)
                    continue;

                GameObject go = UtilFunctions.MakeClone(mixEffectPrefab, true);
                UtilFunctions.SetParent(go, slot.gameObject);
                // Detaching after SetParent leaves the effect out of the slot's hierarchy, so it
                // is not changed by later slot updates.
                go.transform.parent = null;
                go.SetActive(true);

                GameObject moveEffectPrefab = UtilFunctions.FindChild(go, "UIEffect_Character_Exp_Up", true);
                if (moveEffectPrefab)
                {
                    GameObject moveEffect = UtilFunctions.MakeClone(moveEffectPrefab);
                    moveEffect.transform.parent = null;

                    TransformMove moveComp = moveEffect.GetComponent<TransformMove>();
                    if (moveComp != null)
                    {
                        moveComp.startPosition = go.transform.position;
                        moveComp.endPosition = mixOnObj.transform.position;

                        // The wait covers the slowest move. For example, durations of 0.5 and 0.8
                        // give 0.8 seconds. With no TransformMove found, the wait is 0.
                        duration = Mathf.Max(duration, moveComp.durationTime);
                    }

                    moveEffect.SetActive(true);
                }
            }

            yield return new WaitForSeconds(duration);
            if (mixedEffectObj != null)
            {
                mixedEffectObj.SetActive(false);
                mixedEffectObj.SetActive(true);
            }

            // 해당 혼합제단 몬스터를 다시 선택해야 함
            HeroSlot mixHero = lastShowMixHero;
            // Cleared first so OnMixHeroInfo treats the slot as a new selection instead of a
            // second tap, which would call Initialize.
            lastShowMixHero = null;
            OnMixHeroInfo(mixHero);
        }
        else if (retHero != null)
        {
            GameObject go = UtilFunctions.MakeClone(criticalSummonPrefab, true);
            if (go)
            {
                CriticalSummonScript script = go.GetComponent<CriticalSummonScript>();
                if (script)
                {
                    script.Initialize(retHero, null, SUMMON_TYPE.HERO_MIX);
                }
                go.SetActive(true);
            }

            MixProcessingAfter = true;
            Initialize();
        }
    }

    /// <summary>
    /// Clears the inventory's selection marks and sets them again for each hero placed in an
    /// enabled material slot.
    /// </summary>
    private void OnRefreshHeroes()
    {
        heroInventory_Doc.ClearSelectedInfo();

        foreach (HeroMixMtlSlot slot in mtlSlots)
        {
            if (slot.DISABLED || slot.Empty)
                continue;

            heroInventory_Doc.SetSelectHeroStatus(slot.CHARINFO.id, true, false, false, false);
        }
    }

    // 인벤 => 로비
    public void ToLobby()
    {
        WorldMapScript worldMapScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
        if (worldMapScript)
        {
            worldMapScript.CloseHeroMix();
        }
    }

    /// <summary>
    /// Works only with exactly 7 material slots and a non-null empty-slot array. Slots 5 and 6 and
    /// the empty-slot objects are shown or hidden together.
    /// </summary>
    protected void HiddenSlotOn()
    {
        if (mtlSlots.Length != 7)
        {
            return;
        }

        if (mtlEmptySlots == null)
        {
            return;
        }

        mtlSlots[5].gameObject.SetActive(true);
        mtlSlots[6].gameObject.SetActive(true);

        for (int i = 0; i < mtlEmptySlots.Length; ++i)
        {
            mtlEmptySlots[i].SetActive(true);
        }
    }

    protected void HiddenSlotOff()
    {
        if (mtlSlots.Length != 7)
        {
            return;
        }

        if (mtlEmptySlots == null)
        {
            return;
        }

        // The extra slots are emptied before they are hidden, so a hidden slot never holds a
        // material.
        mtlSlots[5].Initialize(null);
        mtlSlots[6].Initialize(null);

        mtlSlots[5].gameObject.SetActive(false);
        mtlSlots[6].gameObject.SetActive(false);

        for (int i = 0; i < mtlEmptySlots.Length; ++i)
        {
            mtlEmptySlots[i].SetActive(false);
        }
    }

    public void OnFavoriteMenu()
    {
        favoriteMenuPanel.SetActive(!favoriteMenuPanel.activeSelf);
    }

    public void OnNoFavorite()
    {
        selectedFavoriteIndex = -1;
        favoriteMenuPanel.SetActive(false);

        if (lastShowMixHero != null)
            StartCoroutine(ResetHeroes_co());
        else
            Initialize();
    }

    /// <summary>
    /// Reads the favorite number from the third '_'-separated part of the button name and converts
    /// it to a 0-based index. For example, a name like "A_B_3" gives index 2. A name with fewer
    /// than three parts, or a part that is not a number, throws.
    /// </summary>
    public void OnFavoriteSelect(UIButton button)
    {
        string[] names = button.name.Split('_');
        int index = int.Parse(names[2]) - 1;
        selectedFavoriteIndex = index;
        favoriteMenuPanel.SetActive(false);

        // With a target selected, the placed materials are reapplied under the new filter;
        // otherwise the whole screen is reset.
        if (lastShowMixHero != null)
            StartCoroutine(ResetHeroes_co());
        else
            Initialize();
    }

    /// <summary>
    /// Reselects the current target under the new favorite filter and puts the earlier materials
    /// back. The materials are saved first because OnMixHeroInfo reinitializes every material slot.
    /// </summary>
    private IEnumerator ResetHeroes_co()
    {
        HeroSlot lastHeroSlot = lastShowMixHero;
        lastShowMixHero = null;

        tempMaterials.Clear();

        for (int i = 0; i < mtlSlots.Length; ++i)
        {
            var slot = mtlSlots[i];
            if (slot.Empty)
                continue;

            if (slot.DISABLED)
                continue;

            tempMaterials.Add(slot.CHARINFO);
        }

        OnMixHeroInfo(lastHeroSlot);
        // Waits one frame so the rebuilt inventory's slots exist before they are searched.
        yield return null;

        HeroSlot[] heroSlots = heroInventory_Doc.GetComponentsInChildren<HeroSlot>();
        for (int i = 0; i < tempMaterials.Count; ++i)
        {
            var material = tempMaterials[i];
            bool finded = false;
            for (int j = 0; j < heroSlots.Length; ++j)
            {
                HeroSlot heroSlot = heroSlots[j];

                var heroSlotCharInfo = heroSlot.GetCharacterInformation();
                if (heroSlotCharInfo == null)
                    continue;

                if (heroSlotCharInfo.id == material.id)
                {
                    // A hero shown in the inventory goes through OnHero_co so the disabled check
                    // still applies. A hero hidden by the filter is placed directly with
                    // ProcessOnHero.
                    yield return StartCoroutine(OnHero_co(heroSlot, false));
                    finded = true;
                    break;
                }
            }

            if (!finded)
            {
                yield return StartCoroutine(ProcessOnHero(material, false));
            }
        }

        tempMaterials.Clear();
    }

    // 즐겨찾기 잠금 처리
    private void RefreshFavoriteLocks()
    {
        int firstLockedIndex = UserDataManager.Instance().FIRST_LOCKED_FAVORITE_SLOT_INDEX;
        for (int i = 0; i < favoriteLocks.Length; ++i)
        {
            var go = favoriteLocks[i];
            if (go == null)
                continue;

            bool bUnlock = i < firstLockedIndex;
            go.SetActive(!bUnlock);
        }
    }

    private void RefreshFavoriteMenuLabel(int favoriteIndex)
    {
        if (favoriteIndex == -1)
        {
            favoriteMenuLabel.text = Localization.Get("Text_FavoriteMenu");
        }
        else
        {
            // Shown 1-based, so index 0 reads "1".
            favoriteMenuLabel.text = (favoriteIndex + 1).ToString();
        }
    }

    /// <summary>
    /// Fills charInfos with every owned hero, then removes heroes missing from the selected
    /// favorite list. Returns false, with the full list kept, when the index has no favorite list.
    /// </summary>
    public bool MakeFavoriteCharInfos(ref List<CharacterInformation> charInfos)
    {
        UserDataManager userDataMgr = UserDataManager.Instance();

        charInfos.Clear();
        charInfos.AddRange(userDataMgr.charInfo.Values);

        // 전체 검색
        if (selectedFavoriteIndex == -1)
            return true;

        if (selectedFavoriteIndex >= userDataMgr.heroFavorites.Count)
            return false;

        System.Collections.Generic.List<long> heroFavorites = userDataMgr.heroFavorites[selectedFavoriteIndex];
        for (int i = 0; i < charInfos.Count; ++i)
        {
            CharacterInformation charInfo = charInfos[i];
            if (heroFavorites.Contains(charInfo.id))
                continue;

            // The index steps back after removal so the element shifted into position i is checked
            // too.
            charInfos.RemoveAt(i--);
        }

        return true;
    }
}
