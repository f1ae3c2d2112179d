/*
 * Adds the witch's periodic cackle to HeadToFriendlyTowerGoal. Each Update adds elapsed seconds
 * and, past a random interval, plays the idle animation and draws a new interval. The "cackle" and
 * "cackleEnd" animation events play flavour speech and restore walking. Begin adds the listeners
 * and End removes them. Pause disables pathing and ends the goal, while Resume re-enables pathing
 * and begins again only if the goal is still usable.
 */
using System;
using UnityEngine;

using RALRENOR.Entities.AI;
using RALRENOR.AI;
using RALRENOR.Entities;
using RALRENOR.Pathfinding;
using RALRENOR.Audio;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
	public class WitchHeadToFriendlyTowerGoal : HeadToFriendlyTowerGoal, IAnimEventListener
	{
		private float m_minCackleTime;
		private float m_maxCackleTime;
		private float m_currCackleTime;
		private float m_cackleCount;

		private static int s_idleHash = 2081823275;
		private static int s_walkHash = 765711723;

		/// <summary>
		/// The arguments come in the order maximum time, then minimum time.
		/// </summary>
		public WitchHeadToFriendlyTowerGoal( Entity owner, EntityType type, float cackleMaxTime, float cackleMinTime )
			: base( owner, type )
		{
			m_minCackleTime = cackleMinTime;
			m_maxCackleTime = cackleMaxTime;
			m_currCackleTime = UnityEngine.Random.Range( m_minCackleTime, m_maxCackleTime );
			m_cackleCount = 0;
		}

		public override void Begin( ref GoalContext context )
		{
			base.Begin( ref context );
			m_unit.Renderer.AddAnimEventListener( "cackle", this );
			m_unit.Renderer.AddAnimEventListener( "cackleEnd", this );
		}

		public override void Update( float delta )
		{
			base.Update( delta );

			m_cackleCount += delta;
			// Example: with a 2.5 s interval, the cackle fires on the first frame where the total
			// exceeds 2.5.
			if( m_cackleCount > m_currCackleTime )
				_cackle();
		}

		public override void End()
		{
			base.End();

			m_unit.Renderer.RemoveAnimEventListener( "cackle", this );
			m_unit.Renderer.RemoveAnimEventListener( "cackleEnd", this );
		}

		public override void Pause()
		{
			base.Pause();

			m_unit.PathDisable();
			End();
		}

		public override void Resume()
		{
			base.Resume();

			m_unit.PathEnable();
			if( !CanStillBeUsed() )
				return;
			Begin( ref m_context );
		}

		private void _cackle()
		{
			m_currCackleTime = UnityEngine.Random.Range( m_minCackleTime, m_maxCackleTime );
			m_unit.Renderer.SetAnim( s_idleHash );
			m_cackleCount = 0;
		}

		public void EventTriggered( string eventName )
		{
			if( eventName == "cackle" )
				m_unit.PlayAudioHook( UnitAudioPlayer.Hook.FlavorSpeech );
			else if( eventName == "cackleEnd" )
				m_unit.Renderer.SetAnim( s_walkHash );
		}
	}
}
