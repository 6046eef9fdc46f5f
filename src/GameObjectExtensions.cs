using UnityEngine;

/// <summary>
/// Extension forms of the UtilFunctions helpers that some screens call on the GameObject itself.
/// </summary>
public static class GameObjectExtensions
{
	public static GameObject MakeClone( this GameObject original, bool isPrefab = false )
	{
		return UtilFunctions.MakeClone( original, isPrefab );
	}

	public static bool GetChildComponentByName<T>( this GameObject parent, string name, out T outComp, bool includeInactive = false ) where T : Component
	{
		return UtilFunctions.GetChildComponentByName<T>( parent, name, out outComp, includeInactive );
	}
}
