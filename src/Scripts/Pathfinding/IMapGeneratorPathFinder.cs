using UnityEngine;

namespace RALRENOR.Pathfinding
{
	/// <summary>
	/// The NavMesh source used when baking the static path tables.
	/// </summary>
	public interface IMapGeneratorPathFinder
	{
		Vector3[] PathToPos(Vector3 source, Vector3 dest);

		Vector3 PointAlongPath(Vector3[] corners, float dist);

		Vector3? FindClosestEdge(Vector3 pos);

		bool Raycast(Vector3 from, Vector3 to);
	}
}
