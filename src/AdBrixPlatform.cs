using UnityEngine;

public class AdBrixPlatform : MonoBehaviour
{

	private const int IgaworksCoreLogInfo = 0;
	private const int IgaworksCoreLogDebug = 1;
	private const int IgaworksCoreLogTrace = 2;

	protected const string CLASS_NAME = "com.zalnevan.unityplugin.AdbrixPlatform";

	protected static AdBrixPlatform instance = null;

	public static AdBrixPlatform Instance()
	{
		if(instance == null) { 
			GameObject go = new GameObject("AdBrixPlatform"); 
			DontDestroyOnLoad(go);
			instance = go.AddComponent<AdBrixPlatform>();      
		}        

		return instance;
	}
	
	private void SetCallbackHandler(string handlerName){
#if UNITY_WP8
		IgaworksCore.Instance().setCallbackHandler(handlerName);
#endif
	}

	private void IgaworksCoreWithAppKey(string mediaKey, string hashKey){
#if UNITY_WP8
		IgaworksCore.Instance().IgaworksCoreWithAppKey(mediaKey, hashKey);
#endif
	}

	private void SetUseIgaworksRewardServer(bool isUseIgaworksRewardServer){
#if UNITY_WP8
		IgaworksCore.Instance().setUseIgaworksRewardServer(isUseIgaworksRewardServer);
#endif
	}

	public void SetLogLevel(int logLevel){
#if UNITY_WP8
		IgaworksCore.Instance().setLogLevel(logLevel);
#endif
	}

	public void SetAge(int age){
#if UNITY_WP8
		Debug.Log("SetAge");
		IgaworksCore.Instance().setAge(age);
#endif
		
#if UNITY_ANDROID
		using (var cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("setAge", age);
		}
#endif
	}
	
	public void SetGender(int gender){
#if UNITY_WP8
		IgaworksCore.Instance().setGender(gender);
#endif
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("setGender", gender);
		}
#endif
	}
	
	public void SetUserId(string userId){
#if UNITY_WP8
		IgaworksCore.Instance().setUserId(userId);
#endif
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("setUserId", userId);
		}
#endif
	}

	private void SetIgaworksCoreDelegate(){
	}

	/**
	 *	최초경험을 측정한다
	 *	<p> 
	 *	@param name 구분자	
	 */
	public void FirstTimeExperience(string name)
	{
#if UNITY_WP8
		AdBrix.Instance().firstTimeExperience(name);
#endif
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("firstTimeExperience", name);
		}
#endif
	}

	/**
	 *	최초경험을 측정한다
	 *	<p> 
	 *	@param name 구분자
	 *	@param param 파라메터	
	 */
	public void FirstTimeExperienceWithParam(string name, string param)
	{
#if UNITY_WP8
		AdBrix.Instance().firstTimeExperience(name, param);
#endif
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("firstTimeExperience", name, param);
		}
#endif
	}

	/**
	 *	Retention을 측정한다
	 *	<p> 
	 *	@param name 구분자	
	 */
	public void Retention(string name)
	{
#if UNITY_WP8
		AdBrix.Instance().retention(name);
#endif
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("retention", name);
		}
#endif
	}

	/**
	 *	Retention을 측정한다
	 *	<p> 
	 *	@param name 구분자	
	 *	@param param 파라메터
	 */
	public void RetentionWithParam(string name, string param)
	{
#if UNITY_WP8
		AdBrix.Instance().retention(name, param);
#endif
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("retention", name, param);
		}
#endif
	}
	
	/**
	 *	Buy(유료결제 측정)을 측정한다
	 *	<p> 
	 *	@param activityName 구분자	
	 */
	public void Buy(string activityName)
	{
#if UNITY_WP8
		AdBrix.Instance().Buy(activityName);
#endif
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("buy", activityName);
		}
#endif
	}

	/**
	 *	Buy(유료결제 측정)을 측정한다
	 *	<p> 
	 *	@param name 구분자
	 *	@param param 파라메터	
	 */
	public void BuyWithParam(string name, string param)
	{
#if UNITY_WP8
		AdBrix.Instance().Buy(name, param);
#endif
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("buy", name, param);
		}
#endif
	}

	/**
	 *	유료결제에 대한 정보를 어뷕스로 전달한다.
	 *	<p> 
	 *	@param orderId 주문번호	
	 *	@param productId 상품번호	
	 *	@param productName 상품 이름	
	 *	@param price 개당 가격	
	 *	@param quantity 개수
	 *	@param currencyString 통화
	 *  @param category 카테고리
	 */
	public void AdBrixPurchase(string orderId, string productId, string productName, double price, int quantity, string currencyString, string category)
	{
#if UNITY_WP8
		Debug.Log("AdBrixPurchase!!!!!!!");
        IgaworksCore.Instance().AdBrixPurchase(orderId, productId, productName, price, quantity, currencyString, category);
		
		Debug.Log("[AdBrix] AdBrixPurchase!!!!!!! : " + orderId + ", productId : " + productId + ", productName : " + productName + ", price : " + price +", quantity : " + quantity + ", currencyString : " + currencyString);
#endif

#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("purchase", orderId, productId, productName, price, quantity, currencyString, category);
		}
#endif

	}

	/**
	 *	유료결제에 대한 정보를 어뷕스로 전달한다.
	 *	<p> 
	 *	@param jsonString 결제 정보 JSON
	 */
	public void AdBrixPurchaseWithJson(string jsonString)
	{
#if UNITY_WP8
		Debug.Log("AdBrixPurchaseWithJson!!!!!!!");
        IgaworksCore.Instance().AdBrixPurchaseWithJson(jsonString);
#endif
	
#if UNITY_ANDROID
		using (AndroidJavaClass cls = new AndroidJavaClass(CLASS_NAME))
		{
			cls.CallStatic("purchase", jsonString);
		}
#endif
	}
	
	private string AdBrixCurrencyName(int currency)
	{
		string val = null;
		
#if UNITY_WP8
		EIgaworksCoreCurrency currencyEnum = EIgaworksCoreCurrency.KRW;
		switch(currency){
		case 0:
			currencyEnum = EIgaworksCoreCurrency.KRW;
			break;
		case 1:
			currencyEnum = EIgaworksCoreCurrency.USD;
			break;
		case 2:
			currencyEnum = EIgaworksCoreCurrency.JPY;
			break;
		default:
			break;
		}
		
		val = currencyEnum.ToString();
#endif
		
		return val;
	}

}
