using System;
using System.Collections.Generic;

using UnityEngine;


public class GizmoDrawer
{
    private class DrawAction
    {
        public UnityEngine.Object Owner;
        public Action Action;
    }
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void Add<T1, T2>(Color c, Action<T1, T2> a, T1 v, T2 f)
	{
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void Add(Color c, Action a)
	{
#if UNITY_EDITOR
		Add( c, null, a );
#endif
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void Add(Color c, UnityEngine.Object owner, Action a)
	{
#if UNITY_EDITOR
		List<DrawAction> list;
		if (m_colorToActionMap.TryGetValue(c, out list))
		{
			list.Add( new DrawAction(){Owner = owner, Action = a});
		}
		else
		{
			list = new List<DrawAction>();
			m_colorToActionMap[c] = list;
			list.Add( new DrawAction(){Owner = owner, Action = a} );
		}
#endif
	}

    /// <summary>
    /// DrawImpl all the drawing actions and then clear all the actions...
    /// so the next update frame has NO more drawing actions
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void Draw()
	{
#if UNITY_EDITOR
		foreach (KeyValuePair<Color, List<DrawAction>> item in m_colorToActionMap)
		{
			Gizmos.color = item.Key;

		    List<DrawAction> actions = item.Value;
            foreach (var action in actions)
            {
                //if unity object is null (e.g. destroyed), then skip
                if (action.Owner == null)
                    continue;

                action.Action?.Invoke();
            }
		}
		Clear();
#endif
	}

	public void Clear()
	{
#if UNITY_EDITOR
        //clear draw actions
		foreach (KeyValuePair<Color, List<DrawAction>> item in m_colorToActionMap)
		{
		    item.Value.Clear();
		}
#endif
	}

#if UNITY_EDITOR
	private Dictionary<Color, List<DrawAction>> m_colorToActionMap = new Dictionary<Color, List<DrawAction>>();
#endif
}
