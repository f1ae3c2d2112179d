using System;
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using RALRENOR;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.Util;
using RALRENOR.Pathfinding;


// This manages paths about navmesh. The function tables are built based on navmesh, and can be used to generate the paths,
// so it doesn't need to calculate the paths at run time.
// The max size of map is 34.
public class StaticPathFinder : IAIPathFinder, IMapStatusChecker, IGroundTester {

	/// <summary>
	/// Grid, PathTo and PathLength are flat arrays indexed x + z * MAP_SIZE after adding
	/// MAP_HALF_SIZE, so grid coordinates -17..16 map to indices 0..33.
	/// </summary>
	public const int MAP_SIZE = 34; // Map size is 34, the index of position will be the round of (x, z)
	private const int FINE_SIZE = 5; // The size of each unit between the points in AIPositions.txt
	public const int MAP_HALF_SIZE = MAP_SIZE / 2;
	/// <summary>
	/// The fine grid is 34 * 5 = 170 cells per side, and its indices are shifted by
	/// MAP_SIZE_FINE_HALF (85).
	/// </summary>
	public const int MAP_SIZE_FINE = MAP_SIZE * FINE_SIZE;
	public const int MAP_SIZE_FINE_HALF = MAP_SIZE_FINE / 2;
	private const float MID_POINT_HEIGHT = 1.3f;// to match eye line

	// To get path to final dest, the general method is to find path to closest edge, and then to
	// find path to the final position, so we need to store more paths in MapPathData compared that
	// in AIMapData

	private MapPathData m_mapData;
	private AIMapData m_aiMap; // This contains building position informaton, used in path finding algorithm

	private class Stats {
		public int Paths;
		public int Corners;
		public float AverageCorners;
		public int NumVector3;
	}

	// Initialize
	public StaticPathFinder(AIMapData aiMap, IMapGeneratorPathFinder dynamicPathFinder,
		RALRENOR.Pathfinding.IGroundTester groundTester) {
		// _init must run first, because _generatePaths reads m_aiMap.
		_init(aiMap);

		_generatePaths(dynamicPathFinder, groundTester);
	}

	/// <summary>
	/// If loading throws, the exception is only logged, m_mapData stays null and onDone is not
	/// called, so DataLoaded() reports false.
	/// </summary>
	public StaticPathFinder(AIMapData aiMap, byte[] mapData, Action onDone = null) {
		_init(aiMap);
		_log("Creating path finder thread");
		try {
			m_mapData = _loadData(mapData);
			_log("path find data loaded1");
			if (onDone != null)
				onDone();
			_log("path find data loaded2");
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	public bool DataLoaded() {
		return m_mapData != null;
	}

	/// <summary>
	/// Only the height is replaced, by that of the stored point for pos's grid cell; x and z are
	/// kept, and null means the cell has no stored point.
	/// </summary>
	public Vector3? ToGround(Vector3 pos) {
		Vector3 closestNavPoint;
		if (GetPosition(pos, out closestNavPoint))	{
			pos.y = closestNavPoint.y;
			return pos;
		}
		return null;
	}

	// load a array of bytes
	private MapPathData _loadData(byte[] textBytes) {
		//Get Data
		return (MapPathData)_byteArrayToObject(textBytes);
	}

	private static object _byteArrayToObject(byte[] arrBytes) {
		using (var memStream = new System.IO.MemoryStream()) {
			var binForm = new BinaryFormatter();
			memStream.Write(arrBytes, 0, arrBytes.Length);
			// The stream must be rewound after writing, or Deserialize would start reading at the
			// end.
			memStream.Seek(0, SeekOrigin.Begin);
			var obj = binForm.Deserialize(memStream);
			return obj;
		}
	}

	// Calculate the length of path from any position to any position.
	//
	// The method is to calculate the position of closest edge,
	// Then find the path to the final target position.
	// Store the positions of edges and final target position into MapPathData.SerializedVector3s, MapPathData.V3Data and MapPathData.Paths are
	// used to find path from closest point to the target position, which can make the combination simple and compact
	private void _generatePaths(IMapGeneratorPathFinder dynamicPathFinder, RALRENOR.Pathfinding.IGroundTester groundTester) {
		_log("Generating Paths");
		var startTime = Time.realtimeSinceStartup;
		var coarsePositions = m_aiMap.GetAllGridPoints(groundTester).ToList();
		// The largest distance a packed byte can hold; path lengths are clamped to it so packu
		// never throws, and 255 also reads back as InfiniteDist.
		var maxDist = unpacku(255);

		//Create New Data
		m_mapData = new MapPathData();
		var stats = new Stats();

		//Pre populate the grid to include only the grids states we care about.
		{
			// Only cells returned by GetAllGridPoints get a GridInfo; every lookup treats a null
			// cell as having no data.
			for(var i = 0; i < coarsePositions.Count; i++)
			{
				var gridPos = coarsePositions[i];
				var ix = gridPos.X + MAP_HALF_SIZE;
				var iy = gridPos.Y + MAP_HALF_SIZE;
				m_mapData.Grid[ix + iy * MAP_SIZE] = new MapPathData.GridInfo();
			}
			
			for(var z = 0; z < MAP_SIZE; z++) {
				for(var x = 0; x < MAP_SIZE; x++) {
					var info = m_mapData.Grid[x + z * MAP_SIZE];
					if(info != null) {
						for(var i = 0; i < MAP_SIZE; i++) {
							for(var j = 0; j < MAP_SIZE; j++) {
								// 255 is the default for every destination, so cells that never
								// receive a path read as InfiniteDist.
								info.PathLength[i + j * MAP_SIZE] = 255;
							}
						}

						info.ClosestNavEdge = 255;
					}
				}
			}
		}

		var coarseW = new VectorArray();

		for (ushort i = 0; i < coarsePositions.Count; i++) {

			var ci = coarsePositions[i];
			var ix1 = ci.X + MAP_HALF_SIZE;
			var iy1 = ci.Y + MAP_HALF_SIZE;

			var pos1 = m_aiMap.GridToWorld(ci);
			// Every grid point must ground here; a null result throws.
			pos1 = groundTester.ToGround(pos1).Value;
			var info = m_mapData.Grid[ix1 + iy1 * MAP_SIZE];

			if (MapEffectAreaCheck(pos1)) {
				info.SetState(MapPathData.GridInfo.GridStateBit.StatusEffect);
			}
			
			// Find the closest edge, which is used to find path if the position is not in the navmesh
			var edge1 = dynamicPathFinder.FindClosestEdge(pos1);
			var dist = Vector3.Distance(pos1, edge1.Value);

			// This distance is not clamped, so an edge farther than InfiniteDist makes packu
			// throw.
			info.ClosestNavEdge = packu(dist);

			info.Position = (ushort)coarseW.Add(pos1);

			for (var j = 0; j < coarsePositions.Count; j++) {
				
				var cj = coarsePositions[j];
				var ix2 = cj.X + MAP_HALF_SIZE;
				var iy2 = cj.Y + MAP_HALF_SIZE;

				var pos2 = m_aiMap.GridToWorld(cj);
				pos2 = groundTester.ToGround(pos2).Value;
				
				// Calculate the path between pos1 and pos2
				var corners = dynamicPathFinder.PathToPos(pos1, pos2);
				var activeIndices = new List<ushort>();
				foreach(var c in corners) {
					var index = coarseW.Add(c);
					activeIndices.Add((ushort)index);
				}

				//Store PathToPos info. 
				info.PathTo[ix2 + iy2 * MAP_SIZE] = (ushort)info.Paths.Count;
				info.Paths.Add((ushort)activeIndices.Count);
				foreach(var point in activeIndices) {
					info.Paths.Add((ushort)point);
				}
					
				// Calculate the path length between pos1 and pos2
				var dist2 = PathUtil.PathLength(corners);
				// A clamped length reads back as InfiniteDist.
				dist2 = Math.Min(dist2, maxDist);
				info.PathLength[ix2 + iy2 * MAP_SIZE] = packu(dist2);

				// A zero packed length between different cells stops generation here, leaving
				// FineGrid and Positions unset.
				if (info.PathLength[ix2 + iy2 * MAP_SIZE] == 0 && (ix1 != ix2 || iy1 != iy2)) {
					Debug.LogError(string.Format("0 length path from {0} to {1}", new VectorI2(ix1, iy1), new VectorI2(ix2, iy2)));
					var err2 = dynamicPathFinder.PathToPos(pos1, pos2);
					return;
				}

				//Store CanSee info
				var actualWorld1 = groundTester.ToGround(pos1);
				var actualWorld2 = groundTester.ToGround(pos2);
				// Both points are raised half a unit before the sight check.
				var offset = Vector3.up * 0.5f;
				if (actualWorld1 != null && actualWorld2 != null && EntityUtil.CanSeeEntity(actualWorld1.Value + offset, actualWorld2.Value + offset,
						new EntityUtil.SightCheckParams(MID_POINT_HEIGHT, 1 << 29))) {
					info.SetState(new VectorI2(ix2, iy2), MapPathData.GridInfo.GridToGridStateBit.CanSee);
				}

				stats.Paths++;
				stats.Corners += corners.Length;
			}

			stats.AverageCorners = stats.Corners / (float)stats.Paths;
		}

		// This is a 170 x 170 map, each index of m_mapData.FineGrid is
		// mapping to one position in fine aigrid
		for (var x = 0; x < MAP_SIZE_FINE; x++) {
			for (var z = 0; z < MAP_SIZE_FINE; z++) {
				float minX, minZ;
				_getWorldPos(x / FINE_SIZE, z / FINE_SIZE, out minX, out minZ);
				float maxX, maxZ;
				_getWorldPos(x / FINE_SIZE + 1, z / FINE_SIZE + 1, out maxX, out maxZ);

				var pos = new Vector3(
					MathUtil.MapToRange(x % FINE_SIZE, 0f, 5f, minX, maxX),
					0,
					MathUtil.MapToRange(z % FINE_SIZE, 0f, 5f, minZ, maxZ));

				// Make sure the position is on the navmesh, we will only calculate the path 
				// within the navmesh.
				Vector3? nullablePos = groundTester.ToGround(pos);
				if (nullablePos != null) {
					pos = nullablePos.Value;

					var maxDelta = m_aiMap.GridSize;
					// Half a cell along both axes reaches the four diagonal neighbours; rounding
					// snaps each to a coarse grid point.
					var v3Delta = new Vector3(1,0,1) * maxDelta * 0.5f;
					var v3Left    = m_aiMap.RoundToWorld(new Vector3(pos.x - v3Delta.x, 0, pos.z - v3Delta.z));
					var v3Right   = m_aiMap.RoundToWorld(new Vector3(pos.x + v3Delta.x, 0, pos.z - v3Delta.z));
					var v3Forward = m_aiMap.RoundToWorld(new Vector3(pos.x - v3Delta.x, 0, pos.z + v3Delta.z));
					var v3Back    = m_aiMap.RoundToWorld(new Vector3(pos.x + v3Delta.x, 0, pos.z + v3Delta.z));
					var tests = new[] {v3Left, v3Right, v3Forward, v3Back};

					// Calculate the dist from the closest corner position to "pos",
					var smallestDist = 1000f;
					var smallest = -1;
					for (var i = 0; i < tests.Length; i++) {
						// Cast from the corner position because sometimes the search for closest nav wont return the best point.
						Vector3? convertedPos = groundTester.ToGround(tests[i]);
						// A corner is skipped if it does not ground or if Raycast from it to pos
						// reports a hit.
						if (convertedPos == null ||
							dynamicPathFinder.Raycast(convertedPos.Value, pos)) {// Check it between the nav point to position "pos"
							continue;
						}
						var dist = Vector3.Distance(convertedPos.Value, pos);
						if (dist < smallestDist) {
							smallest = i;
							smallestDist = dist;
						}
					}

					// Figure out the corner index that has the closest distance to "pos", record it into finegrid
					if (smallest != -1) {
						// The rounded corner is stored, not its grounded position.
						var cornerIndex = coarseW.Add(tests[smallest]);
						m_mapData.FineGrid[x + z * MAP_SIZE_FINE].ClosestPoint = (ushort)cornerIndex;
					}
				}
				else {
					// ushort.MaxValue marks an off-ground cell; GetClosestPoint returns false for
					// it when Positions has fewer entries than that.
					m_mapData.FineGrid[x + z * MAP_SIZE_FINE].ClosestPoint = ushort.MaxValue;
				}
			}
		}

		// Both arrays hold the same points in the same order, so a stored index is valid in
		// either.
		m_mapData.SerializedVector3s = coarseW.GetAll().Select(v => new SerializableVector3(v)).ToArray();
		m_mapData.Positions = m_mapData.SerializedVector3s.Select(sv => sv.ToV3()).ToArray();

		stats.NumVector3 = m_mapData.Positions.Length;

		_log(stats.ToDebugString());
		var endTime = Time.realtimeSinceStartup;
		var duration = endTime - startTime;

		_log("done in:" + duration + "s ("  + (duration / 60f).ToString("F1") + "m)");
	}

	// Sightcheck between w1 and w2, to check whether the target is visible by our character
	public bool CanSeeCheck(Vector3 w1, Vector3 w2) {
		var groundTester = new RALRENOR.Pathfinding.GameGroundTester();
		// Each point falls back to the raw value when grounding fails; the second grounding below
		// returns false if it fails again.
		w1 = groundTester.ToGround(w1) ?? w1;
		NavMeshHit hit;
		NavMesh.FindClosestEdge(w1, out hit, PathUtil.FilterSmallWalkable);
		w2 = groundTester.ToGround(w2) ?? w2;

		// Sight Check
		var actualPos1 = groundTester.ToGround(w1);
		var actualPos2 = groundTester.ToGround(w2);
		var offset = Vector3.up * 0.5f;
		if (actualPos1 != null && actualPos2 != null && EntityUtil.CanSeeEntity(actualPos1.Value + offset, actualPos2.Value + offset,
				new EntityUtil.SightCheckParams(MID_POINT_HEIGHT, 1 << 29))) {
			return true;
		}

		return false;
	}

	public bool MapEffectAreaCheck(Vector3 w1)
	{
		NavMeshHit myNavHit;

		// True when navmesh matching FilterSmallSlow lies within MapEffectCheckDist; generation
		// uses this to set the StatusEffect bit.
		var relaxedSearchSuccessful = NavMesh.SamplePosition(w1,
			out myNavHit,
			m_aiMap.CommonData.TacticsData.MapEffectCheckDist,
			PathUtil.FilterSmallSlow);

		return relaxedSearchSuccessful;
	}

	// [0, 1] -> [0, 255]
	private static byte pack(float f) {
		var i = AIUtil.Pack8(f);
		return (byte)i;
	}

	// [0, 255] -> [0, 1]
	private static float unpack(byte b) {
		var f = AIUtil.Unpack8(b);
		return f;
	}

	private static byte packu(float f) {
		var i = AIUtil.PackU8(f);
		var b = (byte)i;
		// Throws instead of silently wrapping when PackU8 returns a value outside 0..255.
		if (i != b) {
			throw new Exception("error packing "
				.AddDebug("f", f)
				.AddDebug("i", i)
				.AddDebug("b", b));
		}

		return b;
	}

	// [0, 65536+] -> [0, infinity)
	private static float unpacku(byte b) {
		var f = AIUtil.UnpackU8(b);
		return f;
	}

	public void Save() {
		var fileName = m_aiMap.FilePathAndName;
		            Save(fileName);
	}

	public void Save(string fileName) {
		Stream stream = null;
		try {
			var formatter = new BinaryFormatter();
			// FileMode.Create overwrites an existing file; failures are only logged, so callers
			// cannot tell whether the save worked.
			stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
			formatter.Serialize(stream, m_mapData);
		} catch (Exception e) {
			Debug.LogException(e);
		} finally {
			//Always make sure to close the stream, you can close a stream multiple times with no hurt.
			if (stream != null)
				stream.Close();
		}
	}

	// Get all the position in table, first param is 'base position', all the other positions are the path from
	// positions[0] to itself
	public Vector3[] GetAllPositions() {
		return m_mapData.Positions;
	}

	public Vector3[] PathToPos(Vector3 source, Vector3 dest) {
		return _getPath(source, dest);
	}

	public List<Vector3> PathToPosPooled(Vector3 source, Vector3 dest) {
		// The list comes from AICache.PathPool and is cleared before it is filled.
		var result = AICache.PathPool.GetObject();
		result.Clear();
		_getPath(source, dest, result);
		return result;
	}
	

	// Calculate the difference between "source" and closest edge of navmesh to "source"
	public float NavMeshEdgeDist(Vector3 source) {
		int iX;
		int iZ;
		_getIndex(source, out iX, out iZ);
		var gridInfo = m_mapData.Grid[iX + iZ * MAP_SIZE];
		// The stored value is measured from the cell's grid point, not from source; cells without
		// data give InfiniteDist.
		if (gridInfo == null) {
			return InfiniteDist;
		}
		return unpacku(gridInfo.ClosestNavEdge);
	}

	// The general length of path of "source" to "dest"
	public float PathLength(Vector3 source, Vector3 dest) {
		float extra;
		var pathLength = unpacku(_getPathLength(source, dest, false, out extra));
		// A stored path of exactly two corners is a straight segment, so the distance between the
		// actual points replaces the coarser table value.
		if (pathLength > 1) {
			float directLineDist;
			if (_getPathLengthDirect(source, dest, out directLineDist)) {
				return directLineDist;
			}

			if (_getCornerCount(source, dest) == ExpectedDirectLineCornerCount) {
				return Vector3.Distance(source, dest);
			}

			pathLength = unpacku(_getPathLength(source, dest, false, out extra));
		}
		return pathLength;
	}

	// This is used for checks like "am I the closest unit to go to this point?" where the accuracy does need to be
	// higher.
	private int _getCornerCount(Vector3 source, Vector3 dest) {
		int iX;
		int iZ;
		_getIndex(source, out iX, out iZ);
		int dX;
		int dZ;
		_getIndex(dest, out dX, out dZ);

		// Out-of-range indices land in the catch and give 0.
		try {
			var gridInfo = m_mapData.Grid[iX + iZ * MAP_SIZE];
			if (gridInfo == null) {
				return 0;
			}
			var p1 = gridInfo.PathTo[dX + dZ * MAP_SIZE];
			// The first entry of a Paths record is its corner count.
			var corners = gridInfo.Paths[p1];
			return corners;
		} catch {
			return 0;
		}
	}

	// Used if we can see the destination and could find an optimized path.
	private bool _getPathLengthDirect(Vector3 source, Vector3 dest, out float dist) {
		Vector3 closestPos;
		var hasClosest = GetClosestPoint(source, out closestPos);

		// A direct distance needs both a fine-grid closest point for source and a two-corner
		// stored path.
		if (hasClosest 
				&& _getCornerCount(source, dest) == ExpectedDirectLineCornerCount) {

			dist = Vector3.Distance(source, dest);
			return true;
		}

		dist = -1;
		return false;
	}

	// Similar to PathLength, but includes the sampled position to the closest navmesh point at the end.
	public float PathLengthRefined(Vector3 source, Vector3 dest) {
		float extra;
		var pathLength = unpacku(_getPathLength(source, dest, true, out extra));
		// In the direct case the table value is 0 and extra carries the whole distance.
		return pathLength + extra;
	}

	private void _getPath(Vector3 source, Vector3 dest, List<Vector3> result) {
		// This returns positions to path and the length of path, aslo the cost of calculating these positions is low.
		var fpPath = _getFpPath(source, dest);
		result.Clear();
		if (fpPath != null) {
			for (var i = 0; i < fpPath.Count; i++) {
				var index = fpPath[i];
				result.Add(m_mapData.Positions[index]);
			}
		}
	}

	// It can return the path from closest point to "dest" in AIPositions.txt, and the complete path
	// from "source" to closest point to "source" is ignored
	private Vector3[] _getPath(Vector3 source, Vector3 dest) {
		// This returns positions to path and the length of path, aslo the cost of calculating these positions is low.
		var fpPath = _getFpPath(source, dest);
		if ( fpPath != null ) {
			var path = new Vector3[fpPath.Count];
			for (var i = 0; i < path.Length; ++i) {
				var index = fpPath[i];
				path[i] = m_mapData.Positions[index];
			}
			return path;
		}
		// The same empty array is returned whenever no path exists.
		return s_emptyPath;
	}

	// Judge whether a position is in this object, go through all the keys in m_mapData.Grid
	public bool HasPosition(Vector3 v) {
		int iX;
		int iZ;
		_getIndex(v, out iX, out iZ);
		var index = iX + iZ * MAP_SIZE;
		return index >= 0 && index < MAP_SIZE * MAP_SIZE && m_mapData.Grid[index] != null;
	}

	// Save "v" to "pos" if "v" can be found in Grid array
	public bool GetPosition(Vector3 v, out Vector3 pos) {
		int iX;
		int iZ;
		_getIndex(v, out iX, out iZ);

		try {
			var gridInfo = m_mapData.Grid[iX + iZ * MAP_SIZE];
			if (gridInfo != null) {
				var index = gridInfo.Position;
				if (index != short.MaxValue) {
					pos = m_mapData.Positions[index];
					return true;
				}
			}
		} catch (Exception) {
			// skip. 
		}

		// Otherwise we won't find a position if it isn't precisely a grid position.

		pos = Vector3.zero;
		return false;
	}

	// "closestPos" is the stored point closest to "v" on the fine grid.
	public bool GetClosestPoint(Vector3 v, out Vector3 closestPos) {
		int iX, iZ;
		_getFineIndex(v, out iX, out iZ);

		try {
			// Out-of-range indices, including the ushort.MaxValue marker, end up in the catch.
			var index = m_mapData.FineGrid[iX + iZ * MAP_SIZE_FINE].ClosestPoint;
			closestPos = m_mapData.Positions[index];
			return true;
		} catch {
			closestPos = Vector3.zero;
			return false;
		}
	}

	public bool IsStatusEffect(Vector3 source) {
		int iX;
		int iZ;
		_getIndex(source, out iX, out iZ);
		var gridInfo = m_mapData.Grid[iX + iZ * MAP_SIZE];
		if (gridInfo == null) {
			return false;
		}
		return gridInfo.IsStatusEffect();
	}

	public bool CanSee(Vector3 source, Vector3 dest) {
		int iX1;
		int iZ1;
		_getIndex(source, out iX1, out iZ1);
		int iX2;
		int iZ2;
		_getIndex(dest, out iX2, out iZ2);

		if (iX1 >= 0 && iX1 < MAP_SIZE && iZ1 >= 0 && iZ1 < MAP_SIZE) {
			var info = m_mapData.Grid[iX1 + iZ1 * MAP_SIZE];
			if (info == null) {
				return false;
			}
			return info.CanSee(new VectorI2(iX2, iZ2));
		}
		return false;
	}

	// Returns the stored corner indices of the path from "source" to "dest"
	private List<ushort> _getFpPath(Vector3 source, Vector3 dest) {

		int iX1;
		int iZ1;
		_getIndex(source, out iX1, out iZ1);

		int iX2;
		int iZ2;
		_getIndex(dest, out iX2, out iZ2);

		try {
			var info = m_mapData.Grid[iX1 + iZ1 * MAP_SIZE];

			if(info == null) {
				return null;
			}

			var pathIndex = info.PathTo[iX2 + iZ2 * MAP_SIZE];
			var cornerCount = info.Paths[pathIndex];
			// This list is reused on each call, so the returned list is only valid until the next
			// call on the same thread.
			s_GetFpPathShort.Clear();
			for(ushort i = 0; i < cornerCount; i++) {
				s_GetFpPathShort.Add(info.Paths[pathIndex + i + 1]);
			}
			return s_GetFpPathShort;
		} catch {
			return null;
		}
	}

	// The distance of path from "source" to "dest" will be calculated. If the float variable "extra"
	// is non-zero, the result will be refined.
	// Save the distance value(unsigned short) into "extra". When Refine is false, get path length 
	// from source to dest, if the position(v) are in two grids in m_mapData.Grid array.
	// When Refine is true, the algorithm will calculate the angel between the "from" to "result" in 
	// x axis, and angel between "to" to "result2" in z axis(result and result2 are the closest curnor
	// to "from" or "to" in path, which makes the path length calculation a little more accurate)
	private byte _getPathLength(Vector3 source, Vector3 dest, bool refine, out float extra) {

		int iX1;
		int iZ1;
		_getIndex(source, out iX1, out iZ1);
		int iX2;
		int iZ2;
		_getIndex(dest, out iX2, out iZ2);

		extra = 0;
		// Points outside the grid give 255, which reads as InfiniteDist.
		if (iX1 < 0 || iZ1 < 0 || iX2 < 0 || iZ2 < 0) {
			return 255;
		}
		if (iX1 >= MAP_SIZE || iZ1 >= MAP_SIZE || iX2 >= MAP_SIZE || iZ2 >= MAP_SIZE) {
			return 255;
		}
		try {
			var info = m_mapData.Grid[iX1 + iZ1 * MAP_SIZE];
			// Identical points give 0 even when their cell has no data, so this check has to come
			// before the null check.
			if(source == dest) {
				return 0;
			}

			if(info == null) {
				return 255;
			}
			/*
			If the position are designed to b forther refined(if "refine" is true), we will use the "source" 
			position and "dest" position to correct the calculated distance by property of other function.
			 */

			if (refine) {
				float directLineDist;
				if (_getPathLengthDirect(source, dest, out directLineDist)) {
					extra = directLineDist;
					return packu(0);
				}


				var result = s_workingPath;
				result.Clear();
				_getPath(source, dest, result);

				// Projects each endpoint's offset from its cell's grid point onto the end segment;
				// e.g. a source 0.4 east of its grid point with a path heading west adds +0.4. It
				// needs more than two points, and extra can be negative.
				if (result.Count > 2) {

					float x1, z1;
					_getWorldPos(iX1, iZ1, out x1, out z1);

					var xDelta = source.x - x1;
					var zDelta = source.z - z1;
					var delta = result[0] - result[1];
					var normalized = delta.normalized;
					extra += xDelta * normalized.x + zDelta * normalized.z;

					float x2, z2;
					_getWorldPos(iX2, iZ2, out x2, out z2);

					var xDelta2 = dest.x - x2;
					var zDelta2 = dest.z - z2;
					delta = result[result.Count - 1] - result[result.Count - 2];
					var normalized2 = delta.normalized;
					extra += xDelta2 * normalized2.x + zDelta2 * normalized2.z;
				}
			}

			// In our format PathLength has the distance. In the previous format it was index for grid.
			return info.PathLength[iX2 + iZ2 * MAP_SIZE];

		} catch(Exception e) {
			if (RALRENORDebug.AIDebug)
				Debug.LogError(e + "\nsource:" + source + " dest:"  + dest + " refine:" + refine + " i1X:"+iX1 + " i1Y:"+iZ1 + " i2X:"+iX2 + " i2Y:"+iZ2 );
			return 255;
		}
	}

	// Init AIMapData and errorDist(used to refine the path length)
	private void _init(AIMapData aiMap) {
		m_aiMap = aiMap;

		MaxDistError = m_aiMap.MaxPosError * 2;
	}

	public float MaxDistError { get; private set; }

	// Calculate the index of position v in grid, R.OUNDED
	private void _getIndex(Vector3 worldPos, out int ix, out int iy) {
		var coarsePoint = m_aiMap.WorldToGrid(worldPos);
		ix = coarsePoint.X + MAP_HALF_SIZE;
		iy = coarsePoint.Y + MAP_HALF_SIZE;
	}

	public static float InfiniteDist { get {
		return unpacku(255);
	}}

	// Calculate the index of position v in grid, with magnification of 5
	private void _getFineIndex(Vector3 worldPos, out int iX, out int iZ) {
		// Fine cells are GridSize / 5 wide.
		var v = m_aiMap.WorldToGrid(worldPos, m_aiMap.GridSize / FINE_SIZE);
		iX = v.X + MAP_SIZE_FINE_HALF;
		iZ = v.Y + MAP_SIZE_FINE_HALF;
	}

	// Save x and z coor. in AIPositions.txt into "wx" and "wz"
	private void _getWorldPos(int ix, int iy, out float wx, out float wz) {
		// Undoes the MAP_HALF_SIZE shift that _getIndex applies.
		ix -= MAP_HALF_SIZE;
		wx = m_aiMap.GridToWorldX(ix);
		iy -= MAP_HALF_SIZE;
		wz = m_aiMap.GridToWorldZ(iy);
	}

	private static void _log(string creatingPathFinderThread) {
		// ignored
	}

	// For thread safety
	[ThreadStatic] private static List<ushort> s_getFpPathShorts_backingField;
	private static List<ushort> s_GetFpPathShort {
	    get
	    {
	        if(s_getFpPathShorts_backingField == null)
	        {
	            s_getFpPathShorts_backingField = new List<ushort>(50);
	        }
	        return s_getFpPathShorts_backingField;
	    }
	}

	[System.Serializable]
	public class SerializableVector3 {
		public float x;
		public float y;
		public float z;

		public SerializableVector3(Vector3 v) {
			x = v.x;
			y = v.y;
			z = v.z;
		}

		public Vector3 ToV3() {
			return new Vector3(x, y, z);
		}
	}

	[ThreadStatic] private static List<Vector3> s_workingPath_backingField;
	private static List<Vector3> s_workingPath
	{
	    get
	    {
	        if(s_workingPath_backingField == null)
	        {
	            s_workingPath_backingField = new List<Vector3>(50);
	        }
	        return s_workingPath_backingField;
	    }
	}

	/// <summary>
	/// A path of only start and end corners is a straight line.
	/// </summary>
	const int ExpectedDirectLineCornerCount = 2;

	private static List<Vector3> s_emptyPathPool = new List<Vector3>();

	private static Vector3[] s_emptyPath = new Vector3[0]; // no sense creating a new object every time
}
