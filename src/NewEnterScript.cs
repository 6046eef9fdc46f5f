/*
 * Drives a difficulty picker: a title widget shows the current difficulty's localized name, level
 * text and color, and a popup of toggles chooses a new one. OnOpenDifficulty flips the popup's
 * visibility and fills its buttons. OnDifficult turns the picked toggle back into an index,
 * redraws the title and, after its first call, flips the popup again. CurrentDifficulty indexes
 * the popup's toggles, difficult_popup_buttons and difficult_popup_labels alike, so all three must
 * list difficulties in the same order.
 */
using UnityEngine;

public class NewEnterScript : MonoBehaviour {
	protected int CurrentDifficulty = 0;


	public GameObject DifficultyTitle;
	public GameObject DifficultPopup;
	public GameObject DifficultTemplate;

	public GameObject[] difficult_popup_buttons;
	public UILabel[] difficult_popup_labels;

	protected int MaxDifficulty = 3;
	public int DifficultPopupHeight = 60;

	/// <summary>
	/// Lets the first OnDifficult call set the index without touching the popup; every later
	/// selection calls OnOpenDifficulty, which flips the popup's visibility.
	/// </summary>
	private bool bFirstSetting = true;

	void Start()
	{
		SetDifficulty();
	}



	/// <summary>
	/// Raises the open difficult event.
	/// </summary>
	public void OnOpenDifficulty()
	{
		if(DifficultPopup != null)
		{
			DifficultPopup.SetActive(!DifficultPopup.activeSelf);

            SetDifficulty();

			if(DifficultPopup.activeSelf)
			{
				if(difficult_popup_buttons != null)
				{
                    // Name and level keys come in pairs, so button i reads entries 2i and 2i+1;
                    // for i = 2 that is entries 4 and 5, the Hell pair. The loop starts at 1, so
                    // button 0's labels are not set here.
                    string[] difficultLabels = new string[6]{Localization.Get(@"Difficulty_Normal"), Localization.Get(@"Difficulty_Normal_Level"),
                                                             Localization.Get(@"Difficulty_Hard"), Localization.Get(@"Difficulty_Hard_Level"), 
                                                             Localization.Get(@"Difficulty_Hell"), Localization.Get(@"Difficulty_Hell_Level")};

                    for (int difficult_index = 1; difficult_index < MaxDifficulty; ++difficult_index)
                    {
                        GameObject nameObject = UtilFunctions.GetChildObjectByName(difficult_popup_buttons[difficult_index], @"DifficultLabel");
                        GameObject levelObject = UtilFunctions.GetChildObjectByName(difficult_popup_buttons[difficult_index], @"DifficultLevelLabel");
                        nameObject.GetComponent<UILabel>().text = difficultLabels[difficult_index * 2];
                        levelObject.GetComponent<UILabel>().text = difficultLabels[difficult_index * 2 + 1];
						difficult_popup_buttons[difficult_index].SendMessage(@"RepositionNow", SendMessageOptions.DontRequireReceiver);
					}
				}

				UIToggle[] selectedToggles = DifficultPopup.GetComponentsInChildren<UIToggle>();
				// Checks the toggle whose position among the popup's toggles equals
				// CurrentDifficulty, so the opened popup shows the current choice.
				selectedToggles[CurrentDifficulty].value = true;
			}
		}
	}

	/// <summary>
	/// Sets the difficulty.
	/// </summary>
	private void SetDifficulty()
	{
		if(DifficultyTitle == null)
		{ return; }

		GameObject nameObject = UtilFunctions.GetChildObjectByName(DifficultyTitle, @"DifficultLabel");
		GameObject levelObject = UtilFunctions.GetChildObjectByName(DifficultyTitle, @"DifficultLevelLabel");
		string difficultyKey = string.Empty;
		string levelKey = string.Empty;

		switch(CurrentDifficulty)
		{
		case 0:
			difficultyKey = @"Difficulty_Normal";
			levelKey = @"Difficulty_Normal_Level";
            break;
		case 1:
			difficultyKey = @"Difficulty_Hard";
			levelKey = @"Difficulty_Hard_Level";
            break;
		case 2:
			difficultyKey = @"Difficulty_Hell";
			levelKey = @"Difficulty_Hell_Level";
            break;
		}
		UILabel label = nameObject.GetComponent<UILabel>();
		UILabel subLabel = levelObject.GetComponent<UILabel>();
		// The title takes its color from the popup label at the same index, so
		// difficult_popup_labels needs an entry for every value CurrentDifficulty can hold.
		label.color = difficult_popup_labels[CurrentDifficulty].color;
		label.text = Localization.Get(difficultyKey);
		subLabel.text = Localization.Get(levelKey);

		DifficultyTitle.SendMessage(@"RepositionNow", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Raises the difficult event.
	/// </summary>
	/// <param name="toggle">Toggle.</param>
	public void OnDifficult(UIToggle toggle)
	{
		if(toggle.value)
		{
			UIToggle[] toggles = DifficultPopup.GetComponentsInChildren<UIToggle>();

			int index = 0;
			// The toggle's position in child order becomes the difficulty index; the third toggle
			// found, for example, gives CurrentDifficulty 2.
			foreach(UIToggle item in toggles)
			{
				if(item == toggle)
				{
                    CurrentDifficulty = index;

					SetDifficulty();

					if(!bFirstSetting)
					{ OnOpenDifficulty(); }
                    bFirstSetting = false;

					break;
				}
				++index;
			}
		}
	}
}
