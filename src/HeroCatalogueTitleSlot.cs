/*
 * Sets up a group title row for the catalogue, choosing its localized text and star icons from a
 * star rate, and sizes its background.
 */
using UnityEngine;

public class HeroCatalogueTitleSlot : MonoBehaviour
{
	public UILocalize title;
	public GameObject[] stars;
	public UIWidget bgWidget;
	public int height_padding;

	protected int nStarCnt = 0;
	public void Initialize(int star_rate)
	{
		// A rate of 0 marks the named-hero group.
		if (star_rate == 0) {
			this.title.key = "Text_NamedHeroes";
		} else {
			this.title.key = "Text_Catalogue_Star_" + star_rate;
		}
		this.title.SendMessage("OnLocalize");

		int cnt = 0;
		for(int i=0; i<this.stars.Length; ++i)
		{
			GameObject star = this.stars[i];
			if( star != null )
			{
				if( i < star_rate )
				{
					star.SetActive(true);
				}
				else
				{
					star.SetActive(false);
					cnt++;
				}
			}
		}

		// Each hidden star shifts the title 34 units left; for example, 5 star slots at rate 3
		// hide 2 and shift it by 68.
		int fAdjustingPos = cnt * 34;
		Vector3 pos = title.transform.localPosition;
		pos.x -= fAdjustingPos;
		title.transform.localPosition = pos;
	}

	public void SetBGHeight(int height)
	{
		// The padding is added to the measured group height.
		bgWidget.height = height + height_padding;
	}
}
