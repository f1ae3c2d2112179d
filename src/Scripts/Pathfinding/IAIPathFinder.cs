using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// Path and path-length queries for the AI and its battle simulation: the baked static table (StaticPathFinder),
	/// a cache in front of another finder (PathCacheUtil) or the live NavMesh (GamePathFinder).
	/// </summary>
	public interface IAIPathFinder
	{
		Vector3[] PathToPos(Vector3 source, Vector3 dest);

		/// <summary>
		/// The path as a list taken from a pool; the caller gives it back when done.
		/// </summary>
		List<Vector3> PathToPosPooled(Vector3 source, Vector3 dest);

		float PathLength(Vector3 source, Vector3 dest);

		float PathLengthRefined(Vector3 source, Vector3 dest);
	}
}
