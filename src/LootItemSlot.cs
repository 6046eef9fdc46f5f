/*
 * Shows a loot thumbnail by setting a child UITexture's texture.
 */
using UnityEngine;

public class LootItemSlot : MonoBehaviour {
	public GameObject Texture;

	public void SetThumnail(Texture tex)
	{
		Texture.GetComponent<UITexture>().mainTexture = tex;
	}
	
};
