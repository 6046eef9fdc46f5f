// Replacement for NGUI's Localization: key -> one text per language, filled from CSV tables (header "KEY,<language>,<language>...").
using System.Collections.Generic;
using System.Text;

public static class Localization
{
	private static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	private static string[] mLanguages = new string[0];
	private static string mLanguage;
	private static int mLanguageIndex = -1;

	/// <summary>Every key with its texts, one per known language.</summary>
	public static Dictionary<string, string[]> dictionary
	{
		get { return mDictionary; }
	}

	public static string[] knownLanguages
	{
		get { return mLanguages; }
	}

	/// <summary>The selected language; the first known language until one is chosen. Choosing one re-localizes the live UILocalize labels.</summary>
	public static string language
	{
		get
		{
			if (string.IsNullOrEmpty(mLanguage) && mLanguages.Length > 0)
				SelectLanguage(mLanguages[0]);
			return mLanguage;
		}
		set
		{
			if (mLanguage != value)
			{
				SelectLanguage(value);
				UILocalize.LocalizeAll();
			}
		}
	}

	private static void SelectLanguage(string lang)
	{
		mLanguage = lang;
		mLanguageIndex = -1;
		for (int i = 0; i < mLanguages.Length; i++)
		{
			if (mLanguages[i] == lang)
			{
				mLanguageIndex = i;
				break;
			}
		}
	}

	/// <summary>Reads a CSV table: the first row names the key column then one column per language; each later row is a key and its texts. With merge, rows are added to what is loaded; without, the dictionary is replaced.</summary>
	public static bool LoadCSV(byte[] bytes, bool merge = false)
	{
		if (bytes == null) return false;
		string text = Encoding.UTF8.GetString(bytes);
		if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
		int pos = 0;
		List<string> header = ReadCSVLine(text, ref pos);
		if (header == null || header.Count < 2) return false;

		if (!merge)
		{
			mDictionary = new Dictionary<string, string[]>();
			mLanguages = new string[0];
		}

		// Map each column of this table to the index of its language in knownLanguages.
		List<string> languages = new List<string>(mLanguages);
		int[] columnToLanguage = new int[header.Count];
		for (int c = 1; c < header.Count; c++)
		{
			string lang = header[c].Trim();
			int index = languages.IndexOf(lang);
			if (index < 0)
			{
				languages.Add(lang);
				index = languages.Count - 1;
			}
			columnToLanguage[c] = index;
		}
		if (languages.Count != mLanguages.Length)
		{
			mLanguages = languages.ToArray();
			List<string> keys = new List<string>(mDictionary.Keys);
			foreach (string key in keys)
			{
				string[] old = mDictionary[key];
				string[] grown = new string[mLanguages.Length];
				System.Array.Copy(old, grown, System.Math.Min(old.Length, grown.Length));
				mDictionary[key] = grown;
			}
		}

		List<string> row;
		while ((row = ReadCSVLine(text, ref pos)) != null)
		{
			if (row.Count < 2 || string.IsNullOrEmpty(row[0])) continue;
			string key = row[0];
			string[] values;
			if (!mDictionary.TryGetValue(key, out values))
			{
				values = new string[mLanguages.Length];
				mDictionary[key] = values;
			}
			for (int c = 1; c < row.Count && c < header.Count; c++)
				values[columnToLanguage[c]] = row[c].Replace("\\n", "\n");
		}

		SelectLanguage(string.IsNullOrEmpty(mLanguage) && mLanguages.Length > 0 ? mLanguages[0] : mLanguage);
		return true;
	}

	/// <summary>One CSV record: comma-separated fields, quoted fields may hold commas, doubled quotes and line breaks. Null at the end of the text.</summary>
	private static List<string> ReadCSVLine(string text, ref int pos)
	{
		if (pos >= text.Length) return null;
		List<string> fields = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		while (pos < text.Length)
		{
			char ch = text[pos++];
			if (quoted)
			{
				if (ch == '"')
				{
					if (pos < text.Length && text[pos] == '"')
					{
						field.Append('"');
						pos++;
					}
					else quoted = false;
				}
				else field.Append(ch);
			}
			else if (ch == '"') quoted = true;
			else if (ch == ',')
			{
				fields.Add(field.ToString());
				field.Length = 0;
			}
			else if (ch == '\r' || ch == '\n')
			{
				if (ch == '\r' && pos < text.Length && text[pos] == '\n') pos++;
				break;
			}
			else field.Append(ch);
		}
		fields.Add(field.ToString());
		return fields;
	}

	/// <summary>The text of the key in the selected language; the key itself when it has none.</summary>
	public static string Get(string key)
	{
		if (string.IsNullOrEmpty(key)) return key;
		string[] values;
		if (language != null && mLanguageIndex >= 0 && mDictionary.TryGetValue(key, out values)
			&& mLanguageIndex < values.Length && values[mLanguageIndex] != null)
			return values[mLanguageIndex];
		return key;
	}

	public static string Format(string key, params object[] parameters)
	{
		return string.Format(Get(key), parameters);
	}

	public static bool Exists(string key)
	{
		return key != null && mDictionary.ContainsKey(key);
	}
}
