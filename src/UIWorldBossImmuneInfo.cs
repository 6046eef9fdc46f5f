/*
 * Shows one icon for each set bit of an immunity mask. SetImmune reuses sprites cloned on earlier
 * calls and clones more from baseSpr when needed. Init must run first because it creates the list.
 * Icons fill columns of ten that run right to left.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIWorldBossImmuneInfo : MonoBehaviour
{
	private List<UISprite> immuneList;
	public GameObject baseSpr;

	public void Init()
	{
		immuneList = new List<UISprite>(12);
	}

	public void SetImmune(int _immume)
	{
		int immuneCnt = 0;
		bool bCreated = true; // check already sprite created


		// no sprite created yet
		if (immuneList.Count == 0)
			bCreated = false;

		baseSpr.SetActive(true);

		// Each of the 32 bits is tested, and every set bit is cast to an ImmuneType to pick its
		// icon number.
		for (int i = 0; i < 32; i++)
		{
			int v = 1 << i;
			if ((_immume & v) != 0)
			{
				int sprNumber = ImmuneInfoPopupSlotScript.GetImmuneNumber((ImmuneType)v);
				string spriteName = string.Format("Debuff_{0:D3}", sprNumber);

				if (bCreated)
				{
					if (immuneList.Count > immuneCnt)
					{
						immuneList[immuneCnt].spriteName = spriteName;
					}
					else
					{
						var obj = UtilFunctions.MakeClone(baseSpr).GetComponent<UISprite>();
						obj.spriteName = spriteName;
						immuneList.Add(obj);
					}

					// Example: the twelfth icon (immuneCnt 11) gives x = 1 and y = 1, so it is
					// placed at (-17, 111).
					int x = immuneCnt / 10; // col
					int y = immuneCnt % 10;	// row
					immuneList[immuneCnt++].transform.localPosition = new Vector3(22 - x * 39, 148 - y * 37);
				}
				else
				{
					var obj = UtilFunctions.MakeClone(baseSpr).GetComponent<UISprite>();
					obj.spriteName = spriteName;
					immuneList.Add(obj);

					int x = immuneCnt / 10; // col
					int y = immuneCnt % 10;	// row
					immuneList[immuneCnt++].transform.localPosition = new Vector3(22 - x * 39, 148 - y * 37);
				}
			}
		}

		// Entries left from an earlier call with more icons keep their old sprite and position.
		baseSpr.SetActive(false);
	}
}
