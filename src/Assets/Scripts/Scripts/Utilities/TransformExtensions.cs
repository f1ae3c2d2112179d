using UnityEngine;

namespace RALRENOR.Util
{
	public static class TransformExtensions
	{
		/// <summary>Destroys every child of the transform (at the end of the frame, as Object.Destroy does).</summary>
		public static void DestroyChildren(this Transform transform)
		{
			for (int i = transform.childCount - 1; i >= 0; i--)
			{
				Object.Destroy(transform.GetChild(i).gameObject);
			}
		}
	}
}
