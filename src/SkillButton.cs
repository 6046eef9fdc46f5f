/*
 * Drives one hero's skill panel in the battle HUD. Init takes a PlayerController, keeps its
 * enabled Skill components sorted by Slot, and binds the i-th skill to the i-th entry of
 * subButtons, caching that button's child widgets in a SubButton. Update then redraws the HP
 * gauge, face dimming, cooldown fill, countdown text, ready highlight and reservation marker every
 * frame from the controller and Battle state. Touches arrive through OnPress or OnSubButton, which
 * set currentIndex before OnSkill casts or reserves that skill. Init can be rerun through
 * ReloadSkills or ReloadHeroSkill to rebind the panel to another hero.
 */
using System;
using UnityEngine;

public class SkillButton : MonoBehaviour
{
	public GameObject[] subButtons;
	public UISprite skillGauge;
	public UISprite hpGauge;
	public UITexture selection;
	public GameObject unbeatableObj;

	private PlayerController pc;

	/// <summary>
	/// Index into skills picked by the last touch; OnSkill ignores values outside 0 to
	/// skills.Length - 1.
	/// </summary>
	private int currentIndex;

	private Skill[] skills;

	/// <summary>
	/// Parallel to subButtons and indexed the same way; entries stay default, with a null Go, where
	/// the button is null or has no skill, and Update skips those.
	/// </summary>
	private SkillButton.SubButton[] subInfos;

	/// <summary>
	/// Per sub button "Effect_SkillUsing" objects, switched on by OnSkillUsingFx with the same
	/// index as subInfos.
	/// </summary>
	private GameObject[] subinfosUsingFx;

	public UITexture faceTexture;
	public GameObject goWorldBossNextFace;
	public UITexture nextFaceTexture;

	private GameObject goReloadHero;

	private string nextHeroFace;

	public void Init(PlayerController newPC)
	{
		Battle battle = UtilFunctions.GetBattleScript();

		this.pc = newPC;
		this.skills = pc.GetComponents<Skill>();

		var listSkill = new System.Collections.Generic.List<Skill>(skills);

		// After each removal the counter restarts the scan from the first entry, so the loop ends
		// with only enabled skills left.
		for (int cnt = 0; cnt < listSkill.Count; ++cnt) {
			if (false == listSkill[cnt].enabled) {
				listSkill.RemoveAt(cnt);
				cnt = -1;
				continue;
			}
		}

		// Ascending by Slot, so a skill with Slot 1 lands before one with Slot 3 and takes the
		// lower sub button.
		listSkill.Sort(delegate(Skill left, Skill right) {
			if( left.Slot > right.Slot ) {
				return 1;
			}
			else if( left.Slot < right.Slot ) {
				return -1;
			}

			return 0;
		});

		skills = listSkill.ToArray();

		// With no sub buttons both arrays stay null, and Update returns before its per-skill loop.
		if (0 < subButtons.Length) {
			this.subInfos = new SkillButton.SubButton[subButtons.Length];
			this.subinfosUsingFx = new GameObject[subButtons.Length];
		}

		for (int index = 0; index < subButtons.Length; ++index)
		{
			GameObject subObj = this.subButtons[index];

			if (null == subObj) {
				continue;
			}

			// Sub button i shows skills[i]; buttons past the skill count take the else branch.
			if (index < skills.Length && null != subObj) {
				SkillButton.SubButton sub = new SkillButton.SubButton();

				Skill skill = skills[index];

				subObj.SetActive (true);

				// In world boss mode a button that has a skill is switched to its filled look.
				if (WORLD_TYPE.WORLDBOSS == battle.BATTLE_INFO.world) {
					subObj.GetComponent<SkillButtonObj>().Init(true);
				}
				

				sub.Go = subObj;

				sub.Icon = (UITexture)UtilFunctions.GetChildObjectByName(sub.Go, "SkillTexture", false).GetComponent (typeof(UITexture));
				sub.CoolTime = (UISprite)UtilFunctions.GetChildObjectByName(sub.Go, "CoolTime", false).GetComponent (typeof(UISprite));
				sub.CoolTimeValue = sub.CoolTime.gameObject.GetComponentInChildren<UILabel>();
				sub.Reserved = UtilFunctions.GetChildObjectByName(sub.Go, "Reserved", true);

				// The reservation marker starts out matching the skill's Waiting flag.
				if (sub.Reserved) {
					sub.Reserved.SetActive(skill.Waiting);
				}

				sub.Active = UtilFunctions.GetChildObjectByName(sub.Go, "Active", false);

				if (sub.Active) {
					sub.Active.SetActive(false);
				}

				UISprite skillType = null;
				// The type sprite follows the skill's target; a target not listed leaves the
				// sprite as it was.
				if( UtilFunctions.GetChildComponentByName<UISprite>(sub.Go, "SkillType", out skillType, false) ) {
					switch(skill.Target) {
					case Skill.TargetType.Enemy:
						skillType.spriteName = "stage_icon01";
						break;
					case Skill.TargetType.Team:
						skillType.spriteName = "stage_icon02";
						break;
					case Skill.TargetType.All:
						skillType.spriteName = "stage_icon03";
						break;
					}
				}

				if (skill.Icon)
				{
					sub.Icon.mainTexture = skill.Icon;

					// The first skill's icon is also copied onto the panel's own SkillTexture
					// child.
					if( 0 == index ) {
						UITexture skillTexture = (UITexture)UtilFunctions.GetChildObjectByName(gameObject, "SkillTexture", false).GetComponent(typeof(UITexture));
						skillTexture.mainTexture = skill.Icon;
					}
				}

				this.subInfos[index] = sub;

				this.subinfosUsingFx[index] = UtilFunctions.GetChildObjectByName(sub.Go, "Effect_SkillUsing", true);
			}
			else {
				// In world boss mode unused buttons stay visible in their empty look; elsewhere
				// they are hidden.
				if (WORLD_TYPE.WORLDBOSS == battle.BATTLE_INFO.world) {
					subObj.SetActive (true);
					subObj.GetComponent<SkillButtonObj>().Init(false);
				}
				else {
					subObj.SetActive (false);
				}
			}
		}

		this.faceTexture.mainTexture = AssetBundleManager.Instance().GetIcon(pc.characterInfo.face_path);

		// The next-hero face appears only in world boss mode, and only once a face path has been
		// stored.
		if( WORLD_TYPE.WORLDBOSS == battle.BATTLE_INFO.world ) {
			// nextHeroFace is set by ReloadHero, ReloadSkills or SetNextHeroFace before Init runs.
			if( null != nextHeroFace ) {
				this.nextFaceTexture.mainTexture = AssetBundleManager.Instance().GetIcon(nextHeroFace);
				goWorldBossNextFace.SetActive(true);
			}
			else {
				goWorldBossNextFace.SetActive(false);
			}
		}
		else {
			goWorldBossNextFace.SetActive(false);
		}

		// The panel stays visible in world boss mode even without skills; elsewhere a hero with no
		// enabled skill hides it.
		if( WORLD_TYPE.WORLDBOSS == battle.BATTLE_INFO.world ) {
			gameObject.SetActive(true);
		}
		else {
			gameObject.SetActive(0 < skills.Length);
		}

		// The unbeatable marker mirrors reviveNoDamage at bind time; SetReviveFx toggles it later.
		if (unbeatableObj) {
			if (newPC.reviveNoDamage)
				unbeatableObj.SetActive(true);
			else
				unbeatableObj.SetActive(false);
		}
	}

	private void Update()
	{
		if (pc)
		{
			Battle battle = UtilFunctions.GetBattleScript();

			if( hpGauge )
				hpGauge.fillAmount = pc.HPRate;

			// A dead hero's face is drawn at 30% alpha; alpha is written only when it differs.
			if (faceTexture != null) {
				if (pc.IsDead) {
					if (faceTexture.alpha != 0.3f)
						faceTexture.alpha = 0.3f;
				} else {
					if (faceTexture.alpha != 1f)
						faceTexture.alpha = 1;
				}
			}

			// Per-skill drawing needs Init to have run with at least one sub button.
			if (null == this.subInfos || null == this.skills) {
				return;
			}

			// Bounded by both lengths, since subInfos follows the button count and skills the
			// enabled skill count.
			for (int index = 0; index < subInfos.Length && index < this.skills.Length; ++index) {
				SkillButton.SubButton sub = this.subInfos [index];
				if(null != sub.Go && sub.Go.activeSelf) {
					if (sub.CoolTime) {

						// For a Cost above one second the fill is the remaining fraction of Cost,
						// e.g. Cost 20, RemainTime 5 gives 0.25; otherwise RemainTime itself is
						// the fill.
						if (1 < this.skills [index].Cost) {
							float per = (this.skills [index].Cost - this.skills [index].RemainTime) / this.skills [index].Cost;
							sub.CoolTime.fillAmount = 1 - per;
						}
						else {
							sub.CoolTime.fillAmount = this.skills [index].RemainTime;
						}

						if( sub.CoolTimeValue ) {
							// The countdown shows only while the cost is unmet and ten seconds or
							// less remain; e.g. RemainTime 3.6 reads "4" and 0.42 reads "0.4". The
							// label text is reassigned only when it changes.
							sub.CoolTimeValue.gameObject.SetActive(false == this.skills[index].EnoughCost && this.skills[index].RemainTime <= 10.0f);
							if( sub.CoolTimeValue.gameObject.activeSelf ) {
								string text = string.Format(this.skills [index].RemainTime >= 1 ? "{0:F0}" : "{0:F1}", this.skills[index].RemainTime);
								if (text != sub.CoolTimeValue.text) {
									sub.CoolTimeValue.text = text;
								}
							}
						}

					}

					// The icon is greyed while the hero is dead or may not use skills.
					if( sub.Icon && (pc.IsDead || !pc.CanUseSkill) ) {
						sub.Icon.color = Color.gray;
					}
					else {
						sub.Icon.color = Color.white;
					}

					if (sub.Active) {
						// The ready highlight needs enough cost and CanUseSkill, and is forced off
						// whenever the battle is not playing.
						bool bActive = this.skills[index].EnoughCost && pc.CanUseSkill;
						if (null != battle && false == battle.IsPlaying) {
							bActive = false;
						}

						sub.Active.SetActive(bActive);
					}



					if (null != subInfos[index].Reserved) {
						bool bReserved = false;

						// The reservation marker shows only in auto mode, even if a skill is
						// Waiting.
						if (null != battle && battle.IsAutoMode) {
							bReserved = skills[index].Waiting;
						}

						subInfos[index].Reserved.SetActive(bReserved);
					}
				}
			}
		}
	}

	public void OnSubButton( GameObject button )
	{
		// The index is the last character of the button's name, so names must end in a digit from
		// 0 to 9; any other character makes Convert.ToInt32 throw a FormatException.
		int index = System.Convert.ToInt32(button.name.Substring(button.name.Length - 1));
		currentIndex = index;

		OnSkill();
	}

	public void OnPress(bool bPressed)
	{
		// The HUD hears every press and release, even for a dead hero.
		UIBattleHUD battleHUD = UtilFunctions.GetUIRoot().GetComponent<UIBattleHUD>();
		battleHUD.OnSkillButton(pc.gameObject, bPressed);

		if (pc.IsDead) {
			return;
		}

		// Not support multiple touch
		for( int index = 0; index < subButtons.Length; ++ index ) {
			GameObject current = subButtons[index];
			// Buttons beyond the skill count are ignored.
			if( index >= skills.Length )
				continue;
			// A button matches when its collider was UICamera's last hit and the current touch ray
			// still crosses its bounds; a match also swaps the panel's Texture child to that
			// skill's icon.
			if( current.collider == UICamera.lastHit.collider) {
				if( current.collider.bounds.IntersectRay(UICamera.currentRay) ) {
					currentIndex = index;

					GameObject texture = UtilFunctions.GetChildObjectByName(gameObject, "Texture", false);

					if (texture) {
						UITexture currentTexture = (UITexture)texture.GetComponent(typeof(UITexture));
						if (currentTexture) {
							currentTexture.mainTexture = skills[index].Icon;
						}
					}

					OnSkill ();
				}
			}
		}
	}


	public void OnSkill()
	{
		if (pc.bTutorialControl && !pc.bTutorialAllowSkill)
			return;

		if (null == pc || pc.IsDead) {
			return;
		}

		if( 0 > currentIndex || currentIndex >= skills.Length ) {
			return;
		}

		Battle battle = UtilFunctions.GetBattleScript();

		if (battle.ForceAutoMode) {
			return;
		}

		// In auto-skill mode, tapping a skill that cannot fire yet toggles its Waiting flag,
		// reserving or cancelling it instead of casting.
		if( pc.AutoSkillMode ) {
			if( false == skills[currentIndex].EnoughCost || false == pc.CanUseSkill || false == pc.IsReady ) {
				skills[currentIndex].Waiting = !skills[currentIndex].Waiting;
				return;
			}
		}


		// The skill fires only when the hero is ready and may use skills: the UI root gets
		// OnUsedSkill first, then the reservation is cleared and DoSkill(false) runs. Otherwise
		// the tap does nothing.
		if( pc.IsReady  && pc.CanUseSkill) {
			UtilFunctions.GetUIRoot().BroadcastMessage( "OnUsedSkill", pc.gameObject, SendMessageOptions.DontRequireReceiver );

			skills[currentIndex].Waiting = false;

			skills[currentIndex].DoSkill(false);

			UtilFunctions.SendTutorialMessage( TutorialScript.EVENT.EVENT_BATTLE_SKILL_BUTTON );
		}
	}

	public void OnSkillInfo( GameObject button )
	{
		int index = System.Convert.ToInt32(button.name.Substring(button.name.Length - 1));

		// Indices past the skill count, and skills without a description, open no panel.
		if (index < skills.Length) {
			GameDataTable.CSkillDesc skillDesc = skills[index].GetSkillDesc();

			if (null != skillDesc) {
				UtilFunctions.CreateSkillInfoPanel( skillDesc, skills[index].Level );
			}
		}
	}

	public void OnFaceClick()
	{
	}

	public void OnSelection( bool bEnable )
	{
		if (selection) {
			selection.gameObject.SetActive(bEnable);
		}
	}

	/// <summary>
	/// Stores the next face so Init shows it, rebinds to the owner's PlayerController, then asks
	/// the parent UIGrid to reposition because Init may show or hide this panel.
	/// </summary>
	public void ReloadSkills(GameObject owner, string _nextHeroFace)
	{
		nextHeroFace = _nextHeroFace;

		Init(owner.GetComponent<PlayerController>());

		gameObject.transform.parent.GetComponent<UIGrid>().repositionNow = true;
	}

	/// <summary>
	/// Only records the owner and the next face; ReloadHeroSkill must be called afterwards to apply
	/// them.
	/// </summary>
	public void ReloadHero(GameObject owner, string _nextHeroFace)
	{
		this.goReloadHero = owner;
		this.nextHeroFace = _nextHeroFace;
	}

	/// <summary>
	/// Rebinds to the owner stored by ReloadHero, stops the TweenRotation and resets the rotation
	/// so the panel ends upright, then repositions the grid.
	/// </summary>
	public void ReloadHeroSkill()
	{
		Init(goReloadHero.GetComponent<PlayerController>());

		gameObject.GetComponent<TweenRotation>().enabled = false;
		gameObject.transform.localRotation = Quaternion.identity;

		gameObject.transform.parent.GetComponent<UIGrid>().repositionNow = true;
	}

	public void SetReviveFx(bool _on)
	{
		unbeatableObj.SetActive(_on);
	}

	/// <summary>
	/// _slot follows the sorted skill order used for subinfosUsingFx; the effect is only switched
	/// on here.
	/// </summary>
	public void OnSkillUsingFx(int _slot)
	{
		if (null != subinfosUsingFx[_slot])
		{
			if (subinfosUsingFx.Length > _slot)
			{
				subinfosUsingFx[_slot].SetActive(true);
			}
		}
	}

	public void SetNextHeroFace(string _nextHeroFace)
	{
		this.nextHeroFace = _nextHeroFace;
	}

	public void SetTagHero()
	{
		pc.SetTagParty();
	}

	/// <summary>
	/// Child widgets of one sub button, looked up by name in Init; Reserved and Active may be null
	/// when the child is absent, so their uses are guarded.
	/// </summary>
	private struct SubButton {
		public GameObject Go;
		public UITexture Icon;
		public UISprite CoolTime;
		public UILabel CoolTimeValue;
		public GameObject Reserved;
		public GameObject Active;
	}
}
