/*
 * Fills one daily attendance reward slot from a reward type and two string values. It shows the
 * day number, picks the icon sprite, icon size and label text, and shows or animates a stamp that
 * marks the day as claimed. A cleared slot with no animation shows the stamp at once. With
 * animation the stamp stays hidden, and a delayed call plays its scale tween one second later.
 */
using UnityEngine;

using CSDataLibrary;

public class AttendanceSlotScript : MonoBehaviour {
	public UISprite		IconSprite;
	public UILabel		IconLabel;
	public UILabel		DayCount;

	public GameObject	Stemp;
	/// <summary>
	/// Cached on the first Initialize from the Stemp object, so Stemp must be assigned before that
	/// call and must carry a TweenScale.
	/// </summary>
	protected TweenScale	Stemp_Tween;

	/// <summary>
	/// Stored from Initialize's clear argument; within this class it only feeds the stamp
	/// visibility check.
	/// </summary>
	protected bool	bCleard;

	/// <summary>
	/// value0 and value1 mean different things per type: a count shown as is, a star and class
	/// pair, a minute count, a hero ID or an item keyword. Only the fields a case touches are
	/// changed, so a reused slot keeps any gradient, size or position that an earlier type set.
	/// </summary>
	public void Initialize( REWARD_TYPE type, string value0, string value1, int nDay, bool clear, bool bAnimate ) {
		DayCount.text	= nDay.ToString();

		bCleard	= clear;

		if( Stemp_Tween == null ) {
			Stemp_Tween	= Stemp.GetComponent<TweenScale>();
		}

		// Cleared and not animating shows the stamp now. Every other combination hides it,
		// including cleared with animation, where InvokeAnimate reveals it later.
		if( bCleard == true && bAnimate == false ) {
			Stemp.gameObject.SetActive( true );
		} else {
			Stemp.gameObject.SetActive( false );
		}

		// A reward type with no case here leaves the icon and label as they were.
		switch( type ) {
		case REWARD_TYPE.GOLD:
			// Counted rewards pass "0" as the second lookup value and show value0 directly as the
			// label text.
			IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( type, value0, "0", IconSprite.atlas.ToString() );
			IconSprite.SetDimensions( 64, 64 );
			IconLabel.text = value0;
			break;
		case REWARD_TYPE.KEY:
			IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.KEY, value0, "0", IconSprite.atlas.ToString() );
			IconSprite.SetDimensions( 64, 64 );
			IconLabel.text = value0;
			break;
		case REWARD_TYPE.CASH:
			IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.CASH, value0, "0", IconSprite.atlas.ToString() );
			IconSprite.SetDimensions( 75, 47 );
			IconSprite.transform.localPosition	= new Vector3( -3.0f, 0.0f, 0.0f );
			IconLabel.text = value0;
			IconLabel.applyGradient			= true;
			IconLabel.gradientTop			= new Color( 241.0f / 255.0f, 249.0f / 255.0f, 255.0f / 255.0f );
			IconLabel.gradientBottom		= new Color( 135.0f / 255.0f, 225.0f / 255.0f, 255.0f / 255.0f );
			break;
		case REWARD_TYPE.EVENT_SCROLL:
			IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.EVENT_SCROLL, value0, "0", IconSprite.atlas.ToString() );
			IconSprite.SetDimensions( 38, 58 );
			// Scroll rewards ignore value0 for the label and show a fixed localized text instead.
			IconLabel.text					= Localization.Get( "Text_Attendance_Summon_4Star" );
			IconLabel.applyGradient			= true;
			IconLabel.gradientTop			= new Color( 255.0f / 255.0f, 232.0f / 255.0f, 161.0f / 255.0f );
			IconLabel.gradientBottom		= new Color( 255.0f / 255.0f, 160.0f / 255.0f, 67.0f / 255.0f );
			break;
		case REWARD_TYPE.RARE_SCROLL:
			IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.RARE_SCROLL, value0, "0", IconSprite.atlas.ToString() );
			IconSprite.SetDimensions( 38, 58 );
			IconLabel.text					= Localization.Get( "Text_Attendance_RareCard" );
			IconLabel.applyGradient			= true;
			IconLabel.gradientTop			= new Color( 255.0f / 255.0f, 232.0f / 255.0f, 161.0f / 255.0f );
			IconLabel.gradientBottom		= new Color( 255.0f / 255.0f, 160.0f / 255.0f, 67.0f / 255.0f );
			break;
		case REWARD_TYPE.SELECT_SCROLL:
			{
				// Unlike the other types, both values go to the sprite lookup, so the icon can
				// differ by star and class.
				IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.SELECT_SCROLL, value0, value1, IconSprite.atlas.ToString() );
				IconSprite.SetDimensions( 38, 58 );

				// int.Parse throws on non-numeric text, so both values must be integer strings for
				// this type.
				int nstar	= int.Parse( value0 );
				int nclass	= int.Parse( value1 );

				// Example: value0 "4" with value1 "3" gives the 68x74 icon and the full-skill
				// text, while "4" with "1" keeps the 38x58 icon and the plain select text. A star
				// count other than 4 or 5 sets only the sprite and leaves the label unchanged.
				if( nstar == 4 ) {
					if( nclass == 3 ) {
						IconSprite.SetDimensions( 68, 74 );
						IconLabel.text = Localization.Get( "Text_Attendance_SelectCard_FullSkill" );
						// The longer text is laid out with free resizing at 90x36 and font size
						// 18, then snapped to its pixel size.
						IconLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
						IconLabel.SetDimensions( 90, 36 );
						IconLabel.fontSize = 18;
						IconLabel.MakePixelPerfect();
					} else if( nclass == 2 ) {
						IconLabel.text = Localization.Get( "Text_Attendance_SelectCard_FullAwaken" );
						IconLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
						IconLabel.SetDimensions( 90, 36 );
						IconLabel.fontSize = 18;
						IconLabel.MakePixelPerfect();
					} else {
						IconLabel.text = Localization.Get( "Text_Attendance_SelectCard" );
					}

					IconLabel.applyGradient			= true;
					IconLabel.gradientTop			= new Color( 255.0f / 255.0f, 232.0f / 255.0f, 161.0f / 255.0f );
					IconLabel.gradientBottom		= new Color( 255.0f / 255.0f, 160.0f / 255.0f, 67.0f / 255.0f );
				} else if( nstar == 5 ) {
					if( nclass == 3 ) {
						// In the 5-star branch the overflow mode and the icon size are left as
						// they are.
						IconLabel.text = Localization.Get( "Text_Attendance_SelectCard_5Star_FullSkill" );
						IconLabel.SetDimensions( 90, 36 );
						IconLabel.fontSize = 18;
						IconLabel.MakePixelPerfect();
					} else if( nclass == 2 ) {
						IconLabel.text = Localization.Get( "Text_Attendance_SelectCard_5Star_FullAwaken" );
						IconLabel.SetDimensions( 90, 36 );
						IconLabel.fontSize = 18;
						IconLabel.MakePixelPerfect();
					} else {
						IconLabel.text = Localization.Get( "Text_Attendance_SelectCard_5Star" );
					}

					IconLabel.applyGradient			= true;
					IconLabel.gradientTop			= new Color( 255.0f / 255.0f, 249.0f / 255.0f, 229.0f / 255.0f );
					IconLabel.gradientBottom		= new Color( 251.0f / 255.0f, 135.0f / 255.0f, 210.0f / 255.0f );
				}
			}
			break;
		case REWARD_TYPE.GOLDEN_TICKET:
			IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.GOLDEN_TICKET, value0, "0", IconSprite.atlas.ToString() );
			IconSprite.SetDimensions( 64, 64 );
			IconLabel.text = value0;
			break;
		case REWARD_TYPE.EXP2X:
			IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.EXP2X, value0, "0", IconSprite.atlas.ToString() );
			IconSprite.SetDimensions( 54, 62 );
			{
				// value0 is a minute count, and integer division drops partial days: "4320" shows
				// 3 and "1000" shows 0.
				int minutes		= int.Parse( value0 );
				int days		= minutes / ( 24 * 60 );	// 1440 minute
				IconLabel.text	= Localization.Format( "Text_Attendance_ExpBooster", days );

				IconLabel.applyGradient			= true;
				IconLabel.gradientTop			= new Color( 244.0f / 255.0f, 255.0f / 255.0f, 222.0f / 255.0f );
				IconLabel.gradientBottom		= new Color( 143.0f / 255.0f, 197.0f / 255.0f, 38.0f / 255.0f );
			}
			break;
		case REWARD_TYPE.FRIENDSHIP:
			IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.FRIENDSHIP, value0, "0", IconSprite.atlas.ToString() );
			IconSprite.SetDimensions( 64, 64 );
			IconLabel.text = value0;
			break;
		case REWARD_TYPE.SOUL_COIN:
			IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.SOUL_COIN, value0, "0", IconSprite.atlas.ToString() );
			IconSprite.SetDimensions( 64, 64 );
			IconLabel.text = value0;
			break;
		case REWARD_TYPE.HERO:
			{
				// value0 is parsed as a hero ID. Only three IDs set a size and a text; any other
				// ID gets just the sprite and the gradient.
				int nID = int.Parse( value0 );
				IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.HERO, value0, "0", IconSprite.atlas.ToString() );

				if( nID == 801500L ) {
					IconSprite.SetDimensions( 48, 64 );
					IconLabel.text = Localization.Get( "Text_Attendance_SkillChic" );
				} else if( nID == 817400L ) {
					IconSprite.SetDimensions( 48, 64 );
					// For this ID, value1 is inserted into the localized format.
					IconLabel.text = Localization.Format( "Text_Attendance_SuperChic", value1 );
				} else if( nID == 80100L ) {		// Narseer
					IconSprite.SetDimensions( 64, 64 );
					IconLabel.text = Localization.Get( "Text_Attendance_Narseer" );
				}
				IconLabel.applyGradient			= true;
				IconLabel.gradientTop			= Color.white;
				IconLabel.gradientBottom		= new Color( 236.0f / 255.0f, 176.0f / 255.0f, 122.0f / 255.0f );
			}
			break;
		case REWARD_TYPE.ITEM:
			// Here value0 is a keyword, not a number. Each keyword maps to a fixed numeric string
			// for the sprite lookup, and any other keyword changes nothing.
			if( value0 == "SWORD" ) {
				IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.ITEM, "3", "0", IconSprite.atlas.ToString() );
				IconSprite.SetDimensions( 64, 56 );
				IconSprite.transform.localPosition	= new Vector3( 0.0f, 4.0f, 0.0f );

				IconLabel.fontSize = 18;
				IconLabel.MakePixelPerfect();
				IconLabel.text = Localization.Get( "Text_Attendance_Item00" );
			} else if( value0 == "NECKLACE" ) {
				IconSprite.spriteName	= UtilFunctions.GetRewardSpriteName( REWARD_TYPE.ITEM, "4", "0", IconSprite.atlas.ToString() );
				IconSprite.SetDimensions( 64, 56 );
				IconSprite.transform.localPosition	= new Vector3( 0.0f, 4.0f, 0.0f );

				IconLabel.fontSize = 18;
				IconLabel.MakePixelPerfect();
				IconLabel.text = Localization.Get( "Text_Attendance_Item01" );
			}

			break;
		}

		// Invoke calls by method name, so this string must match InvokeAnimate below; the stamp
		// appears one second after setup.
		if( bAnimate == true ) {
			Invoke( "InvokeAnimate", 1.0f );
		}
	}

	/// <summary>
	/// ResetToBeginning before PlayForward makes a reused slot replay the stamp tween from its
	/// first frame.
	/// </summary>
	private void InvokeAnimate() {
		Stemp.gameObject.SetActive( true );
		Stemp_Tween.enabled = true;
		Stemp_Tween.ResetToBeginning();
		Stemp_Tween.PlayForward();
	}
}
