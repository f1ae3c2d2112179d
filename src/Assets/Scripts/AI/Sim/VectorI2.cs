/*
 * An immutable integer 2D vector with value equality, addition and a combined hash.
 * VectorI2Comparer supplies the same equality and hash through IEqualityComparer, since the struct
 * itself does not implement IEquatable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.AI
{
	[Serializable]
	public struct VectorI2
	{
		public readonly int X;
		public readonly int Y;

		/// <summary>
		/// Never assigned, so it holds the default (0,0).
		/// </summary>
		public static VectorI2 zero;

		public bool Equals(VectorI2 other)
		{
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			// Only a boxed VectorI2 can match; any other object, or null, gives false.
			return obj is VectorI2 && Equals((VectorI2) obj);
		}

		public override int GetHashCode()
		{
			// Multiplying X before the XOR keeps swapped pairs apart: (1,2) hashes to 399 and
			// (2,1) to 795.
			return (X * 397) ^ Y;
		}

		public VectorI2(int x, int y)
		{
			X = x;
			Y = y;
		}

		public static VectorI2 operator +(VectorI2 v1, VectorI2 v2)
		{
			return new VectorI2(v1.X + v2.X, v1.Y + v2.Y);
		}

		public static bool operator ==(VectorI2 v1, VectorI2 v2)
		{
			return v1.X == v2.X && v1.Y == v2.Y;
		}

		public static bool operator !=(VectorI2 v1, VectorI2 v2)
		{
			return !(v1 == v2);
		}

		public override string ToString() { return X + "," + Y; }
	}

	public struct VectorI2Comparer : IEqualityComparer<VectorI2>
	{
		public bool Equals(VectorI2 x, VectorI2 y)
		{
			return x == y;
		}

		public int GetHashCode(VectorI2 obj)
		{
			return obj.GetHashCode();
		}
	}
}
