/*
 * Reads comma-separated text into rows addressed by header name, writes such tables back to disk,
 * and declares serializable game-data records with dictionary and list wrappers. LoadCSV
 * normalizes line breaks, splits the text into lines and builds a CSVReader. DoParse maps each
 * header name to its column. GetData and the typed getters then parse one data line on demand
 * through ParseLine, which caches only the most recently parsed line. In normalized mode a line is
 * split on commas and "@@" stands for a literal comma; otherwise quoted fields are parsed.
 * CSVWriter keeps its rows in memory and saves them in the normalized form.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;

#region CSV Library
namespace CSDataLibrary
{
	/// <summary>
	/// ReadOnly
	/// </summary>
	public class CSVReader
	{
		// 텍스트 그대로만 저장. 이스케이프 문자에 대한 처리 X
		protected string[] value_lines;

		/// <summary>
		/// Sets the mode for every later ParseLine call: true splits on commas with "@@" as an
		/// escaped comma, false parses quoted fields.
		/// </summary>
		private bool bNormalized;
		/// <summary>
		/// Result of the last ParseLine call, returned as-is while cached_row names the same line,
		/// so callers share this array.
		/// </summary>
		private string[] cached_line;
		/// <summary>
		/// Reused between quoted-mode parses and created on first use; parse_buffer collects
		/// finished fields and char_buffer the characters of the field being read.
		/// </summary>
		private List<string> parse_buffer;
		private List<char> char_buffer;

		protected CSVReader()
		{
		}

		/// <summary>
		/// strs[0] must be the header row; the header map is built immediately.
		/// </summary>
		protected CSVReader(string[] strs, bool bNormalized)
		{
			DoParse(strs, bNormalized);
		}

		#region member properties
		/// <summary>
		/// Maps each header name to its column position in the line; for duplicate names only the
		/// first position is kept.
		/// </summary>
		protected Dictionary<string, int> subtitles = new Dictionary<string, int>();
		/// <summary>
		/// Header names in column order without duplicates, so a position here can differ from the
		/// column position once a duplicate was dropped.
		/// </summary>
		protected List<string> subtitle_values = new List<string>();					// subtitles

		/// <summary>
		/// Number of COLS
		/// </summary>
		public virtual int COLS
		{
			get
			{
				return this.subtitles.Count;
			}
		}

		/// <summary>
		/// Number of ROWS
		/// </summary>
		public virtual int ROWS
		{
			get
			{
				return this.value_lines.Length - 1;
			}
		}
		#endregion

		/// <summary>
		/// Get Data by string
		/// </summary>
		/// <param name="row"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public virtual string this[int row, string key]
		{
			get
			{
				return GetData(row, key);
			}
		}

		/// <summary>
		/// Get Data by Int
		/// </summary>
		public virtual int GetDataInt(int row, string key)
		{
			string data = GetData(row, key);
			// An unknown key or row gives an empty string, which fails to parse and returns 0, so
			// 0 does not tell a missing cell from a real zero.
			data = data.Trim();

			int v;
			// Uses the current culture's number format, unlike GetDataFloat.
			bool bParse = Int32.TryParse(data, out v);
			if (!bParse)
				return 0;

			return v;
		}

		/// <summary>
		/// Get Data by bool
		/// </summary>
		public virtual bool GetDataBool(int row, string key)
		{
			string data = GetData(row, key);
			data = data.Trim();

			bool v;
			// Only "true" or "false" parse, so cells such as "1" or "yes" return false.
			bool bParse = Boolean.TryParse(data.ToLower(), out v);
			if (!bParse)
				return false;

			return v;
		}

		/// <summary>
		/// Get Data by float
		/// </summary>
		public virtual float GetDataFloat(int row, string key)
		{
			string data = GetData(row, key);
			data = data.Trim();

			float v;
			// Invariant culture with AllowThousands: "1,234.5" reads as 1234.5 and "1.5e3" as
			// 1500, while a decimal comma such as "1,5" reads as 15.
			bool bParse = float.TryParse(data, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out v);
			if (!bParse)
				return 0.0f;

			return v;
		}

		/// <summary>
		/// Get Data with Enum
		/// </summary>
		public virtual T GetDataEnum<T>(int row, string key)
		{
			// The type check runs before any lookup, so a non-enum T throws even for a missing
			// cell.
			if (!typeof(T).IsEnum)
				throw new Exception("No enum generic param");

			// Unlike the other typed getters this value is not trimmed, so " Fire" does not match
			// a member named Fire.
			string data = this[row, key];
			foreach (var e in System.Enum.GetValues(typeof(T)))
			{
				// Names match ignoring case, so "fire" selects Fire; no match, including an empty
				// cell, returns default(T), the enum's zero value.
				if (e.ToString().ToUpper() == data.ToUpper())
				{
					return (T)e;
				}
			}

			return default(T);
		}

		/// <summary>
		/// With header "a,b,a,c", subtitle_values is [a,b,c], so GetSubtitle(2) returns "c"
		/// although c sits in column 3.
		/// </summary>
		public string GetSubtitle(int idx)
		{
			if (subtitle_values.Count > idx)
				return subtitle_values[idx];

			return string.Empty;
		}

		/// <summary>
		/// string[] -> Parse
		/// </summary>
		/// <param name="strs"></param>
		/// <param name="bNormalized"></param>
		protected void DoParse(string[] strs, bool bNormalized)
		{
			// Both fields must be set before ParseLine(0), which reads them.
			this.bNormalized = bNormalized;
			this.value_lines = strs;

			// create subtitle list
			string[] subtitle = ParseLine(0);
			for (int i = 0; i < subtitle.Length; i++)
			{
				// Normalized headers are kept as written; otherwise spaces are trimmed, so " id"
				// and "id" name the same column and the second is dropped as a duplicate.
				string replaceStr = bNormalized ? subtitle[i] : subtitle[i].Trim();
				if (!subtitles.ContainsKey(replaceStr))
				{
					subtitles.Add(replaceStr, i);
					subtitle_values.Add(replaceStr);
				}
				else
					ignored_index.Add(i);
			}
		}

		/// <summary>
		/// Parse Line
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		protected string[] ParseLine(int line)
		{
			// Several GetData calls on one row reuse this array; asking for any other line
			// replaces the cache.
			if (line == cached_row)
				return this.cached_line;

			if (!bNormalized)
			{
				string v = value_lines[line];

				if (parse_buffer == null)
					parse_buffer = new List<string>(100);
				if (char_buffer == null)
					char_buffer = new List<char>(1000);

				parse_buffer.Clear();
				char_buffer.Clear();
				char[] cv = v.ToCharArray();

				bool bFirst = true;
				bool bStringToken = false;

				// Example: a,"b,""c""",d yields three fields: a, then b,"c" (the comma stays
				// inside the quotes and each doubled quote becomes one), then d.
				for (int i = 0; i < cv.Length; i++)
				{
					char c = cv[i];

					if (bFirst)
					{
						bFirst = false;

						// Only a quote at the start of a field opens quoting; a quote elsewhere is
						// kept as an ordinary character.
						if (c == '"')
						{
							bStringToken = true;
							continue;
						}
					}

					// Inside a quoted field, "" becomes one literal quote and any other quote ends
					// the quoting. A quote in the last character is handled by the end-of-line step.
					if (bStringToken && c == '"' && i < (cv.Length - 1))
					{
						char n = cv[i + 1];

						if (n == '"')
						{
							i++;
							char_buffer.Add(n);
							continue;
						}
						else
						{
							bStringToken = false;
							continue;
						}
					}

					// The last character closes the line as if a comma followed it, so the final
					// field is flushed (a closing quote ends its quoted field); a trailing comma adds
					// no extra empty field.
					if (i == (cv.Length - 1))
					{
						if (c != ',' && !(bStringToken && c == '"'))
							char_buffer.Add(c);
						c = ',';
						bStringToken = false;
					}

					// A comma outside quotes, or the comma substituted for the last character,
					// ends the field; bFirst resets so the next character may open a quoted field.
					if (!bStringToken && c == ',')
					{
						parse_buffer.Add(new string(char_buffer.ToArray()));
						char_buffer.Clear();

						bFirst = true;
						bStringToken = false;
					}
					else
					{
						char_buffer.Add(c);
					}
				}

				// An empty line never enters the loop and yields an empty array.
				cached_line = parse_buffer.ToArray();
				cached_row = line;
				return cached_line;
			}
			else
			{
				string v = value_lines[line];
				// Plain split: quotes stay as ordinary characters, and a comma inside a value must
				// have been written as "@@".
				string[] parsed_line = v.Split(',');

				// '@@' -> to ','
				if (v.IndexOf("@@") != -1)
				{
					for (int i = 0; i < parsed_line.Length; i++)
					{
						if (parsed_line[i].IndexOf("@@") != -1)
						{
							parsed_line[i] = parsed_line[i].Replace("@@", ",");
						}
					}
				}

				cached_line = parsed_line;
				cached_row = line;
				return parsed_line;
			}
		}

		private List<int> ignored_index = new List<int>(10);
		/// <summary>
		/// -1 means nothing is cached yet, since line numbers start at 0.
		/// </summary>
		private int cached_row = -1;

		/// <summary>
		/// Get Data
		/// </summary>
		/// <param name="row">str : set 0 ~ </param>
		/// <param name="str"></param>
		/// <returns></returns>
		public string GetData(int row, string str)
		{
			if (row >= this.ROWS)
				return string.Empty;

			// Keys must match exactly, including case and, in normalized mode, any spaces kept in
			// the header.
			if (!subtitles.ContainsKey(str))
				return string.Empty;

			string[] splited_line = ParseLine(row + 1);     // add head line

			int index = subtitles[str];
			// A line with fewer fields than the header, such as an empty line, returns an empty
			// string for the missing columns.
			if (splited_line.Length <= index)
				return string.Empty;

			return splited_line[index];
		}

		public bool hasSubtitle(string str)
		{
			return subtitles.ContainsKey(str);
		}

		/// <summary>
		/// Load CSV from string (binary)
		/// </summary>
		/// <param name="textAsset"></param>
		/// <param name="bNormalized">if true split string, if false parsing</param>
		/// <returns></returns>
		static public CSVReader LoadCSV(string textAsset, bool bNormalized = true)
		{
			if (textAsset == null) return null;

			string csv_string = textAsset.ToString();

			// Parse errors
			// r -> \n
			bool hasR = csv_string.IndexOf("\r") != -1;
			bool hasN = csv_string.IndexOf("\n") != -1;

			// Text with both carriage returns and line feeds loses every carriage return; text
			// with carriage returns only uses them as line breaks.
			if (hasR && hasN)
				csv_string = csv_string.Replace("\r", string.Empty);
			else if (hasR)
				csv_string = csv_string.Replace("\r", "\n");

			string[] strs = csv_string.Split('\n');

			// Only the quoted parser drops empty lines; normalized mode keeps them, so they count
			// in ROWS.
			if (!bNormalized)
			{
				var ls = new List<string>(strs);
				for (int i = 0; i < ls.Count; i++)
				{
					if (string.IsNullOrEmpty(ls[i]))
					{
						ls.RemoveAt(i);
						i--;
					}
				}
				strs = ls.ToArray();
			}

			// Split always returns at least one element, so null comes back here only when the
			// quoted path removed every line.
			if (strs.Length < 1)
				return null;

			return new CSVReader(strs, bNormalized);
		}

		/// <summary>
		/// The reader has no lines; value_lines stays unset until DoParse runs, which only a
		/// subclass can call.
		/// </summary>
		static public CSVReader CreateReader()
		{
			return new CSVReader();
		}

		/// <summary>
		/// Convert to String
		/// </summary>
		/// <returns></returns>
		override public string ToString()
		{
			// Produces the normalized form, which LoadCSV reads back with bNormalized true.
			var builder = new System.Text.StringBuilder(100 * 1024);

			// sub titles
			string subtitle_row = string.Empty;

			bool isFirst = true;
			foreach (string sub in subtitle_values)
			{
				if (!isFirst)
					subtitle_row += ",";

				// Header names are trimmed on output even in normalized mode.
				subtitle_row += sub.Trim();
				isFirst = false;
			}
			subtitle_row += "\n";
			builder.Append(subtitle_row);

			// others
			for (int i = 1; i < value_lines.Length; i++)
			{
				// Re-parses every data line, replacing the ParseLine cache each time.
				string[] value_line = ParseLine(i);
				isFirst = true;
				string value_row = string.Empty;
				foreach (string val in value_line)
				{
					if (!isFirst)
						value_row += ",";

					// escape code
					if (val.IndexOf(',') != -1)
					{
						// A comma inside a value becomes "@@", which normalized parsing turns back
						// into a comma; quotes are written unchanged.
						string replace_val = val.Replace(",", "@@");
						value_row += replace_val;
					}
					else
						value_row += val;

					isFirst = false;
				}

				// limit last csv line data
				string temp_remake_line = value_row.Replace(",", string.Empty).Replace("\n", string.Empty);
				if (string.IsNullOrEmpty(temp_remake_line))
					continue;

				builder.Append(value_row + "\n");
			}

			// Removes the newline after the last row so the text does not end in an empty line.
			return builder.ToString().TrimEnd('\n');
		}
	}

	/// <summary>
	/// Rows live in values, not in the inherited value_lines, so inherited reading members such as
	/// GetData do not see rows added here.
	/// </summary>
	public class CSVWriter : CSVReader
	{
		protected List<List<string>> values = new List<List<string>>();

		/// <summary>
		/// Keys become columns in array order; a repeated key makes Dictionary.Add throw.
		/// subtitle_values stays empty, so GetSubtitle returns empty strings.
		/// </summary>
		protected CSVWriter(string[] keys)
		{
			int i = 0;
			foreach (var key in keys)
			{
				subtitles.Add(key, i);
				i++;
			}
		}

		/// <summary>
		/// The returned index is the row argument for SetData; the first call returns 0.
		/// </summary>
		public virtual int MakeOneRow()
		{
			List<string> one = new List<string>(100);
			for (int i = 0; i < subtitles.Count; i++)
				one.Add(string.Empty);
			values.Add(one);

			return values.Count - 1;
		}

		/// <summary>
		/// Throws for an unknown key or for a row index at or past the number of rows made.
		/// </summary>
		public virtual void SetData(int row, string key, string value)
		{
			if (subtitles.ContainsKey(key))
			{
				if (values.Count > row)
				{
					int col = subtitles[key];
					this.values[row][col] = value;
				}
				else
					throw new Exception("Out of range(row:" + row + ")");
			}
			else
				throw new Exception("Has not found key(" + key + ")");
		}

		/// <summary>
		/// The header lists keys in the dictionary's enumeration order, while each value row is
		/// written by column index.
		/// </summary>
		public virtual void Save(string file_path)
		{
			// subtitles
			List<string> outs = new List<string>();
			string sub_string = string.Empty;

			bool bFirst = true;
			foreach (var subtitle in this.subtitles)
			{
				if (!bFirst)
					sub_string += ",";

				sub_string += subtitle.Key;
				bFirst = false;
			}
			outs.Add(sub_string);

			// values
			foreach (var one in this.values)
			{
				string val_string = string.Empty;

				bFirst = true;
				// A comma inside a value is written as "@@", which the normalized reader reads back
				// as a comma.
				foreach (var v in one)
				{
					if (!bFirst)
						val_string += ",";

					// A null value appends nothing, leaving an empty field.
					if (v != null && v.IndexOf(',') != -1)
						val_string += v.Replace(",", "@@");
					else
						val_string += v;
					bFirst = false;
				}
				outs.Add(val_string);
			}

			// Writes each entry as one line and replaces any existing file at the path.
			File.WriteAllLines(file_path, outs.ToArray());
		}

		/// <summary>
		/// Hides the reader's getter, so through a CSVWriter reference this indexer can only be
		/// assigned, and each assignment goes through SetData's checks.
		/// </summary>
		public new string this[int row, string key]
		{
			set
			{
				SetData(row, key, value);
			}
		}

		static public CSVWriter CreateCSVWriter(string[] keys)
		{
			return new CSVWriter(keys);
		}
	}
#endregion

[System.Serializable]
public class CHeroLevelData
{
	public int ATK;
	public int DEF;
	public int HP;

	public float AtkSpeed;
	public float MoveSpeed;
	public float AtkRange;

	public int AtkCount;

	public float CriRate;
	public float CriDmgRate;
	public float AccuracyRate;
	public float ResistRate;
	public float RecoveryRate;
}

[System.Serializable]
public class CHeroStateData
{
	public JOB_TYPE job;

	public float AttackState;
	public float DefenseState;
	public float HealthState;
	public float[] WakeState;
}

[System.Serializable]
public class CHeroLevelStateData
{
	public float AttackLevelState;
	public float DefenseLevelState;
	public float HealthLevelState;
};


[System.Serializable]
public class CHeroAwakeData
{
	public REWARD_TYPE GemType;
	public int Grade;
	public int Amount;
}

[System.Serializable]
public class CHeroSkillLevelData
{
	public int Slot;
	public int Level;
	public KeyValuePairString[] Params;
}

[System.Serializable]
public class CHeroAIData
{
	[System.Serializable]
	public struct SequenceData
	{
		public int No;
		public KeyValuePairString[] Params;
	};

	public List<SequenceData> Sequence = new List<SequenceData>();
}


[System.Serializable]
public class CItemStatInfo
{
	public ITEM_STAT StatType;
	public ITEM_EXPRESSION Expression;

	public List<ITEM_TYPE> availType = new List<ITEM_TYPE>();              // 사용 가능한 장비 종류
	public List<float> minValuesForStar = new List<float>();               // 성급에 따른 최소값
	public List<float> maxValuesForStar = new List<float>();               // 성급에 따른 최대값		
}

[System.Serializable]
public class CItemBuildData
{
	public ITEM_GRADE Grade;
	public int Level;
	public ITEM_ENHANCEMENT_TYPE Main;
	public ITEM_ENHANCEMENT_TYPE Option1;
	public ITEM_ENHANCEMENT_TYPE Option2;
	public ITEM_ENHANCEMENT_TYPE Option3;
	public ITEM_ENHANCEMENT_TYPE Option4;


	public static string GetKeyString(ITEM_GRADE grade, int level)
	{
		// Grade's enum name, an underscore, then the level: level 5 gives "<grade name>_5".
		return grade.ToString() + "_" + level.ToString();
	}

	public string GetKey()
	{
		return GetKeyString(this.Grade, Level);
	}
}

[System.Serializable]
public class CItemInfos
{
	public int Level;
	public int StarRate;
	public ITEM_GRADE Grade;
	public int NextEXP;
	public int FusionEXP;
	public int BuildGold;
	public int SellGold;
	public int LiftGold;

    public static string GetKeyString(int level, int starrate, ITEM_GRADE grade)
    {
        // Level, star rate and grade in that order: level 10 with star rate 3 gives "10_3_<grade
        // name>", an order unlike CItemBuildData's key.
        return level.ToString() + "_" + starrate.ToString() + "_" + grade.ToString();
    }

    public string GetKey()
    {
        return GetKeyString(this.Level, this.StarRate, this.Grade);
    }
}



[System.Serializable]
public class CItemDefine
{
	public int ID;
	public ITEM_TYPE ItemType;
    public ITEM_SET SetType;
    public int StarRate;
    public ITEM_GRADE Grade;
}

[System.Serializable]
public class CItemSetInfo
{
    public ITEM_SET SetType;
    public bool UseType;
    public int SetForm;
    public float Value1;
    public float Value2;
}

/// <summary>
/// Stores entries twice: as parallel keys and values lists marked for Unity serialization, and as
/// _realDict for lookups, with keyToIdx giving each key's slot in the lists.
/// </summary>
public class SerializableDict<Key, Value>
{
    protected Dictionary<Key, int> keyToIdx = new Dictionary<Key, int>();

    [SerializeField]
    protected List<Key> keys = new List<Key>();
    [SerializeField]
    protected List<Value> values = new List<Value>();

    protected Dictionary<Key, Value> _realDict = new Dictionary<Key, Value>();

    public SerializableDict()
    {
        // Field initializers have already run, so this builds an empty dictionary from the empty
        // lists.
        BuildDict();        // Default
    }

    /// <summary>
    /// Rebuilds the lookup dictionary and index map from the lists; call it whenever the lists were
    /// filled without Add or the indexer. A duplicate key throws, and values must have at least as
    /// many entries as keys.
    /// </summary>
    public void BuildDict()
    {
        _realDict = new Dictionary<Key, Value>(keys.Count);
        keyToIdx.Clear();

        for (int i = 0; i < keys.Count; i++)
        {
            _realDict.Add(keys[i], values[i]);
            keyToIdx.Add(keys[i], i);
        }
    }

    /// <summary>
    /// Replaces all entries with dict's pairs in its enumeration order, then rebuilds the lookups
    /// from the lists.
    /// </summary>
    protected void BuildSerialize(Dictionary<Key, Value> dict)
    {
        keys.Clear();
        values.Clear();

        keyToIdx.Clear();

        foreach (var kv in dict)
        {
            keyToIdx.Add(kv.Key, values.Count);

            keys.Add(kv.Key);
            values.Add(kv.Value);
        }

        BuildDict();
    }

    /// <summary>
    /// Set Get Indexer
    /// </summary>
    public Value this[Key key]
    {
        get
        {
            // A missing key throws KeyNotFoundException, as in Dictionary.
            return _realDict[key];
        }
        set
        {
            // A key not yet present is added to both the dictionary and the serialized lists.
            if (!ContainsKey(key))
            {
                Add(key, value);
                return;
            }
            _realDict[key] = value;
            // keyToIdx finds the list slot, keeping the serialized copy in step with the
            // dictionary.
            values[keyToIdx[key]] = value;
        }
    }

    /// <summary>
    /// this cant modify
    /// </summary>
    public Dictionary<Key, Value>.KeyCollection Keys
    {
        get
        {
            return _realDict.Keys;
        }
    }

    /// <summary>
    /// this cant modify
    /// </summary>
    public Dictionary<Key, Value>.ValueCollection Values
    {
        get
        {
            return _realDict.Values;
        }
    }

    public bool ContainsKey(Key key)
    {
        return _realDict.ContainsKey(key);
    }

    public void Add(Key key, Value value)
    {
        // Dictionary.Add runs first, so a duplicate key throws before the lists or index map
        // change.
        _realDict.Add(key, value);

        // The new slot is the list length before appending: with 2 entries, the third gets index
        // 2.
        keyToIdx.Add(key, values.Count);

        keys.Add(key);
        values.Add(value);
    }

    public IEnumerator<KeyValuePair<Key, Value>> GetEnumerator()
    {
        // Entries come from _realDict, not from the lists.
        return _realDict.GetEnumerator() as IEnumerator<KeyValuePair<Key, Value>>;
    }

    public void Clear()
    {
        keyToIdx.Clear();
        keys.Clear();
        values.Clear();

        _realDict.Clear();
    }

    public int Count
    {
        get
        {
            return _realDict.Count;
        }
    }

    /// <summary>
    /// Fills a fresh T from src's dictionary only, so src's dictionary must already match its
    /// lists.
    /// </summary>
    public static void Copy<T>(SerializableDict<Key, Value> src, out T dst) where T : SerializableDict<Key, Value>, new()
    {
        dst = new T();
        dst.BuildSerialize(src._realDict);
    }

    public static void Copy<T>(Dictionary<Key, Value> src, out T dst) where T : SerializableDict<Key, Value>, new()
    {
        dst = new T();
        dst.BuildSerialize(src);
    }

    // normal dictionary
    public Dictionary<Key, Value> DICT
    {
        // The live dictionary: entries added or changed through it are not mirrored into keys,
        // values or keyToIdx.
        get
        {
            return _realDict;
        }
    }
}

/// <summary>
/// Forwards each member to the datas list.
/// </summary>
public class SerializableList<T>
{
    protected List<T> datas = new List<T>();

    public SerializableList()
    {
    }

    public void Clear()
    {
        this.datas.Clear();
    }

    public int Count
    {
        get
        {
            return this.datas.Count;
        }
    }

    public void Add(T data)
    {
        this.datas.Add(data);
    }

    public void Remove(T data)
    {
        // Removes only the first element equal to data and does nothing if none matches.
        this.datas.Remove(data);
    }

    public bool Containes(T data)
    {
        return this.datas.Contains(data);
    }

    public T[] ToArray()
    {
        return this.datas.ToArray();
    }

    public T this[int idx]
    {
        get
        {
            return this.datas[idx];
        }
        set
        {
            this.datas[idx] = value;
        }
    }

    public List<T> LIST
    {
        get
        {
            // The backing list itself, so changes through it change this wrapper.
            return this.datas;
        }
    }
}
}
