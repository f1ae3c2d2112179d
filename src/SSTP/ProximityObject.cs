namespace SSTP
{
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A part of a player's avatar (mask, hands, name images) that takes part in the personal-space check.
/// It registers with the ProximityManager, which has every object check the others each frame: when another
/// player's object comes within the personal-space radius (ProximityManager.GlobalRadius) the enter listener is
/// told, and when it leaves again (or goes away) the leave listener; PlayerProximityHelper fades the avatar by the
/// other object's Type. The parts of one player (the objects under the same parent) do not see each other.
/// </summary>
public class ProximityObject : MonoBehaviour
{
	// Which kind of object this is; the fade it causes is looked up by it (PlayerProximityHelper.FadeTypeList).
	public int Type;
	// Set on the local player's objects: the avatar near them fades out completely.
	public bool IAmLocal;

	// The other objects now within the radius.
	public List<ProximityData> ProximityDataList = new List<ProximityData>();

	/// <summary>
	/// Only one enter and one leave listener are kept; setting a new one replaces the old, and null
	/// leaves that event unreported.
	/// </summary>
	Action<ProximityObject> m_onEnterProximity;
	Action<ProximityObject> m_onLeaveProximity;
	/// <summary>
	/// Unregistering runs from both OnDisable and OnDestroy; this flag makes the second call return
	/// at once.
	/// </summary>
	bool m_registered;

	public void SetProximityEnterListener(Action<ProximityObject> listener)
	{
		m_onEnterProximity = listener;
	}

	public void SetProximityLeaveListener(Action<ProximityObject> listener)
	{
		m_onLeaveProximity = listener;
	}

	void OnEnable()
	{
		ProximityManager manager = ProximityManager.Instance;
		// With no manager at enable time, the object stays unregistered until it is enabled again.
		if (manager != null && !m_registered)
		{
			manager.RegisterProximityObject(this);
			m_registered = true;
		}
	}

	void OnDisable()
	{
		_unregister();
	}

	void OnDestroy()
	{
		_unregister();
	}

	void _unregister()
	{
		if (!m_registered)
		{
			return;
		}
		// Cleared before any listener runs, so a listener that disables this object re-enters
		// _unregister and returns at once.
		m_registered = false;

		ProximityManager manager = FindObjectOfType<ProximityManager>();
		if (manager != null)
		{
			manager.UnRegisterProximityObject(this);
		}

		// the objects that were near us are no longer
		for (int i = ProximityDataList.Count - 1; i >= 0; i--)
		{
			// Walked backwards so RemoveAt keeps the remaining indices valid; each entry is
			// removed before its listener runs.
			ProximityObject other = ProximityDataList[i].obj;
			ProximityDataList.RemoveAt(i);
			_notifyLeave(other);
		}
	}

	/// <summary>
	/// Compares the distance to each of the objects with the personal-space radius, and tells the listeners of
	/// those that came in or went out since the last check.
	/// </summary>
	public void CheckObjects(ref List<ProximityObject> objects)
	{
		ProximityManager manager = ProximityManager.Instance;
		// With no manager the radius is 0, so only an object at exactly the same position counts
		// as inside.
		float radius = manager != null ? manager.GlobalRadius : 0f;
		float sqrRadius = radius * radius;
		Vector3 position = transform.position;

		// those that went away without leaving
		for (int i = ProximityDataList.Count - 1; i >= 0; i--)
		{
			ProximityObject other = ProximityDataList[i].obj;
			// Unity's == makes destroyed objects count as gone, so the leave listener may receive
			// a destroyed object.
			if (other == null || !objects.Contains(other))
			{
				ProximityDataList.RemoveAt(i);
				_notifyLeave(other);
			}
		}

		for (int o = 0; o < objects.Count; o++)
		{
			ProximityObject other = objects[o];
			// Skipped objects keep any entry they already have until they leave the list or
			// RemoveObject is called.
			if (other == null || other == this || _sameOwner(other) || !other.isActiveAndEnabled)
			{
				continue;
			}

			// Squared distances avoid a square root and the boundary counts as inside: radius 2
			// gives 4, so an object exactly 2 away is near.
			bool inside = (other.transform.position - position).sqrMagnitude <= sqrRadius;
			int index = _indexOf(other);

			if (inside && index < 0)
			{
				ProximityDataList.Add(new ProximityData(other));
				if (m_onEnterProximity != null)
				{
					m_onEnterProximity(other);
				}
			}
			else if (!inside && index >= 0)
			{
				ProximityDataList.RemoveAt(index);
				_notifyLeave(other);
			}
		}
	}

	/// <summary>Forgets an object that is going away; if it was near, the leave listener is told.</summary>
	public void RemoveObject(ProximityObject obj)
	{
		int index = _indexOf(obj);
		if (index >= 0)
		{
			ProximityDataList.RemoveAt(index);
			_notifyLeave(obj);
		}
	}

	void _notifyLeave(ProximityObject other)
	{
		if (m_onLeaveProximity != null)
		{
			m_onLeaveProximity(other);
		}
	}

	int _indexOf(ProximityObject obj)
	{
		for (int i = 0; i < ProximityDataList.Count; i++)
		{
			// ReferenceEquals rather than Unity's ==, so a destroyed object still matches its own
			// entry.
			if (ReferenceEquals(ProximityDataList[i].obj, obj))
			{
				return i;
			}
		}
		return -1;
	}

	// The parts of one player: one object lies under the other's parent.
	bool _sameOwner(ProximityObject other)
	{
		Transform myParent = transform.parent;
		Transform otherParent = other.transform.parent;
		// Checked both ways, and IsChildOf also holds for the parent itself: with A under P and B
		// under P/Q, B.IsChildOf(P) makes them one owner.
		return (myParent != null && other.transform.IsChildOf(myParent))
			|| (otherParent != null && transform.IsChildOf(otherParent));
	}
}
}
