/*
 * Defines the clip types a scenario player runs in sequence. Each class derives from
 * ScenarioClipBase and reads its settings from clip (Time, Identity, MainValue and SubValue01 to
 * SubValue05). Each one acts on shared state held by player, such as the resources cache, screens,
 * cameras and captions. LoadAsset is the loading step: it fills the fields that ScenarioProcess
 * later uses, and most clips need nothing there. ScenarioProcess is a coroutine, and how long it
 * runs sets how long the clip lasts, from one frame up to clip.Time or longer.
 */
using UnityEngine;
using System.Collections;

public class ScenarioCharacterAnim : ScenarioClipBase
{
	public GameObject characterInstance;

	public override IEnumerator ScenarioProcess()
	{
		// If the CHARACTER_ resource was missing, no animation plays, but the clip still waits for
		// the full clip.Time.
		Animator animator = characterInstance ? characterInstance.GetComponent<Animator>() : null;
		if (animator)
		{
			animator.Play(clip.SubValue01);
		}

		yield return new WaitForSeconds(clip.Time);
	}

	public override IEnumerator LoadAsset()
	{
		Object obj = null;
		// The resource is looked up under "CHARACTER_" plus Identity. A missing entry leaves obj
		// null instead of throwing.
		player.resources.TryGetValue("CHARACTER_" + clip.Identity, out obj);
		characterInstance = obj as GameObject;

		yield return null;
	}
}

public class ScenarioScreen : ScenarioClipBase
{
	protected Color GetColor(string colorName)
	{
		// Matching ignores case, and any name not listed here gives white.
		switch(colorName.ToLower())
		{
			case "black":
				return Color.black;
			case "blue":
				return Color.blue;
			case "cyan":
				return Color.cyan;
			case "grey":
				return Color.grey;
			case "magenta":
				return Color.magenta;
			case "red":
				return Color.red;
			case "white":
				return Color.white;
			case "yellow":
				return Color.yellow;
			default:
				return Color.white;
		}
	}

	public override IEnumerator ScenarioProcess()
	{
		Color color = GetColor(clip.SubValue01);
		// The color starts fully transparent, so a fade-in begins from an invisible overlay.
		color.a = 0.0f;
		float time = 0.0f;

		// The loop runs until elapsed time passes clip.Time. With Time 2 and frames of 0.5
		// seconds, alpha goes 0.25, 0.5, 0.75, 1, and then one more clamped frame at 1. With Time
		// 0, the division gives infinity, which clamps to 1.
		while(time <= clip.Time)
		{
			time += Time.deltaTime;
			float factor = Mathf.Clamp01(time / clip.Time);
			// Only "fadeout", in any case, reverses the ramp from 1 down to 0. Any other value
			// fades in. SubValue02 must not be null.
			switch(clip.SubValue02.ToLower())
			{
				case "fadeout":
					factor = 1.0f - factor;
					break;
			}

			color.a = factor;
			player.Screen.color = color;

			yield return null;
		}
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioBackScreen : ScenarioScreen
{
	/// <summary>
	/// Runs the same fade as ScenarioScreen, but writes to the material of player.BackScreen
	/// instead of player.Screen.
	/// </summary>
	public override IEnumerator ScenarioProcess()
	{
		Color color = GetColor(clip.SubValue01);
		color.a = 0.0f;
		float time = 0.0f;

		while(time <= clip.Time)
		{
			time += Time.deltaTime;
			float factor = Mathf.Clamp01(time / clip.Time);
			switch(clip.SubValue02.ToLower())
			{
				case "fadeout":
					factor = 1.0f - factor;
					break;
			}

			color.a = factor;
			player.BackScreen.material.color = color;

			yield return null;
		}
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioEnvOption : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		// Identity is compared in upper case, and only the one key below is handled. Other keys
		// finish the clip with no effect.
		switch(clip.Identity.ToUpper()){
			case "NARRAITIONFADESPEED":
				// This parse takes no culture argument, so it uses the current culture, unlike the
				// invariant parse in ScenarioSceneShake.
				player.narraitionFadeSpeed = float.Parse (clip.SubValue01);
				break;
		}
		yield return null;
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioSceneShake : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{

		// With empty sub-values, the shake uses a jitter of (1,1,1) and a power of 1.
		Vector3 jitter = Vector3.one;
		if(!string.IsNullOrEmpty(clip.SubValue02))
		{
			jitter = ParseVector(clip.SubValue02);
		}
		float power = 1.0f;
		if(!string.IsNullOrEmpty(clip.SubValue03))
		{
			power = float.Parse(clip.SubValue03, System.Globalization.CultureInfo.InvariantCulture);
		}


	    if(player.characterCameraRootObject){
	        ObjectShake vibrator = player.characterCameraRootObject.GetComponent<ObjectShake>();
	        if(vibrator){
	            // The shake is handed over with clip.Time as its length, and this clip then ends
	            // after one frame instead of waiting for it.
	            vibrator.Shake(jitter, power, clip.Time);
	        }else{
	            Debug.LogWarning("Not found objectShake script from " + player.characterCameraRootObject);
	        }
	    }

		yield return null;
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioWait : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		yield return new WaitForSeconds(clip.Time);
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioCameraZoom : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		Camera cam = null;
 		// The camera's current size and local position become the new baseline. A missing camera
 		// leaves the baselines from an earlier clip unchanged.
 		if (player.characterCameraObject) {
			cam = player.characterCameraObject.GetComponent<Camera> ();
			if (cam) {
				player.initialOrthoSize = cam.orthographicSize;
				player.initialCameraPos = cam.transform.localPosition;
			}
		}

		float orthoSize = player.initialOrthoSize;
		float orthoInterpolateTime = 0.0f;
		Vector3 pann = player.initialCameraPos;
		float pannInterpolateTime = 0.0f;

		if(!string.IsNullOrEmpty(clip.SubValue02))
		{
			orthoSize = float.Parse(clip.SubValue02);
		}

		if(!string.IsNullOrEmpty(clip.SubValue03))
		{
			orthoInterpolateTime = float.Parse(clip.SubValue03);
		}

		if(!string.IsNullOrEmpty(clip.SubValue04))
		{
			// The pan value is an offset added to the baseline position, not an absolute position.
			pann = ParseVector(clip.SubValue04) + player.initialCameraPos;
		}

		if(!string.IsNullOrEmpty(clip.SubValue05))
		{
			pannInterpolateTime = float.Parse(clip.SubValue05);
		}

		player.desiredOrthoSize = orthoSize;
		if (0 < orthoInterpolateTime) {
			// A duration gives a speed of 1 divided by that duration, so 0.5 seconds gives a speed
			// of 2. Progress is reset to 0 so that the change runs from the start.
			player.orthoSizeInterpolationSpeed = 1.0f / orthoInterpolateTime;
            player.orthoSizeInterpolationProcessTime = 0.0f;
		} else {
			// With no positive duration, progress is marked complete and the camera jumps straight
			// to the target size.
			player.orthoSizeInterpolationSpeed = 1.0f;
			player.orthoSizeInterpolationProcessTime = 1.0f;
			if(cam)
			{
				cam.orthographicSize = player.desiredOrthoSize;
			}
		}

		player.desiredCameraPos = pann;
		if (0 < pannInterpolateTime) {
			player.cameraPosInterpolationSpeed = 1.0f / pannInterpolateTime;
			player.cameraPosInterpolationProcessTime = 0.0f;
		} else {
			player.cameraPosInterpolationSpeed = 1.0f;
			player.cameraPosInterpolationProcessTime = 1.0f;
			if(cam)
			{
				cam.transform.localPosition = player.desiredCameraPos;
			}
		}

		// The clip holds for clip.Time, whatever interpolation times were given.
		yield return new WaitForSeconds(clip.Time);
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioPlaySound : ScenarioClipBase {

	protected AudioClip sound;

	public override IEnumerator ScenarioProcess()
	{
		SoundManager.Instance().PlaySound(sound, Vector3.zero);
		
		yield return null;
	}

	public override IEnumerator LoadAsset ()
	{
		Object obj = null;
		// Sounds are cached under "SOUND_" plus SubValue01, so a repeated name reuses the loaded
		// clip.
		player.resources.TryGetValue("SOUND_" + clip.SubValue01, out obj);
		if (obj == null) {
			// The callback writes the loaded clip into obj. The yield waits for the load coroutine
			// to finish before obj is read.
			yield return player.StartCoroutine(AssetBundleManager.Instance().LoadScenarioSound(clip.SubValue01, (AudioClip r) => {
				obj = r;
			}));
			sound = obj as AudioClip;
			
			// Only a successful load is cached, which also adds it to scenarioResources. A failed
			// load leaves sound null, and nothing is cached.
			if(sound != null)
			{
				player.resources.Add("SOUND_" + clip.SubValue01, obj);
				player.scenarioResources.Add(obj);
			}
		} else {
			sound = obj as AudioClip;
		}

		yield return null;
	}
}

public class ScenarioAnimPause : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		Transform childTransform = FindObjectTransform(clip.SubValue01);

		// The lookup is retried every frame until the object exists, with no time limit, so the
		// clip stalls while the object is absent.
		while(childTransform == null)
		{
			childTransform = FindObjectTransform(clip.SubValue01);
			yield return null;
		}

		if(childTransform != null)
		{
			// The speed change is scheduled at clip.Time through player.AddTimeEvent, and the clip
			// itself finishes on the next frame.
			player.AddTimeEvent(clip.Time, () => {
				// An Animator takes priority. The legacy Animation component is used only when no
				// Animator is present.
				Animator animator = childTransform.gameObject.GetComponent<Animator>();
				if(animator != null)
				{
					if(clip.MainValue == CScenarioClipData.SCENE_FUNC.AnimPause)
					{
						animator.speed = 0.0f;
					}
					else
					{
						animator.speed = 1.0f;
					}
				}
				else
				{
					Animation animation = childTransform.gameObject.GetComponent<Animation>();
					if(animation != null)
					{
						if(clip.MainValue == CScenarioClipData.SCENE_FUNC.AnimPause)
						{
							foreach(AnimationState anim in animation)
							{
								anim.speed = 0.0f;
							}
						}
						else
						{
							foreach(AnimationState anim in animation)
							{
								anim.speed = 1.0f;
							}
							// When resuming, a legacy Animation that has stopped is started again
							// with Play.
							if(!animation.isPlaying)
							{
								animation.Play();
							}
						}
					}
				}
			});
		}
		else
		{
			Debug.LogError("[ScenarioAnimPause]" + clip.SubValue01 + " is not found");
		}

		yield return null;
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioAnimWait : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		Transform childTransform = FindObjectTransform(clip.SubValue01);
		
		while(childTransform == null)
		{
			childTransform = FindObjectTransform(clip.SubValue01);
			yield return null;
		}

		if(childTransform != null)
		{
			Animation  anim = childTransform.gameObject.GetComponent<Animation>();
			if(anim != null)
			{
				// A missing clip name is logged once. The code then polls every frame until the
				// clip appears or the component is destroyed.
				if(null == anim.GetClip(clip.SubValue02))
				{
					Debug.LogError("Cannot found anim clip name " + clip.SubValue02);
					while(anim != null && null == anim.GetClip(clip.SubValue02))
					{
						yield return null;
					}
					if(anim == null)
					{
						Debug.LogError("Failed to get animation: " + childTransform);
					}
				}				

				AnimationState state = anim[clip.SubValue02];
				while(state == null)
				{
					yield return null;
					state = anim[clip.SubValue02];
				}
				if(state != null)
				{
					// The clip ends on the first frame where the named animation's time reaches
					// clip.Time. For example, a Time of 1.2 keeps it waiting until state.time is
					// at least 1.2.
					while(true)
					{
						if(state.time >= clip.Time)
						{
							break;
						}
						yield return null;
					}
				}
				else
				{
					Debug.LogError("[ScenarioAnimWait]" + clip.SubValue02 + " is not found(animation clip) in " + clip.SubValue01);
				}
			}
			else
			{
				Debug.LogError("[ScenarioAnimWait]" + clip.SubValue01 + "'s Animation component is not found(animation clip)");
			}		
		}
		else
		{
			Debug.LogError("[ScenarioAnimWait]" + clip.SubValue01 + " is not found(GameObject)");
		}
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioActiveGameObject : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		Transform childTransform = FindObjectTransform(clip.SubValue01);

		if(childTransform != null)
		{
			// Only "false", in any case, hides the object. Every other value shows it.
			if(clip.SubValue02.ToLower() == "false")
			{
				childTransform.gameObject.SetActive(false);
			}
			else
			{
				childTransform.gameObject.SetActive(true);
			}
		}
		else
		{
			Debug.LogError("[ScenarioActiveGameObject]" + clip.SubValue01 + " is not found");
		}

		yield return null;
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioStageCaptionClip : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		// TimeLength sets how long the caption holds between its fades. The caption then fades and
		// hides itself, while this clip ends after one frame.
		player.captionScript.TimeLength = clip.Time;
		player.captionScript.gameObject.SetActive (true);
		player.captionScript.Play (clip.SubValue03);

		yield return null;
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioChapterName : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		if(player.ChapterName)
		{
			UILabel label_act = null;
			UILabel label_chaptername = null;
			// A label that is not found is skipped, and the panel is still shown.
			if(player.ChapterName.GetChildComponentByName<UILabel>("Label_Act", out label_act))
			{
				label_act.text = Localization.Get("Text_Scenario_" + clip.SubValue01);
			}
			if(player.ChapterName.GetChildComponentByName<UILabel>("Label_ChapterName", out label_chaptername))
			{
				label_chaptername.text = Localization.Get("Text_Scenario_" + clip.SubValue02);
			}
			player.ChapterName.SetActive(true);
		}
		// The panel stays up for clip.Time and is then hidden again, if it still exists.
		yield return new WaitForSeconds(clip.Time);
		if(player.ChapterName)
		{
			player.ChapterName.SetActive(false);
		}

		yield return null;
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioChapterFinish : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		if(player.ChapterFinish)
		{
			UILabel label_act = null;
			UILabel label_chaptername = null;
			UILabel label_finish = null;
			if(player.ChapterFinish.GetChildComponentByName<UILabel>("Label_Act", out label_act))
			{
				label_act.text = Localization.Get("Text_Scenario_" + clip.SubValue01);
			}
			if(player.ChapterFinish.GetChildComponentByName<UILabel>("Label_ChapterName", out label_chaptername))
			{
				label_chaptername.text = Localization.Get("Text_Scenario_" + clip.SubValue02);
			}
			if(player.ChapterFinish.GetChildComponentByName<UILabel>("Label_ChapterFinished", out label_finish))
			{
				label_finish.text = Localization.Get("Text_Scenario_" + clip.SubValue03);
			}
			player.ChapterFinish.SetActive(true);
		}
		yield return new WaitForSeconds(clip.Time);
		if(player.ChapterFinish)
		{
			player.ChapterFinish.SetActive(false);
		}
		
		yield return null;
	}
	
	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}

public class ScenarioGoWorldForReplay : ScenarioClipBase
{
	public override IEnumerator ScenarioProcess()
	{
		// The pending skip flag is set before any cleanup starts.
		player.bPendingSkip = true;

		// unload resources
		foreach(var obj in player.resources)
		{
			// Textures and audio clips are only dropped from the cache. Every other cached object
			// is destroyed.
			bool staticResource = (null != obj.Value as Texture);
			if(!staticResource)
			{
				staticResource = (null != obj.Value as AudioClip);
			}

			if(!staticResource)
			{
				Object.Destroy(obj.Value);
			}
		}
		// The cache is cleared only after the loop, because the loop is still reading its entries.
		player.resources.Clear();

		player.isPlaying = false;

		WorldMapScript.currentMenu = WorldMapScript.ECurrentMenu.ScenarioReplay;
		EnterStageScript enterStageScript = player.enterBattleObject.GetComponent<EnterStageScript>();
		enterStageScript.ToWorld(false);

		yield return null;
	}

	public override IEnumerator LoadAsset ()
	{
		yield return null;
	}
}
