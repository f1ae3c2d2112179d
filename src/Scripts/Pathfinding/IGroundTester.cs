using UnityEngine;

namespace RALRENOR.Pathfinding
{
	/// <summary>
	/// Projects a point onto walkable ground.
	/// </summary>
	public interface IGroundTester
	{
		/// <summary>
		/// The point on the ground below or above <paramref name="pos"/>, or null when there is none.
		/// </summary>
		Vector3? ToGround(Vector3 pos);
	}
}
