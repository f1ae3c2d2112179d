/*
 * Asset holding LootShooter tuning: a flight-time range, a start offset, and pools of curves from
 * which each shot picks one.
 */
using System.Collections.Generic;

using UnityEngine;

[CreateAssetMenu(menuName = "RALRENOR/LootShooterData")]
public class LootShooterData : ScriptableObject
{
	public float MinTime;
	public float MaxTime;
	public Vector3 StartPosOffset;

	public List<AnimationCurve> SpeedCurve;
	public List<AnimationCurve> XOffsetCurve;
	public List<AnimationCurve> YOffsetCurve;
	public List<AnimationCurve> ZOffsetCurve;

	public AnimationCurve ScaleOutCurve;
}
