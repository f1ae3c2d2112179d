using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// String helpers: comma-separated lists for debug logs, key names for the key-binding screen,
/// numbers for the codex and tooltips, and cached int strings for text updated every frame.
/// </summary>
public static class StringUtil
{
	private const int CACHED_INT_STRINGS = 1000;
	private static readonly string[] s_intStrings = new string[CACHED_INT_STRINGS];

	/// <summary>The items joined with commas; each is written with <paramref name="toString"/> when given.</summary>
	public static string ToCSV<T>(this IEnumerable<T> items, Func<T, string> toString = null)
	{
		if (items == null)
		{
			return "";
		}

		StringBuilder sb = new StringBuilder();
		bool first = true;
		foreach (T item in items)
		{
			if (!first)
			{
				sb.Append(",");
			}
			first = false;

			if (toString != null)
			{
				sb.Append(toString(item));
			}
			else
			{
				sb.Append(item == null ? "null" : item.ToString());
			}
		}
		return sb.ToString();
	}

	/// <summary>A short readable name of a key, as shown on the key-binding screen.</summary>
	public static string StringifyKeyCode(KeyCode key)
	{
		if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
		{
			return ((int)(key - KeyCode.Alpha0)).ToString();
		}
		if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9)
		{
			return "Num " + (int)(key - KeyCode.Keypad0);
		}

		switch (key)
		{
			case KeyCode.None: return "";
			case KeyCode.Mouse0: return "Left Mouse";
			case KeyCode.Mouse1: return "Right Mouse";
			case KeyCode.Mouse2: return "Middle Mouse";
			case KeyCode.Return: return "Enter";
			case KeyCode.Escape: return "Esc";
			case KeyCode.UpArrow: return "Up";
			case KeyCode.DownArrow: return "Down";
			case KeyCode.LeftArrow: return "Left";
			case KeyCode.RightArrow: return "Right";
			case KeyCode.Minus: return "-";
			case KeyCode.Equals: return "=";
			case KeyCode.Comma: return ",";
			case KeyCode.Period: return ".";
			case KeyCode.Slash: return "/";
			case KeyCode.Backslash: return "\\";
			case KeyCode.Semicolon: return ";";
			case KeyCode.Quote: return "'";
			case KeyCode.BackQuote: return "`";
			case KeyCode.LeftBracket: return "[";
			case KeyCode.RightBracket: return "]";
		}

		// "LeftShift" -> "Left Shift"
		string name = key.ToString();
		StringBuilder sb = new StringBuilder(name.Length + 4);
		for (int i = 0; i < name.Length; i++)
		{
			char c = name[i];
			if (i > 0 && char.IsUpper(c) && !char.IsUpper(name[i - 1]))
			{
				sb.Append(' ');
			}
			sb.Append(c);
		}
		return sb.ToString();
	}

	/// <summary>A stat value as the codex and tooltips show it: whole numbers without decimals, others with up to two.</summary>
	public static string GetCodexFormattedNumber(float value)
	{
		float rounded = Mathf.Round(value);
		if (Mathf.Abs(value - rounded) < 0.005f)
		{
			return ToString((int)rounded);
		}
		return value.ToString("0.##", CultureInfo.InvariantCulture);
	}

	/// <summary>The int as a string, without allocating for the small non-negative values shown on the HUD.</summary>
	public static string ToString(int value)
	{
		if (value >= 0 && value < CACHED_INT_STRINGS)
		{
			string s = s_intStrings[value];
			if (s == null)
			{
				s = value.ToString(CultureInfo.InvariantCulture);
				s_intStrings[value] = s;
			}
			return s;
		}
		return value.ToString(CultureInfo.InvariantCulture);
	}
}
