using UnityEngine;

namespace RALRENOR.AI.Sim
{
	/// <summary>
	/// Moves a simulated entity along its way in the battle simulation: an A* path (PathRider),
	/// flight toward a target (FlyingPathRider) or the Demon Lord's mix of both (DemonLordPathRider).
	/// </summary>
	public interface IPathRider
	{
		/// <summary>
		/// The position reached after going <paramref name="dist"/> onward from <paramref name="source"/>.
		/// </summary>
		Vector3 Move(Vector3 source, float dist);

		/// <summary>
		/// Draws the way taken, as gizmos.
		/// </summary>
		void Draw();
	}
}
