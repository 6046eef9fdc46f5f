/*
 * Base for UI slots that show one record's portrait, name, star, level and selection markers. A
 * UID of 0 counts as empty, and subclasses fill the slot in Initialize.
 */
using UnityEngine;

//------------------------------------------------- SlotBase
public abstract class SlotBase : MonoBehaviour
{
	public long             UID { get; protected set;}
	
	public virtual bool		isEmpty { get { return UID == 0; } }
	
	public UITexture		portrait;
	public UILabel			displayName;
	public UISprite     	star;
	public UISprite			selectMarker;
	public UILabel			level;

	public UISprite[]		selectMarkers;
	
	public abstract void    Initialize(BaseInformation info);

	public void ShowSelectMarker(bool show)
	{		
		ShowSelectMarker(0, show);
	}


	public void ShowSelectMarker(int idx, bool bShow)
	{
		if(selectMarkers != null)
		{
			foreach(UISprite sprite in selectMarkers)
			{
				if(sprite != null)
				{
					// Every shown marker is turned off before the chosen one is set.
					if (sprite.gameObject.activeSelf)
					{
						sprite.gameObject.SetActive(false);
					}
				}
			}

			// An idx beyond the array leaves every marker hidden; the one-argument overload always
			// targets marker 0.
			if (idx < this.selectMarkers.Length)
			{
				if (null != this.selectMarkers[idx])
				{
					UtilFunctions.SetActive(this.selectMarkers[idx], bShow);
				}
			}
		}

    }
}
