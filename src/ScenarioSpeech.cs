/*
 * Plays one dialogue or narration line. Narration clips whose SubValue01 is "subtitle" take a
 * separate fade-in, fade-out subtitle path. All other clips place the speech window at an anchor,
 * may shake it, put an emoticon by the speaker's model, type the localized text one character at a
 * time, and then wait for a click or for clip.Time. Consecutive clips with the same identity share
 * the window: the opening tweens and sound are skipped when the previous clip matches, and the
 * closing tweens are skipped when the next one does.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class ScenarioSpeech : ScenarioClipBase
{
	protected Texture Face = null;

	public override IEnumerator ScenarioProcess()
	{
		if (clip.MainValue == CScenarioClipData.SCENE_FUNC.Narraition && "subtitle" == clip.SubValue01.ToLower())
		{
			yield return player.StartCoroutine(PlayNarraitionSubtitle());
			yield break;
		}

		player.SpeechWindow.SetActive(true);

		Transform parent = player.SpeechLabel.transform.parent;
		Vector3 anchor = Vector3.zero;
		// SubValue04 is an anchor letter, optionally followed by shake intensity and duration, as
		// in "L_0.5_1.2". An unknown letter leaves the window at local position zero.
		string[] subValue04s = clip.SubValue04.Split( new char[] { '_' } );
		string anchorStr = subValue04s[0];
		switch(anchorStr.ToUpper())
		{
		case "L":
			anchor = player.SpeechAnchorL.transform.localPosition;
			break;
		case "R":
			anchor = player.SpeechAnchorR.transform.localPosition;
			break;
		case "M":
			anchor = player.SpeechAnchorM.transform.localPosition;
			break;
		}
		// A shake needs all three tokens, so "L_0.5" shakes nothing. The values are parsed with
		// the invariant culture, so the decimal separator is always '.'.
		if (2 < subValue04s.Length)
		{
			// 진동을 준다.
			float intensity = float.Parse(subValue04s[1], CultureInfo.InvariantCulture);
			float duration = float.Parse(subValue04s[2], CultureInfo.InvariantCulture);

			ObjectShake shakeObj = parent.GetComponent<ObjectShake>();
			if (shakeObj)
			{
				shakeObj.Shake( Vector3.one, intensity, duration );
			}
		}
		parent.localPosition = anchor;

		GameObject emoticonInst = null;
		// 등장할 캐릭터의 이모티콘을 미리 만들어 놓는다.
		{
			GameObject characterInst = null;
			// An emoticon is made only when the speaker's model was loaded under "CHARACTER_" plus
			// this identity, a prefab in player.emoticons matches SubValue02 ignoring case, and
			// the model has a "Bip001 Neck" bone.
			if (player.resources.ContainsKey ("CHARACTER_" + clip.Identity))
			{
				characterInst = player.resources ["CHARACTER_" + clip.Identity] as GameObject;
				GameObject emoticonPrefab = null;
				foreach (GameObject emoticon in player.emoticons)
				{
					if (emoticon.name.ToLower() == clip.SubValue02.ToLower())
					{
						emoticonPrefab = emoticon;
						break;
					}
				}
				Vector3 emoticonAddPos = new Vector3( 0.3f, 0.25f, 0 );
				if (emoticonPrefab != null)
				{
					GameObject neckBone = UtilFunctions.FindChild( characterInst, "Bip001 Neck", false );
					if (neckBone == null)
					{
						Debug.Log(clip.Identity + " has not Bip001 Neck bone");
					}
					else
					{
						emoticonInst = UtilFunctions.MakeClone( emoticonPrefab );
						emoticonInst.transform.position = neckBone.transform.position;
						// This matches the full SubValue04 text. Exactly "R", in any case, flips
						// the offset to -0.3 on x. Any other value, such as "L" or "R_0.5_1", adds
						// +0.3 and turns the emoticon 180 degrees about y.
						switch(clip.SubValue04.ToUpper())
						{
						case "R":
							emoticonAddPos.x = -emoticonAddPos.x;
							emoticonInst.transform.position += emoticonAddPos;
							break;
						default:
							emoticonInst.transform.position += emoticonAddPos;
							emoticonInst.transform.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
							break;
						}
					}
				}
			}
		}
		{
			string speechText = Localization.Get("Text_Scenario_" + clip.SubValue03);
			if (clip.MainValue != CScenarioClipData.SCENE_FUNC.Narraition)
			{
				player.SpeechPortrait.gameObject.SetActive(true);
				player.SpeechLabel.gameObject.SetActive(true);
				player.NarraitionLabel.gameObject.SetActive(false);
				
				UITexture[] textures = player.SpeechPortrait.GetComponentsInChildren<UITexture>();
				foreach(UITexture tex in textures)
				{
					tex.mainTexture = Face;
				}
				
				string[] name_splits = clip.SubValue01.Split( new char[] { '_' } );
				// Only the part of SubValue01 before the first '_' picks the name. So "abc_2"
				// shows the name for "abc", while the face was still loaded by the whole "abc_2".
				player.SpeechHeroName.text = Localization.Get ("Text_CharacterName_" + name_splits[0]);
				
				player.SpeechLabel.text = string.Empty;
			}
			else if (clip.MainValue == CScenarioClipData.SCENE_FUNC.Narraition)
			{
				player.SpeechPortrait.gameObject.SetActive(false);
				player.SpeechLabel.gameObject.SetActive(false);
				player.NarraitionLabel.gameObject.SetActive(true);
				player.NarraitionSubtitleLabel.gameObject.SetActive(false);
				player.NarraitionLabel.text = string.Empty;
			}

			bool bPrevSameIdentity = false;
			ScenarioSpeech prevClip = player.GetPrevClip(this) as ScenarioSpeech;
			if (prevClip != null && prevClip.clip.Identity == clip.Identity)
			{
				bPrevSameIdentity = true;
			}

			UITweener[] tweens = player.SpeechWindow.GetComponentsInChildren<UITweener>();
			if (!bPrevSameIdentity)
			{
				SoundManager.Instance().PlaySound(player.nextClickSound, Vector3.zero);
				foreach(UITweener t in tweens)
				{
					t.tweenFactor = 0.0f;
					t.PlayForward();
				}
			}
			
			float textSpeed = 1.0f;
			if (!string.IsNullOrEmpty(clip.SubValue05))
			{
				textSpeed = float.Parse( clip.SubValue05 );
			}
			// Seconds per character: a textSpeed of 2 gives 0.025 s, so 40 characters take about
			// one second. At most one character is added per frame, so very high speeds are capped
			// by the frame rate.
			float timeForText = 0.05f / textSpeed;
			float time = timeForText * speechText.Length;

			// Starting textTime at the full interval makes the first character appear on the first
			// frame.
			float textTime = timeForText;
			int currentStrLength = 0;

			// 빠르기에 상관없이 자연스럽게 인터폴레이션 되길 원했다.

			bool skippable = 0.0f == clip.Time;
			bool speechSkipped = false;
			string currentStr = string.Empty;
			while(currentStrLength < speechText.Length)
			{
				if (timeForText - textTime <= float.Epsilon
				    && currentStrLength < speechText.Length)
				{
					currentStrLength = currentStrLength + 1;
					currentStr = speechText.Substring(0, currentStrLength);
					textTime = 0.0f;
				}
				
				if (clip.MainValue == CScenarioClipData.SCENE_FUNC.Narraition)
				{
					player.NarraitionLabel.text = currentStr;
				}
				else
				{
					if (skippable && Input.GetMouseButtonDown(0))
					{
						speechSkipped = true;
						// Waiting one frame before leaving lets the skipping click's button-down
						// frame pass, so the wait below doesn't count the same click.
						yield return null;
				
						break;
					}
					
					player.SpeechLabel.text = currentStr;
				}
				
				time -= Time.deltaTime;
				textTime += Time.deltaTime;
				
				yield return null;
            }

			// 텍스트를 빨리 모두 출력하기, 한번 스킵되면 사라지지 않는다.
			if (skippable && clip.MainValue == CScenarioClipData.SCENE_FUNC.Speech)
			{
				player.SpeechLabel.text = speechText;
			
				float fastModeSkipTime = Time.unscaledTime + 0.5f;
				if (player.TouchCursor) {
					player.TouchCursor.SetActive(true);
				}
				while (false == Input.GetMouseButtonDown(0))
				{
					// In fast mode, the line advances by itself half a real second after the full
					// text shows, regardless of time scale.
					if (player.IsFastMode && fastModeSkipTime < Time.unscaledTime)
					{
						break;
					}

					yield return null;
				}
				if (player.TouchCursor) {
					player.TouchCursor.SetActive(false);
				}
			}
			else
			{
				yield return new WaitForSeconds(clip.Time);
			}
			
			// The emoticon is removed here only when typing was skipped.
			if (speechSkipped && emoticonInst)
			{
				Object.Destroy(emoticonInst);
			}

			bool bSameIdentity = false;
			ScenarioSpeech nextClip = player.GetNextClip(this) as ScenarioSpeech;
			if (nextClip != null && nextClip.clip.Identity == clip.Identity)
			{
				bSameIdentity = true;
			}

			if (!bSameIdentity)
			{
				foreach(UITweener t in tweens)
				{
					t.PlayReverse();
				}

				bool bCompleteReverse = false;
				// PlayReverse is issued again every frame until every tween factor is zero, so the
				// window is fully closed before the next clip.
				while(false == bCompleteReverse)
				{
					bCompleteReverse = true;
					foreach(UITweener t in tweens)
					{
						if ( t.tweenFactor > 0.0f )
						{
							t.PlayReverse();
							bCompleteReverse = false;
						}
					}
					yield return null;
				}
			}
		}

		yield return null;
	}

	private IEnumerator PlayNarraitionSubtitle()
	{
		player.SpeechWindow.SetActive(false);
		player.NarraitionSubtitleLabel.gameObject.SetActive(true);
		
		string text = Localization.Get("Text_Scenario_" + clip.SubValue03);
		// The nickname lookup runs only when the text contains a '{'. With no user info, the
		// placeholder becomes empty.
		if(-1 != text.IndexOf('{'))
		{
			string userNickName = UserDataManager.Instance().userinfo != null ? UserDataManager.Instance().userinfo.username : string.Empty;
			text = text.Replace("{UserNickName}", userNickName);
		}
		player.NarraitionSubtitleLabel.text = text;
		
		// narraitionFadeSpeed is used as the length in seconds of both the fade-in and the
		// fade-out.
		float fade_length = player.narraitionFadeSpeed;
		float fade_t = 0.0f;
		
		Color color = player.NarraitionSubtitleLabel.color;
		color.a = 0.0f;
		player.NarraitionSubtitleLabel.color = color;
		
		// The label's font and size are saved so that this clip's overrides from SubValue04 and
		// SubValue05 are undone at the end.
		Font oldFont = player.NarraitionSubtitleLabel.trueTypeFont;
		int oldFontSize = player.NarraitionSubtitleLabel.fontSize;
		
		if (false == string.IsNullOrEmpty(clip.SubValue04))
		{
			string font_name = clip.SubValue04;
			Font selectedFont = null;
			foreach(Font f in player.scenarioNarraitionFonts)
			{
				if (f.name.ToLower() == font_name.ToLower())
				{
					selectedFont = f;
					break;
				}
			}
			if (selectedFont != null) 
			{
				player.NarraitionSubtitleLabel.trueTypeFont = selectedFont;
			}
		}
		
		if (false == string.IsNullOrEmpty(clip.SubValue05))
		{
			int font_size = int.Parse(clip.SubValue05);
			player.NarraitionSubtitleLabel.fontSize = font_size;
		}
		
		while(fade_t <= fade_length)
		{
			float factor = Mathf.Clamp01(fade_t / fade_length);
			
			color = player.NarraitionSubtitleLabel.color;
			color.a = factor;
			player.NarraitionSubtitleLabel.color = color;
			
			fade_t += Time.deltaTime;
			yield return null;
		}
		// The loop can stop one frame short of full alpha, so alpha is set to 1 before the hold.
		color = player.NarraitionSubtitleLabel.color;
		color.a = 1.0f;
		player.NarraitionSubtitleLabel.color = color;
		
		yield return player.StartCoroutine(WaitTimeAndTouchCheck(clip.Time));
		
		fade_t = 0.0f;
		while(fade_t <= fade_length)
		{
			float factor = 1.0f - Mathf.Clamp01(fade_t / fade_length);
			
			color = player.NarraitionSubtitleLabel.color;
			color.a = factor;
			player.NarraitionSubtitleLabel.color = color;
			
			fade_t += Time.deltaTime;
			yield return null;
		}
		
		player.NarraitionSubtitleLabel.gameObject.SetActive(false);
		player.NarraitionSubtitleLabel.trueTypeFont = oldFont;
		player.NarraitionSubtitleLabel.fontSize = oldFontSize;
		yield return null;
	}
	
	public override IEnumerator LoadAsset()
	{
		// Narration shows no portrait, so no face texture is loaded.
		if (clip.MainValue == CScenarioClipData.SCENE_FUNC.Narraition)
		{
			yield break;
		}

		Object obj = null;
		player.resources.TryGetValue ("FACE_" + clip.SubValue01, out obj);
		if (null == obj)
		{
			LoadFaceIcons texLoader = UtilFunctions.GetTextureLoader();
			texLoader.RequestHeroFace(clip.SubValue01);

			// The loader is polled every frame, and the loop runs until it returns the face
			// texture.
			while(true)
			{
				Texture tex = texLoader.GetFace(clip.SubValue01);
				if (null != tex)
				{
					player.resources.Add ("FACE_" + clip.SubValue01, tex);
					player.scenarioResources.Add(tex);
					Face = tex;
					break;
				}

				yield return null;
			}
		}
		else
		{
			Face = obj as Texture;
		}

		yield return null;
	}
}
