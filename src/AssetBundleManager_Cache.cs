/*
 * Empty Unity component class with no fields, methods or behaviour.
 */
using UnityEngine;

public class AssetBundleManager_Cache : MonoBehaviour
{
}
