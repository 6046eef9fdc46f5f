using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// PlayerPrefs를 감쌀 클래스
/// </summary>
public class PlayerPrefsScript : MonoBehaviour {

	//----------------------------------------------------------------------------------------------------------
	//
	// members

	/// <summary>
	/// 로컬에 저장된 key-value 쌍을 캐시해 놓을 컨테이너 들
	/// </summary>
	protected static Dictionary<string, int> _integers = new Dictionary<string, int>();
	/// <summary>
	/// The three caches are static, so all instances and scenes share them; each type has its own
	/// dictionary, so one key name can sit in several of them.
	/// </summary>
	protected static Dictionary<string, float> _floats = new Dictionary<string, float>();
	protected static Dictionary<string, string> _strings = new Dictionary<string, string>();

	//
	// members
	//
	//----------------------------------------------------------------------------------------------------------

		
	//----------------------------------------------------------------------------------------------------------
	//
	// methods

	// 키로 캐시된 값을 변경/추가하기 위한 제너릭 함수
	protected static void SetValue<T>(Dictionary<string, T> dict, string key, T value) {
		// An existing entry is overwritten instead of added, because Add would throw on a
		// duplicate key.
		if (dict.ContainsKey(key))
			dict[key] = value;
		else
			dict.Add(key, value);
	}

	// 정수형 셋팅
	public static void SetInt(string key, int value) {
		// PlayerPrefs is written first and the cache second, so a later GetInt returns this value
		// without asking PlayerPrefs again.
		PlayerPrefs.SetInt(key, value);
		SetValue<int>(_integers, key, value);
	}

	// 정수형 게팅
	public static int GetInt(string key, int defaultValue = 0) {
		// The first read caches whatever PlayerPrefs returns, the default included; later calls
		// get that cached value even if they pass a different default.
		if (_integers.ContainsKey(key) == false)
			_integers.Add(key, PlayerPrefs.GetInt(key, defaultValue));
		return _integers[key];
	}

	// 실수형 셋팅
	public static void SetFloat(string key, float value) {
		PlayerPrefs.SetFloat(key, value);
		SetValue<float>(_floats, key, value);
	}

	// 실수형 게팅
	public static float GetFloat(string key, float default_value = 0.0f) {
		if (_floats.ContainsKey(key) == false)
			_floats.Add(key, PlayerPrefs.GetFloat(key, default_value));
		return _floats[key];
	}

	// 문자열 셋팅
	public static void SetString(string key, string value) {
		PlayerPrefs.SetString(key, value);
		SetValue<string>(_strings, key, value);
	}

	// 문자열 게팅
	public static string GetString(string key, string default_value = null) {
		if (_strings.ContainsKey(key) == false)
			_strings.Add(key, PlayerPrefs.GetString(key, default_value));
		return _strings[key];
	}

	// 키 체크
	public static bool HasKey(string key) {
		// Only keys that PlayerPrefs holds count as present, so a default cached by an earlier Get
		// is not reported here unless it was saved.
		if (PlayerPrefs.HasKey(key) == false)
			return false;
		if (_integers.ContainsKey(key) == true)
			return true;
		if (_floats.ContainsKey(key) == true)
			return true;
		if (_strings.ContainsKey(key) == true)
			return true;
		return PlayerPrefs.HasKey(key);
	}

	/// <summary>
	/// Removes key and its corresponding value from the preferences.
	/// </summary>
	/// <param name="key"></param>
	public static void DeleteKey(string key) {
		// The key is dropped from all three caches, since the same name may have been read as more
		// than one type.
		PlayerPrefs.DeleteKey(key);

		if (_integers.ContainsKey(key) == true)
			_integers.Remove(key);
		if (_floats.ContainsKey(key))
			_floats.Remove(key);
		if (_strings.ContainsKey(key) == true)
			_strings.Remove(key);
	}

	/*
	 * Removes all keys and values from the preferences. Use with caution.
	 */
	public static void DeleteAll() {
		// The caches are emptied as well, so the next Get reads PlayerPrefs again and caches its
		// default.
		PlayerPrefs.DeleteAll();

		_integers.Clear();
		_floats.Clear();
		_strings.Clear();
	}

	//
	// methods
	//
	//----------------------------------------------------------------------------------------------------------
}
