using UnityEngine;

namespace RALRENOR.AI
{
	/// <summary>
	/// Something placed on the battlefield with a footprint: a live Entity or a simulated TestEntity, so that the same
	/// range queries (EntityManager.GetEntitiesOfGodWithinRange) and repelling (BattleSim.Repel) run on both.
	/// </summary>
	public interface IPositionable
	{
		Vector3 Position { get; set; }
		float Radius { get; }

		bool IsA(EntityType eType);
		bool IsType(EntityType eType);
		bool IsDestroyed();
	}
}
