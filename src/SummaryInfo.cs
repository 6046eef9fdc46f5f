using UnityEngine;

/// <summary>
/// On-screen frame counter that refreshes about once a second.
/// </summary>
public class SummaryInfo : MonoBehaviour 
{
	float timeA;
	
	public int fps;
	public int lastFPS;
	
	//선언해줄 GUIStyle
	public GUIStyle textStyle;
	
	// Use this for initialization
	void Start () 
	{
		timeA = Time.timeSinceLevelLoad;
		
		//인스텐스 시켜주자.
        textStyle = new GUIStyle();

		textStyle.fontSize = 50;
		textStyle.fontStyle = FontStyle.Bold;
	}
	
	// Update is called once per frame
	void Update ()
	{	
		
		if(Time.timeSinceLevelLoad - timeA <= 1)
		{
			fps ++;
		}
		else
		{
			// The frame that ends the window is counted too: 59 counted frames plus this one show
			// 60.
			lastFPS = fps + 1;
			timeA = Time.timeSinceLevelLoad;
			fps = 0;
		}
	}
	
	void OnGUI()
	{
		GUI.Label(new Rect(0, 0, 30,30),""+ lastFPS, textStyle);
	}
}
