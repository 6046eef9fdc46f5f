/*
 * Fills one entry of a mileage reward list. Initialize stores a MileageData row, then SpriteInit
 * picks and sizes the icon and LabelUpdate writes the title, and both read only that stored row,
 * so Initialize must run before either. Icon and title depend on the first reward (reward_0)
 * alone, while TypeCounting scans all six reward slots of the row to supply the number that some
 * titles show.
 */
using UnityEngine;

public class MileageRewardSlotScript : MonoBehaviour
{
    /// <summary>
    /// Row shown by this entry; it is null until Initialize runs, and SpriteInit, LabelUpdate and
    /// TypeCounting all dereference it.
    /// </summary>
    protected MileageData Info;

    public UILabel Title;
    public UISprite IconSprite;

    public void Initialize(MileageData Data)
    {
        Info = Data;
        SpriteInit();
        LabelUpdate();
    }

    public void SpriteInit()
    {
        // Only the icon is optional; without IconSprite the entry still gets its title from
        // LabelUpdate.
        if (IconSprite)
        {
            // The sprite name comes from the first reward's type and both of its values, passed
            // along with the string form of the atlas currently assigned to IconSprite.
            string SpriteName = UtilFunctions.GetRewardSpriteName(Info.reward_0_type, Info.reward_0_value_0, Info.reward_0_value_1,
                                                                    IconSprite.atlas.ToString());
            IconSprite.spriteName = SpriteName;
            IconSprite.MakePixelPerfect();
            // Native size is set first, so GetSpriteResize starts from the sprite's pixel size,
            // with 54 as its size argument.
            Vector2 Resize = UtilFunctions.GetSpriteResize(IconSprite.localSize, 54f);
            IconSprite.SetDimensions((int)Resize.x, (int)Resize.y);

            // These fixed sizes are applied after the general resize; later SetDimensions calls
            // override earlier ones, so the reward-type sizes below win over these name-based ones
            // when both match.
            if (SpriteName == "SKILLCHIC" || SpriteName == "MAXCHIC")
            {
                IconSprite.SetDimensions(44, 60);
            }
            else if (SpriteName == "NARSEER")
            {
                IconSprite.SetDimensions(54, 54);
            }

            // Example: a CASH reward ends at 72 by 50 whatever the name check set, while a HERO
            // reward whose sprite name is NARSEER keeps 54 by 54, because no type branch follows
            // for HERO.
            if (Info.reward_0_type == CSDataLibrary.REWARD_TYPE.EVENT_SCROLL ||
                Info.reward_0_type == CSDataLibrary.REWARD_TYPE.JOB_SCROLL ||
                Info.reward_0_type == CSDataLibrary.REWARD_TYPE.SELECT_SCROLL ||
                Info.reward_0_type == CSDataLibrary.REWARD_TYPE.RARE_SCROLL)
            {
                IconSprite.SetDimensions(36, 54);
            }
            else if (Info.reward_0_type == CSDataLibrary.REWARD_TYPE.CASH)
            {
                IconSprite.SetDimensions(72, 50);
            }
            else if (Info.reward_0_type == CSDataLibrary.REWARD_TYPE.SOUL_COIN)
            {
                IconSprite.SetDimensions(54, 54);
            }
            else if (Info.reward_0_type == CSDataLibrary.REWARD_TYPE.KEY)
            {
                IconSprite.SetDimensions(62, 67);
            }
        }
    }

    /// <summary>
    /// Title text depends on the first reward's type and, for HERO and EVENT_SCROLL, on its exact
    /// value_0 string; unmatched values and unlisted types leave Title.text unchanged.
    /// </summary>
    public void LabelUpdate()
    {
        int Count = 0;
        switch (Info.reward_0_type)
        {
            case CSDataLibrary.REWARD_TYPE.HERO:
                if (Info.reward_0_value_0 == "801500")
                {
                    // Counts how many of the row's six value_0 fields equal this string, so a row
                    // listing it in three slots shows 3.
                    TypeCounting(MileageData.DATATYPE.VALUE0, "801500", out Count);
                    Title.text = Localization.Format("Text_Mileage_Reward_SkillChic", Count);
                }
                else if (Info.reward_0_value_0 == "080100" || Info.reward_0_value_0 == "080200" ||
                           Info.reward_0_value_0 == "080300" || Info.reward_0_value_0 == "080400" || Info.reward_0_value_0 == "080500")
                {
                    Title.text = Localization.Format("Text_Mileage_Reward_Narserr", 1);
                }
                else if (Info.reward_0_value_0 == "815500")
                {
                    Title.text = Localization.Format("Text_Mileage_Reward_TransChic_4", 1);
                }
                else if (Info.reward_0_value_0 == "816500")
                {
                    Title.text = Localization.Format("Text_Mileage_Reward_TransChic_5", 1);
                }
                else if (Info.reward_0_value_0 == "801400")
                {
                    Title.text = Localization.Format("Text_Mileage_Reward_DarkSkillChic", 1);
                }
                break;

            case CSDataLibrary.REWARD_TYPE.ITEM:
                // Counts the value_0 fields equal to the literal "NONE" across the six slots, and
                // that count is the number formatted into the title.
                TypeCounting(MileageData.DATATYPE.VALUE0, "NONE", out Count);
                Title.text = Localization.Format("Text_Mileage_Reward_Item6", Count);
                break;

            case CSDataLibrary.REWARD_TYPE.SOUL_COIN:
                // int.Parse throws FormatException when value_0 is not a plain integer string.
                Title.text = Localization.Format("Text_Mileage_Reward_SoulCoin", int.Parse(Info.reward_0_value_0));
                break;

            case CSDataLibrary.REWARD_TYPE.EVENT_SCROLL:
                if (Info.reward_0_value_0 == "4")
                {
                    Title.text = Localization.Get("Text_Mileage_Reward_4StarSummon");
                }
                else if (Info.reward_0_value_0 == "5")
                {
                    Title.text = Localization.Get("Text_Mileage_Reward_5StarSummon");
                }
                break;

            case CSDataLibrary.REWARD_TYPE.JOB_SCROLL:
                Title.text = Localization.Get("Text_Mileage_Reward_4StarJobSelect");
                break;

            case CSDataLibrary.REWARD_TYPE.SELECT_SCROLL:
                Title.text = Localization.Get("Text_Mileage_Reward_4StarSelect");
                break;

            case CSDataLibrary.REWARD_TYPE.EXP2X:
                // Value_0 is divided by 1400 with integer division, so "2800" shows 2 and "2000"
                // shows 1.
                int count = int.Parse(Info.reward_0_value_0);
                count = count / 1400;
                Title.text = Localization.Format("Text_Mileage_Reward_Exp", count);
                break;
            case CSDataLibrary.REWARD_TYPE.CASH:
                Title.text = Localization.Format("Text_Mileage_Reward_Cash", int.Parse(Info.reward_0_value_0));
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Count starts at zero and rises by one per matching slot, so it ranges from 0 to 6. TYPE
    /// compares each slot's enum name through ToString, VALUE0 and VALUE1 compare strings exactly,
    /// and any other DATATYPE leaves the count at 0.
    /// </summary>
    public void TypeCounting(MileageData.DATATYPE type, string value, out int Count)
    {
        Count = 0;

        if (type == MileageData.DATATYPE.TYPE)
        {
            if (Info.reward_0_type.ToString() == value)
                Count++;
            if (Info.reward_1_type.ToString() == value)
                Count++;
            if (Info.reward_2_type.ToString() == value)
                Count++;
            if (Info.reward_3_type.ToString() == value)
                Count++;
            if (Info.reward_4_type.ToString() == value)
                Count++;
            if (Info.reward_5_type.ToString() == value)
                Count++;
        }

        else if (type == MileageData.DATATYPE.VALUE0)
        {
            if (Info.reward_0_value_0 == value)
                Count++;
            if (Info.reward_1_value_0 == value)
                Count++;
            if (Info.reward_2_value_0 == value)
                Count++;
            if (Info.reward_3_value_0 == value)
                Count++;
            if (Info.reward_4_value_0 == value)
                Count++;
            if (Info.reward_5_value_0 == value)
                Count++;
        }
        else if (type == MileageData.DATATYPE.VALUE1)
        {
            if (Info.reward_0_value_1 == value)
                Count++;
            if (Info.reward_1_value_1 == value)
                Count++;
            if (Info.reward_2_value_1 == value)
                Count++;
            if (Info.reward_3_value_1 == value)
                Count++;
            if (Info.reward_4_value_1 == value)
                Count++;
            if (Info.reward_5_value_1 == value)
                Count++;
        }

    }

}
