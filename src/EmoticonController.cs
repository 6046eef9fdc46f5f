/*
 * Spawns the emoticon prefab that matches TYPE and plays it through start, loop and end animations
 * while following a parent object. Create picks the prefab, queues its Start clip and records the
 * time. Update moves on to Loop once the queued state reads null. After lifeTime seconds in Loop
 * it plays the end clip, and it destroys itself when that clip finishes or the parent disappears.
 * OnAction and Play interrupt the sequence with another clip.
 */
using UnityEngine;

using System.Collections.Generic;

public class EmoticonController : MonoBehaviour {
	
	/// <summary>
	/// This field is static, so SetAnimation changes the end clip for every controller, not only
	/// this one.
	/// </summary>
	static private string endAnimation = "End";
	
	public List< GameObject > emoticonPrefabs = new List<GameObject>();
	
	private GameObject parentObject = null;
	private GameObject myEmoticon = null;
	
	private AnimationState anistate;
	private string typestr = "";

	public enum TYPE
	{
		ExclamationMark,
		Heart,
	}
	public enum STATE
	{ 
		NONE,
		START,
		LOOP,
		END,
		ACTION,
	}
	
	private STATE state = STATE.NONE;
	
	public TYPE type = TYPE.ExclamationMark;
	public bool bAutoCreate = false;
	
	
	public float lifeTime = 1.0f;
	private float startTime = 0;
	private Vector3 offset = Vector3.zero;
	
	public void OnAction()
	{
		// Ignored while ending, so the end clip is not cut off.
		if( state != STATE.END )
		{
			myEmoticon.animation.Stop();
			anistate = myEmoticon.animation.PlayQueued( GetAnimationName( "Action" ) );
			state = STATE.ACTION;
		}
	}
	
	public void SetOffset( Vector3 offset )
	{
		this.offset = offset;	
	}
	
	public void SetAnimation( STATE targetState, string aniname )
	{
		switch( targetState )
		{
			case STATE.END:
				// Only END is handled; any other target state is ignored.
				endAnimation = aniname;
				break;
		}
	}
	
	public void Play( string aniname, bool bEnd )
	{
		myEmoticon.animation.Stop();
		anistate = myEmoticon.animation.PlayQueued( GetAnimationName( aniname ) );
		// With bEnd true, Update destroys the object when this clip finishes; with false, it
		// returns to Loop.
		state = bEnd ? STATE.END : STATE.START;
	}
	
	string GetAnimationName( string aniname )
	{
		// Example: Heart with "Loop" gives "Emoticon_Heart_Loop".
		return "Emoticon_" + this.typestr + "_" + aniname;
	}
	
	public void Create( GameObject parent, TYPE type, float lifeTime )
	{
		parentObject = parent;
		this.lifeTime = lifeTime;
		this.type = type;
		
		typestr = type.ToString();
		
		startTime = Time.time;
		state = STATE.START;
		
		foreach( GameObject em in emoticonPrefabs )
		{
			// Each prefab name needs at least one underscore, and the token after the first
			// underscore must equal the type name, as in "Emoticon_Heart".
			if( em.name.Split( new char[]{'_'} )[1] == typestr )
			{
				myEmoticon = (GameObject)Instantiate( em );
				myEmoticon.transform.parent = transform;
				myEmoticon.transform.position = transform.position;
				
				anistate = myEmoticon.animation.PlayQueued( GetAnimationName( "Start" ) );
				// The first matching prefab wins; if none matches, myEmoticon stays null.
				break;
			}
			
		}
		
	}
	



	// Use this for initialization
	void Start () {
		if( bAutoCreate == true )
		{
			// In auto mode, the emoticon follows this transform's parent.
			Create( this.transform.parent.gameObject, this.type, this.lifeTime );
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		
		if( parentObject )
		{
			this.transform.position = parentObject.transform.position + offset;
		}
		else
		{
			// A state of NONE means Create never ran, so an unconfigured controller is left alone.
			if( state != STATE.NONE )
				Destroy( this.gameObject );	
		}
			
		switch( state )
		{
			case STATE.START:
				if( null==anistate )
				{
					anistate = myEmoticon.animation.PlayQueued( GetAnimationName( "Loop" ) );
					state = STATE.LOOP;
				}
				break;
			case STATE.LOOP:
			
				// Lifetime is counted from Create, so the Start clip and any action time are
				// included in it.
				if( startTime + lifeTime < Time.time )
				{
					myEmoticon.animation.Stop();
					anistate = myEmoticon.animation.PlayQueued( GetAnimationName( EmoticonController.endAnimation ) );
					state = STATE.END;
				}
				break;
			case STATE.END:
				if( null==anistate )
					Destroy (this.gameObject);
				break;
			case STATE.ACTION:
				if( null==anistate )
				{
					anistate = myEmoticon.animation.PlayQueued( GetAnimationName( "Loop" ) );
					state = STATE.LOOP;
				}
				break;
		}
	}
}
