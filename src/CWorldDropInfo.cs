/*
 * Groups item sets, hero data and rune types for a world drop. Each list is created empty along
 * with the object.
 */
using UnityEngine;

using System.Collections.Generic;

public class CWorldDropInfo {
    
    public List<CSDataLibrary.ITEM_SET> item_setList = new List<CSDataLibrary.ITEM_SET>();
    public List<CSDataLibrary.CHeroData> hero_List = new List<CSDataLibrary.CHeroData>();
    public List<CSDataLibrary.RUNE_TYPE> rune_typeList = new List<CSDataLibrary.RUNE_TYPE>();

}
