/*
 * Data holder pairing a book id and progression with a reward type and two string values.
 */
using CSDataLibrary;
using UnityEngine;

public class CAttendanceInfoProto
{
    public int book_id; 
    public int progression; 

    public CSDataLibrary.REWARD_TYPE reward_type; 
    public string reward_value0 = null; 
    public string reward_value1 = null;
}
