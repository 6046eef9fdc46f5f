/*
 * While the left mouse button is held, finds every object tagged "Item" whose screen position is
 * close to the mouse or to any touch point, and calls Picked on its CoinController. Distance is
 * measured as a fraction of the main camera's pixel height, so the pick radius scales with screen
 * size.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBattleCoinPicking : MonoBehaviour
{
	List<GameObject> PickingToTag( string tag, float distance )
	{
		List<Vector3> tapPositions = new List<Vector3>();
		
		// mouse point
		tapPositions.Add(Input.mousePosition);
		// touch point
		for ( int i=0; i<Input.touchCount; ++i )
		{
			tapPositions.Add( new Vector3( Input.touches[i].position.x, Input.touches[i].position.y, 0.0f ) );
		}
		
		GameObject[] itemArray = GameObject.FindGameObjectsWithTag ( tag );
		
		List<GameObject> pickUpItems = new List<GameObject>();
		foreach ( GameObject item in itemArray )
		{
			Vector3 itemPosition = Camera.main.WorldToScreenPoint( item.transform.position );
			foreach ( Vector3 tapPosition in tapPositions )
			{
				float diff = ( (Vector2)tapPosition - (Vector2)itemPosition ).magnitude;
				// Example: on a 720-pixel-tall view, the 0.075 threshold means within 54 pixels.
				float d = diff / Camera.main.pixelHeight;
				if ( d < distance )
				{
					pickUpItems.Add( item );
					// Stops at the first close tap, so each item is added at most once.
					break;
				}
			}
		}
		
		return pickUpItems;
	}
	
	void Start () 
	{
	}
	
	void FixedUpdate ()
	{
		if ( Input.GetMouseButton(0) )
		{
			List<GameObject> pickUpItems = PickingToTag( "Item", 0.075f );
			foreach ( GameObject item in pickUpItems )
			{
				CoinController ci = item.GetComponent<CoinController> ();
				if (ci)
					ci.Picked();
			}
		}
	}
}
