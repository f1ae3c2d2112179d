/*
 * Designer-created asset describing one game mode: its icons, the condition and counts used for
 * star ratings, whether sudden death and 3D scores apply, and the message and narration played
 * when a war starts.
 */
using UnityEngine;
using RALRENOR.Audio;
using RALRENOR.UI;

namespace RALRENOR.GameModes
{
	[CreateAssetMenu(menuName = "RALRENOR/GameModes/GameModeData")]
	public class GameModeData : ScriptableObject
	{
		public enum StarConditionE
		{
			StrongholdsDiff,
			StrongholdsLost,
			Round
		}

		public GameMode GameMode;
		public Sprite WarIcon;
		public Sprite ScrollIcon;
		public StarConditionE StarCondition;
		public int[] StarConditionCount;

		public bool SuddenDeath = true;
		public bool Show3DScore = true;
		public MatchInfoText.Message WarMatchInfoText = MatchInfoText.Message.War;
		public NarratorAudioPlayer.Hook WarStartVO = NarratorAudioPlayer.Hook.War;
	}
}
