using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.AI;
#if UNITY_EDITOR
using UnityEditor;
#endif

public static class DrawUtil
{
	public static void DrawString (object text, Vector3 worldPos, Vector2? offset = null, Color? color = null, Texture texture = null)
	{
	    
	}

	[Conditional("UNITY_EDITOR")]
	public static void DrawSphere (Vector3 pos, Color? color = null)
	{
		Gizmos.color = color.HasValue ? color.Value : Color.black;
		Gizmos.DrawSphere(pos, 0.2f);
	}

	[Conditional("UNITY_EDITOR")]
	public static void DrawString (object text, Vector2 screenPos, Color? color = null, Texture texture = null)
	{
		_drawString(text, screenPos, color, texture);
	}

    public static void ReleaseDrawString (object text, Vector2 screenPos, Color? color = null, Texture texture = null)
    {
        _drawString(text, screenPos, color, texture);
    }

    public static void _drawString(object text, Vector2 screenPos, Color? color = null, Texture texture = null)
    {
        Vector2 size = GUI.skin.label.CalcSize(new GUIContent(text.ToString()));
        float x = screenPos.x;
        float y = screenPos.y;

        GUI.color = Color.black;
        foreach (Vector2 pos in new Vector2[]
        {
                new Vector2(1, 1),
                new Vector2(1, -1),
                new Vector2(-1, 1),
                new Vector2(-1, -1)
        })
        {
            GUI.Label(new Rect(x + pos.x, y + pos.y, size.x, size.y), text.ToString());
        }
        {
            GUI.color = color ?? Color.white;
            GUI.Label(new Rect(x, y, size.x, size.y), text.ToString());

            if (texture)
            {
                GUI.DrawTexture(new Rect(x, y, 32, 32), texture);
            }
        }
    }

    [Conditional("UNITY_EDITOR")]
	public static void DrawPath (NavMeshPath path)
	{
	}

	[Conditional("UNITY_EDITOR")]
	public static void DrawPath (IList<Vector3> corners, Color? c = null)
	{
#if UNITY_EDITOR
		Gizmos.color = c.HasValue ? c.Value : Color.black;
		ForEachPair(corners, Gizmos.DrawLine);
#endif
	}

	[Conditional("UNITY_EDITOR")]
	public static void DrawPathHandles (Vector3[] corners, Color? c = null)
	{
#if UNITY_EDITOR
		Handles.color = c.HasValue ? c.Value : Color.black;
		Handles.DrawPolyLine(corners);
#endif
	}

	[Conditional("UNITY_EDITOR")]
	public static void ForEachPair (IList <Vector3> v, Action <Vector3, Vector3> doOnLine)
	{
#if UNITY_EDITOR
		for (int i = 0; i < v.Count - 1; i++)
		{
			doOnLine(v[i], v[i + 1]);
		}
#endif
	}

	[Conditional("UNITY_EDITOR")]
	public static void ForEachPair<T> (IList <Vector3> v, Action <Vector3, Vector3, T> doOnLine, T param)
	{
#if UNITY_EDITOR
		for (int i = 0; i < v.Count - 1; i++)
		{
			doOnLine(v[i], v[i + 1], param);
		}
#endif
	}
}
