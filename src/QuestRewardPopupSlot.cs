/*
 * Shows one reward icon. Initialize works out the icon path and asks the shared loader for it.
 * Update then reassigns the texture from the loader every frame, using the face lookup for heroes
 * and the icon lookup for every other type.
 */
using UnityEngine;

public class QuestRewardPopupSlot : MonoBehaviour {
	public UIScrollView questRewardScroll;
	public UIGrid questRewardGrid;
	public UITexture rewardTex;
	
	protected CSDataLibrary.REWARD_TYPE rewardType;
	protected string iconPath = string.Empty;

	public void Initialize( CSDataLibrary.REWARD_TYPE type, string value0, string value1 )
	{
		rewardType = type;
		
		LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
		iconPath = GameDataTable.Instance().GetRewardIconPath( type, value0, value1 );

		if( type == CSDataLibrary.REWARD_TYPE.HERO )
			loader.RequestHeroFace( iconPath ); 
		else
			loader.RequestIcon(iconPath);

		rewardTex.mainTexture = null;
		TextureUpdate();
	}
	
	public void TextureUpdate()
	{
		LoadFaceIcons loader = UtilFunctions.GetTextureLoader();
		
		Texture tex = null;
		if( rewardType == CSDataLibrary.REWARD_TYPE.HERO ) 
			tex = loader.GetFace( iconPath );
		else
			tex = loader.GetIcon( iconPath );

		rewardTex.mainTexture = tex;
	}
	
	protected void Update()
	{
		TextureUpdate();
	}
}
