/*
 * Runs a hero detail screen whose panels are switched by UI toggles. OpenHeroPanel loads the
 * hero's data into the attached HeroSlot, whose UID then keys every later lookup. While the equip
 * panel is open, EquipPreview works out the stats with a candidate item in one slot. It writes the
 * differences into labels under that panel and sends the previewed stats to the info panel.
 */
using UnityEngine;

public class HeroScript : MonoBehaviour
{
	public UIToggle[] menus;
	public GameObject InfoPanel;
	public GameObject EvolvePanel;
	public GameObject AwakePanel;
	public GameObject FusionPanel;
	public GameObject EquipPanel;
	public InventoryScript Inventory;

	/// <summary>
	/// GetComponent runs on every access; its UID is the hero key used by the other methods.
	/// </summary>
	public HeroSlot HeroSlot { get { return gameObject.GetComponent<HeroSlot>(); } }

	void OpenHeroPanel(long id)
	{
		CharacterInformation info = UserDataManager.Instance().charInfo[id];
		HeroSlot.Initialize(info);	

		// When the first toggle is already on, ShowInformation is called directly so the panel
		// refreshes for the new hero.
		if(menus[0].value)
		{
			ShowInformation(menus[0]);
		}
		else
		{
			menus[0].value = true;
		}
	}

	#region Show Panels
	public void ShowInformation(UIToggle toggle)
	{
		InfoPanel.SetActive(toggle.value);
		if(toggle.value)
		{
			InfoPanel.GetComponent<HeroInformationScript>().ShowInformation(HeroSlot.UID);
		}
	}

	public void ShowEnvolve(UIToggle toggle)
	{
		EvolvePanel.SetActive(toggle.value);
	}

	public void ShowAwake(UIToggle toggle)
	{
		AwakePanel.SetActive(toggle.value);
	}

	public void ShowFusion(UIToggle toggle)
	{
		FusionPanel.SetActive(toggle.value);
		if(FusionPanel.activeSelf)
		{
			FusionPanel.SendMessage("Initialize", HeroSlot);
		}
	}

	public void ShowEquip()
	{
		if(!EquipPanel.activeSelf)
		{
			EquipPanel.SetActive(true);
		}
		// Passing null clears the preview, as described in EquipPreview.
		EquipPreview(0, null);
	}

	public void HideEquip()
	{
		EquipPanel.SetActive(false);
		InfoPanel.SendMessage("ShowInformation", HeroSlot.UID, SendMessageOptions.DontRequireReceiver);
	}
	#endregion

	void SetEquipPreviewValue(string id, float value)
	{
		// Expects a child named by id with its own child "Value", both holding a UILabel.
		GameObject Obj = UtilFunctions.FindChild(EquipPanel, id, false);
		GameObject valObj = UtilFunctions.FindChild(Obj, "Value", false);
		UILabel prevLabel = Obj.GetComponent<UILabel>();
		UILabel val = valObj.GetComponent<UILabel>();

		// Only the magnitude is shown; the sign is carried by the Up/Down text and colour, e.g. -5
		// shows "5" in red with Text_Down.
		val.text = string.Format("{0}", Mathf.Abs(value));

		var color = value > 0 ? Color.blue : Color.red;
		prevLabel.text = Localization.Get(value > 0 ? "Text_Up" : "Text_Down");

		// A zero delta hides both labels.
		prevLabel.enabled = val.enabled = !(value == 0);

		val.color = prevLabel.color = color;
	}

	public void EquipPreview(int slotIdx, ItemSlot itemSlot)
	{
		if(EquipPanel.activeSelf)
		{
			// The info panel shows the hero's current stats and every delta label is hidden.
			if(itemSlot == null)
			{
				InfoPanel.SendMessage("ShowInformation", HeroSlot.UID, SendMessageOptions.DontRequireReceiver);
				SetEquipPreviewValue("HP", 0);
				SetEquipPreviewValue("ATK", 0);
				SetEquipPreviewValue("ATK_SPEED", 0);
				SetEquipPreviewValue("DEF", 0);
				SetEquipPreviewValue("SPEED", 0);
				SetEquipPreviewValue("CONCENTRATE", 0);

				return;
			}

			CharacterInformation info = UserDataManager.Instance().charInfo[HeroSlot.UID];
			// These are copies, so replacing the entry at slotIdx (0 to 2) leaves info unchanged.
			long[] itemSlots = new long[3] { info.itemSlot0, info.itemSlot1, info.itemSlot2 };
			long[] runeSlots = new long[3] { info.runeSlot0, info.runeSlot1, info.runeSlot2 };
			itemSlots[slotIdx] = itemSlot.UID;

			CharacterStatInfo origin = info.STAT;
			
			CharacterStatInfo preview = info.GetStat(itemSlots, runeSlots, true);

			// A positive delta means the candidate item raises that stat.
			int deltaHp = preview.HPMaximum - origin.HPMaximum;
			int deltaAtk = preview.ATK - origin.ATK;
			float deltaAtkSpd = preview.AtkSpeed - origin.AtkSpeed;
			int deltaDef = preview.DEF - origin.DEF;

			float deltaMovSpd = preview.MoveSpeed - origin.MoveSpeed;
			// The CONCENTRATE label shows the change in CriRate.
			float deltaConcentrate = preview.CriRate - origin.CriRate;

			SetEquipPreviewValue("HP", deltaHp);
			SetEquipPreviewValue("ATK", deltaAtk);
			SetEquipPreviewValue("ATK_SPEED", deltaAtkSpd);
			SetEquipPreviewValue("DEF", deltaDef);
			SetEquipPreviewValue("SPEED", deltaMovSpd);
			SetEquipPreviewValue("CONCENTRATE", deltaConcentrate);

			InfoPanel.SendMessage("ShowInformation", preview, SendMessageOptions.DontRequireReceiver);
		}
	}
}
