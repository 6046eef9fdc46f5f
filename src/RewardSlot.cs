/*
 * Displays one reward as an icon, an amount label and a star rating, and opens a detail popup when
 * RewardInfoPopup is called. Each Initialize overload stores the reward type and its two value
 * strings, makes rewardInfo hold the same triple, works out the icon path and amount, and ends in
 * CommonInitialize, which draws everything. The icon is requested from the shared texture loader,
 * and Update keeps polling until a texture arrives. GET_HERO, GET_ITEM and GetNewItemInformation
 * build display data from the stored values.
 */
using UnityEngine;
using CSDataLibrary;

public class RewardSlot : MonoBehaviour {
	public UITexture rewardIcon;
	public GameObject StarContainer;
	public GameObject[] Stars;
	public UISprite StarSprite_Normal;
	public UISprite StarSprite_Awake1;
	public UISprite StarSprite_Awake2;

	public GameObject heroPopupPrefab;
	public GameObject itemPopupPrefab;
	public GameObject runePopupPrefab;
	public GameObject etcPopupPrefab;
	public GameObject randomPopupPrefab;
	
	public UILabel amountLabel;   // 보상 수량이 존재할 경우

	/// <summary>
	/// After any Initialize call, rewardValue0 and rewardValue1 mirror rewardInfo's RewardType02
	/// and RewardType03.
	/// </summary>
	protected CSDataLibrary.REWARD_TYPE rewardType;
	protected string rewardValue0, rewardValue1;
	protected string path;
	protected int amount;
	/// <summary>
	/// Only the CWorldDropData overload sets this; the other overloads keep whatever an earlier
	/// call left here.
	/// </summary>
	protected WORLD_TYPE Worldtype;
	protected CWorldDropData rewardInfo;
	protected bool bMailMode;
	
	public bool IS_HERO {
		get { return rewardType == CSDataLibrary.REWARD_TYPE.HERO; }
	}
	
	public bool IS_ITEM {
		get { return rewardType == CSDataLibrary.REWARD_TYPE.ITEM; }
	}
	
	public bool IS_RUNE {
		get { return rewardType == CSDataLibrary.REWARD_TYPE.RUNE; }
	}

	public bool IS_GRINDER {
		get { return rewardType == CSDataLibrary.REWARD_TYPE.GRINDER; }
	}

	public bool IS_RANDOM {
		get { return rewardType == CSDataLibrary.REWARD_TYPE.RANDOM; }
	}

	public void Initialize(CWorldDropData rewardInfo, WORLD_TYPE worldtype)
	{
		// Stored before the inner call so its match check finds the same triple and keeps this
		// object. Its RewardMaxValue is then read by the EXAM amount label and the GET_HERO level.
		this.rewardInfo = rewardInfo;
		Worldtype = worldtype;
		
		Initialize( rewardInfo.RewardType01, rewardInfo.RewardType02, rewardInfo.RewardType03, false);
	}

	public void Initialize( CSDataLibrary.REWARD_TYPE reward, string value0, string value1, bool bMail = false )
	{
		bMailMode = bMail;
		rewardType = reward;
		rewardValue0 = value0;
		rewardValue1 = value1;
		
		// rewardInfo is rebuilt unless it already holds these three values, so a reused slot
		// never keeps an earlier reward.
		if (rewardInfo == null || rewardInfo.RewardType01 != reward || rewardInfo.RewardType02 != value0 || rewardInfo.RewardType03 != value1) {
			rewardInfo = new CWorldDropData();
			rewardInfo.RewardType01 = reward;
			rewardInfo.RewardType02 = value0;
			rewardInfo.RewardType03 = value1;
		}
		
		// Here the amount comes from the data table, while the string overload takes it from its
		// value argument.
		path = GameDataTable.Instance().GetRewardIconPath(reward, value0, value1, bMail);
		amount = GameDataTable.Instance().GetRewardAmount(reward, value0, value1);

		CommonInitialize();
	}
	
	public void Initialize( CSDataLibrary.REWARD_TYPE type1, string type2, string type3, string value )
	{
		bMailMode = false;
		rewardType = type1;
		rewardValue0 = type2;
		rewardValue1 = type3;

		if (rewardInfo == null || rewardInfo.RewardType01 != type1 || rewardInfo.RewardType02 != type2 || rewardInfo.RewardType03 != type3) {
			rewardInfo = new CWorldDropData();
			rewardInfo.RewardType01 = type1;
			rewardInfo.RewardType02 = type2;
			rewardInfo.RewardType03 = type3;
		}
		
		LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
		
		path = GameDataTable.Instance().GetRewardIconPath( type1, type2, type3 );
		
		// A null or empty value counts as one; any other text must parse as an integer, or
		// int.Parse throws.
		if( value == null || value == string.Empty ) amount = 1;
		else amount = int.Parse( value );

		CommonInitialize();
	}
	
	public void CommonInitialize(bool forcedShowAmount = false, bool forcedPrefixX = false )
	{
		LoadFaceIcons loader = UtilFunctions.GetTextureLoader();

		// A NONE reward gets its BoxCollider turned off, when it has one.
		if (rewardType == CSDataLibrary.REWARD_TYPE.NONE) {
			BoxCollider col = GetComponent<BoxCollider>();
			if (col) {
				col.enabled = false;
			}
		}
		
		// AmountLabel은 실제 임의의 숫자를 제시하거나 기획된 이펙트의 수량을 보여줘야 하는 경우 쳐두면 되는 항목이다. 복잡하게 사용되지 않도록 텍스트 형태로 잡도록 한다.
		if (amountLabel != null) {
			amountLabel.enabled = true;
			
			// The branches are checked in order: forced amount, the EXP2X localized text, the EXAM
			// world max value, cash outside ADVENT as a bare number, then "X n" for amounts above
			// one. Gold 500 shows "X 500", cash 300 shows "300", and an amount of 1 hides the
			// label.
			if (forcedShowAmount) {
				amountLabel.enabled = true;
				// 수량이 강제된 경우 "X 1"의 형태로 처리된도록 한다.
				amountLabel.text = "X " + amount.ToString();
			}
			else if (rewardType == CSDataLibrary.REWARD_TYPE.EXP2X) {
				amountLabel.text = Localization.Get("Text_EXP2X_" + rewardValue0);
			}
			else if (Worldtype == WORLD_TYPE.EXAM) {
				amountLabel.text = rewardInfo.RewardMaxValue.ToString();
			}
			else if(rewardType == CSDataLibrary.REWARD_TYPE.CASH && Worldtype != WORLD_TYPE.ADVENT)
			{
				amountLabel.text = amount.ToString();
			}
			else if (amount > 1) {
				amountLabel.enabled = true;
				amountLabel.text = "X " + amount.ToString();
			}
			else {
				amountLabel.enabled = false;
			}
		}

		if( IS_HERO )
			loader.RequestHeroFace( path );
		else
			loader.RequestIcon( path );
		
		// Clearing the texture makes RewardTextureUpdate fetch the icon, now and in every Update,
		// until the loader returns one.
		if( rewardIcon != null ) {
			rewardIcon.mainTexture = null;
		}
		RewardTextureUpdate();
		
		
		bool bViewMode = false;
		int starRate = 0;
		int awaken = 0;
		if( IS_HERO ) {
			CSDataLibrary.CHeroData heroInfo = GameDataTable.Instance().GetHeroInfo(int.Parse(rewardValue0));

			// A missing, unparsable or zero star value in rewardValue1 falls back to the hero's
			// StartStarRate.
			if (!int.TryParse(rewardValue1, out starRate)) starRate = 0;
			if (starRate == 0) starRate = heroInfo.StartStarRate;

			bViewMode = true;
			awaken = heroInfo.Awaken;
		}
		else if( IS_ITEM ) {
			// For items the id is read from rewardValue1, and awaken stays 0, so items never use
			// the awakened star sprites.
			CItemPerData item = GameDataTable.Instance().GetItemPerData(int.Parse(rewardValue1));
			
			starRate = item.GetMinStar();
			bViewMode = true;
		}
		
		// Only the first available display is used: the awakened-2 sprite, the awakened-1 sprite,
		// the normal sprite, then the Stars objects. Each branch taken clears bViewMode, so later
		// ones only hide themselves. Sprite width is 16 per star, so 5 stars give 80.
		if( bViewMode && awaken == 2 && StarSprite_Awake2 != null) {
			StarSprite_Awake2.enabled = true;
			StarSprite_Awake2.width = starRate * 16;
			bViewMode = false;
		}
		else if(StarSprite_Awake2 != null)
		{
			StarSprite_Awake2.enabled = false;
		}
		
		if( bViewMode && awaken == 1 && StarSprite_Awake1 != null) {
			StarSprite_Awake1.enabled = true;
			StarSprite_Awake1.width = starRate * 16;
			bViewMode = false;
		}
		else if(StarSprite_Awake1 != null)
		{
			StarSprite_Awake1.enabled = false;
		}
		
		if( bViewMode && StarSprite_Normal != null) {
			StarSprite_Normal.enabled = true;
			StarSprite_Normal.width = starRate * 16;
			bViewMode = false;
		}
		else if (StarSprite_Normal != null)
		{
			StarSprite_Normal.enabled = false;
		}
		
		if (bViewMode && Stars != null) {
			if (StarContainer != null) {
				StarContainer.SetActive(true);
			}

			// Handles at most six star objects and switches on the first starRate of them;
			// starRate 4 shows Stars[0] to Stars[3].
			for( int i = 0; i < 6; ++i ) {
				if( Stars.Length > i && Stars[i] != null ) {
					if( i < starRate )
					{
						Stars[i].SetActive( true );
					}
					else {
						Stars[i].SetActive( false );
					}
				}
			}
		}
		else if (Stars != null) {
			// 만약 별도 있는데 비활성화될 필요가 있는 경우 숨기도록 한다.
			if (StarContainer != null) {
				StarContainer.SetActive(false);
			}

			// Rewards that are neither heroes nor items, and rewards whose stars went to a sprite,
			// hide every star object.
			for (int i = 0; i < Stars.Length; ++i) {
				if (Stars[i] != null) {
					Stars[i].SetActive(false);
				}
			}
		}
	}
	
	// 보상 정보를 보여주도록 한다.
	public void RewardInfoPopup()
	{
		// Each branch clones its prefab under the UI root and copies the prefab's local position,
		// rotation and scale. Setting transform.parent keeps the world pose, so those local values
		// would otherwise change.
		if( IS_HERO ) {
			GameObject clone = UtilFunctions.MakeClone( heroPopupPrefab );
			clone.SetActive( true );
			clone.transform.parent = UtilFunctions.GetUIRoot().transform;
			clone.transform.localPosition = heroPopupPrefab.transform.localPosition;
			clone.transform.localRotation = heroPopupPrefab.transform.localRotation;
			clone.transform.localScale = heroPopupPrefab.transform.localScale;
			
			CommonHeroPopup popup = clone.GetComponent<CommonHeroPopup>();
			CharacterInformation charInfo = GET_HERO;
			popup.Initialize( charInfo );
		}
		else if( IS_ITEM ) {
			GameObject clone = UtilFunctions.MakeClone( itemPopupPrefab );
			clone.SetActive( true );
			clone.transform.parent = UtilFunctions.GetUIRoot().transform;
			clone.transform.localPosition = itemPopupPrefab.transform.localPosition;
			clone.transform.localRotation = itemPopupPrefab.transform.localRotation;
			clone.transform.localScale = itemPopupPrefab.transform.localScale;
			
			ItemDropInfoScript duties = clone.GetComponent<ItemDropInfoScript>();
			duties.Initialize( rewardInfo );
		}
		else if( IS_RUNE ) {
			GameObject clone = UtilFunctions.MakeClone( runePopupPrefab );
			clone.SetActive( true );
			clone.transform.parent = UtilFunctions.GetUIRoot().transform;
			clone.transform.localPosition = runePopupPrefab.transform.localPosition;
			clone.transform.localRotation = runePopupPrefab.transform.localRotation;
			clone.transform.localScale = runePopupPrefab.transform.localScale;
			
			RuneDropInfoScript duties = clone.GetComponent<RuneDropInfoScript>();
			duties.Initialize(rewardValue1);
		}
		else if(IS_RANDOM)
		{
			// Random rewards open a popup only when randomPopupPrefab is set; otherwise nothing
			// happens.
			if(randomPopupPrefab != null)
			{
				GameObject clone = UtilFunctions.MakeClone(randomPopupPrefab);
				clone.SetActive(true);
				clone.transform.parent = UtilFunctions.GetUIRoot().transform;
				clone.transform.localPosition = randomPopupPrefab.transform.localPosition;
				clone.transform.localRotation = randomPopupPrefab.transform.localRotation;
				clone.transform.localScale = randomPopupPrefab.transform.localScale;
				
				RandomDropInfoScript duties = clone.GetComponent<RandomDropInfoScript>();
				duties.Initialize(rewardValue1);
			}
		}
		else {
			// Any other type, including GRINDER, uses the generic popup, passing the type and the
			// first value.
			GameObject clone = UtilFunctions.MakeClone( etcPopupPrefab );
			clone.SetActive( true );
			clone.transform.parent = UtilFunctions.GetUIRoot().transform;
			clone.transform.localPosition = etcPopupPrefab.transform.localPosition;
			clone.transform.localRotation = etcPopupPrefab.transform.localRotation;
			clone.transform.localScale = etcPopupPrefab.transform.localScale;
			
			CommonEtcPopup popup = clone.GetComponent<CommonEtcPopup>();
			popup.Initialize( rewardType, rewardValue0 );
		}
	}
	
	/// <summary>
	/// Returns null for non-heroes. Otherwise it builds a display-only hero: id and owner 0 and
	/// empty item slots. Level comes from RewardMaxValue, or 1 when that is 0. Stars come from
	/// rewardValue1 or StartStarRate, and every skill is set to its maximum level.
	/// </summary>
	public CharacterInformation GET_HERO {
		get {
			if( !IS_HERO ) return null;
			
			CSDataLibrary.CHeroData heroInfo = GameDataTable.Instance().GetHeroInfo( int.Parse(rewardValue0) );
			
			CharacterInformation result = new CharacterInformation();
			result.vnum = heroInfo.vnum;
			result.id = 0;
			
			if (rewardInfo.RewardMaxValue != 0) {
				result.level = rewardInfo.RewardMaxValue;        // 임무보상, 공방경쟁 등의 항목이 전용 보상의 일부로 들어갈 경우를 대비한다.
			}
			else {
				result.level = 1;
			}
			
			result.exp = 0;
			
			int.TryParse( rewardValue1, out result.star_rate );
			if (result.star_rate == 0) {
				result.star_rate = heroInfo.StartStarRate;
			}

			result.owner = 0;
			result.itemSlot0 = 0;
			result.itemSlot1 = 0;
			result.itemSlot2 = 0;
			result.itemSlot3 = 0;
			
			SSkillLevelInfo levelData = GameDataTable.Instance().GetSkillSlotInfo(heroInfo.vnum);
			
			result.skill_max_level_0 = levelData.active_max_0;
			result.skill_level_0 = result.skill_max_level_0;
			
			result.skill_max_level_1 = levelData.active_max_1;
			result.skill_level_1 = result.skill_max_level_1;
			
			result.skill_max_level_2 = levelData.active_max_2;
			result.skill_level_2 = result.skill_max_level_2;
			
			result.passive_max_level = levelData.passive_max;
			result.passive_level = result.passive_max_level;
			
			result.leader_max_level = levelData.leader_max;
			result.leader_level = result.leader_max_level;
			
			return result;
		}
	}
	
	protected void Update()
	{
		RewardTextureUpdate();
	}
	
	protected void RewardTextureUpdate()
	{
		if( rewardIcon == null ) return;
		if( rewardType == CSDataLibrary.REWARD_TYPE.NONE ) return;
		
		LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
		
		// Runs only while the icon is empty, so once a texture arrives the per-frame calls do
		// nothing; the color is reset to white along with it.
		if( rewardIcon.mainTexture == null ) {
			string iconPath = GameDataTable.Instance().GetRewardIconPath( rewardType, rewardValue0, rewardValue1, bMailMode );
			
			Texture tex = null;
			if( IS_HERO ) {
				tex = loader.GetFace( iconPath );
			}
			else {
				tex = loader.GetIcon( iconPath );
			}
			rewardIcon.mainTexture = tex;
			rewardIcon.color = Color.white;
		}
	}
	
	// SET_ 계열을 ITEM만 제공했던 것을 보완하는 게터 함수로, GET_으로 표기한다.
	public CItemPerData GET_ITEM {
		get {
			if( !IS_ITEM ) return null;
			
			// RewardType03 holds the item id, the same value the star code reads from
			// rewardValue1.
			return GameDataTable.Instance().GetItemPerData( int.Parse(rewardInfo.RewardType03) );
		}
	}
	
	public NewItemInformation GetNewItemInformation {
		get {
			NewItemInformation itemInfo = new NewItemInformation();
			// RewardType02 must name an ITEM_TYPE member or be a number, or Enum.Parse throws.
			// Star rate 6 and LEGEND grade are fixed here, not read from the reward.
			itemInfo.itemType = (CSDataLibrary.ITEM_TYPE)System.Enum.Parse( typeof(CSDataLibrary.ITEM_TYPE), rewardInfo.RewardType02 );
			itemInfo.id = 0;
			itemInfo.star_rate = 6;
			itemInfo.grade = ITEM_GRADE.LEGEND;
			
			return itemInfo;
		}
	}
}
