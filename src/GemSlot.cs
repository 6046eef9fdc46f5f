/*
 * Displays one gem's owned count, optionally against a required count, along with its icon.
 * Initialize sets everything and requests the icon; Update retries the icon lookup every frame
 * while the texture is still null.
 */
using UnityEngine;

public class GemSlot : MonoBehaviour {
	
	public UILabel AmountLabel;
	public UILabel AmountLabelNotEnough;
	public UITexture GemTexture;
	public CSDataLibrary.REWARD_TYPE gem_type;
	
	protected int need_gem;
	protected int grade;
	
	public void Initialize(CSDataLibrary.REWARD_TYPE material_type, int grade, int need_gem = -1)
	{			
		gem_type = material_type;
		this.grade = grade;
		
		if( AmountLabel != null )
		{
			int cur_gem = UserDataManager.Instance().userGemInfo.GetAmount( material_type, grade );
			
			string str_amount = cur_gem.ToString(); 
					
			// A need_gem of -1 shows only the count. Otherwise the text is count/need; for
			// example, 3 owned of 5 needed shows 3/5, and because 3 < 5 the not-enough label is
			// the one enabled.
			if( need_gem != -1 )
			{
				str_amount = str_amount + "/" + need_gem;
			}
			
			AmountLabel.text = str_amount;
			
			if( AmountLabelNotEnough != null )
			{
				AmountLabelNotEnough.text = str_amount;
				
				if( cur_gem < need_gem )
				{
					AmountLabel.enabled = false;
					AmountLabelNotEnough.enabled = true;
				}
				else
				{
					AmountLabel.enabled = true;
					AmountLabelNotEnough.enabled = false;
				}				
			}
		}

		if( GemTexture != null )
		{
			LoadFaceIcons TexLoader = UtilFunctions.GetTextureLoader();			
			string ui_path = UserDataManager.Instance().userGemInfo.GetIconPath( material_type, grade );
			TexLoader.RequestIcon(ui_path);
			
			Texture tex = TexLoader.GetIcon(ui_path);
			GemTexture.mainTexture = tex;			
		}
	}
		
	void Update () {
		// Skipped while gem_type is NONE; otherwise the icon is filled as soon as the loader
		// returns one.
		if( gem_type != CSDataLibrary.REWARD_TYPE.NONE &&
			GemTexture != null && 
			GemTexture.mainTexture == null )
		{									
			LoadFaceIcons TexLoader = UtilFunctions.GetTextureLoader();			
			string ui_path = UserDataManager.Instance().userGemInfo.GetIconPath( gem_type, grade );
			Texture tex = TexLoader.GetIcon(ui_path);
			
			GemTexture.mainTexture = tex;
		}
	}
}
