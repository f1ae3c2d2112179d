/*
 * A singleton component with debug drawing entry points. DrawString, DrawPos and AddText are
 * Conditional on DEBUG_DRAWER_ENABLED, so their calls disappear where that symbol is undefined,
 * and GetLast returns null.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class DebugDrawer : SingletonBehaviour<DebugDrawer>
{
	public int MaxObjects = 0;

	[Button]
	void ClearAll()
	{
	}

	[Conditional("DEBUG_DRAWER_ENABLED")]
	public void DrawString(string s)
	{
	}

	[Conditional("DEBUG_DRAWER_ENABLED")]
	public void DrawPos(Vector3 v, Color c, string text)
	{
	}

	[Conditional("DEBUG_DRAWER_ENABLED")]
	public void AddText(GameObject go, string text)
	{
	}

	public GameObject GetLast()
    {
		return null;
    }
}
