using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Renderers;

namespace RALRENOR.Units.Goals
{
	/// <summary>
	/// Similar to the regular head to enemy tower goal, except it disables and enables the navmesh around certain animations.
	/// </summary>
	public class WarBotHeadToEnemyTowerGoal : HeadToEnemyTowerGoal, IAnimEventListener {
		public WarBotHeadToEnemyTowerGoal(Entity owner, float overwriteMaxRange = -1) : base(owner, overwriteMaxRange) {
			//Looking for needed events
			m_unit.Renderer.AddAnimEventListener("PauseNavMesh", this);
			m_unit.Renderer.AddAnimEventListener("ResumeNavMesh", this);

			// Unlike the engage goal, this starts with movement blocked until a ResumeNavMesh
			// event arrives.
			m_preventMoveTo = true;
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
