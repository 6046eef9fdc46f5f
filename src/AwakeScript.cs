/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using GameMessage;
using UnityEngine;
using LitJson;

public class AwakeScript : MonoBehaviour{}
