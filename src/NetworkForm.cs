using UnityEngine;
using System.Collections.Generic;

public class NetworkForm
{
	protected Dictionary<string, string> dict = new Dictionary<string, string>();
	protected Dictionary<string, List<string>> arrayDict = new Dictionary<string, List<string>> ();

	private static Dictionary<string , int> dictNetworkDummySeed;

	public void AddField( string key, string value )
	{
		if(value == null) value = string.Empty;

		// A key ending in "]" is an array field. Each call appends, so the same key is sent once
		// per value, duplicates included.
		if(key.EndsWith("]")) {
			if(arrayDict.ContainsKey(key)) {
				arrayDict[key].Add(value);
			} else {
				var list = new List<string>();
				list.Add(value);
				arrayDict.Add(key, list);
			}
		} else {
			// Scalar keys keep only the last value. ServerRequest re-adds "_reqKey" on every
			// retry, and that second add comes through here.
			if(dict.ContainsKey(key))
			{
				Debug.LogWarning("[NetworkForm] overwrite key " + key);
				dict[key] = value;
			}
			else
			{
				dict.Add(key, value);
			}
		}
	}
	
	public bool ContainKey( string key )
	{
		return dict.ContainsKey( key );
	}
	
	public string GetField( string key )
	{
		if( ContainKey( key ) )
		{
			return dict[key];
		}
		
		return null;
	}
	
	public void AddField( string key, int value )
	{
		AddField( key, value.ToString() );
	}

	public WWWForm MakeForm(bool ignoreCrypt = false)
	{
		WWWForm form = new WWWForm();

		foreach(KeyValuePair<string, string> item in dict){
			string key = item.Key;
			string value = item.Value;

			// "act", "nfguid" and "reqKey" use DefaultCryptKey. Every other field uses the current
			// CryptKey, because EncodeString falls back to it when the key is null.
			if(!ignoreCrypt)
			{
				switch(key){
				case "act" :
				case "nfguid":
				case "reqKey":
					value = NetworkUtilFunctions.EncodeString(value, NetworkUtilFunctions.DefaultCryptKey);
					break;
				default:
					value = NetworkUtilFunctions.EncodeString(value);
					break;
				}
			}

			form.AddField(key, value);
		}

		foreach(KeyValuePair<string, List<string>> item in arrayDict) {
			string key = item.Key;
			List<string> values = item.Value;

			for(int i=0; i<values.Count; ++i) {
				form.AddField(key, values[i]);
			}
		}

		// Both marker fields are encoded even when ignoreCrypt is true.
		form.AddField("v_fk", NetworkUtilFunctions.EncodeString("valid", NetworkUtilFunctions.DefaultCryptKey));

		form.AddField("v_vk", NetworkUtilFunctions.EncodeString("valid"));
		
		return form;
	}
}
