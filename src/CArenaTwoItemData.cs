using UnityEngine;
using CSDataLibrary;

/// <summary>
/// Fixed equipment for an arena lineup: one main stat plus up to four option stats, each stored as
/// a stat and value pair.
/// </summary>
public class CArenaTwoItemData
{
    public int id = 0;                              // 아이디
    public int group = 0;                           // 그룹

    public CSDataLibrary.ITEM_TYPE item_type;       // 장비 종류.
    public CSDataLibrary.ITEM_SET item_set;         // 장비세트.
    public CSDataLibrary.ITEM_GRADE item_grade;     // 장비 등급.
    public int itemStarRate;                        // 장비의 별등급. ex)1~5
    public int ItemLevel;                           // 장비의 레벨
    public CSDataLibrary.ITEM_STAT item_MainStat;   // 장비 주효과 속성.
    public int item_MainValue;                      // 장비 주효과 수치.
    public CSDataLibrary.ITEM_STAT item_OptStat1;   // 장비 부효과1 속성.
    public int item_OptValue1;                      // 장비 부효과1 수치.
    public CSDataLibrary.ITEM_STAT item_OptStat2;   // 장비 부효과2 속성.
    public int item_OptValue2;                      // 장비 부효과2 수치.
    public CSDataLibrary.ITEM_STAT item_OptStat3;   // 장비 부효과3 속성.
    public int item_OptValue3;                      // 장비 부효과3 수치.
    public CSDataLibrary.ITEM_STAT item_OptStat4;   // 장비 부효과4 속성.
    public int item_OptValue4;                      // 장비 부효과4 수치.
}
