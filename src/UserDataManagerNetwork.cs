/*
 * Registers case-insensitive JSON enum importers and asks a server whether this client must
 * update. CheckVersion picks the path: outside dev mode it runs NFCheckVersion, which posts game
 * code, OS and version to the version URL and, on ONLINE or NEED_UPDATE, stores the game, chat and
 * CDN addresses in AssetBundleManager's server info and in baseUrl. In dev mode it sends a
 * checkVersion action and compares major and minor itself. Results reach the caller only through
 * responseNeedUpdate. Maintenance and error states show a message box and quit, and a failed
 * request goes to NetworkFail. UpdateServerTime records the offset between server and local
 * clocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using ARENA_TIER = CSDataLibrary.CArenaDefine.ARENA_TIER;

public partial class UserDataManagerNetwork : UserDataManager
{
    private const int Retry_MaxCount = 3;
    private const float Retry_WaitTime = 0.5f;

    private bool bRecoveryLeaveUser;
    private bool bFirstConnection;
    private bool bUpdateMailing;
    private float RequestTime;
    private GameObject LoadingProgress;
    private bool Requesting;
    protected Coroutine prevOnestoreCoroutine;
    private string baseUrl = string.Empty;

    /// <summary>
    /// JsonMapper keeps its importers in a static table, so these registrations affect every later
    /// LitJson string-to-enum conversion, not only this instance's.
    /// </summary>
    public UserDataManagerNetwork()
    {
        RegisterEnumImporter<CSDataLibrary.REWARD_TYPE>();
        RegisterEnumImporter<CSDataLibrary.ITEM_TYPE>();
        RegisterEnumImporter<CSDataLibrary.ITEM_STAT>();
        RegisterEnumImporter<CSDataLibrary.ITEM_GRADE>();
        RegisterEnumImporter<CSDataLibrary.ITEM_SET>();
        RegisterEnumImporter<PACKAGE_PRICE_TYPE>();
        RegisterEnumImporter<PACKAGE_STATUS_TYPE>();
        RegisterEnumImporter<ARENA_BATTLE_STATUS>();
        RegisterEnumImporter<ARENA_TIER>();
        RegisterEnumImporter<PARTY_TYPE>();
        RegisterEnumImporter<QUEST_STATUS>();
        RegisterEnumImporter<SLOT_TYPE>();
        RegisterEnumImporter<GuildHistory.Type>();
        RegisterEnumImporter<WORLD_TYPE>();
        RegisterEnumImporter<WORLD_BUFF_TYPE>();
        RegisterEnumImporter<CSDataLibrary.RUNE_TYPE>();
        RegisterEnumImporter<CSDataLibrary.RUNE_STAT>();
        RegisterEnumImporter<CSDataLibrary.RUNE_GRADE>();
        RegisterEnumImporter<CProductData.PRODUCT_TYPE>();
        RegisterEnumImporter<DUNGEON_DIFFICULTY>();
        RegisterEnumImporter<CostumeState>();
    }

    private static void RegisterEnumImporter<T>()
    {
        JsonMapper.RegisterImporter<string, T>(delegate (string r)
        {
            // ignoreCase is true, so "online" and "ONLINE" both match. Enum.Parse also accepts a
            // numeric string as the underlying value, and throws ArgumentException on an unknown
            // name, which aborts that JSON conversion.
            return (T)Enum.Parse(typeof(T), r, true);
        });
    }

    #region NF ServerMigration (by Function)
    /// <summary>
    /// Both version requests send this fixed value, whatever platform the build runs on.
    /// </summary>
    private string osString { get { return "android"; } }

    public IEnumerator NFCheckVersion(Action<bool> responseNeedUpdate)
    {
        NetworkForm form = new NetworkForm();
        form.AddField("gameCd", "CH");
        form.AddField("os", osString);
        // Only two parts are sent: Major 1 and Minor 5 give "1.5".
        form.AddField("clientVersion", string.Format("{0}.{1}", GameVersion.Major, GameVersion.Minor));

        NetworkResponse response = new NetworkResponse();
        // The request goes to AssetBundleManager's versionUrl, because the game server address is
        // only learned from this response.
        yield return StartCoroutine(ServerRequest(form, response, AssetBundleManager.Instance().versionUrl, true, false));
        if (response.isSuccess == true)
        {
            NFVersionResult versionInfo = response.ResultToObject<NFVersionResult>();
            // If the body can't be read as NFVersionResult, nothing happens: the callback isn't
            // invoked and the app doesn't quit.
            if (versionInfo != null)
            {
                if (versionInfo.isSuccess == true)
                {
                    switch (versionInfo.data.client_version_status)
                    {
                        case "ONLINE":
                        case "NEED_UPDATE":
                            Debug.Log("[GameServer] " + versionInfo.data.server_addr);
                            Debug.Log("[PatchServer] " + versionInfo.data.patch_addr);
                            // No separator is added, so server_addr must already end with '/' for
                            // the paths to form correctly.
                            string server_addr = versionInfo.data.server_addr + "GameServer/index.php";
                            string chat_addr = versionInfo.data.server_addr + "GameServer/chat/";

                            AssetBundleManager.Instance().serverInfo.GameServer = server_addr;
                            AssetBundleManager.Instance().serverInfo.ChatServerURL = chat_addr;
                            baseUrl = server_addr;

                            AssetBundleManager.Instance().serverInfo.CDN = versionInfo.data.patch_addr;

                            if (versionInfo.data.client_version_status == "NEED_UPDATE")
                            {
                                Debug.Log("[NEED_UPDATE]");
                                responseNeedUpdate.Invoke(true);
                            }
                            else//ONLINE
                            {
                                responseNeedUpdate.Invoke(false);
                            }
                            break;

                        case "MAINTENANCE":
                            // Yielding waits for the dialog to close. Only a false answer opens
                            // the cafe URL, and Application.Quit runs after either answer.
                            yield return MessageBox.ShowYesNo(
                                versionInfo.data.maintenance_msg,
                                delegate (bool b)
                                {
                                    if (b == false)
                                    {
                                        Application.OpenURL(AssetBundleManager.Instance().cafeUrl);
                                    }
                                },
                                "Text_Option_OfficalCafe",
                                "Text_Quit"
                            );
                            Application.Quit();
                            break;

                        // Any status other than the three named ones shows the server's desc text
                        // and then quits.
                        default://fallback
                            yield return MessageBox.ShowOk(
                                versionInfo.data.desc,
                                delegate (bool b)
                                {
                                }, "Text_Quit"
                            );
                            Application.Quit();
                            break;
                    }
                }
                else
                {
                    // An envelope-level failure shows the msg field rather than data.desc, since
                    // data may not be filled.
                    yield return MessageBox.ShowOk(
                        versionInfo.msg,
                        delegate (bool b)
                        {
                        }, "Text_Quit"
                    );
                    Application.Quit();
                }
            }
        }
        else
        {
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
        }
    }
    #endregion

    public override IEnumerator CheckVersion(Action<bool> responseNeedUpdate)
    {
        // Dev mode skips the version server and asks the default game server through the act-style
        // request below.
        if (!AssetBundleManager.Instance().devMode)
        {
            yield return StartCoroutine(NFCheckVersion(responseNeedUpdate));
            yield break;
        }

        NetworkForm req = new NetworkForm();
        req.AddField("act", "checkVersion");
        req.AddField("loc", "ko-kr");
        req.AddField("os", osString);
        req.AddField("account", PlatformScript.AccountName);

        NetworkResponse response = new NetworkResponse();
        // Passing an empty URL leaves ServerRequest to choose its target.
        yield return StartCoroutine(ServerRequest(req, response, string.Empty, false, false));

        VersionResult result = GetResultData<VersionResult>(response);
        if (result != null && result.r)
        {
            // Any mismatch in either direction counts as needing an update. Client 1.4 against
            // server 1.5 gives true, and so does client 1.6.
            bool bNeedUpdate = GameVersion.Major != result.versionInfo.major ||
                GameVersion.Minor != result.versionInfo.minor;
            responseNeedUpdate(bNeedUpdate);
        }
        else
        {
            // A null result means the response couldn't be parsed, so there is no error text to
            // log before NetworkFail.
            if (result != null)
                Debug.LogError(result.e);
            yield return StartCoroutine(NetworkFail("NetworkUnknown"));
        }
    }

    public void UpdateServerTime(DateTime serverNow)
    {
        // With server 12:00:30 and local 12:00:00 this stores 30. The int cast truncates toward
        // zero, so -2.7 becomes -2. serverNow must be in the same time zone as local DateTime.Now,
        // or the zone difference ends up in the offset.
        serverAdjustTime = (int)(serverNow - DateTime.Now).TotalSeconds;
        Debug.Log(string.Format("[UpdateServerTime] ServerAdjustTime: {0}, {1} - {2}", serverAdjustTime, serverNow, DateTime.Now));
    }
}
