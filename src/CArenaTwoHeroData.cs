/*
 * Plain data holder for one arena hero: group, star, level, two skill levels, party slot, item
 * number and a bleader flag.
 */
using UnityEngine;
using CSDataLibrary;

public class CArenaTwoHeroData
{
    public int id = 0;
    public int group = 0;
    public int vnum = 0;
    public int star = 0;
    public int level = 0;
    public int skillLevel1 = 0;
    public int skillLevel2 = 0;
    public int partySlot = 0;
    public int itemNumber = 0;
    public bool bleader = false;
}
