/*
 * Empty MonoBehaviour with no fields or methods, adding no behavior.
 */
using UnityEngine;

public class GoBattleScript : MonoBehaviour
{
}
