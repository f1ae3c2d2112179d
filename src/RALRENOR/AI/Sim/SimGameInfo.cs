/*
 * Snapshot of the status-effect areas that the simulation must account for. CreateFromGame fills a
 * pooled instance from the live area manager, and Clone copies one snapshot into another pooled
 * instance. StatusEffectAreaInfo holds each area's position, radius, time, effect and affected
 * seat.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using RALRENOR.Units.Data;
using UnityEngine;

namespace RALRENOR.AI.Sim
{
	/// <summary>
	/// Represents a memento around the <see cref="BattleSim"/> and some of the game parameters
	/// that are reasonable to be attached to it.
	/// </summary>
	[Serializable]
	public class SimGameInfo
	{
		public const int MAX_STATUS_AREAS = 50;

		/// <summary>
		/// Preallocated for MAX_STATUS_AREAS entries, but the list still grows past that if more
		/// are added.
		/// </summary>
		public List<StatusEffectAreaInfo> StatusAreas = new List<StatusEffectAreaInfo>(MAX_STATUS_AREAS);

		public void Reset()
		{
			StatusAreas.Clear();
		}

		/// <summary>
		/// Clears the target first, since pooled instances may still hold areas from earlier use.
		/// </summary>
		public static void CreateFromGame(SimGameInfo result)
		{
			result.Reset();

			// clone status areas
			foreach (var statusEffectArea in StatusAreaEffectManager.Instance.Areas)
			{
				// Only areas whose opponent-god lookup tests true are copied, and Reset reads that
				// god's seat number.
				if (statusEffectArea.GetOpponentGod())
				{
					var statusAreaInfo = AICache.MainStatusEffectAreaInfoPool.GetObject();
					statusAreaInfo.Reset(statusEffectArea);

					result.Add(statusAreaInfo);
				}
			}
		}

		public SimGameInfo()
		{

		}

		public SimGameInfo(List<StatusEffectAreaInfo> statusAreas)
		{
			// A null list becomes an empty one; any other list is kept by reference, not copied.
			StatusAreas = statusAreas ?? new List<StatusEffectAreaInfo>();
		}

		public void Add([NotNull] StatusEffectAreaInfo statusEffectAreaInfo)
		{
			if (statusEffectAreaInfo == null)
			{
				throw new ArgumentNullException("statusEffectAreaInfo");
			}

			StatusAreas.Add(statusEffectAreaInfo);
		}

		/// <summary>
		/// Clears a pooled instance and fills it with a clone of each area rather than the same
		/// area objects.
		/// </summary>
		public SimGameInfo Clone()
		{
			var result = AICache.SimGameInfoPool.GetObject();
			result.Reset();

			foreach (var areaInfo in StatusAreas)
			{
				var cloneInfo = areaInfo.Clone();
				if (cloneInfo == null)
				{
					throw new ArgumentNullException("statusEffectAreaInfo");
				}

				result.StatusAreas.Add(cloneInfo);
			}
			return result;
		}
	}


	[Serializable]
	public class StatusEffectAreaInfo
	{
		public StatusEffectInfo StatusEffect = new StatusEffectInfo();

		public Vector3 Position;
		public float Radius;
		public float CurrentTime;
		public int AffectedSeat;

		public StatusEffectAreaInfo()
		{
		}

		public void Reset(StatusEffectArea statusEffectArea)
		{
			Position = statusEffectArea.transform.position;
			Radius = statusEffectArea.Radius;
			// Stores the area's remaining time, while the constructors below take a full duration
			// or time.
			CurrentTime = statusEffectArea.GetRemainingTime();
			StatusEffect.Reset(statusEffectArea.Status, false);

			var god = statusEffectArea.GetOpponentGod();
			AffectedSeat = god.SeatNumber;
		}

		public StatusEffectAreaInfo Clone()
		{
			// Each field goes into a pooled object, and the effect goes through Reset on that
			// object's own StatusEffect instead of reusing this reference.
			var result = AICache.SimStatusEffectAreaInfoPool.GetObject();;
			result.Position = Position;
			result.Radius = Radius;
			result.CurrentTime = CurrentTime;
			result.StatusEffect.Reset(StatusEffect);
			result.AffectedSeat = AffectedSeat;
			return result;
		}

		public StatusEffectAreaInfo(StatusEffectArea statusEffectArea, Vector3 position, IGod affectedGod, SpellBattleStats battleStats)
		{
			Position = position;
			Radius = battleStats.Radius;
			CurrentTime = battleStats.Duration;
			// Passes true to StatusEffect.Reset, whereas Reset from a live area passes false.
			StatusEffect.Reset(statusEffectArea.Status, true);
			AffectedSeat = affectedGod.SeatNumber;
		}

		public StatusEffectAreaInfo(StatusEffectArea statusEffectArea, Vector3 position, IGod affectedGod)
		{
			Position = position;
			Radius = statusEffectArea.Radius;
			CurrentTime = statusEffectArea.Time;
			StatusEffect.Reset(statusEffectArea.Status, true);
			AffectedSeat = affectedGod.SeatNumber;
		}


		/// <summary>
		/// Replaces the default StatusEffectInfo with the given instance, which is then shared with
		/// the caller.
		/// </summary>
		public StatusEffectAreaInfo(StatusEffectInfo statusEffect, Vector3 position, float currentTime, float radius, int affectedSeat)
		{
			Position = position;
			CurrentTime = currentTime;
			Radius = radius;
			StatusEffect = statusEffect;
			AffectedSeat = affectedSeat;
		}
	}

}
