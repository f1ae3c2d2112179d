/*
 * Wraps a ground tester and an IAIPathFinder with memoizing caches for paths, path lengths and
 * points along paths. A position pair is keyed by packing the x and z of both ends through
 * AIUtil.Pack8 into one int, so y is ignored and nearby pairs can share an entry. PathToPos
 * unpacks the key back into the positions it computes with, so a key's cached path never depends
 * on which of its inputs arrived first. Entries are removed only by ClearCache.
 */
using System.Collections.Generic;
using System.Diagnostics;
using RALRENOR.AI;
using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Pathfinding
{
	public class PathCacheUtil : IMapGeneratorPathFinder, IAIPathFinder
	{
		#region types
		struct ObjectFloatKey
		{
			public object O;
			public float F;
		}
		#endregion types

		#region fields
		IGroundTester m_groundTester;
		IAIPathFinder m_pathFinder;

		/// <summary>
		/// The struct's default equality compares O with Equals, which for arrays is reference
		/// identity, so an equal-content copy of a path misses.
		/// </summary>
		Dictionary<ObjectFloatKey, Vector3> m_pointAlongPath = new Dictionary<ObjectFloatKey, Vector3>();
		Dictionary<int, float> m_pathLengthCache = new Dictionary<int, float>();
		/// <summary>
		/// Keyed by array reference, so only repeated calls with the same array instance hit.
		/// </summary>
		Dictionary<Vector3[], float> m_pathLengthCache2 = new Dictionary<Vector3[], float>();
		Dictionary<int, Vector3[]> m_pathCache = new Dictionary<int, Vector3[]>();
		#endregion fields

		#region lifecycle
		public PathCacheUtil(IGroundTester groundTester, IAIPathFinder pathFinder)
		{
			m_groundTester = groundTester;
			m_pathFinder = pathFinder;
		}
		#endregion lifecycle

		#region IAIPathFinder
		public Vector3[] PathToPos(Vector3 source, Vector3 dest)
		{
			Vector3[] path;
			var packedKey = _pack32(source, dest);
			if (m_pathCache.TryGetValue(packedKey, out path))
				return path;

			//need to unpack since we are at a lower percision than the input provides
			//and we want the computed stuff to have the same framing
			_unpack32(packedKey, ref source, ref dest);

			// Whatever the wrapped finder returns, empty or not, is stored, so unreachable pairs
			// are not recomputed either.
			path = m_pathCache[packedKey] = _pathToPosUncached(source, dest);
			return path;
		}

        public List<Vector3> PathToPosPooled(Vector3 source, Vector3 dest) {
            throw new System.NotSupportedException();
        }

        private Vector3[] _pathToPosUncached(Vector3 from, Vector3 to)
		{
			// Each end is snapped by the ground tester, falling back to the raw point when
			// ToGround gives null.
			return m_pathFinder.PathToPos(ToGroundOrInitial(from), ToGroundOrInitial(to));
		}
		#endregion IAIPathFinder

		#region IGroundTester
		public Vector3? ToGround(Vector3 pos) {
			return m_groundTester.ToGround(pos);
		}

		public Vector3 ToGroundOrInitial(Vector3 pos) {
			var groundPos = ToGround(pos);
			return groundPos != null ? groundPos.Value : pos;
		}
		#endregion IGroundTester

		#region PathLength
		public float PathLength(Vector3 source, Vector3 dest)
		{
			// If you're not sure where these positions are coming from, 
			// it's important you use X.y values rather than 0 to avoid
			// hashing errors
			var key = _pack32(source, dest);
			float len;
			if (m_pathLengthCache.TryGetValue(key, out len))
				return len;
		
			// The key is not unpacked here, so the length is computed from the first pair seen for
			// this key and reused for later pairs with the same key.
			return m_pathLengthCache[key] = _pathLengthUncached(source, dest);
		}

		public float PathLengthRefined(Vector3 source, Vector3 dest)
		{
			return PathLength(source, dest);
		}

		float _pathLengthUncached(Vector3 pos1, Vector3 pos2)
		{
			var path = PathToPos (pos1, pos2);
			if (path.Length > 0)
				return PathLength (path);
			// An empty path measures float.MaxValue, so an unreachable pair compares longer than
			// any real path.
			return float.MaxValue;
		}

		public float PathLength(Vector3[] corners)
		{
			float len;
			// Keyed by the array reference.
			if (m_pathLengthCache2.TryGetValue(corners, out len))
				return len;
			
			return m_pathLengthCache2[corners] = PathUtil.PathLength (corners);
		}
		#endregion PathLength

		#region PLAT UI

		/// <summary>
		/// Only the first and last corners, projected to XZ, are used, and an empty array throws
		/// because corners[0] is read.
		/// </summary>
		public bool WithinBoxRange(Vector3[] corners, Vector3 pos, float range)
		{
			var v2 = corners[0].ToV2XZ();
			var v1 = corners[corners.Length - 1].ToV2XZ();
			return MathUtil.WithinBoxRange(v2, v1, pos.ToV2XZ(), range);
		}
		#endregion

		#region IMapGeneratorPathFinder
		public Vector3 PointAlongPath(Vector3[] corners, float dist)
		{
			// The same dist on a different array instance is a separate entry.
			var key = new ObjectFloatKey { O = corners, F = dist };
			Vector3 pos;
			if (m_pointAlongPath.TryGetValue(key, out pos))
				return pos;

			return m_pointAlongPath[key] = PathUtil.PointAlongPath(corners, dist);
		}
		#endregion

		#region utilities
		public static int _pack8(float f) { return AIUtil.Pack8(f); }
		public static float _unpack8(int i) { return AIUtil.Unpack8(i); }
		
		int _pack32(Vector3 v1, Vector3 v2)
		{
			// Source x fills bits 0 to 7, source z bits 8 to 15, dest x bits 16 to 23, and dest z
			// bits 24 to 31.
			return _pack8(v1.x) | (_pack8(v1.z)<<8) | (_pack8(v2.x)<<16) | (_pack8(v2.z)<<24);
		}

		/// <summary>
		/// Inverse of _pack32: writes only x and z back, leaving y as passed in.
		/// </summary>
		void _unpack32(int packed, ref Vector3 v1, ref Vector3 v2)
		{
			v1.x = _unpack8(packed & 0xff);
			v1.z = _unpack8((packed>>8) & 0xff);
			v2.x = _unpack8((packed>>16) & 0xff);
			v2.z = _unpack8((packed>>24) & 0xff);
		}

		/// <summary>
		/// Calls are compiled out unless the CHECK_CACHE symbol is defined.
		/// </summary>
		[Conditional("CHECK_CACHE")]
		void _checkCache(System.IComparable actual, System.IComparable expected, string location = "")
		{
			if (actual.CompareTo(expected) != 0)
			        throw new System.Exception("Cache Failure: "+location+" had:"+actual+" expected:"+expected);
		}
		#endregion

		#region debug
		public override string ToString()
		{
			return
				"m_pathLengthCache:"+m_pathLengthCache.Count+
				"\nm_pathDistCache2:"+m_pathLengthCache2.Count+
				"\nm_pathCache:"+m_pathCache.Count;
		}
		#endregion debug

		#region debug API

		/// <summary>
		/// Later queries recompute and refill every cache.
		/// </summary>
		public void ClearCache() {
			m_pointAlongPath = new Dictionary<ObjectFloatKey, Vector3>();
			m_pathLengthCache = new Dictionary<int, float>();
			m_pathLengthCache2 = new Dictionary<Vector3[], float>();
			m_pathCache = new Dictionary<int, Vector3[]>();
		}
		#endregion debug API
		public Vector3? FindClosestEdge(Vector3 pos) {
			var hit = default(NavMeshHit);
			// Returns null when no edge is found under the small-walkable filter.
			if (NavMesh.FindClosestEdge (pos, out hit, PathUtil.FilterSmallWalkable)) {
				return hit.position;
			}
			
			return null;
		}

		public bool Raycast(Vector3 from, Vector3 to) {
			var hit = default(NavMeshHit);
			// Unity returns true when the line is stopped before reaching to.
			return NavMesh.Raycast(from, to, out hit, PathUtil.FilterSmallWalkable);
		}
	}
}
