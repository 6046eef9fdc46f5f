/*
 * Fills one day's reward slot in the attendance package view. The day label, icon, name and star
 * row come from the table entry. Whether the day is received decides the stamp and how the effects
 * end up. The arrow flag comes from the caller, which works out where the slot sits in the grid.
 */
using UnityEngine;

public class AttendancePackageRewardSlot : MonoBehaviour 
{
	public UILabel Day;
	public UISprite RewardIcon;
	public UISprite Star;
	
	public UILabel RewardName;
	
	public GameObject Stamp;
	
	public NGUI_AlphaCurveAnimation Effect1;
	public NGUI_AlphaCurveAnimation Effect2;
	public TransformCurveAnimation Effect3;
	
	public GameObject Arrow;
	
	public void Initialize(CAttendancePackageData data, bool received, bool showArrow, bool showEffect)
	{
		Day.text = Localization.Format("Text_LuckMall_EndTime3", data.Day);

		RewardIcon.spriteName = data.IconName;
		RewardIcon.MakePixelPerfect();
		
		// The icon is first fitted to 64, then capped so its height stays near 70 by scaling the
		// target by the width/height ratio. For example, a 50x80 result gives a new target of
		// 50/80*70 = 43.75.
		Vector2 resizedIcoSize = UtilFunctions.GetSpriteResize(RewardIcon.localSize, 64.0f);
		if (resizedIcoSize.y >= 70.0f)
			resizedIcoSize = UtilFunctions.GetSpriteResize(RewardIcon.localSize, resizedIcoSize.x / resizedIcoSize.y * 70.0f);
		
		RewardIcon.SetDimensions((int)resizedIcoSize.x, (int)resizedIcoSize.y);
				
		RewardName.text = Localization.Get(data.TextKey);
		
		// The star sprite is stretched horizontally so one star height is repeated per grade:
		// height 20 at grade 3 gives width 60.
		Star.width = Star.height * data.Grade;
		
		if (received == true)
		{
			// Without the effect, both alpha animations and the transform are pushed straight to
			// their end state and Effect3 is switched off, so a received day looks stamped with no
			// animation. Days that are not received leave the effects untouched.
			if (showEffect == false)
			{
				Effect1.OnNextPlay();
				Effect2.OnNextPlay();
				Effect3.SendMessage("SetValue", Effect3.to, SendMessageOptions.DontRequireReceiver);
				
				Effect3.enabled = false;
			}
			else
			{
				Effect3.enabled = true;
			}
		}
		
		Stamp.SetActive(received);	
		
		Arrow.SetActive(showArrow);
	}
}
