/*
 * Sends a NetworkForm as an HTTP POST from a coroutine and decodes the reply into a
 * NetworkResponse, retrying on failure. EncodeString turns text into Base64, XORs it character by
 * character with a repeating key, then Base64-encodes it again; DecodeString reverses this.
 * CryptKey is the shared key and starts as DefaultCryptKey. The static ignoreUpdateVersion
 * remembers a dismissed version prompt across requests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class NetworkUtilFunctions : System.Object {

	const int Retry_MaxCount = 2;
	const float Retry_ConnectTimeOut = 5.0f;
	const float Retry_TimeOut = 15.0f;

    /// <summary>
    /// Each round makes up to Retry_MaxCount attempts; when all of them fail, a dialog offers
    /// another round or quitting. With ignoreHandling, any successful HTTP reply is accepted and no
    /// dialog is shown. With ignoreDecoding, fields are sent unencoded and the reply text is kept
    /// as is.
    /// </summary>
    public static IEnumerator ServerRequest( NetworkForm networkForm,
		NetworkResponse res,
	    string targetURL,
		bool ignoreHandling = false,
		bool ignoreDecoding = false)
    {
		float startTime = Time.realtimeSinceStartup;
		while(true) {
			do {
				if(!ignoreDecoding) {
					// The attempt number is sent as "_reqKey": 0 on the first try and 1 on the
					// second.
					networkForm.AddField("_reqKey", res.retryCount.ToString());
				}
				WWWForm form = networkForm.MakeForm(ignoreDecoding);
				BestHTTP.HTTPRequest www = new BestHTTP.HTTPRequest(new System.Uri(targetURL), BestHTTP.HTTPMethods.Post);

				// for content encoding problem
				www.SetHeader("Accept-Encoding", "gzip");
				
				www.SetFields(form);
				www.DisableCache = true;
				www.ConnectTimeout = new System.TimeSpan(0,0,0, Mathf.RoundToInt(Retry_ConnectTimeOut));
				www.Timeout = new System.TimeSpan(0,0,0, Mathf.RoundToInt(Retry_TimeOut));
				www.Send();
				// Polls once per frame until the request state reaches Finished or any state after
				// it.
				while(www.State < BestHTTP.HTTPRequestStates.Finished) {
					yield return null;
				}
				// isDone is false for network errors and for non-success HTTP statuses. Both skip
				// straight to the retry step, leaving jsonString as it was.
				res.isDone = www.State == BestHTTP.HTTPRequestStates.Finished && www.Response.IsSuccess;
				res.form = form;
				if (res.isDone) {
					bool bCheckSessionOut = false;
					if(!ignoreDecoding)
					{
						try
						{
							res.jsonString = DecodeString(www.Response.DataAsText);
						}
						catch (System.Exception e)
						{                        
							Debug.Log(e.ToString());
						}
						// If decoding with CryptKey failed or gave nothing, DefaultCryptKey is
						// tried and bCheckSessionOut is set, so the session check below runs.
						if(string.IsNullOrEmpty(res.jsonString))
						{
							try
							{
								res.jsonString = DecodeString(www.Response.DataAsText, NetworkUtilFunctions.DefaultCryptKey);
								bCheckSessionOut = true;
							}
							catch (System.Exception e)
							{
								Debug.Log(e.ToString());
							}
						}
					}
					else
					{
						res.jsonString = www.Response.DataAsText;
					}
					www.Dispose();www = null;

					float endTime = Time.realtimeSinceStartup;
					Debug.Log(string.Format("[Request] {0}s, {1} bytes - {2} (act={3},req={4})", 
					                        endTime - startTime, res.jsonString.Length, targetURL, networkForm.GetField("act"), networkForm.GetField("reqKey")));

					if(!ignoreHandling)
					{
						if(bCheckSessionOut || AssetBundleManager.Instance().devMode) {
							if(res.isDone) {
								DefaultResult data = null;
								try {
									data = res.ResultToObject<DefaultResult>();
								} catch(System.Exception e) {
									Debug.LogException(e);
								}
								if(AssetBundleManager.Instance().devMode && data != null && data.version != null) {
									bool needUpdate = GameVersion.Major != data.version.major
										|| GameVersion.Minor != data.version.minor;
									// Only major and minor are compared. Once ignoreUpdateVersion
									// is set, a mismatch no longer prompts.
									if(needUpdate && !ignoreUpdateVersion) {
										Debug.Log(string.Format("[Version] server version updated! {0}.{1}.{2} Status:{3}", 
										                        data.version.major, data.version.minor, data.version.package, data.version.status));
										// A true answer sets ignoreUpdateVersion; a false one
										// loads scene 1.
										yield return MessageBox.ShowYesNo("Text_NeedUpdate", (b)=>{
											if(!b) {
												Application.LoadLevel(1);
											} else {
												ignoreUpdateVersion = true;
											}
										}, "Text_OK", "Text_Ignore");
									}
								}

								// An ERR_WRONG_CRYPT error in a reply decoded with DefaultCryptKey
								// loads scene 1 and ends the request with no retry.
								if(bCheckSessionOut && data != null && data.e == "ERR_WRONG_CRYPT")
								{
									yield return MessageBox.ShowOk("Text_SessionOut", (b)=>{
										Application.LoadLevel(1);
									});
									
									yield break;
								}
							}
						}
					}

					// A reply counts as good only if it parses into a non-null DefaultResult;
					// anything else falls through to retry.
					if(!ignoreHandling)
					{
						bool needRetry = false;
						DefaultResult data = null;
						try
						{
							data = res.ResultToObject<DefaultResult>();
						}
						catch(System.Exception e)
						{
							Debug.LogException(e);
							needRetry = true;
						}
						if(data == null) needRetry = true;

						if(!needRetry)
						{
							yield break;
						}
					}
					else
					{
						yield break;
					}
				}
				yield return null;

				// retry sequence
				res.retryCount++;
				Debug.Log(string.Format("[Request] Retry {0} : {1} bytes - {2} (act={3},req={4})", 
				                        res.retryCount, res.jsonString.Length, targetURL, networkForm.GetField("act"), networkForm.GetField("reqKey")));
				// [WORKAROUND] for multiple retry
				float goalTime = Time.realtimeSinceStartup + Retry_TimeOut / 10;
				while(goalTime > Time.realtimeSinceStartup) {
					yield return null;
				}

			} while(res.retryCount < Retry_MaxCount);

			Debug.Log("SeverRequest failed: " + res.errors);


			if(ignoreHandling)
				yield break;

			bool bRetry = false;
			// A false answer sets bRetry, which resets retryCount to 0 and starts a new round.
			yield return MessageBox.ShowYesNoWithTimer("Error_NetworkFail", b=>{bRetry = !b;},30.0f,"Text_Retry",  "Text_Quit", false, string.Empty, string.Empty, false, 200000);

			if(!bRetry) {
				break;
			}
			res.retryCount = 0;
		}
		// After quitting, the coroutine yields every second forever, so it never finishes and
		// anything waiting on it never resumes.
		Application.Quit();

		// force... 
		while(true) {
			yield return new WaitForSeconds(1.0f);
		}
    }

	public const string DefaultCryptKey = "YOUR_CRYPT_KEY";
	public static string CryptKey = DefaultCryptKey;

	private static bool ignoreUpdateVersion = false;

	/// <summary>
	/// Example with a three-character key: the fifth Base64 character, at index 4, is XORed with
	/// key character 1. Empty input skips the XOR and returns an empty string.
	/// </summary>
	public static string EncodeString(string v, string key = null) {
		if(string.IsNullOrEmpty(key)) key = CryptKey;

		var b = System.Text.Encoding.UTF8.GetBytes(v);
		var s = System.Convert.ToBase64String(b);

		if(!string.IsNullOrEmpty(key) && 0 < key.Length && !string.IsNullOrEmpty(s) && 0 < s.Length) {
			var ks = key.ToArray();
			var ss = s.ToArray();
			for(int i = 0; i < ss.Length; i++) {
				ss[i] = (char)(((int)ss[i]) ^ ((int)ks[i % ks.Length]));
			}
			s = new string(ss);
		}

		return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
	}

	/// <summary>
	/// Trims whitespace, undoes the outer Base64, XORs with the same key, and decodes the inner
	/// Base64. A wrong key can give text that is not Base64, and FromBase64String then throws;
	/// ServerRequest catches this.
	/// </summary>
	public static string DecodeString(string v, string key = null) {
		if(string.IsNullOrEmpty(key)) key = CryptKey;
		v = v.Trim();

		var b = System.Convert.FromBase64String(v);
		var s = System.Text.Encoding.UTF8.GetString(b);
        
		if(!string.IsNullOrEmpty(key) && 0 < key.Length && !string.IsNullOrEmpty(s) && 0 < s.Length) {
			var ks = key.ToArray();
			var ss = s.ToArray();
			for(int i = 0; i < ss.Length; i++) {
				ss[i] = (char)(((int)ss[i]) ^ ((int)ks[i % ks.Length]));
			}
			s = new string(ss);
		}

		return Encoding.UTF8.GetString(System.Convert.FromBase64String(s));
	}

	/// <summary>
	/// Same steps as DecodeString, but returns the inner Base64 as raw bytes instead of UTF-8 text.
	/// </summary>
	public static byte[] DecodeByte(string v, string key = null)
	{
		if (string.IsNullOrEmpty(key)) key = CryptKey;
		v = v.Trim();

		byte[] b = System.Convert.FromBase64String(v);
		string s = System.Text.Encoding.UTF8.GetString(b);

		if (!string.IsNullOrEmpty(key) && 0 < key.Length && !string.IsNullOrEmpty(s) && 0 < s.Length)
		{
			var ks = key.ToArray();
			var ss = s.ToArray();
			for (int i = 0; i < ss.Length; i++)
			{
				ss[i] = (char)(((int)ss[i]) ^ ((int)ks[i % ks.Length]));
			}
			s = new string(ss);
		}

		return System.Convert.FromBase64String(s);
	}

	
}
