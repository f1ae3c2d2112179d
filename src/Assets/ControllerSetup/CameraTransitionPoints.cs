using RALRENOR;
using UnityEngine;

/// <summary>
/// Start and end pose of one move of the desktop (non-VR) camera, e.g. a zoom to a tower view or to a point of
/// interest. With a preferred height, the end point slides along its line of sight to that height, so the camera
/// keeps the height the user chose and still looks at the same spot; with bounds, it stays within the map.
/// </summary>
public class CameraTransitionPoints
{
	private readonly Vector3 m_startPos;
	private readonly Quaternion m_startRot;
	private readonly Vector3 m_endPos;
	private readonly Quaternion m_endRot;

	/// <summary>A move from where the camera rig is now to the pose of <paramref name="target"/>.</summary>
	public CameraTransitionPoints(VRRig rig, CameraPosition target, float? preferredHeight, Bounds? bounds)
	{
		m_startPos = rig.transform.position;
		m_startRot = rig.transform.rotation;
		m_endRot = target.transform.rotation;
		m_endPos = _adjustEnd(target.transform.position, m_endRot, preferredHeight, bounds);
	}

	/// <summary>A move between two given poses.</summary>
	public CameraTransitionPoints(Vector3 startPos, Quaternion startRot, Vector3 endPos, Quaternion endRot, float? preferredHeight, Bounds? bounds)
	{
		m_startPos = bounds.HasValue ? bounds.Value.ClosestPoint(startPos) : startPos;
		m_startRot = startRot;
		m_endRot = endRot;
		m_endPos = _adjustEnd(endPos, endRot, preferredHeight, bounds);
	}

	public Vector3 GetStartPos()
	{
		return m_startPos;
	}

	public Vector3 GetEndPos()
	{
		return m_endPos;
	}

	public Quaternion GetStartRot()
	{
		return m_startRot;
	}

	public Quaternion GetEndRot()
	{
		return m_endRot;
	}

	private static Vector3 _adjustEnd(Vector3 pos, Quaternion rot, float? preferredHeight, Bounds? bounds)
	{
		if (preferredHeight.HasValue)
		{
			Vector3 forward = rot * Vector3.forward;
			if (Mathf.Abs(forward.y) > 0.01f)
			{
				// move along the line of sight until the camera is at the preferred height
				pos += forward * ((preferredHeight.Value - pos.y) / forward.y);
			}
			else
			{
				pos.y = preferredHeight.Value;
			}
		}

		if (bounds.HasValue)
		{
			pos = bounds.Value.ClosestPoint(pos);
		}

		return pos;
	}
}
