using UnityEngine;

using RALRENOR.Util;

namespace RALRENOR
{
	/// <summary>
	/// Place all non-Unity global providers here - note that it's best to use dependency injection patterns where
	/// possible, rather than accessing things via this global class.
	/// 
	/// This provides greater agility and allows you to more easily move to a new engine if you should one day need to.
	/// </summary>
	public class GlobalProviders
	{
		/// <summary>
		/// This field is only assigned in GetHashProvider, so the provider is always a
		/// UnityHashProvider.
		/// </summary>
		private static IHashProvider s_hashProvider;

		/// <summary>
		/// We make a last ditch effort to make sure the IHashProvider has a value by making one now if it doesn't.
		/// </summary>
		public static IHashProvider GetHashProvider()
		{
			// Created on first use. Later calls return the same instance.
			if (s_hashProvider == null)
			{
				s_hashProvider = new UnityHashProvider();
			}
			return s_hashProvider;
		}
	}
}
