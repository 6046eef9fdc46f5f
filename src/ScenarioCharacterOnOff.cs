/*
 * Shows, hides and moves a hero model for a scenario clip. LoadAsset clones the hero prefab once
 * per clip identity, disables its PlayerController, puts it on the Default layer, hides it and
 * records its scale. ScenarioProcess then dispatches on MainValue. On and off clips ease the model
 * toward a target over clip.Time through MovingCharacter, and an off clip hides it at the end.
 * Move clips instead queue a ConcurrencyCharacterMoveInfo on the player and only wait while it
 * runs.
 */
using UnityEngine;
using System.Collections;

public class ScenarioCharacterOnOff : ScenarioClipBase
{
	protected GameObject characterInstance = null;

	/// <summary>
	/// Scale the model had after loading. CharacterOn multiplies this value by the clip's scale, so
	/// scaling never compounds across clips.
	/// </summary>
	protected Vector3 initialScale = Vector3.one;

	public override IEnumerator ScenarioProcess()
	{
		switch (clip.MainValue)
		{
		case CScenarioClipData.SCENE_FUNC.CharacterOn:
			yield return player.StartCoroutine(CharacterOnProcess());
			break;
		case CScenarioClipData.SCENE_FUNC.CharacterOff:
			yield return player.StartCoroutine(CharacterOffProcess());
			break;
		case CScenarioClipData.SCENE_FUNC.CharacterMove:
			yield return player.StartCoroutine(CharacterMoveProcess());
			break;
		}
	}

	/// <summary>
	/// Reads underscore-separated numbers: "1.5_0_-2" gives (1.5, 0, -2), and "1.5_0" leaves z at
	/// 0. A string with fewer than two tokens throws.
	/// </summary>
	private Vector3 ParsePosition(string str)
	{
		string[] tokens = str.Split(new char[] { '_' });
		
		Vector3 pos = Vector3.zero;
		pos.x = float.Parse(tokens[0]);
		pos.y = float.Parse(tokens[1]);
		if (3 == tokens.Length)
		{
			pos.z = float.Parse(tokens[2]);
		}
		return pos;
	}

	protected IEnumerator CharacterOnProcess()
	{
		if (characterInstance != null)
		{
			characterInstance.AddComponent<SetupEnvironmentMaterial>();
		}
		if (characterInstance == null) yield break;

		// Default facing is 180 degrees about y, kept unless SubValue05 supplies another angle.
		characterInstance.transform.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
		characterInstance.SetActive(true);

		Vector3 lastPos = ParsePosition(clip.SubValue03);
		characterInstance.transform.position = ParsePosition(clip.SubValue02);

		Vector3 newScale = Vector3.one;
		if (!string.IsNullOrEmpty(clip.SubValue04))
		{
			newScale = ParsePosition(clip.SubValue04);
		}
		// Example: a loaded scale of (2,2,2) and SubValue04 "1_0.5_1" give (2,1,2). An empty
		// SubValue04 keeps the loaded scale.
		characterInstance.transform.localScale = Vector3.Scale(initialScale, newScale);

		Quaternion rot = characterInstance.transform.rotation;
		if (!string.IsNullOrEmpty(clip.SubValue05))
		{
			float y_rot = float.Parse( clip.SubValue05 );
			rot = Quaternion.Euler(0.0f, y_rot, 0.0f);
		}
		characterInstance.transform.rotation = rot;

		// The rotation is already set to rot, so MovingCharacter only moves the model here.
		yield return player.StartCoroutine(MovingCharacter(lastPos, rot, clip.Time));
	}

	protected IEnumerator CharacterOffProcess()
	{
		if (characterInstance == null) yield break;

		Vector3 lastPos = ParsePosition(clip.SubValue02);

		Quaternion rot = characterInstance.transform.rotation;
		if (!string.IsNullOrEmpty(clip.SubValue05))
		{
			float y_rot = float.Parse( clip.SubValue05 );
			rot = Quaternion.Euler(0.0f, y_rot, 0.0f);
		}

		yield return player.StartCoroutine(MovingCharacter(lastPos, rot, clip.Time));

		// The model is hidden only after the move finishes, so the exit motion stays visible.
		characterInstance.SetActive(false);
	}

	protected IEnumerator CharacterMoveProcess()
	{
		if (characterInstance == null) yield break;

		Vector3 lastPos = characterInstance.transform.position;
		if (!string.IsNullOrEmpty(clip.SubValue02))
		{
			lastPos = ParsePosition(clip.SubValue02);
		}
		float moveSpeed = 1.0f;
		if (!string.IsNullOrEmpty(clip.SubValue03))
		{
			moveSpeed = float.Parse (clip.SubValue03);
		}
		float rotY = characterInstance.transform.rotation.eulerAngles.y;
		if (!string.IsNullOrEmpty(clip.SubValue04))
		{
			rotY = float.Parse (clip.SubValue04);
		}
		float rotSpeed = 1.0f;
		if (!string.IsNullOrEmpty(clip.SubValue05))
		{
			rotSpeed = float.Parse (clip.SubValue05);
		}

		// Empty sub-values fall back to the current position, the current y angle and speeds of 1.
		ScenarioPlayer.ConcurrencyCharacterMoveInfo info;
		info.go = characterInstance;
		info.processTime = 0.0f;
		info.InitialPos = characterInstance.transform.position;
		info.DesiredMovePos = lastPos;
		info.MoveSpeed = moveSpeed;
		info.InitialRotY = characterInstance.transform.rotation.eulerAngles.y;
		info.DesiredRotY = rotY;
		info.RotSpeed = rotSpeed;

		player.concurrencyMoveInfos.Add(info);

		// The clip waits clip.Time seconds while the queued move runs. A time of zero or less
		// waits a single frame.
		if (0.0f < clip.Time)
		{
			yield return new WaitForSeconds(clip.Time);
		}

		yield return null;
	}

	protected IEnumerator MovingCharacter(Vector3 toPos, Quaternion toRot, float timeLength)
	{
		Vector3 firstPos = characterInstance.transform.position;
		Vector3 lastPos = toPos;

		Quaternion originalRot = characterInstance.transform.rotation;

		float currentT = 0.0f;
		// Sine easing covers most of the distance early: halfway through the time, the factor is
		// sin(45°), about 0.71. With a timeLength of 0, the first frame divides by zero to
		// infinity, which is clamped to 1, so the model snaps to the target in one frame.
		while(timeLength >= currentT)
		{
			currentT += Time.deltaTime;
			float factor = Mathf.Clamp01(currentT / timeLength);
			factor = Mathf.Sin(factor * Mathf.PI * 0.5f);
			
			Vector3 currentPos = Vector3.Lerp(firstPos, lastPos, factor);
			Quaternion slerpRot = Quaternion.Slerp( originalRot, toRot, factor );

			characterInstance.transform.localPosition = currentPos;
			characterInstance.transform.rotation = slerpRot;
			
			yield return null;
		}
	}
	
	public override IEnumerator LoadAsset()
	{
		Object obj = null;
		// An instance already cached under "CHARACTER_" plus the identity is reused, so clips that
		// share an identity drive one model.
		player.resources.TryGetValue ("CHARACTER_" + clip.Identity, out obj);
		characterInstance = obj as GameObject;

		if (characterInstance == null)
		{
			Debug.Log( "LoadPrefab: " + clip.Identity + ", " + clip.SubValue01);
			yield return player.StartCoroutine(AssetBundleManager.Instance().LoadHero(clip.SubValue01, (GameObject loadedPrefab) => {
				if(null != loadedPrefab)
				{
					characterInstance = UtilFunctions.MakeClone( loadedPrefab, true );
					characterInstance.name = clip.Identity;
					
					PlayerController pc = characterInstance.GetComponent<PlayerController>();
					pc.enabled = false;
					
					// The root and every child, inactive ones included, are moved onto the Default
					// layer.
					int layer = LayerMask.NameToLayer("Default");
					characterInstance.layer = layer;
					Transform[] Transforms = characterInstance.GetComponentsInChildren<Transform> (true);
					foreach( Transform transform in Transforms)
					{
						transform.gameObject.layer = layer;
					}
					
					// The model stays hidden until a CharacterOn clip activates it.
					characterInstance.SetActive(false);
					player.resources.Add ("CHARACTER_" + clip.Identity, characterInstance);
					player.scenarioResources.Add(characterInstance);
				}
			}));
		}
		if (characterInstance)
		{
			SetupEnvironmentMaterial env = characterInstance.AddComponent<SetupEnvironmentMaterial>();
			// The scale is read right after loading, before any clip has scaled the model.
			initialScale = characterInstance.transform.localScale;
		}

		yield return null;
	}
}
