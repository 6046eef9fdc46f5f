/*
 * Starts the pre-stage scenario for the configured act and stage on the easy dungeon through the
 * start panel's EnterStageScript, and records that the intro has played.
 */
using UnityEngine;

public class IntroScript : MonoBehaviour
{
    /// <summary>
    /// Act and stage numbers passed to DoScenario, set on the component.
    /// </summary>
    public int scenarioAct;
    public int scenarioStage;
    // Use this for initialization
    void Start()
    {
        //여기서 시나리오 출력
        GameObject enterPanel = GameObject.Find("StartEnterPanel");
        if (enterPanel != null)
        {
            EnterStageScript enterStage = enterPanel.GetComponent<EnterStageScript>();
            if (enterStage)
            {
                enterStage.DoScenario(WORLD_TYPE.DUNGEON, scenarioAct, scenarioStage,DUNGEON_DIFFICULTY.EASY, CScenarioClipData.SCENE_TYPE.PRE);
                // The flag is written only when the panel and its script were found and the
                // scenario call was made.
                PlayerPrefsScript.SetInt("Played_Intro", 1);
            }
        }
      
    }

    // Update is called once per frame
    void Update()
    {

    }

}
