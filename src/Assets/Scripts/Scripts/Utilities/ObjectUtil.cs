using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace RALRENOR.Util
{
	public static class ObjectUtil
	{
		private static readonly Dictionary<Type, Object> s_cachedObjects = new Dictionary<Type, Object>();

		public static void Swap<T>(ref T a, ref T b)
		{
			T tmp = a;
			a = b;
			b = tmp;
		}

		/// <summary>
		/// The scene object of type T, found once and kept; found again when the kept one was destroyed.
		/// </summary>
		public static T FindCachedObjectOfType<T>() where T : Object
		{
			Object cached;
			if (s_cachedObjects.TryGetValue(typeof(T), out cached) && cached != null)
			{
				return (T)cached;
			}

			T found = Object.FindObjectOfType<T>();
			if (found != null)
			{
				s_cachedObjects[typeof(T)] = found;
			}
			return found;
		}
	}
}
