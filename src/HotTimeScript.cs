/*
 * Every frame, finds the first active hot time in hotTimeInfos and counts its positive gold and
 * exp rates, which gives 0 to 2. It then shows that count in a badge, or hides the badge when no
 * hot time is active. OnOpen opens the panel in HOTTIME mode.
 */
using UnityEngine;

public class HotTimeScript : MonoBehaviour 
{
	public UILabel InfoLabel;
	public GameObject HotTimeContainer;
	
	protected HotTimeInfo lastHotTime = null;

	// Update is called once per frame
	void Update () 
	{
	
		bool bFind = false;
		int count = 0;
		var list = UserDataManager.Instance().hotTimeInfos;

		for(int i =0; i< list.Count; i++)
		{
			HotTimeInfo info = list[i];
			if(info.IsHotTime)
			{
				bFind = true;
				
				if(info.GoldRate > 0)
				{
					count++;
				}

				if(info.ExpRate > 0)
				{
					count++;
				}

				// Both branches stop at the first active entry, so later active hot times add
				// nothing to the badge, though the panel lists them all.
				if(lastHotTime == info)
				{
					break;
				}
				else
				{
					lastHotTime = info;
					break;
				}
			}
		}


		if(!bFind)
		{
			HotTimeContainer.SetActive(false);
		}
		else
		{
			if(HotTimeContainer != null)
			{
				HotTimeContainer.SetActive(true);
				InfoLabel.text = count.ToString();
			}
		}
	}
	
	public void OnOpen()
	{
		UtilFunctions.CreateHottimeBuffPanel(BuffPanelScript.BUFF_TYPE.HOTTIME);
	}
}
