/*
 * Carries one request's state and reply text. isSuccess needs the request done and errors still
 * null.
 */
using UnityEngine;

public class NetworkResponse {
	public WWWForm form;
	public bool isDone;
	public string errors;
	public string jsonString = string.Empty;
	public int reqKey;
	public int retryCount;

	public bool isSuccess
	{
		get { return isDone  && !isError; }
	}
	public bool isError
	{
		get { return errors != null; }
	}
	
	/// <summary>
	/// On a parse failure, logs the raw JSON and then rethrows.
	/// </summary>
	public T ResultToObject<T>() {
		try {
			return LitJson.JsonMapper.ToObject<T>(jsonString);
		} catch(System.Exception e) {
			Debug.Log("ResultToObject Error:" + jsonString + " errormsg:" + e.ToString());
			throw e;
		}
	}
}
