using UnityEngine;

public static class GameObjectExtensions
{
	/// <summary>The object's own active flag (activeSelf).</summary>
	public static bool GetActive(this GameObject go)
	{
		return go.activeSelf;
	}

	/// <summary>Puts every descendant on the object's own layer.</summary>
	public static void UpdateLayerRecursively(this GameObject go)
	{
		int layer = go.layer;
		Transform root = go.transform;
		for (int i = 0; i < root.childCount; i++)
		{
			GameObject child = root.GetChild(i).gameObject;
			child.layer = layer;
			child.UpdateLayerRecursively();
		}
	}
}
