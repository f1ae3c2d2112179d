using UnityEngine;

/// <summary>
/// Vector helpers on the ground (XZ) plane, as extension methods.
/// </summary>
public static class VectorExtentions
{
	/// <summary>(x, y) -> (x, 0, y): a 2D offset laid on the ground.</summary>
	public static Vector3 ToV3XZ(this Vector2 v)
	{
		return new Vector3(v.x, 0f, v.y);
	}

	/// <summary>(x, y, z) -> (x, 0, z): the vector flattened onto the ground.</summary>
	public static Vector3 ToV3XZ(this Vector3 v)
	{
		return new Vector3(v.x, 0f, v.z);
	}

	/// <summary>(x, y, z) -> (x, z).</summary>
	public static Vector2 ToV2XZ(this Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static bool WithinDistanceXZ(this Vector3 v1, Vector3 v2, float radius)
	{
		float dx = v1.x - v2.x;
		float dz = v1.z - v2.z;
		return dx * dx + dz * dz <= radius * radius;
	}

	public static bool WithinDistance(this Vector3 v1, Vector3 v2, float radius)
	{
		return (v1 - v2).sqrMagnitude <= radius * radius;
	}

	/// <summary>Orders vectors by x, then y, then z.</summary>
	public static int CompareTo(this Vector3 v1, Vector3 v2)
	{
		int cmp = v1.x.CompareTo(v2.x);
		if (cmp != 0)
		{
			return cmp;
		}
		cmp = v1.y.CompareTo(v2.y);
		if (cmp != 0)
		{
			return cmp;
		}
		return v1.z.CompareTo(v2.z);
	}
}
