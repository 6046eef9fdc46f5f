/*
 * Declares an empty MonoBehaviour component with no fields or behavior.
 */
using GameMessage;
using UnityEngine;

public class EvolveScript : MonoBehaviour
{
}
