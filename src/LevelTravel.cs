/*
 * Declares an empty MonoBehaviour; attaching it adds no behavior.
 */
using UnityEngine;

public class LevelTravel : MonoBehaviour {
	
}
