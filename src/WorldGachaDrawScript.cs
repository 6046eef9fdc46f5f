/*
 * Animates a horizontal slot-machine reel of product icons for a gacha draw. Initialize lays out
 * enough pooled slot textures to span the view panel, collects the icons of products with a
 * positive count, and fills the slots so the centre slot shows the first icon. Draw blocks clicks
 * while SpinProcess scrolls the reel through MoveLeft at a constant speed, then a slowing speed,
 * then for a random extra time. It then forces the selected product's icon into the next recycled
 * slot and stops once that slot sits exactly at the centre. MoveLeft moves slots that leave the
 * left edge to the right end, keeping the queue in left-to-right order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WorldGachaDrawScript : MonoBehaviour
{
	/// <summary>
	/// Slots in left-to-right order: the front is the leftmost slot, the one checked for recycling.
	/// </summary>
	private Queue<UITexture> rewardSlots = new Queue<UITexture> ();
	private List <string> spriteNames = new List<string> ();

	public GameObject ClickBlocker;

	public UIPanel ViewPanel;
	public Transform RewardSlotContainer;
	public GameObject RewardSlotBase;

	public float Spacing = 100;
	float frameHalfWidth;

	public GameObject StartSpinObj;
	public GameObject StopSpinObj;

	public Transform UpperGear;
	public Transform LowerGear;

	int gachaId;

	private void InitializeSlots() 
	{
		// Existing slots are reused before new clones are made.
		Queue<UITexture> backup = rewardSlots;
		rewardSlots = new Queue<UITexture> ();

		RewardSlotContainer.localPosition = Vector3.zero;

		frameHalfWidth = ViewPanel.width / 2;
		// Width 500 and Spacing 100 give ceil(5)+1 = 6 slots. originX is -100*3 = -300, so the
		// slots sit at -300 through 200, with one at 0.
		float slotRequiredCount = Mathf.Ceil(ViewPanel.width / Spacing) + 1;

		// need active.
		RewardSlotBase.SetActive (true);
		float originX = -Spacing * (int)(slotRequiredCount / 2);
		Vector3 localPosition = new Vector3(originX, 0);
		for( int i = 0; i < slotRequiredCount; i++ ) {
			GameObject obj = null;
			if( backup.Count > 0 ) {
				obj = backup.Dequeue().gameObject;
			} else {
				obj = UtilFunctions.MakeClone(RewardSlotBase);
			}
			obj.transform.localPosition = localPosition;

			rewardSlots.Enqueue( obj.GetComponent<UITexture>() );

			localPosition.x += Spacing;
		}
		
		RewardSlotBase.SetActive (false);
	}

	private void InitializeSpriteNames( WorldGachaInformation info )
	{
		spriteNames.Clear ();

		// Products are ordered by shop_type, and only those with a positive count add an icon, so
		// spriteNames follows that order.
		info.productInfos.Sort( (WorldGachaProductInformation a, WorldGachaProductInformation b) => {
			return a.shop_type.CompareTo( b.shop_type );
		});

		foreach (WorldGachaProductInformation pr in info.productInfos) {
			if (pr.count > 0) {
				GameDataTable.CWorldGachaProductData item = GameDataTable.Instance().GetWorldGachaProductData(info.id, pr.shop_type);

				spriteNames.Add( item.productIcon );
			}
		}
	}

	private void InitializeSlotIcons( )
	{
		if (spriteNames.Count == 0 ) {
			return ;
		}

		// Start index N - count/2, wrapped into range, puts icon 0 on the centre slot. With 4
		// icons and 6 slots the start is 1, the slots get 1,2,3,0,1,2, and the slot at x=0 shows
		// icon 0.
		int index = ((spriteNames.Count - rewardSlots.Count/2) % spriteNames.Count + spriteNames.Count) % spriteNames.Count;
		foreach (UITexture tex in rewardSlots) {
			SetTexture( tex, spriteNames[ index++ % spriteNames.Count] );
		}
		// lastIndex keeps the unwrapped counter (7 in that example); GetRandomSpriteName wraps it
		// with modulo.
		lastIndex = index;
	}

	public void Initialize(WorldGachaInformation info, bool afterDraw) 
	{
		StartSpinObj.SetActive(false);
		StopSpinObj.SetActive(false);

		InitializeSlots();
		InitializeSpriteNames( info );
		InitializeSlotIcons();

		this.gachaId = info.id;
	}

	public IEnumerator Draw( int selectedProductShopType )
    {
		ClickBlocker.SetActive (true);
        yield return StartCoroutine(SpinProcess(selectedProductShopType));
		ClickBlocker.SetActive (false);
	}

	IEnumerator SpinProcess( int selectedProductShopType)
	{
		StartSpinObj.SetActive(true);
		yield return new WaitForSeconds (0.5f);

		GameDataTable.CWorldGachaProductData data = GameDataTable.Instance().GetWorldGachaProductData(gachaId, selectedProductShopType);

		// 초기
		totalMovingAmount = 0;
        float moveAmountPerUnit = 10;

		float duration = 0.5f;
		// 0.5 s in 0.005 s steps is 100 moves of 10 units. The next loop slows from 10 to 3 in
		// 0.05 steps, about 140 moves.
		while ( duration > 0) {
				MoveLeft (moveAmountPerUnit);
			yield return new WaitForSeconds(0.005f);
			duration -= 0.005f;
		}

		while (moveAmountPerUnit > 3) {
			moveAmountPerUnit -= 0.05f;
			MoveLeft(moveAmountPerUnit);
			yield return new WaitForSeconds(0.005f);
		}

		// 0 to 0.07 s of extra steps, at most 14, randomizes where the reel is when the target
		// icon is forced in.
		duration = Random.Range(0f, 7f) / 100f;
		while ( duration > 0) {
				MoveLeft (moveAmountPerUnit);
			yield return new WaitForSeconds(0.005f);
			duration -= 0.005f;
		}

		spriteNameForce = data.productIcon;
		

		while (true) {
			MoveLeft(moveAmountPerUnit);
			if (jackpotTransform != null) {
				// When the target slot is within one step of the centre, the last move is the
				// exact remaining distance. At view x 2 with speed 3, MoveLeft(2) brings it to 0.
				if (Mathf.Abs(jackpotTransform.localPosition.x + totalMovingAmount) <= moveAmountPerUnit) {
					MoveLeft(jackpotTransform.localPosition.x + totalMovingAmount);
					jackpotTransform = null;
					break;
				}
			}
			yield return new WaitForSeconds(0.005f);
		}
		StopSpinObj.SetActive(true);
	}

	int lastIndex;
	string spriteNameForce;
	string GetRandomSpriteName()
	{
		if (spriteNames.Count == 0) {
			return string.Empty;
		}
		
		// Steps forward from 1 to N/2 - 1 places; with 6 icons, 1 or 2.
		int nextIndex = (lastIndex + Random.Range(1, spriteNames.Count / 2)) % spriteNames.Count;

		lastIndex = nextIndex;
		return spriteNames[nextIndex];
	}

	Transform jackpotTransform;
	float totalMovingAmount;
	void MoveLeft( float moveAmount )
	{
		RewardSlotContainer.localPosition -= new Vector3 (moveAmount, 0);
		totalMovingAmount -= moveAmount;

		UpperGear.localEulerAngles -= new Vector3 (0, 0, moveAmount);
		// The gears turn in opposite directions by the same amount as the reel moves.
		LowerGear.localEulerAngles += new Vector3 (0, 0, moveAmount);

		UITexture tex = rewardSlots.Peek ();
		Transform t = tex.transform;
		// Right edge of the leftmost slot in view coordinates. Once it passes the left half-width,
		// the slot is fully out of sight.
		float x = t.localPosition.x + Spacing / 2 + totalMovingAmount;
		
		if (x < -frameHalfWidth) {
			tex = rewardSlots.Dequeue();
			// After the Dequeue the queue holds total-1 slots, so the shift is Spacing*total. With
			// 6 slots of 100 it moves 600 and lands just after the rightmost slot.
			t.localPosition += new Vector3 (Spacing * (rewardSlots.Count + 1), 0);

			if( string.IsNullOrEmpty( spriteNameForce ) ) {
				SetTexture( tex, GetRandomSpriteName() );
			} else {
				int index = spriteNames.FindIndex( (string str) => {
					return str == spriteNameForce;
				});

				// If the last icon placed already had the target's index and there is more than
				// one icon, this slot gets a random icon and the forced one waits for the next
				// recycled slot.
				if( lastIndex == index && spriteNames.Count > 1) {
					SetTexture( tex, GetRandomSpriteName() );
				} else {
					SetTexture( tex, spriteNameForce );                    
					spriteNameForce = null;
					// Marks this slot as the one SpinProcess must stop at the centre.
					jackpotTransform = t;

					lastIndex = index;
				}
			}

			rewardSlots.Enqueue( tex );
		}
	}

	static void SetTexture( UITexture texture, string texturePath )
	{
		LoadFaceIcons txLoader = UtilFunctions.GetTextureLoader ();
		// An empty path leaves the texture that is already set.
		if (string.IsNullOrEmpty (texturePath) == false) {
			texture.mainTexture = txLoader.GetIcon (texturePath);
		}
	}
}
