using UnityEngine;
using System.Collections;

/// <summary>
/// Promote page of the hero inventory: a target hero at max level takes one material hero of the
/// same star rate and rises one star.
/// </summary>
public class HeroPromoteScript : MonoBehaviour
{
	public HeroSlot targetSlot = null;
	public HeroSlot mtlSlot = null;
	public GameObject PromoteBtn = null;
	public GameObject DisableBtn = null;

	public WorldInventoryScript invScript = null;

	public void Initialize(CharacterInformation target)
	{
		targetSlot.gameObject.SetActive(true);
		targetSlot.Initialize(target);

		mtlSlot.Initialize(null);
		mtlSlot.gameObject.SetActive(false);

		SettingButton(false);
	}

	/// <summary>
	/// Picking the hero that is already the material again removes it.
	/// </summary>
	public void OnHero(CharacterInformation info)
	{
		if (mtlSlot.gameObject.activeSelf && mtlSlot.UID == info.id)
		{
			mtlSlot.Initialize(null);
			mtlSlot.gameObject.SetActive(false);
			SettingButton(false);
			return;
		}

		mtlSlot.Initialize(info);
		mtlSlot.gameObject.SetActive(true);
		SettingButton(true);
	}

	// The target was deselected in the inventory.
	public void OnEnhanceCancel()
	{
		targetSlot.Initialize(null);
		mtlSlot.Initialize(null);
		mtlSlot.gameObject.SetActive(false);
		SettingButton(false);
	}

	public void OnPromote()
	{
		StartCoroutine(PromoteProcess());
	}

	protected IEnumerator PromoteProcess()
	{
		if (targetSlot.isEmpty)
		{
			yield return MessageBox.ShowOk("Text_SelectBaseMaterialPlease", (bool _) => { return; }, "Text_OK");
			yield break;
		}

		if (mtlSlot.isEmpty)
		{
			yield return MessageBox.ShowOk("Text_NoMaterialHero", (bool _) => { return; }, "Text_OK");
			yield break;
		}

		if (mtlSlot.UID == UserDataManager.Instance().userinfo.leaderHeroID)
		{
			yield return MessageBox.ShowOk("Text_FusionMaterialHeroLeader", (bool _) => { return; }, "Text_OK");
			yield break;
		}

		bool bCancel = false;
		yield return MessageBox.ShowYesNo("Text_FusionMaterialDelete", (bool result) => { bCancel = result; }, "Text_OK", "Text_Cancel");
		if (bCancel)
			yield break;

		long targetId = targetSlot.UID;
		long mtlId = mtlSlot.UID;

		GameObject loading = UtilFunctions.GetLoadingProgress();
		yield return StartCoroutine(UserDataManager.Instance().PromoteHero(targetId, new long[] { mtlId }));
		loading.SendMessage("SetDestroy");

		invScript.heroInventory.SetSelectHeroStatus(mtlId, false, true);

		CharacterInformation target;
		UserDataManager.Instance().charInfo.TryGetValue(targetId, out target);
		Initialize(target);

		// The material list depends on the target's star rate, which has just changed.
		invScript.SetPromoteMode(true, 0f);
	}

	protected void SettingButton(bool bEnable)
	{
		if (PromoteBtn != null)
			PromoteBtn.SetActive(bEnable);
		if (DisableBtn != null)
			DisableBtn.SetActive(!bEnable);
	}
}
