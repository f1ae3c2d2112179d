using System.Collections.Generic;

/// <summary>
/// Null-or-empty tests on strings and collections, as extension methods.
/// </summary>
public static class StringExtensions
{
	public static bool IsNullOrEmpty(this string s)
	{
		return string.IsNullOrEmpty(s);
	}

	public static bool IsNullOrWhitespace(this string s)
	{
		return string.IsNullOrWhiteSpace(s);
	}

	public static bool NotEmpty(this string s)
	{
		return !string.IsNullOrEmpty(s);
	}

	public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
	{
		return collection == null || collection.Count == 0;
	}
}

/// <summary>
/// String tests called in static form (UIUtil's fuzzy filter).
/// </summary>
public static class StringExt
{
	public static bool IsNullOrWhitespace(string s)
	{
		return string.IsNullOrWhiteSpace(s);
	}
}
