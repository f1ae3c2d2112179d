/*
 * Lets the player pick a map, an AI opponent faction and a difficulty for a practice match, then
 * reports Play or Back through the base Controller's integer-keyed event handlers. Awake wires
 * each assigned button and every toggle, then applies Defaults by switching on the default toggles
 * and pressing the matching difficulty button, so the defaults go through the same handlers a user
 * click would use. Callers subscribe with AddEventHandler and read SelectedMapFaction,
 * OpponentFaction and Difficulty when CreateRoomPressed fires.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RALRENOR.UI.Controllers
{
    public class SetupPracticeModeController : Controller
    {
        public PracticeDefaults Defaults;

        public Button PlayButton;
        public Button BackButton;
        public TextMeshProUGUI Header;

        public Faction[] MapFactions;
        public ToggleGroup MapToggle;
        
        public ToggleGroup OpponentToggle;
        public Faction OpponentFaction;

        /// <summary>
        /// Values are cast to int and used as keys for the base Controller's handlers.
        /// </summary>
        public enum Event
        {
            BackButtonPressed,
            CreateRoomPressed
        }

        public Faction SelectedMapFaction;
        public float Difficulty;

        public Button EasyButton;
        public Button MediumButton;
        public Button HardButton;
        /// <summary>
        /// Highlight images for the easy, medium and hard buttons, in that order; the difficulty
        /// handlers index it 0, 1 and 2, so it needs at least three entries.
        /// </summary>
        public List<Image> DifficultyButtonImages;

        private Toggle[] m_mapToggles;
        private Toggle[] m_opponentToggles;
        private const int HUMAN_MAP_INDEX = 0;
        private const int HUMAN_OPPONENT_INDEX = 0;

        public override void Awake()
        {
            base.Awake();
            if (PlayButton != null)
            {
                PlayButton.onClick.AddListener(_playButtonPressed);
            }
            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }

            if (EasyButton != null)
            {
                EasyButton.onClick.AddListener(_easyButtonPressed);
            }

            if (MediumButton != null)
            {
                MediumButton.onClick.AddListener(_mediumButtonPressed);
            }

            if (HardButton != null)
            {
                HardButton.onClick.AddListener(_hardButtonPressed);
            }

            // Toggle index is child order under each group, which must match MapFactions for the
            // map group; each lambda captures its own copy i1 so it reports its own index rather
            // than the loop variable's final value.
            m_mapToggles = MapToggle.GetComponentsInChildren<Toggle>();
            for (int i = 0; i < m_mapToggles.Length; ++i)
            {
                int i1 = i;
                m_mapToggles[i].onValueChanged.AddListener(b => _onMapToggle(i1, b));
            }
            // Defaults.Map is used directly as a child index, so the toggle order must follow that
            // enum; setting isOn after the listeners exist lets _onMapToggle record the change.
            m_mapToggles[(int)Defaults.Map].isOn = true;

            m_opponentToggles = OpponentToggle.GetComponentsInChildren<Toggle>();

            for (int i = 0; i < m_opponentToggles.Length; ++i)
            {
                int i1 = i;
                m_opponentToggles[i].onValueChanged.AddListener(b => _onOpponentToggle(i1, b));
            }
            // Defaults.AIFaction picks the opponent toggle the same way, and _onOpponentToggle
            // casts the index back to Faction.
            m_opponentToggles[(int)Defaults.AIFaction].isOn = true;

            // Buckets the default into three fixed levels: below 0.2 is easy (0), below 0.7 is
            // medium (0.5), otherwise hard (1). A default of 0.6 selects medium and stores 0.5.
            if (Defaults.Difficulty < 0.2f)
            {
                _easyButtonPressed();
            }
            else if (Defaults.Difficulty < 0.7f)
            {
                _mediumButtonPressed();
            }
            else
            {
                _hardButtonPressed();
            }
        }

        public void SetHeader(string name)
        {
            Header.text = name;
        }

        /// <summary>
        /// Only a toggle switching on writes the selection; the off event from the previously
        /// selected toggle is ignored.
        /// </summary>
        private void _onMapToggle(int index, bool value)
        {
            if (value)
            {
                SelectedMapFaction = MapFactions[index];
            }
        }

        private void _onOpponentToggle(int index, bool value)
        {
            if (value)
            {
                // Relies on the opponent toggles being ordered like the Faction enum values.
                OpponentFaction = (Faction) index;
            }
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        public override bool IsModal()
        {
            return true;
        }

        public override void OnBackPressed()
        {
            _close();
        }

        public void TriggerHandler(Event evnt)
        {
            _triggerHandlerIfPresent((int)evnt);
        }

        private void _playButtonPressed()
        {
            TriggerHandler(Event.CreateRoomPressed);
        }

        private void _close()
        {
            TriggerHandler(Event.BackButtonPressed);
        }

        private void _easyButtonPressed()
        {
            _disableDifficultyHighlights();
            DifficultyButtonImages[0].enabled = true;
            Difficulty = 0f;
        }
        
        private void _mediumButtonPressed()
        {
            _disableDifficultyHighlights();
            DifficultyButtonImages[1].enabled = true;
            Difficulty = 0.5f;
        }
        
        private void _hardButtonPressed()
        {
            _disableDifficultyHighlights();
            DifficultyButtonImages[2].enabled = true;
            Difficulty = 1f;
        }

        /// <summary>
        /// Clears every highlight so that only the one the caller enables next stays lit.
        /// </summary>
        private void _disableDifficultyHighlights()
        {
            for (int i = 0; i < DifficultyButtonImages.Count; ++i)
            {
                DifficultyButtonImages[i].enabled = false;
            }
        }
    }
}
