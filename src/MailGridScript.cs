/*
 * Rebuilds a mail list. It destroys every MailSlot child except the template, then clones the
 * template once per item and sets each clone's title.
 */
using UnityEngine;

public class MailGridScript : MonoBehaviour
{
    public MailSlot slotBase;

	private void UpdateGrid( MailInformation[] items )
    {
        //	clean the children
        foreach ( MailSlot slot in GetComponentsInChildren<MailSlot>() )
        {
            // The template is kept because every row is cloned from it.
            if ( slot == slotBase )
            	continue;

            Destroy( slot.gameObject );
        }

        //	reload the list
        int index = 0;
        foreach ( MailInformation item in items )
        {
			GameObject clone = UtilFunctions.MakeClone( slotBase.gameObject, false );
			clone.SetActive(true);
            // The D2 format pads the index, so row 3 becomes "Mail03" and row 100 becomes
            // "Mail100".
            clone.name = string.Format( "Mail{0:D2}", index++ );

            MailSlot slot = clone.GetComponent<MailSlot>();
            if ( slot != null )
            {
                slot.title.text = item.title;
            }
        }
    }
}
