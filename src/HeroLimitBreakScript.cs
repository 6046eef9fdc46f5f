/*
 * Drives a hero limit-break panel with one target hero, one material hero, a preview of current
 * versus next-level stats and a button that shows the gold cost. Initialize fills the target and
 * its skill slots, clears the material slot and refreshes the preview. OnHero toggles the
 * material. OnLimitBreak starts a coroutine that validates and confirms, then strips the material
 * from saved parties. It then calls UserDataManager.LimitBreakHero, reloads the target, refreshes
 * the inventory with eligible materials and re-runs Initialize. The two slots are the shared state
 * every handler reads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class HeroLimitBreakScript : MonoBehaviour 
{

		public HeroSlot targetSlot = null;
		public SkillSlot[] targetSkillSlots = null;
		public HeroSlot mtlSlot = null;
		public GameObject EffectPrefab = null;
		public GameObject statContainer = null;


		public UILabel price = null;


		public GameObject LimitBtn = null;
		public GameObject DisableBtn = null;

		public UILabel prevLevel = null;
		public UILabel nextLevel = null;

		public UILabel hp = null;
		public UILabel atk = null;
		public UILabel def = null;
		public UILabel cri = null;
		public UILabel cri_dmg = null;
		public UILabel resist = null;
		public UILabel accuracy = null;
		public UILabel atk_speed = null;
		public UILabel recovery = null;
		public UILabel move_speed = null;

		public UILabel result_hp = null;
		public UILabel result_atk = null;
		public UILabel result_def = null;
		public UILabel result_cri = null;
		public UILabel result_cri_dmg = null;
		public UILabel result_resist = null;
		public UILabel result_accuracy = null;
		public UILabel result_atk_speed = null;
		public UILabel result_recovery = null;
		public UILabel result_move_speed = null;

		public WorldInventoryScript invScript = null;

		/// <summary>
		/// Every skill slot's parent is hidden first, so slots beyond the hero's active skill
		/// count, or all of them for a null target, stay hidden. LEVELs_PLUS adds the rune
		/// SkillLevelUp bonus to each base level, e.g. level 4 with a bonus of 1 is passed as 5.
		/// </summary>
		protected void TargetSlotInitialize(CharacterInformation target)
		{
			targetSlot.Initialize(target);
			if( targetSkillSlots != null )
			{
				foreach( SkillSlot skillSlot in targetSkillSlots )
				{
					skillSlot.transform.parent.gameObject.SetActive(false);
				}

				if( target != null )
				{
					List<GameDataTable.CSkillDesc> skills =  target.SKILL_INFO.activeSkills; // 영입중에 스킬 획득 할수도 있으므로.. 보유스킬 기준으로 하는게 맞긴 하겠지만..
					
					int[] LEVELs = new int[] { target.skill_level_0, target.skill_level_1, target.skill_level_2};
					int skill_plus = target.SPECIAL_RUNE_STAT.SkillLevelUp;
					int[] LEVELs_PLUS = new int[] { target.skill_level_0 + skill_plus, target.skill_level_1 + skill_plus, target.skill_level_2 + skill_plus};
					int[] MAX_LEVELs = new int[] { target.skill_max_level_0, target.skill_max_level_1, target.skill_max_level_2 };
					
					for( int i = 0; i < skills.Count && i < targetSkillSlots.Length; i++ )
					{
						targetSkillSlots[i].transform.parent.gameObject.SetActive(true);
						targetSkillSlots[i].Initialize(skills[i], false, false, LEVELs[i], LEVELs_PLUS[i], MAX_LEVELs[i]);
					}
				}
			}
		}

		/// <summary>
		/// Order matters here. The target slot is filled before UpdateNextStat reads it, and the
		/// button is disabled, so the price shows 0 until a material is chosen.
		/// </summary>
		public void Initialize(CharacterInformation target)
		{
			targetSlot.gameObject.SetActive(true);
			
			TargetSlotInitialize(target);
			
			mtlSlot.Initialize(null);
			mtlSlot.gameObject.SetActive(false);
			
			SettingButtn(false);
			UpdateNextStat();

			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_HERO_INV_ENHANCE_OPEN);
		}

		/// <summary>
		/// The preview copies the target's level, equipment, rune and transcend fields into a fresh
		/// CharacterInformation, with level + 1 and trans_fusion_level + 1, then reads its STAT.
		/// Fields not copied keep their default values in that object. Rates are scaled by 100,
		/// rounded and shown with '%', e.g. 0.2 becomes "20%"; resist and accuracy are rounded
		/// without scaling.
		/// </summary>
		public void UpdateNextStat()
		{
			CharacterInformation target = targetSlot.GetCharacterInformation();
			if( target == null )
			{
				statContainer.SetActive(false);
				return;
			}
			statContainer.SetActive(true);

			CharacterStatInfo stat = target.STAT;

			prevLevel.text = "Lv." + target.level.ToString();
			hp.text = stat.HP.ToString();
			atk.text = stat.ATK.ToString();
			def.text = stat.DEF.ToString();
			cri.text = Mathf.RoundToInt(stat.CriRate * 100.0f).ToString() + '%';
			cri_dmg.text = Mathf.RoundToInt(stat.CriDmgRate * 100.0f).ToString() + '%';
			resist.text = Mathf.RoundToInt(stat.ResistRate).ToString();
			accuracy.text = Mathf.RoundToInt(stat.AccuracyRate).ToString();
			atk_speed.text = stat.AtkSpeed.ToString();
			recovery.text = Mathf.RoundToInt(stat.RecoveryRate * 100.0f).ToString() + '%';
			move_speed.text = stat.MoveSpeed.ToString();

			int nextLv = target.level + 1;
			nextLevel.text = "Lv." + nextLv.ToString();

			CharacterInformation nextInfo = new CharacterInformation();
			nextInfo.vnum = target.vnum;
			nextInfo.level = nextLv;
			nextInfo.owner = target.owner;
			nextInfo.star_rate = target.star_rate;

			nextInfo.itemSlot0 = target.itemSlot0;
			nextInfo.itemSlot1 = target.itemSlot1;
			nextInfo.itemSlot2 = target.itemSlot2;
			nextInfo.itemSlot3 = target.itemSlot3;
			nextInfo.itemSlot4 = target.itemSlot4;
			nextInfo.itemSlot5 = target.itemSlot5;

			nextInfo.runeSlot0 = target.runeSlot0;
			nextInfo.runeSlot1 = target.runeSlot1;
			nextInfo.runeSlot2 = target.runeSlot2;

			nextInfo.trans_level = target.trans_level;
			nextInfo.trans_fusion_level = target.trans_fusion_level + 1;
			nextInfo.cnum = target.cnum;

			CharacterStatInfo result = nextInfo.STAT;
			result_hp.text = result.HP.ToString();
			result_atk.text = result.ATK.ToString();
			result_def.text = result.DEF.ToString();
			result_cri.text = Mathf.RoundToInt(result.CriRate * 100.0f).ToString() + '%';
			result_cri_dmg.text = Mathf.RoundToInt(result.CriDmgRate * 100.0f).ToString() + '%';
			result_resist.text = Mathf.RoundToInt(result.ResistRate).ToString();
			result_accuracy.text = Mathf.RoundToInt(result.AccuracyRate).ToString();
			result_atk_speed.text = result.AtkSpeed.ToString();
			result_recovery.text = Mathf.RoundToInt(result.RecoveryRate * 100.0f).ToString() + '%';
			result_move_speed.text = result.MoveSpeed.ToString();
		}

		/// <summary>
		/// Updates that hero's selection status in the inventory, empties the slot, refreshes the
		/// preview and disables the button.
		/// </summary>
		public void OnMaterialHero(HeroSlot slot)
		{
			invScript.heroInventory.SetSelectHeroStatus(slot.UID, false, true, false, false);

			slot.Initialize(null);
			slot.gameObject.SetActive(false);
			
			UpdateNextStat();
			SettingButtn(false);
			UISoundManager.Instance().PlaySound (UISoundManager.UISOUNDKEY.UI_SlotOff);
		}

		/// <summary>
		/// Choosing the hero already in the material slot toggles it off. Any other hero replaces
		/// the material and enables the button, which also recalculates the price.
		/// </summary>
		public void OnHero(CharacterInformation info)
		{
			if(mtlSlot.gameObject.activeSelf == true && mtlSlot.UID == info.id)
			{
				mtlSlot.Initialize(null);
				mtlSlot.gameObject.SetActive(false);
				SettingButtn(false);
				return;
			}

			mtlSlot.Initialize(info);
			mtlSlot.gameObject.SetActive(true);
			SettingButtn(true);

			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_HERO_INV_PROMOTE_ADD_MATERIAL);
		}

		public void OnLimitBreak()
		{
			StartCoroutine(StartLimitBreakProcess());
		}

		protected void ResetSlots()
		{
			mtlSlot.Initialize (null);
			mtlSlot.gameObject.SetActive (false);
			UpdateNextStat ();
		}
		
		/// <summary>
		/// Checks run in this order: empty slots, missing target, gold against LIMITBREAK_COST,
		/// then a yes/no prompt whose true result cancels, then the leader hero. The limit-break
		/// conditions follow: trans_level must be 5, LEVEL must equal MAX_LEVEL, and all three
		/// skills must be at their max level.
		/// </summary>
		protected virtual IEnumerator StartLimitBreakProcess()
		{
			if( targetSlot.isEmpty == true )
			{
				yield return MessageBox.ShowOk("Text_SelectBaseMaterialPlease", (bool _) => { return; }, "Text_OK");
				yield break;
			}
			
			if( mtlSlot.isEmpty == true )
			{
				yield return MessageBox.ShowOk("Text_NoMaterialHero", (bool _) => { return; }, "Text_OK");
				yield break;
			}

			CharacterInformation targetInfo = targetSlot.GetCharacterInformation();
			if( targetInfo == null )
			{
				Debug.LogWarning("[HeroLimitBreakScript] targetInfo null");
				yield break;
			}

			if( targetInfo.LIMITBREAK_COST > UserDataManager.Instance().userinfo.gold ) 
			{
				yield return MessageBox.ShowOk("Text_LimitBreakNotEnoughMoney", (bool _) => { return; }, "Text_OK");
				yield break;
			}

			bool bCancel = false;
			yield return MessageBox.ShowYesNo("Text_FusionMaterialDelete", (bool result) => { bCancel = result; },"Text_OK", "Text_Cancel");
			if( bCancel == true ) yield break;

            UserInfo userInfo    = UserDataManager.Instance().userinfo;
			CharacterInformation mtlHero = mtlSlot.GetCharacterInformation();
			if( mtlHero == null )
			{
				Debug.LogWarning("[HeroLimitBreakScript] mtlHero null");
				yield break;
			}

			if (mtlSlot.UID == userInfo.leaderHeroID)
            {
				yield return MessageBox.ShowOk("Text_FusionMaterialHeroLeader", (bool _) => { return; }, "Text_OK");
                yield break;
            }
			
			// 한계돌파 조건 검사
			if ( targetInfo.trans_level != 5)
			{
				MessageBox.ShowOk("Text_Inv_CannotLimitBreak01", (bool _) => { return; }, "Text_OK");
				yield break;
			}
			if( targetInfo.LEVEL != targetInfo.MAX_LEVEL)
			{
				MessageBox.ShowOk("Text_Inv_CannotLimitBreak02", (bool _) => { return; }, "Text_OK");
				yield break;
			}
			if( targetInfo.skill_level_0 != targetInfo.skill_max_level_0 || targetInfo.skill_level_1 != targetInfo.skill_max_level_1 || targetInfo.skill_level_2 != targetInfo.skill_max_level_2)
			{
				MessageBox.ShowOk("Text_Inv_CannotLimitBreak03", (bool _) => { return; }, "Text_OK");
				yield break;
			}

			// Every exit after this point sends SetDestroy to the loading object, including the
			// success path after LimitBreakHero.
			GameObject loading = UtilFunctions.GetLoadingProgress();		

			yield return StartCoroutine(UserDataManager.Instance().GetPartyInfo());
			// A hero in an arena or guild arena defence party cannot be used, so this is checked
			// before any party is changed or saved.
			bool bArenaDefence = UserDataManager.Instance().IsInParty(PARTY_TYPE.ARENA_DEFENCE, mtlHero);
			if( bArenaDefence || UserDataManager.Instance().IsInParty(PARTY_TYPE.GUILD_ARENA_DEFENCE, mtlHero))
			{
				loading.SendMessage("SetDestroy");
				string msgKey = bArenaDefence ? "Text_PromoteMtlArenaMember" : "Text_TranscendenceMaterial_GuildWarDefencePartyMember";
				yield return MessageBox.ShowOk(msgKey, (bool _) => { return; }, "Text_OK");
				yield break;
			}
			// Removes the material hero from saved parties one at a time. Each pass scans every
			// container, zeroes the first match among the first six entries of a non-empty party,
			// refreshes that party's leader and saves it with SetParty. The scan then restarts,
			// and the loop ends when a pass finds no match. A match in an arena or guild arena
			// defence party stops the process with a message instead of saving.
			while(true)
			{
				bool bNoPartyMember = true;
				foreach(var partyContainer in UserDataManager.Instance().partyInfo)
				{
					if( partyContainer.Value == null) continue;
					foreach(var party in partyContainer.Value)
					{
						if( party.Value.Count > 0)
						{
							for(int i=0;i<6;++i)
							{
								long memberId = party.Value[i];
								if( memberId == 0) continue;
								if( memberId == mtlHero.id )
								{
									bNoPartyMember = false;
									party.Value[i] = 0;//DEL
									break;
								}
							}
							if(bNoPartyMember == false)
							{
								party.Value.RefreshLeader();

								if(partyContainer.Key == PARTY_TYPE.ARENA_DEFENCE)
								{
									loading.SendMessage("SetDestroy");
									yield return MessageBox.ShowOk("Text_PromoteMtlArenaMember", (bool _) => { return; }, "Text_OK");
									yield break;
								}
								else if(partyContainer.Key == PARTY_TYPE.GUILD_ARENA_DEFENCE)
								{
									loading.SendMessage("SetDestroy");
									yield return MessageBox.ShowOk("Text_TranscendenceMaterial_GuildWarDefencePartyMember", (bool _) => { return; }, "Text_OK");
									yield break;
								}

								yield return StartCoroutine(UserDataManager.Instance().SetParty(partyContainer.Key, party.Key, party.Value));
								break;
							}
						}
					}
					if(bNoPartyMember == false)
					{
						break;
					}
				}	
				if(bNoPartyMember == true)
				{
					break;
				}
			}

            // The limit break runs only after every party edit has been saved. The target is then
            // re-read from charInfo so that the effect and Initialize use the updated values.
            yield return StartCoroutine(UserDataManager.Instance().LimitBreakHero(targetInfo.id, mtlHero.id));
            loading.SendMessage("SetDestroy");

            ResetSlots();
            UISoundManager.Instance().PlaySound(UISoundManager.UISOUNDKEY.UI_Preferment);

			targetInfo = UserDataManager.Instance().charInfo[targetInfo.id];

            // 한계돌파 가능 팀원 수 갱신 하기
			CharacterInformation[] charInfos = UserDataManager.Instance().charInfo.Values.ToArray();
			List<CharacterInformation> LimitBreakMaterial = new List<CharacterInformation>();
			foreach( CharacterInformation charInfo in charInfos)
			{
				if(targetInfo.vnum/10 == charInfo.vnum/10 && charInfo.is_lock == false)
				{	
					LimitBreakMaterial.Add(charInfo);
				}
			}
			invScript.RefreshHeroInventory(LimitBreakMaterial.ToArray(), true, false, false);


			// The effect's two labels are filled only when its getter holds exactly two objects:
			// the first gets LEVEL and the second MAX_LEVEL.
			if( EffectPrefab != null )
			{
				UIObjectsGetterScript Getter = EffectPrefab.GetComponent<UIObjectsGetterScript>();
				if( Getter && Getter.IS_EMPTY == false && Getter.LENGHT == 2)
				{
					UILabel maxlevel = Getter.Objects[0].GetComponent<UILabel>();
					if(maxlevel)
					{
						maxlevel.text = targetInfo.LEVEL.ToString();
					}
					
					UILabel nextlevel = Getter.Objects[1].GetComponent<UILabel>();
					if(nextlevel)
					{
						nextlevel.text = targetInfo.MAX_LEVEL.ToString();
					}
				}

				EffectPrefab.SetActive(true);
			}
			
			// Re-initializing leaves the panel showing the refreshed target, with an empty
			// material slot and a disabled button.
			Initialize(targetInfo);

			UtilFunctions.SendTutorialMessage(TutorialScript.EVENT.EVENT_HERO_INV_PROMOTE_COMPLETE);
			
			ChatManager.Instance().SendHeroLimitBreak(targetInfo);
		}

		public void OnEnhance()
		{
			invScript.SetLimitBreakMode(false, 0.1f);
		}

		/// <summary>
		/// Does nothing without a target. Otherwise it updates both heroes' selection status,
		/// empties both slots and clears SelectedCharacterID. It then refreshes the inventory with
		/// the list from GetLimitBreakTarget.
		/// </summary>
		public void OnFusionCancel ()
		{

			CharacterInformation target = targetSlot.GetCharacterInformation();
			if(target != null)
			{
				invScript.heroInventory.SetSelectHeroStatus(target.id, false, false, false, false);

				CharacterInformation mtlheroinfo = mtlSlot.GetCharacterInformation();
				if(mtlheroinfo  != null)
				{
					invScript.heroInventory.SetSelectHeroStatus(mtlheroinfo.id, false, true, false, false);
					mtlSlot.Initialize(null);
					mtlSlot.gameObject.SetActive(false);
				}

				TargetSlotInitialize(null);
				targetSlot.gameObject.SetActive(false);
				UpdateNextStat();

				invScript.SelectedCharacterID = 0;
				
				SettingButtn(false);

				invScript.RefreshHeroInventory(invScript.GetLimitBreakTarget(), false, true, false);

				UISoundManager.Instance().PlaySound (UISoundManager.UISOUNDKEY.UI_SlotOff);
			}
		}

		/// <summary>
		/// The price is the target's LIMITBREAK_COST with group separators, and any '.' is replaced
		/// by ',', e.g. 1.234.567 becomes 1,234,567. When enabling with no target, the previous
		/// price text is left unchanged.
		/// </summary>
		public void SettingButtn(bool on)
		{
			if(on== true)
			{
				DisableBtn.SetActive(false);
				LimitBtn.SetActive(true);

				if( targetSlot != null && targetSlot.isEmpty == false)
				{
					int cost = 0;
					cost += targetSlot.GetCharacterInformation().LIMITBREAK_COST;
					price.text = string.Format("{0:N0}", cost).Replace('.', ',');
				}
			}
			else
			{
				DisableBtn.SetActive(true);
				LimitBtn.SetActive(false);
				price.text = "0";
			}
		}

		public void OnEffectClose()
		{
			if( EffectPrefab && EffectPrefab.activeSelf == true )
			{
				EffectPrefab.SetActive(false);
			}
		}

		/// <summary>
		/// A hero qualifies as material when it is unlocked and its vnum divided by 10 matches the
		/// target's, the same rule used to build the list after a limit break. The target slot's
		/// hero is read directly, so it is expected to be filled.
		/// </summary>
		public bool IsMtl(CharacterInformation info)
		{
			if( targetSlot == null ) return false;
			if( info == null ) return false;
			if( targetSlot.GetCharacterInformation().vnum/10 == info.vnum/10 && info.is_lock == false )
			{
				return true;
			}
			return false;
		}
}
