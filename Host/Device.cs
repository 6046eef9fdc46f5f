using System;
using UnityEngine;

// The device's side of the game's Java plugins. This machine has no store billing service: the billing plugin's
// Initialize answers its object with OnInitializeFailed, as the plugin does when the service is missing, so no purchase
// is ever paid. Only a test's own code may set BillingPays: then Initialize answers OnInitialized and every PurchaseItem
// is answered paid (OnPurchaseItemOk).
// Every other Java call gets no answer (the engine stand-in's default).
public static class Device
{
	const string BillingPlugin = "com.zalnevan.unityplugin.IABPlatform";

	public static bool BillingPays;
	static string s_BillingObject;

	public static void Install()
	{
		AndroidJavaObject.Answer = Answer;
	}

	static object Answer(string className, string member, object[] args, Type returnType)
	{
		if (className == BillingPlugin && member == "Initialize")
			UnitySendMessage(s_BillingObject = (string)args[0], BillingPays ? "OnInitialized" : "OnInitializeFailed", "no billing service on this device");
		if (className == BillingPlugin && member == "PurchaseItem" && BillingPays)
			UnitySendMessage(s_BillingObject, "OnPurchaseItemOk", "{\"productId\":\"" + args[0] + "\",\"developerPayload\":\"" + args[1] + "\",\"purchaseState\":0}");
		return null;
	}

	static void UnitySendMessage(string objectName, string method, string message)
	{
		GameObject go = GameObject.Find(objectName);
		if (go != null) go.SendMessage(method, message);
	}
}
