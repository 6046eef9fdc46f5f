using UnityEngine;
//특정 본 밑에 있는 오브젝트의 속성을 유지한채로 부착가능하게 되는 툴
public class ObjectDuplicate : MonoBehaviour {
	
	public GameObject 	target = null;
	public bool isStartActive = true;
	public bool isSetAsLocalTransform = true;

	GameObject 	newobject;
	
	// Use this for initialization
	void Start ()
	{

		if( target != null )
		{
			newobject = (GameObject)Instantiate( target );
			
			// The copy keeps the target's local transform values, now taken relative to this
			// object.
			newobject.transform.parent = transform;
		
			newobject.transform.localPosition = target.transform.localPosition;
			newobject.transform.localScale = target.transform.localScale;
			newobject.transform.localRotation = target.transform.localRotation;

			// The copy is created at Start only, once.
			newobject.SetActive( isStartActive );
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
