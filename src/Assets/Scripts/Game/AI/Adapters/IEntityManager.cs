using System.Collections.Generic;

namespace RALRENOR.AI
{
	/// <summary>
	/// Lists a god's entities as TestEntity copies, from the live game (GameEntityManager) or from the simulation (TestEntityManager).
	/// </summary>
	public interface IEntityManager
	{
		List<TestEntity> GetEntitiesOfGod(IGod god, EntityType ofType = EntityType.Any);

		void AddEntity(IGod god, TestEntity entity);

		void RemoveEntity(TestEntity entity);
	}
}
