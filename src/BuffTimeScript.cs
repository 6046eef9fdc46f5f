/*
 * Every frame, counts the active guild gold buff, guild exp buff and exp bonus, the same three
 * sources that BuffPanelScript.Init_Buff lists. It shows the count in a badge, or hides the badge
 * when the count is zero. OnOpen opens the buff panel in BUFF mode.
 */
using UnityEngine;

public class BuffTimeScript : MonoBehaviour {
	
	public UILabel InfoLabel;
	public GameObject BuffTimeContainer;
	
	// Update is called once per frame
	void Update () {
		UserInfo info = UserDataManager.Instance().userinfo;
		
		// Before user data has loaded, the badge is left exactly as it was.
		if(info == null) return;
		
		int buffCount = 0;
		
		System.Collections.Generic.Dictionary<WORLD_BUFF_TYPE, BuffInfo> worldBuff = info.world_buff;
		if(worldBuff != null)
		{
			if(worldBuff.ContainsKey(WORLD_BUFF_TYPE.GUILD_GOLD))
			{
				if(!worldBuff[WORLD_BUFF_TYPE.GUILD_GOLD].EXPIRED)
				{
					//골드
					buffCount++;
				}
			}
			
			if(worldBuff.ContainsKey(WORLD_BUFF_TYPE.GUILD_EXP))
			{
				if(!worldBuff[WORLD_BUFF_TYPE.GUILD_EXP].EXPIRED)
				{
					//경험치
					buffCount++;
				}
			}
		}
		
		if(!info.EXP_BONUS_EXPIRED)
		{
			buffCount++;
		}

		// The count ranges from 0 to 3, one for each source checked above.
		if(buffCount > 0)
		{
			InfoLabel.text = buffCount.ToString();
			BuffTimeContainer.SetActive(true);
		}
		else
		{
			BuffTimeContainer.SetActive(false);
		}
	}
	
	public void OnOpen()
	{
		UtilFunctions.CreateHottimeBuffPanel(BuffPanelScript.BUFF_TYPE.BUFF);
	}
}
