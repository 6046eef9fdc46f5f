using System;
using UnityEngine;

// The device's side of the game's Java plugins. This machine has no store billing service: the billing plugin's
// Initialize answers its object with OnInitializeFailed, as the plugin does when the service is missing, so no purchase
// is ever paid. Only a test's own code may set BillingPays: then Initialize answers OnInitialized and every PurchaseItem
// is answered paid (OnPurchaseItemOk).
// The Kakao plugin answers as for a user who signs in with the local Kakao account (Host/KakaoApi.cs): Initialize answers
// OnInitialized; the title's Kakao login (CheckSessionAndOpenLogin) opens the session at once, CheckSession tells whether
// it is open, RequestMe answers OnSuccess with the user, Logout and Unlink close it (OnCompleteLogout, OnUnlinkSuccess);
// the REST calls carry KakaoApi's token and header; the message-block dialog answers the user's setting unchanged.
// Every other Java call gets no answer (the engine stand-in's default).
public static class Device
{
	const string BillingPlugin = "com.zalnevan.unityplugin.IABPlatform";
	const string KakaoPlugin = "com.zalnevan.unityplugin.KakaoPlatform";

	// The Kakao plugin's object (named by its Initialize) and session; a launch starts signed out.
	static string s_KakaoObject;
	static bool s_KakaoSession;

	public static bool BillingPays;
	static string s_BillingObject;

	public static void Install()
	{
		AndroidJavaObject.Answer = Answer;
		s_KakaoSession = false;
		KakaoApi.Install();
	}

	static object Answer(string className, string member, object[] args, Type returnType)
	{
		if (className == BillingPlugin && member == "Initialize")
			UnitySendMessage(s_BillingObject = (string)args[0], BillingPays ? "OnInitialized" : "OnInitializeFailed", "no billing service on this device");
		if (className == BillingPlugin && member == "PurchaseItem" && BillingPays)
			UnitySendMessage(s_BillingObject, "OnPurchaseItemOk", "{\"productId\":\"" + args[0] + "\",\"developerPayload\":\"" + args[1] + "\",\"purchaseState\":0}");
		if (className == KakaoPlugin)
			return Kakao(member, args);
		return null;
	}

	static object Kakao(string member, object[] args)
	{
		switch (member)
		{
			case "Initialize":
				s_KakaoObject = (string)args[0];
				UnitySendMessage(s_KakaoObject, "OnInitialized", "");
				break;
			case "CheckSession":
				return s_KakaoSession;
			case "CheckSessionAndOpenLogin":
				s_KakaoSession = true;
				return true;
			case "RequestMe":
				UnitySendMessage(s_KakaoObject, "OnSuccess", KakaoApi.Me);
				break;
			case "GetAccessToken":
				return s_KakaoSession ? KakaoApi.Token : "";
			case "GetRestHeader":
				return KakaoApi.Header;
			case "Logout":
				s_KakaoSession = false;
				UnitySendMessage(s_KakaoObject, "OnCompleteLogout", "");
				break;
			case "Unlink":
				s_KakaoSession = false;
				UnitySendMessage(s_KakaoObject, "OnUnlinkSuccess", "");
				break;
			case "showMessageBlockDIalog":
				UnitySendMessage(s_KakaoObject, "OnMessageBlockSuccess", "false");
				break;
		}
		return null;
	}

	static void UnitySendMessage(string objectName, string method, string message)
	{
		GameObject go = GameObject.Find(objectName);
		if (go != null) go.SendMessage(method, message);
	}
}
