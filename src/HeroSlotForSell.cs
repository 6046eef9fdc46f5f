/*
 * Hero slot that shows one price in gold, cash or friendship, and replays its scale tweens every
 * time it is initialized.
 */
using UnityEngine;

public class HeroSlotForSell : HeroSlot
{
    public GameObject Gold;
    public GameObject Friendship;
    public GameObject Cash;

    public UILabel GoldPrice;
    public UILabel FriendshipPrice;
    public UILabel CashPrice;
    
    /// <summary>
    /// All three are hidden first, so only the matching one shows; a type without a case leaves all
    /// three hidden.
    /// </summary>
    public void SetPrice(PACKAGE_PRICE_TYPE type, int price)
    {
        Gold.SetActive(false);
        Friendship.SetActive(false);
        Cash.SetActive(false);
        
        switch(type)
        {
            case PACKAGE_PRICE_TYPE.GOLD:
            Gold.SetActive(true);
            GoldPrice.text = price.ToString();
            break;

            case PACKAGE_PRICE_TYPE.CASH:
            Cash.SetActive(true);
            CashPrice.text = price.ToString();
            break;

            case PACKAGE_PRICE_TYPE.FRIENDSHIP:
            Friendship.SetActive(true);
            FriendshipPrice.text = price.ToString();
            break;
        }
    }
    
    public override void Initialize(BaseInformation arg)
    {
        base.Initialize(arg);

        // Each tween is rewound and played, so the scale animation runs on every Initialize, not
        // just the first.
        TweenScale []tweens = gameObject.GetComponents<TweenScale>();
        if (tweens != null)
        {
            foreach (TweenScale tween in tweens)
            {
                tween.ResetToBeginning();
                tween.PlayForward();
            }
        }
    }
}
