/*
 * Drives the comfort settings menu: Awake wires each assigned button to a private method that
 * raises a matching Event through the base Controller's handler table. The screen stores no
 * settings itself and leaves every response to whoever registered with AddEventHandler. The owner
 * pushes current values back through the Set and Validate methods, which mark one selection image
 * per group and toggle button interactivity. Changing the control method rechecks
 * ControllerSetup's pointer mode; in gaze mode it disables the wrist widget and hand-based forward
 * direction buttons and raises events so the handlers can move those settings off the disabled
 * choices. A saved label fades out after TriggerSavedText.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace RALRENOR.UI.Controllers
{
    public class ComfortSettingsController : Controller
    {
        /// <summary>
        /// World units per metre, used by SetMetresText; 7 world units display as 1.4.
        /// </summary>
        private const float UNITS_PER_METRE = 5;

        /// <summary>
        /// Event values are cast to int and used as keys in the base class handler dictionary, and
        /// each press method below raises one of them.
        /// </summary>
        public enum Event
        {
            IncreasePersonalSpacePressed,
            DecreasePersonalSpacePressed,
            IncreaseTableOrbitPressed_UNUSED,
            DecreaseTableOrbitPressed_UNUSED,
            ZeroOrbitPressed,
            FifteenOrbitPressed,
            ThirtyOrbitPressed,
            FortyOrbitPressed,
            SaveOrbitPressed,
            GazePressed,
            LeftHandPressed,
            RightHandPressed,
            VignetteOffPressed,
            BackPressed,
            VignetteOnPressed,
            TutorialVideoPressed,
            GraphicsButtonPressed,
            AudioButtonPressed,
            LanguagesButtonPressed,
            WristWidgetOnPressed,
            WristWidgetOffPressed,
            ForwardDirGroundPressed,
            ForwardDirFacingPressed,
            ForwardDirLeftPressed,
            ForwardDirRightPressed
        }

        public Button BackButton;
        
        [Header("Personal Space")]
        public Button IncreasePersonalSpaceButton;
        public Button DecreasePersonalSpaceButton;
        [Header("Orbit Settings")]
        public Button ZeroOrbitButton;
        public Button FifteenOrbitButton;
        public Button ThirtyOrbitButton;
        public Button FortyOrbitButton;
        /// <summary>
        /// Selection markers indexed by the value passed to SetTableOrbitIndex; exactly one is
        /// enabled after each call.
        /// </summary>
        public List<Image> OrbitImages;
        public Button SaveOrbitPositionButton;
        [Header("Control Method")]
        public Button GazeButton;
        public Button LeftHandButton;
        public Button RightHandButton;
        /// <summary>
        /// Selection markers indexed by the value passed to SetControlMethodIndex; exactly one is
        /// enabled after each call.
        /// </summary>
        public List<Image> ControlMethodImages;
        [Header("Visuals")]
        public Button VignetteOffButton;
        public Button VignetteOnButton;
        /// <summary>
        /// Index 0 marks off and index 1 marks on, as chosen in SetVignette, so the list needs at
        /// least two entries.
        /// </summary>
        public List<Image> VignetteImages;
        public Button WristWidgetOnButton;
        public Button WristWidgetOffButton;
        /// <summary>
        /// Same layout as VignetteImages: index 0 for off and index 1 for on, as chosen in
        /// SetWristWidget.
        /// </summary>
        public List<Image> WristWidgetImages;
        public Button ForwardDirGroundButton;
        public Button ForwardDirFacingButton;
        public Button ForwardDirLeftButton;
        public Button ForwardDirRightButton;

        public List<Image> ForwardDirImages;
        
        public TextMeshProUGUI SavedText;
        public float SavedTextFadeTime;
        public TextMeshProUGUI MetresText;
        public I2.Loc.LocalizationParamsManager ParamManager;

        /// <summary>
        /// Seconds left in the saved-text fade; it is positive only after TriggerSavedText and is
        /// counted down in Update.
        /// </summary>
        private float m_saveFadeTimer;

        public override void Awake()
        {
            // Base setup builds the transition table from Transitions before any buttons are wired
            // here.
            base.Awake();

            // Each wiring step is skipped when its button is not assigned, so a layout may leave
            // any of these buttons out.
            if (IncreasePersonalSpaceButton != null)
            {
                IncreasePersonalSpaceButton.onClick.AddListener(_increasePSPressed);
            }
            if (DecreasePersonalSpaceButton != null)
            {
                DecreasePersonalSpaceButton.onClick.AddListener(_decreasePSPressed);
            }
            if (ZeroOrbitButton != null)
            {
                ZeroOrbitButton.onClick.AddListener(_zeroOrbitPressed);
            }
            if (FifteenOrbitButton != null)
            {
                FifteenOrbitButton.onClick.AddListener(_fifteenOrbitPressed);
            }
            if (ThirtyOrbitButton != null)
            {
                ThirtyOrbitButton.onClick.AddListener(_thirtyOrbitPressed);
            }
            if (FortyOrbitButton != null)
            {
                FortyOrbitButton.onClick.AddListener(_fortyOrbitPressed);
            }
            if (GazeButton != null)
            {
                GazeButton.onClick.AddListener(_gazePressed);
            }
            if (LeftHandButton != null)
            {
                LeftHandButton.onClick.AddListener(_leftHandPressed);
            }
            if (RightHandButton != null)
            {
                RightHandButton.onClick.AddListener(_rightHandPressed);
            }
            if (SaveOrbitPositionButton != null)
            {
                SaveOrbitPositionButton.onClick.AddListener(_saveOrbitPressed);
            }
            if (VignetteOffButton != null)
            {
                VignetteOffButton.onClick.AddListener(_vignetteOffPressed);
            }
            if (VignetteOnButton != null)
            {
                VignetteOnButton.onClick.AddListener(_vignetteOnPressed);
            }
            if (WristWidgetOnButton != null)
            {
                WristWidgetOnButton.onClick.AddListener(_wristWidgetOnPressed);
            }
            if (WristWidgetOffButton != null)
            {
                WristWidgetOffButton.onClick.AddListener(_wristWidgetOffPressed);
            }
            if (ForwardDirGroundButton != null)
            {
                ForwardDirGroundButton.onClick.AddListener(_forwardDirGroundPressed);
            }
            if (ForwardDirFacingButton != null)
            {
                ForwardDirFacingButton.onClick.AddListener(_forwardDirFacingPressed);
            }
            if (ForwardDirLeftButton != null)
            {
                ForwardDirLeftButton.onClick.AddListener(_forwardDirLeftPressed);
            }
            if (ForwardDirRightButton != null)
            {
                ForwardDirRightButton.onClick.AddListener(_forwardDirRightPressed);
            }

            if (BackButton != null)
            {
                BackButton.onClick.AddListener(OnBackPressed);
            }

            // With no touch controllers connected on that controller platform, both hand options
            // are made unselectable, while the gaze button stays enabled.
            ControllerSetup controllerSetup = FindObjectOfType<ControllerSetup>();
            if (controllerSetup.controllerPlatform == ControllerSetup.ControllerPlatform.Oculus)
            {
                if (!ControllerLogic.AreTouchControlsConnected())
                {
                    UIUtil.DisableSelectable(RightHandButton);
                    UIUtil.DisableSelectable(LeftHandButton);
                }
            }

            // Saving the orbit position is hidden while the local player is in a realm or
            // spectating; the state is read only here, and nothing in this class shows the button
            // again.
            if (Player.LocalPlayer.State == Player.PlayerState.InRealm || Player.LocalPlayer.State == Player.PlayerState.Spectating)
            {
                SaveOrbitPositionButton.gameObject.SetActive(false);
            }

            // Applies the gaze-mode restriction at startup; the WristWidgetOff event it may raise
            // reaches a handler only if one is already registered at this point.
            _updateWristWidgetSelectable();
        }

        public override void Update()
        {
            base.Update();

            // Unscaled time keeps the fade running while the time scale is zero. With
            // SavedTextFadeTime 2, alpha is 0.75 after 0.5 s; the last step may push alpha just
            // below zero, and the next frame hides the label.
            if (m_saveFadeTimer > 0)
            {
                m_saveFadeTimer -= Time.unscaledDeltaTime;
                SavedText.alpha = (m_saveFadeTimer / SavedTextFadeTime);
            }
            else if (SavedText.gameObject.activeInHierarchy)
            {
                SavedText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Restarts the fade at full opacity; when SavedTextFadeTime is zero the timer never
        /// becomes positive, so Update hides the label on the next frame.
        /// </summary>
        public void TriggerSavedText()
        {
            m_saveFadeTimer = SavedTextFadeTime;
            SavedText.gameObject.SetActive(true);
            SavedText.alpha = 1.0f;
        }

        /// <summary>
        /// Being modal, this screen is pushed onto ControllerManager's modal stack when it is
        /// shown.
        /// </summary>
        public override bool IsModal()
        {
            return true;
        }

        /// <summary>
        /// One handler per event: a second registration for the same event replaces the first.
        /// </summary>
        public void AddEventHandler(Event evt, Action<Controller> handler)
        {
            _addEventHandler((int)evt, handler);
        }

        public void SetMetresText(float worldUnits)
        {
            // Converts to metres before formatting with one decimal, e.g. 12 units become 2.4; the
            // parameter manager fills the DISTANCE value and the localised unit word into the
            // displayed text.
            worldUnits /= UNITS_PER_METRE;
            ParamManager.SetParameterValue("DISTANCE", string.Format("{0:N1}", worldUnits));
            ParamManager.SetParameterValue("METRES", I2.Loc.ScriptLocalization.MNU_Metres);
        }

        /// <summary>
        /// index must be within OrbitImages, or the list indexer throws after every image has
        /// already been cleared.
        /// </summary>
        public void SetTableOrbitIndex(int index)
        {
            // clear all
            for (int i=0; i<OrbitImages.Count; ++i)
            {
                OrbitImages[i].enabled = false;
            }

            // select one
            OrbitImages[index].enabled = true;
        }

        /// <summary>
        /// After marking the choice, it rechecks both dependent groups; they read the pointer mode
        /// from ControllerSetup rather than from index, so the result follows whatever mode
        /// ControllerSetup holds at the time of the call.
        /// </summary>
        public void SetControlMethodIndex(int index)
        {
            // clear all
            for (int i=0; i<ControlMethodImages.Count; ++i)
            {
                ControlMethodImages[i].enabled = false;
            }

            // select one
            ControlMethodImages[index].enabled = true;
            _updateWristWidgetSelectable();
            _updateForwardDirSelectable();
        }

        /// <summary>
        /// index must be within ForwardDirImages; unlike SetControlMethodIndex, this changes only
        /// the markers and raises no events.
        /// </summary>
        public void SetForwardDir(int index)
        {
            // clear all
            for (int i=0; i<ForwardDirImages.Count; ++i)
            {
                ForwardDirImages[i].enabled = false;
            }

            // select one
            ForwardDirImages[index].enabled = true;
        }

        /// <summary>
        /// Looks up ControllerSetup on every call. In gaze mode both wrist widget buttons are
        /// disabled and WristWidgetOff is raised so the handler can turn the widget off; otherwise
        /// both buttons are re-enabled.
        /// </summary>
        private void _updateWristWidgetSelectable()
        {
            ControllerSetup controllerSetup = FindObjectOfType<ControllerSetup>();
            if (controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze)
            {
                UIUtil.DisableSelectable(WristWidgetOnButton);
                UIUtil.DisableSelectable(WristWidgetOffButton);
                _wristWidgetOffPressed();
            }
            else
            {
                UIUtil.EnableSelectable(WristWidgetOnButton);
                UIUtil.EnableSelectable(WristWidgetOffButton);
            }
        }

        /// <summary>
        /// In gaze mode only the left and right hand buttons are disabled. The stored profile value
        /// is cast to the spectator enum, and if it names a hand, the facing event is raised so the
        /// handler can switch away from the unavailable choice. This method never disables ground
        /// or facing.
        /// </summary>
        private void _updateForwardDirSelectable()
        {
            ControllerSetup controllerSetup = FindObjectOfType<ControllerSetup>();
            if (controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze)
            {
                UIUtil.DisableSelectable(ForwardDirLeftButton);
                UIUtil.DisableSelectable(ForwardDirRightButton);
                SpectatorControllerLogic.ForwardDirControl forwardDir = (SpectatorControllerLogic.ForwardDirControl)PlayerProfile.CurrentPlayer.ComfortSettings.ForwardMovementControl;
                if (forwardDir == SpectatorControllerLogic.ForwardDirControl.LeftHand ||
                    forwardDir == SpectatorControllerLogic.ForwardDirControl.RightHand)
                {
                    _forwardDirFacingPressed();
                }
            }
            else
            {
                UIUtil.EnableSelectable(ForwardDirLeftButton);
                UIUtil.EnableSelectable(ForwardDirRightButton);
            }
        }

        /// <summary>
        /// false maps to image 0 and true to image 1; unlike the other setters, this also writes
        /// the value to the player profile through SetTunnelling.
        /// </summary>
        public void SetVignette(bool value)
        {
            int index = value ? 1 : 0;
            // clear all
            for (int i=0; i<VignetteImages.Count; ++i)
            {
                VignetteImages[i].enabled = false;
            }

            // select one
            VignetteImages[index].enabled = true;
            PlayerProfile.SetTunnelling(value);
        }

        /// <summary>
        /// Same index mapping as SetVignette, but only the markers change and nothing is written to
        /// the profile.
        /// </summary>
        public void SetWristWidget(bool value)
        {
            int index = value ? 1 : 0;
            // clear all
            for (int i=0; i<WristWidgetImages.Count; ++i)
            {
                WristWidgetImages[i].enabled = false;
            }

            // select one
            WristWidgetImages[index].enabled = true;
        }

        /// <summary>
        /// The caller decides when each personal space button is usable; this class keeps no
        /// personal space value or bounds.
        /// </summary>
        public void ValidateDecreasePersonalSpaceButton(bool val)
        {
            DecreasePersonalSpaceButton.interactable = val;
        }

        public void ValidateIncreasePersonalSpaceButton(bool val)
        {
            IncreasePersonalSpaceButton.interactable = val;
        }

        /// <summary>
        /// Each press method below forwards its button's event id; the base class drops the call
        /// while the scroll is changing pages and does nothing when no handler is registered.
        /// </summary>
        private void _increasePSPressed()
        {
            _triggerHandlerIfPresent((int)Event.IncreasePersonalSpacePressed);
        }

        private void _decreasePSPressed()
        {
            _triggerHandlerIfPresent((int)Event.DecreasePersonalSpacePressed);
        }

        private void _zeroOrbitPressed()
        {
            _triggerHandlerIfPresent((int)Event.ZeroOrbitPressed);
        }

        private void _fifteenOrbitPressed()
        {
            _triggerHandlerIfPresent((int)Event.FifteenOrbitPressed);
        }

        private void _thirtyOrbitPressed()
        {
            _triggerHandlerIfPresent((int)Event.ThirtyOrbitPressed);
        }

        private void _fortyOrbitPressed()
        {
            _triggerHandlerIfPresent((int)Event.FortyOrbitPressed);
        }

        private void _saveOrbitPressed()
        {
            _triggerHandlerIfPresent((int)Event.SaveOrbitPressed);
        }

        private void _gazePressed()
        {
            _triggerHandlerIfPresent((int)Event.GazePressed);
        }

        private void _leftHandPressed()
        {
            _triggerHandlerIfPresent((int)Event.LeftHandPressed);
        }
         
        private void _rightHandPressed()
        {
            _triggerHandlerIfPresent((int)Event.RightHandPressed);
        }
        
        private void _vignetteOffPressed()
        {
            _triggerHandlerIfPresent((int)Event.VignetteOffPressed);
        }

        private void _vignetteOnPressed()
        {
            _triggerHandlerIfPresent((int)Event.VignetteOnPressed);
        }

        private void _wristWidgetOnPressed()
        {
            _triggerHandlerIfPresent((int)Event.WristWidgetOnPressed);
        }

        private void _wristWidgetOffPressed()
        {
            _triggerHandlerIfPresent((int)Event.WristWidgetOffPressed);
        }

        private void _forwardDirGroundPressed()
        {
            _triggerHandlerIfPresent((int)Event.ForwardDirGroundPressed);
        }

        private void _forwardDirFacingPressed()
        {
            _triggerHandlerIfPresent((int)Event.ForwardDirFacingPressed);
        }

        private void _forwardDirLeftPressed()
        {
            _triggerHandlerIfPresent((int)Event.ForwardDirLeftPressed);
        }

        private void _forwardDirRightPressed()
        {
            _triggerHandlerIfPresent((int)Event.ForwardDirRightPressed);
        }

        /// <summary>
        /// Back raises BackPressed rather than hiding the screen itself, which leaves closing to
        /// the handler.
        /// </summary>
        public override void OnBackPressed()
        {
            _triggerHandlerIfPresent((int)Event.BackPressed);
        }
    }
}
