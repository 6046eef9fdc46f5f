/*
 * Drag-only camera scroll that shares each frame's Dragged flag through the static IsDragged.
 */
using UnityEngine;

public class DragScrollWorldMap : DragScroll{

	public static bool IsDragged = false;

	protected override void UpdatePinchMove ()
	{
		return;
	}

	protected override void Update(){
		
		base.Update();
		IsDragged = Dragged;
	}
}
