/*
 * On a touch, casts a ray from the world map's main camera through the mouse position, up to 100
 * units. When the hit object has a ModelTouchAnimSlot, its Initialize is called; nothing happens
 * when the UI root lacks WorldMapScript or the camera is null.
 */
using UnityEngine;

public class ModelTouchAnimScript : MonoBehaviour 
{
	protected RaycastHit m_Hit;
	protected GameObject previewModelInst = null;

    public void OnTouchAnim()
    {
		WorldMapScript RootScript = UtilFunctions.GetUIRoot().GetComponent<WorldMapScript>();
		if(RootScript)
		{
			GameObject ObjParent = RootScript.GetMainCamera();
			if(ObjParent == null)
				return;

			Ray ray = ObjParent.camera.ScreenPointToRay (Input.mousePosition);
			if (Physics.Raycast (ray, out m_Hit, 100))
			{
				if(m_Hit.transform.gameObject == null)
					return;

				previewModelInst = m_Hit.transform.gameObject;
				ModelTouchAnimSlot slot = previewModelInst.GetComponent<ModelTouchAnimSlot>();
				if(slot)
				{
					slot.Initialize();
				}
			}
		}
	}
}
