using System;
using UnityEngine;

/// <summary>
/// Unity MonoBehaviour that bridges to the OneStore Java plugin. Both store callbacks land here by
/// method name, so CommandComplete and PurchaseComplete must keep those exact public signatures.
/// </summary>
public class OneStoreIapManager : MonoBehaviour
{
    // 원스토어 스마트인앱서비스에 등록한 애플리케이션 ID
    private const string appId = "YOUR_ONESTORE_APP_ID";

    private AndroidJavaObject unityPlayerClass;
    private AndroidJavaObject currentActivity;
    private AndroidJavaObject onestoreIapManager;

    //단말에서 Toast출력 여부 (인앱서비스 SDK에서 Toast출력 하지 않도록 파라메터 설정. => 컨텐츠 개발자는 자체 UI구성)
    /// <summary>
    /// <para>단말에서 Toast출력 여부 (인앱서비스 SDK에서 Toast출력 하지 않도록 파라메터 설정. => 컨텐츠 개발자는 자체 UI구성) </para>
    /// <para>true : Toast 노출 / false : Toast 비노출 </para>
    /// <para> false가 Default값임을 유의! </para>
    /// <para> 비게임 컨텐츠는 Toast 사용하지 않음을 정책으로 정하고 있으므로, true로 셋팅할 필요 없음 </para>
    /// </summary>
    private bool DEBUG_MODE = false;

    //테스트 로그 출력
    private string strLabelPayment = string.Empty;
    private string strLabelQuery = string.Empty;

    private void Start()
    {
        // Attaches this thread to the JVM before any AndroidJavaObject is created, so the JNI
        // calls below have a thread to run on.
        AndroidJNI.AttachCurrentThread();

        unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

        if (currentActivity != null)
        {
            // Built only when an activity exists. Otherwise the manager stays null and every
            // request method silently does nothing.
            onestoreIapManager = new AndroidJavaObject("com.skplanet.iap.unity.IapManager", currentActivity, appId);
        }

        if (onestoreIapManager != null)
        {
            // DEBUG_MODE goes to the plugin as its Toast switch, with false keeping the SDK from
            // showing Toasts. On failure both labels show "Init Fail" until the first callback
            // overwrites them.
            if (!onestoreIapManager.Call<bool>("InitPlugin", DEBUG_MODE))
            {
                strLabelPayment = "Init Fail";
                strLabelQuery = "Init Fail";
            }


        }
    }

    /// <summary>
    /// Unity calls OnDestroy, not Destroy, so this runs only if invoked by name.
    /// </summary>
    private void Destroy()
    {
        if (unityPlayerClass != null)
        {
            unityPlayerClass.Dispose();
        }

        if (currentActivity != null)
        {
            currentActivity.Dispose();
        }

        if (onestoreIapManager != null)
        {
            onestoreIapManager.Dispose();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
//**************************결제 플러그인 콜백 메서드 *************************************

    /// <summary>
    /// <para> 인앱결제 플러그인 요청에 대한 응답 데이터(JSON)를 전달하기 위한 인터페이스</para>
    /// <para> 결제요청을 제외한 나머지 플러그인 제어 플로우 </para>
    /// </summary>
    /// <param name="strParam"></param>
    public void CommandComplete(string strParam)
    {
        // Each callback clears the other label, so only the latest reply stays on screen.
        strLabelQuery = "Result of command request = " + strParam;
        strLabelPayment = string.Empty;
    }

    /// <summary>
    /// <para> 인앱결제 플러그인 요청에 대한 응답 데이터(JSON)를 전달하기 위한 인터페이스 </para>
    /// <para> 결제요청에 사용 됨 </para>
    /// </summary>
    /// <param name="strParam"></param>
    public void PurchaseComplete(string strParam)
    {
        strLabelPayment = "Result of payment request = " + strParam;
        strLabelQuery = string.Empty;
    }

    // PaymentRequest 메서드는 블럭킹 되지 않으며, 비동기적으로 수행되고 콜백으로 결과 데이터(JSON)를 전달한다.
    // 호출 결과는 PurchaseComplete(String strParam) 메서드에서 확인 할 수 있다.
    public void CallPaymentRequest()
    {
        if (onestoreIapManager != null)
        {
            // Non-blocking. The JSON result arrives later through PurchaseComplete, not as a
            // return value.
            onestoreIapManager.Call("PaymentRequest", appId, "0910042416", string.Empty, string.Empty);
        }
    }

    // CommandRequest 메서드는 블럭킹 되지 않으며, 비동기적으로 수행되고 콜백으로 결과 데이터(JSON)를 전달한다.
    // 호출 결과는 CommandComplete(String strParam) 메서드에서 확인 할 수 있다.
    public void CallCommandRequest()
    {
        if (onestoreIapManager != null)
        {
            // Uses the same product code as the payment request and answers through
            // CommandComplete.
            onestoreIapManager.Call("CommandRequest", appId, "0910042416", "request_purchase_history", 0);
        }
    }

    /// <summary>
    /// OnGUI runs several times per frame. A button returns true only on the event where it is
    /// clicked, so each click sends one request.
    /// </summary>
    private void OnGUI()
    {
        if (GUILayout.Button("<color=white><size=40>Called sendCommandRequest</size></color>", GUILayout.Width(1080), GUILayout.Height(200)))
        {
            CallCommandRequest();
        }

        if (GUILayout.Button("<color=white><size=40>Called sendPaymentRequest</size></color>", GUILayout.Width(1080), GUILayout.Height(200)))
        {
            CallPaymentRequest();
        }

        GUILayout.Label("<color=red><size=65>Payment Request : </size></color>");
        GUILayout.Label("<color=red><size=30>" + strLabelPayment + "</size></color>");

        GUILayout.Label("<color=red><size=65>Query Request : </size></color>");
        GUILayout.Label("<color=red><size=30>" + strLabelQuery + "</size></color>");

    }
}
