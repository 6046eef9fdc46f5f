/*
 * Holds grade weights and per-rune weights for one id. GetMinGrade and GetMaxGrade scan the five
 * grade values from opposite ends. Each maps the first positive value to the RUNE_GRADE whose enum
 * value matches its position, 1 for NORMAL up to 5 for LEGEND.
 */
using UnityEngine;

public class CRunePerData
{
    public int id;

    public int NORMALPerValue;
    public int MAGICPerValue;
    public int RAREPerValue;
    public int HEROICPerValue;
    public int LEGENDPerValue;

    public int Rune1PerValue;
    public int Rune2PerValue;
    public int Rune3PerValue;
    public int Rune4PerValue;
    public int Rune5PerValue;
    public int Rune6PerValue;
    public int Rune7PerValue;
    public int Rune8PerValue;
    public int Rune9PerValue;
    public int Rune10PerValue;
    public int Rune11PerValue;

    /// <summary>
    /// Example: NORMAL is 0 and MAGIC is 30, so index 1 matches first and the result is grade value
    /// 1 + 1 = 2. When no grade value is positive, the result is NONE.
    /// </summary>
    public CSDataLibrary.RUNE_GRADE GetMinGrade()
    {
        int[] base_value = new int[]
        {
            NORMALPerValue,
            MAGICPerValue,
            RAREPerValue,
            HEROICPerValue,
            LEGENDPerValue,
        };

        for (int i = 0; i < base_value.Length; ++i)
        {
            if (0 < base_value[i])
                return (CSDataLibrary.RUNE_GRADE)(1 + i);

        }
        return CSDataLibrary.RUNE_GRADE.NONE;
    }

    /// <summary>
    /// Here the order is reversed, so index 0 is LEGEND and maps to 5 - 0 = 5. If only NORMAL is
    /// positive, i is 4 and the result is 5 - 4 = 1.
    /// </summary>
    public CSDataLibrary.RUNE_GRADE GetMaxGrade()
    {
        int[] base_value = new int[]
        {
            LEGENDPerValue,
            HEROICPerValue,
            RAREPerValue,
            MAGICPerValue,
            NORMALPerValue,
        };

        for (int i = 0; i < base_value.Length; ++i)
        {
            if (0 < base_value[i])
                return (CSDataLibrary.RUNE_GRADE)(5 - i);

        }
        return CSDataLibrary.RUNE_GRADE.NONE;
    }

    /// <summary>
    /// True only when Rune11 is zero and Runes 1 to 3 are all zero. Runes 4 to 10 are never
    /// checked.
    /// </summary>
    public bool IsOnlySpecialRune()
    {
        if (0 != Rune11PerValue)
            return false;


        if (0 == Rune1PerValue && 0 == Rune2PerValue && 0 == Rune3PerValue)
            return true;
        else
            return false;
    }
}
