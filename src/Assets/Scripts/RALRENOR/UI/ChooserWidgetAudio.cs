using UnityEngine;

namespace RALRENOR
{
	/// <summary>
	/// The Wwise events a card (ChooserWidgetElement.AudioClips) plays through the Narrator: when it is
	/// selected, and when it cannot be played because of the population cap, the spell limit or its recharge.
	/// </summary>
	[CreateAssetMenu(menuName = "RALRENOR/UI/ChooserWidgetAudio")]
	public class ChooserWidgetAudio : ScriptableObject
	{
		public AK.Wwise.Event SelectedAudio;
		public AK.Wwise.Event PopCapReachedAudio;
		public AK.Wwise.Event PopulationAvailableAudio;
		public AK.Wwise.Event SpellLimitReachedAudio;
		public AK.Wwise.Event SpellRechargnigAudio;
	}
}
