/*
 * Activates resultPanel Time seconds after Start by way of a delayed Invoke.
 */
using UnityEngine;

public class WinCameraTimer : MonoBehaviour 
{
    public GameObject resultPanel;
    public float Time = 5f;
	// Use this for initialization
	void Start () 
    {
        Invoke("OnResultShow", Time);
	}

    void OnResultShow()
    {
        resultPanel.SetActive(true);
    }
}
