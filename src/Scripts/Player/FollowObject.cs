using System;
using UnityEngine;

/// <summary>
/// Keeps an object (the pause scroll) near its ideal pose in front of the object it follows (the camera):
/// once the ideal pose has moved more than the slack away, the object glides back to it, held at
/// ObjectDistance from the followed object, and turns with it.
/// </summary>
public class FollowObject : MonoBehaviour
{
	public Transform ObjectToFollow;
	public Func<MathUtil.RALRENORTransform> IdealPosition;
	public float ObjectDistance = 1f;

	/// <summary>How far (as a fraction of ObjectDistance) the ideal pose may drift before the object follows.</summary>
	public float Slack = 0.25f;
	/// <summary>How far the ideal orientation may turn (degrees) before the object follows.</summary>
	public float AngleSlack = 20f;
	/// <summary>How quickly the object closes the gap once it follows (per second).</summary>
	public float FollowSpeed = 4f;

	private bool m_following;

	private void LateUpdate()
	{
		if (ObjectToFollow == null || IdealPosition == null)
		{
			return;
		}

		MathUtil.RALRENORTransform ideal = IdealPosition();
		if (ideal == null)
		{
			return;
		}

		Vector3 targetPosition = ideal.position;
		Vector3 fromFollowed = ideal.position - ObjectToFollow.position;
		if (fromFollowed.sqrMagnitude > 0.0001f && ObjectDistance > 0f)
		{
			targetPosition = ObjectToFollow.position + fromFollowed.normalized * ObjectDistance;
		}

		float drift = Vector3.Distance(transform.position, targetPosition);
		float turn = Quaternion.Angle(transform.rotation, ideal.rotation);

		if (!m_following && (drift > Slack * Mathf.Max(ObjectDistance, 0.01f) || turn > AngleSlack))
		{
			m_following = true;
		}

		if (!m_following)
		{
			return;
		}

		float t = 1f - Mathf.Exp(-FollowSpeed * Time.deltaTime);
		transform.position = Vector3.Lerp(transform.position, targetPosition, t);
		transform.rotation = Quaternion.Slerp(transform.rotation, ideal.rotation, t);

		if (drift < 0.01f && turn < 0.5f)
		{
			transform.position = targetPosition;
			transform.rotation = ideal.rotation;
			m_following = false;
		}
	}
}
