/*
 * Shows one gem type's three grades in the refinery. It fills the owned counts on request, reloads
 * the icons every frame, and forwards grade button presses to the refinery panel as a zero-based
 * grade.
 */
using UnityEngine;
using GEM_TYPE = CSDataLibrary.GEM_TYPE;

public class GemRefinerySlot : MonoBehaviour {
	
	public GEM_TYPE gemType = GEM_TYPE.RED_GEM;
	
	public UITexture[] grade;
	public UILabel[] amounts;
	
	public GemRefineryScript gemRefineScript;
	
	public void InitTexturesAndAmounts() {
		if(UserDataManager.Instance().userGemInfo == null)
			return;
		
		GemInformation gemInfo = UserDataManager.Instance().userGemInfo.GetGemInformation(gemType);
		
		for(int i=0; i<3; i++) {
			// Grades without an icon widget are skipped, and their count labels are left
			// untouched.
			if(grade.Length <= i || grade[i] == null) continue;
						
			amounts[i].text = gemInfo.count[i].ToString();			
		}
	}
	
	protected void SetGemTextures() {		
		if(UserDataManager.Instance().userGemInfo == null)
			return;
		
		for(int i=0; i<3; i++) {
			
			string path = UserDataManager.Instance().userGemInfo.GetIconPath(gemType, i);
			
			LoadFaceIcons TexLoader = UtilFunctions.GetTextureLoader();			
			TexLoader.RequestIcon(path);
				
			Texture tex = TexLoader.GetIcon(path);
			
			if(grade.Length <= i || grade[i] == null) continue;
			grade[i].mainTexture = tex;
		}	
	}
	
	public void OnGrade(GameObject gradeButton) {
		
		if(gemRefineScript != null) {					
			// Button names carry a one-based grade after the word Grade: a button named BtnGrade2
			// splits into Btn and 2, which selects grade 1.
			string[] name_split = gradeButton.name.Split(new string[] {"Grade"}, System.StringSplitOptions.None);
			gemRefineScript.SelectGem(gemType, int.Parse(name_split[1]) - 1);
		}
	}
	
	void Update () {
		SetGemTextures();
	}
}
