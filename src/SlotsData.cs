using UnityEngine;

public class SlotsData {

    public int id;

    public SLOT_TYPE slotType;

    public  enum SELL_TYPE
    {
        NONE,
        GOLD,
        CASH
    }

    // 슬롯 오프너 열수 있는 슬롯 카운터
    public int OpneCounter;

    public SELL_TYPE sellType;
    
    public int SellPrice;

    public int OpenSlots;

}
