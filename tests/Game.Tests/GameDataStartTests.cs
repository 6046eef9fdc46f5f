using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CSDataLibrary;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class GameDataStartTests
{
    [Fact]
    public void StartLoadsEveryTableFromTheDownloadedBundlesAndTheTablesAnswerTheGamesRules()
    {
        GameStart.UseShippedData();
        bool started = false;
        List<string> errors = GameStart.CaptureErrors(delegate { started = GameStart.StartTables(); });

        Assert.Empty(errors);
        Assert.True(started, "the start did not reach loaded tables");
        GameDataTable table = GameDataTable.Instance();
        Assert.True(table.bInitialized);
        Assert.False(GameDataTable.PreventInitialize);
        Assert.True(File.Exists(Path.Combine(GameStart.PersistentDataPath, "table_Android.bundle.version")));

        // Joker 90103 (Ranged, AWAKEN 1) at star 3, level 5: absolute level 26 + 5 - 1 = 30 (starlevel star 3 minLevel 26);
        // stat = round(base * (1 + levelstate[30] 2.9 * Ranged 0.1) * (1 + WakeState01 0.1)).
        CharacterStatInfo joker = table.GetCharacterInfo(3, 90103, 5);
        Assert.Equal(177, joker.ATK);   // 125 * 1.29 * 1.1
        Assert.Equal(78, joker.DEF);    // 55 * 1.29 * 1.1
        Assert.Equal(1135, joker.HP);   // 800 * 1.29 * 1.1
        Assert.Equal(JOB_TYPE.Ranged, joker.Job);
        // heroexp row level 5, column star_3; the star's band holds levels 26..45, so 20 levels.
        Assert.Equal(1500, table.GetMaxExp(3, 5));
        Assert.Equal(20, table.GetStarMaxLevel(3, 0));

        // Stage 1-1 (DUNGEON, EASY): two waves in round order, the first of three monsters, the second of two.
        SWaveInfo[] waves = table.GetStageData(WORLD_TYPE.DUNGEON, 1, 1, DUNGEON_DIFFICULTY.EASY);
        Assert.Equal(new[] { 1, 2 }, waves.Select(w => w.waveRound).ToArray());
        Assert.Equal(new[] { 10101, 10102 }, waves.Select(w => w.waveNo).ToArray());
        Assert.Equal("001_Forest/Act01_Stage01", table.GetSceneName(WORLD_TYPE.DUNGEON, 1, 1, DUNGEON_DIFFICULTY.EASY));
        Assert.Equal(new[] { 900101, 900101, 900201 }, table.GetMonsterInfos(10101).Select(m => m.No).ToArray());
        Assert.Equal(new[] { SMonsterInfo.MonsterType.Normal, SMonsterInfo.MonsterType.Elite }, table.GetMonsterInfos(10102).Select(m => m.monsterType).ToArray());

        // Its reward: world_dungeon_proto 10101 (exp 100, gold 500, drop id 10101) and the four worlddropdata rows of 10101.
        WorldDungeonRewardData stage = table.GetWorldDungeonInfo(WORLD_TYPE.DUNGEON, 1, 1, DUNGEON_DIFFICULTY.EASY);
        Assert.Equal(100, stage.exp);
        Assert.Equal(500, stage.gold);
        Assert.Equal(10101, stage.drop_item01);
        List<CWorldDropData> drops = table.GetDropList(stage.drop_item01);
        Assert.Equal(new[] { REWARD_TYPE.GOLD, REWARD_TYPE.ITEM, REWARD_TYPE.RUNE, REWARD_TYPE.HERO }, drops.Select(d => d.RewardType01).ToArray());
        Assert.Equal(100, drops[0].RewardMinValue);
        Assert.Equal(200, drops[0].RewardMaxValue);
        Assert.Equal("801400", drops[3].RewardType02);
        Assert.Equal(2000, drops[3].PerValue);

        // The localization bundle's stage name for the stage's LevelName key.
        Assert.Equal("Forest Entrance", Localization.Get(table.GetStageName(WORLD_TYPE.DUNGEON, 1, 1, DUNGEON_DIFFICULTY.EASY)));
    }

    [Fact]
    public void DownloadFetchesOnlyTheBundlesMissingFromTheDevice()
    {
        GameStart.EnsureTables();
        AssetBundleManager abm = AssetBundleManager.Instance();
        string device = GameStart.NewTempFolder();
        Application.persistentDataPath = device;
        try
        {
            // A first start fetches every bundle of the manifest, named with the client version on the CDN.
            Assert.Equal(abm.buildVersion.bundles.Count, Download(abm).Count);

            // A second start with the same manifest: every bundle and its .version file are there.
            Assert.Empty(Download(abm));

            // A bundle file lost from the device is fetched again, alone.
            string table = Path.Combine(device, "table_Android.bundle");
            File.Delete(table);
            List<string> downloads = Download(abm);
            Assert.Single(downloads);
            Assert.Contains("/table_3.20000838_Android.bundle", downloads[0]);
            Assert.Equal(File.ReadAllBytes(CdnTableBundle()), File.ReadAllBytes(table));
        }
        finally { GameStart.DeleteFolder(device); }
    }

    static string CdnTableBundle()
    {
        return Path.Combine(GameStart.DataFolder(), "cdn", "table_3.20000838_Android.bundle");
    }

    static List<string> Download(AssetBundleManager abm)
    {
        bool success = false;
        List<string> downloads = new List<string>();
        Application.LogCallback hook = delegate (string condition, string stackTrace, LogType type)
        {
            if (condition.StartsWith("Download: ")) downloads.Add(condition);
        };
        Application.logMessageReceived += hook;
        try { Assert.True(GameStart.Run(abm.CheckAndDownloadBundles(delegate (bool s) { success = s; }, delegate (float progress, int i, int total, bool big) { }))); }
        finally { Application.logMessageReceived -= hook; }
        Assert.True(success);
        return downloads;
    }

    [Fact]
    public void BadRowsOfTheWaveAndMobTablesAreReportedAsTheirLoadersIntend()
    {
        GameStart.EnsureTables();
        string shipped = Path.Combine(GameStart.DataFolder(), "bundles", "table");
        string folder = GameStart.NewTempFolder();
        // Stage 1-2's first wave has an Act that is no number; mob group 10101 comes again after 10102.
        string waves = File.ReadAllText(Path.Combine(shipped, "wave_table.csv")).Replace("DUNGEON,1,2,1,1,", "DUNGEON,x,2,1,1,");
        List<string> mobs = File.ReadAllLines(Path.Combine(shipped, "mob_table.csv")).ToList();
        mobs.Insert(3, mobs[1]);
        using (ZipArchive zip = ZipFile.Open(Path.Combine(folder, "table_Android.bundle"), ZipArchiveMode.Create))
        {
            Entry(zip, "wave_table.csv", waves);
            Entry(zip, "mob_table.csv", string.Join("\n", mobs));
        }

        GameDataTable table = GameDataTable.Instance();
        AssetBundleManager abm = AssetBundleManager.Instance();
        List<string> errors;
        try
        {
            Application.persistentDataPath = folder;
            errors = GameStart.CaptureErrors(delegate
            {
                Assert.True(GameStart.Run(abm.LoadGameDataTableBundle()));
                table.Initialize_WaveDataTable();
                table.Initialize_MobDataTable();
                Assert.True(GameStart.Run(abm.UnloadGameDataTableBundle()));
            });

            // The wave row is logged and skipped; the rows after it still load.
            Assert.Equal(new[] { 2 }, table.GetStageData(WORLD_TYPE.DUNGEON, 1, 2, DUNGEON_DIFFICULTY.EASY).Select(w => w.waveRound).ToArray());
            Assert.Equal(2, table.GetStageData(WORLD_TYPE.DUNGEON, 1, 3, DUNGEON_DIFFICULTY.EASY).Length);
            // The repeated mob group is logged and skipped: the groups before and after it stay.
            Assert.NotNull(table.GetMonsterInfos(10102));
            Assert.NotNull(table.GetMonsterInfos(10201));
        }
        finally
        {
            // The shipped tables again, for the other tests.
            File.Copy(CdnTableBundle(), Path.Combine(folder, "table_Android.bundle"), true);
            Assert.True(GameStart.Run(abm.LoadGameDataTableBundle()));
            Assert.True(GameStart.Run(table.InitializeAllAsync(delegate (float progress) { })));
            Assert.True(GameStart.Run(abm.UnloadGameDataTableBundle()));
            GameStart.DeleteFolder(folder);
        }
        Assert.Equal(2, errors.Count);
        Assert.Contains("FormatException", errors[0]);
        Assert.StartsWith("Error: mob_table.csv ID:10101 is duplicated", errors[1]);
        Assert.Equal(2, table.GetStageData(WORLD_TYPE.DUNGEON, 1, 2, DUNGEON_DIFFICULTY.EASY).Length);
    }

    static void Entry(ZipArchive zip, string name, string text)
    {
        using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
            writer.Write(text);
    }
}
