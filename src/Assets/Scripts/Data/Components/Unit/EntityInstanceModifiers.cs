/*
 * Per-instance flags for an entity. A new instance starts targetable and not invulnerable.
 */
namespace RALRENOR.Units.Data
{
	public class EntityInstanceModifiers
	{
		public bool Invulnerable;
		public bool ForceInvulnerable;
		public bool Targetable = true;

		public EntityInstanceModifiers()
		{
		}
	}
}
