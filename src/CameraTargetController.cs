using UnityEngine;

/// <summary>
/// Marker component; CameraController finds its orbit target as the child carrying this.
/// </summary>
public class CameraTargetController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

	void OnDrawGizmos()
	{
	}

	// Update is called once per frame
	void Update () {
	
	}
}
