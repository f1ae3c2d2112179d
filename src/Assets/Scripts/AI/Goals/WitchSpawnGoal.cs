/*
 * Raises the witch out of its spawn point. Begin disables pathing, registers the "bobStarted" and
 * "cackle" animation events and triggers the spawn effect at the unit. Each Update moves the unit
 * up by speed × delta, then lowers the speed by deceleration × delta, until bobStarted stops the
 * rise. End re-enables pathing and removes the listeners.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using UnityEngine;
using RALRENOR.Audio;

namespace RALRENOR.Units.Goals
{
	public class WitchSpawnGoal : SpawnGoal
	{
		private GameObject m_spawnEffect;

		private float m_riseSpeed;
		private float m_risingDeceleration;
		private bool m_stopped;

		public WitchSpawnGoal( Entity owner, float riseSpeed, float risingDeceleration, GameObject spawnEffect )
			: base( owner )
		{
			m_riseSpeed = riseSpeed;
			m_risingDeceleration = risingDeceleration;
			m_stopped = false;
			m_spawnEffect = spawnEffect;
		}

		public override void Update( float delta )
		{
			base.Update( delta );

			if ( !m_stopped )
			{
				var pos = m_unit.transform.position;
				pos.y += delta * m_riseSpeed;
				m_unit.transform.position = pos;

				// Example: speed 2, deceleration 4 and delta 0.1 lift the unit 0.2 and drop the
				// speed to 1.6. Without bobStarted the speed keeps falling below zero.
				m_riseSpeed += delta * -m_risingDeceleration;
			}
		}

		public override void EventTriggered( string eventName )
		{
			base.EventTriggered( eventName );

			// Base handling runs first. bobStarted freezes the height where it is.
			if ( eventName == "bobStarted" )
				m_stopped = true;
			else if ( eventName == "cackle" )
				m_unit.PlayAudioHook( UnitAudioPlayer.Hook.FlavorSpeech );
		}

		public override void Begin( ref GoalContext context )
		{
			base.Begin( ref context );

			m_unit.PathDisable();
			m_unit.Renderer.AddAnimEventListener( "bobStarted", this );
			m_unit.Renderer.AddAnimEventListener( "cackle", this );

			ExplosionManager.Instance.TriggerExplosion( m_spawnEffect.name, m_unit.GetPos(), Quaternion.identity );
		}

		public override void End()
		{
			base.End();

			m_unit.PathEnable();
			m_unit.Renderer.RemoveAnimEventListener( "bobStarted", this );
			m_unit.Renderer.RemoveAnimEventListener( "cackle", this );
		}
	}
}
