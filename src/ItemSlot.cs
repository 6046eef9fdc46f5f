/*
 * Displays one equipment item in a slot widget. Initialize takes a NewItemInformation and either
 * clears every bound label and marker (for null) or fills in the icon, stars, level, grind state,
 * stats, name, set label and description, equipping hero, and buttons. Stat labels use a
 * two-column layout, or a three-column grind layout when all four extra value labels are bound.
 * UpdateSetType counts same-set items on the equipping hero to decide whether a pulsing "On" child
 * over the set icon is shown. Update re-assigns the icon texture each frame, and OnLocalization
 * reruns Initialize with the stored info.
 */
using UnityEngine;
using System.Collections.Generic;
using CSDataLibrary;


/// <summary>
/// Most inspector fields are optional and are checked for null or Unity truthiness before use, so a
/// prefab can bind only the widgets it shows.
/// </summary>
public class ItemSlot : SlotBase
{
	public GameObject equipped;
	public GameObject equippedOther;
	public GameObject disabledContainer;
	/// <summary>
	/// Filled from the equipping hero's prototype data when the item's equip_char_id is nonzero.
	/// </summary>
	public UITexture equippedHeroFace;
	public UILabel   equippedHeroText;
	
	public UILabel itemSetDescription;
		
	public UISprite starSprite;
	public UITexture starTextures;
	
	//	표시될 스텟 정보. 
	public UILabel mainStat;
	public UILabel mainStatValue;
	public UILabel opt1Stat;
	public UILabel opt1Value;
    /// <summary>
    /// The four *_01 labels form a third stat column; Initialize picks the grind layout only when
    /// all four are bound.
    /// </summary>
    public UILabel opt1Value_01;
	public UILabel opt2Stat;
	public UILabel opt2Value;
    public UILabel opt2Value_01;
	public UILabel opt3Stat;
	public UILabel opt3Value;
    public UILabel opt3Value_01;
	public UILabel opt4Stat;
	public UILabel opt4Value;
    public UILabel opt4Value_01;
    public UILabel GrinderCount;
    public UILabel GrinderMaxLevel;
    /// <summary>
    /// SetGrindingViewOption works only when this array has exactly six entries;
    /// UpdateOptionStat_Grinder hides every entry.
    /// </summary>
    public GameObject[] GrindingUpGradeObjects;

	public GameObject SetAtkObj;
	
	public GameObject badge; // 카운팅 뱃지 표기용 
	
	public UILabel setLabel;  // 세트 아이템인 경우 표시될 이름. 

	public GameObject newSprite;
	public GameObject itemLock;
	public GameObject itemPopupPrefab;

    public GameObject UpgradeBtn;
    public GameObject GrinderBtn;

    public SlotTextRepositionScript TextReposition;

	public GameObject UpgradeByRune;

	/// <summary>
	/// Assigned at the start of Initialize, before the null check, so after a clear it is null and
	/// the update helpers return early.
	/// </summary>
	NewItemInformation myInfo;
	
	public NewItemInformation CurrentInfo { get { return myInfo; } }
	
	public override void Initialize( BaseInformation arg )
	{
		// A null arg stays null after the cast and takes the clearing branch below.
		NewItemInformation info = (NewItemInformation) arg;
		myInfo = info;
		ShowSelectMarker( false);

		if( info == null)
		{
			// 인폼이 없는 경우, 모든 관련 정보를 클리어해준다. 
			UID = 0;
			
			if( level != null)
				level.enabled = false;

			if( displayName != null)
				displayName.text = string.Empty;

			// 아이콘도 비워준다. 
			if( portrait != null)
				portrait.enabled = false;

			// 스타레벨도 비워준다. 
			if( star != null)
				star.enabled = false;

			if( mainStat )
				mainStat.enabled = false;

			if( mainStatValue)
				mainStatValue.enabled = false;

			if( opt1Stat)
				opt1Stat.enabled = false;

			if( opt1Value)
				opt1Value.enabled = false;

			if( opt2Stat)
				opt2Stat.enabled = false;

			if( opt2Value)
				opt2Value.enabled = false;

            if (opt3Stat)
            {
                opt3Stat.enabled = false;
            }
            if (opt3Value)
            {
                opt3Value.enabled = false;
            }

            if (opt4Stat)
            {
                opt4Stat.enabled = false;
            }
            if (opt4Value)
            {
                opt4Value.enabled = false;
            }
            
            if (setLabel){
				setLabel.enabled = false;
            }

			if( SetAtkObj)
				SetAtkObj.SetActive( false);

			if( itemSetDescription)
				itemSetDescription.text = string.Empty;

            // The level label itself is disabled above, so neither the level nor MAX shows for an
            // empty slot.
            if (GrinderMaxLevel)
            {
                // On the null path this hides the GrinderMaxLevel label.
                GrinderMaxLevel.gameObject.SetActive(false);
            }

			if( UpgradeByRune)
				UpgradeByRune.SetActive( false);

			return;
		}

		// From here on myInfo is non-null, which UpdateButton and the stat helpers rely on.
		UID = info.id;

		if( portrait != null)
		{
			portrait.enabled = true;
		
            // If the icon is not cached yet, GetIcon returns null and a request is made. Update
            // reassigns GetIcon's result every frame, so the texture appears once it becomes
            // available.
            Texture tex = UtilFunctions.GetTextureLoader().GetIcon(info.ICON_PATH);
            portrait.mainTexture = tex;
            if (tex == null)
            {
                UtilFunctions.GetTextureLoader().RequestIcon(info.ICON_PATH);
            }
		}

		if( star != null)
            star.enabled = true;

        // Both star widgets are hidden here, and SetStarMarker turns back on only the ones it
        // sizes. A star rate above 6 therefore leaves them hidden.
        if (starSprite != null)
        {
            starSprite.gameObject.SetActive(false);
        }
        if (starTextures != null)
        {
            starTextures.gameObject.SetActive(false);
        }

		if( itemLock != null)
		{
			SetItemLock( CurrentInfo.is_lock);
		}

		SetStarMarker( info.star_rate );
		// SetLevel runs before UpdateGrinderLevel, so a ground item's level label is enabled here
		// and then hidden again there.
		SetLevel( arg.level);
        UpdateGrinderLevel();

		// Any nonzero equip_char_id counts as equipped, and the marker for another hero is never
		// chosen here.
		SetEquip( !(info.equip_char_id == 0));


		// 스탯 정보 얻어와서 갱신. 
        if (opt1Value_01 == null || opt2Value_01 == null || opt3Value_01 == null || opt4Value_01 == null)
        {
		    // If even one of the four third-column labels is missing, the two-column layout is
		    // used.
		    UpdateOptionStat();
        }
        else
        {
            UpdateOptionStat_Grinder();
        }
    

		if( displayName != null)
		{
			displayName.text = info.ITEM_NAME;
		}

		// 세트 정보를 갱신
		if( setLabel != null)
		{
			setLabel.enabled = true;
            // The localization key is built from the enum name, so each set type needs a matching
            // Text_Item_ITEMSET_ entry.
            setLabel.text = Localization.Get ("Text_Item_ITEMSET_" + info.set_type.ToString());
		}

		if( newSprite)
			newSprite.SetActive( info.bNewItem);

        if(itemSetDescription)
        {
            CItemSetInfo item = GameDataTable.Instance().GetItemSetInfo(info.set_type);
            
            string text = Localization.Get(string.Format("Text_Item_ITEMSET_{0}_DESC", info.set_type.ToString())); 
            // The localized text is a format string: {0} gets the set size, {1} gets Value1 times
            // 100 (a fraction shown as a percentage figure), and {2} gets Value2.
            text = string.Format(text, item.SetForm, item.Value1*100f, item.Value2);

            itemSetDescription.text = text;
        }


		if(myInfo.equip_char_id != 0)
		{
			// charInfo is indexed by the hero id. The face is requested and then read in the same
			// call.
			CharacterInformation CI = UserDataManager.Instance().charInfo[myInfo.equip_char_id];
			LoadFaceIcons LFI = UtilFunctions.GetTextureLoader();
			LFI.RequestHeroFace(CI.proto.FACE);

			if(equippedHeroText != null)
				equippedHeroText.text = Localization.Get(CI.proto.NAME);
			if(equippedHeroFace != null)
                equippedHeroFace.mainTexture = LFI.GetFace(CI.proto.FACE);


			UpdateEquippedHero();
		}

		UpdateSetType();
        UpdateButton();
		// The rune marker is reset on every Initialize; only a later UpgradedByRune call turns it
		// on.
		if( UpgradeByRune)
			UpgradeByRune.SetActive( false);
	}

    /// <summary>
    /// Replaces the level label with a MAX label once the item has been ground at least once. For
    /// example, GrinderCount 3 hides the level and shows "MAX" with "+3". Beyond the first hide,
    /// nothing happens unless both level and GrinderMaxLevel are bound.
    /// </summary>
    void UpdateGrinderLevel()
    {
        if (GrinderMaxLevel)
            GrinderMaxLevel.gameObject.SetActive(false);

        if(level != null && GrinderMaxLevel != null)
        {
            if(CurrentInfo.GrinderCount > 0)
            {
                level.enabled = false;
                level.gameObject.SetActive(false);
                if (GrinderMaxLevel)
                {
                    GrinderMaxLevel.text = "MAX";
                    GrinderMaxLevel.gameObject.SetActive(true);
                }
                if (GrinderCount != null)
                {
                    GrinderCount.text = "+" + CurrentInfo.GrinderCount.ToString();
                }
            }
            else
            {
                level.gameObject.SetActive(true);
                level.enabled = true;
            }
        }
    }

    /// <summary>
    /// Shows the upgrade button by default and swaps it for the grind button only when both buttons
    /// are bound and the item reports IsPossibleGrinding.
    /// </summary>
    void UpdateButton()
    {
        if (UpgradeBtn)
        {
            UpgradeBtn.SetActive(true);
        }
        if (GrinderBtn)
        {
            GrinderBtn.SetActive(false);
        }
        if (UpgradeBtn && GrinderBtn && myInfo.IsPossibleGrinding)
        {
            UpgradeBtn.SetActive(false);
            GrinderBtn.SetActive(true);
        }
    }
	/// <summary>
	/// Points the SetAtkObj sprite at the icon for the item's set type; the name stays empty for
	/// any type not listed. For an equipped item it also decides whether this item's set bonus is
	/// active.
	/// </summary>
	void UpdateSetType()
	{
		if( CurrentInfo == null)
			return;


		UISprite uiImg = null;
		if(SetAtkObj != null){
			SetAtkObj.SetActive( true);

			uiImg = SetAtkObj.GetComponent<UISprite>();
		}

		string setImgName = string.Empty;
		switch(CurrentInfo.set_type)
		{
		case ITEM_SET.SetATK:			setImgName = "hero_set_img(1)";break;
		case ITEM_SET.SetHP:			setImgName = "hero_set_img(2)";break;
		case ITEM_SET.SetRecovery:		setImgName = "hero_set_img(3)";break;
		case ITEM_SET.SetSTUN:			setImgName = "hero_set_img(4)";break;
		case ITEM_SET.SetDEF:			setImgName = "hero_set_img(5)";break;

		case ITEM_SET.SetCriRate:		setImgName = "hero_set_img(6)";break;
		case ITEM_SET.SetIgnoreDef:		setImgName = "hero_set_img(7)";break;
		case ITEM_SET.SetCriDmg:		setImgName = "hero_set_img(8)";break;
		case ITEM_SET.SetProperty:		setImgName = "hero_set_img(9)";break;
		case ITEM_SET.SetAtkSpeed:		setImgName = "hero_set_img(10)";break;
		}
		
		if( uiImg)
			uiImg.spriteName = setImgName;

        GameObject[] setImgObjectList = 
        {
		    SetAtkObj
        };

		//  내가 착용중인 
		if(CurrentInfo.equip_char_id != 0)
		{
			CharacterInformation ci = UserDataManager.Instance().charInfo[CurrentInfo.equip_char_id];

			// Collects ids from the hero's six slots in slot order, skipping empty (zero) slots
			// and items from other sets.
			List<long> setItems = new List<long>();
			if(ci.itemSlot0 != 0 && UserDataManager.Instance().ITEMS[ci.itemSlot0].set_type == CurrentInfo.set_type) setItems.Add(ci.itemSlot0);
			if(ci.itemSlot1 != 0 && UserDataManager.Instance().ITEMS[ci.itemSlot1].set_type == CurrentInfo.set_type) setItems.Add(ci.itemSlot1);
			if(ci.itemSlot2 != 0 && UserDataManager.Instance().ITEMS[ci.itemSlot2].set_type == CurrentInfo.set_type) setItems.Add(ci.itemSlot2);
			if(ci.itemSlot3 != 0 && UserDataManager.Instance().ITEMS[ci.itemSlot3].set_type == CurrentInfo.set_type) setItems.Add(ci.itemSlot3);
			if(ci.itemSlot4 != 0 && UserDataManager.Instance().ITEMS[ci.itemSlot4].set_type == CurrentInfo.set_type) setItems.Add(ci.itemSlot4);
			if(ci.itemSlot5 != 0 && UserDataManager.Instance().ITEMS[ci.itemSlot5].set_type == CurrentInfo.set_type) setItems.Add(ci.itemSlot5);

			CItemSetInfo currData = GameDataTable.Instance().GetItemSetInfo( CurrentInfo.set_type);
			bool bActiveSetOptionReal = false;
			// Items fill complete sets in slot order, and only those inside the first Count /
			// SetForm groups count as active. With five matching items and SetForm 2, activeIdx is
			// 2: the item at index 3 falls in group 1 and lights, while the item at index 4 falls
			// in group 2 and does not.
			if(setItems.Count >= currData.SetForm)
			{
				int myIdx = setItems.IndexOf(CurrentInfo.id);

				// SetCount , myIdx
				int activeIdx = setItems.Count / currData.SetForm;
				int myIdxOfNewForm = myIdx / currData.SetForm;

				if (myIdxOfNewForm < activeIdx) { 
					bActiveSetOptionReal = true;
				}


			}

			if( SetAtkObj != null )
			{
				// The highlight is a clone of SetAtkObj kept as a child named "On". It is created
				// on the first call and found by name afterwards.
				GameObject goOn = UtilFunctions.FindChild(SetAtkObj, "On", true);

				if(goOn == null)
				{
					goOn = UtilFunctions.MakeClone(SetAtkObj);
					UtilFunctions.SetParent( goOn, SetAtkObj);
					goOn.name = "On";

				}

				UISprite uiImgOn =SetAtkObj.GetComponent<UISprite>();
				UISprite uiImgOff =goOn.GetComponent<UISprite>();



				if( uiImgOn && uiImgOff)
				{
					UISpriteData symbolData = uiImgOff.GetAtlasSprite();
					if( symbolData != null)
					{
						// Both ratios divide the atlas sprite width by the widget size. With a
						// 64-pixel atlas sprite on a 32x32 widget, both are 2, so an 80x60 "_01"
						// sprite is sized to 40x30.
						float heightRatio = (float) symbolData.width / uiImgOff.width;//이미지 작아지는 비율
						float widthRatio = (float) symbolData.width / uiImgOff.height;//이미지 작아지는 비율
                        // The depth increase draws the clone above its parent, and the "_01"
                        // suffix selects the lit variant of the parent's sprite.
                        uiImgOff.depth = uiImgOff.depth + 1;
                        uiImgOff.spriteName = uiImgOn.spriteName + "_01";

                        // - sprite의 width와 height 가져옴
                        UISpriteData symbol_shadow2Data = uiImgOff.GetAtlasSprite();
						// - width, height 재설정
						uiImgOff.width = Mathf.RoundToInt(symbol_shadow2Data.width / heightRatio);
						uiImgOff.height = Mathf.RoundToInt(symbol_shadow2Data.height / widthRatio);
					}
				}



				// A one-second ease-in-out ping-pong between transparent and opaque that ignores
				// time scale, giving the active icon a pulse.
				TweenAlpha tweenAlpha = goOn.AddComponent<TweenAlpha>();
				tweenAlpha.from = 0.0f;
				tweenAlpha.to = 1.0f;
				tweenAlpha.method = UITweener.Method.EaseInOut;
				tweenAlpha.duration = 1.0f;
				tweenAlpha.style = UITweener.Style.PingPong;
				tweenAlpha.ignoreTimeScale = true;
				tweenAlpha.ResetToBeginning();

				// The highlight is visible only when this item's set bonus is active by the
				// counting above.
				goOn.SetActive(bActiveSetOptionReal);
			}
		}
		else
		{
			if( SetAtkObj != null )
			{
				// An unequipped item can have no active set bonus, so any existing highlight is
				// hidden.
				GameObject setIconOn = UtilFunctions.FindChild(SetAtkObj, "On", true);
				
				if( setIconOn != null)
				{
					setIconOn.SetActive(false);
				}
			}
		}

	}

	/// <summary>
	/// Exits early when no info is stored, when equippedHeroFace is bound, or when the item is
	/// unequipped.
	/// </summary>
	void UpdateEquippedHero()
	{
		if(myInfo == null)
			return;
		
		if(equippedHeroFace != null)
			return ;
		
		if(myInfo.equip_char_id == 0)
			return ;

        if (myInfo.equip_char_id != 0 && equippedHeroFace != null && equippedHeroFace.mainTexture != null)
        {
            LoadFaceIcons LFI = UtilFunctions.GetTextureLoader();
            CharacterInformation CI = UserDataManager.Instance().charInfo[myInfo.equip_char_id];
            Texture tex = LFI.GetFace(CI.proto.FACE);
            equippedHeroFace.mainTexture = tex;
        }
	}
	
	//  해당 장비에 대한 옵션 스탯 정보를 로컬 테이블에서 읽어와서 미리 뿌려줌. 
	void UpdateOptionStat()
	{
		if( myInfo == null)
			return ;

		if( myInfo.main_stat != CSDataLibrary.ITEM_STAT.NONE && mainStat != null && mainStatValue != null)
		{
			mainStat.enabled = true;
			mainStatValue.enabled = true;
            mainStat.text = Localization.Get("Text_Item_ITEMSTAT_" + myInfo.main_stat.ToString());
			// MAIN_VALUE_STR arrives already formatted; only the label text is set here.
			mainStatValue.text = string.Format("{0}", myInfo.MAIN_VALUE_STR);
		}
		else
		{
			if( mainStat)
				mainStat.enabled = false;
			
			if( mainStatValue)
				mainStatValue.enabled = false;
		}

		// 메인 옵션은 그래도 고정적 방식으로 간다..
		UILabel[] labels = { 
			opt1Stat, opt1Value, 
			opt2Stat, opt2Value,
			opt3Stat, opt3Value,
			opt4Stat, opt4Value	};

		ITEM_STAT[] stats = { 
			myInfo.opt1_stat, myInfo.opt2_stat, 
			myInfo.opt3_stat, myInfo.opt4_stat
		};

		string[] values = {
			myInfo.OPT1_VALUE_STR, myInfo.OPT2_VALUE_STR, 
			myInfo.OPT3_VALUE_STR, myInfo.OPT4_VALUE_STR
		};
			
		// labels holds stat/value pairs, so option i uses indices 2i and 2i+1; the third option
		// uses 4 and 5. A pair with a missing label is left untouched, and a NONE option hides
		// both labels.
		for(int i = 0; i < stats.Length; i++)
		{
			UILabel statLabel = labels[i*2];
			UILabel valueLabel = labels[i*2 + 1];
			ITEM_STAT currStat = stats[i];
			string currValue = values[i];

			if( statLabel == null || valueLabel == null)
				continue;

			if( currStat == ITEM_STAT.NONE)
			{
				statLabel.enabled = false;
				valueLabel.enabled = false;
			}
			else
			{
				statLabel.enabled = true;
				valueLabel.enabled = true;

                statLabel.text = Localization.Get ("Text_Item_ITEMSTAT_" + currStat.ToString());
                valueLabel.text = currValue;	// 수치 문자열은 이미 MyInfo에서 가져와준다. 
			}
		}
	}

    /// <summary>
    /// Same as UpdateOptionStat, but each option has a third value label that is shown only when
    /// its value string is non-empty.
    /// </summary>
    void UpdateOptionStat_Grinder()
    {
        if (myInfo == null)
            return;

        if (myInfo.main_stat != CSDataLibrary.ITEM_STAT.NONE && mainStat != null && mainStatValue != null)
        {
            mainStat.enabled = true;
            mainStatValue.enabled = true;
            mainStat.text = Localization.Get("Text_Item_ITEMSTAT_" + myInfo.main_stat.ToString());
            mainStatValue.text = string.Format("{0}", myInfo.MAIN_VALUE_STR);
        }
        else
        {
            if (mainStat)
                mainStat.enabled = false;

            if (mainStatValue)
                mainStatValue.enabled = false;
        }

        // 메인 옵션은 그래도 고정적 방식으로 간다..
        UILabel[] labels = {
			opt1Stat, opt1Value, opt1Value_01,
			opt2Stat, opt2Value, opt2Value_01,
			opt3Stat, opt3Value, opt3Value_01,
			opt4Stat, opt4Value, opt4Value_01	};

        ITEM_STAT[] stats = {
			myInfo.opt1_stat, myInfo.opt2_stat,
			myInfo.opt3_stat, myInfo.opt4_stat
		};

        string[] values = {
			myInfo.OPT1_VALUE_STR, myInfo.OPT2_VALUE_STR,
			myInfo.OPT3_VALUE_STR, myInfo.OPT4_VALUE_STR
		};

        string[] values_01 = {
			myInfo.OPT1_VALUE_01_STR, myInfo.OPT2_VALUE_01_STR,
			myInfo.OPT3_VALUE_01_STR, myInfo.OPT4_VALUE_01_STR
		};

        // Set when any option shows a third value; TextReposition then lays the row out for that
        // extra column.
        bool IsValueArrow = false;
        for (int i = 0; i < stats.Length; i++)
        {
            // labels holds triples, so option i uses indices 3i to 3i+2; the third option uses 6,
            // 7 and 8.
            UILabel statLabel = labels[i * 3];
            UILabel valueLabel = labels[i * 3 + 1];
            UILabel value_01Label = labels[i * 3 + 2];
            ITEM_STAT currStat = stats[i];
            string currValue = values[i];
            string curr_Value01 = values_01[i];

            if (statLabel == null || valueLabel == null || value_01Label == null)
                continue;

            if (currStat == ITEM_STAT.NONE)
            {
                statLabel.enabled = false;
                valueLabel.enabled = false;
                value_01Label.enabled = false;
            }
            else
            {
                statLabel.enabled = true;
                valueLabel.enabled = true;
                value_01Label.enabled = true;

                statLabel.text = Localization.Get("Text_Item_ITEMSTAT_" + currStat.ToString());
                valueLabel.text = currValue;    // 수치 문자열은 이미 MyInfo에서 가져와준다.

                if (string.IsNullOrEmpty(curr_Value01))
                {
                    // The empty case deactivates the GameObject, while NONE stats above only
                    // disable the label component.
                    value_01Label.gameObject.SetActive(false);
                }
                else
                {
                    value_01Label.gameObject.SetActive(true);
                    IsValueArrow = true;
                    value_01Label.text = curr_Value01;    // 수치 문자열은 이미 MyInfo에서 가져와준다.
                }
            }
        }

        if (TextReposition)
        {
            TextReposition.IsObjectsReposition = IsValueArrow;
            TextReposition.Repostion();
        }

        // Every grind marker starts hidden; SetGrindingViewOption turns individual ones on
        // afterwards.
        if (GrindingUpGradeObjects != null)
        {
            for (int i = 0; i < GrindingUpGradeObjects.Length; i++)
            {
                GrindingUpGradeObjects[i].SetActive(false);
            }
        }
    }

	/// <summary>
	/// Builds a NewItemInformation from the given values with the main stat and first three options
	/// set to NONE, then runs the normal Initialize path.
	/// </summary>
	public void Initialize( ITEM_GRADE grade, ITEM_TYPE itemType, ITEM_SET set_type, int star_rate, int level)
	{
		NewItemInformation ii = new NewItemInformation();
		ii.set_type = set_type;
		ii.grade = grade;
		ii.star_rate = star_rate;
		ii.level = level;
		
		ii.main_stat = ITEM_STAT.NONE; ii.main_level = 1;
		ii.opt1_stat = ITEM_STAT.NONE; ii.opt1_level = 1;
		ii.opt2_stat = ITEM_STAT.NONE; ii.opt2_level = 1;
		ii.opt3_stat = ITEM_STAT.NONE; ii.opt3_level = 1;

		Initialize( ii);
	}
	
	/// <summary>
	/// Reassigns the icon every frame so a texture that finishes loading after Initialize replaces
	/// the null one.
	/// </summary>
	void Update()
	{ 
		if( portrait != null && myInfo != null)
		{
            Texture tex = UtilFunctions.GetTextureLoader().GetIcon(myInfo.ICON_PATH);
            portrait.mainTexture = tex;
		}

		UpdateEquippedHero();
	}


	
	/// <summary>
	/// At most one of the two markers is shown. With otherEquipped, equippedOther follows bEquipped
	/// and equipped is hidden; without it, the roles are reversed.
	/// </summary>
	public void SetEquip( bool bEquipped, bool otherEquipped = false)
	{
		if(otherEquipped)
		{
			if(equippedOther != null)
				equippedOther.SetActive(bEquipped);
			if(equipped != null)
				equipped.SetActive(false);
			return;
		}
		else
		{
			if(equippedOther != null)
				equippedOther.SetActive(false);
			if(equipped != null)
				equipped.SetActive(bEquipped);
		}
	}
		
	/// <summary>
	/// Both equip markers are hidden whatever bDisable is, so callers that re-enable the slot must
	/// call SetEquip again.
	/// </summary>
	public void SetDisable( bool bDisable)
	{
		if( disabledContainer != null)
			disabledContainer.SetActive( bDisable);

		if( equipped != null)
			equipped.SetActive( false);

		if( equippedOther != null)
			equippedOther.SetActive(false);
	}
	
	public void ShowBadge( bool bShow)
	{
		if( badge != null)
			badge.SetActive( bShow);
	}

	/// <summary>
	/// A level of exactly 10 shows "MAX". Preview mode turns the label green, but a normal call
	/// does not restore the color.
	/// </summary>
	public void SetLevel( int level, bool bPreviewMode = false)
	{
		if( this.level != null)
		{
            this.level.pivot = UIWidget.Pivot.Right;
			this.level.enabled = true;
			if(level == 10)
				this.level.text = "MAX";
			else
				this.level.text = level.ToString();

			if( bPreviewMode)
			{
				this.level.color = Color.green;
			}
		}
	}

	/// <summary>
	/// Each star is 16 pixels of sprite width, so 3 stars give 48. For ratings above 6 the widgets
	/// are not touched and stay as Initialize left them.
	/// </summary>
	public void SetStarMarker(int Star)
	{
        if (starSprite == null && starTextures == null)
            return;

        if (starSprite != null)
        {
            if (Star <= 6)
            {
                starSprite.gameObject.SetActive(true);
                starSprite.width = Star * 16;
            }
        }
        if (starTextures != null)
        {
            if (Star <= 6)
            {
                starTextures.gameObject.SetActive(true);
                starTextures.width = Star * 16;
            }
        }
	}

	public void SetItemLock( bool bActive)
	{
		
		if(itemLock != null)
		{
			itemLock.gameObject.SetActive( bActive );
		}
		
	}
	
	/// <summary>
	/// Hides the whole slot object, not just its contents.
	/// </summary>
	public void OnClose()
	{
		gameObject.SetActive(false);
	}


	/// <summary>
	/// Reruns Initialize with the stored info so every localized label is read again in the current
	/// language.
	/// </summary>
	void OnLocalization()
	{
		if( CurrentInfo == null)
			return;

		Initialize( CurrentInfo);
	}
	
	/// <summary>
	/// Clones the popup prefab under the UI root, fills it with the current item, and raises its
	/// depth by 1000 so it draws above existing widgets.
	/// </summary>
	public void OnItemPopup()
	{
		if( null == itemPopupPrefab)
			return ;
		
		NewItemInformation info = CurrentInfo;
		
		GameObject popupObj = UtilFunctions.MakeClone(itemPopupPrefab);
		popupObj.SetActive(true);
		UtilFunctions.SetParent(popupObj, UtilFunctions.GetUIRoot());
		CommonItemPopup popup = popupObj.GetComponent<CommonItemPopup>();
		popup.Initialize(info);
		NGUITools.AdjustDepth(popup.gameObject, 1000);
	}
    /// <summary>
    /// Requires exactly six grind objects and first hides all of them. A count of -1 leaves them
    /// hidden. A count of 0 shows entry 0 plus each of entries 2 to 5 whose parent is active. Any
    /// other count deactivates the label at entry 1, or at entry 2 when entry 1's parent is active.
    /// </summary>
    public void SetGrindingViewOption(int GrindingCount)
    {
        if(GrindingUpGradeObjects == null || GrindingUpGradeObjects.Length != 6)
        {
            Debug.LogWarning("itemSlot : GrindingLabels Null");
            return ;
        }
        if (GrindingUpGradeObjects != null)
        {
            for (int i = 0; i < GrindingUpGradeObjects.Length; i++)
            {
                GrindingUpGradeObjects[i].SetActive(false);
            }
        }

        if (GrindingCount == -1)
        {
            for (int i = 0; i < GrindingUpGradeObjects.Length; i++)
            {
                GrindingUpGradeObjects[i].SetActive(false);
            }
            return;
        }
        else if(GrindingCount == 0)
        {
            GrindingUpGradeObjects[0].SetActive(true);

            for (int i = 2; i < GrindingUpGradeObjects.Length; i++)
            {
                Transform nameParent = GrindingUpGradeObjects[i].transform.parent;
                if (nameParent)
                {
                    if (nameParent.gameObject.activeSelf)
                    {
                        GrindingUpGradeObjects[i].gameObject.SetActive(true);
                        UILabel label = GrindingUpGradeObjects[i].GetComponent<UILabel>();
                        if (label)
                        {

                            label.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }
        else
        {
            Transform nameParent = GrindingUpGradeObjects[1].transform.parent;
            if (nameParent)
            {
                int index = 1;
                if (nameParent.gameObject.activeSelf)
                {
                    index = 2;
                }

                UILabel label = GrindingUpGradeObjects[index].GetComponent<UILabel>();
                if (label)
                {

                    label.gameObject.SetActive(false);
                }
            }
        }
    }

	/// <summary>
	/// Shows the rune upgrade marker until the next Initialize hides it.
	/// </summary>
	public void UpgradedByRune()
	{
		if( UpgradeByRune)
			UpgradeByRune.SetActive( true);
	}
}
