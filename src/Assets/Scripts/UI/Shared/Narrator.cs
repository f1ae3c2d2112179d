/*
 * Plays narrator lines on its own GameObject, using a NarratorAudioPlayer hook, a Wwise event or
 * the mana-cost event; Awake stores the latest instance in Instance.
 */
using RALRENOR.Audio;
using UnityEngine;

namespace RALRENOR.UI
{
	public class Narrator : MonoBehaviour
	{
		public static Narrator Instance { get; private set; }

		public NarratorAudioPlayer AudioPlayer;
		public UnityEngine.AudioSource AudioSource;

		public void Awake()
		{
			Instance = this;
		}

		public void Play(NarratorAudioPlayer.Hook hook)
		{
			AudioPlayer.Play(hook, AudioSource, gameObject);
		}
		public void Play(AK.Wwise.Event narratorEvent)
		{
			narratorEvent.Post(gameObject);
		}

		public void PlayManaCost(string card, string cost)
		{
			// Both switches are set before the event is posted, and the cost gets an underscore
			// prefix.
			AkSoundEngine.SetSwitch("Mana_Item", card, gameObject);
			AkSoundEngine.SetSwitch("Mana_Number", "_" + cost, gameObject);
			AkSoundEngine.PostEvent("Play_VO_Mana_Cost", gameObject);
		}
	}
}
