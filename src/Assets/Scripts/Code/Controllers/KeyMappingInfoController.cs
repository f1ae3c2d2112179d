/*
 * Displays one row of the key-mapping list: the mapping's name, its key text, a change button and
 * a conflict marker. BeginEdit saves the current button color and key text, highlights the button
 * and shows a placeholder. CompleteEdit or CancelEdit then restore the color and set either the
 * new or the saved text. Invalidate blanks the key and shows the marker, and the marker's active
 * state is what IsInvalid reports.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class KeyMappingInfoController : Controller
    {
        public enum Event
        {
            ChangeButtonPressed = 0
        }

        public TextMeshProUGUI		MappingNameTextField;
        public Button				ChangeButton;
        public Image				ChangeButtonImage;
        public TextMeshProUGUI		KeyTextField;
        public GameObject			Exclamation;
        public Color				SelectedColor = Color.yellow;

        /// <summary>
        /// Button color saved by BeginEdit and restored when the edit ends.
        /// </summary>
        Color						m_originalColor;

        /// <summary>
        /// Key text that CancelEdit puts back.
        /// </summary>
        string						m_previousKeyString;

        public override void Awake()
        {
            m_originalColor = ChangeButtonImage.color;
            base.Awake();

            m_previousKeyString = KeyTextField.text;

            if (ChangeButton != null)
            {
                ChangeButton.onClick.AddListener(_changeButtonPressed);
            }

            _hideExclamation();
        }
            
        // Unity Methods:
        public override void Update()
        {
        }

        /// <summary>
        /// Also records the text as the one a later CancelEdit restores, and clears any conflict
        /// marker.
        /// </summary>
        public void SetKey(string key)
        {
            KeyTextField.text = key;
            m_previousKeyString = KeyTextField.text;
            _hideExclamation();
        }

        public void BeginEdit()
        {
            m_originalColor = ChangeButtonImage.color;
			ChangeButtonImage.color = SelectedColor;

            m_previousKeyString = KeyTextField.text;
            KeyTextField.text = "-";
        }

        public void CompleteEdit(string newKeyText)
        {
			ChangeButtonImage.color = m_originalColor;
            KeyTextField.text = newKeyText;
            _hideExclamation();
        }

        /// <summary>
        /// Leaves the conflict marker as it is, so a conflicted row stays invalid after a cancel
        /// until SetKey or CompleteEdit runs.
        /// </summary>
        public void CancelEdit()
        {
			ChangeButtonImage.color = m_originalColor;
            KeyTextField.text = m_previousKeyString;
        }

        public void Invalidate()
        {
            KeyTextField.text = "";
            _showExclamation();
        }

        /// <summary>
        /// The marker object's active state is the only record of a conflict; nothing else tracks
        /// it.
        /// </summary>
        public bool IsInvalid()
        {
            return Exclamation.activeSelf;
        }

        void _changeButtonPressed()
        {
            _triggerHandlerIfPresent((int)Event.ChangeButtonPressed);
        }

        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        void _hideExclamation()
        {
            Exclamation.SetActive(false);
        }

        void _showExclamation()
        {
            Exclamation.SetActive(true);
        }
    }
}
