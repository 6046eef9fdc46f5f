/*
 * Fills one raid-reward list row from a CGuildRaidReward. Initialize stores the data, then sizes
 * the icon and sets the title, both from the reward's first entry (its type and values).
 * SpriteInit and LabelUpdate read Info without a null check, so Initialize must run before either
 * is called on its own.
 */
using UnityEngine;

public class RaidRewardListSlotScript : MonoBehaviour {
    public UILabel      Title;
    public UISprite     IconSprite;

    protected CGuildRaidReward Info;

    public void Initialize(CGuildRaidReward Data){
        this.Info = Data;
        SpriteInit();
        LabelUpdate ();
    }

    /// <summary>
    /// Sizing runs in layers. The sprite is made pixel-perfect, then resized by GetSpriteResize
    /// with 54, then given fixed sizes for certain sprite names, and last fixed sizes per reward
    /// type.
    /// </summary>
    public void SpriteInit(){
       if(IconSprite){
           string icon_sprite_name = UtilFunctions.GetRewardSpriteName(Info.reward_0_type, Info.reward_0_value_0, Info.reward_0_value_1, IconSprite.atlas.ToString());
           IconSprite.spriteName = icon_sprite_name;
            IconSprite.MakePixelPerfect();
            
            Vector2 size = UtilFunctions.GetSpriteResize(IconSprite.localSize, 54);
            IconSprite.SetDimensions((int)size.x, (int)size.y);
            
            if( icon_sprite_name == "SKILLCHIC" 
                    || icon_sprite_name == "MAXCHIC" )
            {
                IconSprite.SetDimensions(44, 60);
            }
            else if(icon_sprite_name == "NARSEER")
            {
                IconSprite.SetDimensions(54, 54);
            }

            // This chain runs after the sprite-name checks, so a type match wins. For example, a
            // CASH reward ends at 72 by 50 whatever its sprite name, while types not listed keep
            // the earlier size.
            if(Info.reward_0_type == CSDataLibrary.REWARD_TYPE.EVENT_SCROLL
                    || Info.reward_0_type == CSDataLibrary.REWARD_TYPE.JOB_SCROLL
                    || Info.reward_0_type == CSDataLibrary.REWARD_TYPE.SELECT_SCROLL
                    || Info.reward_0_type == CSDataLibrary.REWARD_TYPE.RARE_SCROLL)
            {
                IconSprite.SetDimensions(36, 54);
            }
            
            else if(Info.reward_0_type == CSDataLibrary.REWARD_TYPE.CASH)
            {
                IconSprite.SetDimensions(72, 50);
            }
            else if(Info.reward_0_type == CSDataLibrary.REWARD_TYPE.SOUL_COIN)
            {
                IconSprite.SetDimensions(54, 54);
            }
            else if(Info.reward_0_type == CSDataLibrary.REWARD_TYPE.KEY)
            {
                IconSprite.SetDimensions(62, 67);
            }
            else if(Info.reward_0_type == CSDataLibrary.REWARD_TYPE.GOLD)
            {
                IconSprite.SetDimensions(56, 50);
            }
            else if(Info.reward_0_type == CSDataLibrary.REWARD_TYPE.GRINDER)
            {
                IconSprite.SetDimensions(62, 62);
            }
        }        
    }
    
    public void LabelUpdate(){
        this.Title.text = UtilFunctions.GetRewardText(Info.reward_0_type, Info.reward_0_value_0, Info.reward_0_value_1, Info.reward_0_value_2);
    }    

}
