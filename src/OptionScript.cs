/*
 * Runs the options popup: it applies stored display, frame-rate, language and sound settings at
 * startup, and lets the player edit them before confirming or cancelling. OpenOptionMenu loads the
 * saved values into working fields and sets the toggles to match. The On* handlers change only
 * those fields, except language and sound, which take effect at once. Ok writes the fields to
 * PlayerPrefsScript, calls the static ApplyOption to act on them, then closes the popup. Cancel
 * restores the language and the sound snapshot taken on open. The popup also has account actions
 * (unregister, logout) and link buttons that open web views.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class OptionScript : MonoBehaviour {

    public GameObject GeneralPanel = null;
    public GameObject SoundPanel = null;
    public GameObject InfoPanel = null;

    /// <summary>
    /// Working copies of the settings, filled by Initialize and changed by the toggle handlers;
    /// they are only persisted when Ok runs.
    /// </summary>
    string  locale;
    int     qualityLevel;
    int		resolutionLevel;
    int		frameLevel;
    int     HPBarDisplay;
    int     SkillMenuDisplay;

    // Sound
    float CurrnetBGMVolum;
    /// <summary>
    /// Sound values captured on open and after Ok; SoundCacnel writes them back so Cancel undoes
    /// any slider or mute change made while the popup was open.
    /// </summary>
    float CurrnetSFXVolum;
    bool bBGMmute;
    bool bSFXmute;

    // Option
    bool bPushEnable;
    bool bChatToggleEnable;

    public UILabel  gameVersion;
    public UILabel  memberNumber;

    // Sound
    public UISlider BgmVolumSlider;
    public UISlider SFXVolumSlider;
    public UIToggle BGMmuteToggle;
    public UIToggle SFXmuteToggle;

    // Option
    public UIToggle PushToggle;
    public UIToggle ChatToggle;

    public HelpScript   helpScript;

    // Static
    public static void ApplyOption() {
        // Forces the language to "Korean" whenever that name is in Localization.knownLanguages;
        // otherwise the current language is left unchanged.
        string lang = "Korean";
        foreach (string l in Localization.knownLanguages) {
            if (l == lang) {
                Localization.language = l;
                break;
            }
        }
        // default resolution
        bool useHighDPIScreen = (400 <= Screen.dpi);
        // Frame level 2 gives 60 fps under the divisor rule further down; screens at 400 dpi or
        // more default to resolution level 1 (75% height) instead of 2 (full).
        int defaultFrameRate = 2;
        if (Application.isEditor) {
            useHighDPIScreen = false;
            defaultFrameRate = 2;
        }
        // With no saved value, quality defaults to the last entry in QualitySettings.names, or 0
        // if the list is empty.
        int qualityLevel = PlayerPrefsScript.GetInt("QualityLevel", Mathf.Max(0, QualitySettings.names.Length - 1));
        int resolutionLevel = PlayerPrefsScript.GetInt("Resolution", useHighDPIScreen ? 1 : 2);
        int frameLevel = PlayerPrefsScript.GetInt("Framerates", defaultFrameRate);
        int HPBarDisplay = PlayerPrefsScript.GetInt("HPBarDisplay", 1);
        // Writes the resolved defaults back so the popup's Initialize, which uses its own
        // fallbacks, later reads the same levels that were applied here.
        PlayerPrefsScript.SetInt("Resolution", resolutionLevel);
        PlayerPrefsScript.SetInt("Framerates", frameLevel);
        PlayerPrefsScript.SetInt("HPBarDisplay", HPBarDisplay);
        QualitySettings.SetQualityLevel(qualityLevel);
        // Quality level 0 caps shader LOD at 200; every other level allows 500.
        Shader.globalMaximumLOD = (qualityLevel == 0) ? 200 : 500;

        // Resolution
        float resolution = 1.0f;
        // Each level below 2 scales the height by 0.75: level 2 gives 1.0, level 1 gives 0.75 and
        // level 0 gives 0.5625. Values outside 0..2 are clamped.
        int lower = Mathf.Clamp(2 - resolutionLevel, 0, 2);
        if (0 < lower) {
            resolution *= Mathf.Pow(0.75f, (float)lower);
        }
        try {
            PlatformScript.InitializeScreenInfo();
        }
        catch(Exception e) {
            Debug.LogException(e);
        }
        // The first size recorded is kept in prefs, so later calls scale from that stored size
        // rather than from whatever PlatformScript reports at that moment.
        int width = PlayerPrefsScript.GetInt("NativeWidth", PlatformScript.GetNativeWidth());
        int height = PlayerPrefsScript.GetInt("NativeHeight", PlatformScript.GetNativeHeight());
        if (!PlayerPrefsScript.HasKey("NativeWidth") || !PlayerPrefsScript.HasKey("NativeHeight")) {
            PlayerPrefsScript.SetInt("NativeWidth", PlatformScript.GetNativeWidth());
            PlayerPrefsScript.SetInt("NativeHeight", PlatformScript.GetNativeHeight());
        }
        float aspectRatio = (float)width / (float)height;
        // "& ~1" clears the low bit, so both sides are even. Example: 1920x1080 at level 1 gives a
        // height of 1080*0.75 = 810 and a width of round(810*1.777) = 1440.
        int newHeight = Mathf.RoundToInt(height * resolution) & ~1;
        int newWidth = Mathf.RoundToInt(newHeight * aspectRatio) & ~1;

        // Frame Rate
        int frameRate = 60;
        // 60 is divided by 3 minus the level, clamped to 1..3: level 2 or higher gives 60, level 1
        // gives 30, and level 0 or lower gives 20.
        frameRate /= Mathf.Clamp(3 - frameLevel, 1, 3);

        Debug.Log(string.Format("ApplyOption: {0}x{1} {2}Hz", newWidth, newHeight, frameRate));
        foreach (Resolution res in Screen.resolutions) {
            Debug.Log(string.Format("[res] {0}x{1} {2}", res.width, res.height, res.refreshRate));
        }

        // Set resoltion & frame rate
        if (newWidth != Screen.width || newHeight != Screen.height) {
            Screen.SetResolution(newWidth, newHeight, false);
        }
        Application.targetFrameRate = frameRate;

        // Keeps the device from dimming or sleeping while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Writes each SoundManager value back as its own current value, so whatever the property
        // setters do runs again with unchanged numbers.
        float bgmVolum = SoundManager.Instance().BGMVolume;
        float sfxVolum = SoundManager.Instance().SFXVolume;
        bool bgmMute = SoundManager.Instance().BGMMute;
        bool sfxMute = SoundManager.Instance().SFXMute;
		SoundManager.Instance().BGMVolume = bgmVolum;
		SoundManager.Instance().SFXVolume = sfxVolum;
		SoundManager.Instance().BGMMute = bgmMute;
		SoundManager.Instance().SFXMute = sfxMute;

        // UI sounds have no setting of their own and follow the SFX volume and mute.
        UISoundManager.Instance().UIVolume = sfxVolum;
        UISoundManager.Instance().UIVoluemMute = sfxMute;
    }

    /// <summary>
    /// Opens through UILoadManager, enables the blocking collider, plays every child tween forward,
    /// then loads the saved settings into the controls.
    /// </summary>
    public void OpenOptionMenu() {
        UILoadManager.Instance().Open(gameObject, true);
        collider.enabled = true;
        foreach (UITweener tween in gameObject.GetComponentsInChildren<UITweener>()) {
            tween.PlayForward();
        }
        Initialize();
    }

    /// <summary>
    /// Tabs are matched by the last character of the toggle name: 0 is Info, 1 is Sound and 2 is
    /// General. Each panel's visibility follows its toggle's on/off state.
    /// </summary>
    public void OnSelectedTab(UIToggle toggle) {

        if (toggle.name.EndsWith("0")) {
            InfoPanel.SetActive(toggle.value);
        }
        if (toggle.name.EndsWith("1")) {
            SoundPanel.SetActive(toggle.value);
        }
        if (toggle.name.EndsWith("2")) {
            GeneralPanel.SetActive(toggle.value);
        }

    }

    /// <summary>
    /// Fills the working fields from prefs and pushes them into the toggles and sliders. Quality
    /// comes from the level now active rather than from prefs.
    /// </summary>
    void Initialize() {
        locale = PlayerPrefsScript.GetString("Language", Localization.language);
        qualityLevel = QualitySettings.GetQualityLevel();
        resolutionLevel = PlayerPrefsScript.GetInt("Resolution", 2);
        frameLevel = PlayerPrefsScript.GetInt("Framerates", 2);
        HPBarDisplay = PlayerPrefsScript.GetInt("HPBarDisplay", 1);
		SkillMenuDisplay = PlayerPrefsScript.GetInt("SkillMenuDisplay", 1);
        if( gameVersion != null)
		{
			gameVersion.text = GameVersion.MakeString();
		}
		
        if (memberNumber != null)
        {
            // This label and the NID label both show userinfo.kId; only the NID path checks
            // userinfo for null first.
            memberNumber.text = UserDataManager.Instance().userinfo.kId.ToString();
        }
        SoundInitialize();

        GameObject memberID = UtilFunctions.GetChildObjectByName(InfoPanel, "NID", true);
        if (memberID != null)
        {
            UILabel nidLabel = memberID.GetComponent<UILabel>();
            if (nidLabel != null)
            {
                if (UserDataManager.Instance().userinfo != null)
                {
                    nidLabel.text = UserDataManager.Instance().userinfo.kId.ToString();
                }
            }
        }

        // Push On/Off
        bPushEnable = (1 == PlayerPrefsScript.GetInt("PushEnable", 1));

        // Setting a toggle's value can fire the On* handlers below; they store the same level that
        // was just read, so the fields keep their values.
        UpdateNation(this.locale);
        UpdateQuality(this.qualityLevel);
        UpdateResolution(this.resolutionLevel);
        UpdateFramerates(this.frameLevel);
        UpdateHPBar(this.HPBarDisplay);
        UpdateSkill(this.SkillMenuDisplay);
        if(PushToggle) PushToggle.value = bPushEnable;

        // Chat On/Off
        bChatToggleEnable = (1 == PlayerPrefsScript.GetInt("ChatToggleActive", 0));
        if (ChatToggle) ChatToggle.value = bChatToggleEnable;
    }

    public void OnSelectQuality(UIToggle toggle) {
        if (toggle.value) {
            // The level is the number before the first underscore of the toggle name, for example
            // "1_Resolution_x" gives 1. Only the toggle being turned on records a value, so the
            // matching switch-off event is ignored. int.Parse throws if that prefix is not
            // numeric.
            int value = int.Parse(toggle.name.Split('_')[0]);
            qualityLevel = value;
        }
    }
    public void OnSelectResolution(UIToggle toggle) {
        if (toggle.value) {
            int value = int.Parse(toggle.name.Split('_')[0]);
            resolutionLevel = value;
            Debug.Log(value);
        }
    }
    public void OnSelectFramerate(UIToggle toggle) {
        if (toggle.value) {
            int value = int.Parse(toggle.name.Split('_')[0]);
            frameLevel = value;
            Debug.Log(value);
        }
    }
    public void OnSelectNation(UIToggle toggle) {
        if (toggle.value) {
            // The language is the text after the first underscore. It is applied immediately, and
            // the OnLocalization broadcast lets every UI element under the root refresh its text.
            // Cancel puts back the language stored in locale.
            string lang = toggle.name.Split('_')[1];
            foreach (string l in Localization.knownLanguages) {
                if (l == lang) {
                    Localization.language = l;
                    break;
                }
            }
            GameObject fxRoot = UtilFunctions.GetUIRoot();
            if (fxRoot != null) {
                fxRoot.BroadcastMessage("OnLocalization", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void OnHPBarDisplay(UIToggle toggle)
    {
        if (toggle.value)
        {
            int value = int.Parse(toggle.name.Split('_')[0]);
            HPBarDisplay = value;
        }
    }

    public void OnSkillDisplay(UIToggle toggle)
	{
		if( toggle.value )
		{
			int value = int.Parse(toggle.name.Split('_')[0]);
			SkillMenuDisplay = value;
		}
	}

    /// <summary>
    /// Restores the language and the sound snapshot but not the toggle fields; Initialize reloads
    /// those from prefs on the next open anyway.
    /// </summary>
    public void Cancel() {
        Localization.language = locale;
        UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_CancelBtTouch, Vector3.zero, 1.0f);
        // Sound
        SoundCacnel();
        CloseOptionMenu();
    }
    /// <summary>
    /// Quality, resolution and frame-rate toggles set every matching toggle; the HPBar and Skill
    /// versions stop at the first match.
    /// </summary>
    void UpdateQuality(int level) {
        foreach (UIToggle toggle in GetComponentsInChildren<UIToggle>()) {
            if (toggle.name.IndexOf("_Quality_") != -1 && toggle.name.StartsWith(level.ToString() + "_")) {
                toggle.value = true;
            }
        }
    }
    void UpdateResolution(int level) {
        foreach (UIToggle toggle in GetComponentsInChildren<UIToggle>()) {
            if (toggle.name.IndexOf("_Resolution_") != -1 && toggle.name.StartsWith(level.ToString() + "_")) {
                toggle.value = true;
            }
        }
    }
    void UpdateFramerates(int level) {
        foreach (UIToggle toggle in GetComponentsInChildren<UIToggle>()) {
            if (toggle.name.IndexOf("_FrameRate_") != -1 && toggle.name.StartsWith(level.ToString() + "_")) {
                toggle.value = true;
            }
        }
    }
    void UpdateNation(string loc) {
        foreach (UIToggle toggle in GetComponentsInChildren<UIToggle>()) {
            // Matches any toggle whose name ends with the locale string, including toggles from
            // other groups, and stops at the first one found.
            if (toggle.name.EndsWith(loc)) {
                toggle.value = true;
                break;
            }
        }
    }
    void UpdateHPBar(int display) {
        foreach (UIToggle toggle in GetComponentsInChildren<UIToggle>()) {
            if (toggle.name.IndexOf("_HPBar_") != -1 && toggle.name.StartsWith(display.ToString() + "_")) {
                toggle.value = true;
                break;
            }
        }
    }
    void UpdateSkill(int display)
    {
        foreach( UIToggle toggle in GetComponentsInChildren<UIToggle>() )
        {
            if( toggle.name.IndexOf( "_Skill_" ) != -1 && toggle.name.StartsWith( display.ToString() + "_" ) )
            {
                toggle.value = true;
                break;
            }
        }
	}

    /// <summary>
    /// Saves every working field, applies side effects, then calls ApplyOption. ApplyOption reads
    /// these prefs back, so the SetInt calls must come first.
    /// </summary>
    public void Ok() {
        PlayerPrefsScript.SetInt("QualityLevel", qualityLevel);
        PlayerPrefsScript.SetInt("Resolution", resolutionLevel);
        PlayerPrefsScript.SetInt("Framerates", frameLevel);
        PlayerPrefsScript.SetInt("HPBarDisplay", HPBarDisplay);
        PlayerPrefsScript.SetInt("SkillMenuDisplay", SkillMenuDisplay);

        // Push On/Off
        PlatformScript.SetPushEnable(bPushEnable);

        // Chat On/Off
        ChatScript chatScript = UtilFunctions.GetUIRoot().GetComponentInChildren<ChatScript>();
        // The stored flag and summaryChatActive are opposite: when the chat option is on, the
        // summary chat is turned off, and the reverse.
        if (bChatToggleEnable) {
            PlayerPrefsScript.SetInt("ChatToggleActive", 1);
            if (chatScript) {
                chatScript.summaryChatActive = false;
            }
        }
        else {
            PlayerPrefsScript.SetInt("ChatToggleActive", 0);
            if (chatScript) { 
                chatScript.summaryChatActive = true;
            }
        }

        ApplyOption();

        // Re-captures the sound snapshot after the sound managers have been updated, so a later
        // Cancel restores the values confirmed here.
        SoundApply();

        UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_OkBtTouch, Vector3.zero, 1.0f);

        // Searches only this popup's parents for a battle HUD, so the HP bar choice takes effect
        // at once during battle.
        UIBattleHUD hud = NGUITools.FindInParents<UIBattleHUD>(gameObject);
        if (hud) {
            hud.HPBarDisplay = HPBarDisplay;
        }

        CloseOptionMenu();
    }
    void CloseOptionMenu(){
        StartCoroutine(CloseOption());
    }
    /// <summary>
    /// Reverses only the tweens on this object, not the child tweens started on open, and waits for
    /// the longest one. The collider is turned off first so the closing popup no longer catches
    /// input.
    /// </summary>
    IEnumerator CloseOption() {
        float duration = 0f;
        foreach (UITweener tween in gameObject.GetComponents<UITweener>()) {
            duration = Mathf.Max(duration, tween.duration);
            tween.PlayReverse();
        }
        collider.enabled = false;
        while (0 < duration) {
            // Counts down with RealTime.deltaTime, one frame per pass.
            duration -= RealTime.deltaTime;
            yield return null;
        }
        UILoadManager.Instance().Close(gameObject);

		// Only applies when the UI root carries a UIBattleHUD, that is when the popup was opened
		// over a paused battle.
		UIBattleHUD UIRootComponentClass = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
		if(UIRootComponentClass) UIRootComponentClass.ClosePauseMenu();

        // Unload Resource
        UtilFunctions.GetPrefabLoadManager().Release(WorldMapScript.optionAssetName);
    }

    public void OnUnRegister() {
        StartCoroutine(StartCheckUnregister());
    }

    /// <summary>
    /// Asks for confirmation, unregisters, logs the account out unless it is a guest, and resets
    /// the app only if unregistering succeeded.
    /// </summary>
    protected IEnumerator StartCheckUnregister() {

        bool bOk = false;
        // bOk is set to the negation of the dialog callback's value, so the process continues only
        // when the callback receives false.
        yield return MessageBox.ShowYesNo("Text_UnregisterConfirm", (bool r) => { bOk = !r; }, "Text_Unregister", "Text_Cancel" );
        if (!bOk) {
            yield break;
        }

        bool isSuccess = false; 
        yield return StartCoroutine(UserDataManager.Instance().Unregister((bool success) => { isSuccess = success; }));

        // logout
        if (!UserDataManager.Instance().userinfo.GuestMode) {
            // This logout runs whether or not the unregister call succeeded.
            yield return StartCoroutine(KakaoPlatform.Instance().LogoutProcess());
        }

        // Delete All and Reload Application
        if (isSuccess) {
            // Clears all stored prefs before reloading scene 1, so the next start runs with
            // default settings.
            PlayerPrefsScript.DeleteAll();
            Application.LoadLevel(1);
        }
    }

    /// <summary>
    /// Opens the terms page in the external browser, while the other link buttons use the in-app
    /// web view.
    /// </summary>
    public void OnTerms() { // 약관
		Application.OpenURL("https://cs.example/policy/terms?companyCd=COMPANY&langCd=ko");
    }

    public void OnCoupon() {

        // The coupon page is blocked while a tutorial is running; a notice is shown instead.
        if (TutorialScript.IsInTutorials) {
            MessageBox.ShowOk("Text_CheckTutorial_NotPlay", (bool b) => { }, "Text_OK");
            return;
        }

        string url = AssetBundleManager.Instance().couponUrl;
        UtilFunctions.OpenWebView(url, Localization.Get("Text_WebView_Coupon"));
    }

    public void OnNoticeUrl() { // 공지사항
        string url = UserDataManager.Instance().NOTICE_URL;
        UtilFunctions.OpenWebView(url, Localization.Get("Text_WebView_NoticeBoard"));
    }

    public void OnLogout() {
        StartCoroutine(LogoutProcess());
    }

    /// <summary>
    /// Logs out after a confirmation that uses the same negated callback as unregistering. Unlike
    /// unregistering, it keeps prefs and only clears world data before reloading scene 1.
    /// </summary>
    IEnumerator LogoutProcess() {
        bool bLogout = false;
        yield return MessageBox.ShowYesNo("Text_AskLogout", (bool b) => { bLogout = !b; }, "Text_Yes", "Text_No");
        if (bLogout) {
            // logout
            if (!UserDataManager.Instance().userinfo.GuestMode) {
                yield return StartCoroutine(KakaoPlatform.Instance().LogoutProcess());
            }
            UserDataManager.Instance().ClearWorldInfo_Logout();
            Application.LoadLevel(1);
        }
    }

    public void OnCSUrl() {
        string url = AssetBundleManager.Instance().csUrl;
        UtilFunctions.OpenWebView(url, Localization.Get("Text_WebView_CS"));
    }

    public void OnCafe()
    {
        string url = AssetBundleManager.Instance().cafeUrl;
        UtilFunctions.OpenWebView(url, Localization.Get("Text_WebView_Cafe"));
    }

    /// <summary>
    /// Only records the choice; Ok calls PlatformScript.SetPushEnable with it. The null check
    /// guards against a missing sender.
    /// </summary>
    public void OnPushToggle(UIToggle toggle) {
        if (toggle) {
            bPushEnable = toggle.value;
        }
    }

    public void OnChatToggle(UIToggle toggle) {
        if (toggle) {
            bChatToggleEnable = toggle.value;
        }
    }

    /// <summary>
    /// Copies the text shown in the member number label to the clipboard, shows a short tooltip at
    /// the popup's position, and logs the clipboard read back.
    /// </summary>
    public void OnMemberNumberCopy() {
        string number = memberNumber.text;
        PlatformScript.SetClipboard("CrystalHearts UserID", number);
        UtilFunctions.CreateTooltipBox(gameObject.transform.position, Localization.Get("Text_Copy_Sucess"), false, false, 0, 1.0f, 5.0f);
        Debug.Log("[OnMemberNumberCopy] Copyed - " + PlatformScript.GetClipboard());
    }

    public void OnNotYet() 
    {
        // Placeholder handler for features that are not available; it shows the Text_NotYet
        // notice.
        MessageBox.ShowOk("Text_NotYet", (bool _) => { }, null);
    }

    //사운드 관련

    protected void SoundInitialize()//볼륨설정과 UI를 초기화 한다 
    {
        //기존 볼륨과 뮤트값을 저장한다
        CurrnetBGMVolum = SoundManager.Instance().BGMVolume;
        CurrnetSFXVolum = SoundManager.Instance().SFXVolume;
        bBGMmute = SoundManager.Instance().BGMMute;
        bSFXmute = SoundManager.Instance().SFXMute;

        // Setting the controls can call the volume and mute handlers; because the values are equal
        // to the current ones, the volume handlers leave the state as it is.
        BgmVolumSlider.value = CurrnetBGMVolum;
        SFXVolumSlider.value = CurrnetSFXVolum;
        BGMmuteToggle.value = bBGMmute;
        SFXmuteToggle.value = bSFXmute;
    }

    protected void SoundApply()//볼륨을 저장 
    {
        CurrnetBGMVolum = SoundManager.Instance().BGMVolume;
        CurrnetSFXVolum = SoundManager.Instance().SFXVolume;
        bBGMmute = SoundManager.Instance().BGMMute;
        bSFXmute = SoundManager.Instance().SFXMute;
    }

    protected void SoundCacnel()//볼륨 되돌림
    {
        SoundManager.Instance().BGMVolume = CurrnetBGMVolum;
        SoundManager.Instance().SFXVolume = CurrnetSFXVolum;
        SoundManager.Instance().BGMMute = bBGMmute;
        SoundManager.Instance().SFXMute = bSFXmute;
    }

    //UI 관련

    public void OnBGMVolum(float value)
    {
        // The equality check means an unchanged value, such as the slider being set in
        // SoundInitialize, leaves mute alone. A real change applies the volume and unmutes the
        // channel.
        if(!Mathf.Approximately(SoundManager.Instance().BGMVolume, value))
        {
            SoundManager.Instance().BGMVolume = value;
            BGMmuteToggle.value = false;
            SoundManager.Instance().BGMMute = false;
        }
    }

    public void OnSFXVolum(float value)
    {
        if (!Mathf.Approximately(SoundManager.Instance().SFXVolume, value))
        {
            SoundManager.Instance().SFXVolume = value;
            SFXmuteToggle.value = false;
            SoundManager.Instance().SFXMute = false;
        }
    }

    /// <summary>
    /// Muting keeps the stored volume and dims the slider to half alpha as a visual cue; unmuting
    /// restores full alpha.
    /// </summary>
    public void OnBGMMute(bool value)
    {
        SoundManager.Instance().BGMMute = value;
        if(value)
        {
            BgmVolumSlider.alpha = 0.5f;
        }
        else
        {
            BgmVolumSlider.alpha = 1.0f;
        }
    }

    public void OnSFXMute(bool value)
    {
        SoundManager.Instance().SFXMute = value;

        if (value)
        {
            SFXVolumSlider.alpha = 0.5f;
        }
        else
        {
            SFXVolumSlider.alpha = 1.0f;
        }
    }
}
