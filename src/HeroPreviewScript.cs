/*
 * Shows a 3D model of a hero in a preview panel, fitted to a viewport between two corner objects
 * and rotated by dragging. The panel can also load a separate stage scene with that hero as the
 * player. Open records the panel to return to and starts the model load. ShowModelProcess replaces
 * the previous model asynchronously, and OnClose hides everything and reactivates the return
 * panel.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class HeroPreviewScript : MonoBehaviour
{
    public GameObject PreviewModelObject;
    public GameObject PreviewCamera;
    public GameObject PreviewTopLeft;
    public GameObject PreviewBottomRight;
    public CharacterSlot HeroInfo;

    GameObject ReturnPanel;
    /// <summary>
    /// Holds the vnum of the model actually shown. It is set only after loading ends and is 0 while
    /// no model is shown or one is loading.
    /// </summary>
    int previewVnum;

    bool bEnteringPreview = false;

    public void Open(CharacterSlot slot, GameObject returnPanel)
    {
        ReturnPanel = returnPanel;

        gameObject.SetActive(true);
        ShowModel(slot.StatInfo.No);

        if (HeroInfo != null)
        {
            HeroInfo.Initialize(slot.StatInfo);
        }
    }

    /// <summary>
    /// A vnum of 0 hides the preview camera. A different vnum starts a new load, while the vnum
    /// already shown is ignored.
    /// </summary>
    public void ShowModel(int vnum)
    {
        if(vnum == 0)
        {
            previewVnum = 0;
            PreviewCamera.SetActive(false);
        }
        else
        {
            if (previewVnum != vnum)
            {
                previewVnum = 0;
                StartCoroutine(ShowModelProcess(vnum));
            }
        }
    }

    // 캐릭터 회전 시키기
    void OnDrag(Vector2 delta)
    {
        PreviewCamera.SendMessage("DragRotation", delta, SendMessageOptions.DontRequireReceiver);
    }

    IEnumerator ShowModelProcess(int vnum)
    {
        // 청소
        foreach (Transform child in PreviewModelObject.GetComponentsInChildren<Transform>())
        {
            // GetComponentsInChildren includes the root itself, so it is skipped and only the
            // previous model is destroyed.
            if (child != PreviewModelObject.transform)
                Destroy(child.gameObject);
        }

        CSDataLibrary.CHeroData info = GameDataTable.Instance().GetHeroInfo(vnum);
        if (info != null)
        {
            // 신규생성
            GameObject prefab = null;
            yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(
                info.PREFAB,
                delegate(GameObject inPrefab)
                {
                    prefab = inPrefab;
                }));

            if (prefab != null)
            {
                GameObject heroObject = Instantiate(prefab) as GameObject;
                heroObject.transform.parent = PreviewModelObject.transform;
                heroObject.transform.localScale = Vector3.one;
                heroObject.transform.localPosition = Vector3.zero;
                heroObject.transform.localRotation = Quaternion.identity;

                heroObject.AddComponent<SetupEnvironmentMaterial>();

                UIViewport uiViewport = PreviewCamera.GetComponent<UIViewport>();
                uiViewport.topLeft = this.PreviewTopLeft.transform;
                uiViewport.bottomRight = this.PreviewBottomRight.transform;

                // The camera is turned on one frame after the model and viewport are set up.
                yield return null; 
                PreviewCamera.SetActive(true);

                PreviewCamera.GetComponent<PreviewCamera>().SetTarget(heroObject);
            }

            // Set even when the prefab failed to load, so a repeat request for this vnum does not
            // retry.
            previewVnum = vnum;
        }
    }

    public void OnClose()
    {
        // Ignored once OnPreview has started loading the stage.
        if (bEnteringPreview)
            return;

        ShowModel(0);
        gameObject.SetActive(false);
        if(ReturnPanel)
        {
            ReturnPanel.SetActive(true);
        }
    }

    public void OnPreview()
    {
        bEnteringPreview = true;
        StartCoroutine(EnterPreviewStage());
    }

    /// <summary>
    /// Loads the hero prefab and tags it as the player at place index 0. The player is kept across
    /// the load, and the scene then loads with activation allowed.
    /// </summary>
    IEnumerator EnterPreviewStage()
    {
        GameObject prefab = null;
        yield return StartCoroutine(AssetBundleManager.Instance().LoadHero(
            this.HeroInfo.StatInfo.prefab_path,
            delegate(GameObject inPrefab)
            {
                prefab = inPrefab;
            }));

        GameObject player = Instantiate(prefab) as GameObject;
        player.tag = "Player";
        player.layer = LayerMask.NameToLayer("Player");
        player.transform.localRotation = Quaternion.Euler(new Vector3(0f, 90f, 0f));
        PlayerController pc = player.GetComponent<PlayerController>();
        pc.characterInfo = GameDataTable.Instance().GetCharacterInfo(this.HeroInfo.StatInfo.STAR_RATE, this.HeroInfo.StatInfo.No, 30);
        pc.characterInfo.PLACE_INDEX = 0;  // 미리보기 스테이지에서의 영웅 위치는 항상 HEROPLACE_INDEX = 0번이다.

        player.SendMessage("SetDontDestroyOnLoad", true);

        AsyncOperation op = null;
        yield return StartCoroutine(AssetBundleManager.Instance().LoadScene(
            "000_WorldMap/CatalogueStage",
            delegate(AsyncOperation inOp)
            {
                op = inOp;
            }));

        op.allowSceneActivation = true;

        yield return op;
    }
}
