// Replacement for NGUI's UILabel and NGUIText: a label keeps its text and style; line wrapping is measured with a fixed-width model (half the font size per narrow character, the full size per wide one), nothing is drawn.
using System.Text;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	[SerializeField] private string mText = string.Empty;
	[SerializeField] private int mFontSize = 16;
	[SerializeField] private FontStyle mFontStyle = FontStyle.Normal;
	[SerializeField] private Font mTrueTypeFont;
	[SerializeField] private Effect mEffectStyle = Effect.None;
	[SerializeField] private Color mEffectColor = Color.black;
	[SerializeField] private bool mApplyGradient = false;
	[SerializeField] private Color mGradientTop = Color.white;
	[SerializeField] private Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);
	[SerializeField] private int mMaxLineCount = 0;
	[SerializeField] private Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] private bool mOverflowEllipsis = false;
	[SerializeField] private int mSpacingY = 0;
	private string mProcessedText;

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? string.Empty;
			mProcessedText = null;
			if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight)
				ProcessText();
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = Mathf.Clamp(value, 0, 256); mProcessedText = null; }
	}

	public FontStyle fontStyle
	{
		get { return mFontStyle; }
		set { mFontStyle = value; }
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont; }
		set { mTrueTypeFont = value; }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { mEffectStyle = value; }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { mEffectColor = value; }
	}

	public bool applyGradient
	{
		get { return mApplyGradient; }
		set { mApplyGradient = value; }
	}

	public Color gradientTop
	{
		get { return mGradientTop; }
		set { mGradientTop = value; }
	}

	public Color gradientBottom
	{
		get { return mGradientBottom; }
		set { mGradientBottom = value; }
	}

	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set { mMaxLineCount = Mathf.Max(value, 0); mProcessedText = null; }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set { mOverflow = value; mProcessedText = null; }
	}

	public bool overflowEllipsis
	{
		get { return mOverflowEllipsis; }
		set { mOverflowEllipsis = value; mProcessedText = null; }
	}

	/// <summary>The text as wrapped to the label's size and line limit.</summary>
	public string processedText
	{
		get
		{
			if (mProcessedText == null) ProcessText();
			return mProcessedText;
		}
	}

	/// <summary>Hands the label's size and settings to NGUIText for the measuring calls that follow.</summary>
	public void UpdateNGUIText()
	{
		NGUIText.fontSize = mFontSize;
		NGUIText.spacingY = mSpacingY;
		NGUIText.maxLines = mMaxLineCount;
		NGUIText.rectWidth = mOverflow == Overflow.ResizeFreely ? 1000000 : mWidth;
		NGUIText.rectHeight = (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) ? 1000000 : mHeight;
	}

	/// <summary>Wraps the text (resizing the label when its overflow says so) and fills processedText.</summary>
	public void ProcessText()
	{
		UpdateNGUIText();
		string wrapped;
		// ShrinkContent gets no smaller font size here: text past the last line that fits is
		// dropped, whereas NGUI shrinks the printed text until all of it fits.
		bool fits = NGUIText.WrapText(mText, out wrapped, false);
		if (!fits && mOverflowEllipsis && wrapped.Length < mText.Length)
		{
			int cut = Mathf.Max(0, wrapped.Length - 3);
			wrapped = wrapped.Substring(0, cut).TrimEnd('\n') + "...";
		}
		mProcessedText = wrapped;
		if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight)
		{
			Vector2 size = NGUIText.CalculatePrintedSize(wrapped);
			if (mOverflow == Overflow.ResizeFreely)
				mWidth = Mathf.Max(minWidth, Mathf.RoundToInt(size.x));
			mHeight = Mathf.Max(minHeight, Mathf.RoundToInt(size.y));
		}
	}

	/// <summary>The [url=...] link printed under the given world position, or null.</summary>
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		Vector3 local = transform.InverseTransformPoint(worldPos);
		Vector3[] corners = localCorners;
		// Hit testing here assumes left-aligned text starting at the top-left corner, measured
		// with the fixed-width glyphs, whereas NGUI checks the positions of the glyphs it actually
		// printed, with the label's alignment.
		float fromLeft = local.x - corners[0].x;
		float fromTop = corners[1].y - local.y;
		if (fromLeft < 0f || fromTop < 0f) return null;
		UpdateNGUIText();
		int line = Mathf.FloorToInt(fromTop / NGUIText.lineHeight);

		string printed = processedText;
		int lineIndex = 0;
		float x = 0f;
		string url = null;
		for (int i = 0; i < printed.Length; )
		{
			int tagLength = NGUIText.ParseSymbol(printed, i);
			if (tagLength > 0)
			{
				string tag = printed.Substring(i, tagLength);
				if (tag.StartsWith("[url=")) url = tag.Substring(5, tag.Length - 6);
				else if (tag == "[/url]") url = null;
				i += tagLength;
				continue;
			}
			char ch = printed[i++];
			if (ch == '\n')
			{
				lineIndex++;
				x = 0f;
				continue;
			}
			float w = NGUIText.GetGlyphWidth(ch);
			if (lineIndex == line && fromLeft >= x && fromLeft < x + w) return url;
			x += w;
		}
		return null;
	}

	public override string Describe()
	{
		return string.Format("\"{0}\"", NGUIText.StripSymbols(mText).Replace("\n", "\\n"));
	}
}

public static class NGUIText
{
	public static int fontSize = 16;
	public static int spacingY = 0;
	public static int maxLines = 0;
	public static float rectWidth = 1000000f;
	public static float rectHeight = 1000000f;

	public static float lineHeight { get { return fontSize + spacingY; } }

	/// <summary>Width of one printed character: wide (Hangul, CJK, full-width) ones take the font size, others half of it.</summary>
	public static float GetGlyphWidth(char ch)
	{
		return ch >= 0x1100 ? fontSize : fontSize * 0.5f;
	}

	/// <summary>Length of the encoding tag ([rrggbb], [-], [b], [url=...], ...) starting at index, or 0.</summary>
	public static int ParseSymbol(string text, int index)
	{
		if (text[index] != '[') return 0;
		int close = text.IndexOf(']', index);
		if (close < 0) return 0;
		string inner = text.Substring(index + 1, close - index - 1);
		switch (inner)
		{
		case "-": case "b": case "/b": case "i": case "/i": case "u": case "/u": case "s": case "/s":
		case "sub": case "/sub": case "sup": case "/sup": case "c": case "/c": case "/url":
			return close - index + 1;
		}
		if (inner.StartsWith("url=")) return close - index + 1;
		if (inner.Length == 6 || inner.Length == 8)
		{
			foreach (char c in inner)
				if (!System.Uri.IsHexDigit(c)) return 0;
			return close - index + 1;
		}
		return 0;
	}

	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; )
		{
			int len = ParseSymbol(text, i);
			if (len > 0) { i += len; continue; }
			sb.Append(text[i++]);
		}
		return sb.ToString();
	}

	public static Vector2 CalculatePrintedSize(string text)
	{
		float width = 0f, x = 0f;
		int lines = 1;
		for (int i = 0; i < text.Length; )
		{
			int len = ParseSymbol(text, i);
			if (len > 0) { i += len; continue; }
			char ch = text[i++];
			if (ch == '\n') { lines++; x = 0f; continue; }
			x += GetGlyphWidth(ch);
			if (x > width) width = x;
		}
		return new Vector2(width, lines * lineHeight - spacingY);
	}

	/// <summary>Breaks the text into lines no wider than rectWidth (at spaces where it can), keeping as many lines as maxLines and rectHeight allow. True when the whole text fits.</summary>
	public static bool WrapText(string text, out string finalText, bool keepCharCount)
	{
		if (string.IsNullOrEmpty(text))
		{
			finalText = string.Empty;
			return true;
		}
		int lineLimit = maxLines > 0 ? maxLines : int.MaxValue;
		int heightLines = Mathf.Max(1, Mathf.FloorToInt((rectHeight + spacingY) / Mathf.Max(1f, lineHeight)));
		if (heightLines < lineLimit) lineLimit = heightLines;

		StringBuilder sb = new StringBuilder(text.Length);
		int lines = 1;
		float x = 0f;
		int lastSpace = -1;
		for (int i = 0; i < text.Length; )
		{
			int len = ParseSymbol(text, i);
			if (len > 0)
			{
				sb.Append(text, i, len);
				i += len;
				continue;
			}
			char ch = text[i];
			if (ch == '\n')
			{
				if (lines >= lineLimit)
				{
					finalText = sb.ToString();
					return false;
				}
				lines++;
				sb.Append(ch);
				x = 0f;
				lastSpace = -1;
				i++;
				continue;
			}
			float w = GetGlyphWidth(ch);
			if (x + w > rectWidth && x > 0f)
			{
				if (lines >= lineLimit)
				{
					finalText = sb.ToString();
					return false;
				}
				lines++;
				if (lastSpace >= 0 && ch != ' ')
				{
					// Move the last word down to the new line.
					string word = sb.ToString(lastSpace + 1, sb.Length - lastSpace - 1);
					sb.Length = lastSpace;
					sb.Append('\n');
					sb.Append(word);
					x = CalculatePrintedSize(word).x;
				}
				else
				{
					sb.Append('\n');
					x = 0f;
				}
				lastSpace = -1;
				if (ch == ' ')
				{
					if (keepCharCount) sb.Append(ch);
					i++;
					continue;
				}
			}
			if (ch == ' ') lastSpace = sb.Length;
			sb.Append(ch);
			x += w;
			i++;
		}
		finalText = sb.ToString();
		return true;
	}
}
