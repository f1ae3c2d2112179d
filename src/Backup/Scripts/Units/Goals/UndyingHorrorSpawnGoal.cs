using UnityEngine;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
namespace RALRENOR.Units.Goals {
	/// <summary>
	/// This goal governs the undying horror's spawing behavior, which instead moves up at a changing
	/// speed.
	/// </summary>
	public class UndyingHorrorSpawnGoal : SpawnGoal {
		/// <summary>
		/// These are all the possible states the goal could be in while processing the spawn events.
		/// First, the undying horror stays hidden in the cocoon until it hatches, then rises upwards
		/// while slowing down until it stops.
		/// </summary>
		private enum SpawnStates {
			Rising, // Rising up after the cocoon has hatched
			Hatching, // Hidden while the cocoon is hatching
			Complete // The rise has finished
		}

		//----CACHED REFERENCES
		/// <summary>
		/// Cached reference for the unit which this goal controls
		/// </summary>
		private UndyingHorror m_horror;
		/// <summary>
		/// Cached reference to this unit's controlled cocoon.
		/// </summary>		
		private UndyingHorrorCocoon m_horrorCocoon;
		/// <summary>
		/// Particle system for the trail below the cocoon, played once the horror starts rising.
		/// </summary>
		private ParticleSystem m_risingParticleSystem;

		//----MODIFIABLE VARIABLES
		/// <summary>
		/// The speed at which the unit rises towards the sky
		/// </summary>
		private float m_risingSpeed;

		/// <summary>
		/// Seconds since the cocoon hatched. It is reset to zero in the Hatched callback and grows
		/// every Update.
		/// </summary>
		private float m_currentTime;

		/// <summary>
		/// Units per second squared, subtracted from the rising speed in FixedUpate.
		/// </summary>
		private float m_riseDeceleration;
		/// <summary>
		/// Stays false until the rise completes, which keeps CanInterrupt false for the whole
		/// spawn.
		/// </summary>
		private bool m_hasFinishedRising;
		private SpawnStates m_currentState;

		public UndyingHorrorSpawnGoal(UndyingHorror owner, UndyingHorrorCocoon cocoonInstance,
			float spawnSpeed, float riseDeceleration, ParticleSystem particleSystem) : base(owner) {
			m_horror = owner;
			m_horrorCocoon = cocoonInstance;
			m_hasFinishedRising = false;
			m_risingSpeed = spawnSpeed;
			m_riseDeceleration = riseDeceleration;
			m_risingParticleSystem = particleSystem;
		}

		/// <summary>
		/// Subscribes to the cocoon before spawning it, then hides the horror and sets Hatching.
		/// The horror stays hidden and unpathed until the Hatched callback arrives.
		/// </summary>
		public override void Begin(ref GoalContext context)
		{
			//Setting the context for this goal
			base.Begin(ref context);

			//Subscribing to the lifetime update
			m_horrorCocoon.AddLifecycleDelegate(_cocoonLifecycleUpdate);

			//Setting positions to match on spawn
			m_horrorCocoon.SetPos(m_horror.GetPos());
			m_horrorCocoon.Spawn();

			//Disabling the undying horror to stop them from moving and showing.
			m_horror.PathDisable();
			m_horror.Renderer.HideUnit();

			//Setting the initial state of the goal
			m_currentState = SpawnStates.Hatching;
		}

		public override void Update(float delta)
		{
			//Updating the unit's position based on the current state.
			base.Update(delta);

			m_currentTime += delta;
			Vector3 datPos = m_horror.GetPos();

			//Moving the unit based on the state we're in
			switch (m_currentState) {
				case SpawnStates.Rising:
					datPos.y += m_risingSpeed * delta;

					// The move above runs before this check, so the last step may use a speed at
					// or below zero.
					if (m_risingSpeed <= 0) {
						m_currentState = SpawnStates.Complete;
						m_hasFinishedRising = true;
					}
					break;
			}
			// Written in every state. Outside Rising it reassigns the unchanged position.
			m_horror.transform.position = datPos;
		}

		public override void FixedUpate(float fixedDelta)
		{
			base.FixedUpate(fixedDelta);

			/*
			 * While this unit rises, it decelerates until the point where it finishes
			 * the spawn goal.
			 */
			if (m_currentState == SpawnStates.Rising) {
				// For example, a speed of 4 with deceleration 2 reaches zero after 2 seconds,
				// about 4 units up. A deceleration of zero or less never completes the rise.
				m_risingSpeed += (fixedDelta * -m_riseDeceleration);
			}
		}
		public override bool CanInterrupt()
		{
			return base.CanInterrupt() && m_hasFinishedRising;
		}
		public override void End()
		{
			base.End();
			//Removing the delegate for the cocoonLifetime update
			m_horrorCocoon.RemoveLifecycleDelegate(_cocoonLifecycleUpdate);

			//Re-enabling the undying horror for movement controls
			m_horror.PathEnable();
		}
		/// <summary>
		/// A private method which gets called back whenever the cocoon hatches, so the Undying Horror knows to start its upwards spawning
		/// movement.
		/// </summary>
		/// <param name="state">Current state of the cocoon, multiple states output in the callback.</param>
		private void _cocoonLifecycleUpdate(UndyingHorrorCocoon.CocoonStates state) {
			// Hatching only forwards the RPC. Hatched starts the rise, and any other state is
			// ignored.
			switch (state) {
				case UndyingHorrorCocoon.CocoonStates.Hatching:
					m_horror.RPCHatchCocoon();
					break;
				case UndyingHorrorCocoon.CocoonStates.Hatched:
					//Moving up passed the hatched cocoon
					m_currentState = SpawnStates.Rising;
					m_horror.Renderer.ShowUnit();
					AkSoundEngine.PostEvent("Play_Undying_Horror_Wings_Flap_Loop", m_horror.gameObject);

					//Updating the time for this state
					m_currentTime = 0;

					//Playing the particle system below the cocoon
					m_risingParticleSystem.Play();
					break;
			}
		}
	}
}
