/*
 * Plays a list of tutorial video clips into a RawImage and shows timed, localised subtitles for
 * the current clip. The clip list, VR or non-VR, is picked by Awake or by SetClipIndex, whichever
 * runs first. Start routes the VideoPlayer into a render texture, and _setClip swaps clips
 * whenever the next, previous or index calls change m_tutorialIndex. Each frame, Update finds the
 * subtitle entry due at the player's current time. Back stops playback and raises
 * BackButtonPressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using RALRENOR;
using RALRENOR.GameModes;
using RALRENOR.Net;
using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class TutorialController : Controller
    {
        public enum Event
        {
            NextVideoPressed,
            BackButtonPressed,
            PreviousVideoPressed,
        }

		public TextMeshProUGUI HeaderText;
		public TextMeshProUGUI TitleText;
		public Button BackButton;

		public RawImage VideoImage;
		public UnityEngine.Video.VideoPlayer TutorialVideoPlayer;
		public TutorialVideoSet VideoSet;
		public TextMeshProUGUI Subtitles;

		public Button NextVideoButton;
		public Button PreviousVideoButton;


		/// <summary>
		/// Index into m_clipsToUse of the clip that is playing. Update reads it every frame, so it
		/// must stay inside the list.
		/// </summary>
		private int m_tutorialIndex = 0;

		/// <summary>
		/// The last subtitle sent to the text, kept so that an unchanged entry is not localised
		/// again every frame.
		/// </summary>
		private TutorialTimeEntry m_currentSubtitleEntry;
		private List<TutorialClip> m_clipsToUse = null;
		private RenderTexture m_renderTexture;
		private const int X_RESOLUTION = 1024;
		private const int Y_RESOLUTION = 576;

        override public void Awake()
        {
            base.Awake();

			if (BackButton != null)
			{
				BackButton.onClick.AddListener( OnBackPressed );
			}

			if (NextVideoButton)
			{
				NextVideoButton.onClick.AddListener(OnNextClicked);
			}

			if (PreviousVideoButton)
			{
				PreviousVideoButton.onClick.AddListener(OnPreviousClicked);
			}

			if (m_clipsToUse == null)
			{
				m_clipsToUse = BootstrapMainUI.Instance.PlatformSettings.UseVRControllers ? VideoSet.VRTutorialClips : VideoSet.TutorialClips;
			}
		}

		public void Start()
		{
			// A 1024x576 colour target with a 16-bit depth buffer; VideoImage displays whatever
			// the player renders into it.
			m_renderTexture = new RenderTexture(X_RESOLUTION, Y_RESOLUTION, 16);
			if (TutorialVideoPlayer)
			{
				TutorialVideoPlayer.renderMode = UnityEngine.Video.VideoRenderMode.RenderTexture;
				TutorialVideoPlayer.targetTexture = m_renderTexture;
				VideoImage.texture = m_renderTexture;
  			}
		}

		public override void Update()
		{
			TutorialClip tutorialClip = m_clipsToUse[m_tutorialIndex];
			TutorialTimeEntry currentBestEntry = null;
			double currentTime = TutorialVideoPlayer.time;

			// Picks the entry with the latest Time strictly before the player time. With entries
			// at 1.0, 3.5 and 6.0 and a time of 4.2, the 3.5 entry wins; before 1.0, no entry is
			// picked.
			for (int i = 0 ; i < tutorialClip.SubtitleTimes.Count; ++i)
			{
				TutorialTimeEntry entry = tutorialClip.SubtitleTimes[i];

				if (entry != currentBestEntry && entry.Time < currentTime)
				{
					if (currentBestEntry == null || currentBestEntry.Time < entry.Time)
					{
						currentBestEntry = entry;
					}
				}
			}

			// When no entry is due yet, or the due subtitle reads "clear" in any letter case, the
			// text is blanked.
			if (currentBestEntry == null || currentBestEntry.Subtitle.ToLower().Equals("clear"))
			{
				Subtitles.SetText("");
			}
			else if (currentBestEntry != m_currentSubtitleEntry)
			{
				m_currentSubtitleEntry = currentBestEntry;
				Subtitles.SetLocTerm(currentBestEntry.Subtitle);
			}
		}

		public override void OnBackPressed()
		{
			TutorialVideoPlayer.Stop();
			_close();
		}

		public void OnNextClicked()
		{
			m_tutorialIndex++;
			_setClip(m_tutorialIndex);
		}

		public void OnPreviousClicked()
		{
			m_tutorialIndex--;
			_setClip(m_tutorialIndex);
		}

		/// <summary>
		/// This can run before Awake, so it picks the clip list itself if the list is still unset.
		/// </summary>
		public void SetClipIndex(int index)
		{
			if (m_clipsToUse == null)
			{
				m_clipsToUse = BootstrapMainUI.Instance.PlatformSettings.UseVRControllers ? VideoSet.VRTutorialClips : VideoSet.TutorialClips;
			}
			m_tutorialIndex = index;
			_setClip(index);
		}

		private void _setClip(int index)
		{
			// A disabled Button component does not fire its clicks, so at the ends of the list
			// OnNextClicked and OnPreviousClicked cannot be reached from these buttons.
			NextVideoButton.enabled = m_tutorialIndex < (m_clipsToUse.Count -1);
			PreviousVideoButton.enabled = m_tutorialIndex > 0;

			TutorialVideoPlayer.Stop();
			TutorialClip clip = m_clipsToUse[index];
			TutorialVideoPlayer.clip = clip.Clip;
			TutorialVideoPlayer.Play();
			// Cleared so that the next Update sends the new clip's first subtitle afresh.
			m_currentSubtitleEntry = null;
			HeaderText.SetLocTerm(clip.TitleLocTerm);
		}

        private void _close()
        {
            _triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }

        public override bool IsModal()
        {
            return true;
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

    }
}
