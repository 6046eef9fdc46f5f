using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

// The game's start-up steps for the tests, in TitleScript's order (CheckGameVersion, InitializeProcess, LoginProcess),
// run on the player loop over the shipped data. Singletons live for the whole test process: tables are started once.
public static class GameStart
{
    public sealed class Runner : MonoBehaviour { }

    static string s_PersistentDataPath;
    static Runner s_Runner;

    /// <summary>The persistentDataPath of the last start (bundles and .version files are there).</summary>
    public static string PersistentDataPath { get { return s_PersistentDataPath; } }

    // This process's temp folders live under <temp>/GameTests/<process id>/; those of ended runs are removed here.
    static readonly string s_TempRoot = Path.Combine(Path.GetTempPath(), "GameTests");
    static readonly string s_ProcessTemp = Path.Combine(s_TempRoot, Process.GetCurrentProcess().Id.ToString());

    static GameStart()
    {
        if (Directory.Exists(s_TempRoot))
        {
            foreach (string folder in Directory.GetDirectories(s_TempRoot))
            {
                int id;
                if (int.TryParse(Path.GetFileName(folder), out id) && id != Process.GetCurrentProcess().Id && !Running(id))
                    DeleteFolder(folder);
            }
        }
        AppDomain.CurrentDomain.ProcessExit += delegate { DeleteFolder(s_ProcessTemp); };
    }

    static bool Running(int id)
    {
        try { using (Process p = Process.GetProcessById(id)) return !p.HasExited; }
        catch (ArgumentException) { return false; }
    }

    public static void DeleteFolder(string folder)
    {
        try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    /// <summary>The checkout's data folder (Resources, the bundles' sources, the CDN).</summary>
    public static string DataFolder([CallerFilePath] string thisFile = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "data"));
    }

    /// <summary>The engine reads Resources (server.json, prefabs) from the checkout's data folder; frames run on this thread.</summary>
    public static void UseShippedData()
    {
        Resources.DataRoot = DataFolder();
        PlayerLoop.RunFrame();
    }

    public static string NewTempFolder()
    {
        string folder = Path.Combine(s_ProcessTemp, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Errors, exceptions and failed asserts logged through the engine while the action runs.</summary>
    public static List<string> CaptureErrors(Action action)
    {
        List<string> errors = new List<string>();
        Application.LogCallback hook = delegate (string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                errors.Add(type + ": " + condition + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace));
        };
        Application.logMessageReceived += hook;
        try { action(); }
        finally { Application.logMessageReceived -= hook; }
        return errors;
    }

    /// <summary>
    /// Runs the routine as a coroutine until it ends (under a UI root when no scene is loaded); a message box that waits
    /// for the player is answered with its visible button's handler (OnQuit: the OK of ShowOk). False when it has not
    /// ended within maxFrames (e.g. it threw: the loop logs it).
    /// </summary>
    public static bool Run(IEnumerator routine, int maxFrames = 5000)
    {
        bool done = false;
        GameObject uiRoot = MakeUIRoot();
        GameObject go = new GameObject("TestRunner");
        UnityEngine.Object.DontDestroyOnLoad(go);
        s_Runner = go.AddComponent<Runner>();
        s_Runner.StartCoroutine(Wrap(routine, delegate { done = true; }));
        for (int i = 0; i < maxFrames && !done; i++)
        {
            PlayerLoop.RunFrame();
            MessageBox box = UnityEngine.Object.FindObjectOfType<MessageBox>();
            if (box != null)
                UICamera.Notify(box.gameObject, box.quitButton.activeSelf ? "OnQuit" : "OnRetry", null);
            // Requests off the main thread (file reads through WWW) get real time, as in the host.
            System.Threading.Thread.Sleep(1);
        }
        UnityEngine.Object.Destroy(go);
        UnityEngine.Object.Destroy(uiRoot);
        PlayerLoop.RunFrame();
        return done;
    }

    static IEnumerator Wrap(IEnumerator routine, Action onDone)
    {
        yield return GameStart.Routine(routine);
        onDone();
    }

    static Coroutine Routine(IEnumerator routine)
    {
        return s_Runner.StartCoroutine(routine);
    }

    /// <summary>
    /// A UI root as the Title scene has (message boxes and the loading indicator go under it) when no scene is loaded;
    /// the caller destroys the one made here.
    /// </summary>
    static GameObject MakeUIRoot()
    {
        return GameObject.Find("UI Root") == null && GameObject.Find("UI Root (2D)") == null ? new GameObject("UI Root") : null;
    }

    /// <summary>
    /// The start up to loaded tables, as TitleScript does it: settings (AssetBundleManager.Instance reads server.json),
    /// the CDN manifest, the download into a fresh persistentDataPath, the common bundle, the localization table and
    /// GameDataTable.InitializeAllAsync from the table bundle. True when every step ended.
    /// </summary>
    public static bool StartTables()
    {
        UseShippedData();
        if (s_PersistentDataPath != null)
            DeleteFolder(s_PersistentDataPath);
        s_PersistentDataPath = NewTempFolder();
        Application.persistentDataPath = s_PersistentDataPath;
        return Run(StartTablesRoutine());
    }

    static IEnumerator StartTablesRoutine()
    {
        AssetBundleManager abm = AssetBundleManager.Instance();
        yield return Routine(abm.GetBuildVersion());
        bool downloaded = false;
        yield return Routine(abm.CheckAndDownloadBundles(delegate (bool success) { downloaded = success; }, delegate (float progress, int i, int total, bool big) { }));
        if (!downloaded)
            throw new Exception("CheckAndDownloadBundles failed");
        yield return Routine(abm.Startup());

        GameDataTable.PreventInitialize = true;
        yield return Routine(abm.LoadLocalizationTable(delegate (GameObject prefab)
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
            go.GetComponent<LocalizationTable>().InitializeLocalization();
            UnityEngine.Object.Destroy(go);
        }));
        yield return Routine(abm.UnloadLocalizationTableBundle());
        yield return Routine(abm.LoadGameDataTableBundle());
        yield return Routine(GameDataTable.Instance().InitializeAllAsync(delegate (float progress) { }));
        yield return Routine(abm.UnloadGameDataTableBundle());
        GameDataTable.PreventInitialize = false;
    }

    /// <summary>Starts the tables once per process (again only if another test threw the loaded tables away).</summary>
    public static void EnsureTables()
    {
        UseShippedData();
        if (!GameDataTable.Instance().bInitialized && !StartTables())
            throw new Exception("the start did not reach loaded tables");
    }

    /// <summary>TitleScript.LoginProcess's login in guest mode: Login(SystemInfo.deviceName, true, null, callback).</summary>
    public static bool Login()
    {
        EnsureTables();
        bool logged = false;
        if (!Run(UserDataManager.Instance().Login(SystemInfo.deviceName, true, null, delegate (bool isLogged) { logged = isLogged; })))
            throw new Exception("Login did not end");
        return logged;
    }
}
