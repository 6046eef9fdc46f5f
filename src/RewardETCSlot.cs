/*
 * Shows one miscellaneous reward as an icon and an amount. Initialize asks the shared texture
 * loader for the icon and clears the current texture. UpdateTexture, called right away and then
 * every frame by Update, assigns the icon once the loader has it. OpenInfo opens a detail popup
 * for the stored type and first value, and GetBonusByRune shows the marker that Initialize hides.
 */
using UnityEngine;

public class RewardETCSlot : MonoBehaviour 
{
	public UITexture icon;
	public UILabel amount;
	protected string icon_path = string.Empty;
	protected string value = string.Empty;
	protected CSDataLibrary.REWARD_TYPE type;

	public GameObject etcPopupPrefab = null;

	public GameObject BonusByRune = null;

	public void Initialize( CSDataLibrary.REWARD_TYPE rewardType, string value0, string value1 )
	{
		type = rewardType;
		value = value0;

		icon_path = GameDataTable.Instance().GetRewardIconPath( rewardType, value0, value1 );

		LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
		loader.RequestIcon( icon_path );

		icon.mainTexture = null;

		if( !string.IsNullOrEmpty( value0 ) )
		{
			amount.enabled = true;
			// Worked example: a type whose enum name begins with GEM followed by an underscore, or
			// is exactly GEM, shows value1 as its amount; every other type shows value0. The
			// amount is hidden when value0 is empty, and always hidden for GRINDER.
			string[] str_sp = rewardType.ToString().Split( '_' );
			if (str_sp[0] == "GEM" )
				amount.text = value1;
			else
				amount.text = value0;
		}
		else
		{
			amount.enabled = false;
		}

		// ¹«±â °­È­ ¼®¿¬ ¶§¹®¿¡ ÇÏµåÄÚµù Ã³¸® (¼ö·®À» ²ôÀ½)
		if( rewardType == CSDataLibrary.REWARD_TYPE.GRINDER )
			this.amount.enabled = false;

		UpdateTexture();

		if(BonusByRune) 
			BonusByRune.SetActive( false );
	}
	void Update()
	{
		UpdateTexture();
	}
	
	void UpdateTexture()
	{
		// The loader is asked only while no texture is set, so once the icon arrives the per-frame
		// calls do nothing.
		if( icon.mainTexture == null )
		{
			LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
			Texture texture = loader.GetIcon( icon_path );
			if( texture != null )
			{
				icon.mainTexture = texture;
			}
		}
	}

	public void OpenInfo()
	{
		if( null == etcPopupPrefab ) return;

		GameObject obj = UtilFunctions.MakeClone( etcPopupPrefab );
		obj.SetActive( true );
		UtilFunctions.SetParent( obj, UtilFunctions.GetUIRoot() );
		
		CommonEtcPopup popup = obj.GetComponent<CommonEtcPopup>();
		popup.Initialize( type, value );
		// Raises the popup's depth by 1000 so it draws above the UI already under the root.
		NGUITools.AdjustDepth( popup.gameObject, 1000 );
	}
	
	public void GetBonusByRune()
	{
		if(BonusByRune) 
			BonusByRune.SetActive( true );
	}
}
