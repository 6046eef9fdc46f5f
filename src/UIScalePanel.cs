/*
 * Stretches a nine-piece sprite frame to Width and Height by growing the edge and background
 * scales and shifting the right and bottom pieces. Initialize snapshots the starting scales and
 * positions. UpdateSize adds the sizes to those snapshots, so it must follow Initialize, and
 * repeated calls don't accumulate. Start runs both once.
 */
using UnityEngine;

// <summary>
// 이미지 스케일에 따른 픽셀 뭉개짐을 방지하기 위해 패널 사이즈에 따라 사이구의 스케일을 조절하는 스크립트
// </summary>
public class UIScalePanel : MonoBehaviour {
    public GameObject Sprite_TopLeft;
    public GameObject Sprite_TopCenter;
    public GameObject Sprite_TopRight;
    public GameObject Sprite_MiddleLeft;
    public GameObject Sprite_MiddleRight;
    public GameObject Sprite_BottomLeft;
    public GameObject Sprite_BottomCenter;
    public GameObject Sprite_BottomRight;
    public GameObject Sprite_Background;

    public float Width = 100;
    public float Height = 100;

    /// <summary>
    /// UpdateSize offsets from these baselines, not from the current transforms.
    /// </summary>
    Vector3 initialTopCenterScale;
    Vector3 initialBottomCenterScale;
    Vector3 initialBackgroundScale;
    Vector3 initialMiddleLeftScale;
    Vector3 initialMiddleRightScale;
    Vector3 initialTopRightPosition;
    Vector3 initialMiddleRightPosition;
    Vector3 initialBottomLeftPosition;
    Vector3 initialBottomCenterPosition;
    Vector3 initialBottomRightPosition;

    // Use this for initialization
    void Start () {
        Initialize();
        UpdateSize();
    }
	
	// Update is called once per frame
	void Update () {

	}

    public void Initialize()
    {
        // The top-left transform and the top-center position are never stored or changed, so they
        // stay put while the frame grows right and down.
        initialTopCenterScale = Sprite_TopCenter.transform.localScale;
        initialBottomCenterScale = Sprite_BottomCenter.transform.localScale;
        initialBackgroundScale = Sprite_Background.transform.localScale;
        initialMiddleLeftScale = Sprite_MiddleLeft.transform.localScale;
        initialMiddleRightScale = Sprite_MiddleRight.transform.localScale;
        initialTopRightPosition = Sprite_TopRight.transform.localPosition;
        initialMiddleRightPosition = Sprite_MiddleRight.transform.localPosition;
        initialBottomLeftPosition = Sprite_BottomLeft.transform.localPosition;
        initialBottomCenterPosition = Sprite_BottomCenter.transform.localPosition;
        initialBottomRightPosition = Sprite_BottomRight.transform.localPosition;
    }

    // Update Panel Sprite By Width and Height
    public void UpdateSize()
    {                
        float calcWidth = Width;
        // Negated so the bottom row moves down as Height grows, e.g. Height 100 puts the bottom
        // pieces at their initial y minus 100.
        float calcHeight = -Height;
        Vector3 temp;

        // Update Scale
        temp = Sprite_TopCenter.transform.localScale;
        // The scale is offset by adding, so Width is in scale units: a baseline x scale of 1 with
        // Width 100 becomes 101.
        temp.x = initialTopCenterScale.x + Width;
        Sprite_TopCenter.transform.localScale = temp;

        temp = Sprite_BottomCenter.transform.localScale;
        temp.x = initialBottomCenterScale.x + Width;
        Sprite_BottomCenter.transform.localScale = temp;

        temp = Sprite_Background.transform.localScale;
        temp.x = initialBackgroundScale.x + Width;
        temp.y = initialBackgroundScale.y + Height;
        Sprite_Background.transform.localScale = temp;

        // Update Position
        temp = Sprite_TopRight.transform.localPosition;
        // The right column shifts by the full Width, keeping it flush with the stretched top edge.
        temp.x = initialTopRightPosition.x + calcWidth;
        Sprite_TopRight.transform.localPosition = temp;

        temp = Sprite_MiddleRight.transform.localPosition;
        temp.x = initialMiddleRightPosition.x + calcWidth;
        Sprite_MiddleRight.transform.localPosition = temp;

        // The side pieces stretch only vertically, by the added Height.
        temp = Sprite_MiddleLeft.transform.localScale;
        temp.y = initialMiddleLeftScale.y+ Height;
        Sprite_MiddleLeft.transform.localScale = temp;

        temp = Sprite_MiddleRight.transform.localScale;
        temp.y = initialMiddleRightScale.y + Height;
        Sprite_MiddleRight.transform.localScale = temp;
        
        // The bottom-right corner moves on both axes, e.g. Width 100 and Height 50 shift it by
        // (+100, −50).
        temp = Sprite_BottomRight.transform.localPosition;
        temp.x = initialBottomRightPosition.x + calcWidth;
        temp.y = initialBottomRightPosition.y + calcHeight;
        Sprite_BottomRight.transform.localPosition = temp;

        temp = Sprite_BottomCenter.transform.localPosition;
        temp.y = initialBottomCenterPosition.y + calcHeight;
        Sprite_BottomCenter.transform.localPosition = temp;

        // Bottom-left moves only down, and its x stays on the left edge.
        temp = Sprite_BottomLeft.transform.localPosition;
        temp.y = initialBottomLeftPosition.y + calcHeight;
        Sprite_BottomLeft.transform.localPosition = temp;
    }
}
