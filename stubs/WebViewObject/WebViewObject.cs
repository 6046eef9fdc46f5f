// Stand-in for gree's unity-webview (WebViewObject): no embedded browser here; it logs what it is asked to show.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	private Action<string> onJS;
	private Action<string> onError;
	private Action<string> onLoaded;

	public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null, Action<string> ld = null, bool enableWKWebView = false)
	{
		onJS = cb;
		onError = err;
		onLoaded = ld;
		Debug.Log("[WebViewObject stand-in] Init (no browser here)");
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
		Debug.Log(string.Format("[WebViewObject stand-in] SetMargins {0},{1},{2},{3}", left, top, right, bottom));
	}

	/// <summary>
	/// Nothing loads here, so onLoaded, onError and onJS are never called, unlike the library,
	/// which calls them.
	/// </summary>
	public void LoadURL(string url)
	{
		Debug.Log("[WebViewObject stand-in] LoadURL " + url);
	}

	public void SetVisibility(bool v)
	{
		Debug.Log("[WebViewObject stand-in] SetVisibility " + v);
	}
}
