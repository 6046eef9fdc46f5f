/*
 * Replaces Korean particle markers such as "(이/가)" with the single form that fits the preceding
 * syllable, and only when Localization.language is "Korean". ConvertPostposition splits the text
 * around the markers and rebuilds it piece by piece. For each marker, AddPostposition reads the
 * builder's last meaningful character through FindLastCharacter and tests it with
 * CheckFinalConsonant. Both regexes are static, built lazily on first use and shared by every
 * later call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

public static class KoreanConvertUtil
{
	/// <summary>
	/// Built by SetPostpositionRegex; it matches the six marker forms literally, with the
	/// parentheses escaped.
	/// </summary>
	private static Regex postpositionRegex = null;

	private static Dictionary<string, int> biz;

	private static void SetPostpositionRegex()
	{
		if (postpositionRegex == null) postpositionRegex = new Regex("\\(은/는\\)|\\(이/가\\)|\\(을/를\\)|\\(/으\\)|\\(/이\\)|\\(와/과\\)");
	}

	/// <summary>
	/// A Hangul syllable is encoded as 0xAC00 + (initial*21 + medial)*28 + final, so the offset mod
	/// 28 is the final-consonant index, and 0 means there is none. '책' is 0xCC45, offset 8261, 8261
	/// % 28 = 1, so the result is true. '과' is 0xACFC, offset 252, 252 % 28 = 0, so the result is
	/// false. Digits, Latin letters and lone jamo fall outside the block and get the no-final form.
	/// </summary>
	private static bool CheckFinalConsonant(this char character)
	{
		if (character >= 0xAC00 && character <= 0xD7A3) // '가' ~ '힣'
		{
			int normalized_char = character - 0xAC00;
			int f = normalized_char % 28;

			return f != 0;
		}

		return false;
	}

	private static Regex bracketRegex;

	private static void SetBracketRegex()
	{
		if (bracketRegex == null) bracketRegex = new Regex("\\[[^]]+\\]|\\)");
	}

	/// <summary>
	/// Square-bracketed segments and ')' act as separators, and their matches are dropped. The last
	/// character of the last non-empty piece decides the particle, so a trailing "[...]" tag does
	/// not. If every piece is empty, it falls back to text.Last(), which throws on an empty string.
	/// </summary>
	private static char FindLastCharacter(string text)
	{
		SetBracketRegex();
		string[] sp = bracketRegex.Split(text);
		for (int index = sp.Length - 1; index >= 0; --index)
		{
			string s = sp[index];
			if (string.IsNullOrEmpty(s)) continue;
			return s.Last();
		}

		return text.Last();
	}

	/// <summary>
	/// The particle depends on everything appended so far, so the caller must append the preceding
	/// text before this call.
	/// </summary>
	private static void AddPostposition(this StringBuilder text, string withFinalConsonant, string withoutFinalConsonant)
	{
		char lastCharacter = FindLastCharacter(text.ToString());
		if (lastCharacter.CheckFinalConsonant()) text.Append(withFinalConsonant);
		else text.Append(withoutFinalConsonant);
	}

	/// <summary>
	/// 조사 자동변환
	/// </summary>
	/// <param name="text">예) 이것(이/가) 책(이/가) 입니다.(은/는)</param>
	public static string ConvertPostposition(string text)
	{
		bool isKorean = Localization.language == "Korean";
		if (isKorean)
		{
			SetPostpositionRegex();
			// Split yields one more piece than there are matches, because the pattern has no
			// capture groups. Piece i is the text before match i, and the final piece, appended
			// after the loop, is the text after the last marker.
			string[] sp = postpositionRegex.Split(text);
			MatchCollection matches = postpositionRegex.Matches(text);
			// The argument only sets the initial capacity.
			StringBuilder sb = new StringBuilder(sp.Length);
			// Example: for "책(이/가) 있다", sp is ["책", " 있다"] with one match. The loop appends "책"
			// and then "이", and " 있다" is added afterwards, giving "책이 있다".
			for (int i = 0; i < matches.Count; ++i)
			{
				switch (matches[i].Value)
				{
					case "(은/는)":
						sb.Append(sp[i]);
						sb.AddPostposition("은", "는");
						break;
						
					case "(이/가)":
						sb.Append(sp[i]);
						sb.AddPostposition("이", "가");
						break;
						
					case "(을/를)":
						sb.Append(sp[i]);
						sb.AddPostposition("을", "를");
						break;
						
					// "(/으)" appends "으" after a final consonant and nothing otherwise; "(/이)"
					// below follows the same pattern.
					case "(/으)":
						sb.Append(sp[i]);
						sb.AddPostposition("으", string.Empty);
						break;
						
					case "(/이)":
						sb.Append(sp[i]);
						sb.AddPostposition("이", string.Empty);
						break;
						
					// The order is flipped here: "과" follows a final consonant and "와" follows a
					// vowel.
					case "(와/과)":
						sb.Append(sp[i]);
						sb.AddPostposition("과", "와");
						break;
				}
			}

			sb.Append(sp.Last());
			return sb.ToString();
		}

		// For other languages the text comes back unchanged, markers included.
		return text;
	}
}
