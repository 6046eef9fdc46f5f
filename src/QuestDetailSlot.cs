/*
 * Fills one quest slot with the quest's text, progress and up to DisplayCount reward entries. For
 * a null quest, Initialize blanks the slot. Otherwise it writes the description, count and
 * progress bar. Then, for each reward, it sets a star rating, a set-item icon or a quantity label
 * by reward type and asks the shared texture loader to request the icon. RewardTextureLoad then
 * looks up textures by the same paths and assigns them; Update repeats this every frame, so icons
 * appear once the loader has them.
 */
using UnityEngine;
using CSDataLibrary;

public class QuestDetailSlot : MonoBehaviour
{
	public UILabel					questExplanation;
	public UILabel					questNameLabel;
	public UISprite					questProgressBar;
	public UILabel					questCnt;
	public UITexture[]				questRewardTex;
	public UILabel[]				rewardLabel;
	/// <summary>
	/// There is one array per reward slot. Each holds three sprites, for stars 1 to 6, 7 to 12 and
	/// 13 and above, as chosen by SetStarMarker.
	/// </summary>
	public UISprite[]				starRate01;
	public UISprite[]				starRate02;
	public UISprite[]				starRate03;
	public GameObject[]				starContainer;
	public GameObject				receiveDisable;
	
	public QuestInformation			quest;
	
	/// <summary>
	/// DisplayCount must not exceed three, the size of the reward arrays built from the prototype;
	/// every per-slot array must be at least this long.
	/// </summary>
	public int DisplayCount = 3;
	
	public GameObject[]		setTypeObjects;		// 세트 타입 오브젝트에는 UILabel과 UITexture가 붙어있으며, 능력치(UILabel)와 아이콘(UITexture)을 지정할 수 있다. 보유한 장비에 따라 출력해줄 것이다.
	public UISprite[]		setTypeIcons;
	
	public void Initialize(QuestInformation quest)
	{
		this.quest = quest;
		
		// A null quest clears the text and textures, hides the stars and set objects and returns;
		// RewardTextureLoad also returns early on null, so Update leaves the slot empty.
		if (quest == null)
		{
			if (questExplanation)
			{
				questExplanation.text = null;
			}
			questNameLabel.text = null;
			questCnt.text = null;
			
			for (int i = 0; i < DisplayCount; ++i)
			{
				rewardLabel[i].text = null;
				questRewardTex[i].mainTexture = null;
				
				starContainer[i].SetActive(false);
				// Set-type objects are used only when the array covers every displayed slot; a
				// shorter array is ignored entirely.
				if (setTypeObjects.Length >= DisplayCount && setTypeObjects[i])
				{
					setTypeObjects[i].SetActive(false);
				}
			}
			return;
		}
		
		// All set objects start hidden; only ITEM rewards switch theirs back on below.
		for (int i = 0; i < DisplayCount; ++i)
		{
			if (setTypeObjects.Length >= DisplayCount && setTypeObjects[i])
			{
				setTypeObjects[i].SetActive(false);
			}
		}
		
		if (questExplanation)
		{
			questExplanation.text = Localization.Get(quest.proto.ContentDesc);
		}
		
		if (questNameLabel)
		{
			questNameLabel.text = Localization.Get(quest.proto.SummaryDesc);
		}
		// An in-progress quest shows its real count; any other status shows require_cnt over
		// itself with a full bar. For example, count 3 of 10 gives "( 3 / 10 ) " and a fill of
		// 0.3.
		if (quest.status == QUEST_STATUS.IN_PROGRESS)
		{
			if (questCnt)
			{
				questCnt.text = "( " + quest.count.ToString() + " / " + quest.proto.require_cnt.ToString() + " ) ";
			}
			if (questProgressBar)
			{
				questProgressBar.fillAmount = (float)quest.count / (float)quest.proto.require_cnt;
			}
		}
		else
		{
			if (questCnt)
			{
				questCnt.text = "( " + quest.proto.require_cnt.ToString() + " / " + quest.proto.require_cnt.ToString() + " ) ";
			}
			if (questProgressBar)
			{
				questProgressBar.fillAmount = 1f;
			}
		}
		
		// The three reward fields are gathered into parallel arrays indexed by slot, so index i
		// refers to the same reward in all three.
		REWARD_TYPE[] rewardType = new REWARD_TYPE[3] {quest.proto.reward_0_type, quest.proto.reward_1_type, quest.proto.reward_2_type };
		string[] rewardValue0 = new string[3] { quest.proto.reward_0_value_0, quest.proto.reward_1_value_0, quest.proto.reward_2_value_0 };
		string[] rewardValue1 = new string[3] { quest.proto.reward_0_value_1, quest.proto.reward_1_value_1, quest.proto.reward_2_value_1 };
		
		LoadFaceIcons textureLoader = UtilFunctions.GetTextureLoader();
		for (int i = 0; i < DisplayCount; ++i)
		{
			// 능력치 설정.
			if (rewardType[i] == REWARD_TYPE.HERO)
			{
				starContainer[i].SetActive(true);
				rewardLabel[i].text = null;
				
				// For HERO, value_1 holds the star count and value_0 the vnum; a nonzero
				// GetChicStar result replaces the star count.
				int Star = int.Parse(rewardValue1[i]);
				int vnum = int.Parse(rewardValue0[i]);
				int hero_eclosion = GetChicStar(vnum);
				if (hero_eclosion != 0)
				{
					Star = hero_eclosion;
				}
				// Slot 0 uses starRate01 and slot 1 uses starRate02; every other index uses
				// starRate03.
				if (i == 0)
				{
					SetStarMarker(Star, starRate01);
				}
				else if (i == 1)
				{
					SetStarMarker(Star, starRate02);
				}
				else
				{
					SetStarMarker(Star, starRate03);
				}
			}
			else if (rewardType[i] == REWARD_TYPE.ITEM)
			{
				starContainer[i].SetActive(true);
				rewardLabel[i].text = null;
				
				// For ITEM, value_1 is the item id, and the stars shown are the item's maximum
				// star string parsed as an int.
				CItemPerData item = GameDataTable.Instance().GetItemPerData(int.Parse(rewardValue1[i]));
				string GradeMax = item.GetItemMaxStar();
				int Star = int.Parse(GradeMax);
				if (i == 0)
				{
					SetStarMarker(Star, starRate01);
				}
				else if (i == 1)
				{
					SetStarMarker(Star, starRate02);
				}
				else
				{
					SetStarMarker(Star, starRate03);
				}
				
				// 세트옵션, 악신 속성 아이템 여부.
				if (setTypeObjects.Length >= DisplayCount)
				{
					GameObject obj = setTypeObjects[i];
					if (obj)
					{
						obj.SetActive(true);
						
						if (setTypeIcons.Length >= DisplayCount)
						{
							UISprite tex = setTypeIcons[i];
							
							if (tex)
							{
								// 이하 switch문으로 각 세트 아이템의 아이콘을 적용한다.
								string iconPath = string.Empty;
								// Set types without a case leave iconPath empty, which hides the
								// icon sprite instead of naming one.
								ITEM_SET IsSetItem = item.GetDecidedItemSetType();
								switch (IsSetItem)
								{
								case ITEM_SET.SetATK:
									iconPath = "hero_set_img(1)";
									break;
								case ITEM_SET.SetHP:
									iconPath = "hero_set_img(2)";
									break;
								case ITEM_SET.SetRecovery:
									iconPath = "hero_set_img(3)";
									break;
								case ITEM_SET.SetSTUN:
									iconPath = "hero_set_img(4)";
									break;
								case ITEM_SET.SetDEF:
									iconPath = "hero_set_img(5)";
									break;
								case ITEM_SET.SetCriRate:
									iconPath = "hero_set_img(6)";
									break;
								case ITEM_SET.SetIgnoreDef:
									iconPath = "hero_set_img(7)";
									break;
								case ITEM_SET.SetCriDmg:
									iconPath = "hero_set_img(8)";
									break;
								case ITEM_SET.SetProperty:
									iconPath = "hero_set_img(9)";
									break;
								case ITEM_SET.SetAtkSpeed:
									iconPath = "hero_set_img(10)";
									break;
								}
								
								if (string.IsNullOrEmpty(iconPath))
								{
									tex.gameObject.SetActive(false);
								}
								else
								{
									tex.spriteName = iconPath;
								}
							}
						}
					}
				}
			}
			else if (rewardType[i] == REWARD_TYPE.SELECT_ITEM_EARRING ||
				rewardType[i] == REWARD_TYPE.SELECT_ITEM_NECKLACE ||
				rewardType[i] == REWARD_TYPE.SELECT_ITEM_PLATE ||
				rewardType[i] == REWARD_TYPE.SELECT_ITEM_RING ||
				rewardType[i] == REWARD_TYPE.SELECT_ITEM_ROBE ||
				rewardType[i] == REWARD_TYPE.SELECT_ITEM_SWORD)
			{
				starContainer[i].SetActive(true);
				rewardLabel[i].text = null;
				
				// For the select-item types, value_0 holds the star count directly.
				int Star = int.Parse(rewardValue0[i]);
				if (i == 0)
				{
					SetStarMarker(Star, starRate01);
				}
				else if (i == 1)
				{
					SetStarMarker(Star, starRate02);
				}
				else
				{
					SetStarMarker(Star, starRate03);
				}
			}
			else if (rewardType[i] == REWARD_TYPE.EXP2X)
			{
				starContainer[i].SetActive(false);
				
				// 경험치 부스터. 0.7이 1400이다. 하루 기준으로 생각해야하므로 Percentage / 1400을 하면 팩토리 값이 나온다.
				int count = int.Parse(rewardValue0[i]);
				// Integer division truncates, so 2800 gives 2 days and 2100 gives 1.
				count /= 1400;
				
				rewardLabel[i].text = Localization.Format("Text_Exp2x_Day", count);
			}
			else if (rewardType[i] == REWARD_TYPE.GRINDER)
			{
				starContainer[i].SetActive(false);
				
				rewardLabel[i].text = "x 1";
			}
			else if (rewardType[i] == REWARD_TYPE.GEM_BLUE ||
				rewardType[i] == REWARD_TYPE.GEM_GRAY ||
				rewardType[i] == REWARD_TYPE.GEM_GREEN ||
				rewardType[i] == REWARD_TYPE.GEM_RED ||
				rewardType[i] == REWARD_TYPE.GEM_RAINBOW ||
				rewardType[i] == REWARD_TYPE.GEM_YELLOW)
			{
				starContainer[i].SetActive(false);
				// Gems show their count from value_1; the remaining types below use value_0 and
				// show no label when it is "0".
				rewardLabel[i].text = " x " + rewardValue1[i];
			}
			else if (rewardType[i] == REWARD_TYPE.EVENT_SCROLL)
			{
				starContainer[i].SetActive(false);
				rewardLabel[i].text = null;
			}
			else if (rewardType[i] == REWARD_TYPE.SELECT_SCROLL)
			{
				starContainer[i].SetActive(false);
				rewardLabel[i].text = null;
			}
			else
			{
				starContainer[i].SetActive(false);
				if (rewardValue0[i] != "0")
				{
					rewardLabel[i].text = " x " + rewardValue0[i];
				}
				else
				{
					rewardLabel[i].text = null;
				}
			}
			
			// Only a load request is made here; the texture is cleared until RewardTextureLoad
			// finds the loaded image under the same path.
			string path = GameDataTable.Instance().GetRewardIconPath(rewardType[i], rewardValue0[i], rewardValue1[i], false);
			
			if (rewardType[i] == REWARD_TYPE.HERO)
			{
				textureLoader.RequestHeroFace(path);
			}
			else
			{
				textureLoader.RequestIcon(path);
			}
			
			questRewardTex[i].mainTexture = null;
		}
		
		// Called once right away to pick up any icons the loader already has.
		RewardTextureLoad();
	}
	
	/// <summary>
	/// Each star adds 16 width within its tier, so 9 stars activate sprite 1 with width (9 - 6) *
	/// 16 = 48. A value of 0, or a null sprite for the chosen tier, changes nothing, and sprites of
	/// other tiers are never hidden here.
	/// </summary>
	public void SetStarMarker(int Star, UISprite[] starSprite)
	{
		if (Star == 0) return;
		
		if (Star <= 6)
		{
			if (starSprite[0] == null) return;
			starSprite[0].gameObject.SetActive(true);
			starSprite[0].width = Star * 16;
		}
		else if (Star > 6 && Star <= 12)
		{
			if (starSprite[1] == null) return;
			starSprite[1].gameObject.SetActive(true);
			starSprite[1].width = (Star - 6) * 16;
		}
		else if (Star > 12)
		{
			if (starSprite[2] == null) return;
			starSprite[2].gameObject.SetActive(true);
			starSprite[2].width = (Star - 12) * 16;
		}
	}
	
	/// <summary>
	/// Rebuilds the same arrays and paths that Initialize used, so GetFace and GetIcon look up
	/// exactly what was requested; whatever the loader returns is assigned, even when it is null.
	/// </summary>
	protected void RewardTextureLoad()
	{
		if (quest == null) return;
		
		REWARD_TYPE[] rewardType = new REWARD_TYPE[3] { quest.proto.reward_0_type, quest.proto.reward_1_type, quest.proto.reward_2_type };
		string[] rewardValue0 = new string[3] { quest.proto.reward_0_value_0, quest.proto.reward_1_value_0, quest.proto.reward_2_value_0 };
		string[] rewardValue1 = new string[3] { quest.proto.reward_0_value_1, quest.proto.reward_1_value_1, quest.proto.reward_2_value_1 };
		LoadFaceIcons textureLoader = UtilFunctions.GetTextureLoader();
		for (int i = 0; i < DisplayCount; ++i)
		{
			Texture tex = null;
			string path = GameDataTable.Instance().GetRewardIconPath(rewardType[i], rewardValue0[i], rewardValue1[i], false);
			
			if (rewardType[i] == REWARD_TYPE.HERO)
			{
				tex = textureLoader.GetFace(path);
			}
			else
			{
				tex = textureLoader.GetIcon(path);
			}
			questRewardTex[i].mainTexture = tex;
		}
	}
	
	protected void Update()
	{
		// 지정된 보상을 로딩하지 못했다면, 계속시도한다.
		RewardTextureLoad();
	}
	/// <summary>
	/// Returns a fixed star count for three specific vnums and 0 for any other, which tells
	/// Initialize to keep the prototype's value.
	/// </summary>
	public int GetChicStar(int vnum)
	{
		if (vnum == 801500)
		{
			return 1;
		}
		else if (vnum == 815500)
		{
			return 4;
		}
		else if (vnum == 816500)
		{
			return 5;
		}
		
		return 0;
	}
}
