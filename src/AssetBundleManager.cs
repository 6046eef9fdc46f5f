/*
 * Loads, caches and unloads Unity asset bundles, and keeps the local bundle files in sync with a
 * manifest on the CDN. A single persistent instance reads server settings from a resource.
 * GetBuildVersion fetches the manifest, CheckAndDownloadBundles downloads stale files, and the
 * loader coroutines then open bundles from the persistent data path, chosen by each entry's
 * compression and load type. A processingCount gate runs some loaders one at a time. Scene loads
 * are queued in asyncOperations, and LateUpdate and the pause handler only free memory when no
 * loads are running. When buildVersion is null, most loaders fall back to Resources or return
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;

using UnityEngine;

using BestHTTP;

using LitJson;
using Snappy;

public class AssetBundleManager : MonoBehaviour
{
    public enum E_BundleCompressedType
    {
        None		= 0,
        UnCompressed = 1,
        Snappy = 2,
        LZMA = 3,
    }

    public enum E_BundleLoadType
    {
        None		= 0,
        Memory = 1,
        File = 2,
    }

    /// <summary>
    /// Remote manifest. Null means bundles are not used: loaders skip bundle work and either read
    /// from Resources or hand back null.
    /// </summary>
    public BuildVersion     buildVersion;

    public ServerInfo serverInfo;

    /// <summary>
    /// Theme of the last scene loaded; a change of theme drops the theme bundles and the hero
    /// cache.
    /// </summary>
    string lastSceneTheme;

    AssetBundle levelCommon;
    AssetBundle bgmBundle;
    AssetBundle themeCommon;
    AssetBundle themeBundle;
    AssetBundle worldTextureCache;
    /// <summary>
    /// Counts running hero and scenario loads. Those loaders wait for it to reach zero, so they run
    /// one at a time, and LateUpdate and the pause handler free memory only when it is zero.
    /// </summary>
    int processingCount = 0;

	AssetBundle commonResourceAssetBundle;

    /// <summary>
    /// Scene loads started by LoadScene, paired with their theme; LateUpdate removes each one once
    /// it has been activated and is done.
    /// </summary>
    List<KeyValuePair<AsyncOperation, string>> asyncOperations = new List<KeyValuePair<AsyncOperation, string>>();

    private struct HeroInfo
    {
        public GameObject prefab;
    }


    /// <summary>
    /// Static, so deferred unload requests from any caller count toward the same batch of ten.
    /// </summary>
    static int pendingUnloadUnusedAssetsCount = 0;

    AssetBundle commonBundle;

    AssetBundle gameDataTableBundle;

    /// <summary>
    /// Up to 10 hero prefabs kept by name, so LoadHero and LoadHeros can skip reopening a heroes
    /// bundle.
    /// </summary>
    Cache<HeroInfo> heroPrefabCache = new Cache<HeroInfo>(10);

    /// <summary>
    /// Icon and face textures keyed by lowercase asset name; filled by PreLoadIconAssets and read
    /// by GetIcon.
    /// </summary>
    Dictionary<string, Texture> commonTextures = new Dictionary<string, Texture>();
    AssetBundle localAssetBundle;

    static string asset_bundle_mrg_key = "AssetBundleManagerObject";
    /// <summary>
    /// Looks the object up first in the CHGlobalGO registry, then by name in the scene. Only when
    /// both fail does it create the object, load the server info, keep the object across scene
    /// loads and register it.
    /// </summary>
    public static AssetBundleManager Instance()
    {
        GameObject obj = CHGlobalGO.Instance().GetGlobalGO(asset_bundle_mrg_key);
        if (null == (obj))
        {
            obj = GameObject.Find(asset_bundle_mrg_key);
            if (obj == null)
            {
                obj = new GameObject(asset_bundle_mrg_key);
                var script = obj.AddComponent<AssetBundleManager>();
                script.LoadServerInfo();
                DontDestroyOnLoad(obj);

                CHGlobalGO.Instance().SetGlobalGO(asset_bundle_mrg_key, obj);
                Debug.Log("Initialize AssetBundleManager!");
            }
        }
        return obj.GetComponent<AssetBundleManager>();
    }

    /// <summary>
    /// Like the other getters below, returns an empty string rather than throwing while serverInfo
    /// is null.
    /// </summary>
    public string cdnUrl {
        get { return serverInfo == null ? string.Empty : serverInfo.CDN; }
    }

    public string apkUrl {
        get { return serverInfo == null ? string.Empty : serverInfo.APK; }
    }

    public string serverUrl {
        get { return serverInfo == null ? string.Empty : serverInfo.GameServer; }
    }

    public string reporterUrl {
        get { return serverInfo == null ? string.Empty : serverInfo.BugReporter; }
    }

    public string cafeUrl {
        get { return serverInfo == null ? string.Empty : serverInfo.CafeURL; }
    }

    public string chatUrl {
        get { return serverInfo == null ? string.Empty : serverInfo.ChatServerURL; }
    }

    public string pushId {
        get { return serverInfo == null ? string.Empty : serverInfo.PushID; }
    }

    public string iabPublicKey
    {
        get { return serverInfo == null ? string.Empty : serverInfo.IabPublicKey; }
    }

    public string storeCd
    {
        // Falls back to "google" both when serverInfo is null and when its storeCd is empty,
        // matching ClientKeyInfo.GetPlatformName.
        get { return serverInfo == null ? "google" : (string.IsNullOrEmpty(serverInfo.storeCd) ? "google": serverInfo.storeCd); }
    }

    [Obsolete("Deprecated", true)]
    public string communityBoardUrl {
        get { return serverInfo == null ? string.Empty : serverInfo.CommunityBoard; }
    }

    public string versionUrl {
        get { return serverInfo == null ? string.Empty : serverInfo.VersionURL; }
    }

    public bool devMode {
        get { return serverInfo == null ? false : serverInfo.DevMode; }
    }

    /// <summary>
    /// True only on the iPhone player when serverUrl equals one fixed address exactly; LoadBytesJPG
    /// then uses a separate bundle.
    /// </summary>
    public bool IsIOSDev
    {
        get {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (serverUrl.Equals("http://qa.gameserver.example/GameServer/index.php"))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }

    /// <summary>
    /// Platform is "ANDROID" or "IOS" on those players and "WINDOWS" on every other platform; the
    /// user lookup runs even when serverInfo is null.
    /// </summary>
    public string csUrl
    {
		get {
			string platform = "WINDOWS";
			if (Application.platform == RuntimePlatform.Android)
			{
				platform = "ANDROID";
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				platform = "IOS";
			}
			string clientVer = GameVersion.MakeString();
			string kId = UserDataManager.Instance().userinfo.kId;
			
			return serverInfo == null ? string.Empty : string.Format(serverInfo.CSFormat, platform, clientVer, kId);
		}
    }

    public string noticeUrl
    {
		get { return serverInfo == null ? string.Empty : serverInfo.NoticeURL; }
    }

    /// <summary>
    /// Uses the same platform mapping as csUrl, filled into CouponFormat with the user's numeric
    /// guid.
    /// </summary>
    public string couponUrl
    {
        get {
            string platform = "WINDOWS";
            if (Application.platform == RuntimePlatform.Android)
            {
                platform = "ANDROID";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                platform = "IOS";
            }
            long guid = UserDataManager.Instance().userinfo.nfguid;

            return serverInfo == null ? string.Empty : string.Format(serverInfo.CouponFormat, platform, guid);
		}
    }

	public string clientLogUrl
	{
		get { return serverInfo == null ? string.Empty : serverInfo.ClientLogURL; }
	}

    /// <summary>
    /// Loads the bundles a scene needs, then starts the scene load with activation held back and
    /// hands the operation to readyAction. The caller must set allowSceneActivation itself to
    /// finish the switch.
    /// </summary>
    public IEnumerator LoadScene(string scene, Action<AsyncOperation> readyAction)
    {
        // A bare name reuses the last theme: with lastSceneTheme "forest", "Stage01" becomes
        // "forest/Stage01". With no last theme the name stays bare, and the scene name itself then
        // acts as the theme.
        if (scene.IndexOf('/') == -1 && lastSceneTheme != null) {
            scene = string.Format("{0}/{1}", lastSceneTheme, scene);
        }

        Debug.Log("loadScene: " + scene);

        // "forest/Stage01" splits into theme "forest" and scene "Stage01"; only the last part is
        // passed to LoadLevelAsync.
        var parts = scene.Split('/');
        if (0 < parts.Length) {
            scene = parts[parts.Length - 1];
        }

        if (buildVersion != null) {

            var theme = parts[0];
            // The old theme bundles are unloaded with true, which also destroys the assets loaded
            // from them, so the cached hero prefabs are cleared with them.
            if (lastSceneTheme != theme) {
                if (themeBundle) { themeBundle.Unload(true); themeBundle = null; }
                if (themeCommon) { themeCommon.Unload(true); themeCommon = null; }
                heroPrefabCache.Clear();

                PageDoorScript.NewProgressValue += 0.2F;
            }

            // Runs at once instead of being batched, so freed theme assets are gone before the new
            // bundles load.
            yield return StartCoroutine(UnloadUnusedAssets(true));

            // Each bundle is checked for null on its own, so bundles dropped by
            // MinimizingUsedMemory are loaded again even when the theme is unchanged.
            if (levelCommon == null) {
                yield return StartCoroutine(LoadAssetBundle("levels_common", 2.0F, delegate(AssetBundle assetBundle) {
                    levelCommon = assetBundle;
                }));
                PageDoorScript.NewProgressValue += 0.2F;
            }

            if (bgmBundle == null) {
                yield return StartCoroutine(LoadAssetBundle("bgm", 2.0F, delegate (AssetBundle assetBundle) {
                    bgmBundle = assetBundle;
                }));
                PageDoorScript.NewProgressValue += 0.2F;
            }

            if (themeCommon == null) {
                yield return StartCoroutine(LoadAssetBundle(theme + "_common", 2.0F, delegate (AssetBundle assetBundle) {
                    themeCommon = assetBundle;
                }));
                PageDoorScript.NewProgressValue += 0.2F;
            }

            if (themeBundle == null) {
                yield return StartCoroutine(LoadAssetBundle(theme, 2.0F, delegate (AssetBundle assetBundle) {
                    themeBundle = assetBundle;
                }));
            }

            lastSceneTheme = theme;
        }

        var asyncOp = Application.LoadLevelAsync(scene);
        // Held back so the caller decides when to switch; LateUpdate only removes operations whose
        // activation was allowed.
        asyncOp.allowSceneActivation = false;
        asyncOperations.Add(new KeyValuePair<AsyncOperation, string>(asyncOp, parts[0]));

        // Set to full after the separate 0.2 steps above, whatever their sum was.
        PageDoorScript.NewProgressValue = 1.0F;
        readyAction.Invoke(asyncOp);
    }

    /// <summary>
    /// Opens the bgm bundle once and keeps it open, so later calls only load the clip. Passes null
    /// when bundles are not in use or the bundle failed to load.
    /// </summary>
    public IEnumerator LoadBGM(string bgm, System.Action<AudioClip> loadedBGM)
    {
        AudioClip loadedAudioClip = null;

        if (buildVersion != null)
        {
            if (bgmBundle == null)
            {
                yield return StartCoroutine(LoadAssetBundle("bgm", 1.5F, delegate (AssetBundle assetBundle)
                {
                    bgmBundle = assetBundle;
                }));

                yield return StartCoroutine(UnloadUnusedAssets());
            }

            if (bgmBundle)
            {
                loadedAudioClip = bgmBundle.Load(bgm) as AudioClip;
            }
        }

        loadedBGM.Invoke(loadedAudioClip);
    }

    /// <summary>
    /// Takes the part after the first underscore plus "Stage01" as the prefab name, so
    /// "world_forest" gives "forestStage01". The theme must contain an underscore. Opens a separate
    /// copy of the theme's common bundle when the theme differs or none is held; Unload(false)
    /// closes it but keeps the loaded prefab.
    /// </summary>
    public IEnumerator LoadThemePrefab(string theme, System.Action<GameObject> onPrefab)
    {
        GameObject prefab = null;
        var prefabName = theme.Split('_')[1] + "Stage01";

        if (buildVersion != null)
        {
            if (lastSceneTheme != theme || themeCommon == null)
            {
                yield return StartCoroutine(LoadAssetBundle(theme + "_common", 1.0F, delegate (AssetBundle assetBundle)
                {
                    prefab = assetBundle.Load(prefabName) as GameObject;
                    assetBundle.Unload(false);
                }));

                yield return StartCoroutine(UnloadUnusedAssets());
            }
            else if (themeCommon)
            {
                prefab = themeCommon.Load(prefabName) as GameObject;
            }
        }
        onPrefab.Invoke(prefab);
    }

    /// <summary>
    /// Turns every H and C into a space, trims, then parses the text before the first underscore
    /// and divides by 1000. For "H1005_02" that is "1005_02", then 1005, then key 1, which selects
    /// bundle "heroes1". Returns -1 when the text cannot be parsed.
    /// </summary>
    public static int HeroShadKey(string prefabName)
    {
        prefabName = prefabName.Replace("H", " ").Trim().Replace("C", " ").Trim();

        int shad_key = -1;
        int heroNo = 0;
        if (int.TryParse(prefabName.Split('_')[0], out heroNo)) {
            shad_key = heroNo / 1000;
        }
        return shad_key;
    }

    /// <summary>
    /// Gives the suffix added to bundle names: Windows editor and player map to
    /// "StandaloneWindows", iPhone to "iOS", and any other platform to its enum name, such as
    /// "Android".
    /// </summary>
    public static string PlatformString(RuntimePlatform platform)
    {
        switch (platform)
        {
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.WindowsPlayer:
                return "StandaloneWindows";

            case RuntimePlatform.IPhonePlayer:
                return "iOS";
        }

        return platform.ToString();
    }

    public int ProcessingCount {
        get { return processingCount; }
    }

    /// <summary>
    /// True only when a gated loader is running and a scene load is also pending.
    /// </summary>
    public bool IsLoading {
        get { return 0 < ProcessingCount && 0 < asyncOperations.Count; }
    }

    /// <summary>
    /// Opens a bundle synchronously and passes it to the callback. Returns false only when decoding
    /// fails. An unknown name is logged and returns true without calling the callback, so callers
    /// must check what the callback set.
    /// </summary>
    public bool LoadAssetBundleImmediate(string bundleName, System.Action<AssetBundle> onAssetBundle, byte[] loadedData = null)
    {
        AssetBundle assetBundle = null;

        // "heroes1" on Android becomes "heroes1_Android", the name the manifest is searched for.
        bundleName += "_" + PlatformString(Application.platform);

        float startTime = Time.realtimeSinceStartup;

        // Matches case-insensitively, because manifest names and requested names may differ in
        // case.
        BuildAssetBundleInfo bundle = buildVersion.bundles.Find(delegate (BuildAssetBundleInfo info) {
            return info.bundleName.ToLower() == bundleName.ToLower();
        });

        if (bundle != null)
        {
            string url = bundleName;

            if (bundle.type == BuildAssetBundleInfo.BundleType.Prefabs)
            {
                url = url + ".bundle";
            }
            else if (bundle.type == BuildAssetBundleInfo.BundleType.Scene)
            {
                url = url + ".scenes";
            }

            string filepath = PlatformScript.GetPersistentDataPath() + "/" + url;
            Debug.Log(string.Format("Try AssetBundleImmediateLoad -> CompressedType [{0}], LoadType [{1}]", bundle.compressedType.ToString(), bundle.loadType.ToString()));
            // Snappy bundles go through SnappyHelper with their load type; every other type goes
            // through CreateBundleImmediateFromType.
            if (bundle.compressedType == E_BundleCompressedType.Snappy)
            {
                assetBundle = SnappyHelper.CreateFromType(bundle.loadType, filepath);
            }
            else
            {
                assetBundle = CreateBundleImmediateFromType(bundle.compressedType, bundle.loadType, filepath);
            }

            // On failure the loading screen is removed and a message is shown. The file is deleted
            // and level 1 loaded only when the message is confirmed, so a fresh download happens
            // on the next sync.
            if ((null == assetBundle))
            {
                var loadingPageDoor = GameObject.Find("Loading_PageDoor");
                if (loadingPageDoor != null)
                {
                    Destroy(loadingPageDoor);
                }
                Debug.LogError("[LoadAssetBundleImmediate]Text_AssetFileNotFound " + bundleName);
                MessageBox.ShowOk("Text_AssetFileNotFound:", (b) => {
                    File.Delete(filepath);
                    Application.LoadLevel(1);
                });
                return false;
            }

            Debug.Log(string.Format("[AssetBundle] Loaded. {0} : {1} s", bundleName, (Time.realtimeSinceStartup - startTime)));
            onAssetBundle.Invoke(assetBundle);

        }
        else
        {
            Debug.Log(string.Format("Do Not BundleManage, Check BundleName -> [{0}]", bundleName));
            Debug.Log(string.Format("[LoadAssetBundleImmediate] Failed to load the BundleName [{0}]", bundleName));
        }
        return true;
    }

    /// <summary>
    /// Coroutine version of the loader. It can read LZMA bundles through WWW, and it waits for the
    /// message box before it deletes the file and returns to level 1. On failure the callback is
    /// never called.
    /// </summary>
    public IEnumerator LoadAssetBundle(string bundleName, float priority, Action<AssetBundle> onAssetBundle)
    {
        AssetBundle assetBundle = null;

        bundleName += "_" + PlatformString(Application.platform);

        float startTime = Time.realtimeSinceStartup;

        BuildAssetBundleInfo bundle = buildVersion.bundles.Find(delegate (BuildAssetBundleInfo info) {
            return info.bundleName.ToLower() == bundleName.ToLower();
        });

        if (bundle != null)
        {
            string url = bundleName;

            if (bundle.type == BuildAssetBundleInfo.BundleType.Prefabs) {
                url = url + ".bundle";
            }
            else if (bundle.type == BuildAssetBundleInfo.BundleType.Scene) {
                url = url + ".scenes";
            }

            string filepath = PlatformScript.GetPersistentDataPath() + "/" + url;
            Debug.Log(string.Format("Try AssetBundleLoad -> CompressedType [{0}], LoadType [{1}]", bundle.compressedType.ToString(), bundle.loadType.ToString()));
            if (bundle.compressedType == E_BundleCompressedType.Snappy)
            {
                assetBundle = SnappyHelper.CreateFromType(bundle.loadType, filepath);
            }
            else if (bundle.compressedType == E_BundleCompressedType.LZMA)
            {
                if (bundle.loadType == E_BundleLoadType.None)
                {
                    string localUrl = "file://" + filepath;
                    Debug.Log(localUrl);
                    WWW wwwAssetBundle = new WWW(localUrl);
                    yield return wwwAssetBundle;
                    assetBundle = wwwAssetBundle.assetBundle;
                    wwwAssetBundle.Dispose();
                    wwwAssetBundle = null;
                }
                else
                {
                    assetBundle = _createAssetFromMemory(filepath);
                }
            }
            else if (bundle.compressedType == E_BundleCompressedType.UnCompressed)
            {
                if (bundle.loadType == E_BundleLoadType.Memory) {
                    assetBundle = _createAssetFromMemory(filepath);
                }
                else
                {
                    assetBundle = AssetBundle.CreateFromFile(filepath);
                }
            }

            // A None compressed type matches none of the branches above, so it always ends here
            // with a null bundle.
            if ((null == assetBundle))
            {
                Debug.Log("Failed to load " + filepath);

                GameObject loadingPageDoor = GameObject.Find("Loading_PageDoor");
                if (loadingPageDoor != null)
                {
                    Destroy(loadingPageDoor);
                }

                yield return MessageBox.ShowOk("Text_AssetFileNotFound", (b) => { });

                File.Delete(filepath);
                Application.LoadLevel(1);
                yield break;
            }

            Debug.Log(string.Format("[AssetBundle] Loaded. {0} : {1} s", bundleName, (Time.realtimeSinceStartup - startTime)));
            onAssetBundle.Invoke(assetBundle);

        }
        else
        {
            Debug.Log(string.Format("Do Not BundleManage, Check BundleName -> [{0}]", bundleName));
            Debug.Log(string.Format("[LoadAssetBundle] Failed to load the BundleName [{0}]", bundleName));
        }

        yield return null;
    }

    public bool PRELOADICON_COMPLETED
    {
        get;
        set;
    }

    /// <summary>
    /// Loads every texture from the "icon" bundle and then the "face" bundle into commonTextures,
    /// keyed by lowercase name. The first texture with a name wins and later ones only log a
    /// warning. The completion flag is not set if the icon bundle is missing.
    /// </summary>
    public IEnumerator PreLoadIconAssets()
    {
        commonTextures.Clear();

        if (buildVersion != null) {

            AssetBundle iconBundle = null;
            yield return StartCoroutine(LoadAssetBundle("icon", 1.0F, delegate (AssetBundle bundle) {
                iconBundle = bundle;
            }));

            if (iconBundle == null) {
                Debug.Log("[PreLoadIconAssets] icon bundle is not found!");
                yield break;
            }

            UnityEngine.Object[] icons = iconBundle.LoadAll(typeof(Texture));
            foreach (var v in icons)
            {
                if (!commonTextures.ContainsKey(v.name.ToLower()))
                {
                    commonTextures.Add(v.name.ToLower(), v as Texture);
                }
                else
                {
                    Debug.LogWarning("[PreLoadIconAssets]" + v.name + " is already exsists.");
                }
            }

            // Unload(false) closes the bundle but keeps the textures just loaded, which stay
            // referenced from commonTextures.
            iconBundle.Unload(false);

            AssetBundle faceBundle = null;
            yield return StartCoroutine(LoadAssetBundle("face", 1.0F, delegate(AssetBundle bundle) {
                faceBundle = bundle;
            }));

            UnityEngine.Object[] faces = faceBundle.LoadAll(typeof(Texture));
            foreach (var v in faces)
            {
                if (!commonTextures.ContainsKey(v.name.ToLower()))
                {
                    commonTextures.Add(v.name.ToLower(), v as Texture);
                }
                else
                {
                    Debug.LogWarning("[PreLoadIconAssets]" + v.name + " is already exsists.");
                }
            }

            faceBundle.Unload(false);

            yield return StartCoroutine(UnloadUnusedAssets());
        }

        // Set even when bundles are not used, so waiters are not blocked in that mode.
        PRELOADICON_COMPLETED = true;
        yield return null;
    }

    /// <summary>
    /// Reduces the name to a lowercase file name without its path or extension:
    /// "UI/Icons/Sword_01.png" becomes "sword_01", the key form PreLoadIconAssets stores.
    /// </summary>
    public Texture GetIcon(string iconName)
    {
        if (string.IsNullOrEmpty(iconName)) {
            return null;
        }

        iconName = iconName.ToLower();
        if (iconName.IndexOf('/') != -1)
        {
            var splits = iconName.Split('/');
            iconName = splits[splits.Length - 1];
        }

        if(iconName.IndexOf('.') != -1)
        {
            var splits = iconName.Split('.');
            iconName = splits[0];
        }

        if (commonTextures.ContainsKey(iconName))
        {
            return commonTextures[iconName];
        }
        else
        {
            Debug.LogWarning("[GetIcon] Not found icon : "+iconName);
        }


        return null;
    }

	/// <summary>
	/// Loads a named asset from the "commonresources" bundle, opened synchronously and kept in a
	/// field between calls. With bundles in use, the path and extension are stripped first. Without
	/// bundles the full path goes to Resources.LoadAssetAtPath. bOnce closes the bundle after this
	/// load.
	/// </summary>
	public T LoadCommonResource<T>(string resourceName, bool bOnce) where T : UnityEngine.Object
	{
        if(buildVersion != null)
        {
            if (resourceName.IndexOf('/') != -1)
            {
                var splits = resourceName.Split('/');
                resourceName = splits[splits.Length - 1];
            }

            if (resourceName.IndexOf('.') != -1)
            {
                var splits = resourceName.Split('.');
                resourceName = splits[0];
            }
        }

		T loadedResource = null;

        if (buildVersion != null) {
			if (commonResourceAssetBundle == null) {
				LoadAssetBundleImmediate("commonresources", inAB => {
					commonResourceAssetBundle = inAB;
				}, null);
				if (commonResourceAssetBundle == null) {
					Debug.LogError("[LoadCommonResource] assetBundle is null!");
					return null;
				}
			}
			loadedResource = commonResourceAssetBundle.Load(resourceName) as T;
		} else {
			loadedResource = Resources.LoadAssetAtPath<T>(resourceName);
		}

		// Runs in both modes; when no bundle is held it does nothing.
		if (bOnce == true)
		{
			ReleaseCommonResourceAssetBundle();
		}

		return loadedResource;
	}

	public void ReleaseCommonResourceAssetBundle()
	{
		if(commonResourceAssetBundle != null)
		{
			commonResourceAssetBundle.Unload (false);
			commonResourceAssetBundle = null;
		}
	}

	/// <summary>
	/// Unloads unused assets and forces GC. Non-immediate calls are only counted; the real work
	/// runs on the tenth pending call. An immediate call always runs and resets the count.
	/// </summary>
	public IEnumerator UnloadUnusedAssets(bool immediate = false)
    {
        if (!immediate)
        {
            pendingUnloadUnusedAssetsCount++;
            // Calls one to nine just return, because UnloadUnusedAssets is costly and many loaders
            // request it.
            if (10 > pendingUnloadUnusedAssetsCount) yield break;
        }

        float startTime = Time.realtimeSinceStartup;

        // Collecting before the unload frees managed references, so more assets count as unused;
        // the second collection clears what the unload released.
        System.GC.Collect();

        yield return Resources.UnloadUnusedAssets();

        System.GC.Collect();

        float unloadTime = Time.realtimeSinceStartup;

        Debug.Log(string.Format("UnloadUnusedAssets {0} (GC {1}, Pending {2})", Time.realtimeSinceStartup - startTime, Time.realtimeSinceStartup - unloadTime, pendingUnloadUnusedAssetsCount));

        pendingUnloadUnusedAssetsCount = 0;
    }

    /// <summary>
    /// Loads several hero prefabs, opening each heroes bundle at most once, and returns them in the
    /// order of heroNames. Names that repeat map to the same prefab, and names that fail map to
    /// null. NoCache skips adding new prefabs to the hero cache.
    /// </summary>
    public IEnumerator LoadHeros(string[] heroNames, Action<GameObject[]> loadedAction, bool NoCache = false)
    {
        Debug.Log("LoadHeros: " + string.Join(",", heroNames));

        // Waits for the other gated loaders; the check and the increment run in the same frame, so
        // no other coroutine can slip in between.
        while (0 < processingCount)
        {
            yield return null;
        }

        ++processingCount;

        foreach (string heroName in heroNames)
        {
            int shad_key = HeroShadKey(heroName);
            Debug.Log(heroName + " = " + shad_key);
        }

        var loadedPrefabs = new Dictionary<string, GameObject>();

        if (buildVersion != null)
        {
            // Sort by shad key
            var names = new List<string>(heroNames);
            // Sorting by key groups heroes of the same bundle: "H2001", "H1005", "H1010" become
            // keys 1, 1, 2, so heroes1 is opened once for two heroes, then heroes2.
            names.Sort(delegate (string a, string b) {
                return HeroShadKey(a).CompareTo(HeroShadKey(b));
            });

            AssetBundle lastAssetBundle = null;
            int lastShadKey = -1;

            for (int i = 0; i < names.Count; i++)
            {
                string name = names[i];

                if (loadedPrefabs.ContainsKey(name)) continue;

                GameObject prefab = null;

                if (heroPrefabCache.IsCached(name))
                {
                    prefab = heroPrefabCache.GetCache(name).prefab;
                }
                else
                {
                    int shadKey = HeroShadKey(name);
                    // A new bundle is opened only when the key changes; the old one is closed
                    // first, keeping at most one heroes bundle open.
                    if (null == lastAssetBundle || lastShadKey != shadKey)
                    {
                        if (lastAssetBundle)
                        {
                            lastAssetBundle.Unload(false);
                            lastAssetBundle = null;
                            yield return StartCoroutine(UnloadUnusedAssets());
                        }

                        string bundleName = "heroes" + shadKey;
                        LoadAssetBundleImmediate(bundleName, delegate(AssetBundle assetBundle) {
                            lastAssetBundle = assetBundle;
                        });

                        lastShadKey = shadKey;

                        // Waits one frame after opening, which spreads the synchronous loads over
                        // several frames.
                        yield return null;
                    }
                    if (lastAssetBundle)
                    {
                        prefab = lastAssetBundle.Load(name, typeof(GameObject)) as GameObject;

                        // The prefab stays cached after its bundle is closed with Unload(false).
                        if (!NoCache)
                            heroPrefabCache.SetCache(name, new HeroInfo { prefab = prefab }, 1.0F);
                    }
                }
                loadedPrefabs.Add(name, prefab);
            }

            // An immediate unload frees the last bundle's unused assets at once instead of adding
            // to the batch.
            if (lastAssetBundle != null) {
                lastAssetBundle.Unload(false);
                lastAssetBundle = null;
                lastShadKey = -1;

                yield return StartCoroutine(UnloadUnusedAssets(true));
            }
        }
        // Rebuilt from heroNames, not the sorted list, so the caller gets prefabs back in its own
        // order.
        GameObject[] prefabs = new GameObject[heroNames.Length];

        for (int i = 0; i < heroNames.Length; i++)
        {
            var name = heroNames[i];
            if (loadedPrefabs.ContainsKey(name))
            {
                prefabs[i] = loadedPrefabs[name];
            }
            else
            {
                prefabs[i] = null;
                if ((null == prefabs[i]))
                {
                    Debug.Log("Failed to load heroPrefab: " + name);
                }
            }
        }

        --processingCount;

        loadedAction.Invoke(prefabs);

        yield return null;
    }

    /// <summary>
    /// Invokes the callback at once on a cache hit. Otherwise it opens the hero's bundle
    /// synchronously, takes the prefab, closes the bundle with Unload(false) and caches the prefab
    /// unless bNoCache is set. Unlike LoadHeros it ignores processingCount.
    /// </summary>
    public IEnumerator LoadHero(string heroName, Action<GameObject> loadedAction, bool bNoCache = false)
    {
        Debug.Log("LoadHero: " + heroName);

        int shad_key = HeroShadKey(heroName);
        Debug.Log(heroName + " = " + shad_key);

        if (heroPrefabCache.IsCached(heroName))
        {
            Debug.Log("Cached.");
            loadedAction.Invoke(heroPrefabCache.GetCache(heroName).prefab);
        }
        else
        {
            GameObject loadedAsset = null;
            if (buildVersion != null)
            {
                string bundleName = "heroes" + HeroShadKey(heroName);
                LoadAssetBundleImmediate(bundleName, delegate (AssetBundle assetBundle) {
                    loadedAsset = assetBundle.Load(heroName, typeof(GameObject)) as GameObject;
                    Debug.Log("Loaded! " + loadedAsset);

                    assetBundle.Unload(false);
                });
            }

            if (loadedAsset == null) {
                Debug.LogError("Failed to load hero " + heroName);
            }
            else {
                if (!bNoCache)
                    heroPrefabCache.SetCache(heroName, new HeroInfo{ prefab = loadedAsset }, 1.0F);

                yield return StartCoroutine(UnloadUnusedAssets());
            }

            loadedAction.Invoke(loadedAsset);
        }
    }

    /// <summary>
    /// Opens the "scenarioprefabs" bundle for a single prefab and closes it right after, so each
    /// call reopens it. Passes null when bundles are not in use or the prefab is missing.
    /// </summary>
    public IEnumerator LoadScenarioPrefab(string prefabName, Action<GameObject> loadedAction)
    {
        Debug.Log("LoadScenarioPrefab: " + prefabName);

        GameObject loadedAsset = null;

        if (buildVersion != null) {

            string bundleName = "scenarioprefabs";
            yield return StartCoroutine(LoadAssetBundle(bundleName, 1.0F, delegate (AssetBundle assetBundle) {
                loadedAsset = assetBundle.Load(prefabName, typeof(GameObject)) as GameObject;
                Debug.Log("Loaded! " + loadedAsset);

                assetBundle.Unload(false);
            }));

            yield return StartCoroutine(UnloadUnusedAssets());
        }

        if (loadedAsset == null) {
            Debug.LogError("Failed to load hero " + prefabName);
        }

        loadedAction.Invoke(loadedAsset);
    }

    /// <summary>
    /// Gated like LoadHeros. Loads one texture from "scenarioresources" and closes the bundle each
    /// time. The counter is decremented after the callback, so the callback runs while the gate is
    /// still held.
    /// </summary>
    public IEnumerator LoadScenarioTexture(string texName, Action<Texture> loadedAction)
    {
        Debug.Log("LoadScenarioTexture: " + texName);

        if (texName.IndexOf('/') != -1) {
            // Keeps the second path segment, not the last: "scenario/bg01" gives "bg01", but
            // "a/b/c" gives "b".
            texName = texName.Split('/')[1];
        }

        while (0 < processingCount) {
            yield return null;
        }
        ++processingCount;

        Texture loadedAsset = null;

        if (buildVersion != null) {
            string bundleName = "scenarioresources";
            yield return StartCoroutine(LoadAssetBundle(bundleName, 1000000.0F, delegate (AssetBundle assetBundle) {
                loadedAsset = assetBundle.Load(texName, typeof(Texture)) as Texture;
                Debug.Log("Loaded! " + loadedAsset);

                assetBundle.Unload(false);
            }));
        }

        if (loadedAsset == null)
        {
            Debug.LogWarning("Failed to load texture " + texName);
        }

        loadedAction.Invoke(loadedAsset);

        --processingCount;
    }

    /// <summary>
    /// Same flow as LoadScenarioTexture, but it loads an AudioClip and uses the same second-segment
    /// rule for the name.
    /// </summary>
    public IEnumerator LoadScenarioSound(string soundName, Action<AudioClip> loadedAction)
    {
        Debug.Log("LoadScenarioSound: " + soundName);

        if (soundName.IndexOf('/') != -1)
        {
            soundName = soundName.Split('/')[1];
        }

        while (0 < processingCount)
        {
            yield return null;
        }
        ++processingCount;

        AudioClip loadedAsset = null;

        if (buildVersion != null)
        {
            string bundleName = "scenarioresources";
            yield return StartCoroutine(LoadAssetBundle(bundleName, 1000000.0F, delegate (AssetBundle assetBundle)
            {
                loadedAsset = assetBundle.Load(soundName, typeof(AudioClip)) as AudioClip;
                Debug.Log("Loaded! " + loadedAsset);

                assetBundle.Unload(false);
            }));
        }

        if (loadedAsset == null)
        {
            Debug.LogWarning("Failed to load sound " + soundName);
        }

        loadedAction.Invoke(loadedAsset);

        --processingCount;
    }

    /// <summary>
    /// Loads a TextAsset from the "bytesjpg" bundle and passes its raw bytes, or null when it is
    /// missing. Gated by processingCount like the other scenario loaders.
    /// </summary>
    public IEnumerator LoadBytesJPG(string name, System.Action<byte[]> onResult)
    {
        Debug.Log("LoadBytesJPG: " + name);

        if (name.IndexOf('/') != -1)
        {
            name = name.Split('/')[1];
        }

        while (0 < processingCount)
        {
            yield return null;
        }
        ++processingCount;

        TextAsset loadedAsset = null;

        if (buildVersion != null)
        {
            string bundleName = "bytesjpg";
            // The iOS QA server reads from "bytesjpgIOS", a separate manifest entry.
            if(IsIOSDev)
            {
              bundleName += "IOS";
            }

            yield return StartCoroutine(LoadAssetBundle(bundleName, 1000000.0F, delegate (AssetBundle assetBundle)
            {
                loadedAsset = assetBundle.Load(name, typeof(TextAsset)) as TextAsset;
                Debug.Log("Loaded! " + loadedAsset);

                assetBundle.Unload(false);
            }));
        }

        if (loadedAsset == null)
        {
            Debug.LogWarning("Failed to load bytes jpg file " + name);
            onResult.Invoke(null);
        }
        else
        {
            onResult.Invoke(loadedAsset.bytes);
        }

        --processingCount;
    }

    /// <summary>
    /// Downloads the manifest from the CDN into buildVersion and keeps retrying until a request
    /// succeeds. A response that fails to parse is logged, and buildVersion keeps its old value.
    /// </summary>
    public IEnumerator GetBuildVersion()
    {
        Debug.Log("[ABM] ProcessorType: " + SystemInfo.processorType);
        Debug.Log("GetBuildVersion");

        string url = cdnUrl;

        url += "build_Android.json";

        // A random query value keeps HTTP caches from returning an old manifest; it is chosen
        // once, so retries reuse the same URL.
        url += "?v=" + UnityEngine.Random.Range(0, int.MaxValue).ToString();

        Debug.Log(url);

        do
        {
            HTTPRequest www = new HTTPRequest(new Uri(url));
            www.Send();

            while (www.State < HTTPRequestStates.Finished)
            {
                yield return null;
            }

            if (www.State == HTTPRequestStates.Finished && www.Response.IsSuccess == true)
            {
                 try
                 {
                     BuildVersion newBuildVersion = JsonMapper.ToObject<BuildVersion>(www.Response.DataAsText);
                     buildVersion = newBuildVersion;
                 }
                 catch (Exception e)
                 {
                     Debug.LogException(e);
                }
            }
            else
            {
                Debug.Log(www.Response != null ? www.Response.Message : www.State.ToString());
                // The continue jumps to the while(true) check, so a failed request starts again
                // right away with a new HTTPRequest.
                continue;
            }
            break;
        } while(true);
    }

    /// <summary>
    /// When a bundle's compressed type or load type changes between the local and remote manifests,
    /// deletes the local files so CheckAndDownloadBundles downloads the bundle again in its new
    /// form. Every delete is limited to paths inside the persistent data folder.
    /// </summary>
    void PreProcessDownloadBundle(BuildAssetBundleInfo prevBundle, BuildAssetBundleInfo currentBundle)
    {
        string basePath = PlatformScript.GetPersistentDataPath() + "/";
        Func<BuildAssetBundleInfo,string> getDataFilePath = (bundle) => {
            var url = bundle.bundleName;

            if (bundle.type == BuildAssetBundleInfo.BundleType.Prefabs)
            {
                url = url + ".bundle";
            }
            else if (bundle.type == BuildAssetBundleInfo.BundleType.Scene)
            {
                url = url + ".scenes";
            }
            return basePath + url;
        };

        if( (prevBundle.compressedType == currentBundle.compressedType) && (prevBundle.loadType == currentBundle.loadType) )
        {
            return;
        }

        // A None compressed type only ever had the plain file, so only that file is removed.
        if(prevBundle.compressedType == E_BundleCompressedType.None)
        {
            var data_file_path = getDataFilePath(prevBundle);
            if(IsInPersistentDataPath(data_file_path) && File.Exists(data_file_path) == true)
            {
                File.Delete(data_file_path);
                Debug.Log(string.Format("Not Managed Bundle Loacal Delete File : {0}", data_file_path));
            }
            return;
        }

        var filePath = getDataFilePath(prevBundle);
        if (!IsInPersistentDataPath(filePath))
        {
            Debug.LogWarning(string.Format("Invalid bundle path: {0}", prevBundle.bundleName));
            return;
        }
        if(File.Exists(filePath) == true)
        {
            Debug.Log(string.Format("BundleFile Compressed or Load Type is not the same : [{0}]", filePath));
            File.Delete(filePath);
            Debug.Log(string.Format("Local Delete File [{0}], prev [{1}], [{2}] => current [{3}], [{4}]  ",
                filePath,
                prevBundle.compressedType.ToString(),
                prevBundle.loadType.ToString(),
                currentBundle.compressedType.ToString(),
                currentBundle.loadType.ToString()
                ));
        }

        // The ".z" copy is only kept for Snappy bundles with the Memory load type; both names are
        // removed so neither form is left behind.
        if (File.Exists(filePath + ".z") == true)
        {
            Debug.Log(string.Format("BundleFile Compressed or Load Type is not the same : [{0}]", filePath));
            File.Delete(filePath + ".z");
            Debug.Log(string.Format("Local Delete File [{0}], prev [{1}], [{2}] => current [{3}], [{4}]  ",
                filePath,
                prevBundle.compressedType.ToString(),
                prevBundle.loadType.ToString(),
                currentBundle.compressedType.ToString(),
                currentBundle.loadType.ToString()
                ));
        }
    }

    /// <summary>
    /// Syncs local bundle files with buildVersion. It selects bundles whose local entry, version
    /// file or data file does not match, downloads each with retry prompts, writes the matching
    /// version file, deletes local bundles that the remote manifest no longer lists, and saves the
    /// remote manifest locally. onResult is always called with true.
    /// </summary>
    public IEnumerator CheckAndDownloadBundles(Action<bool> onResult, Action<float, int, int, bool> onUpdateProgress)
    {
        if (buildVersion != null)
        {
            bool bNeedDownloadBundles = true;

            // Load local version

            BuildVersion localBuildVersion = null;

            bool bNeedCheckVersion = true;

            try
            {
                // A missing or unreadable local manifest, as on a first run, is only logged;
                // localBuildVersion then stays null and every bundle is queued.
                StreamReader reader = System.IO.File.OpenText(PlatformScript.GetPersistentDataPath() + "/" + "build.version.json");
                if (reader != null)
                {
                    localBuildVersion = JsonMapper.ToObject<BuildVersion>(reader.ReadToEnd());

                    if (localBuildVersion != null)
                    {
                        if (localBuildVersion.dateTime == buildVersion.dateTime) {
                            // 싱크 맞음
                            bNeedCheckVersion = false;
                        }
                    }

                    reader.Close();
                    reader = null;
                }

            }
            catch (Exception e) {
                Debug.LogWarning(e.ToString());
            }

            yield return null;
            bNeedCheckVersion = true;

            PlatformScript.MemoryInfo mInfo = PlatformScript.GetMemoryInfo();
            Debug.Log(string.Format("-> Start DownloadBundles AvailMem [{0}] MB", (mInfo.availMem / 1024 / 1024)));
            yield return null;
            if (true == bNeedCheckVersion)
            {


                int presetDownloadIndex = 0;

                List<BuildAssetBundleInfo> downloadAssetBundleList = new List<BuildAssetBundleInfo>();

                    // Queues every remote bundle unless the local manifest lists it with the same
                    // version and compressed type and both its version file and data file exist.
                    for (int i = 0; i < buildVersion.bundles.Count; ++i)
                    {
                        BuildAssetBundleInfo remoteBuildInfo = buildVersion.bundles[i];

                        if (localBuildVersion != null)
                        {
                            BuildAssetBundleInfo localBuildInfo = localBuildVersion.bundles.Find(delegate (BuildAssetBundleInfo info) {
                                return info.bundleName.ToLower() == remoteBuildInfo.bundleName.ToLower();
                            });

                            if (localBuildInfo != null)
                            {
                                // Runs before the version test, so files left in an old
                                // compression or load type are deleted even when the version
                                // matches.
                                PreProcessDownloadBundle(localBuildInfo, remoteBuildInfo);
                            }                            

                            if (localBuildInfo != null && localBuildInfo.version == remoteBuildInfo.version && localBuildInfo.compressedType == remoteBuildInfo.compressedType)
                            {
                                if (localBuildInfo.crc != remoteBuildInfo.crc)
                                {
                                    Debug.LogWarning(string.Format("Not match CRC {0} != {1}", localBuildInfo.crc, remoteBuildInfo.crc));
                                }

                                string type = remoteBuildInfo.bundleName;

                                switch (remoteBuildInfo.type)
                                {
                                    case BuildAssetBundleInfo.BundleType.Prefabs: type = type + ".bundle"; break;
                                    case BuildAssetBundleInfo.BundleType.Scene: type = type + ".scenes"; break;
                                }

                                string fileVersion = PlatformScript.GetPersistentDataPath() + "/" + type + ".version";
                                string dataPath = PlatformScript.GetPersistentDataPath() + "/" + type;

                                // Snappy bundles loaded from memory are kept compressed with a
                                // ".z" suffix, so that is the name whose presence is checked.
                                if (remoteBuildInfo.compressedType == E_BundleCompressedType.Snappy && remoteBuildInfo.loadType == E_BundleLoadType.Memory)
                                {
                                    dataPath = dataPath + ".z";
                                }

                                if (System.IO.File.Exists(fileVersion) && System.IO.File.Exists(dataPath))
                                {
                                    continue;
                                }
                            }
                        }
                        downloadAssetBundleList.Add(remoteBuildInfo);
                    }

                if (downloadAssetBundleList.Count > 0)
                {
                    // Resets the stored "TERM_AGREE" value to 0 whenever anything will be
                    // downloaded.
                    PlayerPrefsScript.SetInt("TERM_AGREE", 0);

                    yield return MessageBox.ShowOk("Text_Check_Download", delegate(bool r) { }, null);
				}

                if (downloadAssetBundleList.Count > 0)
                {
                    uint total_size = 0;
                    foreach (var info in downloadAssetBundleList)
                    {
                        total_size += info.size;
                    }
                    // Flags 60 MB or more in total, passed to the progress callback with every
                    // update.
                    bool big_data = 1024 * 1024 * 60 <= total_size;

                    // Bytes written since the last forced GC; the response buffers are large, so a
                    // collection is forced after every 60 MB.
                    long discard = 0;

                    for (int i = 0; i < downloadAssetBundleList.Count; ++i)
                    {
                        BuildAssetBundleInfo info = downloadAssetBundleList[i];

                        onUpdateProgress.Invoke(0, i, downloadAssetBundleList.Count, big_data);

                        string type = info.bundleName;

                        switch (info.type)
                        {
                            case BuildAssetBundleInfo.BundleType.Prefabs: type = type + ".bundle"; break;
                            case BuildAssetBundleInfo.BundleType.Scene: type = type + ".scenes"; break;
                        }

                        string fileVersion = PlatformScript.GetPersistentDataPath() + "/" + type + ".version";
                        string dataPath = PlatformScript.GetPersistentDataPath() + "/" + type;

						// Entries without a compressed type are downloaded as Snappy loaded from
						// memory. This changes the entry in buildVersion, so the saved manifest
						// records that type.
						if( info.compressedType == E_BundleCompressedType.None )
						{
							info.compressedType = E_BundleCompressedType.Snappy;
							info.loadType = E_BundleLoadType.Memory;
						}

						if (info.compressedType == E_BundleCompressedType.Snappy && info.loadType == E_BundleLoadType.Memory)
                        {
                            dataPath = dataPath + ".z";
                        }

                        // Bundle names come from the downloaded manifest, so every derived path
                        // must stay inside the persistent data folder or the bundle is skipped.
                        if (!IsInPersistentDataPath(dataPath) || !IsInPersistentDataPath(fileVersion) || !IsInPersistentDataPath(dataPath.Replace(".z", string.Empty)))
                        {
                            Debug.LogWarning(string.Format("Invalid bundle path: {0}", info.bundleName));
                            continue;
                        }

                        // Skips the download when the version file holds exactly this version and
                        // the data file exists.
                        if (System.IO.File.Exists(fileVersion) && System.IO.File.Exists(dataPath))
                        {
                            string localVersionString = System.IO.File.ReadAllText(fileVersion, Encoding.ASCII);

                            int versionNumber = 0;
                            if (int.TryParse(localVersionString, out versionNumber) && versionNumber == info.version)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            Debug.Log(string.Format("Version file not found: {0}", fileVersion));
                        }

                        string url = cdnUrl;
                        string typeFile = "_Android";
                        // Puts the client version before the platform suffix: "bgm_Android.bundle"
                        // with client version "1.2.0" becomes "bgm_1.2.0_Android.bundle"; Snappy
                        // adds ".z" and the version goes in the query.
                        type = type.Replace(typeFile, "_" + buildVersion.clientVersion + typeFile);
                        url += type;

                        if (info.compressedType == E_BundleCompressedType.Snappy)
                        {
                            url = url + ".z";
                        }

                        url = url + "?v=" + info.version;

                        // Repeats one bundle until it is written; a network or disk failure asks
                        // the user to retry or quit.
                        while (true)
                        {
                            Debug.Log(string.Format("Download: {0}, version: {1}, crc: {2}", url, info.version, info.crc));

                            HTTPRequest www = new HTTPRequest(new Uri(url));
                            www.DisableCache = true;
                            www.UseStreaming = true;
                            www.OnProgress = (req, cur, total) =>
                            {
                                // Divides the streamed byte count by the total, giving a 0 to 1
                                // progress value for bundle i.
                                onUpdateProgress.Invoke(((float)cur) / (float)total, i, downloadAssetBundleList.Count, big_data);
                            };

                            www.Send();

                            while (www.State < HTTPRequestStates.Finished)
                            {
                                yield return null;
                            }

                            if(!(www.State == HTTPRequestStates.Finished && www.Response.IsSuccess == true))
                            {
                                bool bRetry = false;
                                yield return MessageBox.ShowYesNo("Error_NetworkFail", delegate(bool WantRetry) { bRetry = WantRetry; }, "Text_Retry", "Text_Quit");
                                  
                                if (bRetry == true)
                                {
                                    www = null;
                                    continue;
                                }
                                else
                                {
                                    Application.Quit();
                                }                       
                            }
                        
                            List<byte[]> responsData = www.Response.GetStreamedFragments();


                            bool bRetryFlushWrite = false;
                            float writeStartTime = Time.realtimeSinceStartup;
                            try
                            {
                                // Snappy with the File load type is decompressed straight into the
                                // plain file; every other type writes the received bytes as they
                                // are, so Snappy with Memory stays compressed in the ".z" file.
                                if (info.compressedType == E_BundleCompressedType.Snappy && info.loadType == E_BundleLoadType.File)
                                {
                                    discard += SnappyHelper.UnCompressWriteToFile(responsData, dataPath.Replace(".z", string.Empty));
                                }
                                else
                                {
                                    using (System.IO.FileStream fs = new System.IO.FileStream(dataPath, System.IO.FileMode.Create))
                                    {
                                        for (int indexA = 0; indexA < responsData.Count; ++indexA)
                                        {
                                            fs.Write(responsData[indexA], 0, responsData[indexA].Length);
                                            discard += responsData[indexA].Length;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                bRetryFlushWrite = true;
                                Debug.LogError(e.ToString());
                            }
                            if (bRetryFlushWrite == true)
                            {
                                bool bRetryFlush = false;
                                yield return MessageBox.ShowYesNo("Text_Cant_Write_To_Disk", delegate(bool WantRetry) { bRetryFlush = WantRetry; }, "Text_Retry", "Text_Quit");
                                if (bRetryFlush == true)
                                {
                                    www = null;
                                    continue;
                                }
                                else
                                {
                                    Application.Quit();
                                }
                            }

                            float writeFlushTime = Time.realtimeSinceStartup - writeStartTime;
                            Debug.Log(string.Format("Written: {0}s", writeFlushTime));

                            // Dispose responsData
                            responsData.Clear();
                            responsData = null;

                            www.Dispose();
                            www = null;
                            break;
                        }

                        // Written only after the data was stored, so an interrupted download
                        // leaves no matching version file and the bundle is fetched again next
                        // time.
                        System.IO.File.WriteAllText(fileVersion, info.version.ToString(), Encoding.ASCII);

                        presetDownloadIndex++;
						
						if((1024 * 1024 * 60) < discard)
						{
							System.GC.Collect();
							discard = 0;
						}
                    } // << for
                }

                // Delete unused assets.

                if (localBuildVersion != null)
                {
                    // Removes local data files of bundles the remote manifest no longer lists;
                    // their version files are not touched.
                    for (int i = 0; i < localBuildVersion.bundles.Count; ++i)
                    {
                        BuildAssetBundleInfo info = localBuildVersion.bundles[i];
                        if (buildVersion.bundles.Find(remote => remote.bundleName.ToLower() == info.bundleName.ToLower()) != null)
                        {
                            continue;
                        }

                        string url = info.bundleName;
                        switch (info.type)
                        {
                            case BuildAssetBundleInfo.BundleType.Prefabs: url = url + ".bundle"; break;
                            case BuildAssetBundleInfo.BundleType.Scene: url = url + ".scenes"; break;
                        }

                        if (info.compressedType == E_BundleCompressedType.Snappy && info.loadType == E_BundleLoadType.Memory)
                        {
                            url = url + ".z";
                        }

                        string deletePath = PlatformScript.GetPersistentDataPath() + "/" + url;
                        if (!IsInPersistentDataPath(deletePath))
                        {
                            Debug.LogWarning(string.Format("Invalid bundle path: {0}", info.bundleName));
                            continue;
                        }

                        Debug.Log("Delete: " + url);

                        File.Delete(deletePath);
                    }
                }

                // Update to the build version

                if (bNeedDownloadBundles)
                {
                    // Saves the remote manifest, including any type changes made above, as the
                    // local manifest compared on the next run.
                    string infoString = JsonMapper.ToJson(buildVersion);
                    StreamWriter sw = File.CreateText(PlatformScript.GetPersistentDataPath() + "/build.version.json");
                    sw.WriteLine(infoString);
                    sw.Close();

                    System.GC.Collect();
                }

            }
            onResult.Invoke(true);
        }
        else
        {
            // Invalid bundle
            onResult.Invoke(true);
        }

        PlatformScript.MemoryInfo endMemInfo = PlatformScript.GetMemoryInfo();
        Debug.Log(string.Format("-> End DownloadBundles  AvailMem [{0}] MB", (endMemInfo.availMem / 1024 / 1024)));
    }

    /// <summary>
    /// Checks every manifest bundle on disk against its MD5, one bundle per frame, reporting
    /// progress as (index + 1, total, failures). Errors are written to the user log, and the paths
    /// of files that exist but fail the check are passed to onWrongFiles.
    /// </summary>
    public IEnumerator CheckWrongDownloadFiles(Action<int, int, int> progressResponse, Action<List<string>> onWrongFiles)
    {
        List<string> wrongFiles = new List<string>();

        if (buildVersion != null)
        {
            string error_log = string.Empty;

            bool bFailed = false;
            int failed_count = 0;
            for (int i = 0; i < buildVersion.bundles.Count; ++i)
            {
                yield return null;
                progressResponse.Invoke(i + 1, buildVersion.bundles.Count, failed_count);

                BuildAssetBundleInfo bundle_info = buildVersion.bundles[i];

                string file_name = bundle_info.bundleName;
                // A single entry without an MD5 stops the whole check, since the manifest cannot
                // be trusted to verify the rest.
                if (string.IsNullOrEmpty(bundle_info.md5_str) == true)
                {
                    error_log += "Bundle version info has not md5_str!\nDATA: " + JsonMapper.ToJson(buildVersion) + "\n";
                    bFailed = true;
                    ++failed_count;
                    break;
                }
                string file_path = PlatformScript.GetPersistentDataPath() + "/" + file_name;
                // Any type other than Prefabs gets ".scenes" here, matching the path the download
                // step wrote.
                if (bundle_info.type == BuildAssetBundleInfo.BundleType.Prefabs)
                {
                    file_path = file_path + ".bundle";
                }
                else
                {
                    file_path = file_path + ".scenes";
                }

                if (bundle_info.compressedType == E_BundleCompressedType.Snappy && bundle_info.loadType == E_BundleLoadType.Memory)
                {
                    file_path = file_path + ".z";
                }

                // A missing file counts as a failure but is not added to wrongFiles, since there
                // is nothing to delete.
                if (!System.IO.File.Exists(file_path))
                {
                    error_log += string.Format("File does not exist {0}\n", file_path);
                    bFailed = true;
                    ++failed_count;
                }
                else
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(file_path);
                    if (fi == null)
                    {
                        error_log += string.Format("Failed to get file information {0}\n", file_path);
                        bFailed = true;
                        ++failed_count;
                        wrongFiles.Add(file_path);
                    }
                    else
                    {
                        string md5 = string.Empty;
                        if (BuildAssetBundleInfo.GetFileMD5(file_path, out md5))
                        {
                            // An exact string comparison; GetFileMD5 produces lowercase hex, so
                            // the manifest value must match that form.
                            if (bundle_info.md5_str != md5)
                            {
                                // Hash 코드 값이 틀림. 받은지 확인되지만 내용물 같은데 이상..
                                error_log += string.Format("MD5 does not match : {0} src:{1} disk:{2} file size on disk : {3}\n", file_name, bundle_info.md5_str, md5, fi.Length);
                                bFailed = true;
                                ++failed_count;
                                wrongFiles.Add(file_path);
                            }
                        }
                        else
                        {
                            error_log += "MD5 creation failed : " + file_name + "\n";
                            bFailed = true;
                            ++failed_count;
                            wrongFiles.Add(file_path);
                        }
                        GC.Collect();
                    }
                }
            }
            if (bFailed == true)
            {
                UserDataManager.Instance().WriteLog(error_log, "WRONG_DOWNLOAD_FILES");
            }
        }
        else
        {
            UserDataManager.Instance().WriteLog("Not found BuildVersion file", "WRONG_DOWNLOAD_FILES");
        }

        onWrongFiles.Invoke(wrongFiles);
        yield return null;
    }

    /// <summary>
    /// Deletes the local manifest and the given files. With no local manifest,
    /// CheckAndDownloadBundles queues every bundle, and the deleted files, which now lack data, are
    /// downloaded again. Other bundles are still skipped when their version file matches.
    /// </summary>
    public void DeleteVersionFiles(List<string> files)
    {
        string version_file = "build.version.json";
        string version_file_path = PlatformScript.GetPersistentDataPath() + "/" + version_file;
        if (File.Exists(version_file_path) == true)
        {
            try
            {
                File.Delete(version_file_path);
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        foreach (string file in files)
        {
            if(IsInPersistentDataPath(file) && File.Exists(file) == true)
            {
                try
                {
                    File.Delete(file);
                }
                catch(Exception e){
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Reloads the "common" bundle from scratch; the old copy is unloaded with true, which also
    /// destroys assets loaded from it.
    /// </summary>
    public IEnumerator Startup()
    {
        Debug.Log("Startup");        

        if (buildVersion != null)
		{
            if(commonBundle)
            {
                commonBundle.Unload(true);
                commonBundle = null;
            }
			if (commonBundle == null) {
                Debug.Log("common prev mem:" + Profiler.GetTotalAllocatedMemory());
                yield return StartCoroutine(LoadAssetBundle("common", 1000000.0F, delegate (AssetBundle assetBundle) {
                    commonBundle = assetBundle;
                }));
                Debug.Log("common current mem:" + Profiler.GetTotalAllocatedMemory());
			}
		}
    }

    public IEnumerator LoadGameDataTableBundle()
    {
        if (buildVersion != null) {
            yield return StartCoroutine(LoadAssetBundle("table", 1000000.0F, delegate (AssetBundle assetBundle) {
                gameDataTableBundle = assetBundle;
            }));
        }

        Debug.Log("Loaded table bundle done.");
        yield return null;
    }

    /// <summary>
    /// Reduces the path to a bare name, so "Data/item.json" loads "item". With bundles in use,
    /// LoadGameDataTableBundle must have run first, because the table bundle field is used as is.
    /// </summary>
    public string LoadGameData(string filename)
    {
        filename = Path.GetFileNameWithoutExtension(filename);

        TextAsset textAsset = null;
        if (buildVersion != null)
        {
            textAsset = gameDataTableBundle.Load(filename) as TextAsset;
        }
        else
        {
            textAsset = Resources.LoadAssetAtPath<TextAsset>(filename);
        }

        if (textAsset != null)
        {
            return textAsset.text;
        }

        return null;
    }

    public IEnumerator UnloadGameDataTableBundle()
    {
        if (gameDataTableBundle != null)
        {
            gameDataTableBundle.Unload(true);
            gameDataTableBundle = null;
        }
        yield return StartCoroutine(UnloadUnusedAssets());
    }

    /// <summary>
    /// Loads the LocalizationTable prefab from the "localization" bundle and closes the bundle with
    /// Unload(false), keeping the prefab alive. Passes null when bundles are not used or loading
    /// failed.
    /// </summary>
    public IEnumerator LoadLocalizationTable(Action<GameObject> onGameDataTable)
    {
        GameObject go = null;
        
        if (buildVersion != null)
        {
            yield return StartCoroutine(LoadAssetBundle("localization", 1000000.0F, delegate(AssetBundle assetBundle) {
                localAssetBundle = assetBundle;
            }));

            if (localAssetBundle)
            {
                go = localAssetBundle.Load("LocalizationTable", typeof(GameObject)) as GameObject;

                localAssetBundle.Unload(false);
                yield return StartCoroutine(UnloadUnusedAssets(false));
            }
            else
            {
                Debug.LogError("Failed to load Table bundle");
            }
        }

        onGameDataTable.Invoke(go);
        Debug.Log("LoadLocalizationTable Done.");
        yield return null;
    }

    public IEnumerator UnloadLocalizationTableBundle() {
        if (localAssetBundle != null) {
            localAssetBundle.Unload(true);
            localAssetBundle = null;
        }
        yield return StartCoroutine(UnloadUnusedAssets());
    }
    
    /// <summary>
    /// Reads server settings from the "server" text resource and clears Unity's download cache.
    /// Runs once, when Instance creates the object.
    /// </summary>
    private void LoadServerInfo()
    {
        var jsonFile = UnityEngine.Resources.Load<TextAsset>("server");
        if (jsonFile)
        {
            this.serverInfo = JsonMapper.ToObject<ServerInfo>(jsonFile.text);
            Debug.Log(jsonFile.text);

            Debug.Log("Version url : " + serverInfo.VersionURL);
            UnityEngine.Caching.CleanCache();
        }
        else
        {
            Debug.LogError("Failed to load server.json");
        }
    }

    void Awake()
    {
    }

    protected bool pendingCacheOutForLevel = false;
    public bool PENDING_CACHEOUT_FOR_LEVEL { set { pendingCacheOutForLevel = value; } }

    protected bool minimizing = false;

    private bool bPendingLowMemoryWarning = false;

    /// <summary>
    /// Forgets finished scene loads, then runs a low-memory cleanup that was put off until no load
    /// is running, no loading screen is shown and no cleanup is already running.
    /// </summary>
    void LateUpdate()
    {
        if (processingCount == 0) {
            for(int i=0; i<asyncOperations.Count; ++i) {
                KeyValuePair<AsyncOperation, string> asyncOp = asyncOperations[i];
                if ((asyncOp.Key.allowSceneActivation) && (asyncOp.Key.isDone) && !Application.isLoadingLevel) {
                    asyncOperations.RemoveAt(i);
                    // Removing an entry shifts the list, so the scan starts again from index 0
                    // after the loop's increment.
                    i = -1;
                }
            }
        }

        if (bPendingLowMemoryWarning && !Application.isLoadingLevel && processingCount == 0 && asyncOperations.Count == 0)
        {
            var loadingPageDoor = GameObject.Find("Loading_PageDoor");
            if (loadingPageDoor != null)
            {
                Debug.Log("[ABM] Skip optimizing in loading");
                return;
            }

            if (minimizing)
            {
                Debug.Log("[ABM] Already run optimizing");
                return;
            }

            StartCoroutine(MinimizingUsedMemory());
        }
    }

    public bool MINIMIZING { get { return minimizing; } }
    /// <summary>
    /// Frees memory that can be rebuilt: clears the hero cache, closes the theme and world texture
    /// bundles with Unload(false), then unloads at once. LoadScene reopens each theme bundle when
    /// it finds it null.
    /// </summary>
    public IEnumerator MinimizingUsedMemory()
    {
        minimizing = true;

        heroPrefabCache.Clear();
        if (themeBundle) {
            Debug.Log("Unload themeBundle.");
            themeBundle.Unload(false);
            themeBundle = null;
        }
        if (themeCommon) {
            Debug.Log("Unload themeCommon.");
            themeCommon.Unload(false);
            themeCommon = null;
        }
        if (worldTextureCache) {
            Debug.Log("Unload worldTextureCache");
            worldTextureCache.Unload(false);
            worldTextureCache = null;
        }

        yield return StartCoroutine(UnloadUnusedAssets(true));

        minimizing = false;
        bPendingLowMemoryWarning = false;
    }

    /// <summary>
    /// Runs the same cleanup when the app is paused, but only if no load or scene switch is running
    /// and no loading screen is shown; otherwise it only logs.
    /// </summary>
    IEnumerator OnApplicationPause(bool bPaused)
    {
        Debug.Log("OnApplicationPause " + bPaused);
        if(bPaused)
        {
            if (!Application.isLoadingLevel && processingCount == 0 && asyncOperations.Count == 0)
            {
                var loadingPageDoor = GameObject.Find("Loading_PageDoor");
                if (loadingPageDoor != null)
                {
                    Debug.Log("[ABM] Skip optimizing in loading");
                    yield break;
                }

                if (minimizing)
                {
                    Debug.Log("[ABM] Already run optimizing");
                    yield break;
                }

                yield return StartCoroutine(MinimizingUsedMemory());
            }
            else
            {
                Debug.Log("Pending processingCount " + processingCount + ", asyncOperations " + asyncOperations.Count);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Only sets a flag; LateUpdate runs the cleanup once loading has finished.
    /// </summary>
    void OnLowMemory()
    {
        Debug.Log("[ABM] OnLowMemory");
        bPendingLowMemoryWarning = true;
    }

    /// <summary>
    /// Shows a loading indicator, downloads the image and passes its texture on, then tells the
    /// indicator to destroy itself.
    /// </summary>
    public IEnumerator GetImageFromURL(string url, Action<Texture2D> response)
    {
        GameObject loader = UtilFunctions.GetLoadingProgress(0);

        
        WWW www = new WWW(url);
        yield return www;

        response(www.texture);
        loader.SendMessage("SetDestroy");
    }

    /// <summary>
    /// Forgets the manifest and cached textures and unloads the level, bgm, theme and common
    /// bundles with true, destroying the assets loaded from them.
    /// </summary>
    public void CleanUp()
    {
        heroPrefabCache.Clear();
        commonTextures.Clear();
        buildVersion = null;

        if (bgmBundle)
        {
            Debug.Log("[ABM] Cleanup levelCommon.");
            bgmBundle.Unload(true);
            bgmBundle = null;
        }

        if (levelCommon)
        {
            Debug.Log("[ABM] Cleanup levelCommon.");
            levelCommon.Unload(true);
            levelCommon = null;
        }
        if (themeBundle)
        {
            Debug.Log("[ABM] Cleanup themeBundle.");
            themeBundle.Unload(true);
            themeBundle = null;
        }
        if (themeCommon)
        {
            Debug.Log("[ABM] Cleanup themeCommon.");
            themeCommon.Unload(true);
            themeCommon = null;
        }
        if (commonBundle)
        {
            Debug.Log("[ABM] Cleanup commonBundle.");
            commonBundle.Unload(true);
            commonBundle = null;
        }
    }

    /// <summary>
    /// Resolves both paths with GetFullPath so ".." segments are applied before comparing;
    /// "&lt;base&gt;/../x" resolves outside and is rejected. The base itself is rejected by the
    /// length test, and a path that throws returns false.
    /// </summary>
    private static bool IsInPersistentDataPath(string path)
    {
        try
        {
            string basePath = Path.GetFullPath(PlatformScript.GetPersistentDataPath() + "/");
            string fullPath = Path.GetFullPath(path);
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.ToString());
            return false;
        }
    }

    /// <summary>
    /// Reads the whole file and builds the bundle from bytes; a missing file throws from
    /// ReadAllBytes instead of returning null.
    /// </summary>
    private AssetBundle _createAssetFromMemory(string path)
    {
        AssetBundle res = null;
        var readData = File.ReadAllBytes(path);

        if (null != readData)
        {
            res = AssetBundle.CreateFromMemoryImmediate(readData);
        }

        if (res == null) {
            string errMsg = string.Format("CreateFromMemoryImmediate Faild !! [{0}]", path);
            Debug.Log(errMsg);
        }

        readData = null;
        return res;
    }

    /// <summary>
    /// LZMA is always read through memory whatever the load type. UnCompressed follows the load
    /// type, and returns null for None. Every other compressed type returns null.
    /// </summary>
    public AssetBundle CreateBundleImmediateFromType(E_BundleCompressedType compressedType, E_BundleLoadType loadType, string path)
    {
        switch(compressedType)
        {
            case E_BundleCompressedType.LZMA:
                return _createAssetFromMemory(path);
            case E_BundleCompressedType.UnCompressed:
                if (loadType == E_BundleLoadType.Memory)
                {
                    return _createAssetFromMemory(path);
                }
                else if (loadType == E_BundleLoadType.File)
                {
                    return AssetBundle.CreateFromFile(path);
                }
                break;
            default:
                break;
        }
    
        return null;
    }
}
