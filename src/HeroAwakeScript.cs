/*
 * Drives the hero awakening panel. Initialize reads the hero's awakening chain from the data table
 * and picks the first-awakening or second-awakening layout. It fills the chain's hero slots,
 * rebuilds the required gem list from the hero's awake data and shows the gold price. OnAwake
 * starts StartAwakeProcess, which checks target, materials and gold, asks for confirmation, plays
 * an effect and sends the awaken request, then reinitializes the panel with the new hero found by
 * the returned id. targetInfo is the state these paths share; the other handlers open hero info,
 * the craft screen or the compare panel.
 */
using UnityEngine;
using System.Collections;

public class HeroAwakeScript : MonoBehaviour 
{
	public GameObject firstAwake = null;
	public HeroSlot[] firstAwakeSlot;
	
	public GameObject secondAwake = null;
	public HeroSlot[] secondAwakeSlot;

	public GameObject firstFrame = null;
	public GameObject secondFrame = null;

	public GameObject baseDisable = null;
	public GameObject secondDisable = null;

    public UILabel firstAwakenLabel = null;
    public UILabel secondAwakenLabel = null;
    public UILabel firstAwakenNameLabel = null;
    public UILabel secondAwakenNameLabel = null;

    public GameObject first_awakeInfoButton = null;
    public GameObject second_awakeInfoButton = null;
    public GameObject second_awakeInfoButton2 = null;

    public GemSlot baseGemSlot = null;
	public UILabel price = null;
    public UILabel cantAwakeLabel = null;

    public UIGrid gemGrid = null;

	public WorldInventoryScript invScript = null;
    public HeroAwakeCompareScript heroAwakeCompareScript = null;

    public GameObject AwakenEffectPrefab = null;

    /// <summary>
    /// Set by Initialize: true in the first-awakening layout, false in the second.
    /// </summary>
    protected bool isFirstAwaken = false;

	/// <summary>
	/// These colors are stored on a 0-255 scale and are only usable after ConvertColor divides them
	/// by 255.
	/// </summary>
	protected Color onAwakenColor = new Color(255f, 222f, 120f);
	protected Color offAwakenColor = new Color(221f, 195f, 173f);
    protected Color onAwakenNameTopColor = new Color(255f, 245f, 201f);
    protected Color onAwakenNameBotColor = new Color(162f, 110f, 44f);

	/// <summary>
	/// The hero being shown; Initialize replaces it, and so does the hero returned after a
	/// successful awakening.
	/// </summary>
	protected CharacterInformation targetInfo = new CharacterInformation();

	public void OnHero(CharacterInformation info)
	{
		Initialize(info);
	}

	/// <summary>
	/// Hides every layout piece first, so each call turns on only what the current hero's state
	/// needs.
	/// </summary>
	public void Initialize(CharacterInformation target)
	{
		if (target == null)
			return;

		targetInfo = target;

		firstAwake.SetActive(false);
		secondAwake.SetActive(false);

		baseDisable.SetActive(false);
		secondDisable.SetActive(false);

        first_awakeInfoButton.SetActive(false);
        second_awakeInfoButton.SetActive(false);
        second_awakeInfoButton2.SetActive(false);

        // The table must return at least one entry, since the last one is read directly. The last
        // digit of the last entry's vnum trims the counted length: ending in 3 drops one, ending
        // in 4 drops two. For example, a four-entry chain ending in 3 counts as three and takes
        // the second-awakening branch.
        CSDataLibrary.CHeroData[] awakeInfo = GameDataTable.Instance().GetSelectHeroAwakeInfos(target.vnum);
        int awakeInfoLength = awakeInfo.Length;
        int selectHeroVnumModular = awakeInfo[awakeInfoLength - 1].vnum % 10;
        if (selectHeroVnumModular == 3)
        {
            awakeInfoLength--;
        }
        else if (selectHeroVnumModular == 4)
        {
            awakeInfoLength -= 2;
        }
        
        // 마지막 각성체가 존재 할 경우에 둘째 각성
		if (awakeInfoLength == 3)
		{
            isFirstAwaken = false;

			// 이미 각성한 상태
			secondAwake.SetActive(true);

			// Slots past the end of the chain show target itself. Every other slot gets a copy
			// built by GetAwakeCharInfo for that chain entry.
			for (int i = 0; i < secondAwakeSlot.Length; i++)
			{
				if (awakeInfo.Length - 1 < i)
				{
					secondAwakeSlot[i].Initialize(target);
				}
				else
				{
					CharacterInformation charinfo = GetAwakeCharInfo(target, awakeInfo[i].vnum);
					secondAwakeSlot[i].Initialize(charinfo);
				}
			}

			// When target is the chain's first entry, the first frame is highlighted and the
			// second is dimmed with its disable overlay and info button. The inactive name label
			// borrows slot 0's display name gradient.
			if (target.vnum == awakeInfo[0].vnum)
			{
				firstFrame.SetActive(true);
				secondFrame.SetActive(false);				
				secondDisable.SetActive(true);
                second_awakeInfoButton.SetActive(true);

				firstAwakenLabel.color = ConvertColor(onAwakenColor);
				secondAwakenLabel.color = ConvertColor(offAwakenColor);

                firstAwakenNameLabel.gradientTop = ConvertColor(onAwakenNameTopColor);
                firstAwakenNameLabel.gradientBottom = ConvertColor(onAwakenNameBotColor);
                secondAwakenNameLabel.gradientTop = secondAwakeSlot[0].displayName.gradientTop;
                secondAwakenNameLabel.gradientBottom = secondAwakeSlot[0].displayName.gradientBottom;                
			}
			else
			{
                // Otherwise the second frame is highlighted; only when target is exactly the
                // second entry do the base disable overlay and the second info button show.
                if (target.vnum == awakeInfo[1].vnum)
                {
                    baseDisable.SetActive(true);
                    second_awakeInfoButton2.SetActive(true);
                }
            
				firstFrame.SetActive(false);
				secondFrame.SetActive(true);

				firstAwakenLabel.color = ConvertColor(offAwakenColor);
				secondAwakenLabel.color = ConvertColor(onAwakenColor);

                firstAwakenNameLabel.gradientTop = secondAwakeSlot[0].displayName.gradientTop;
                firstAwakenNameLabel.gradientBottom = secondAwakeSlot[0].displayName.gradientBottom;
                secondAwakenNameLabel.gradientTop = ConvertColor(onAwakenNameTopColor);
                secondAwakenNameLabel.gradientBottom = ConvertColor(onAwakenNameBotColor);                
            }

			// AwakeDest 0 means no further awakening, so a message replaces the gem list.
			if (target.proto.AwakeDest == 0)
			{
                cantAwakeLabel.gameObject.SetActive(true);
                gemGrid.gameObject.SetActive(false);
            }
			else
			{
                cantAwakeLabel.gameObject.SetActive(false);
                gemGrid.gameObject.SetActive(true);
            }
		}
		else
		{
            isFirstAwaken = true;

			// 아직 첫각성에 성공하지 않은 상태
			firstAwake.SetActive(true);

			for (int i = 0; i < firstAwakeSlot.Length; i++)
			{
				if (awakeInfo.Length - 1 < i)
				{
					firstAwakeSlot[i].Initialize(target);
				}
				else
				{
					CharacterInformation charinfo = GetAwakeCharInfo(target, awakeInfo[i].vnum);
					firstAwakeSlot[i].Initialize(charinfo);
				}
			}

			if (target.proto.AwakeDest == 0)
			{
                cantAwakeLabel.gameObject.SetActive(true);
                gemGrid.gameObject.SetActive(false);
			}
			else
			{
                cantAwakeLabel.gameObject.SetActive(false);
                // The first-awakening info button shows only when an awakening is possible.
                first_awakeInfoButton.SetActive(true);
                gemGrid.gameObject.SetActive(true);
            }
		}

        // Removes the gem slots cloned by an earlier call, keeping the template.
        GemSlot[] gemSlots = gemGrid.GetComponentsInChildren<GemSlot>();

        foreach(GemSlot slot in gemSlots)
        {
            if (slot == baseGemSlot)
                continue;

            // Destroy only takes effect at the end of the frame, so the old slot is renamed and
            // deactivated now to remove it from view before the grid is repositioned.
            slot.gameObject.name = "DELETED";
            slot.gameObject.SetActive(false);
            Destroy(slot.gameObject);
        }

        // The template is active only while clones are made, then hidden again below.
        baseGemSlot.gameObject.SetActive(true);

        foreach(CSDataLibrary.CHeroAwakeData data in target.proto.awakeDatas)
        {
            // Entries with GemType 0 get no slot.
            if (data.GemType == 0)
                continue;

            GameObject slot = baseGemSlot.gameObject.MakeClone();
            GemSlot gemSlot = slot.GetComponent<GemSlot>();
            gemSlot.Initialize(data.GemType, data.Grade, data.Amount);
        }

        baseGemSlot.gameObject.SetActive(false);

        gemGrid.Reposition();

		// Named heroes cost 100000 and others 50000, matching the gold check in StartAwakeProcess,
		// so both must change together. N0 inserts the culture's group separators, and replacing
		// '.' with ',' yields 100,000 even where grouping uses dots.
		price.text = string.Format("{0:N0}", (targetInfo.IS_NAMED ? 100000 : 50000)).Replace('.', ',');
	}

	/// <summary>
	/// Builds a new object with the given vnum and target's stars, level, trans level, six item
	/// slots and skill levels, so each chain entry is previewed with the hero's current progress;
	/// all other fields keep their defaults.
	/// </summary>
	private CharacterInformation GetAwakeCharInfo(CharacterInformation target, int vnum)
	{
		return new CharacterInformation()
		{
			vnum = vnum,
			star_rate = target.star_rate,
			level = target.level,
			trans_level = target.trans_level,
			itemSlot0 = target.itemSlot0,
			itemSlot1 = target.itemSlot1,
			itemSlot2 = target.itemSlot2,
			itemSlot3 = target.itemSlot3,
			itemSlot4 = target.itemSlot4,
			itemSlot5 = target.itemSlot5,
			skill_level_0 = target.skill_level_0,
			skill_max_level_0 = target.skill_max_level_0,
			skill_level_1 = target.skill_level_1,
			skill_max_level_1 = target.skill_max_level_1,
			skill_level_2 = target.skill_level_2,
			skill_max_level_2 = target.skill_max_level_2
		};	
	}

	/// <summary>
	/// Maps 0-255 channels to Unity's 0-1 range; for example, 255 becomes 1 and 120 becomes about
	/// 0.47.
	/// </summary>
	protected Color ConvertColor(Color color)
	{
		return new Color(color.r / 255f, color.g / 255f, color.b / 255f);
	}

	/// <summary>
	/// Reads the maximum skill levels for the clicked hero's vnum and clamps the current levels to
	/// them before opening the info popup, editing the slot's object in place. Nothing opens if the
	/// slot has no info or the table has no entry.
	/// </summary>
	public void OnDestHeroClick(HeroSlot slot)
	{
		CharacterInformation info = slot.GetCharacterInformation();

		if (info == null)
			return;

		SSkillLevelInfo skillinfo = GameDataTable.Instance().GetSkillSlotInfo(info.vnum);

		if (skillinfo == null)
			return;

		info.skill_max_level_0 = skillinfo.active_max_0;
		info.skill_max_level_1 = skillinfo.active_max_1;
		info.skill_max_level_2 = skillinfo.active_max_2;

		if (info.skill_level_0 > info.skill_max_level_0)
		{
			info.skill_level_0 = info.skill_max_level_0;
		}

		if (info.skill_level_1 > info.skill_max_level_1)
		{
			info.skill_level_1 = info.skill_max_level_1;
		}

		if (info.skill_level_2 > info.skill_max_level_2)
		{
			info.skill_level_2 = info.skill_max_level_2;
		}

		invScript.OpenHeroInfoPopup(info);
	}

	public void OnAwake()
	{
		StartCoroutine(StartAwakeProcess());
	}
    
	protected virtual IEnumerator StartAwakeProcess()
	{
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();

        // Target, material and gold checks all run before the confirmation prompt; each failure
        // shows a message and ends the coroutine.
        if (targetInfo == null || targetInfo.proto.AwakeDest == 0)
		{
            yield return MessageBox.ShowOk("Text_CantAwake", delegate(bool result) { });
			yield break;
		}

		// AWAKE 재료 확인하기
        if(targetInfo.CAN_AWAKE == false)
        {
            yield return MessageBox.ShowOk("Text_AwakeNotEnoughMaterial", delegate(bool result) { });
			yield break;
        }
        // 가격 확인하기
		if (UserDataManager.Instance().userinfo.gold < (targetInfo.IS_NAMED ? 100000 : 50000))
		{
            yield return MessageBox.ShowOk("Text_Awake_NotEnoughMoney", delegate(bool result) { });
			yield break;
		}

        // 한번더 확인하기 ( 재료는 안돌아옴. )
		bool bCancel = false;
        // The dialog's result is stored in bCancel; a true result ends the coroutine before any
        // request is sent.
        yield return MessageBox.ShowYesNo("Text_FusionMaterialDelete", delegate(bool result) { bCancel = result; }, "Text_OK", "Text_Cancel");
	
		if (bCancel)
            yield break;
        
        long resultHeroUID = 0;
        AwakenEffectScript awaken = null;

        // The effect is created only on the world map and only when a prefab is assigned;
        // otherwise awaken stays null and the later effect steps are skipped.
        if (worldMapScript != null)
        {
            if (AwakenEffectPrefab)
            {
                GameObject openCastle = Instantiate(AwakenEffectPrefab) as GameObject;
                awaken = openCastle.GetComponent<AwakenEffectScript>();

                if (awaken)
                {
                    CSDataLibrary.CHeroData awakeHero = GameDataTable.Instance().GetHeroInfo(targetInfo.proto.AwakeDest);
                    awaken.Initialize(targetInfo.proto, awakeHero);
                }

                openCastle.SetActive(true);
            }
        }
        
		// Waits for the request coroutine; resultHeroUID stays 0 if the callback never runs.
		yield return StartCoroutine(UserDataManager.Instance().AwakeHero(targetInfo.id, delegate(long result_hero) { resultHeroUID = result_hero; }));
        
        if (awaken)
        {
            // Checked once per frame after the server reply, so the effect starts only when it
            // reports ready.
            while (awaken.IsReady == false)
            {
                yield return null;
            }

            awaken.OnStart();
        }
       
		// An unknown id stops here, without refreshing the panel or the inventory.
		if (!UserDataManager.Instance().charInfo.ContainsKey(resultHeroUID))
			yield break;

		targetInfo = UserDataManager.Instance().charInfo[resultHeroUID];
		
        Initialize(targetInfo);

		UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_Awaken, Vector3.zero);

        invScript.RefreshHeroInventory(null, true, true, false);

		// Only heroes with 3 or more stars are announced in chat.
		if (targetInfo.star_rate >= 3)
        {
			// 채팅으로 출력하기
			ChatManager.Instance().SendHeroAwaken(targetInfo);
        }
    }

	/// <summary>
	/// On the world map, closes the inventory, releases its prefab and opens crafting with a return
	/// target and the selected hero. Otherwise it defers to the current result screen if there is
	/// one, and does nothing when neither exists.
	/// </summary>
	public void OnCraft()
	{
        WorldMapScript worldMapScript = UtilFunctions.GetWorldMapScript();

        if (worldMapScript != null)
        {
            WorldInventoryScript mScript = GetComponentInParent<WorldInventoryScript>();
            UILoadManager.Instance().Close(mScript.gameObject);
            UtilFunctions.GetPrefabLoadManager().Release(WorldMapScript.inventoryAssetName);
            worldMapScript.OpenCraft(CraftScript.BackTo.HeroAwakeInventory, mScript.SelectedCharacterID);
        }
        else if (ResultScript.Current != null)
        {
            ResultScript.Current.OnCraft();
        }
    }

    /// <summary>
    /// Passes both slots' information to the compare panel, which leaves its contents unchanged if
    /// either is null.
    /// </summary>
    public void OnCompareAwakeInfo(HeroSlot baseSlot , HeroSlot resultSlot)
    {
        heroAwakeCompareScript.gameObject.SetActive(true);
        heroAwakeCompareScript.Initialize(baseSlot.GetCharacterInformation(), resultSlot.GetCharacterInformation());
    }
}
