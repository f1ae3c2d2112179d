using System.Collections.Generic;

public static class ListExtensions
{
	/// <summary>True when the index is a valid index of the list.</summary>
	public static bool CheckBounds<T>(this IList<T> list, int index)
	{
		return list != null && index >= 0 && index < list.Count;
	}

	/// <summary>The item at the index clamped into the list (the last one past the end); default when empty.</summary>
	public static T ItemClamped<T>(this IList<T> list, int index)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		if (index < 0)
		{
			index = 0;
		}
		else if (index >= list.Count)
		{
			index = list.Count - 1;
		}
		return list[index];
	}

	/// <summary>The item at the index, or null when the index is outside the list.</summary>
	public static T ItemOrNull<T>(this IList<T> list, int index) where T : class
	{
		return list.CheckBounds(index) ? list[index] : null;
	}
}
