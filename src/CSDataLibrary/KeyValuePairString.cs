namespace CSDataLibrary
{
	/// <summary>
	/// One column of a parameter table row: the column title and the cell text.
	/// </summary>
	[System.Serializable]
	public class KeyValuePairString
	{
		public string Key;
		public string Value;

		public KeyValuePairString(string key, string value)
		{
			Key = key;
			Value = value;
		}
	}
}
