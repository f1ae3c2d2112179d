/*
 * Runs the key-rebinding screen. Showing it disables the live key mappings, rebuilds the list from
 * the stored mappings and snapshots every key. Clicking a row starts an edit, and Update then
 * polls the accepted keys each frame. The first one held is written to the row and to the
 * settings, and if another row already used it, that row's key becomes None and the row is
 * flagged. While any row is flagged, the warning shows and Apply is disabled. Apply saves and
 * re-enables the keys, Back restores the snapshot first, and Default reverts and redraws.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class KeyMappingScreenController : Controller
    {
        public enum Event
        {
            BackButtonPressed = 0,
            ApplyButtonPressed = 1,
            DefaultButtonPressed = 2
        }

        public GameObject KeyMappingListControllerPrefab;
        public Button BackButton;
        public Button DefaultButton;
        public Button ApplyButton;
        public RectTransform KeyMappingListContainer;
        public GameObject Exclamation;

        /// <summary>
        /// -1 means no row is being edited.
        /// </summary>
        int m_idxCurrentlyEditing = -1;
        /// <summary>
        /// Only these keys can be bound. They are checked in array order, so if Space and A are
        /// both held, Space wins because it comes first. Mouse buttons, Escape and function keys
        /// above F10 are absent.
        /// </summary>
        static KeyCode[] s_acceptedKeys = new KeyCode[] { KeyCode.Delete, KeyCode.Tab, KeyCode.Clear, KeyCode.Return, KeyCode.Pause,
            KeyCode.Space, KeyCode.Keypad0, KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4, KeyCode.Keypad5,
            KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.Keypad9, KeyCode.KeypadPeriod, KeyCode.KeypadDivide,
            KeyCode.KeypadMultiply, KeyCode.KeypadMinus, KeyCode.KeypadPlus, KeyCode.KeypadEnter, KeyCode.KeypadEquals,
            KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.Insert, KeyCode.Home, KeyCode.End,
            KeyCode.PageUp, KeyCode.PageDown, KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4, KeyCode.F5, KeyCode.F6, KeyCode.F7,
            KeyCode.F8, KeyCode.F9, KeyCode.F10, KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3,
            KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Exclaim,
            KeyCode.DoubleQuote, KeyCode.Hash, KeyCode.Dollar, KeyCode.Ampersand, KeyCode.Quote, KeyCode.LeftParen,
            KeyCode.RightParen, KeyCode.Asterisk, KeyCode.Plus, KeyCode.Comma, KeyCode.Minus, KeyCode.Period, KeyCode.Slash, KeyCode.Colon,
            KeyCode.Semicolon, KeyCode.Less, KeyCode.Equals, KeyCode.Greater, KeyCode.Question, KeyCode.At, KeyCode.LeftBracket,
            KeyCode.Backslash, KeyCode.RightBracket, KeyCode.Caret, KeyCode.Underscore, KeyCode.BackQuote, KeyCode.A, KeyCode.B,
            KeyCode.C, KeyCode.D, KeyCode.E, KeyCode.F, KeyCode.G, KeyCode.H, KeyCode.I, KeyCode.J, KeyCode.K, KeyCode.L, KeyCode.M,
            KeyCode.N, KeyCode.O, KeyCode.P, KeyCode.Q, KeyCode.R, KeyCode.S, KeyCode.T, KeyCode.U, KeyCode.V, KeyCode.W, KeyCode.X,
            KeyCode.Y, KeyCode.Z, KeyCode.Numlock, KeyCode.CapsLock, KeyCode.ScrollLock, KeyCode.RightShift, KeyCode.LeftShift, KeyCode.RightControl,
            KeyCode.LeftControl, KeyCode.RightAlt, KeyCode.LeftAlt, KeyCode.LeftCommand, KeyCode.LeftApple, KeyCode.LeftWindows,
            KeyCode.RightCommand, KeyCode.RightApple, KeyCode.RightWindows, KeyCode.AltGr, KeyCode.Help, KeyCode.Break };

        KeyMappingListController	m_keymappingListController;
        /// <summary>
        /// Mapping of the row being edited; its Semantic picks which setting changes when a key is
        /// taken.
        /// </summary>
        KeyMappingsData.KeyMapping	m_currKeyMapping;
        /// <summary>
        /// Keys as they were when the screen was shown, restored by index on Back.
        /// </summary>
        List<KeyCode>				m_originalMappings;
        /// <summary>
        /// Set by Back so that Update stops taking key presses while the screen closes.
        /// </summary>
        bool						m_isClosing;

        // Unity Methods:
        public override void Awake()
        {
            base.Awake();

            // Back Button
            if( BackButton != null )
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }

            if( DefaultButton != null )
            {
                DefaultButton.onClick.AddListener(_defaultButtonPressed);
            }

            // Apply Button
            if( ApplyButton != null )
            {
                ApplyButton.onClick.AddListener(_applyButtonPressed);
            }

            m_keymappingListController = Instantiate(KeyMappingListControllerPrefab, KeyMappingListContainer.transform).GetComponent<KeyMappingListController>();
            // Subscribed before Show, so row clicks reach _onBeginMappingChange from the start.
            m_keymappingListController.OnBeginMappingChange += _onBeginMappingChange;
            m_keymappingListController.Show();

            m_isClosing = false;
        }

        public override void Update()
        {
            base.Update();

            // Input.GetKey reports keys that are held, not just pressed, so a key already down
            // when the edit begins is taken on the next frame.
            if( m_idxCurrentlyEditing != -1 && !m_isClosing )
            {
                for( int i = 0; i < s_acceptedKeys.Length; i++ )
                {
                    if( Input.GetKey(s_acceptedKeys[i]) )
                    {
                        m_keymappingListController.CompleteKeyMappingChange(m_idxCurrentlyEditing, StringUtil.StringifyKeyCode(s_acceptedKeys[i]));
                        // The setting changes at once, before Apply; Back undoes it through the
                        // snapshot.
                        LocalSettings.KeyMappingData.ChangeKeyForSemantic(m_currKeyMapping.Semantic, s_acceptedKeys[i]);
                        // Skips the row being edited and returns only the first other row with the
                        // same key.
                        int duplicateIdx = _findConflictingKey(s_acceptedKeys[i], m_idxCurrentlyEditing);
                        if( duplicateIdx != -1 )
                        {
                            // The cleared row keeps its conflict marker until it is given a new
                            // key, and Update keeps Apply disabled until then.
                            m_keymappingListController.SetKeyMapping(duplicateIdx, KeyCode.None);
                            m_keymappingListController.ShowConflict(duplicateIdx);
                        }

                        // Ends the edit; the break means only one key is taken per frame.
                        m_idxCurrentlyEditing = -1;
						break;
                    }
                }
            }

            // Rescanned every frame, whether or not an edit happened.
            bool hadConflict = false;
            for(int i = 0; i < m_keymappingListController.NumMappings; i++)
            {
                if (m_keymappingListController.IsConflicted(i))
                {
                    hadConflict = true;
                    break;
                }
            }

            Exclamation.gameObject.SetActive(hadConflict);
            ApplyButton.interactable = !hadConflict;
        }

        /// <summary>
        /// Returns the first index other than baseIdx whose key matches, or -1. For example, with
        /// rows W, A, S, key A and baseIdx 0, it returns 1.
        /// </summary>
        int _findConflictingKey(KeyCode key, int baseIdx)
        {
            for( int i = 0; i < m_keymappingListController.NumMappings; i++ )
            {
                if( i != baseIdx && m_keymappingListController.GetKeyMapping(i) == key )
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Starting a new edit while another is open first cancels the old row, restoring its text
        /// and button color.
        /// </summary>
        void _onBeginMappingChange(int idx, KeyMappingsData.KeyMapping mapping)
        {
            if( m_idxCurrentlyEditing != -1 )
            {
                m_keymappingListController.CancelKeyMappingChange(m_idxCurrentlyEditing);
            }

            m_keymappingListController.BeginKeyMappingChange(idx);
            m_currKeyMapping = mapping;
            m_idxCurrentlyEditing = idx;
        }

        void _addKeyMapping(KeyMappingsData.KeyMapping mapping)
        {
            m_keymappingListController.AddKeyMapping(mapping);
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        protected override void _onShown()
        {
            // Live mappings stay disabled while the screen is shown; _close and Apply enable them
            // again.
            LocalSettings.KeyMappingData.DisableKeys();

            base._onShown();

            m_isClosing = false;

            // Cleared first so that showing the screen again does not duplicate rows.
            m_keymappingListController.Clear();

            m_originalMappings = new List<KeyCode>();

            // The list receives these very objects, so SetKeyMapping on the list writes into this
            // array's entries.
            var mappings = LocalSettings.KeyMappingData.KeyMappings;
            m_keymappingListController.SetKeyCount(mappings.Length);

            for (int i = 0; i < mappings.Length; i++)
            {
                _addKeyMapping(mappings[i]);
                m_originalMappings.Add(mappings[i].Key);
            }
        }

        /// <summary>
        /// Redraws every row from its stored key and ends any edit in progress.
        /// </summary>
        void _refresh()
        {
            m_keymappingListController.Refresh();

            m_currKeyMapping = null;
            m_idxCurrentlyEditing = -1;
        }

        // Controller Methods:
        public override bool IsModal() { return true; }

        // Event Handlers:
        public override void OnBackPressed()
        {
            m_isClosing = true;

            // Restores by position, so the array must keep the order and length it had when the
            // screen was shown.
            for (int i = 0; i < m_originalMappings.Count; i++)
            {
                LocalSettings.KeyMappingData.KeyMappings[i].Key = m_originalMappings[i];
            }

            _close();
        }

        void _defaultButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.DefaultButtonPressed);
            // The DefaultButtonPressed handlers run before the revert and redraw.
            LocalSettings.RevertKeysToDefault();
            _refresh();
        }

        void _applyButtonPressed()
        {
            // Apply saves and re-enables the keys but does not close the screen or set
            // m_isClosing.
            LocalSettings.KeyMappingData.EnableKeys();
            LocalSettings.SaveSettings();
            _triggerHandlerIfPresent((int)Event.ApplyButtonPressed);
        }

        void _close()
        {
            LocalSettings.KeyMappingData.EnableKeys();
            _triggerHandlerIfPresent((int)Event.BackButtonPressed);
        }

        /// <summary>
        /// This path calls _close directly, so unlike Back it does not restore the snapshot or set
        /// m_isClosing.
        /// </summary>
        public override void OnScrollClosed()
        {
            _close();
        }
    }
}
