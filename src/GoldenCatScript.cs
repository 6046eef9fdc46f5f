/*
 * Builds the golden cat dungeon list and forwards a chosen entry to the world map. Initialize
 * starts a coroutine that waits for world data from the user data manager and reads the dungeon
 * rows from the data table. It then replaces the old list slots with one clone of the template
 * slot per row and repositions the grid and scroll view. OnEnterGoldenCat and OnClose both reach
 * the world map script: the first opens a battle info panel and the second closes this view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CSProtocol;
using CSCommonlib;
using CSDataLibrary;

public class GoldenCatScript : MonoBehaviour 
{
    public UIScrollView scrollView;
    public UIGrid listGrid;
    public DungeonListBaseSlot listBase;
    public WORLD_TYPE dungeonType = WORLD_TYPE.GOLDENCAT;

    public void Initialize()
    {
        StartCoroutine(IntializeProcess());
    }

    protected IEnumerator IntializeProcess()
    {
        GameObject loading = UtilFunctions.GetLoadingProgress();
        yield return StartCoroutine(UserDataManager.Instance().GetWorldInfo(WORLD_TYPE.GOLDENCAT));
        WorldDungeonRewardData[] allGoldencatDungeon = GameDataTable.Instance().GetDungeonInfos(WORLD_TYPE.GOLDENCAT);
        // The template is activated first so its clones start active. Because it is active, the
        // child search below also returns it, which is why the loop skips it.
        listBase.gameObject.SetActive(true);
        DungeonListBaseSlot[] oldSlots = GetComponentsInChildren<DungeonListBaseSlot>();
        foreach (DungeonListBaseSlot oldSlot in oldSlots)
        {
            if (oldSlot == listBase)
                continue;

            // The slot is hidden first so it drops out of the list right away, since Destroy only
            // takes effect at the end of the frame.
            oldSlot.gameObject.SetActive(false);
            Destroy(oldSlot.gameObject);
        }

        foreach (WorldDungeonRewardData info in allGoldencatDungeon)
        {
            GameObject newSlot = UtilFunctions.MakeClone(listBase.gameObject);
            DungeonListBaseSlot goldenCat = newSlot.GetComponent<DungeonListBaseSlot>();
            goldenCat.Initialize(info);
        }
        listBase.gameObject.SetActive(false);
        listGrid.repositionNow = true;
        scrollView.ResetPosition();
        loading.SendMessage("SetDestroy");
        UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_GOLDENCAT);
    }

    public void OnEnterGoldenCat(DungeonListBaseSlot dungeonInfo)
    {
        // Entries with act 0 are ignored. Any other act opens the battle info with the slot's
        // world, act, stage and difficulty, plus its difficulty label text.
        if (dungeonInfo.dungeonData.act == 0)
            return;

        GameObject guiRoot = UtilFunctions.GetUIRoot();

        if(guiRoot != null)
        {
            WorldMapScript world = guiRoot.GetComponent<WorldMapScript>();
            if (world)
                world.OpenBattleInfo(dungeonInfo.dungeonData.world, dungeonInfo.dungeonData.act, dungeonInfo.dungeonData.stage, dungeonInfo.dungeonData.difficulty, dungeonInfo.difficulty.text);
        }
    }

    public void OnClose()
    {
        WorldMapScript world = UtilFunctions.GetWorldMapScript();
        if (world != null)
        {
            world.CloseGoldenCat();
        }
    }
}
