using System;

namespace RALRENOR
{
	/// <summary>The toggles of the VR controls page, kept in the profile (PlayerProfile.ControlsSettings).</summary>
	[Serializable]
	public class ControlsSettingsData
	{
		// Show the controller tooltips.
		public bool m_stt = true;
		// Let the controllers cycle through the cards (quick select) in VR.
		public bool m_qs = true;
	}
}
