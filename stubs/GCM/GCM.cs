// Stand-in for the Unity GCM push plugin (GCM): no device push service here; it logs what it is asked and never registers.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GCM
{
	/// <summary>
	/// These callbacks are stored but never invoked, whereas the plugin calls them when its push
	/// service answers.
	/// </summary>
	private static Action<string> onError;
	private static Action<Dictionary<string, object>> onMessage;
	private static Action<string> onRegistered;
	private static Action<string> onUnregistered;
	private static Action<int> onDeleteMessages;

	public static void Initialize()
	{
		Debug.Log("[GCM stand-in] Initialize");
	}

	public static void SetErrorCallback(Action<string> callback) { onError = callback; }
	public static void SetMessageCallback(Action<Dictionary<string, object>> callback) { onMessage = callback; }
	public static void SetRegisteredCallback(Action<string> callback) { onRegistered = callback; }
	public static void SetUnregisteredCallback(Action<string> callback) { onUnregistered = callback; }
	public static void SetDeleteMessagesCallback(Action<int> callback) { onDeleteMessages = callback; }

	public static void Register(params string[] senderIds)
	{
		Debug.Log("[GCM stand-in] Register " + string.Join(",", senderIds) + " (no push service: stays unregistered)");
	}

	public static void Unregister()
	{
		Debug.Log("[GCM stand-in] Unregister");
	}

	public static bool IsRegistered()
	{
		return false;
	}

	public static string GetRegistrationId()
	{
		return string.Empty;
	}

	public static void ShowToast(string message)
	{
		Debug.Log("[GCM stand-in] Toast: " + message);
	}
}
