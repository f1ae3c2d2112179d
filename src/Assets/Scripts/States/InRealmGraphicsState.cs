/*
 * Runs the in-game graphics settings screen: it shows a settings page, lets the player step
 * through options, and applies, confirms, saves or rolls back the choices. Each setting is held
 * twice: an "original" value that matches what is live in the engine and the stored settings data,
 * and a "selected" value that the page shows and the arrow handlers change. Apply pushes the
 * differing selected values to the engine and opens a keep-changes prompt with a countdown.
 * Confirming copies the selections into the originals and saves them, while refusing or letting
 * the countdown run out restores the originals. Leaving with unapplied changes first opens an
 * apply prompt, and every entry re-reads the live values so edits left from an earlier visit are
 * dropped.
 */
using System;
using TMPro;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;
using UnityEngine.XR;

using SSTP;

using QualitySettings = UnityEngine.QualitySettings;
using Screen = UnityEngine.Screen;
using Resolution = UnityEngine.Resolution;

using GraphicsControllerEvt = RALRENOR.UI.Controllers.GraphicsSettingsController.Event;
using AQ = SSTP.GraphicsSettingsData.AAQuality;

namespace RALRENOR.GameStates
{
    /// <summary>
    /// The state that controls the ingame graphics settings screen
    /// </summary>
    public class InRealmGraphicsState : GameState
    {
        #region Member Variables

        /// <summary>
        /// Prefabs are instantiated the first time they are needed and then reused for the life of
        /// this state.
        /// </summary>
        [Header("State References")]
        public GraphicsSettingsController GraphicsControllerPrefab;
        /// <summary>
        /// Picked instead of GraphicsControllerPrefab when VR mode is on at the first entry; that
        /// choice is kept because m_controller is never recreated.
        /// </summary>
        public GraphicsSettingsController GraphicsControllerVRPrefab;
        public ApplyChangesPromptController ApplyChangesPrefab;
        public KeepChangesController KeepChangesPrefab;
        /// <summary>
        /// State switched to whenever the player leaves this screen, by Back with no changes, by
        /// refusing the apply prompt, or after confirming changes reached through Back.
        /// </summary>
        public GameState ReturnState;

        [Header("Shadow Presets")]
        public ShadowPresets Presets;

        [Header("Platform Specific")]
        // vive require re-rendering after quality settings are changed
        public GameObject ViveGameObject;

        /// <summary>
        /// Null only before the first entry; the null check in _onEnterState gates the one-time
        /// setup and event wiring.
        /// </summary>
        private GraphicsSettingsController m_controller;
        /// <summary>
        /// Created on the first Back press that finds pending changes.
        /// </summary>
        private ApplyChangesPromptController m_applyController;
        /// <summary>
        /// Created on the first Apply that finds changes; its countdown decides whether applied
        /// settings stay.
        /// </summary>
        private KeepChangesController m_keepChangesController;

        // a flag for if the player was in the Apply Changes prompt when they apply the settings
        private bool m_returningToSettings;

        // reference to the gameobject in the prefab called vive
        private bool m_viveEnabled;
        /// <summary>
        /// Filled only if ViveGameObject was active in the hierarchy at the first entry; each model
        /// is asked to update after settings are applied or undone.
        /// </summary>
        private SteamVR_RenderModel[] m_viveModels;

        // when the player leaves the screen we need to undo the preview changes
        private ShadowPresets.ShadowQualityPreset m_originalShadowPreset;
        /// <summary>
        /// Index into m_shadowPresets of the preset stored in the settings data; the selected index
        /// starts equal to it and the two are compared to detect a shadow change.
        /// </summary>
        private int m_originalShadowPresetIndex;
        private int m_selectedShadowPresetIndex;

        /// <summary>
        /// Snapshot of Screen.resolutions taken on each entry; both resolution indices point into
        /// this array, so apply and undo read widths and heights from it.
        /// </summary>
        private Resolution[] m_possibleResolutions;
        /// <summary>
        /// Each original/selected pair below is compared by _hasChanges; apply pushes selected
        /// values, undo and revert copy originals back into the selected fields.
        /// </summary>
        private AQ m_originalAaAmount;
        private AQ m_selectedAaAmount;
        private bool m_originalFullScreen;
        private bool m_selectedFullScreen;
        private GraphicsSettingsData.TextureQuality m_originalTextureQuality;
        private GraphicsSettingsData.TextureQuality m_selectedTextureQuality;
        private GraphicsSettingsData.FXQuality m_originalFXQuality;
        private GraphicsSettingsData.FXQuality m_selectedFXQuality;
        private int m_originalResIndex;
        private int m_selectedResIndex;
        /// <summary>
        /// In VR read from the XR eye texture scale, otherwise from the stored renderScale; only
        /// the VR page displays it.
        /// </summary>
        private float m_originalRenderScale;
        private float m_selectedRenderScale;

        // vr only
        private const float RENDER_SCALE_CHANGE_AMOUNT = 0.1f;
        /// <summary>
        /// Clamp range used by _renderScaleChange, so the selected scale always stays between 1 and
        /// 2 inclusive.
        /// </summary>
        private const float RENDER_SCALE_MAXIMUM = 2f;
        private const float RENDER_SCALE_MINIMUM = 1f;

        /// <summary>
        /// m_isDefault is set by the Default button and cleared by AA, texture, FX, shadow and
        /// render scale changes; m_wasDefault keeps the value at entry or last confirm and is
        /// restored on undo.
        /// </summary>
        private bool m_isDefault;
        private bool m_wasDefault;

        /// <summary>
        /// Read from LocalSettings on the first entry; this same object is modified on confirm and
        /// then saved through LocalSettings.SaveSettings.
        /// </summary>
        private GraphicsSettingsData m_graphicsSettingsData;
        private ShadowPresets.ShadowQualityPreset[] m_shadowPresets;

        /// <summary>
        /// Passed to StartCountdown when the keep-changes prompt opens; when it runs out the
        /// applied settings are rolled back.
        /// </summary>
        private const int KEEP_CHANGES_COUNTDOWN_TIME = 15;

        #endregion

        #region Public Methods

        /// <summary>
        /// The first entry builds the page controller and wires its events; every entry then
        /// reloads the live settings, pushes the page and fills its texts.
        /// </summary>
        protected override void _onEnterState()
        {
            if(m_controller == null)
            {
                m_graphicsSettingsData = LocalSettings.GraphicsData;
                m_shadowPresets = Presets.Presets;
                // An inactive vive object leaves m_viveEnabled false, so apply and undo skip the
                // render model updates.
                if(ViveGameObject != null && ViveGameObject.activeInHierarchy)
                {
                    m_viveEnabled = true;
                    m_viveModels = ViveGameObject.GetComponentsInChildren<SteamVR_RenderModel>();
                }
                
                bool isVR = BootstrapMainUI.Instance.isVRMode;

                // The VR and non-VR pages receive the same event handlers, so both must raise the
                // same GraphicsSettingsController events.
                m_controller = isVR ? Instantiate(GraphicsControllerVRPrefab) : Instantiate(GraphicsControllerPrefab);

                // Each handler below only edits selected values or opens prompts; nothing reaches
                // the engine until Apply.
                m_controller.AddEventHandler(GraphicsControllerEvt.BackPressed, _onBackButtonPressed);
                m_controller.AddEventHandler(GraphicsControllerEvt.ApplyPressed, _onApplyPressed);
                m_controller.AddEventHandler(GraphicsControllerEvt.RevertPressed, _onRevertPressed);
                m_controller.AddEventHandler(GraphicsControllerEvt.DefaultPressed, _onDefaultPressed);

                m_controller.AddEventHandler(GraphicsControllerEvt.EnableWindowedPressed, _onEnableWindowed);
                m_controller.AddEventHandler(GraphicsControllerEvt.DisableWindowedPressed, _onDisableWindowed);

                m_controller.AddEventHandler(GraphicsControllerEvt.ResolutionIncreasePressed, _onResolutionIncreasePressed);
                m_controller.AddEventHandler(GraphicsControllerEvt.ResolutionDecreasePressed, _onResolutionDecreasePressed);

                m_controller.AddEventHandler(GraphicsControllerEvt.AntiAliasingIncreasePressed, _onAntiAliasingIncreasePressed);
                m_controller.AddEventHandler(GraphicsControllerEvt.AntiAliasingDecreasePressed, _onAntiAliasingDecreasePressed);

                m_controller.AddEventHandler(GraphicsControllerEvt.TextureQualityIncreasePressed, _onTextureQualityIncreasePressed);
                m_controller.AddEventHandler(GraphicsControllerEvt.TextureQualityDecreasePressed, _onTextureQualityDecreasePressed);

                m_controller.AddEventHandler(GraphicsControllerEvt.ShadowQualityIncreasePressed, _onShadowQualityIncreasePressed);
                m_controller.AddEventHandler(GraphicsControllerEvt.ShadowQualityDecreasePressed, _onShadowQualityDecreasePressed);

                m_controller.AddEventHandler(GraphicsControllerEvt.FXQualityIncreasePressed, _onFXQualityIncreasePressed);
                m_controller.AddEventHandler(GraphicsControllerEvt.FXQualityDecreasePressed, _onFXQualityDecreasePressed);

                m_controller.AddEventHandler(GraphicsControllerEvt.RenderScaleIncreasePressed, _onRenderScaleIncreasePressed);
                m_controller.AddEventHandler(GraphicsControllerEvt.RenderScaleDecreasePressed, _onRenderScaleDecreasePressed);
            }

            // Must run before _refreshUI, which reads m_possibleResolutions, the selected indices
            // and the preset array filled or checked here.
            _setMemberSettings();

            // The page is pushed before its texts are written, so it opens showing the values just
            // read.
            MainUI.Instance.PaperScroll.PushPage(m_controller);
            _refreshUI();
        }

        /// <summary>
        /// Reads the live engine state and stored data into the original fields, then copies each
        /// into its selected twin so the page starts with no pending changes.
        /// </summary>
        private void _setMemberSettings()
        {
            m_originalFullScreen = Screen.fullScreen;
            if (BootstrapMainUI.Instance.isVRMode) {
                m_originalRenderScale = XRSettings.eyeTextureResolutionScale;
            } else {
                m_originalRenderScale = m_graphicsSettingsData.renderScale;
            }
            // The texture limit is cast into the enum here and cast back when applying, so
            // TextureQuality values must equal the engine's texture limit numbers.
            m_originalTextureQuality = (GraphicsSettingsData.TextureQuality) QualitySettings.masterTextureLimit;

            // find which resolution the player has set currently
            m_originalResIndex = 0;
            // Element 0 is read below without a length check, so this relies on the engine
            // reporting at least one resolution.
            m_possibleResolutions = Screen.resolutions;
            // Linear search for the entry matching the current screen size; the loop stops at the
            // last index even without a match.
            var currRes = m_possibleResolutions[m_originalResIndex];
            // Example: with three entries and a screen size matching none, the index advances 0,
            // 1, 2 and stops at 2, so the last entry is taken as the original.
            while(m_originalResIndex + 1 < m_possibleResolutions.Length && !(Screen.width == currRes.width && Screen.height == currRes.height))
            {
                currRes = m_possibleResolutions[++m_originalResIndex];
            }
            m_selectedResIndex = m_originalResIndex;

            // look for the index in the shadow quality presets that matches the profile.
            // set to high if the shadow quality of the profile doesn't match the
            // preset (should only happen if we don't properly update it with our presets)
            m_originalShadowPreset = m_graphicsSettingsData.preset;
            // A stored preset with an id is looked up by id; one with a null or empty id is given
            // the second-to-last preset.
            if (!String.IsNullOrEmpty(m_originalShadowPreset.id))
            {
                m_originalShadowPresetIndex = 0;
                // Runs past the end when no id matches, leaving the index equal to the array
                // length, which the next check catches.
                while (m_originalShadowPresetIndex < m_shadowPresets.Length && m_originalShadowPreset.id != m_shadowPresets[m_originalShadowPresetIndex].id) {
                    m_originalShadowPresetIndex++;
                }

                // With four presets and no match the index ends at 4 and is replaced by 2, the
                // second-to-last, with an error logged.
                if (m_originalShadowPresetIndex == m_shadowPresets.Length)
                {
                    m_originalShadowPresetIndex = m_shadowPresets.Length - 2;
                    RALRENORLog.Error("Could not match the shadow preset in player profile with a serialized preset");
                }
            } else
            {
                // Writes the chosen id into the settings data object; it is only stored on disk if
                // a later confirm saves it.
                m_originalShadowPresetIndex = m_shadowPresets.Length - 2;
                m_graphicsSettingsData.preset.id = m_shadowPresets[m_originalShadowPresetIndex].id;
            }

            // VR and non-VR keep separate AA settings in the data, and confirm writes back only
            // the one for the current mode.
            if (BootstrapMainUI.Instance.isVRMode) {
                m_originalAaAmount = m_graphicsSettingsData.vrAaAmount;
            } else {
                m_originalAaAmount = m_graphicsSettingsData.aaAmount;
            }
            m_selectedShadowPresetIndex = m_originalShadowPresetIndex;

            m_selectedFullScreen = m_originalFullScreen;
            m_selectedRenderScale = m_originalRenderScale;
            m_selectedAaAmount = m_originalAaAmount;

            m_selectedTextureQuality = m_originalTextureQuality;

            m_selectedShadowPresetIndex = m_originalShadowPresetIndex;
            // FX quality has no engine value to read, so it comes only from the stored data.
            m_originalFXQuality = m_graphicsSettingsData.fxQlty;
            m_selectedFXQuality = m_originalFXQuality;

            // Saved so that an undo can restore the default flag after the Default button set it.
            m_isDefault = m_graphicsSettingsData.IsDefault;
            m_wasDefault = m_isDefault;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Writes every selected value into the page; the VR page shows render scale while the
        /// other shows resolution and the windowed toggle.
        /// </summary>
        private void _refreshUI()
        {       
            _setAAText(m_selectedAaAmount);

            // if we're not using VR we use resolution instead of render scale
            if (!BootstrapMainUI.Instance.isVRMode)
            {
                // Indexes the snapshot with the selected index, which the resolution handlers keep
                // inside the array bounds.
                var res = m_possibleResolutions[m_selectedResIndex];
                m_controller.ResolutionText.text = res.width + " x " + res.height;
                m_controller.SetWindowedImages(!m_selectedFullScreen);
            }
            else
            {
                m_controller.RenderScaleText.text = m_selectedRenderScale.ToString("0.00");
            }
            
            // Preset ids are used directly as localisation terms for the shadow label.
            m_controller.ShadowQualityText.SetLocTerm(m_shadowPresets[m_selectedShadowPresetIndex].id);
            // A value outside the three listed cases leaves the texture label unchanged.
            switch (m_selectedTextureQuality)
            {
                case GraphicsSettingsData.TextureQuality.normal: m_controller.TextQualityText.SetLocTerm("MNU_Full");
                    break;
                case GraphicsSettingsData.TextureQuality.halved: m_controller.TextQualityText.SetLocTerm("MNU_Halved");
                    break;
                case GraphicsSettingsData.TextureQuality.quartered: m_controller.TextQualityText.SetLocTerm("MNU_Quartered");
                    break;
            }
            switch (m_selectedFXQuality)
            {
                case GraphicsSettingsData.FXQuality.high: m_controller.FXQualityText.SetLocTerm("MNU_High");
                    break;
                case GraphicsSettingsData.FXQuality.low: m_controller.FXQualityText.SetLocTerm("MNU_Low");
                    break;
            }
        }

        /// <summary>
        /// True when any selected value differs from its original; Apply uses it to decide whether
        /// anything is pushed and Back to decide whether to prompt.
        /// </summary>
        private bool _hasChanges()
        {
            return (m_selectedAaAmount != m_originalAaAmount || m_selectedFullScreen != m_originalFullScreen ||
                    m_selectedResIndex != m_originalResIndex || m_selectedShadowPresetIndex != m_originalShadowPresetIndex ||
                    m_selectedAaAmount != m_originalAaAmount || m_selectedTextureQuality != m_originalTextureQuality ||
                    m_selectedFXQuality != m_originalFXQuality || m_selectedRenderScale != m_originalRenderScale);

        }
        #endregion

        #region Controller Events

        /// <summary>
        /// With pending changes the apply prompt is shown and this page stays open beneath it;
        /// without them the state switches and this page is popped.
        /// </summary>
        private void _onBackButtonPressed(Controller source)
        {
            if (_hasChanges())
            {
                // Read by the keep-changes confirm handler, which then also leaves the screen
                // after saving.
                m_returningToSettings = true;
                if (m_applyController == null)
                {
                    m_applyController = Instantiate(ApplyChangesPrefab);
                    m_applyController.AddEventHandler(ApplyChangesPromptController.Event.YesPressed, _onApplyPromptYesPressed);
                    m_applyController.AddEventHandler(ApplyChangesPromptController.Event.NoPressed, _onApplyPromptNoPressed);
                }

                // Pushed on top of the settings page, so refusing must pop two pages.
                MainUI.Instance.PaperScroll.PushPage(m_applyController);

           
            }
            else
            {
                // Switches state before popping this page; the apply-prompt refusal handler pops
                // first and then switches.
                ParentState.SwitchState(ReturnState);
                MainUI.Instance.PaperScroll.PopPage(true);
            }
            
        }

        /// <summary>
        /// Clearing the flag keeps the player on this screen after a confirm reached from the Apply
        /// button.
        /// </summary>
        private void _onApplyPressed(Controller source)
        {
            m_returningToSettings = false;

            _applySelectedGraphicsSettings();
        }

        /// <summary>
        /// Pushes only the changed values to the engine and leaves the original fields untouched,
        /// so _undoAppliedSettings can still restore them.
        /// </summary>
        private void _applySelectedGraphicsSettings()
        {
            // if there is no change then we don't need to react anyway
            if (_hasChanges())
            {
                // only change the resolution if the player selects a different one to avoid flickering
                if (m_selectedResIndex != m_originalResIndex || m_selectedFullScreen != m_originalFullScreen)
                {
                    // Resolution and fullscreen go through one SetResolution call, and it runs
                    // only when either differs.
                    Screen.SetResolution(m_possibleResolutions[m_selectedResIndex].width, m_possibleResolutions[m_selectedResIndex].height, m_selectedFullScreen);
                }
                if(m_selectedAaAmount != m_originalAaAmount)
                {
                    GraphicsSettingsData.ApplyAA(m_selectedAaAmount);
                }
                if (m_selectedShadowPresetIndex != m_originalShadowPresetIndex)
                {
                    GraphicsSettingsData.ApplyShadowPreset(m_shadowPresets[m_selectedShadowPresetIndex]);
                }
                if (m_selectedTextureQuality != m_originalTextureQuality)
                {
                    // Reverse of the cast in _setMemberSettings; the enum value becomes the engine
                    // texture limit.
                    QualitySettings.masterTextureLimit = (int)m_selectedTextureQuality;
                }
                if (m_selectedRenderScale != m_originalRenderScale)
                {
                    // The selected scale becomes the XR eye texture scale.
                    XRSettings.eyeTextureResolutionScale = m_selectedRenderScale;
                }

                // vive requires render model update to re-render any changes to quality settings
                if (m_viveEnabled)
                {
                    // Every cached render model is asked to update so the vive models are
                    // re-rendered with the new settings.
                    for (int i = 0; i < m_viveModels.Length; i++)
                    {
                        m_viveModels[i].UpdateModel(true);
                    }
                }

                // Handlers are registered only once, when the controller is first created.
                if (m_keepChangesController == null)
                {
                    m_keepChangesController = Instantiate(KeepChangesPrefab);
                    m_keepChangesController.AddEventHandler(KeepChangesController.Event.YesPressed, _onKeepChangesYesPressed);
                    m_keepChangesController.AddEventHandler(KeepChangesController.Event.NoPressed, _onKeepChangesNoPressed);
                    m_keepChangesController.AddEventHandler(KeepChangesController.Event.CountdownFinished, _onKeepChangesCountdownEnded);
                }
                // The countdown starts after the page is pushed; the confirm, refuse and
                // countdown-end handlers then close it.
                MainUI.Instance.PaperScroll.PushPage(m_keepChangesController);
                m_keepChangesController.StartCountdown(KEEP_CHANGES_COUNTDOWN_TIME);
            }
        }

        /// <summary>
        /// Mirrors _applySelectedGraphicsSettings with the original values and copies each original
        /// back into its selected field, so _hasChanges is false afterwards.
        /// </summary>
        private void _undoAppliedSettings()
        {
            if (m_selectedResIndex != m_originalResIndex || m_selectedFullScreen != m_originalFullScreen)
            {
                // Restores both size and fullscreen from the original index and flag in one call.
                Screen.SetResolution(m_possibleResolutions[m_originalResIndex].width, m_possibleResolutions[m_originalResIndex].height, m_originalFullScreen);
                m_selectedFullScreen = m_originalFullScreen;
                m_selectedResIndex = m_originalResIndex;
            }
            if (m_selectedAaAmount != m_originalAaAmount)
            {
                GraphicsSettingsData.ApplyAA(m_originalAaAmount);
                m_selectedAaAmount = m_originalAaAmount;
            }
            if (m_selectedShadowPresetIndex != m_originalShadowPresetIndex)
            {
                GraphicsSettingsData.ApplyShadowPreset(m_shadowPresets[m_originalShadowPresetIndex]);
                m_selectedShadowPresetIndex = m_originalShadowPresetIndex;
            }
            if (m_selectedTextureQuality != m_originalTextureQuality)
            {
                QualitySettings.masterTextureLimit = (int)m_originalTextureQuality;
                m_selectedTextureQuality = m_originalTextureQuality;
            }
            if(m_selectedFXQuality != m_originalFXQuality)
            {
                // Only the selected field is reset; no engine call is made for FX quality.
                m_selectedFXQuality = m_originalFXQuality;
            }
            if (m_selectedRenderScale != m_originalRenderScale) {
                XRSettings.eyeTextureResolutionScale = m_originalRenderScale;
                m_selectedRenderScale = m_originalRenderScale;
            }

            // vive requires render model update for quality settings to take effect
            if (m_viveEnabled)
            {
                // Same render model update as in apply, now for the restored settings.
                for (int i = 0; i < m_viveModels.Length; i++)
                {
                    m_viveModels[i].UpdateModel(true);
                }
            }
            // Restores the default flag to its value at entry or last confirm, then redraws the
            // page with the restored selections.
            m_isDefault = m_wasDefault;
            _refreshUI();
            
        }

        /// <summary>
        /// Resets only the selections and the page; no engine calls are made and m_isDefault is
        /// left as it is.
        /// </summary>
        private void _onRevertPressed(Controller source)
        {
            m_selectedFullScreen = m_originalFullScreen;
            m_selectedAaAmount = m_originalAaAmount;
            m_selectedResIndex = m_originalResIndex;
            m_selectedShadowPresetIndex = m_originalShadowPresetIndex;
            m_selectedTextureQuality = m_originalTextureQuality;
            m_selectedFXQuality = m_originalFXQuality;
            m_selectedRenderScale = m_originalRenderScale;

            _refreshUI();
        }

        /// <summary>
        /// Selects the second-to-last shadow preset and the last reported resolution, along with
        /// full texture and high FX; fullscreen is not changed.
        /// </summary>
        private void _onDefaultPressed(Controller source)
        {
            m_selectedShadowPresetIndex = m_shadowPresets.Length - 2;
            m_selectedResIndex = m_possibleResolutions.Length - 1;
            m_selectedTextureQuality = GraphicsSettingsData.TextureQuality.normal;
            m_selectedFXQuality = GraphicsSettingsData.FXQuality.high;

            // VR defaults to FXAA and a render scale of 1, while the other mode defaults to 2x
            // MSAA.
            if (BootstrapMainUI.Instance.isVRMode) {
                m_selectedAaAmount = AQ.fxaa;
                m_selectedRenderScale = 1.0f;
            } else {
                m_selectedAaAmount = AQ.msaaX2;
            }
            m_isDefault = true;
            _refreshUI();
        }


        /// <summary>
        /// Only the selection changes; the windowed images are set by _refreshUI and the mode takes
        /// effect on Apply.
        /// </summary>
        private void _onEnableWindowed(Controller source)
        {
            m_selectedFullScreen = false;
        }

        /// <summary>
        /// Counterpart of _onEnableWindowed, selecting fullscreen for the next Apply.
        /// </summary>
        private void _onDisableWindowed(Controller source)
        {
            m_selectedFullScreen = true;
        }

        private void _onResolutionIncreasePressed(Controller source)
        {
            // if we reach the end of the array we wrap back around
            m_selectedResIndex++;
            // Wraps past the end: with five entries, index 4 becomes 5 and then 0.
            if (m_selectedResIndex == m_possibleResolutions.Length)
            {
                m_selectedResIndex = 0;
            }

            // update text
            var res = m_possibleResolutions[m_selectedResIndex];
            // Only the resolution text is updated here, not the rest of the page.
            m_controller.ResolutionText.text = res.width + " x " + res.height;
        }

        private void _onResolutionDecreasePressed(Controller source)
        {
            // if we reach the end of the array we wrap back around
            m_selectedResIndex--;
            // Wraps past the start: with five entries, index 0 becomes -1 and then 4.
            if (m_selectedResIndex == -1)
            {
                m_selectedResIndex = m_possibleResolutions.Length - 1;
            }

            // update text
            var res = m_possibleResolutions[m_selectedResIndex];
            m_controller.ResolutionText.text = res.width + " x " + res.height;
        }

        private void _onAntiAliasingIncreasePressed(Controller source)
        {
            // if we reach the end of the options list, return to off
            if(m_selectedAaAmount == GraphicsSettingsData.AAQuality.msaaX4)
            {
                // msaaX4 wraps to off; any other value steps by adding 1 to its underlying number,
                // so the order relies on the enum values being consecutive.
                m_selectedAaAmount = GraphicsSettingsData.AAQuality.off;
            }
            else
            {
                m_selectedAaAmount += 1;
            }
            m_isDefault = false;
            // update text
            _setAAText(m_selectedAaAmount);
        }

        private void _onAntiAliasingDecreasePressed(Controller source)
        {
            // if we reach the end of the options list, return to msaa4x
            if(m_selectedAaAmount == GraphicsSettingsData.AAQuality.off)
            {
                // off wraps to msaaX4; any other value steps down by subtracting 1 from its
                // underlying number.
                m_selectedAaAmount = GraphicsSettingsData.AAQuality.msaaX4;
            }
            else
            {
                m_selectedAaAmount -= 1;
            }
            m_isDefault = false;
            // update text
            _setAAText(m_selectedAaAmount);
        }

        /// <summary>
        /// Off uses a localisation term while the other modes are written as fixed text; a value
        /// outside these four cases leaves the label unchanged.
        /// </summary>
        private void _setAAText(GraphicsSettingsData.AAQuality amount)
        {
            switch (amount) {
                case GraphicsSettingsData.AAQuality.off: m_controller.AAText.SetLocTerm("MNU_NONE");
                    break;
                case GraphicsSettingsData.AAQuality.fxaa: m_controller.AAText.text = "FXAA";
                    break;
                case GraphicsSettingsData.AAQuality.msaaX2: m_controller.AAText.text = "MSAA 2x";
                    break;
                case GraphicsSettingsData.AAQuality.msaaX4: m_controller.AAText.text = "MSAA 4x";
                    break;
            }
            
        }
        /// <summary>
        /// Cycles normal to quartered to halved and back to normal, updating the label in the same
        /// step.
        /// </summary>
        private void _onTextureQualityIncreasePressed(Controller source)
        {
            switch (m_selectedTextureQuality)
            {
                case GraphicsSettingsData.TextureQuality.normal:
                    m_selectedTextureQuality = GraphicsSettingsData.TextureQuality.quartered;
                    m_controller.TextQualityText.SetLocTerm("MNU_Quartered");
                    break;
                case GraphicsSettingsData.TextureQuality.halved:
                    m_selectedTextureQuality = GraphicsSettingsData.TextureQuality.normal;
                    m_controller.TextQualityText.SetLocTerm("MNU_Full");
                    break;
                case GraphicsSettingsData.TextureQuality.quartered:
                    m_selectedTextureQuality = GraphicsSettingsData.TextureQuality.halved;
                    m_controller.TextQualityText.SetLocTerm("MNU_Halved");
                    break;
            }
            m_isDefault = false;
        }
        /// <summary>
        /// Cycles in the opposite order to the increase handler: normal to halved to quartered and
        /// back to normal.
        /// </summary>
        private void _onTextureQualityDecreasePressed(Controller source)
        {
            switch (m_selectedTextureQuality)
            {
                case GraphicsSettingsData.TextureQuality.normal:
                    m_selectedTextureQuality = GraphicsSettingsData.TextureQuality.halved;
                    m_controller.TextQualityText.SetLocTerm("MNU_Halved");
                    break;
                case GraphicsSettingsData.TextureQuality.halved:
                    m_selectedTextureQuality = GraphicsSettingsData.TextureQuality.quartered;
                    m_controller.TextQualityText.SetLocTerm("MNU_Quartered");
                    break;
                case GraphicsSettingsData.TextureQuality.quartered:
                    m_selectedTextureQuality = GraphicsSettingsData.TextureQuality.normal;
                    m_controller.TextQualityText.SetLocTerm("MNU_Full");
                    break;
            }
            m_isDefault = false;
        }
        /// <summary>
        /// FX quality has two values, so both the increase and decrease handlers toggle between
        /// them.
        /// </summary>
        private void _onFXQualityIncreasePressed(Controller source)
        {
            switch (m_selectedFXQuality){
                case GraphicsSettingsData.FXQuality.high:
                    m_selectedFXQuality = GraphicsSettingsData.FXQuality.low;
                    m_controller.FXQualityText.SetLocTerm("MNU_Low");
                    break;
                case GraphicsSettingsData.FXQuality.low:
                    m_selectedFXQuality = GraphicsSettingsData.FXQuality.high;
                    m_controller.FXQualityText.SetLocTerm("MNU_High");
                    break;
            }
            m_isDefault = false;
        }
        private void _onFXQualityDecreasePressed(Controller source)
        {
            switch (m_selectedFXQuality){
                case GraphicsSettingsData.FXQuality.high:
                    m_selectedFXQuality = GraphicsSettingsData.FXQuality.low;
                    m_controller.FXQualityText.SetLocTerm("MNU_Low");
                    break;
                case GraphicsSettingsData.FXQuality.low:
                    m_selectedFXQuality = GraphicsSettingsData.FXQuality.high;
                    m_controller.FXQualityText.SetLocTerm("MNU_High");
                    break;
            }
            m_isDefault = false;
        }

        /// <summary>
        /// Wraps past the last preset back to index 0 and shows the new preset's id as its label.
        /// </summary>
        private void _onShadowQualityIncreasePressed(Controller source)
        {
            m_selectedShadowPresetIndex++;
            if(m_selectedShadowPresetIndex >= m_shadowPresets.Length)
            {
                m_selectedShadowPresetIndex = 0;
            }

            // update text
            m_controller.ShadowQualityText.SetLocTerm(m_shadowPresets[m_selectedShadowPresetIndex].id);
            m_isDefault = false;
        }

        /// <summary>
        /// Wraps below 0 to the last preset.
        /// </summary>
        private void _onShadowQualityDecreasePressed(Controller source)
        {
            m_selectedShadowPresetIndex--;
            if(m_selectedShadowPresetIndex < 0)
            {
                m_selectedShadowPresetIndex = m_shadowPresets.Length - 1;
            }

            // update text
            m_controller.ShadowQualityText.SetLocTerm(m_shadowPresets[m_selectedShadowPresetIndex].id);
            m_isDefault = false;
        }

        private void _onRenderScaleIncreasePressed(Controller source) {
            _renderScaleChange(RENDER_SCALE_CHANGE_AMOUNT);
        }

        private void _onRenderScaleDecreasePressed(Controller source) {
            _renderScaleChange(-RENDER_SCALE_CHANGE_AMOUNT);
        }


        /// <summary>
        /// Adds the step, clamps to the 1 to 2 range and shows two decimals; for example 1.0 + 0.1
        /// shows "1.10", and 2.0 + 0.1 clamps to 2 and shows "2.00".
        /// </summary>
        private void _renderScaleChange(float amount) {
            m_selectedRenderScale += amount;
            m_selectedRenderScale = Mathf.Clamp(m_selectedRenderScale, RENDER_SCALE_MINIMUM, RENDER_SCALE_MAXIMUM);

            m_controller.RenderScaleText.text = m_selectedRenderScale.ToString("0.00");
            m_isDefault = false;
        }

        

        #endregion

        #region Apply Prompt Handlers

        /// <summary>
        /// Closes the prompt and applies; m_returningToSettings is still true from Back, so a later
        /// confirm also leaves the screen.
        /// </summary>
        private void _onApplyPromptYesPressed(Controller source)
        {
            MainUI.Instance.PaperScroll.PopPage(false);
            _applySelectedGraphicsSettings();
        
        }

        /// <summary>
        /// Pops the prompt and the settings page without applying anything; the next entry re-reads
        /// live values, so the unapplied selections are lost.
        /// </summary>
        private void _onApplyPromptNoPressed(Controller source)
        {
            MainUI.Instance.PaperScroll.PopPage(true);
            MainUI.Instance.PaperScroll.PopPage(true);
            ParentState.SwitchState(ReturnState);
        }

        #endregion

        #region Keep Changes Handlers

        /// <summary>
        /// Commits the applied values: the selections become the new originals, are written into
        /// the settings data, and are saved.
        /// </summary>
        private void _onKeepChangesYesPressed(Controller source)
        {
            m_keepChangesController.StopCountdown();
            // player approves of settings
            m_originalAaAmount = m_selectedAaAmount;
            m_originalResIndex = m_selectedResIndex;
            m_originalFullScreen = m_selectedFullScreen;
            m_originalShadowPresetIndex = m_selectedShadowPresetIndex;
            // The preset reference is updated along with its index so both stay aligned for the
            // next comparison.
            m_originalShadowPreset = m_shadowPresets[m_selectedShadowPresetIndex];
            m_originalTextureQuality = m_selectedTextureQuality;
            m_originalFXQuality = m_selectedFXQuality;
            m_originalRenderScale = m_selectedRenderScale;
            m_wasDefault = m_isDefault;

            // Render scale is written back only in VR mode, where it was read from XR settings.
            if (BootstrapMainUI.Instance.isVRMode) {
                m_graphicsSettingsData.vrAaAmount = m_selectedAaAmount;
                m_graphicsSettingsData.renderScale = m_selectedRenderScale;
            } else {
                m_graphicsSettingsData.aaAmount = m_selectedAaAmount;
            }
            m_graphicsSettingsData.fullScrn = m_selectedFullScreen;
            m_graphicsSettingsData.resW = m_possibleResolutions[m_selectedResIndex].width;
            m_graphicsSettingsData.resH = m_possibleResolutions[m_selectedResIndex].height;
            m_graphicsSettingsData.preset = m_shadowPresets[m_selectedShadowPresetIndex];
            m_graphicsSettingsData.texQlty = m_selectedTextureQuality;
            m_graphicsSettingsData.IsDefault = m_isDefault;
            m_graphicsSettingsData.fxQlty = m_selectedFXQuality;
            // Saved only after all fields are written, so the stored data matches what is now
            // live.
            LocalSettings.SaveSettings();
            MainUI.Instance.PaperScroll.PopPage(true);
            // Only set when the apply came through Back and its prompt, in which case the settings
            // page is popped and the state switched.
            if(m_returningToSettings)
            {
                ParentState.SwitchState(ReturnState);
                MainUI.Instance.PaperScroll.PopPage(true);
            }
        }

        /// <summary>
        /// The countdown is stopped before the page closes, then every applied value is rolled
        /// back.
        /// </summary>
        private void _onKeepChangesNoPressed(Controller source)
        {
            m_keepChangesController.StopCountdown();
            MainUI.Instance.PaperScroll.PopPage(true);

            _undoAppliedSettings();
        }

        /// <summary>
        /// Same rollback as refusing, without StopCountdown because the countdown has already
        /// finished.
        /// </summary>
        private void _onKeepChangesCountdownEnded(Controller source)
        {
            MainUI.Instance.PaperScroll.PopPage(true);

            _undoAppliedSettings();
        }

        #endregion
    }
}
