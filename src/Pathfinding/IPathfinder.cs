using UnityEngine;
using UnityEngine.AI;

namespace RALRENOR.Pathfinding
{
	/// <summary>
	/// A unit's movement backend: a NavMesh agent (UnityPathfinder), flight with obstacle avoidance (FlyingPathfinder),
	/// none (ImmoblePathFinder), the Demon Lord's fly-and-walk (DemonLordPathfinder) or a stand-in for the AI (DumbPathfinder).
	/// </summary>
	public interface IPathfinder
	{
		/// <summary>
		/// Heads for the point; false when the request could not be made.
		/// </summary>
		bool MoveTo(float x, float y, float z);

		void WarpTo(float x, float y, float z);

		void Stop();

		void Resume();

		bool IsStopped();

		void Enable();

		void Disable();

		bool IsEnabled();

		float GetSpeed();

		void SetSpeed(float speed);

		float GetAngularSpeed();

		void SetAngularSpeed(float speed);

		float GetCollisionRadius();

		void SetCollisionRadius(float radius);

		int GetAgentType();

		void SetAgentType(int agentType);

		int GetAvoidancePriority();

		void SetAvoidancePriority(int priority);

		Vector3 GetVelocity();

		float GetDistanceToDestination();

		bool HasPath();

		bool PathPending();

		Vector3[] GetPath();

		NavMeshPath GetNavPath();

		Vector3 GetNextPosition();

		void OverridePath(NavMeshPath path);

		NavMeshPath DirtyCalculatePath(Vector3 startPos, Vector3 endPos);
	}
}
