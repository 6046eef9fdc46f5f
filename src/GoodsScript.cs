/*
 * Fills one shop goods cell from a ShopItemInformation and keeps its reward icon updated.
 * Initialize branches on the package status. A locked package shows only its unlock price and lock
 * overlays. Every other status, sold out included, shows the sale price and one reward display
 * chosen by the reward type. Scroll rewards load their icon through the shared texture loader,
 * which may not hold it yet. The pending path is therefore kept in etc_iconpath, and Update polls
 * UpdateEtcTexture until the texture arrives.
 */
using UnityEngine;
using CSDataLibrary;
using CSConstLibrary;
using LitJson;
using CSProtocol;
using CSCommonlib;

public class GoodsScript : MonoBehaviour
{
	public GameObject Disable;
    public GameObject Lock;
    public GameObject LockDisable;
    public GameObject SoldOut;

	public GameObject SellContainer;
	public GameObject PriceGold;
	public GameObject PriceCash;
	public GameObject PriceFriendship;
	public UILabel PriceGoldLabel;
	public UILabel PriceCashLabel;
	public UILabel PriceFriendshipLabel;
	
    public GameObject UnlockPriceGold;
    public GameObject UnlockPriceCash;
    public GameObject UnlockPriceFriendship;
    public UILabel UnlockPriceGoldLabel;
    public UILabel UnlockPriceCashLabel;
    public UILabel UnlockPriceFriendshipLabel;

    public HeroSlot heroSlot;
    public ItemSlot itemSlot;
    public RuneSlot runeSlot;

    public UITexture etcTexture;
    public UILabel etcAmount;

    public UILabel goodsName;

    public GameObject buyBtn;
    /// <summary>
    /// Icon path still waiting on the texture loader; it is empty when nothing is pending.
    /// </summary>
    protected string etc_iconpath = string.Empty;

    public ShopItemInformation currentInfo = null;

    /// <summary>
    /// bLockDisable only matters for locked packages: when true it hides the lock and the buy
    /// button and shows the Disable overlay instead.
    /// </summary>
    public void Initialize(ShopItemInformation info, bool bLockDisable = false, int id = 0)
    {
        currentInfo = info;

        // Cleared first so a reused cell does not keep polling an icon from its previous package.
        etc_iconpath = string.Empty;
        switch(info.status)
        {
            case PACKAGE_STATUS_TYPE.LOCKED:
                {
                    GameObject obj = null;
                    UILabel label = null;
                    switch(info.package.price_type)
                    {
                        case PACKAGE_PRICE_TYPE.CASH:
                            {
								label = UnlockPriceCashLabel;
                                obj = UnlockPriceCash;
                            }break;
                        case PACKAGE_PRICE_TYPE.GOLD:
                            {
								label = UnlockPriceGoldLabel;
                                obj = UnlockPriceGold;
                            } break;
                        case PACKAGE_PRICE_TYPE.FRIENDSHIP:
                            {
								label = UnlockPriceFriendshipLabel;
                                obj = UnlockPriceFriendship;
                            } break;
                    }

                    // All three unlock price objects are hidden before the one matching the price
                    // type is shown, so a reused cell ends up showing exactly one.
                    UnlockPriceCash.SetActive(false);
                    UnlockPriceGold.SetActive(false);
                    UnlockPriceFriendship.SetActive(false);
        
                    obj.SetActive(true);

                    PriceCash.SetActive(false);
                    PriceGold.SetActive(false);
                    PriceFriendship.SetActive(false);
                
                    Lock.SetActive (!bLockDisable);
                    LockDisable.SetActive (true);

                    SellContainer.SetActive(false);

                    // Disable mirrors the buy button: it is shown exactly when the button is
                    // hidden, which is when bLockDisable is true.
                    buyBtn.SetActive(!bLockDisable);
                    Disable.SetActive(!buyBtn.activeSelf);

					// The unlock price is shown as the raw number, unlike the sale price below,
					// which goes through GetMoneyUnit.
					label.text = info.package.price.ToString();
                    goodsName.text = null;
                }break;
            default:
                {
					GameObject obj = null;
					UILabel label = null;

					switch(info.package.price_type)
					{
					case PACKAGE_PRICE_TYPE.CASH :
					{
						label = PriceCashLabel;
						obj = PriceCash;
					}break;
					case PACKAGE_PRICE_TYPE.GOLD :
					{
						label = PriceGoldLabel;
						obj = PriceGold;
					}break;
					case PACKAGE_PRICE_TYPE.FRIENDSHIP :
					{
						label = PriceFriendshipLabel;
						obj = PriceFriendship;
					}break;
					}

					PriceCash.SetActive(false);
					PriceGold.SetActive(false);
					PriceFriendship.SetActive(false);

                    obj.SetActive(true);

                    Lock.SetActive (false);
                    LockDisable.SetActive (false);
                    buyBtn.SetActive(true);
                    
                    UnlockPriceCash.SetActive(false);
                    UnlockPriceGold.SetActive(false);
                    UnlockPriceFriendship.SetActive(false);

					SellContainer.SetActive(true);
					Disable.SetActive(false);

					// Sold out packages keep the sale layout but hide the price icon and show the
					// sold out marker.
					SoldOut.SetActive( info.status == PACKAGE_STATUS_TYPE.SOLDOUT );
					if ( info.status == PACKAGE_STATUS_TYPE.SOLDOUT )
						obj.SetActive( false );

					label.text = UtilFunctions.GetMoneyUnit( info.package.price );

                    bool hero = false;
                    bool item = false;
                    bool rune = false;
                    bool etc = false;
                    int amount = 0;

                    // For scrolls the key becomes this prefix plus the enum name, for example
                    // TextCommonEtc_RARE_SCROLL.
                    string goodsNameKey = "TextCommonEtc_";

                    // One flag is set for a hero, item, rune or scroll reward. Any other reward
                    // type leaves all four displays hidden and leaves goodsName unchanged.
                    switch(info.package.type)
                    {
                        case REWARD_TYPE.HERO:
                            {
                                hero = true;
                            }break;
                        case REWARD_TYPE.ITEM:
                            {
                                item = true; 
                            }break;
                        case REWARD_TYPE.RUNE:
                            {
                                rune = true;
                            } break;
                        case REWARD_TYPE.NORMAL_SCROLL:
                        case REWARD_TYPE.RARE_SCROLL:
                            {
                                amount = 1;
                                etc = true;
                                goodsNameKey += info.package.type.ToString();
                                goodsName.text = Localization.Get(goodsNameKey);
                            }break;
                    }

                    if(hero)
                    {
                        CSDataLibrary.CHeroData data = GameDataTable.Instance().GetHeroInfo(info.package.id);
                        heroSlot.gameObject.SetActive(true);

                        int starrank;
						int biotide;

						// value0 and value1 hold the star rank and the biotide as text. For
						// example, an empty value0 fails to parse and falls back to the hero's
						// StartStarRate, and an empty value1 falls back to 1.
						if( int.TryParse( info.package.value0, out starrank ) == false )
							starrank = data.StartStarRate;
						if( int.TryParse( info.package.value1, out biotide ) == false )
							biotide = 1;

						heroSlot.Initialize(info.package.id, biotide, starrank );

                        CharacterInformation chInfo = heroSlot.GetCharacterInformation();
                        // The name is read from the slot's character data after the slot is
                        // initialized, then passed through Localization.
                        goodsName.text = Localization.Get(chInfo.proto.NAME);
                    }
                    else
                    {
                        heroSlot.gameObject.SetActive(false);
                    }

                    if(item)
                    {
						itemSlot.gameObject.SetActive(true);
						itemSlot.Initialize((BaseInformation)info.package.info.ToItemInfo());
						goodsName.text = itemSlot.CurrentInfo.ITEM_NAME;
                    }
                    else
                    {
                        itemSlot.gameObject.SetActive(false);
                    }

                    if(rune)
                    {
                        runeSlot.gameObject.SetActive(true);
						runeSlot.Initialize((BaseInformation)info.package.info.ToRuneInfo());
						goodsName.text = runeSlot.CurrentInfo.RUNE_NAME;
                    }
                    else
                    {
                        runeSlot.gameObject.SetActive(false);
                    }

                    if(etc)
                    {
                        etcTexture.gameObject.SetActive(true);
                        string iconpath = GameDataTable.Instance().GetRewardIconPath(info.package.type, "1", "0", false);
                        LoadFaceIcons texLoader = UtilFunctions.GetTextureLoader();
                        // The icon is requested now and read later. etcAmount and the pending path
                        // are only set when a path exists.
                        if (string.IsNullOrEmpty(iconpath) == false)
                        {
                            texLoader.RequestIcon(iconpath);
                            etcAmount.text = "x " + amount.ToString();
                            etc_iconpath = iconpath;
                        }
                        // Tries the texture at once, so an icon the loader already holds appears
                        // without waiting a frame.
                        UpdateEtcTexture();
                    }
                    else
                    {
                        etcTexture.gameObject.SetActive(false);
                    }
                }break;
        }
    }

    /// <summary>
    /// Assigns the pending icon once the loader returns it, then clears the path, which ends the
    /// polling. A null result leaves the path in place for the next frame.
    /// </summary>
    void UpdateEtcTexture()
    {
        LoadFaceIcons texLoader = UtilFunctions.GetTextureLoader();
        if (string.IsNullOrEmpty(etc_iconpath) == false)
        {
            UnityEngine.Texture retIcon = texLoader.GetIcon(etc_iconpath);
            if (retIcon != null)
            {
                etcTexture.mainTexture = retIcon;
                etc_iconpath = string.Empty;
            }
        }
    }

    /// <summary>
    /// Runs every frame so an icon requested in Initialize is picked up whenever the loader
    /// finishes.
    /// </summary>
    void Update()
    {
        UpdateEtcTexture();
    }
}
