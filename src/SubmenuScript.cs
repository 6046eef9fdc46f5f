/*
 * Drives a world-map submenu: Initialize sets each content button's lock overlay from
 * TutorialScript.IsLock and its "new" badge from UserDataManager flags. Button handlers either
 * show the lock text as a tooltip at the button or forward to WorldMapScript to open that screen.
 * The tower button opens a second selection panel whose three buttons pick the easy tower, the
 * hard tower or the culvert. The main overlays and badges are set only in Initialize, so it has to
 * run whenever the menu is shown.
 */
using UnityEngine;

public class SubmenuScript : MonoBehaviour
{
    /// <summary>
    /// Buttons used as tooltip anchors when their content is locked.
    /// </summary>
    public GameObject aranaObject;
    public GameObject soulObject;
    public GameObject propObject;
    public GameObject towerObject;
    public GameObject catObject;

    /// <summary>
    /// The first five overlays follow their own tutorial categories; StoreLock, CraftLock,
    /// HeroMixLock and WorldGachaLock share the ETC lock, while CashShopLock is only ever hidden.
    /// </summary>
    public GameObject aranaLook;
    public GameObject soulLook;
    public GameObject propLook;
    public GameObject towerLock;
    public GameObject catLock;
    public GameObject CashShopLock;
    public GameObject StoreLock;
    public GameObject CraftLock;
    public GameObject HeroMixLock;
    public GameObject WorldGachaLock;

    /// <summary>
    /// Badges shown when UserDataManager reports something new for that content.
    /// </summary>
    public GameObject ArenaNew;
    public GameObject SoulNew;
    public GameObject TowerOfExamNew;
    public GameObject CashShopNew;
    public GameObject StoreNew;

    #region Tower Select Submenu
    /// <summary>
    /// Panel opened by OnTowerOfExam, with one badge per tower mode.
    /// </summary>
    public GameObject TowerSelectObject;
    public GameObject TowerTopEasyNew;
    public GameObject TowerTopHardNew;
    public GameObject TowerBottomNew;
    #endregion

    public void Initialize()
    {
        // Only whether each category is locked matters here; the returned text is ignored.
        string tutorial_str;
        if(TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ARENA, out tutorial_str))
        {
            aranaLook.SetActive(true);
        }
        else
        {
            aranaLook.SetActive(false);
        }

        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.SOUL_DUNGEON, out tutorial_str))
        {
            soulLook.SetActive(true);
        }
        else
        {
            soulLook.SetActive(false);
        }

        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.PROP_DUNGEON, out tutorial_str))
        {
            propLook.SetActive(true);
        }
        else
        {
            propLook.SetActive(false);
        }

        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.TOWER_OF_EXAM, out tutorial_str))
        {
            towerLock.SetActive(true);
        }
        else
        {
            towerLock.SetActive(false);
        }

        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.CAT_DUNGEON, out tutorial_str ) )
        {
            catLock.SetActive( true );
        }
        else
        {
            catLock.SetActive( false );
        }

        // Cleared first so that the ETC check below is the only thing that can show them again;
        // the tower selection panel is also closed on every Initialize.
        CashShopLock.SetActive(false);
        StoreLock.SetActive(false);
        CraftLock.SetActive(false);
        HeroMixLock.SetActive(false);
        WorldGachaLock.SetActive(false);
        TowerSelectObject.SetActive(false);

        ArenaNew.SetActive(UserDataManager.Instance().HAS_ARENA_REWARD);
        SoulNew.SetActive(UserDataManager.Instance().CAN_PLAY_SOULDUNGEON);
        // One badge stands for both tower modes and the culvert.
        TowerOfExamNew.SetActive(UserDataManager.Instance().IS_TOWER_NEW || UserDataManager.Instance().IS_CULVERT_NEW);
        CashShopNew.SetActive(UserDataManager.Instance().userSummonResourceInformation.bScrollGet);
        StoreNew.SetActive(UserDataManager.Instance().IS_STOREREFRESH);

        // A single ETC lock covers all four of these overlays.
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ETC, out tutorial_str))
        {
            StoreLock.SetActive(true);
            CraftLock.SetActive(true);
            HeroMixLock.SetActive(true);
            WorldGachaLock.SetActive(true);

        }
        
        

    }

    /// <summary>
    /// A locked arena shows the lock text from IsLock in a tooltip at the button and stops there;
    /// if aranaObject is null the lock check is passed over and the arena opens.
    /// </summary>
    public void OnArena()
    {
        string tutorial_str;
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.ARENA, out tutorial_str) && aranaObject != null)
        {
            UtilFunctions.CreateTooltipBox(aranaObject.transform.position, tutorial_str, false, false, 0, 1.0f, 5f);
            return;
        }
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if(script != null)
        {
            script.OpenArena();
        }
    }

    /// <summary>
    /// Same pattern as OnArena, keyed on CAT_DUNGEON and anchored at catObject.
    /// </summary>
    public void OnGoldencat()
    {
        string tutorial_str;
        if( TutorialScript.IsLock( TutorialScript.LOCK_CATEGORY.CAT_DUNGEON, out tutorial_str ) && catObject != null )
        {
            UtilFunctions.CreateTooltipBox( catObject.transform.position, tutorial_str, false, false, 0, 1.0f, 5f );
            return;
        }
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if( script != null )
        {
            script.OpenGoldenCat();
        }
    }

    /// <summary>
    /// Same pattern as OnArena, keyed on SOUL_DUNGEON and anchored at soulObject.
    /// </summary>
    public void OnSoul()
    {
        string tutorial_str;
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.SOUL_DUNGEON, out tutorial_str) && soulObject != null)
        {
            UtilFunctions.CreateTooltipBox(soulObject.transform.position, tutorial_str, false, false, 0, 1.0f, 5f);
            return;
        }
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            script.OpenSoulDungeon();
        }
    }

    /// <summary>
    /// When unlocked, no screen opens directly; the selection panel appears and its badges are
    /// refreshed from IS_CULVERT_NEW and IS_TOWER_NEW.
    /// </summary>
    public void OnTowerOfExam()
    {
        string tutorial_str = string.Empty;
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.TOWER_OF_EXAM, out tutorial_str))
        {
            UtilFunctions.CreateTooltipBox(towerObject.transform.position, tutorial_str, false, false, 0, 1.0f, 5f);
            return;
        }

        TowerSelectObject.SetActive(true);

        if(TowerBottomNew != null)
        {
            TowerBottomNew.SetActive(UserDataManager.Instance().IS_CULVERT_NEW);
        }

        // Both top modes share the IS_TOWER_NEW flag.
        if (TowerTopEasyNew != null)
        {
            TowerTopEasyNew.SetActive(UserDataManager.Instance().IS_TOWER_NEW);
        }

        if (TowerTopHardNew != null)
        {
            TowerTopHardNew.SetActive(UserDataManager.Instance().IS_TOWER_NEW);
        }
    }

    #region Tower Select Submenu
    /// <summary>
    /// Forwards straight to WorldMapScript; the tower lock was already checked when the panel was
    /// opened.
    /// </summary>
    public void OnTowerOfExam_Top_Easy()
    {
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            script.OpenTowerOfExam(DUNGEON_DIFFICULTY.EASY);
        }
    }

    public void OnTowerOfExam_Top_Hard()
    {
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            script.OpenTowerOfExam(DUNGEON_DIFFICULTY.HARD);
        }
    }

    public void OnTowerOfExam_Down()
    {
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            script.OpenCulvert();
        }
    }

    public void OnClose_TowerSelect()
    {
        if (TowerSelectObject)
        {
            TowerSelectObject.SetActive(false);
        }
    }
    #endregion Tower Select Submenu

    /// <summary>
    /// Same pattern as OnArena, keyed on PROP_DUNGEON and anchored at propObject.
    /// </summary>
    public void OnProp()
    {
        string tutorial_str;
        if (TutorialScript.IsLock(TutorialScript.LOCK_CATEGORY.PROP_DUNGEON, out tutorial_str) && propObject != null)
        {
            UtilFunctions.CreateTooltipBox(propObject.transform.position, tutorial_str, false, false, 0, 1.0f, 5f);
            return;
        }
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            script.OpenPropDungeon();
        }
    }

    /// <summary>
    /// This handler and the store, craft, hero mix and world gacha handlers below forward directly,
    /// with no tutorial lock check in this script.
    /// </summary>
    public void OnCashStore()
    {
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            // Opens the crystal shop on its SUMMON page, passing Worldmap_ShopFrom as the open
            // condition.
            script.OpenCrystalShop(CrystalShopScript.OpendCondition.Worldmap_ShopFrom, CrystalShopScript.OpenPageType.SUMMON);
        }
    }

    public void OnStore()
    {
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            script.OpenStore();
        }
    }
    public void OnCraft()
    {
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            script.OpenCraft(CraftScript.BackTo.Lobby);
        }
    }
    public void OnHeroMix()
    {
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            script.OpenHeroMix();
        }
    }

    public void OnWorldGacha()
    {
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            script.OpenWorldGacha();
        }
    }

    /// <summary>
    /// Closing goes through WorldMapScript's CloseSubMenu rather than deactivating this object
    /// directly.
    /// </summary>
    public void OnClose()
    {
        WorldMapScript script = UtilFunctions.GetWorldMapScript();
        if (script != null)
        {
            script.CloseSubMenu();
        }
    }
}
