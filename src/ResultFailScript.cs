using UnityEngine;

public class ResultFailScript : ResultScript {

    public GameObject GamePanel;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
