using UnityEngine;

namespace RALRENOR
{
	/// <summary>
	/// Per-platform feature switches. The defaults are those of the desktop (flat screen) build:
	/// 2D card hand and mana cursor, no VR controllers, the HUD instead of the 3D match info text,
	/// and a pause scroll placed once in front of the camera.
	/// </summary>
	public class PlatformSettings : ScriptableObject
	{
		// Controls
		public bool UseVRControllers = false;
		public bool ChooserWidget3D = false;
		public bool ManaCursor3D = false;

		// Match
		public bool UseMatchInfoText = false;
		public bool TowerSkull = true;
		public bool TowerAttackedExclamation = true;
		public bool AlarmInPauseScroll = false;

		// Pause scroll
		public bool PauseScrollBillboard = true;
		public bool PauseScrollOnLayer = false;
		public float PauseScrollDistance = 2.0f;
		public float PauseScrollScale = 1.0f;
		public bool PauseScrollHeadHeight = false;
		public bool PauseScrollFollowMode = false;
		public bool PauseScrollAvoidObstacles = false;
		public LayerMask PauseScrollCollisionLayers;
		public float PauseScrollMinDistance = 0.5f;
	}
}
