/*
 * Wraps an Android in-app billing adapter for Unity. One persistent component creates the Java
 * adapter object, sends it payment, consume, history and product-info requests, and receives its
 * replies through public methods that take a JSON string. Each request coroutine raises a private
 * Processing flag, calls the adapter, and yields once per frame until the matching reply method
 * clears that flag; PurchaseItem then passes the stored result to its callback. Instance() and a
 * successful Initialize() must come before any request, since every request checks bInitialized.
 * Product IDs come either from the game's product table or from the built-in SKUs map, depending
 * on a user-data setting.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class OnestorePlatform : MonoBehaviour
{
	// 1. 초기화
	protected const string CLASS_NAME = "com.onestore.iap.unity.RequestAdapter";

	/// <summary>
	/// Only a successful Initialize() sets this. While it is false, every request method does
	/// nothing, and PurchaseItem reports nulls.
	/// </summary>
	public bool bInitialized = false;


	/// <summary>
	/// Owned by this component: Initialize() creates it, and OnDestroy() releases it and clears it.
	/// </summary>
	private AndroidJavaObject manager;
	public string APP_ID = "YOUR_ONESTORE_APP_ID"; // 원스토어 심사팀으로부터 발급받은 appId
	/// <summary>
	/// Passed as the adapter's third constructor argument. Initialize() forces it to false before
	/// use, so DEV_MODE reads false after any Initialize().
	/// </summary>
	protected bool debugMode = false;



	/// <summary>
	/// True while PurchaseItem waits; PaymentResponse clears it, which ends the wait loop.
	/// </summary>
	private bool Processing_purchase = false;
	/// <summary>
	/// Both this field and purchase_receipt hold the same JSON text: the whole result object
	/// serialized again, not only its receipt field. Both are null when the reply had no receipt.
	/// </summary>
	private string purchase_result;
	private string purchase_receipt;
	/// <summary>
	/// Command flags: each request coroutine sets its own flag, and CommandResponse or CommandError
	/// clears all four together after using the set ones to label the log entry.
	/// </summary>
	private bool Processing_consume = false;
	private bool Processing_query = false;
	private bool Processing_purchaseHistory = false;
	private bool Processing_productInfos = false;
	/// <summary>
	/// CommandError sets this flag and lastError with the parsed error; each command request resets
	/// the flag to false before calling the adapter.
	/// </summary>
	private bool Processing_error = false;
	private Error lastError;	

    /// <summary>
    /// Fallback map from product type to store product ID, used only when the product table is not
    /// selected for billing. The two costume types map to the same ID. A type missing here is
    /// skipped by CallPaymentRequest but makes ConsumeItem throw KeyNotFoundException.
    /// </summary>
    public Dictionary<CProductData.PRODUCT_TYPE, string> SKUs = new Dictionary<CProductData.PRODUCT_TYPE, string>
    {
        { CProductData.PRODUCT_TYPE.PACKAGE_GROWTH, "0910042434" },
        { CProductData.PRODUCT_TYPE.PACKAGE_GROWTH2, "0910044106" },
        { CProductData.PRODUCT_TYPE.PACKAGE_GROWTH3, "0910049728" },
        { CProductData.PRODUCT_TYPE.PACKAGE_GROWTH4, "0910067728" },

        { CProductData.PRODUCT_TYPE.CASH_1, "0910042416" },
        { CProductData.PRODUCT_TYPE.CASH_2, "0910042436" },
        { CProductData.PRODUCT_TYPE.CASH_3, "0910042438" },
        { CProductData.PRODUCT_TYPE.CASH_4, "0910042439" },
        { CProductData.PRODUCT_TYPE.CASH_5, "0910042435" },
        { CProductData.PRODUCT_TYPE.CASH_6, "0910042437" },
                
        { CProductData.PRODUCT_TYPE.MONTHLY, "0910042440" },
        { CProductData.PRODUCT_TYPE.MONTHLYKEY, "0910044107" },

        { CProductData.PRODUCT_TYPE.PACKAGE_1, "0910042441" },
        { CProductData.PRODUCT_TYPE.PACKAGE_2, "0910042442" },
        { CProductData.PRODUCT_TYPE.PACKAGE_3, "0910042443" },
        { CProductData.PRODUCT_TYPE.PACKAGE_4, "0910072100" },
        { CProductData.PRODUCT_TYPE.PACKAGE_5, "0910044108" },
        { CProductData.PRODUCT_TYPE.PACKAGE_6, "0910053193" },

        { CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL1, "0910058690" },
        { CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL2, "0910058691" },
        { CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL3, "0910058692" },
        { CProductData.PRODUCT_TYPE.PACKAGE_SEQUENTIAL4, "0910058693" },

        { CProductData.PRODUCT_TYPE.PACKAGE_STARTER, "0910058694" },
        { CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT1, "0910058695" },
        { CProductData.PRODUCT_TYPE.PACKAGE_EQUIPMENT2, "0910058696" },

        { CProductData.PRODUCT_TYPE.EVENT_PACKAGE, "0910059899" },


        { CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE1, "0910065986" },
        { CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE2, "0910065987" },
        { CProductData.PRODUCT_TYPE.CH_EVENT_PACKAGE_THREE3, "0910065988" },

        { CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE, "0910065989" },
        { CProductData.PRODUCT_TYPE.CH_COSTUME_PACKAGE_6, "0910065989" },

        { CProductData.PRODUCT_TYPE.MONTHLY_2, "0910067735" },

        { CProductData.PRODUCT_TYPE.BLACKSKILLMON_PACKAGE, "0910067729" },

        { CProductData.PRODUCT_TYPE.RAINBOW_PACKAGE, "0910067730" },

        { CProductData.PRODUCT_TYPE.PROMOTION_PACKAGE, "0910067731" },

        { CProductData.PRODUCT_TYPE.GOLD_PACKAGE, "0910067732" },

        { CProductData.PRODUCT_TYPE.SEASON3_PACKAGE, "0910067734" },

        { CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_1, "0910069978" },
        { CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_2, "0910069979" },
        { CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_3, "0910069980" },
        { CProductData.PRODUCT_TYPE.CH_PACKAGE_CHARACTER_4, "0910069981" },

                
        { CProductData.PRODUCT_TYPE.CH_ATTENDANCE_PACKAGE_1, "0910071046" },

        { CProductData.PRODUCT_TYPE.CH_GRINDER_PACKAGE, "0910074695" },
    };
     

    protected static OnestorePlatform instance = null;
	/// <summary>
	/// Creates a GameObject whose name matches the one Initialize() passes to the adapter, keeps it
	/// across scene loads and adds this component. Later calls return that same component.
	/// </summary>
	public static OnestorePlatform Instance()
	{
		if( null == instance )
		{
			GameObject obj = new GameObject("OneStoreIapManager");
			GameObject.DontDestroyOnLoad(obj);
			instance = obj.AddComponent<OnestorePlatform>();
		}
		return instance;       
	}

	public bool DEV_MODE { get { return debugMode; } }
	/// <summary>
	/// Attaches the calling thread to the JVM, fetches the current Unity activity and builds the
	/// adapter from the GameObject name, the activity and the debug flag. Any exception is logged
	/// and leaves bInitialized unchanged, so the return value tells whether the adapter was
	/// created.
	/// </summary>
	public bool Initialize()
	{
		try
		{
			AndroidJNI.AttachCurrentThread();

			using( AndroidJavaClass jc = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
			{
				AndroidJavaObject callerActivity = jc.GetStatic<AndroidJavaObject>( "currentActivity" );
                debugMode = false;

                // The first argument repeats the GameObject name from Instance(); the public
                // string-taking methods below are the receivers for the adapter's replies.
                manager = new AndroidJavaObject( CLASS_NAME, new object[3] { "OneStoreIapManager", callerActivity, debugMode } );
				bInitialized = true;

			}
		}
		catch( Exception e )
		{
			Debug.LogException(e);
		}
		return bInitialized;
	}	
	/// <summary>
	/// Releases the JNI reference to the adapter when the component is destroyed.
	/// </summary>
	void OnDestroy()
	{
		if( manager != null )
		{
			manager.Dispose();
			manager = null;
		}			
	}

    /// <summary>
    /// Resolves the store product ID and sends a payment request. It sends nothing when not
    /// initialized, when no ID is found or when the ID is empty. Example: payload "42" and product
    /// ID P go out as "TID_CH_42" and "BPINFO_P", with an empty string in between.
    /// </summary>
    public void CallPaymentRequest(CProductData.PRODUCT_TYPE type, string payload)
    {
        if (bInitialized)
        {
            if (UserDataManager.Instance().useShopProductDataForInAppBilling)
            {
                CProductData[] shopProductDatas = GameDataTable.Instance().FindProductByProductType(type);
                if (shopProductDatas.Length > 0)
                {
                    // Only the first table row for the type is used.
                    string productID = shopProductDatas[0].storeKey_OneStore;

                    if (!string.IsNullOrEmpty(productID))
                    {
                        Debug.Log("[OnestorePlatform] PaymentRequest : " + productID + ", payload : " + payload);
                        manager.Call("requestPayment", APP_ID, productID, string.Empty, "TID_CH_" + payload, "BPINFO_" + productID);
                    }
                }

                // Once the product table is selected, the SKUs map is never consulted, even if the
                // table has no row or an empty key.
                return;
            }

            if (SKUs.ContainsKey(type) == true)
            {
                string productID = SKUs[type];
                Debug.Log("[OnestorePlatform] PaymentRequest : " + productID + ", payload : " + payload);

                manager.Call("requestPayment", APP_ID, productID, string.Empty, "TID_CH_" + payload, "BPINFO_" + productID);
            }
        }
    }

	// 결제요청 응답
	public void PaymentResponse(string response)
	{
		// Parses the payment reply into Response and stores the result, or nulls when there is no
		// receipt. It then clears Processing_purchase so PurchaseItem can finish.
		Debug.Log("[UNITY] PaymentResponse >>> " + response );

        UserDataManager.Instance().WriteLog(response, "PaymentResponse");

        Response responseData = JsonMapper.ToObject<Response>(response);
		if (responseData.result.receipt != null)
		{
            purchase_result = JsonMapper.ToJson(responseData.result);
            purchase_receipt = JsonMapper.ToJson(responseData.result);
        }
		else
		{
			purchase_result = null;
			purchase_receipt = null;
		}

		Processing_purchase = false;
	}

    // 결제요청 - 에러
    public void PaymentError( string message )
	{
		// Logs the payment error to the console and the user log; the stored result and
		// Processing_purchase are left as they are.
		Debug.Log("[UNITY] PaymentError >>> " + message );
		UserDataManager.Instance().WriteLog(message, "PaymentError");
	}

    // 결제 요청
    public IEnumerator PurchaseItem(CProductData.PRODUCT_TYPE type, string payload, System.Action<string, string> onResult)
    {
        // Cleared first so a skipped or uninitialized request reports (null, null) rather than an
        // earlier purchase.
        purchase_result = null;
        purchase_receipt = null;

        if (bInitialized)
        {
            // Raised before the request, so a reply that arrives during the call clears it and the
            // loop below exits at once.
            Processing_purchase = true;

            CallPaymentRequest(type, payload);
            while (Processing_purchase)
            {
                yield return null;
            }
        }

        onResult(purchase_result, purchase_receipt);
    }

    // 명령에 대한 응답
    public void CommandResponse(string response)
    {
        // Shared receiver for non-payment command replies. The log label joins every flag still
        // set, e.g. "CommandResponse:Consume" after a consume, or just "CommandResponse:" when
        // none is set. Clearing all four flags ends whichever request coroutine is waiting.
        Debug.Log("[UNITY] CommandResponse >>> " + response);

        // 명령 결과값 로깅 
        string type = "CommandResponse:";
        if (Processing_consume == true)
            type += "Consume";
        if (Processing_query == true)
            type += "Query";
        if (Processing_purchaseHistory == true)
            type += "History";
        if (Processing_productInfos == true)
            type += "Products";
        UserDataManager.Instance().WriteLog(response, type);
        Processing_consume = false;
        Processing_query = false;
        Processing_purchaseHistory = false;
        Processing_productInfos = false;
    }

    // 명령에 대한 오류
    public void CommandError(string message)
    {
        Debug.Log("[UNITY] CommandError >>> " + message);
        // 명령 결과값 로깅 
        string type = "CommandError:";
        if (Processing_consume == true)
            type += "Consume";
        if (Processing_query == true)
            type += "Query";
        if (Processing_purchaseHistory == true)
            type += "History";
        if (Processing_productInfos == true)
            type += "Products";
        UserDataManager.Instance().WriteLog(message, type);

        // The parsed error is stored before the flags are cleared, so a waiting coroutine resumes
        // with lastError already set.
        Error errData = JsonMapper.ToObject<Error>(message);
        Processing_error = true;
        lastError = errData;

        Processing_consume = false;
        Processing_query = false;
        Processing_purchaseHistory = false;
        Processing_productInfos = false;
    }
    
	// 재화 소비 요청
    public IEnumerator ConsumeItem(CProductData.PRODUCT_TYPE type, System.Action<bool> onResult)
    {
        // Sends a "subtract_points" property-change request for the product's ID and waits for the
        // command reply or error. The table path takes the first row directly, so a type with no
        // row throws IndexOutOfRangeException. onResult receives false on every path.
        if (bInitialized)
        {
            if (UserDataManager.Instance().useShopProductDataForInAppBilling)
            {
                // 재화 소비
                string[] purchaseIds = new string[] { GameDataTable.Instance().FindProductByProductType(type)[0].storeKey_OneStore };
                Processing_consume = true;
                Processing_error = false;
                manager.Call("requestChangeProductProperties", false, "subtract_points", APP_ID, purchaseIds);
            }
            else
            {
                string[] purchaseIdsV2 = new string[] { SKUs[type] };
                Processing_consume = true;
                Processing_error = false;
                manager.Call("requestChangeProductProperties", false, "subtract_points", APP_ID, purchaseIdsV2);
            }

            while (Processing_consume)
            {
                yield return null;
            }
        }

        onResult(false);

    }

	// 지불 내역 요청
	public IEnumerator PurchaseHistory()
	{
		// Requests the purchase history with a null last argument and waits until a command reply
		// or error clears the flag. Nothing is returned, so the outcome is seen only through the
		// user log or lastError.
		if (bInitialized) 
		{
            Debug.Log("PurchaseHistory");

			Processing_purchaseHistory = true;
			Processing_error = false;

			manager.Call("requestPurchaseHistory", false, APP_ID, null);
			while (Processing_purchaseHistory) 
			{
				yield return null;
			}
		}
	}

	// 상품 목록 요청
	public IEnumerator GetProductInfos()
	{
		// Requests the product list and waits the same way; its reply is only logged by
		// CommandResponse.
		if (bInitialized) 
		{
            Debug.Log("GetProductInfos");

			Processing_productInfos = true;
			Processing_error = false;
			manager.Call("requestProductInfo", false, APP_ID);
			while (Processing_productInfos) 
			{
				yield return null;
			}
		}
	}


	/// <summary>
	/// LitJson fills these public fields by matching JSON member names.
	/// </summary>
	public class Status
	{
		public string code;
		public string message;


		public Status ()
		{
		}

		/// <summary>
		/// Declared without override, so it hides object.ToString; only calls made through a
		/// Status-typed reference reach it.
		/// </summary>
		public string ToString ()
		{
			System.Text.StringBuilder strBuild = new System.Text.StringBuilder ("[Status]\n");
			strBuild.Append ("code: " + code + "\n");
			strBuild.Append ("message: " + message + "\n");
			return strBuild.ToString ();
		}
	}

	/// <summary>
	/// One product entry; validity and price are parsed as doubles.
	/// </summary>
	public class Product
	{
		public string appid;
		public string id;
		public string name;
		public string type;
		public string kind;
		public double validity;
		public double price;
		public string startDate;
		public string endDate;
		public bool purchasability;
		public Status status;

		public Product ()
		{
		}

		/// <summary>
		/// Appends the nested status block only when one is present.
		/// </summary>
		public string ToString ()
		{
			System.Text.StringBuilder strBuild = new System.Text.StringBuilder ("[Product]\n");
			strBuild.Append ("appid: " + appid + "\n");
			strBuild.Append ("id: " + id + "\n");
			strBuild.Append ("name: " + name + "\n");
			strBuild.Append ("type: " + type + "\n");
			strBuild.Append ("kind: " + kind + "\n");
			strBuild.Append ("validity: " + validity + "\n");
			strBuild.Append ("price: " + price + "\n");
			strBuild.Append ("startDate: " + startDate + "\n");
			strBuild.Append ("endDate: " + endDate + "\n");
			strBuild.Append ("purchasability: " + purchasability + "\n");
			if (status != null)
				strBuild.Append (status.ToString ());
			return strBuild.ToString ();
		}


	}

	/// <summary>
	/// Reply payload; PaymentResponse uses a non-null receipt to decide whether a purchase result
	/// is stored.
	/// </summary>
	public class Result
	{
		public string message;
		public string code;
		public string txid;
		public string receipt;
		public int count;
        public List<Product> product;

		public Result ()
		{
		}

		/// <summary>
		/// Appends each product's dump in list order; a null list adds nothing.
		/// </summary>
		public string ToString ()
		{
			System.Text.StringBuilder strBuild = new System.Text.StringBuilder ("[Result]\n");
			strBuild.Append ("message: " + message + "\n");
			strBuild.Append ("code: " + code + "\n");
			strBuild.Append ("txid: " + txid + "\n");
			strBuild.Append ("receipt: " + receipt + "\n");
			strBuild.Append ("count: " + count + "\n");
			if (product != null) {
				foreach (Product p in product) {
					strBuild.Append (p.ToString ());
				}
			}
			return strBuild.ToString ();
		}
	}

    /// <summary>
    /// Top-level reply envelope that PaymentResponse parses.
    /// </summary>
    public class Response
    {
        public string api_version;
        public string identifier;
        public string method;
        public Result result;

        public Response()
        {
        }

        /// <summary>
        /// Adds the result block after a blank line, and only when result is set.
        /// </summary>
        public string ToString()
        {
            System.Text.StringBuilder strBuild = new System.Text.StringBuilder("[Response]\n");
            strBuild.Append("api_version: " + api_version + "\n");
            strBuild.Append("identifier: " + identifier + "\n");
            strBuild.Append("method: " + method + "\n");
            if (result != null)
            {
                strBuild.Append("\n" + result.ToString());
            }
            return strBuild.ToString();
        }
    }

    /// <summary>
    /// Shape that CommandError parses the adapter's error message into.
    /// </summary>
    public class Error
	{
		public string requestId;
		public string errorCode;
		public string errorMessage;
		public Error ()
		{
		}

		public string ToString ()
		{			
			System.Text.StringBuilder strBuild = new System.Text.StringBuilder ("[Error]\n");
			strBuild.Append ("requestId: " + requestId + "\n");
			strBuild.Append ("errorCode: " + errorCode + "\n");
			strBuild.Append ("errorMessage: " + errorMessage + "\n");	
			return strBuild.ToString ();
		}
	}
}
