/*
 * Data holder linking a product type to a reward type and reward values.
 */
using System;
using UnityEngine;
using CSDataLibrary;

public class CShopGachaData
{
    public CProductData.PRODUCT_TYPE Type;
    public REWARD_TYPE RewardType;
    public int[] RewardValues;
}
