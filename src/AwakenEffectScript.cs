/*
 * Stages an awakening showcase. It picks a stage object by the hero's property, loads the hero's
 * pre and post prefabs, and places them on two spots in that stage. The stage is revealed once
 * loading has finished and a start has been requested. If Pre and Post are not set before Unity
 * calls Start, it uses the first active stage and a fixed prefab pair and starts at once. Update
 * then counts two seconds, after which OnSkip does nothing.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using CSDataLibrary;

public class AwakenEffectScript : MonoBehaviour {
	public GameObject[]	Stages;
	public GameObject	LabelObject;

	protected CHeroData	Pre;
	protected CHeroData	Post;

	protected GameObject	stageObject;
	protected GameObject	originalObject;
	protected GameObject	awakenObject;

	protected bool		bReady;
	protected bool		bStart;

	private float	skipTime;
	private bool	bSkip;

	public bool IsReady {
		get {
			return bReady;
		}
	}

	public void OnStart() {
		bStart	= true;
	}

	public void Initialize( CHeroData pre, CHeroData post ) {
		Pre		= pre;
		Post	= post;

		// Prop is used as a 1-based index into Stages, so Prop 2 selects Stages[1]. All stages are
		// hidden so that Update can reveal only the chosen one.
		int nindex	= (int)pre.Prop - 1;
		if( nindex < Stages.Length ) {
			for( int i = 0; i < Stages.Length; i++ ) {
				if( i == nindex ) {
					stageObject = Stages[i];
				}
				Stages[i].SetActive( false );
			}
		}

		if( LabelObject ) {
			LabelObject.SetActive( false );
		}

		// Readiness is cleared here; Process sets it again when loading ends.
		bReady	= false;
	}

	private void Start() {
		bSkip = false;
		skipTime = 0.0f;

		if( Pre != null && Post != null ) {
			StartCoroutine( Process( Pre.PREFAB, Post.PREFAB ) );
		} else {
			for( int i = 0; i < Stages.Length; i++ ) {
				if( Stages[i].activeSelf ) {
					stageObject	= Stages[i];
					break;
				}
			}

			bStart	= true;
			StartCoroutine( Process( "H045300_Harpy", "H045301_Harpy" ) );
		}
	}

	public IEnumerator Process( string prePrefab, string postPrefab ) {
		GameObject[] prefabs = null;
		// Waits for the bundle loader to finish. The callback fills prefabs, which stays null if
		// the callback is never called.
		yield return StartCoroutine( AssetBundleManager.Instance().LoadHeros( new string[]{ prePrefab, postPrefab }, delegate( GameObject[] inPrefabs ) {
			prefabs = inPrefabs;
		}, true ) );
		
		// Without a stage or prefabs nothing is placed, but bReady is still set so that Update can
		// proceed.
		if( stageObject && prefabs != null ) {
			GameObject envObject = UtilFunctions.FindChild( stageObject, "Environment", true );
			EnvironmentScript env = null;
			if( envObject ) {
				env = envObject.GetComponent<EnvironmentScript>();
				Debug.Log( env );
			}
			
			GameObject spot1 = UtilFunctions.FindChild( stageObject, "Spot1", true );
			GameObject spot2 = UtilFunctions.FindChild( stageObject, "Spot2", true );
			if( spot1 && prefabs.Length > 0 ) {
				// The spawn rotation combines the prefab's own rotation with the spot's.
				GameObject go = Instantiate( prefabs[0], spot1.transform.position, prefabs[0].transform.rotation * spot1.transform.rotation ) as GameObject;
				go.transform.parent = spot1.transform;
				UtilFunctions.ChangeLayer( go, LayerMask.NameToLayer("3DUI"), true );

				if( env ) {
					EffectController ec = go.GetComponent<EffectController>();
					if( ec ) {
						ec.environment = env;
					}
				}

				CapsuleCollider col = go.GetComponent<CapsuleCollider>();
				if( col ) {
					// floatingY is the height of the capsule's bottom. Center.y 1 with height 2
					// gives 0, so nothing moves; center.y 1.5 gives 0.5 and lowers both spots by
					// 0.5.
					float floatingY = col.center.y-(col.height/2);
					Vector3 newPos = spot1.transform.position;
					newPos.y = newPos.y-floatingY;
					spot1.transform.position = newPos;
					spot2.transform.position = newPos;
				}

				originalObject = go;
			}
			// The awakened hero is created after the spot shift above, so it spawns at the
			// adjusted height.
			if( spot2 && prefabs.Length > 1 ) {
				GameObject go = Instantiate( prefabs[1], spot2.transform.position, prefabs[1].transform.rotation * spot2.transform.rotation ) as GameObject;
				go.transform.parent = spot2.transform;
				UtilFunctions.ChangeLayer( go, LayerMask.NameToLayer("3DUI"), true );

				if( env ) {
					EffectController ec = go.GetComponent<EffectController>();
					if( ec ) {
						ec.environment = env;
					}
				}
				awakenObject = go;
			}
		}
		
		bReady = true;

		yield return null;
	}

	/// <summary>
	/// Plays the victory clip on the awakened hero only, and sends OnTalk to any component on it
	/// that handles it.
	/// </summary>
	public void OnVictory() {
		if( awakenObject ) {
			Animator ani = awakenObject.GetComponent<Animator>();
			if( ani ) {
				ani.Play( "Victory01" );
				awakenObject.SendMessage( "OnTalk", SendMessageOptions.DontRequireReceiver );
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		// The stage is shown only when the prefabs are placed and a start has been requested, in
		// either order.
		if( bReady && bStart ) {
			if( stageObject && !stageObject.activeSelf ) {
				stageObject.SetActive( true );
				if( LabelObject ) {
					LabelObject.SetActive( true );
				}
			}
			
			// After two seconds of shown time bSkip becomes true, which closes the skip window.
			if( !bSkip ) {
				skipTime += Time.deltaTime;
				if( skipTime > 2.0f ) {
					bSkip = true;
				}
			}
		}
	}

	public void OnSkip() {
		// A skip jumps the stage to its end state: the label effect starts, the stage animation
		// stops, and the stage's AwakenEffectSkip applies the final layout.
		if( !bSkip ) {
			ObjectStarter ostart = LabelObject.GetComponent<ObjectStarter>();
			ostart.EnableEffect();

			bSkip = true;
			stageObject.animation.Stop();
			stageObject.GetComponent<AwakenEffectSkip>().SetSkip();
		}
	}
}
