/*
 * Plain record of an attendance product's bonus type, expiry and last receipt.
 */
using UnityEngine;
using System;

public class AttendanceProductStatusInfo
{
  public CProductData.PRODUCT_TYPE product_type;
  public string bonus_type;
  public DateTime bonus_expire;
  public DateTime last_receive_date;
  public int last_receive_level;

}
