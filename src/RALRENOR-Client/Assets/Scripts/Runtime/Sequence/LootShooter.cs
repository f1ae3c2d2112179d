/*
 * Flies a loot object from a start point toward a possibly moving target and destroys it on
 * arrival. Fire instantiates the prefab, ensures it has a LootShooter and calls Setup, which picks
 * a duration and one random curve per channel from LootShooterData. After the start delay, each
 * frame advances progress by deltaTime over the duration; the speed curve maps it to a lerp from
 * start toward the target's latest position plus targetOffset, the offset curves add an arc, and
 * the scale curve sets uniform scale.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class LootShooter : MonoBehaviour
{
	float m_progress;
	float m_lerpTime;
	Transform m_targetTransform;
	Vector3 m_lastKnownTarget;
	Vector3 m_startingPosition;

	float m_startDelay;
	float m_startTimer;
	bool m_hasStarted;

	AnimationCurve m_lerpCurve;
	AnimationCurve m_xOffset;
	AnimationCurve m_yOffset;
	AnimationCurve m_zOffset;

	AnimationCurve m_scaleCurve;

	Vector3 m_targetOffset;

	private void Update()
	{
		if (!m_hasStarted)
		{
			m_startTimer += Time.deltaTime;

			if (m_startTimer >= m_startDelay)
			{
				m_hasStarted = true;
				// The frame the delay ends does not move the object; motion starts on the next
				// frame.
				return;
			}
		}
		else
		{
			// Follows the target each frame; once it is destroyed, the last position seen is kept.
			_updateLastKnownTarget();

			// With m_lerpTime of 2 s at 60 fps, progress grows about 0.0083 per frame and reaches
			// 1 after roughly 120 frames.
			m_progress += Time.deltaTime/m_lerpTime;

			float lerpValue = m_lerpCurve.Evaluate(m_progress);

			Vector3 offset;
			offset.x = m_xOffset.Evaluate(m_progress);
			offset.y = m_yOffset.Evaluate(m_progress);
			offset.z = m_zOffset.Evaluate(m_progress);

			float scale = m_scaleCurve.Evaluate(m_progress);
			transform.localScale = new Vector3(scale, scale, scale);

			transform.position = Vector3.Lerp(m_startingPosition, m_lastKnownTarget+m_targetOffset, lerpValue) + offset;

			// Progress can pass 1 on the final frame, so the curves are evaluated slightly past
			// their end once.
			if (m_progress >= 1.0f)
			{
				_reachedDestination();
			}
		}
	}

    public void Setup(Vector3 startPos, Transform target, float startDelay, LootShooterData data, Vector3 targetOffset)
	{
		transform.position = startPos + data.StartPosOffset;
		m_startingPosition = startPos + data.StartPosOffset;
        m_targetTransform = target;
        _updateLastKnownTarget();
        m_startDelay = startDelay;

        m_lerpTime = Random.Range(data.MinTime, data.MaxTime);

        m_lerpCurve = _getRandomAnimCurve(data.SpeedCurve);
        m_xOffset = _getRandomAnimCurve(data.XOffsetCurve);
        m_yOffset = _getRandomAnimCurve(data.YOffsetCurve);
        m_zOffset = _getRandomAnimCurve(data.ZOffsetCurve);
        m_scaleCurve = data.ScaleOutCurve;

        m_targetOffset = targetOffset;
	}

	void _updateLastKnownTarget()
	{
		if(m_targetTransform)
			m_lastKnownTarget = m_targetTransform.position;
	}

	void _reachedDestination()
	{
		Destroy(gameObject);
	}

	/// <summary>
	/// Integer Random.Range excludes the upper bound, so any index drawn from a non-empty list is
	/// valid; an empty list fails on indexing.
	/// </summary>
	AnimationCurve _getRandomAnimCurve(List<AnimationCurve> list)
	{
		int index = Random.Range(0, list.Count);

		return list[index];
	}

	public static void Fire(GameObject obj, Vector3 start, Transform target, LootShooterData data, Vector3 targetOffset)
    {
        // Shots fired this way always start with no delay.
        LootShooter shooter = Instantiate(obj).EnsureComponent<LootShooter>();

        shooter.Setup(start, target, 0.0f, data, targetOffset);
    }
}
