/*
 * Puts this object and its direct children on the preview or the unknown UI layer at startup.
 */
using UnityEngine;

//배경 UI 생성시 렌더링 문제 해결을 위해 레이어 부여
public class UILayerSetting : MonoBehaviour 
{
    public bool bPreviewUI = false;
    public static string[] LayerList = new string[] { "UI-Unknown", "UI-Preview" };
    void Start()
    {
        // Index 0 selects "UI-Unknown" and index 1 selects "UI-Preview" from LayerList.
        int iLayer = (bPreviewUI ? 1 : 0);
        int targetLayer = LayerMask.NameToLayer(LayerList[iLayer]);
        if (gameObject.layer != targetLayer)
        {
            gameObject.layer = targetLayer;
            // Only direct children are changed, and only when the object's own layer differed.
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.layer = targetLayer;
            }
        }
    }
}
