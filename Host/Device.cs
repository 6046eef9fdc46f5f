using System;
using UnityEngine;

// The device's side of the game's Java plugins. This machine has no store billing service: the billing plugin's
// Initialize answers its object with OnInitializeFailed, as the plugin does when the service is missing.
// Every other Java call gets no answer (the engine stand-in's default).
public static class Device
{
	const string BillingPlugin = "com.zalnevan.unityplugin.IABPlatform";

	public static void Install()
	{
		AndroidJavaObject.Answer = Answer;
	}

	static object Answer(string className, string member, object[] args, Type returnType)
	{
		if (className == BillingPlugin && member == "Initialize")
			UnitySendMessage((string)args[0], "OnInitializeFailed", "no billing service on this device");
		return null;
	}

	static void UnitySendMessage(string objectName, string method, string message)
	{
		GameObject go = GameObject.Find(objectName);
		if (go != null) go.SendMessage(method, message);
	}
}
