/*
 * Provides weighting functions that score a map position for a god, mostly by calling methods on
 * AIMap.EditorTactics. GenericWeightFunc picks a tactics method by name through reflection.
 * CanSee, EntitySee and ClearSpot turn a yes/no check into 1 or 0 (EntitySee returns 0.5 when its
 * two checks disagree), CanSpawn and SafeDist pass the tactics weight through, and AddWeightFunc
 * sums a list of functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using RALRENOR.Entities;
using RALRENOR.Util;
using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// This class is for when you want to select from a number of weighting functions
	/// without the overhead of classes.
	/// </summary>
	public class GenericWeightFunc : IWeightingFunc
	{
		[ValueDropdown("m_allWeightFuncs")]
		public string WeightFunc;

		private string[] m_allWeightFuncs;

		public GenericWeightFunc()
		{
			_cacheWeightFuncs();
		}

		private void _cacheWeightFuncs()
		{
			// Lists the public AITactics methods whose names start with Weight, removes that word
			// and sorts the result; for example, WeightSafeDistance appears as SafeDistance in the
			// dropdown.
			m_allWeightFuncs = typeof(AITactics).GetMethods()
										 .Select(method => method.Name)
										 .Where(n => n.StartsWith("Weight"))
										 .Select(n => n.Replace("Weight", ""))
										 .OrderBy(n => n)
										 .ToArray();
		}

		public float Weight(IGod god, Vector3 pos)
		{
			if (m_allWeightFuncs == null)
				_cacheWeightFuncs();

			var weightFunc = GetWeightFunc(AIMap.EditorTactics);
			if (weightFunc != null)
				return (float) weightFunc.Invoke(AIMap.EditorTactics, new object[] {god, pos});
			return 0;
		}

		public System.Reflection.MethodInfo GetWeightFunc(AITactics tactics)
		{
			// Adds the Weight prefix back to rebuild the full method name.
			return typeof(AITactics).GetMethod("Weight" + WeightFunc);
		}
	}


	/// <summary>
	/// Fixed point can see position.
	/// </summary>
	public class CanSeeWeightFunc : IWeightingFunc
	{
		public VectorI2 TestPoint;

		public float Weight(IGod god, Vector3 pos)
		{
			var fixedPoint = ObjectUtil.FindCachedObjectOfType<AIMap>().GridToWorld(TestPoint.X, TestPoint.Y);
			fixedPoint = AIMap.EditorTactics.ToGroundOrInitial(fixedPoint);
			bool canSee = AIMap.EditorTactics.CanSeePosition(fixedPoint, pos);
			if(canSee)
				Gizmos.DrawLine(fixedPoint, pos);
			return canSee ? 1 : 0;
		}
	}
	
	/// <summary>
	/// Fixed point can see position.
	/// </summary>
	public class EntitySeeWeightFunc : IWeightingFunc
	{
		public VectorI2 TestPoint;
		public float MidPointHeight;
		public float Height;

		public float Weight(IGod god, Vector3 pos)
		{
			var fixedPoint = ObjectUtil.FindCachedObjectOfType<AIMap>().GridToWorld(TestPoint.X, TestPoint.Y);
			fixedPoint = AIMap.EditorTactics.ToGroundOrInitial(fixedPoint);
			// Lifts both ends by Height; pos is a struct copy, so the caller's value does not
			// change.
			pos.y += Height;
			fixedPoint.y += Height;
			var canSee = EntityUtil.CanSeePosition(fixedPoint, pos, out GameObject hitObj,
				new EntityUtil.SightCheckParams(MidPointHeight));
			bool canSeeBase = AIMap.EditorTactics.CanSeePosition(fixedPoint, pos);
			if (canSee)
				Gizmos.DrawLine(fixedPoint, pos);
			// Returns 0.5 when the entity sight check and the tactics check disagree, 1 when both
			// can see and 0 when neither can.
			if (canSee != canSeeBase)
				return 0.5f;
			return canSee ? 1 : 0;
		}
	}

	public class AddWeightFunc : IWeightingFunc
	{
		[TableList]
		public List<IWeightingFunc> Funcs;

		public float Weight(IGod god, Vector3 pos)
		{
			// An empty list sums to 0.
			return Funcs.Sum(wf => wf.Weight(god, pos));
		}
	}


	/// <summary>
	/// Routes Weight to AITactics.WeightCanSpawn, ensuring the position is valid for the god
	/// </summary>
	public class CanSpawnWeightFunc : IWeightingFunc
	{
		public bool Opponent;

		public float Weight(IGod god, Vector3 pos)
		{
			// When Opponent is set, scores the position for the opposing god instead.
			god = Opponent ? god.GetOpponent() : god;
			return AIMap.EditorTactics.WeightCanSpawn(god, pos);
		}
	}

	
	public class ClearSpotWeightFunc : IWeightingFunc
	{
		public float Range = 0.5f;

		public float Weight(IGod god, Vector3 pos)
		{
			return AIMap.EditorTactics.ClearSpotToSpawn(god, pos, Range) ? 1 : 0;
		}
	}

	public class SafeDistWeightFunc : IWeightingFunc
	{
		public float Weight(IGod god, Vector3 pos)
		{
			return AIMap.EditorTactics.WeightSafeDistance(god, pos);
		}
	}

}
