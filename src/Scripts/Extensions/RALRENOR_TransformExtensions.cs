using System;
using System.Collections.Generic;
using UnityEngine;

public static class RALRENOR_TransformExtensions
{
	/// <summary>Resets local position, rotation and scale.</summary>
	public static void SetIdentityLocal(this Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	/// <summary>The nearest descendant with the name (breadth first), or null.</summary>
	public static Transform FindDeepChild(this Transform parent, string name)
	{
		Queue<Transform> queue = new Queue<Transform>();
		queue.Enqueue(parent);
		while (queue.Count > 0)
		{
			Transform current = queue.Dequeue();
			for (int i = 0; i < current.childCount; i++)
			{
				Transform child = current.GetChild(i);
				if (child.name == name)
				{
					return child;
				}
				queue.Enqueue(child);
			}
		}
		return null;
	}

	/// <summary>Calls the action on the transform and on every descendant, parents before children.</summary>
	public static void ForEachTransform(this Transform root, Action<Transform> action)
	{
		action(root);
		for (int i = 0; i < root.childCount; i++)
		{
			root.GetChild(i).ForEachTransform(action);
		}
	}
}
