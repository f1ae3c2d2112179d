/*
 * Keys are collected first and removed after the loop, since a Dictionary cannot change during
 * enumeration.
 */
using System.Collections.Generic;

public static class Extensions
{
	/// <summary>Removes the entries whose value is null, or a destroyed Unity object.</summary>
	public static void StripKeysWithNullValues<TKey, TValue>(this Dictionary<TKey, TValue> dictionary) where TValue : class
	{
		List<TKey> toRemove = null;
		foreach (KeyValuePair<TKey, TValue> pair in dictionary)
		{
			UnityEngine.Object unityObject = pair.Value as UnityEngine.Object;
			// A destroyed Unity object is still a non-null reference but equals null through
			// Unity's overloaded ==.
			if (pair.Value == null || (!ReferenceEquals(unityObject, null) && unityObject == null))
			{
				if (toRemove == null)
				{
					toRemove = new List<TKey>();
				}
				toRemove.Add(pair.Key);
			}
		}

		if (toRemove != null)
		{
			for (int i = 0; i < toRemove.Count; i++)
			{
				dictionary.Remove(toRemove[i]);
			}
		}
	}
}
