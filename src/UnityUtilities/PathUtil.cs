/*
 * Shared navmesh helpers: fixed query filters, length and point lookup along corner arrays,
 * straightness tests, trimming a path to a target corner, and wrappers around NavMesh raycasts and
 * path calculation. Length and point lookup walk consecutive corner pairs with MathUtil.Distance,
 * so they agree on how far along a path any point lies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Pathfinding {
	public static class PathUtil
	{
		#region constants
		public const int LOWEST_PRIORITY_AVOIDANCE = 99;
		//have to pass a nonzero sample radius, otherwise the function will 
		//not return correctly (when passed a point off the nav mesh)
		const float SAMPLE_RADIUS = 0.1f;

		#endregion constants
		#region filters
		/// <summary>
		/// Small filters use agent type 0, walkable with areas 0 and 3 and slow with area 3 only.
		/// </summary>
		private readonly static NavMeshQueryFilter m_filterSmallWalkable = _createFilter(0, (1 << 0) | (1 << 3));
		private readonly static NavMeshQueryFilter m_filterSmallSlow = _createFilter(0, 1 << 3);

		/// <summary>
		/// The medium filters share the walkable area mask but use other agent type ids.
		/// </summary>
		private readonly static NavMeshQueryFilter m_filterMediumWalkable = _createFilter(-1372625422, (1 << 0) | (1 << 3));
		private readonly static NavMeshQueryFilter m_filterMediumFormationWalkable = _createFilter(-334000983, (1 << 0) | (1 << 3));

		public static NavMeshQueryFilter FilterSmallWalkable { get { return m_filterSmallWalkable; } }
		public static NavMeshQueryFilter FilterSmallSlow { get { return m_filterSmallSlow; } }

		public static NavMeshQueryFilter FilterMediumWalkable { get { return m_filterMediumWalkable; } }
		public static NavMeshQueryFilter FilterMediumFormationWalkable { get { return m_filterMediumFormationWalkable; } }

		private static NavMeshQueryFilter _createFilter(int agentId, int areaMask) {
			return new NavMeshQueryFilter {
				agentTypeID = agentId,
				areaMask = areaMask
			};
		}
		#endregion

		public static float PathLength(Vector3[] corners)
		{
			var lenSq = 0.0f;
			// Zero or one corner skips the loop and gives 0.
			for (var i = 0; i < corners.Length - 1; ++i)
			{
				var p1 = corners[i];
				var p2 = corners[i + 1];
				lenSq += MathUtil.Distance(p1, p2);
			}
			return lenSq;
		}

		/// <summary>
		/// t is a fraction of total length: 0 gives the first corner and 1 the last.
		/// </summary>
		public static Vector3 PointAlongPathT(Vector3[] corners, float t) {
			var len = PathLength(corners);
			return PointAlongPath (corners, t * len);
		}

		public static bool IsStraight(IList<Vector3> corners, float allowedDivergence) {
			return Divergence(corners) <= allowedDivergence;
		}

		/// <summary>
		/// Largest perpendicular distance of any middle corner from the line through the first and
		/// last corners. For (0,0,0),(1,0,1),(2,0,0) the direction is (1,0,0); the middle offset
		/// has hyp √2 and adj 1, so opp is 1.
		/// </summary>
		public static float Divergence(IList<Vector3> corners) {
			if (corners.Count <= 2) {
				return 0;
			}
			var start = corners[corners.Count - 1] - corners[0];
			var dir = start.normalized;
			float dev = 0;
			for (int i = 1; i < corners.Count-1; i++) {
				var midCorner = corners[i] - corners[0];
				var hyp = midCorner.magnitude;
				var adj = Vector3.Dot(midCorner, dir);
				// Clamped at zero because rounding can make adj² slightly exceed hyp².
				var opp = Mathf.Sqrt(Mathf.Max(0f, hyp*hyp - adj*adj));
				dev = Mathf.Max(dev, opp);
			}
			return dev;
		}

		public static Vector3 PointAlongPath(Vector3[] corners, float dist)
		{
			// Subtracts each segment's length until the remainder fits, then lerps inside that
			// segment. For segments of 3 and 4 with dist 5, the remainder is 2 and the result lies
			// halfway along the second segment.
			for (var i = 0; i < corners.Length - 1; ++i)
			{
				var p1 = corners[i];
				var p2 = corners[i + 1];
				var len = MathUtil.Distance(p1, p2);
				//the dist > len case happens if the len is computed as 0
				if (dist <= len + 0.001f) {
					return Vector3.Lerp(p1, p2, len > 0f ? dist / len : 0f);
				}

				dist -= len;
			}
			// A dist beyond the total returns the last corner; Lerp clamps t, so a negative dist
			// gives the first corner.
			if (corners.Length > 0)
				return corners[corners.Length - 1];
			
			Debug.LogError ("failure finding point along path");
			return Vector3.zero;
		}

		public static Vector3[] GetRemainingPath(Vector3 current, Vector3 target, Vector3[] originalPath)
		{
			// The result starts at current and continues from the matched corner; null when target
			// matches no corner.
			var targetIndex = GetTargetIndex(target, originalPath);
			if (targetIndex != -1)
			{
				var corners = new List<Vector3> { current };
				corners.AddRange(originalPath.Skip(targetIndex));
				return corners.ToArray();
			}

			return null;
		}

		public static int GetTargetIndex(Vector3 target, Vector3[] path)
		{
			var closestIdx = -1;
			
			// No break, so when several corners lie within 0.001 the last index wins.
			for (var i = 0; i < path.Length; i++) {
				if (MathUtil.WithinDistance(target, path[i], 0.001f)) {
					closestIdx = i;
				}
			}

			return closestIdx;
		}


		/*
		 * NavMesh convenience functions
		 */ 
		public static bool RALRENORNavMeshRaycast(Vector3 startPos, Vector3 endPos, out NavMeshHit hit, NavMeshQueryFilter filter)
		{
			hit = default(NavMeshHit);
			
			// First try to snap the endPos to the nav mesh
			if (!NavMesh.SamplePosition(endPos, out hit, SAMPLE_RADIUS, filter))
			{
				// Unable to snap, so raycast will always be true
				return true;
			}
			
			// hit is reused: the raycast overwrites the sampled result.
			return NavMesh.Raycast(startPos, hit.position, out hit, filter);
		}

		public static Vector3[] CalculatePath(Vector3 source, Vector3 dest) {

			var path = new NavMeshPath ();
			// Only a complete path is returned; partial or failed searches give a new empty array.
			if(NavMesh.CalculatePath (source, dest, FilterSmallWalkable, path) && path.status == NavMeshPathStatus.PathComplete) {
				return path.corners;
			}
			return new Vector3[0];
		}
	}
}
