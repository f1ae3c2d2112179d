using UnityEngine;

namespace RALRENOR.Util
{
	/// <summary>
	/// Repeatable random values that are safe to read off the main thread (the AI thinks on its own thread,
	/// where UnityEngine.Random may not be used).
	/// An instance holds a fixed table of values read by index, so the same index always gives the same value
	/// (UnitSlots uses it so that a formation's slot noise stays put from frame to frame).
	/// </summary>
	public class StaticRandom
	{
		private const int FIXED_SEED = 1031;

		private static readonly object s_lock = new object();
		private static System.Random s_random = new System.Random(FIXED_SEED);

		private readonly float[] m_values;

		/// <param name="count">How many values the table holds; indices wrap around it.</param>
		/// <param name="min">The lowest value.</param>
		/// <param name="max">The highest value.</param>
		/// <param name="randomSeed">True: a new table each run. False: the same table on every run and every machine.</param>
		public StaticRandom(int count, float min, float max, bool randomSeed)
		{
			if (count < 1)
				count = 1;

			var random = randomSeed ? new System.Random() : new System.Random(FIXED_SEED + count);

			m_values = new float[count];
			for (int i = 0; i < count; ++i)
			{
				m_values[i] = min + (float)random.NextDouble() * (max - min);
			}
		}

		/// <summary>
		/// The table's value at this index (wrapping around the table, negative indices too).
		/// </summary>
		public float GetRandom(int index)
		{
			int count = m_values.Length;
			index %= count;
			if (index < 0)
				index += count;
			return m_values[index];
		}

		/// <summary>
		/// A random point inside the circle of radius 1, spread evenly over its area.
		/// </summary>
		public static Vector2 InsideUnitCircle()
		{
			double angle;
			double radius;
			lock (s_lock)
			{
				angle = s_random.NextDouble() * 2.0 * System.Math.PI;
				radius = System.Math.Sqrt(s_random.NextDouble());
			}

			return new Vector2((float)(System.Math.Cos(angle) * radius), (float)(System.Math.Sin(angle) * radius));
		}
	}
}
