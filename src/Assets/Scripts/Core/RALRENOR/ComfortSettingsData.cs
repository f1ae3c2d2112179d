using System;

namespace RALRENOR
{
	/// <summary>
	/// The player's VR comfort preferences, kept in the profile (PlayerProfile.ComfortSettings): the saved camera
	/// height and personal-space radius, the tunnelling vignette, the control method, the table-orbit speed preset,
	/// the forward-movement direction and the wrist-attached card widget.
	/// </summary>
	[Serializable]
	public class ComfortSettingsData
	{
		/// <summary>
		/// Which way "forward" moves the spectator camera; the values are those of
		/// SpectatorControllerLogic.ForwardDirControl (Gaze: where the head faces).
		/// </summary>
		public enum eForwardMovementControl
		{
			GroundArrow,
			Gaze,
			LeftHand,
			RightHand
		}

		// ControllerSetup.PointerMode.RightHand, the pointer mode ControllerSetup starts with.
		public const int POINTER_MODE_RIGHT_HAND = 2;

		// The table-orbit speeds in degrees per step, by TableOrbitIndex; 0 turns smoothly instead of in steps.
		public static readonly float[] TABLE_ORBIT_PRESETS = { 0f, 15f, 30f, 40f };

		// The saved camera position over the table (VRRig.CameraHeight, VRRig.CameraRadius).
		public float m_cameraHeight = 10f;
		public float m_cameraRadius = 15f;
		public bool m_vignetteOn = true;
		// A ControllerSetup.PointerMode (LeftHand, Gaze, RightHand, …).
		public int ControlMethodIndex = POINTER_MODE_RIGHT_HAND;
		public int TableOrbitIndex = 0;
		// Seconds between two table-orbit steps.
		public float TableOrbitCooldown = 0.25f;
		// An eForwardMovementControl (the same values as SpectatorControllerLogic.ForwardDirControl).
		public int ForwardMovementControl = (int)eForwardMovementControl.Gaze;
		public bool AttachWristWidget = true;

		/// <summary>The table-orbit step in degrees of the chosen preset; 0 when orbiting is smooth.</summary>
		public float TableOrbit
		{
			get
			{
				int index = Math.Max(0, Math.Min(TableOrbitIndex, TABLE_ORBIT_PRESETS.Length - 1));
				return TABLE_ORBIT_PRESETS[index];
			}
		}
	}
}
