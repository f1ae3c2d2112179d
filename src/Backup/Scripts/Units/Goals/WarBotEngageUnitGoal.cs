using System;
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
	/// <summary>
	/// Similar to the rotation engage, except it disables and enables the navmesh around certain animations.
	/// </summary>
	public class WarBotEngageUnitGoal : EngageUnitGoal, IAnimEventListener {
		/// <summary>
		/// The listeners are registered once per goal instance here, not in Begin.
		/// </summary>
		public WarBotEngageUnitGoal(Entity owner, Func<Entity, bool> filter = null, float engageRangeMaxOverwrite = -1, 
			float engageRangeMinOverwrite = -1)
			: base(owner, filter, engageRangeMaxOverwrite, engageRangeMinOverwrite) {
			//Looking for needed events
			m_unit.Renderer.AddAnimEventListener("PauseNavMesh", this);
			m_unit.Renderer.AddAnimEventListener("ResumeNavMesh", this);

			// Movement is allowed until an animation sends PauseNavMesh.
			m_preventMoveTo = false;
		}

		/// <summary>
		/// The path state and m_preventMoveTo change together. Any other event name is ignored.
		/// </summary>
		public void EventTriggered(string eventName) {
			switch (eventName) {
				//Signaling to start the pause sequence in the animation
				case ("PauseNavMesh"):
					m_unit.PathStop();
					m_preventMoveTo = true;
					break;
				case ("ResumeNavMesh"):
					m_unit.PathResume();
					m_preventMoveTo = false;
					break;
			}
		}
	}
}
