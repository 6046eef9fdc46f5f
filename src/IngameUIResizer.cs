/*
 * Adjusts the battle UI once at start. In world boss battles it shrinks the skill panel and shifts
 * anchors. On any screen narrower than minimumAspect, it scales every listed anchor object down by
 * the aspect ratio and sends OnSizeChange to its children.
 */
using UnityEngine;

public class IngameUIResizer : MonoBehaviour
{
    public GameObject[] resizeAnchor;
    
	public Vector2 minimumAspect = new Vector2(800, 480);
    
	private int SkillPanelBottomAnchor = -44;
    void Start()
    {                
        // World boss changes are matched by object name; other listed objects are untouched here.
        if(UtilFunctions.GetBattleInfo().world == WORLD_TYPE.WORLDBOSS)
        {
            for(int i=0; i< resizeAnchor.Length; i++)
            {
                if(resizeAnchor[i].name.Equals("SkillPanel"))
                {
                    resizeAnchor[i].transform.localScale = new Vector3(0.7f, 0.7f, 1);
                    UIWidget widgeTemp =  resizeAnchor[i].GetComponent<UIWidget>();
                    widgeTemp.bottomAnchor.absolute = SkillPanelBottomAnchor;
                }
                else if(resizeAnchor[i].name.Equals("SkillInfoPanel"))
                {
                    UIWidget textWidget = null;
                    if(UtilFunctions.GetChildComponentByName<UIWidget>(resizeAnchor[i], "BG", out textWidget))
                    {
                        textWidget.leftAnchor.absolute = 80 ;
                        textWidget.rightAnchor.absolute = 711 ;
                    }        
                }
            }
        }
        
        // For example, 1024x768 gives 1.333 against 800/480 = 1.667, a factor of 0.8. This applies
        // after the world boss scaling, so the skill panel ends at 0.56.
        float actualAspect = (float)Screen.width / (float)Screen.height;
        float minimumAspect = this.minimumAspect.x / this.minimumAspect.y;
        
        if ( actualAspect < minimumAspect ) {
            foreach ( var visual in this.resizeAnchor ) {
                if ( visual == null )
                    continue;
                visual.transform.localScale = visual.transform.localScale * (actualAspect / minimumAspect);
                visual.BroadcastMessage( "OnSizeChange", SendMessageOptions.DontRequireReceiver );
            }
        }
    }    
}
