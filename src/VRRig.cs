/*
 * Sets up the VR camera rig: Awake can turn XR off, spawn a player arrow, take the fade and
 * control components from the same object and, in VR mode, spawn the controller tooltip prefabs.
 * Tooltips are later linked to the controller models, toggled, and switched between layouts, and
 * each hand is linked at most once. Fades are requested through flags by FadeIn and FadeOut and
 * started in the next Update. IsDoneFading reports the fader's completion callback.
 */
using System;
using RALRENOR.UI.Controllers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine.XR;
using VRStandardAssets.Utils;
using VRTK;

namespace RALRENOR
{
    public class VRRig : MonoBehaviour
    {
        public bool IsRoomScale;

        public bool DisableVR;

        public float CameraRadius = 15f;

        public float CameraSpeed = 0.25f;

        public float CameraMotionDampener = 0.5f;

        public float CameraHeight = 10f;

        public float PlayerHeight = 5f;

        public float CameraInOutSpeed = 500f;

        public float CameraZoomSpeed = 0.5f;

        public float CameraUpDownSpeed = 100f;

        public float CameraTurnSpeed = 20f;

        public float DefaultFadeDuration = 0.5f;

        public GameObject PlayerRigArrowPrefab;

        public GameObject AudioListenerObject;

        public Transform PlayerArrowParentTransform;

        public Transform InitialSpawnPoint;

        public UI.ToastController ToastController;

        public VRTK_SDKSetup SDKSetup = null;

        public GameObject LeftControllerTooltipsPrefab;

        public GameObject RightControllerTooltipsPrefab;

        public ControllerTooltipsHelper TooltipHelperLeft;

        public ControllerTooltipsHelper TooltipHelperRight;

        public ControllerTooltipData RealmLeftData;

        public ControllerTooltipData RealmRightData;

        public ControllerTooltipData SpectatorLeftData;

        public ControllerTooltipData SpectatorRightData;
        public ControllerTooltipData PlayerLeftData;
        public ControllerTooltipData PlayerRightData;

        /// <summary>
        /// Found on this GameObject in Awake, which subscribes to its completion event straight
        /// away, so the component has to be present there.
        /// </summary>
        private VRCameraFade m_fader;

        /// <summary>
        /// Pending fade requests that Update consumes; FadeIn and FadeOut each set one flag and
        /// clear the other, so the latest request wins.
        /// </summary>
        private bool m_fadeIn;

        /// <summary>
        /// Set by the fader's OnFadeComplete event and cleared whenever Update starts a fade.
        /// </summary>
        private bool m_fadeComplete;

        private bool m_fadeOut;

        private VRControls m_controlsVR;

        private GameObject m_playerRigArrow;

        /// <summary>
        /// Set once a hand's tooltips are attached to its controller model, so _tryLinkTooltips
        /// does that work at most once per hand.
        /// </summary>
        private bool m_leftControllerLinked;

        private bool m_rightControllerLinked;

        public VRControls VRControls
        {
            get
            {
                return this.m_controlsVR;
            }
        }

        public VRCameraFade Fader
        {
            get
            {
                return this.m_fader;
            }
        }

        public void Awake()
        {
            Debug.Log("#vrrig# Awake:" + base.transform.position);
            // With VR disabled no player arrow is created, so ShowPlayerRigArrow and
            // HidePlayerRigArrow do nothing.
            if (this.DisableVR)
            {
                XRSettings.enabled = false;
            }
            else if (this.PlayerRigArrowPrefab != null)
            {
                this.m_playerRigArrow = UnityEngine.Object.Instantiate<GameObject>(this.PlayerRigArrowPrefab, this.PlayerArrowParentTransform);
            }
            this.m_fader = base.GetComponent<VRCameraFade>();
            this.m_fader.OnFadeComplete += new Action(this._onFadeComplete);
            this.m_controlsVR = base.GetComponent<VRControls>();
            // Tooltip prefabs are spawned under each helper, and their VRTK_ControllerTooltips are
            // handed to the helpers only in VR mode.
            if (BootstrapMainUI.Instance.isVRMode)
            {
                var left = GameObject.Instantiate(LeftControllerTooltipsPrefab, TooltipHelperLeft.transform);
                var right = GameObject.Instantiate(RightControllerTooltipsPrefab, TooltipHelperRight.transform);
                TooltipHelperLeft.Tooltips = left.GetComponent<VRTK_ControllerTooltips>();
                TooltipHelperRight.Tooltips = right.GetComponent<VRTK_ControllerTooltips>();
            }
        }

        public void SetupTooltips()
        {
            if (BootstrapMainUI.Instance.isVRMode)
            {
                // The player's saved controls setting decides whether both tooltip helpers start
                // out visible.
                var tooltipEnable = PlayerProfile.CurrentPlayer.ControlsSettings.m_stt;
                TooltipHelperLeft.gameObject.SetActive(tooltipEnable);
                TooltipHelperRight.gameObject.SetActive(tooltipEnable);
                _tryLinkTooltips();
            }
        }

        private void _tryLinkTooltips()
        {
            // A controller model appears as a child of the SDK alias only once it is loaded, so a
            // hand without children is skipped here and retried on the next call.
            if (!m_leftControllerLinked && SDKSetup.modelAliasLeftController.transform.childCount > 0)
            {
                var leftController = SDKSetup.modelAliasLeftController.transform.GetChild(0);
                _trySetRenderQueue(SDKSetup.modelAliasLeftController.transform);
                TooltipHelperLeft.ActiveFollower = leftController.gameObject;
                TooltipHelperLeft.Tooltips.ResetTooltip();
                m_leftControllerLinked = true;
            }
            if (!m_rightControllerLinked && SDKSetup.modelAliasRightController.transform.childCount > 0)
            {
                var rightController = SDKSetup.modelAliasRightController.transform.GetChild(0);
                _trySetRenderQueue(SDKSetup.modelAliasRightController.transform);
                TooltipHelperRight.ActiveFollower = rightController.gameObject;
                TooltipHelperRight.Tooltips.ResetTooltip();
                m_rightControllerLinked = true;
            }
        }

        private void _trySetRenderQueue(Transform controller)
        {
            // Only the direct children of the given transform are checked; reading .material gives
            // each renderer its own material instance before its queue is changed.
            for (int i = 0; i < controller.childCount; i++)
            {
                var mesh = controller.GetChild(i).GetComponent<SkinnedMeshRenderer>();
                if (mesh)
                {
                    mesh.material.renderQueue = 2500;
                }
            }
        }

        public void ToggleTooltips(bool enabled)
        {
            TooltipHelperLeft.gameObject.SetActive(enabled);
            TooltipHelperRight.gameObject.SetActive(enabled);
            if (enabled)
            {
                this._tryLinkTooltips();
                TooltipHelperLeft.Tooltips.ResetTooltip();
                TooltipHelperRight.Tooltips.ResetTooltip();
            }
        }

        public void SetNormalTipLines()
        {
            TooltipHelperLeft.SetNormalLineWidth();
            TooltipHelperRight.SetNormalLineWidth();
        }

        public void SetScaledViewLines()
        {
            TooltipHelperLeft.SetScaledViewLineWidth();
            TooltipHelperRight.SetScaledViewLineWidth();
        }

        public void SwitchTooltips(TooltipLayouts layout, ControllerSetup.PointerMode mode)
        {
            if (BootstrapMainUI.Instance.isVRMode)
            {
                this._tryLinkTooltips();
                // Any pointer mode other than Normal counts as teleport mode. In Normal mode the
                // left helper gets the right-hand data and the right helper the left-hand data;
                // teleport mode gives each helper its own hand's data.
                var teleportMode = mode != ControllerSetup.PointerMode.Normal;
                TooltipHelperLeft.SetTooltipsForState(this._getTooltipData(!teleportMode, layout));
                TooltipHelperRight.SetTooltipsForState(this._getTooltipData(teleportMode, layout));
            }
        }

        private ControllerTooltipData _getTooltipData(bool right, TooltipLayouts layout)
        {
            switch (layout)
            {
                case TooltipLayouts.Realm:
                    return right ? this.RealmRightData : RealmLeftData;
                case TooltipLayouts.Spectator:
                    return right ? this.SpectatorRightData : this.SpectatorLeftData;
                case TooltipLayouts.Player:
                    return right ? this.PlayerRightData : PlayerLeftData;
                // An unknown layout falls back to the player left-hand data whichever hand is
                // asked for.
                default:
                    return PlayerLeftData;
            }
        }

        public void ShowPlayerRigArrow()
        {
            if (this.m_playerRigArrow != null)
            {
                this.m_playerRigArrow.SetActive(true);
            }
        }

        public void HidePlayerRigArrow()
        {
            if (this.m_playerRigArrow != null)
            {
                this.m_playerRigArrow.SetActive(false);
            }
        }

        private void _onFadeComplete()
        {
            this.m_fadeComplete = true;
        }

        public void Start()
        {
            Debug.Log("#vrrig# Start:" + base.transform.position);
        }

        public void Update()
        {
            // Fades start here instead of in FadeIn and FadeOut, so a request stays pending until
            // a frame in which the fader exists.
            if (this.m_fadeIn && this.m_fader)
            {
                this.m_fadeIn = false;
                this.m_fadeComplete = false;
                this.m_fader.FadeIn(this.DefaultFadeDuration, false, false);
            }
            else if (this.m_fadeOut && this.m_fader)
            {
                this.m_fadeOut = false;
                this.m_fadeComplete = false;
                this.m_fader.FadeOut(this.DefaultFadeDuration, false, false);
            }
        }

        public void FadeIn(float duration = 0.5f)
        {
            // Every call overwrites DefaultFadeDuration, including the inspector value, with this
            // duration, or with 0.5 if none is passed.
            this.DefaultFadeDuration = duration;
            Debug.Log("#vrrig# FadeIn duration:" + duration);
            this.m_fadeIn = true;
            this.m_fadeOut = false;
        }

        public void FadeOut(float duration = 0.5f)
        {
            this.DefaultFadeDuration = duration;
            Debug.Log("#vrrig# FadeOut duration" + duration);
            this.m_fadeIn = false;
            this.m_fadeOut = true;
        }

        public bool IsDoneFading()
        {
            // Between a FadeIn or FadeOut call and the next Update this can still return true from
            // an earlier fade, because the flag is only cleared when Update starts the new fade.
            return this.m_fadeComplete;
        }

        public enum TooltipLayouts
        {
            Realm,
            Spectator,
            Player
        }
    }
}
