/*
 * Creates speech balloons above characters; OnTalk and OnShout do nothing.
 */
using UnityEngine;

public class UIBattleScript : MonoBehaviour
{
	public GameObject talkBallonPrefab;
	/// <summary>
	/// Holds only the most recently created balloon.
	/// </summary>
	private GameObject talkBallon;
	
	public TalkBallonScript CreateTalkBallon (GameObject target, string text, float height, float durationTime, float speed)
	{
		PlayerController ch = target.GetComponent<PlayerController>();
    	// A balloon is made only for a target that has a PlayerController and HP above zero.
    	// Otherwise null is returned, and callers must handle that.
    	if ( null != talkBallonPrefab && ch && 0 < ch.characterInfo.HP )
		{
			talkBallon = (GameObject)Instantiate(talkBallonPrefab);
			TalkBallonScript talkScript = (TalkBallonScript)talkBallon.GetComponent(typeof(TalkBallonScript));
			talkScript.durationTime = durationTime;
			talkScript.target = target;
			talkScript.SetText( text );
			// The horizontal offset is fixed at 0.5; the height comes from the caller.
			talkScript.SetOffset( 0.5f, height );
			talkScript.speed = speed;
			return talkScript;
		}
		return null;
	}

	public void OnTalk( GameObject obj, string talk )
	{
	}
	
	public void OnShout( GameObject obj, string talk )
	{
	}
}
