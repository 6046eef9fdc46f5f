/*
 * Switches between the leader skill displays A and B on click and tells the Battle which one is
 * active. A click flips selectedA and sets a flag; the next Update applies the swap. Start hides
 * the unselected display, fetches the battle script and loads the two icon textures.
 */
using UnityEngine;

public class UIBattleLeaderSkill : MonoBehaviour
{
	public GameObject leaderSkillA;
	public GameObject leaderSkillB;
	public Material leaderMaterialA;
	public Material leaderMaterialB;
	
	private bool bChanged = false;
	private Battle battleSystem = null;
	private bool selectedA = true;
	
	void OnToggle()
	{
		selectedA = selectedA ? false : true;
		// The flag defers the change to Update, which applies it once per toggle.
		bChanged = true;
	}
	
	public void OnLeaderSkillClicked(GameObject obj)
	{
		OnToggle();
	}
	
	void LoadIconImage()
	{
		Texture ttA = (Texture)Resources.Load("SkillIcons/LeaderSkillIcon_Priest", typeof(Texture));
		Texture ttB = (Texture)Resources.Load("SkillIcons/LeaderSkillIcon_Knight", typeof(Texture));
		// A gets the Priest icon and B gets the Knight icon.
		leaderMaterialA.SetTexture("_MainTex", ttA);
		leaderMaterialB.SetTexture("_MainTex", ttB);
	}
	
	void Start()
	{
		if (selectedA)
			leaderSkillB.SetActive(false);
		else
			leaderSkillA.SetActive(false);
		battleSystem = UtilFunctions.GetBattleScript();
		
		LoadIconImage();
	}
	
	void Update()
	{
		if (bChanged)
		{
			bChanged = false;
			
			if (selectedA)
			{
				leaderSkillA.SetActive(true);
				leaderSkillB.SetActive(false);
				// Selecting A passes false and selecting B passes true.
				battleSystem.SetActiveLeaderSkill(false);
			}
			else
			{
				leaderSkillB.SetActive(true);
				leaderSkillA.SetActive(false);
				battleSystem.SetActiveLeaderSkill(true);
			}
		}
	}
}
