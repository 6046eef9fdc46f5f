/*
 * Declares a MonoBehaviour component with no fields or methods.
 */
using UnityEngine;
using CSProtocol;
using CSCommonlib;
using CSDataLibrary;

public class GueriilaDungeonScript : MonoBehaviour {

}
