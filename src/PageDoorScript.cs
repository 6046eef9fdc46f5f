/*
 * Runs the full-screen loading overlay between scenes. Awake keeps only one instance by name and
 * reads a CSV into a static table of tips and images keyed by world, act, stage and difficulty.
 * Initialize picks a random image and tip for the destination and fades the overlay in.
 * MoveToStage keeps the overlay alive across the scene switch, waits until it is fully shown, then
 * loads the scene. OnLevelWasLoaded then opens or fades it out and destroys it. Meanwhile Update
 * drives the fade and a smoothed progress bar, whose target is the static NewProgressValue.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class PageDoorScript : MonoBehaviour {

    [System.Serializable]
    public struct ImagePriority {
        public Texture Image;
        public int Count;
    }

    [System.Serializable]
    public struct LoadingInfo {
        public string[] Images;
        public string[] Tips;
    }
    /// <summary>
    /// Static, so the table is parsed once and shared by every later overlay, including ones
    /// created in later scenes.
    /// </summary>
    public static Dictionary<string, LoadingInfo> LoadingInfos = new Dictionary<string, LoadingInfo>();
    public TextAsset TableCSV;

    /// <summary>
    /// Target progress from 0 to 1. SetProgress stores its clamped input here and Update feeds it
    /// back each frame, so anything that writes this field moves the bar.
    /// </summary>
    public static float NewProgressValue = 0;

    /// <summary>
    /// Last whole percent written to the label, starting at -1 so the first value always updates
    /// the label.
    /// </summary>
    private int ProgressLastValue = -1;

    bool closeMode = false;
    /// <summary>
    /// Time when the current fade finishes; 0 means no fade has been scheduled yet, which IsClosed
    /// treats as not shown.
    /// </summary>
    float goalTime = 0;

    //UI에서 직접 타겟을 설정해준다
    UITexture Progress;
    int ProgressInitialWidth;

    UILabel ProgressLabel;

    float lastProgress = 0;

    //월드로 이동하는 것을 알림
    bool ToWorld = false;

    void Awake() {
        //둘중 하나를 지운다
        GameObject[] gos = FindObjectsOfType<GameObject>();
        // If another object with this name already exists, the new one destroys itself, so the
        // overlay carried over from the last scene is kept.
        foreach (GameObject go in gos) {
            if (go.name == name && go != gameObject) {
                Destroy(gameObject);
                return;
            }
        }
        if (LoadingInfos.Count == 0 && TableCSV != null) {
            CSDataLibrary.CSVReader reader = CSDataLibrary.CSVReader.LoadCSV(TableCSV.text, false);
            LoadingInfos.Clear();
            for (int i = 0; i < reader.ROWS; i++) {
                string worldType = reader.GetData(i, "WorldType");
                int act = reader.GetDataInt(i, "Act");
                int stage = reader.GetDataInt(i, "Stage");
                string difficulty = reader.GetData(i, "Difficulty");

                string tips = reader.GetData(i, "Tips");
                string images = reader.GetData(i, "Images");

                string[] tipSplit = tips.Split(',');
                string[] imageSplit = images.Split(',');
                // Each row stores comma-separated tip keys and image names. When two rows have the
                // same key, the first one is kept and the later one is logged and skipped.
                if (tipSplit.Length == 0 || imageSplit.Length == 0) {
                    Debug.LogError("[PageDoor] Invalid data in CSV: " + i);
                    continue;
                }
                Debug.Log(images);

                string key = string.Format("{0}_{1}_{2}_{3}", worldType, act, stage, difficulty);
                if (LoadingInfos.ContainsKey(key)) {
                    Debug.LogError("[PageDoor] Duplicate data in CSV: " + key);
                    continue;
                }

                LoadingInfo info;
                info = new LoadingInfo();
                info.Tips = tipSplit;
                info.Images = imageSplit;

                LoadingInfos.Add(key, info);
            }
        }
    }

    void OnLevelWasLoaded() {
        if (Application.loadedLevelName.ToLower().IndexOf("trans_map") != -1)
            return;
        NewProgressValue = 1.0f;
        Animation anim = GetComponentInChildren<Animation>();
        if (anim) {
            anim.clip = anim.GetClip("UI_PageDoor_Open");
            anim.Play();
            Invoke("DestroySelf", anim.clip.length);
        }
        else {
            //콜라이더 매니저를 쓰지 않아서 무조건 딜레이를 준다
            goalTime = Time.time + 0.4f;
            closeMode = true;
        }
    }

    void DestroySelf() {
        Destroy(gameObject);
    }

    /// <summary>
    /// Looks up the table with fallbacks. For act 3 stage 2 it tries world_3_2_difficulty, then
    /// world_3_0_difficulty, then world_0_0_difficulty, then world_0_0_EASY. If nothing matches,
    /// the image stays null and the tip stays empty.
    /// </summary>
    public void Initialize(WORLD_TYPE world, int act, int stage, DUNGEON_DIFFICULTY difficult) {
        //이미지에 대한 설정을 바꾼다
        string tip = string.Empty;
        Texture image = null;

        string worldName = world.ToString();
        // After MoveToWorldMap the table is looked up under "WORLDMAP" instead of the world enum
        // name.
        if (ToWorld) {
            worldName = "WORLDMAP";
        }

        string key = string.Format("{0}_{1}_{2}_{3}", worldName, act, stage, difficult);
        
        if (!LoadingInfos.ContainsKey(key)) {
            key = string.Format("{0}_{1}_{2}_{3}", worldName, act, 0, difficult);
        }
        if (!LoadingInfos.ContainsKey(key)) {
            key = string.Format("{0}_{1}_{2}_{3}", worldName, 0, 0, difficult);
        }
        if (!LoadingInfos.ContainsKey(key)) {
            key = string.Format("{0}_{1}_{2}_{3}", worldName, 0, 0, DUNGEON_DIFFICULTY.EASY);
        }
        if (LoadingInfos.ContainsKey(key)) {
            LoadingInfo info = LoadingInfos[key];

            string image_use = UtilFunctions.GetRandValue(info.Images);
            string tip_use = UtilFunctions.GetRandValue(info.Tips);
            tip = Localization.Get("Text_Tips_" + tip_use);
            Debug.Log(string.Format("[PageDoor] Image: {0}, Tip: {1}", image_use, tip_use));

			// The image is stored as a TextAsset named "<name>.jpg" under Resources/PageDoor and
			// decoded with LoadImage, which replaces the 1280x720 placeholder size with the
			// image's own size.
			TextAsset textAsset = Resources.Load( "PageDoor/"+image_use+".jpg" ) as TextAsset;
			if (textAsset != null) {
                Texture2D texture = new Texture2D(1280, 720, TextureFormat.RGB24, false);
                if (texture && texture.LoadImage(textAsset.bytes)) {
                    image = texture;
                }
            }
        }
        Debug.Log(string.Format("[PageDoor] Key: {0}, Contains: {1}", key, LoadingInfos.ContainsKey(key)));

        GameObject gameObject = UtilFunctions.FindChild(this.gameObject, "Image");
        if (gameObject) {
            UITexture uiTexture = gameObject.GetComponent<UITexture>();
            if (uiTexture) {
                uiTexture.mainTexture = image;
            }
        }
        gameObject = UtilFunctions.FindChild(this.gameObject, "Tip");
        if (gameObject != null) {
            UILabel label = gameObject.GetComponent<UILabel>();
            if (label) {
                label.width = Screen.width;
                label.text = tip;
            }
        }
        // The full bar width is taken from the layout here; SetProgress scales it by the progress
        // fraction.
        if (UtilFunctions.GetChildComponentByName(this.gameObject, "Progress", out Progress)) {
            ProgressInitialWidth = Progress.width;
        }
        UtilFunctions.GetChildComponentByName(this.gameObject, "ProgressLabel", out ProgressLabel);
        // The fade-in starts at alpha 0 and reaches full opacity 0.3 s later; see Update.
        goalTime = Time.time + 0.3f;
        SetMeshAlpha(0);
        SetProgress(0);
    }

    /// <summary>
    /// Moves the shown progress toward the target by at most deltaTime/0.2 per call, so filling the
    /// bar takes at least 0.2 s. At deltaTime 0.02 the step is at most 0.1. It never moves
    /// backward, because a negative gap is clamped to 0.
    /// </summary>
    void SetProgress(float p) {        
        p = Mathf.Clamp01(p);
        lastProgress += Mathf.Min(Time.deltaTime / 0.2f, Mathf.Clamp01(p - lastProgress));
        if (Progress) {
            
            int w = Mathf.RoundToInt(ProgressInitialWidth * lastProgress);
            Progress.width = w;
        }
        if (ProgressLabel) {
            int prg = Mathf.RoundToInt(lastProgress * 100);
            if (ProgressLastValue != prg) {
                string str = string.Format("{0} %", prg);
                ProgressLabel.text = str;
                ProgressLastValue = prg;
            }
        }
        NewProgressValue = p;
    }

    void Update() {
        // Alpha rises linearly over the 0.5 s before goalTime. Opening sets goalTime 0.3 s ahead,
        // so alpha starts at 0.4 and reaches 1. Closing sets it 0.4 s ahead and inverts, so alpha
        // goes from 0.8 down to 0, and the overlay is destroyed after goalTime.
        float alpha = 1 - Mathf.Clamp01((goalTime - Time.time) / 0.5f);
        if (closeMode) {
            alpha = 1 - alpha;
        }
        SetMeshAlpha(alpha);
        SetProgress(NewProgressValue);
        if (closeMode && goalTime < Time.time) {
            DestroySelf();
        }
    }

    void SetMeshAlpha(float alpha) {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel) {
            panel.alpha = alpha;
        }
    }

    /// <summary>
    /// With an Animation child, the overlay counts as shown once the close clip has stopped
    /// playing; otherwise it counts as shown once the fade-in time has passed.
    /// </summary>
    public bool IsClosed() {
        {
            Animation anim = GetComponentInChildren<Animation>();

            if (anim) {
                return !anim.isPlaying && anim.clip.name == "UI_PageDoor_Close";
            }
        }
        if (goalTime == 0 || goalTime > Time.time) {
            return false;
        }
        return true;
    }

    public void MoveToWorldMap() {
        // The flag only affects a later Initialize call, which then uses the world-map tips.
        ToWorld = true;
        Debug.Log("[PageDoor] MoveToWorldMap");
        MoveToStage("000_WorldMap/WorldMap");
        BattleReportTableScript.Instance().Clear();
    }

    public void MoveToStage(string stageName) {
        StartCoroutine(MovingStage(stageName));
    }

    IEnumerator MovingStage(string stageName) {
        //파괴되지 않도록 한다
        DontDestroyOnLoad(gameObject);
        while (!IsClosed()) {
            yield return new WaitForSeconds(0.1f);
        }

        AsyncOperation asyncOperation = null;
        yield return StartCoroutine(AssetBundleManager.Instance().LoadScene(stageName, (AsyncOperation asyncOp) => { asyncOperation = asyncOp; }));
        // The scene is activated only after the overlay is fully shown and the asynchronous load
        // has started.
        asyncOperation.allowSceneActivation = true;
        yield return null;
    }
}
