using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Pathfinding
{
	/// <summary>
	/// The path side of the pathfinder for units that never move (towers' garrisons, traps, totems):
	/// it takes no destination and holds no path, but can still work out a path for the unit's goals.
	/// </summary>
	public partial class ImmoblePathFinder
	{
		private NavMeshPath m_noPath = new NavMeshPath();

		/// <summary>
		/// An immobile unit never heads anywhere, so the request is refused.
		/// </summary>
		public bool MoveTo(float x, float y, float z)
		{
			return false;
		}

		/// <summary>
		/// Stays where it is: there is no movement to take up again.
		/// </summary>
		public void Resume()
		{
		}

		/// <summary>
		/// The agent type is fixed (see GetAgentType).
		/// </summary>
		public void SetAgentType(int agentType)
		{
		}

		public NavMeshPath DirtyCalculatePath(Vector3 startPos, Vector3 endPos)
		{
			NavMeshPath path = new NavMeshPath();

			NavMeshQueryFilter filter = new NavMeshQueryFilter()
			{
				agentTypeID = GetAgentType(),
				areaMask = NavMesh.AllAreas
			};

			NavMesh.CalculatePath(startPos, endPos, filter, path);
			return path;
		}

		/// <summary>
		/// A path handed over is not followed: the unit does not move.
		/// </summary>
		public void OverridePath(NavMeshPath path)
		{
		}

		public NavMeshPath GetNavPath()
		{
			return m_noPath;
		}

		public Vector3 GetNextPosition()
		{
			return m_tranform != null ? m_tranform.position : transform.position;
		}
	}
}
