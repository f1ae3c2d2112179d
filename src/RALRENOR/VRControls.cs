using System;
using UnityEngine;
using System.Collections.Generic;


namespace RALRENOR
{
    /// <summary>
    /// Tracks "start" input for each controller platform, and records where the head sits inside
    /// the rig (CameraDelta) so the rig can later be moved to put the head at a chosen point.
    /// </summary>
    public class VRControls : MonoBehaviour
    {
        public Boolean EnableResetView { get; set; }
        
        public float TouchpadThreshold = 0.2f;
        public float TouchpadPressThreshold = 0.5f;
        public float TouchpadRotateThresholdVive = 0.5f;
        public float ControllerTriggerThreshold = 0.5f;
        
        /// <summary>
        /// Static copies of the instance thresholds, so code without a reference can read them.
        /// Update refreshes them every frame, and until the first Update they hold these defaults.
        /// </summary>
        public static float s_TouchpadThreshold = 0.2f;
        public static float s_TouchpadPressThreshold = 0.5f;
        public static float s_TouchpadRotateThresholdVive = 0.5f;

        public ControllerSetup.ControllerPlatform m_controllerPlatform;
   
        
        private VRRig m_cameraController;
        
        private Boolean m_hasResetCamera = false;
        
        private Vector3 m_cameraCenterDelta = Vector3.zero;

        private float m_timeUntilReset = .5f;
        
        public Vector3 CameraDelta {
            get { return m_cameraCenterDelta; }
            set { m_cameraCenterDelta = value; }
        }
        
        private Boolean m_isEnabled = true;
        
        private VRTK.VRTK_ControllerEvents m_leftEvents;
        private VRTK.VRTK_ControllerEvents m_rightEvents;
        
        /// <summary>
        /// Built once, because IsStartPressed scans every KeyCode (mouse and joystick buttons
        /// included) on each call.
        /// </summary>
        private KeyCode[] m_keyCodeValues = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        public void Awake()
        {
            m_cameraController = GetComponent<VRRig>();

            // The keyboard platform has no VRTK controllers, so both event references stay null.
            // IsStartPressed never reaches _inputPressCheck on this platform.
            if(m_controllerPlatform == ControllerSetup.ControllerPlatform.NonVRKeyboard)
                return;
            
            m_leftEvents = VRTK.VRTK_SDKManager.instance.scriptAliasLeftController.GetComponent<VRTK.VRTK_ControllerEvents>();
            m_rightEvents = VRTK.VRTK_SDKManager.instance.scriptAliasRightController.GetComponent<VRTK.VRTK_ControllerEvents>();
        }

        public void Update()
        {
            if(!m_isEnabled)
                return;
            
            
            // Fires only on the frame the countdown crosses zero. With 0.5 s at 60 fps that is the
            // 30th frame.
            if (m_timeUntilReset > 0 && m_timeUntilReset - Time.deltaTime <= 0)
            {
                ResetCamera();
                // From here the timer only goes negative, so this delayed reset runs once. It
                // comes after the reset done on the first Update.
                m_timeUntilReset = 0;
            }

            m_timeUntilReset -= Time.deltaTime;


            if (!m_hasResetCamera)
            {
                ResetCamera();
                m_hasResetCamera = true;
            }
            
            // Copied every frame so inspector edits reach the static copies.
            s_TouchpadThreshold = TouchpadThreshold;
            s_TouchpadPressThreshold = TouchpadPressThreshold;
            s_TouchpadRotateThresholdVive = TouchpadRotateThresholdVive;
        }
        
        /// <summary>
        /// Method for checking if any input has been pressed
        /// </summary>
        /// <returns>Boolean, true if a button or key is pressed</returns>

        public Boolean IsStartPressed() {
            switch (m_controllerPlatform)
            {
                case ControllerSetup.ControllerPlatform.NonVRKeyboard:
                case ControllerSetup.ControllerPlatform.Simulator:
                    // GetKeyDown is true only on the frame the key goes down, so a held key does
                    // not count again.
                    foreach (var keyCodeValue in m_keyCodeValues) {
                        if (Input.GetKeyDown(keyCodeValue)) {
                            return true;
                        }
                    }

                    break;
                case ControllerSetup.ControllerPlatform.Oculus:
                    if (GamepadInputHelper.IsAnyButtonPressed())
                        return true;

                    return _inputPressCheck();
                case ControllerSetup.ControllerPlatform.SteamVR:
                    return _inputPressCheck();
            }
            return false;
        }
        
        private Boolean _inputPressCheck()
        {
            // Unlike the keyboard branch, these are held states, true on every frame while a
            // button stays down. Both event references must have been set in Awake.
            return m_leftEvents.startMenuPressed || m_leftEvents.buttonOnePressed || m_leftEvents.buttonTwoPressed || m_leftEvents.gripPressed || m_leftEvents.touchpadPressed || m_leftEvents.touchpadTwoPressed || m_leftEvents.triggerPressed ||
                   m_rightEvents.startMenuPressed || m_rightEvents.buttonOnePressed || m_rightEvents.buttonTwoPressed || m_rightEvents.gripPressed || m_rightEvents.touchpadPressed || m_rightEvents.touchpadTwoPressed || m_rightEvents.triggerPressed || _anyControllerInputPressed();
        }

        /// <summary>
        ///  A function which goes through a list of known controller inputs and returns true if one of them is pressed
        /// </summary>
        /// <returns>Boolean if an input is pressed</returns>

        private Boolean _anyControllerInputPressed()
        {

            // Each name must be defined in the Unity Input Manager, since Input.GetButton throws
            // ArgumentException for an unknown button.
            string[] buttonNames = {"SubmitOculus", "Fire2", "Jump", "RightBumper", "LeftBumper", "Start", "Select" };

            foreach (var buttonName in buttonNames)
            {
                if (Input.GetButton(buttonName))
                    return true;
            }

            // The comparison is strict, so an axis exactly at the threshold is not a press. Both
            // axis names must also be defined.
            bool rightTriggerPressed = Input.GetAxis("RightTrigger") > ControllerTriggerThreshold;
            bool leftTriggerPressed = Input.GetAxis("LeftTrigger") > ControllerTriggerThreshold;

            return rightTriggerPressed || leftTriggerPressed;
        }

        /// <summary>
        /// A function that resets the camera to the center of the tracking area
        /// </summary>   
        public void ResetCamera()
        {
            // Needs a camera tagged MainCamera.
            var centerEyePosition = Camera.main.transform.position;
            var trackingSpaceEyePosition = m_cameraController.transform.position;
            
            Vector3 cameraOffset = centerEyePosition - trackingSpaceEyePosition;
            // Undoes only the rig's rotation, so the offset stays valid when the rig turns.
            // Example: rig yawed 90°, head 1 m along world +x gives a delta of (0,0,1).
            cameraOffset = Quaternion.Inverse(m_cameraController.transform.rotation) * cameraOffset;

            CameraDelta = cameraOffset;
        }

        /// <summary>
        ///     Method to position the camera (body) of the player in a fixed positions such as a wayshrine teleport location
        /// </summary>
        /// <param name="wantedPos">The target position which the player is to move to</param>
        public void PositionCameraWithinTrackingSpace(Vector3 wantedPos)
        {
            // The inverse of ResetCamera: the head, height included, lands on wantedPos. Example:
            // wantedPos (10,0,5) and world delta (0,0,1) put the rig at (10,0,4). It is only as
            // accurate as the last reset.
            Vector3 wantedPlayerPos = wantedPos - m_cameraController.transform.rotation * CameraDelta;
            m_cameraController.transform.position = wantedPlayerPos;
        }
        
        /// <summary>
        /// A method for printing debugging information about our transformations
        /// </summary>
        /// <param name="header">A string name which is printed on the first line so the prints can be differentiated</param>
        [System.Diagnostics.Conditional("DEBUG")]
        private void _printTransforms(string header)
        {
            Transform currTransform = Camera.main.transform;
            
            //we first build the hierarchy into a list, since we're going from the head up we can't go 'down' the hierarchy 
            //while we're in the traversal loop.
            var transforms = new List<Transform>();
            // Unity's implicit bool ends the walk once the root's null parent is reached.
            while (currTransform)
            {
                transforms.Add(currTransform);
                currTransform = currTransform.parent;
            }

            string result = header;
            // Walked in reverse so the root comes first and the camera last.
            for (int i = transforms.Count - 1; i >= 0; --i)
            {
                Transform transform = transforms[i];
                result += " " + _transformString(transform) + "\n";
            }
        }

        private static string _transformString(Transform t)
        {
            // ry is the world yaw in degrees.
            return $"{t.name} " +
                   $"wpos:{t.position} " +
                   $"lpos:{t.localPosition} " +
                   $"ry:{t.rotation.eulerAngles.y}";
        }
    }
}
