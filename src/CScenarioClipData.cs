using UnityEngine;
using System;
using System.IO;

public class CScenarioClipData
{
        /// <summary>
        /// Explicit values pin None, BGMOn and CharacterOn. The members after them count up, so
        /// inserting or reordering entries changes the stored numbers in the data.
        /// </summary>
        public enum SCENE_FUNC
	    {		
		    None = 0,        /*시나리오 최초 함수값  State 첫 참고 용도 */
		    BGMOn = 1 ,      /*BGM On Time(Value), BGM Name(Sub1), Sound m_id(Sub2), BGM Prefab Name(Sub3)*/
		    Scene,           /*Scene Name(Sub1)*/
		    CharacterOn = 3, /*UserSceneObject(Sub1), Entity(Sub2), Index(Value), Equipment(Sub3), OwnerData(Flag) */
		    CharacterAnim,   /*UserSceneObject(Sub1), Anim File Name(Sub2)*/
		    CharacterOff,    /*UserSceneObject(Sub1) */
		    CharacterMove,   /*UserSceneObject(Sub1), MoveX(Sub2), MoveY(Sub3) */
		    Speech,          /*Nimue Textid(Sub1, 0이면 숨김상태로 변경), 사운드 id(Sub2), 파일경로(Sub3)*/
		    /// <summary>
		    /// The value 8080 resets the dungeon end count, and 0 hides the text box.
		    /// </summary>
		    Narraition, 	 /*Fix Textid(Sub1, 0이면 숨김상태로 변경) 숫자가 8080이면 -- Dungeon End Count Reset, 0이면 textbox(보라색 다이얼 로그) 숨김*/
		    EventImage,      /*Image UI Name(Sub1) */
		    BGMOff,          /*BGM Fade Out Time (Value) */
		    Screen,          /*Screen Fade Name(Sub1)*/
		    BackScreen,      /*배경화면 이펙트*/
		    EnterStage,/*Enter Stage - DungeonIndex(Value), Identity(Sub1), StageLevel(Sub2), Required Frique Power(Sub3)*/
		    GoWorld,/*Go to World - WorldType(Sub1) or direct_move(Sub4)*/
			EnvOption,       /*환경설정, 조명, 물리효과들 - Value(필드에 따라 구분자 만들어서 쓰세용)*/
			SceneShake,  		/* Slot/Distance(Value), X(Sub1), Y(Sub2) */
	        Wait,		    /* Value */
		    CameraZoom, /* Value = Slider, Sub1 = 시간(s) */
		    PlaySound, /* Value = Time, Sub1 = audio id, Sub2 = audio path, Sub3 = is_2D 0:2D, 1=3D */
            AnimPause,  /*UserSceneObject(Sub1) */
            AnimResume,  /*UserSceneObject(Sub1) */
            AnimWait,
            ActiveGameObject,/*UserSceneObject(Sub1), ActiveFlag(Sub2) 0:InActive, 1:Active */
			StageCaption,
            ChapterName,        //SceneName(Sub1), ChapterName(Sub2), Subtitle(Sub3)
			ChapterFinish,
			GoWorldForReplay,
			NONE = None,
	    }
	
	    public enum SCENE_TYPE
	    {
		    None = 0,  //B_Event
		    PRE ,     //ScenarioPre
		    POST,      //ScenarioPost		
		    NONE = None, STAGE_PRE = PRE, STAGE_POST = POST,
	    }
	
	    public WORLD_TYPE World;
	    public DUNGEON_DIFFICULTY Difficulty;
	    public int Act;
	    public int Stage;
	    public SCENE_TYPE SceneType;
	    public SCENE_FUNC MainValue;	
	
	    public string Identity;	
	    public string SubValue01;
	    public string SubValue02;
	    public string SubValue03;
	    public string SubValue04;
	    public string SubValue05;

	    public float Time;			//Checking Time

	    /// <summary>
	    /// Key format is World_Difficulty_Act_Stage_SceneType using enum names, e.g.
	    /// "X_Normal_1_2_PRE" for placeholder world X.
	    /// </summary>
	    public string GetMainKey()
	    {
		    return GetMainKey(World, Difficulty, Act, Stage, SceneType);
	    }

	    public static string GetMainKey(WORLD_TYPE world, DUNGEON_DIFFICULTY difficult, int Act, int Stage, SCENE_TYPE scene_type)
	    {
			return world.ToString() + "_" + difficult.ToString() + "_" + Act.ToString() + "_" + Stage.ToString() + "_" + scene_type.ToString();
	    }
}
