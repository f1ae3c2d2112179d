using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Animator parameter hashes by name, computed once.
/// </summary>
public static class AnimParam
{
	private static readonly Dictionary<string, int> s_hashes = new Dictionary<string, int>();

	public static int Hash(string name)
	{
		int hash;
		if (!s_hashes.TryGetValue(name, out hash))
		{
			hash = Animator.StringToHash(name);
			s_hashes[name] = hash;
		}
		return hash;
	}
}
