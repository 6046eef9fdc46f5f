/*
 * Moves a slot's text objects, main stat object and slot object horizontally between two preset x
 * positions, choosing between them with IsObjectsReposition. The y and z coordinates are kept.
 */
using UnityEngine;

public class SlotTextRepositionScript : MonoBehaviour {

    public SlotType type;
    public GameObject[] TextObjects;
    public GameObject MainStatObject;
    public GameObject SlotObject;
    public bool IsObjectsReposition;
    public float OrigrinPosX;
    public float RepositionPosX;
    public float OrigrinSlotPosX;
    public float RepositionSlotPosX;

    public enum SlotType
    {
        none,
        HeroEquipSelect_Itemslot,
    }

    public void Repostion()
    {
        // With no TextObjects array, the main stat and slot objects are not moved either.
        if (TextObjects == null)
            return;

        for (int i = 0; i < TextObjects.Length; ++i)
        {
            Vector3 LocalPos = TextObjects[i].transform.localPosition;

            if (IsObjectsReposition == true)
                LocalPos.x = RepositionPosX;
            else
                LocalPos.x = OrigrinPosX;

            TextObjects[i].transform.localPosition = LocalPos;
        }

        if (MainStatObject)
        {          
            Vector3 LocalPos = MainStatObject.transform.localPosition;

            // The main stat sits 2 units inside the text column in both layouts. A RepositionPosX
            // of 40 gives 38, and an OrigrinPosX of 10 gives 12.
            if (IsObjectsReposition == true)
                LocalPos.x = RepositionPosX - 2;
            else
                LocalPos.x = OrigrinPosX + 2;

            MainStatObject.transform.localPosition = LocalPos;
        }

        if (SlotObject)
        {
            // The slot object uses its own pair of x positions, separate from the text column.
            Vector3 LocalPos = SlotObject.transform.localPosition;

            if (IsObjectsReposition == true)
                LocalPos.x = RepositionSlotPosX;
            else
                LocalPos.x = OrigrinSlotPosX;

            SlotObject.transform.localPosition = LocalPos;
        }
    }
}
