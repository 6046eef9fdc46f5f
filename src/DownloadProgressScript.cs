/*
 * Drives a download screen with a progress bar and counter, plus an optional paged image viewer
 * shown while the download runs. The caller reports progress through UpdateDownload and finishes
 * with EndDownload. If SetWebtoonMode opened the viewer, the end swaps the progress bar for a
 * close control; otherwise the screen destroys itself. Pages load images from Resources by number,
 * wrap between 1 and maxDownloadImagePage, and reuse one texture.
 */
using System;
using GameMessage;
using UnityEngine;

public class DownloadProgressScript : MonoBehaviour
{
    /// <summary>
    /// Links a page number to the button that jumps to it in GoPage.
    /// </summary>
    [Serializable]
    public struct PAGE_BUTTON
    {
        public int page;
        public GameObject button;
    }

    public GameObject webtoonObject;
    public GameObject closeWebtoonObject;
    public GameObject downloadProgressObject;

    public UITexture imageTexture;
    public UISlider downloadSlider;
    public UILabel downloadProgressText;

    protected bool bWebtoonMode;

    public PAGE_BUTTON[] pageButtons;

    public int maxDownloadImagePage = 5;
    protected int currentImagePage = 1;

    public void SetWebtoonMode()
    {
        // This guard keeps repeated calls from reloading the current page.
        if (bWebtoonMode)
            return;

        bWebtoonMode = true;

        LoadImage(currentImagePage);

        webtoonObject.SetActive(true);
    }

    public void UpdateDownload(float progress, int current, int max)
    {
        closeWebtoonObject.SetActive(false);
        downloadProgressObject.SetActive(true);

        downloadSlider.value = progress;
        // For current 3 and max 10 the label reads [3/10].
        downloadProgressText.text = "[" + current.ToString() + "/" + max + "]";
    }

    public void EndDownload()
    {
        downloadSlider.value = 1.0f;

        if (bWebtoonMode) {
            downloadProgressObject.SetActive(false);
            closeWebtoonObject.SetActive(true);
        } else {
            OnSkip();
        }
    }

    public void LoadImage(int image_no)
    {
        // Page 7 loads the resource Toons/07.jpg, which must be a TextAsset holding encoded image
        // bytes; a missing asset leaves the current image unchanged.
        TextAsset bindata = Resources.Load("Toons/" + string.Format("{0:D2}.jpg", image_no)) as TextAsset;
        if (bindata) {
            Texture2D texture = imageTexture.mainTexture as Texture2D;
            // The texture already on the UITexture is reused when it is a Texture2D; otherwise a
            // 1280x720 one is made, and LoadImage resizes it to the decoded image.
            if (texture == null) {
                texture = new Texture2D(1280, 720, TextureFormat.RGB24, false);
            }

            if (texture && texture.LoadImage(bindata.bytes)) {
                imageTexture.mainTexture = texture;
            }
        }
    }

    public void GoPage(GameObject obj)
    {
        int page = -1;
        foreach (PAGE_BUTTON page_button in pageButtons) {
            if (obj == page_button.button) {
                page = page_button.page;
                break;
            }
        }

        // An object that matches no entry leaves the page unchanged.
        if (page == -1)
            return;

        currentImagePage = page;
        LoadImage(currentImagePage);
    }

    public void OnNext()
    {
        currentImagePage++;
        // With the default maximum of 5, Next from page 5 wraps to 1, and Prev from page 1 wraps
        // to 5.
        if (currentImagePage > maxDownloadImagePage) {
            currentImagePage = 1;
        }

        LoadImage(currentImagePage);
    }

    public void OnPrev()
    {
        currentImagePage--;
        if (currentImagePage <= 0) {
            currentImagePage = maxDownloadImagePage;
        }

        LoadImage(currentImagePage);
    }

    public void OnSkip()
    {
        this.gameObject.SetActive(false);
        UnityEngine.Object.Destroy(this.gameObject);
    }
}
