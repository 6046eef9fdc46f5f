/*
 * Maps a base font to a per-language dynamic font using entries set up on a prefab. The static
 * GetLocalized loads that prefab from Resources once, keeps it across scene loads and sends every
 * lookup through the instance. The instance builds a name-keyed dictionary lazily from Infos and
 * returns the input font unchanged when nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocalizeFontData : MonoBehaviour
{
	public enum Locale
	{
		English,
		Korean,
		Japanese,
	}
	
	[System.Serializable]
	public struct LocaleFont
	{
		public Locale locale;
		public Font dynamicFont;
	}
	
	[System.Serializable]
	public struct FontInfo
	{
		public Font baseFont;
		public LocaleFont[] localeFonts;
	}

	public FontInfo[] Infos;
	protected Dictionary<string, FontInfo> fontDict = new Dictionary<string, FontInfo>();

	public Font GetLocalizeFont(Font font)
	{
		if (Infos != null)
		{
			// 테이블 수정이 있을 경우 셋업 새로.
			if(Infos.Length != fontDict.Count)
			{		
				fontDict.Clear();
				
				for (int i = 0; i < Infos.Length; ++i)
				{
					if (fontDict.ContainsKey(Infos[i].baseFont.name))
					{
						Debug.LogWarning("Duplicate font localize key " + Infos[i].baseFont.name);
						continue;
					}
					
					fontDict.Add(Infos[i].baseFont.name, Infos[i]);
	            }
			}

			string key = font.name;

			if (fontDict.ContainsKey(key))
			{
				FontInfo info = fontDict[key];

				for (int i = 0; i < info.localeFonts.Length; ++i)
				{
					// Locale enum names are compared case-insensitively with the current language,
					// so Korean matches "korean". If no locale matches, the original font is
					// returned.
					if (info.localeFonts[i].locale.ToString().ToLower() == Localization.language.ToLower())
					{
						font = info.localeFonts[i].dynamicFont;
						break;
					}
				}
			}
		}

		return font;
	}

	private static LocalizeFontData instance = null;
	public static Font GetLocalized(Font font)
	{	
		// If the prefab or its component is missing, the input font is returned and instance stays
		// null, so the load is tried again on the next call.
		if (instance == null)
		{
			GameObject prefab = Resources.Load<GameObject>("LocalizeFontData");
			if (prefab == null)
			{
				Debug.LogWarning("Failed to load Resources/LocalizeFontDat");
				return font;
			}
			
			GameObject go = Instantiate(prefab) as GameObject;
			DontDestroyOnLoad(go);
			
			instance = go.GetComponent<LocalizeFontData>();
			
			if (instance == null)
			{
				Debug.LogWarning("Failed to get component LocalizeFontDat");
				return font;
			}
		}
		
		return instance.GetLocalizeFont(font);
	}
}
