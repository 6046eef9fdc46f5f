/*
 * Rebuilds a grid of CharacterSlot children from an array of character data and reports the
 * world-space bounds of the grid's widgets. Either UpdateGrid overload destroys every slot except
 * the SlotBase template, reuses the template for the first entry and clones it for the rest, then
 * asks the UIGrid to reposition. The bounds are cached, and the cache is cleared by each rebuild.
 * Awake must run before UpdateGrid or GetBounds, because both use the UIGrid it looks up.
 */
using UnityEngine;

public class CharacterGridScript : MonoBehaviour
{
	public CharacterSlot SlotBase;

	private bool bInitializedBounds;
	private Bounds bounds;
	private Vector3 savedPosition;
	private UIGrid grid;

	private void Awake()
	{
		grid = GetComponent<UIGrid>();
	}

	public void UpdateGrid(CharacterInformation[] infos) {

		// Destroy is deferred to the end of the frame, so the array stays valid while the loop
		// runs; the template is kept because it is reused below.
		CharacterSlot[] slots = GetComponentsInChildren<CharacterSlot>();
		foreach (CharacterSlot slot in slots)
		{
			if (slot != SlotBase)
				Destroy(slot.gameObject);
		}

		SlotBase.Reset();
		// With an empty array the template is hidden, so no slot shows.
		SlotBase.gameObject.SetActive(0 < infos.Length);

		CharacterSlot slot_iterator = SlotBase;
		for(int index=0; index<infos.Length; ++index)
		{
			// Index 0 fills the template itself; only later entries are clones.
			if(0 < index)
				slot_iterator = UtilFunctions.MakeClone(SlotBase.gameObject, false).GetComponent<CharacterSlot>();

			// The name carries a two-digit index: index 7 gives "Hero07" and index 12 gives
			// "Hero12".
			slot_iterator.name = string.Format("Hero{0:D2}", index);
			slot_iterator.Initialize( infos[index], false);
		}

		grid.repositionNow = true;
		// Slots were added or removed, so the next GetBounds call must measure again.
		bInitializedBounds = false;
	}

	public void UpdateGrid(CharacterStatInfo[] infos) {
		CharacterSlot[] slots = GetComponentsInChildren<CharacterSlot>();
		foreach (CharacterSlot slot in slots)
		{
			if (slot != SlotBase)
				Destroy(slot.gameObject);
		}

		SlotBase.Reset();
		SlotBase.gameObject.SetActive(0 < infos.Length);

		CharacterSlot slot_iterator = SlotBase;
		for(int index=0; index<infos.Length; ++index)
		{
			if(0 < index)
				slot_iterator = UtilFunctions.MakeClone(SlotBase.gameObject, false).GetComponent<CharacterSlot>();

			slot_iterator.name = string.Format("Hero{0:D2}", index);
			slot_iterator.Initialize( infos[index] , false);
		}

		grid.repositionNow = true;
		bInitializedBounds = false;
	}

	public Bounds GetBounds(bool forceCalculate = false)
	{
		// When a cached value exists, it is shifted by any movement of the transform and is not
		// measured again; rotation or scale changes are not picked up.
		if (bInitializedBounds && !forceCalculate) {
			if(savedPosition != transform.position)
			{
				// For example, a move from (0,0,0) to (0,2,0) adds 2 to the centre's y; the size
				// stays the same.
				bounds.center += transform.position - savedPosition;
				savedPosition = transform.position;
			}
			return bounds;
		}
		
		Transform tr = transform;
		
		// This zero-size box at the transform is the result if there is no UIGrid or no widget.
		bounds = new Bounds(tr.position, Vector3.zero);
		
		if (grid) {
			UIWidget[] panels = tr.GetComponentsInChildren<UIWidget>();
			
			for (int panelIndex = 0; panelIndex < panels.Length; ++panelIndex) {
				Vector3[] corners = panels[panelIndex].worldCorners;
				
				for (int cornerIndex = 0; cornerIndex < 4; ++cornerIndex) {
					// The first corner of the first widget seeds the box, so the transform
					// position is only included if a widget covers it.
					if (panelIndex == 0 && cornerIndex == 0)
						bounds = new Bounds(corners[cornerIndex], Vector3.zero);
					else
						bounds.Encapsulate(corners[cornerIndex]);
				}
			}
		}

		bInitializedBounds = true;
		savedPosition = transform.position;
		return bounds;
	}

	public void UpdateVisibility() {
	}

}
