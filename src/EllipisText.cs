/*
 * Sizes a background sprite and shortens a label's text to the first wrapped portion plus an
 * ellipsis suffix. Text given before Start, or before the label is found, is stored and applied
 * once Start locates the label.
 */
using UnityEngine;
using System.Collections.Generic;

public class EllipisText : MonoBehaviour
{
    public int SkillCount { get; set; }
    private bool isProcessWidth = true;
    public bool IsProcessWidth
    {
        get { return isProcessWidth; }
        set { isProcessWidth = value; }
    }

    private bool isStart = false;
    private string prevStartStr;
    private UILabel uiLabel;

	/// <summary>
	/// Width is 500 when IsProcessWidth is on and SkillCount exceeds 4, otherwise 631.
	/// </summary>
	private
    void Start()
    {
        isStart = true;

        System.Func<int, int> widthBySkillCount = new System.Func<int, int>(skillCount =>
		                                   {
											return skillCount > 4 ? 500 : 631;
		                                   });

        UISprite backgroundSprite;
        if (UtilFunctions.GetChildComponentByName(gameObject, "BG", out backgroundSprite))
        {
            backgroundSprite.width = isProcessWidth ? widthBySkillCount(SkillCount) : 631;
            backgroundSprite.UpdateAnchors();
            backgroundSprite.Update();
        }

        if (UtilFunctions.GetChildComponentByName(gameObject, "Text", out uiLabel, false))
        {
            uiLabel.UpdateAnchors();
            uiLabel.Update();

            if (!string.IsNullOrEmpty(prevStartStr))
            {
                ProcessEllipsisText(prevStartStr);
            }
        }
    }

    public void ProcessEllipsisText(string text)
    {
        if (text.Length <= 0) return;

        // Too early: keep the text for Start to replay.
        if (uiLabel == null || !isStart)
        {
            prevStartStr = text;
            return;
        }

        uiLabel.UpdateNGUIText();
        string wrapped;
        // WrapText returns true when the text fits; otherwise wrapped holds the part that fits.
        var result = NGUIText.WrapText(text, out wrapped, false);
        if (result)
        {
            uiLabel.text = text;
            return;
        }

        // 첫번째에서 부터 line 끊기는 지점을 찾는다.
        if (wrapped.Length <= 0)
        {
            uiLabel.text = text;
            return;
        }

        // A trailing parenthesized part is kept after the dots, e.g. "...  (Lv3)".
        var extractTextIndx = text.LastIndexOf("(");
        var suffixText = extractTextIndx >= 0 ? string.Format("...  {0}", text.Substring(extractTextIndx)) : "...";

        // extractText가 null이면 "..." 추가
        var lastIndex = wrapped.Length-1 - (suffixText.Length - 1);
        if (lastIndex < 0)
        {
            uiLabel.text = wrapped;
            return;
        }

        var insertedText = wrapped.Insert(lastIndex, suffixText);
        // lastIndex + "..."
        var removeIndex = lastIndex + suffixText.Length;

        uiLabel.text = insertedText.Remove(removeIndex);
    }
}
