/*
 * Sets up the Reaver unit. After the base Unit setup it tags the entity type and fills a fresh
 * goal selector with goals for dying, resting, advancing on and attacking enemy towers, engaging
 * and attacking units, victory, defeat and spawning.
 */
using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Goals;

namespace RALRENOR.Units
{
	public class Reaver : Unit
	{
		/// <summary>
		/// Call after adding the script component
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			_setType( EntityType.Reaver );

			// The two AttackEntityGoal instances differ only in target type, towers or units.
			m_goalSelector					= new GoalSelector();			
			m_goalSelector.AddGoal(			new DieGoal(this) );
			m_goalSelector.AddGoal(			new RestGoal(this) );
			m_goalSelector.AddGoal(			new HeadToEnemyTowerGoal(this) );
			m_goalSelector.AddGoal(			new AttackEntityGoal(this, EntityType.Tower	) );

			m_goalSelector.AddGoal(			new EngageUnitGoal( this ) );
			m_goalSelector.AddGoal(			new AttackEntityGoal(this, EntityType.Unit) );

			m_goalSelector.AddGoal(			new CelebrateVictoryGoal(this) );
			m_goalSelector.AddGoal(			new HandleDefeatGoal(this) );
			m_goalSelector.AddGoal(			new SpawnGoal(this) );
		}
	}
}
