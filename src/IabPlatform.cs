/*
 * Bridges Unity code to a native Android billing class through static JNI calls, and turns each
 * asynchronous native operation into a coroutine that polls a flag. A request coroutine sets its
 * Processing_ flag and calls the native method. It then yields every frame until the matching
 * On... callback clears that flag and stores any JSON result, and it hands that result to the
 * caller's delegate. Instance() creates the single persistent object and starts initialization,
 * and requests only reach the native side once OnInitialized has set bInitialized. Each request
 * kind shares one flag and one result field.
 */
using UnityEngine;
using LitJson;
using System.Collections;
using System.Collections.Generic;

public class IabPlatform : MonoBehaviour
{
	protected const string CLASS_NAME = "com.zalnevan.unityplugin.IABPlatform";
	
	/// <summary>
	/// True from the native Initialize call until OnInitialized or OnInitializeFailed arrives; it
	/// is also reset if the call itself throws.
	/// </summary>
	private bool Processing_initialize = false;
	
	protected bool bInitialized = false;

	public class PurchaseItemInfo
	{
		public List<Purchase> items;
	}

	public class Purchase
	{
		public string jsonPurchaseInfo;
		public string signature;
		public string payload;
		/// <summary>
		/// Parses jsonPurchaseInfo with LitJson; a parse exception is logged and null is returned,
		/// so callers must check for null.
		/// </summary>
		public PurchaseInfo getPurchaseInfo()
		{
			PurchaseInfo info = null;
			try
			{
				info = JsonMapper.ToObject<PurchaseInfo>(jsonPurchaseInfo);
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
			}
			return info;
		}
	}
	
	public class PurchaseInfo
	{
		public string orderId;
		public string packageName;
		public string productId;
		public long purchaseTime;
		public int purchaseState;
		public string developerPayload;
		public string purchaseToken;
	}
	
	private bool Processing_query = false;
	private PurchaseItemInfo purchased_items;

	private bool Processing_purchase = false;
	private string puchase_json;
	
	private bool Processing_consume = false;
	private string consume_json;
	
	protected static IabPlatform instance = null;
	/// <summary>
	/// Creates the object lazily and keeps it across scene loads. Its name and the public key from
	/// AssetBundleManager are passed to the native Initialize. If the native class cannot be
	/// reached, the exception is logged and the instance is still returned, uninitialized.
	/// </summary>
	public static IabPlatform Instance()
	{
		if (instance == null)
		{
			GameObject go = new GameObject("IabPlatformObj");
			DontDestroyOnLoad(go);
			
			instance = go.AddComponent <IabPlatform>();
			
			try
			{
				using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
				{
					string key = AssetBundleManager.Instance().iabPublicKey;
					
					instance.Processing_initialize = true;
					cls.CallStatic("Initialize", instance.name, key);
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
				instance.Processing_initialize = false;
			}
		}
		
		return instance;
	}
	
	public bool IsInitializing
	{
		get
		{
			return Processing_initialize;
		}
	}

	public bool IsInitialized
	{
		get
		{
			return bInitialized;
		}
	}

	public void OnInitialized()
	{
		Debug.Log("[IabPlatform] OnInitialized");
		bInitialized = true;
		Processing_initialize = false;
	}
	
	public void OnInitializeFailed(string msg)
	{
		Debug.Log("[IabPlatform] OnInitializeFailed: " + msg);
		bInitialized = false;
		Processing_initialize = false;
	}

	/// <summary>
	/// Clears the shared purchased_items list first, so results from earlier queries are dropped
	/// and the same list object is handed to onResponse. If the platform is not initialized, or
	/// SKUs is empty, onResponse receives an empty list.
	/// </summary>
	public IEnumerator QueryPurchaseItems(string[] SKUs, System.Action<PurchaseItemInfo> onResponse)
	{
		if (purchased_items == null)
		{
			purchased_items = new PurchaseItemInfo();
			purchased_items.items = new List<Purchase>();
		}

		purchased_items.items.Clear();

		if (bInitialized)
		{
			List<string> skuList = new List<string>();
			skuList.AddRange(SKUs);
			// Sends at most 19 SKUs per native call and waits for each batch's callback before
			// sending the next. For example, 45 SKUs go out as batches of 19, 19 and 7.
			while (skuList.Count > 0)
			{
				string[] skuArray = null;
				
				if (skuList.Count > 19)
				{
					skuArray = new string[19];
					for (int i = 0 ; i < 19 ; ++i)
					{
						skuArray[i] = skuList[i];
					}
					skuList.RemoveRange(0, 19);
				}
				else
				{
					skuArray = skuList.ToArray();
					skuList.Clear();
				}
				
				Processing_query = true;
				using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
				{
					string sku_log = string.Empty;
					foreach (string str in skuArray)
					{
						sku_log = string.Format("{0}{1},", sku_log, str);
					}
					Debug.Log(string.Format("[SKU] {0}", sku_log));
					Debug.Log(string.Format("before [iabPlatform.QueryPurchaseItems]. current memory:{0}", UnityEngine.Profiler.GetTotalAllocatedMemory()));

					// The cast passes the whole string array as one Java argument instead of
					// letting C# spread it over the params object[] list.
					cls.CallStatic("QueryPurchaseItems", (object)skuArray);
					
					Debug.Log(string.Format("after [iabPlatform.QueryPurchaseItems]. current memory:{0}", UnityEngine.Profiler.GetTotalAllocatedMemory()));
				}
				while (Processing_query)
				{
					yield return null;
				}
			}
		}
		
		onResponse(purchased_items);
		
		yield return null;
	}
	
	/// <summary>
	/// Clears the flag before parsing, so the waiting coroutine resumes even when the JSON is empty
	/// or malformed. Parsed items are appended, which lets the batches accumulate into one list.
	/// </summary>
	public void OnQueryPurchaseItems(string json)
	{
		Debug.Log("[OnQueryPurchaseItems] " + json);
		Processing_query = false;
		
		if (!string.IsNullOrEmpty(json))
		{
			try
			{
				PurchaseItemInfo info = JsonMapper.ToObject<PurchaseItemInfo>(json);
				purchased_items.items.AddRange(info.items);
				Debug.Log("[OnQueryPurchaseItems] Add purchsed items count : " + purchased_items.items.Count);
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}

	/// <summary>
	/// Resets puchase_json so that a cancel hands null to onSuccess. If the platform is not
	/// initialized, onSuccess gets null without a native call.
	/// </summary>
	public IEnumerator PurchaseItem(string SKU, string payload, System.Action<string> onSuccess)
	{
		if (bInitialized)
		{
			Processing_purchase = true;
			puchase_json = null;
			using (AndroidJavaClass iabPlatform = new AndroidJavaClass(CLASS_NAME))
			{
				iabPlatform.CallStatic("PurchaseItem", SKU, payload);
			}
			
			while (Processing_purchase)
			{
				yield return null;
			}
			onSuccess(puchase_json);
		}
		else
		{
			onSuccess(null);
		}

		yield return null;
	}
	
	public void OnPurchaseItemOk(string json)
	{
		Debug.Log("[OnPurchaseItemOk] " + json);
		puchase_json = json;
		
		Processing_purchase = false;
	}
	
	/// <summary>
	/// Leaves puchase_json null, which PurchaseItem reports as the result.
	/// </summary>
	public void OnPurchaseItemCancel(string msg)
	{
		Debug.Log("[OnPurchaseItemCancel] " + msg);
		Processing_purchase = false;
	}
	
	/// <summary>
	/// Mirrors PurchaseItem: onSuccess receives the JSON from OnConsumeItemOk, or null after a
	/// cancel or when the platform is uninitialized.
	/// </summary>
	public IEnumerator ConsumeItem(string SKU, System.Action<string> onSuccess)
	{
		if (bInitialized)
		{
			Processing_consume = true;
			consume_json = null;
			using (AndroidJavaClass iabPlatform = new AndroidJavaClass(CLASS_NAME))
			{
				iabPlatform.CallStatic("ConsumeItem", SKU);
			}
			
			while (Processing_consume)
			{
				yield return null;
			}
			onSuccess(consume_json);
		}
		else
		{
			onSuccess(null);
		}

		yield return null;
	}
	
	public void OnConsumeItemOk(string json)
	{
		Debug.Log("[OnConsumeItemOk] " + json);
		consume_json = json;
		
		Processing_consume = false;
	}
	
	public void OnConsumeItemCancel(string msg)
	{
		Debug.Log("[OnConsumeItemCancel] " + msg);
		Processing_consume = false;
	}
}
