/*
 * Drives a spectator's camera and hand pointers each frame from whichever input platform is
 * active. After the base update, Update decides whether the fly camera is on; without VR it runs
 * camera transitions, mouse look and camera lock, and with VR it reads turn, in/out, strafe and
 * height input, turns the rig about the head, moves it along the chosen forward direction and
 * swaps between straight and teleport pointers. The input readers store per-frame amounts in
 * fields that _rotateAroundPlayer and _updatePosition consume later in the same Update, so the
 * readers must run first. Init must run before the first VR Update, since it picks the object
 * whose facing defines forward.
 */
using FORGE3D;
using System;
using RALRENOR;
using UnityEngine;

public class SpectatorControllerLogic : ControllerLogic
{
    #region Forward Control
    /// <summary>
    /// Numeric order matters: RefreshForwardControl casts the profile's stored integer straight to
    /// this enum, so 0 is GroundArrow through 3 RightHand, and reordering the values changes what
    /// saved settings mean.
    /// </summary>
    public enum ForwardDirControl
    {
        GroundArrow,
        FacingDirection,
        LeftHand,
        RightHand,
    }
    #endregion

    /// <summary>
    /// True while the pointers are in bezier (teleport) form; it lets _switchToTelport and
    /// _switchToPoint reconfigure pointers only when the mode changes instead of on every frame.
    /// </summary>
    private bool m_TeleportMode;

    #region Variables
    /// <summary>
    /// Forward/backward distance for this frame, rebuilt from zero by _updateInOut and turned into
    /// a world offset by _updatePosition; it already includes Time.deltaTime, so it is a distance,
    /// not a speed.
    /// </summary>
    private float m_cameraMoveDelta = 0;
    /// <summary>
    /// Sideways distance for this frame, produced by _updateStrafe and consumed by _updatePosition
    /// in the same way.
    /// </summary>
    private float m_cameraStrafeDelta = 0;

    /// <summary>
    /// For directional movement, sometimes the LeftHandPointerAnchor is not pointed in the direction the user expects
    /// </summary>
    private GameObject m_forwardMovementControl = null;

    /// <summary>
    /// World position of the center eye captured just before the rig turns, so
    /// _checkForPlayerAfterRotation can shift the rig back by however far the head moved.
    /// </summary>
    private Vector3 m_playerHeadPositionBeforeRotation;
    #endregion

    #region Operations
    protected override void _initNonVRCamera()
    {
        base._initNonVRCamera();
        _decideEnableFlyCam();
    }

    /// <summary>
    /// Applies the teleport pointer settings and picks the forward object once at startup; without
    /// RefreshForwardControl here, _updatePosition would have no object to read forward from.
    /// </summary>
    public override void Init(Player player)
    {
        base.Init(player);
        _setBezierPointerDefault();
        RefreshForwardControl();
    }

    public override void SetDefaults()
    {
        _decideEnableFlyCam();
    }

    /// <summary>
    /// Turns the fly camera on for a spectator with no seat, outside main gameplay and with no
    /// camera lock, and off during main gameplay or a camera transition. Does nothing when the
    /// camera controller has no FlyCamController. Called at non-VR camera init, from SetDefaults
    /// and on every Update.
    /// </summary>
    private void _decideEnableFlyCam()
    {
        var flyCam = m_cameraController.GetComponent<FlyCamController>();
        if (flyCam == null)
            return;

        if (!m_player.GetIsSeatAssigned()
            && m_player.State != Player.PlayerState.MainGameplay
            && m_player.CameraLock == null)
        {
            flyCam.enabled = true;
            return;
        }

        // Example: a seated player outside main gameplay and not transitioning fails both tests,
        // so the fly camera keeps whatever state it already had.
        if ((m_player.State == Player.PlayerState.MainGameplay || IsTransitioning()))
        {
            flyCam.enabled = false;
        }
    }
    #endregion

    #region Controller Events
    /// <summary>
    /// In gaze mode on any platform but keyboard, a controller submit or right trigger counts as
    /// select before the per-platform check. A false result there falls through to the platform
    /// switch, so both sources are accepted.
    /// </summary>
    public override bool IsSelectPressed()
    {
        // Keyboard and mouse emulating gaze can call for gaze mode selecting
        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            // An unfocused application reads the gamepad through GamepadInputHelper; a focused one
            // uses Unity's Input axes and buttons.
            if (!Application.isFocused)
            {
                if (GamepadInputHelper.IsActionPressed())
                    return true;
            }
            else
            {
                float triggerValue = Input.GetAxis("RightTrigger");
                if (Input.GetButton("SubmitOculus") ||
                    triggerValue >= ControllerLogic.CONTROLLER_TRIGGER_THRESHOLD)
                    return true;
            }
        }

        switch (m_controllerPlatform)
        {
            case ControllerSetup.ControllerPlatform.NonVRKeyboard:
                return Input.GetMouseButton(0);
            case ControllerSetup.ControllerPlatform.NonVRJoypad:
                return false;
            case ControllerSetup.ControllerPlatform.Oculus:
                // On Oculus, button one on either hand or the right trigger selects; SteamVR
                // accepts only the right trigger.
                return m_leftEvents.buttonOnePressed || m_rightEvents.buttonOnePressed || m_rightEvents.triggerPressed;
            case ControllerSetup.ControllerPlatform.SteamVR:
                return m_rightEvents.triggerPressed;
            case ControllerSetup.ControllerPlatform.Simulator:
                return Input.GetMouseButton(0);
            default:
                return false;
        }
    }

    /// <summary>
    /// Always false in spectator mode; spectator presses are reported through
    /// IsSpectatorActionPressed instead.
    /// </summary>
    public override bool IsActionPressed()
    {
        return false;
    }

    /// <summary>
    /// Same checks as IsSelectPressed, except that it returns false while this logic is disabled
    /// and, in gaze mode, the right bumper also counts.
    /// </summary>
    public override bool IsSpectatorActionPressed()
    {
        if (!Enabled)
            return false;

        // Keyboard and mouse emulating gaze can call for gaze mode selecting
        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            if (!Application.isFocused)
            {
                if (GamepadInputHelper.IsActionPressed())
                    return true;
            }
            else
            {
                float triggerValue = Input.GetAxis("RightTrigger");
                if (Input.GetButton("SubmitOculus") ||
                    Input.GetButton("RightBumper") ||
                    triggerValue >= ControllerLogic.CONTROLLER_TRIGGER_THRESHOLD)
                    return true;
            }
        }

        switch (m_controllerPlatform)
        {
            case ControllerSetup.ControllerPlatform.NonVRKeyboard:
                return Input.GetMouseButton(0);
            case ControllerSetup.ControllerPlatform.NonVRJoypad:
                return false;
            case ControllerSetup.ControllerPlatform.Oculus:
                return m_leftEvents.buttonOnePressed || m_rightEvents.buttonOnePressed || m_rightEvents.triggerPressed;
            case ControllerSetup.ControllerPlatform.SteamVR:
                return m_rightEvents.triggerPressed;
            case ControllerSetup.ControllerPlatform.Simulator:
                return Input.GetMouseButton(0);
            default:
                return false;
        }
    }

    /// <summary>
    /// Only buttons not used for movement count: on SteamVR the touchpad drives turning, height and
    /// movement, so just the trigger and buttons one and two on each hand are checked. Every other
    /// platform reports false.
    /// </summary>
    public override bool IsSpectatorAnyNonMovementPressed()
    {
        switch (m_controllerPlatform)
        {
            case ControllerSetup.ControllerPlatform.Oculus:
                return m_rightEvents.AnyButtonPressed() || m_leftEvents.AnyButtonPressed();
            case ControllerSetup.ControllerPlatform.SteamVR:
                bool rightTriggerPress = m_rightEvents.triggerPressed;
                bool rightButtonOnePressed = m_rightEvents.buttonOnePressed;
                bool rightButtonTwoPressed = m_rightEvents.buttonTwoPressed;
                bool leftTriggerPress = m_leftEvents.triggerPressed;
                bool leftButtonOnePressed = m_leftEvents.buttonOnePressed;
                bool leftButtonTwoPressed = m_leftEvents.buttonTwoPressed;
                return rightTriggerPress || rightButtonOnePressed || rightButtonTwoPressed || leftTriggerPress || leftButtonOnePressed || leftButtonTwoPressed;
            default:
                return false;
        }
    }

    /// <summary>
    /// Always false in spectator mode.
    /// </summary>
    public override bool IsChooserWidgetSelected()
    {
        return false;
    }
    #endregion

    #region SquirmishControllers
    /// <summary>
    /// Always false in spectator mode.
    /// </summary>
    public override bool IsRightStickPressed(StickButtons dir)
    {
        return false;
    }
    #endregion

    #region Update
    /// <summary>
    /// Disabled logic skips even base.Update. Without VR, a running camera transition owns the
    /// camera and returns before mouse look and camera lock. With VR, motion input is read first so
    /// the turn and move amounts are current when rotation and position are applied; rotation runs
    /// before position, and both are skipped when there are no VRControls.
    /// </summary>
    public override void Update()
    {
        if (!Enabled)
            return;

        base.Update();
        _decideEnableFlyCam();

        if (m_cameraController.DisableVR)
        {
            if (IsTransitioning())
            {
                _updateCameraTransition(m_cameraController);
                return;
            }
            else
            {
                _updateNonVRMouse();
            }

            if (!MouseLookButtonPressed())
            {
                _updateCameraLock(m_cameraController, 0.01f);
            }
        }
        else
        {
            this._updateMotion();
            if (m_cameraController.VRControls != null)
            {
                this._updateRotation();
                this._updatePosition();
            }

            this._updateTeleport();
        }
    }

    /// <summary>
    /// If m_cameraCooldownTimer > 0 then only in/out and height will work
    /// The other motion will be ignored
    /// </summary>
    public void _updateMotion()
    {
        if (!Enabled)
            return;

        //update the motion amount
        float camSpeed = m_cameraController.CameraTurnSpeed;

        // Without a current profile, turning falls back to a 0.25 cooldown and no orbit step,
        // which means smooth turning at the camera's turn speed.
        PlayerProfile playerProfile = PlayerProfile.CurrentPlayer;
        float tableOrbitCooldown = 0.25f;
        float tableOrbit = 0f;
        if (playerProfile != null)
        {
            tableOrbitCooldown = playerProfile.ComfortSettings.TableOrbitCooldown;
            tableOrbit = playerProfile.ComfortSettings.TableOrbit;
        }

        // In/out, strafe and height are read every frame whatever the cooldown; only turning is
        // gated by it.
        _updateInOut(m_cameraController.CameraInOutSpeed, tableOrbitCooldown);
        _updateStrafe(m_cameraController.CameraInOutSpeed, tableOrbitCooldown);
        _updateHeight(m_cameraController.CameraUpDownSpeed, tableOrbitCooldown);
        // A positive TableOrbit switches turning to fixed steps: each accepted press adds the
        // orbit amount to the angle and restarts the cooldown, and turns are ignored until
        // m_cameraCooldownTimer is no longer above zero. Example: TableOrbit 30 with the dpad held
        // gives a 30 degree turn, then nothing until the timer runs out.
        if (tableOrbit > 0)
        {
            camSpeed = tableOrbit;

            if (m_cameraCooldownTimer > 0)
                return;
        }

        _updateTurn(camSpeed, tableOrbitCooldown);
    }

    private void _updateTurn(float camSpeed, float tableOrbitCooldown)
    {
        if (!Enabled)
            return;

        // Stop all kinds of motion if we don't have a valid camera controller
        if (m_cameraController.VRControls == null)
            return;

        // Gaze input and platform input both add into delta, so two sources held together sum. The
        // result is added once per call with no Time.deltaTime factor, so the amount is per call,
        // not per second.
        float delta = 0;
        bool buttonPress = false;
        this.CurrCameraAngle = 0;

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            float horizontalRightAnalog = Input.GetAxis("HorizontalRightAnalog");
            if (!Application.isFocused)
            {
                // When unfocused, the right stick from GamepadInputHelper replaces the Input axis
                // value read just above.
                var direction = GamepadInputHelper.Get(GamepadInputHelper.GamepadAxis2D.AXIS_RIGHT_ANALOG);
                horizontalRightAnalog = direction.x;
            }
            if (Mathf.Abs(horizontalRightAnalog) > VRControls.s_TouchpadThreshold)
            {
                delta += camSpeed * horizontalRightAnalog * m_cameraController.CameraMotionDampener;
                buttonPress = true;
            }
        }

        switch (m_controllerPlatform)
        {
            case ControllerSetup.ControllerPlatform.NonVRKeyboard:
            case ControllerSetup.ControllerPlatform.NonVRJoypad:
                break;
            case ControllerSetup.ControllerPlatform.Oculus:
                // Dpad left and right turn by a full camSpeed with no dampener, while the right
                // thumbstick's x scales camSpeed by deflection and CameraMotionDampener. Example:
                // camSpeed 2, x 0.5 and dampener 0.8 add 0.8 to delta.
                if (OVRInput.Get(OVRInput.Button.DpadLeft, OVRInput.Controller.Active))
                {
                    delta += camSpeed;
                    buttonPress = true;
                }
                if (OVRInput.Get(OVRInput.Button.DpadRight, OVRInput.Controller.Active))
                {
                    delta -= camSpeed;
                    buttonPress = true;
                }
                float horizontalRight = m_rightEvents.GetTouchpadAxis().x;
                if (Mathf.Abs(horizontalRight) > VRControls.s_TouchpadThreshold)
                {
                    delta += camSpeed * horizontalRight * m_cameraController.CameraMotionDampener;
                    buttonPress = true;
                }
                break;
            case ControllerSetup.ControllerPlatform.SteamVR:
                // On SteamVR the touchpad must be pressed, and it uses its own Vive rotate
                // threshold instead of the general touchpad threshold.
                if (m_rightEvents.touchpadPressed)
                {
                    var horizontal = m_rightEvents.GetTouchpadAxis().x;
                    if (Mathf.Abs(horizontal) > VRControls.s_TouchpadRotateThresholdVive)
                    {
                        delta += camSpeed * horizontal * m_cameraController.CameraMotionDampener;
                        buttonPress = true;
                    }
                }
                break;
            case ControllerSetup.ControllerPlatform.Simulator:
                break;
        }

        // m_cameraAngleDelta is a running total that _rotateAroundPlayer applies as an absolute
        // rotation; any accepted press restarts the cooldown.
        if (buttonPress)
        {
            m_cameraAngleDelta += delta;
            m_cameraCooldownTimer = tableOrbitCooldown;
        }
    }

    /// <summary>
    /// The order is required: the head position is saved, the rig is rotated, then the rig is moved
    /// back by the head's displacement, so the view turns about the player's head instead of the
    /// rig origin.
    /// </summary>
    private void _updateRotation()
    {
        if (!Enabled)
            return;

        this._checkForPlayerBeforeRotation();
        this._rotateAroundPlayer();
        this._checkForPlayerAfterRotation();
    }

    /// <summary>
    /// Moves the rig horizontally by this frame's in/out and strafe amounts along the forward
    /// object's axes, and sets its height to CameraHeight, never below the floor plus the player
    /// height.
    /// </summary>
    private void _updatePosition()
    {
        if (!Enabled)
            return;

        //get the forward vector for where the pad is positioned in the world
        Vector3 forwardNormalized = m_forwardMovementControl.transform.forward;//Use this to change the direction from the facing direction of the player, for the desired control
        forwardNormalized.Normalize();
        forwardNormalized = forwardNormalized * m_cameraMoveDelta;

        // Flattened after scaling, so a tilted forward object gives a shorter step: pointing 60
        // degrees downward leaves a horizontal length of cos 60 = 0.5, which halves in/out speed.
        forwardNormalized.y = 0;//For all

        //get the horizontal vector for where the pad is positioned in the world
        Vector3 rightNormalized = m_forwardMovementControl.transform.right;
        rightNormalized.Normalize();
        rightNormalized *= m_cameraStrafeDelta;

        // Clamp example: a floor at 0 and PlayerHeight 1.7 lift any CameraHeight below 1.7 up to
        // 1.7 before the new position is built.
        float floorPosition = GetFloorPosition() + BootstrapMainUI.Instance.CameraRig.PlayerHeight;
        if (m_cameraController.CameraHeight < floorPosition)
        {
            m_cameraController.CameraHeight = floorPosition;
        }

        // Y comes from CameraHeight rather than the current transform, so height changes made by
        // _updateHeight take effect here.
        Vector3 newPosition = new Vector3(m_cameraController.transform.position.x, m_cameraController.CameraHeight, m_cameraController.transform.position.z);
        newPosition += forwardNormalized;
        newPosition += rightNormalized;

        m_cameraController.transform.position = newPosition;
    }

    /// <summary>
    /// Overridable; whatever an override stores, it must capture the head position before
    /// _rotateAroundPlayer changes the rig.
    /// </summary>
    protected virtual void _checkForPlayerBeforeRotation()
    {
        m_playerHeadPositionBeforeRotation = m_controllerSetup.CenterEye.transform.position;
    }

    private void _rotateAroundPlayer()
    {
        // playerOrientation holds only the head's local yaw, and a yaw leaves Vector3.up
        // unchanged, so the axis is straight up. The result replaces the rig's local rotation
        // outright with the total angle rather than adding to it.
        Quaternion playerOrientation = Quaternion.Euler(new Vector3(0, m_controllerSetup.CenterEye.transform.localRotation.eulerAngles.y, 0));
        Quaternion additionalTurn = Quaternion.AngleAxis(m_cameraAngleDelta, playerOrientation * Vector3.up);
        m_cameraController.transform.localRotation = additionalTurn;
    }

    protected virtual void _checkForPlayerAfterRotation()
    {
        // Example: if rotating moved the head from (1,0,0) to (0,0,1), the rig shifts by (1,0,-1),
        // putting the head back at (1,0,0).
        m_cameraController.transform.position += (m_playerHeadPositionBeforeRotation - m_controllerSetup.CenterEye.transform.position);
    }

    private void _updateHeight(float camSpeed, float tableOrbitCooldown)
    {
        if (!Enabled)
            return;

        // Stop all kinds of motion if we don't have a valid camera controller
        if (m_cameraController.VRControls == null)
            return;

        float deltaMove = 0;
        bool buttonPress = false;

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            float verticalRightAnalog = Input.GetAxis("VerticalRightAnalog");
            if (!Application.isFocused)
            {
                var direction = GamepadInputHelper.Get(GamepadInputHelper.GamepadAxis2D.AXIS_RIGHT_ANALOG);
                verticalRightAnalog = direction.y;
            }
            if (Mathf.Abs(verticalRightAnalog) > VRControls.s_TouchpadThreshold)
            {
                deltaMove += camSpeed * verticalRightAnalog * m_cameraController.CameraMotionDampener;
                buttonPress = true;
            }
        }

        switch (m_controllerPlatform)
        {
            case ControllerSetup.ControllerPlatform.NonVRKeyboard:
                if (Input.GetKey(KeyCode.E) || Input.GetKey(KeyCode.UpArrow))
                {
                    deltaMove += camSpeed;
                    buttonPress = true;
                }
                if (Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.DownArrow))
                {
                    deltaMove -= camSpeed;
                    buttonPress = true;
                }
                break;
            case ControllerSetup.ControllerPlatform.NonVRJoypad:
                if (Mathf.Abs(Input.GetAxis("VerticalJoypad")) > VRControls.s_TouchpadThreshold)
                {
                    deltaMove += camSpeed * Input.GetAxis("VerticalJoypad");
                    buttonPress = true;
                }
                break;
            case ControllerSetup.ControllerPlatform.Oculus:
                if (OVRInput.Get(OVRInput.Button.DpadUp, OVRInput.Controller.Active))
                {
                    deltaMove += camSpeed;
                    buttonPress = true;
                }
                if (OVRInput.Get(OVRInput.Button.DpadDown, OVRInput.Controller.Active))
                {
                    deltaMove -= camSpeed;
                    buttonPress = true;
                }
                float horizontalRight = m_rightEvents.GetTouchpadAxis().x;
                float verticalRightMode = m_rightEvents.GetTouchpadAxis().y;
                // The vertical touchpad changes height only while its x stays under the threshold,
                // so a sideways push used for turning does not also raise or lower the camera.
                if (Mathf.Abs(verticalRightMode) > VRControls.s_TouchpadThreshold && Mathf.Abs(horizontalRight) < VRControls.s_TouchpadThreshold)
                {
                    deltaMove += camSpeed * verticalRightMode * m_cameraController.CameraMotionDampener;
                    buttonPress = true;
                }
                break;
            case ControllerSetup.ControllerPlatform.SteamVR:
                if (m_rightEvents.touchpadPressed)
                {
                    var horizontalRightMode = m_rightEvents.GetTouchpadAxis().x;
                    var verticalRightMode2 = m_rightEvents.GetTouchpadAxis().y;
                    if (Mathf.Abs(verticalRightMode2) > VRControls.s_TouchpadThreshold && Mathf.Abs(horizontalRightMode) < VRControls.s_TouchpadThreshold)
                    {
                        deltaMove += camSpeed * verticalRightMode2 * m_cameraController.CameraMotionDampener;
                        buttonPress = true;
                    }
                }
                break;
            case ControllerSetup.ControllerPlatform.Simulator:
                break;
        }

        if (buttonPress)
        {
            // Unlike turning, height is scaled by the movement factor and Time.deltaTime, making
            // it a per-second rate. Example: camSpeed 2, factor 1 and 0.02 s per frame raise
            // CameraHeight by 0.04 each frame the dpad is held up.
            m_cameraController.CameraHeight += deltaMove * ScaledViewManager.Instance.GetMovementFactor() * Time.deltaTime;
        }
    }

    private void _updateInOut(float camSpeed, float tableOrbitCooldown)
    {
        if (!Enabled)
            return;

        //only update the magnitude, the direction will be handled during update position
        float deltaMove = 0;
        bool buttonPress = false;
        // Reset on every call, so forward movement stops on the first frame nothing is pressed.
        m_cameraMoveDelta = 0;

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            float verticalJoypad = Input.GetAxis("VerticalJoypad");
            if (!Application.isFocused)
            {
                var direction = GamepadInputHelper.Get(GamepadInputHelper.GamepadAxis2D.AXIS_LEFT_ANALOG);
                verticalJoypad = direction.y;
            }
            if (Mathf.Abs(verticalJoypad) > VRControls.s_TouchpadThreshold)
            {
                deltaMove = camSpeed * verticalJoypad * m_cameraController.CameraMotionDampener;
                buttonPress = true;
            }
        }

        // Stick and touchpad cases assign deltaMove rather than add to it, so a platform reading
        // above threshold replaces the gaze-mode stick value; keyboard keys add, and holding
        // forward and backward together cancels to zero.
        switch (m_controllerPlatform)
        {
            case ControllerSetup.ControllerPlatform.NonVRKeyboard:
                // Keyboard directions come from the user's key mapping rather than fixed keys,
                // unlike height, which uses E/Q and the arrow keys.
                if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveForward)))
                {
                    deltaMove -= camSpeed;
                    buttonPress = true;
                }
                if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveBackward)))
                {
                    deltaMove += camSpeed;
                    buttonPress = true;
                }
                break;
            case ControllerSetup.ControllerPlatform.NonVRJoypad:
                if (Mathf.Abs(Input.GetAxis("VerticalJoypad")) > VRControls.s_TouchpadThreshold)
                {
                    deltaMove = camSpeed * Input.GetAxis("VerticalJoypad");
                    buttonPress = true;
                }
                break;
            case ControllerSetup.ControllerPlatform.Oculus:
                float verticalLeft = m_leftEvents.GetTouchpadAxis().y;
                // Left-hand movement uses the press threshold, not the general touchpad threshold
                // used for turning and height.
                if (Mathf.Abs(verticalLeft) > VRControls.s_TouchpadPressThreshold)
                {
                    deltaMove = camSpeed * verticalLeft * m_cameraController.CameraMotionDampener;
                    buttonPress = true;
                }
                break;
            case ControllerSetup.ControllerPlatform.SteamVR:
                if (m_leftEvents.touchpadPressed)
                {
                    var verticalLeftMode = m_leftEvents.GetTouchpadAxis().y;
                    if (Mathf.Abs(verticalLeftMode) > VRControls.s_TouchpadPressThreshold)
                    {
                        deltaMove = camSpeed * verticalLeftMode * m_cameraController.CameraMotionDampener;
                        buttonPress = true;
                    }
                }
                break;
            case ControllerSetup.ControllerPlatform.Simulator:
                break;
        }

        // Example: camSpeed 3, stick y 0.5, dampener 1, factor 1 and a 0.02 s frame give
        // m_cameraMoveDelta 0.03 for _updatePosition to apply.
        if (buttonPress)
            m_cameraMoveDelta += deltaMove * ScaledViewManager.Instance.GetMovementFactor() * Time.deltaTime;
    }

    private void _updateStrafe(float camSpeed, float tableOrbitCooldown)
    {
        if (!Enabled)
            return;

        //only update the magnitude, the direction will be handled during update position
        float deltaMove = 0;
        bool buttonPress = false;
        // Same scheme as _updateInOut, except that every source adds into deltaMove, so gaze and
        // platform input sum.
        m_cameraStrafeDelta = 0;

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            float horizontalJoypad = Input.GetAxis("HorizontalJoypad");
            if (!Application.isFocused)
            {
                var direction = GamepadInputHelper.Get(GamepadInputHelper.GamepadAxis2D.AXIS_LEFT_ANALOG);
                horizontalJoypad = direction.x;
            }
            if (Mathf.Abs(horizontalJoypad) > VRControls.s_TouchpadThreshold)
            {
                deltaMove += camSpeed * horizontalJoypad * m_cameraController.CameraMotionDampener;
                buttonPress = true;
            }
        }

        switch (m_controllerPlatform)
        {
            case ControllerSetup.ControllerPlatform.NonVRKeyboard:
                if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveLeft)))
                {
                    deltaMove -= camSpeed;
                    buttonPress = true;
                }
                if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveRight)))
                {
                    deltaMove += camSpeed;
                    buttonPress = true;
                }
                break;
            case ControllerSetup.ControllerPlatform.NonVRJoypad:
                if (Mathf.Abs(Input.GetAxis("VerticalJoypad")) > VRControls.s_TouchpadThreshold)
                {
                    deltaMove += camSpeed * Input.GetAxis("VerticalJoypad");
                    buttonPress = true;
                }
                break;
            case ControllerSetup.ControllerPlatform.Oculus:
                float horizontalLeft = m_leftEvents.GetTouchpadAxis().x;
                if (Mathf.Abs(horizontalLeft) > VRControls.s_TouchpadPressThreshold)
                {
                    deltaMove += camSpeed * horizontalLeft * m_cameraController.CameraMotionDampener;
                    buttonPress = true;
                }
                break;
            case ControllerSetup.ControllerPlatform.SteamVR:
                if (m_leftEvents.touchpadPressed)
                {
                    var horizontalLeftMode = m_leftEvents.GetTouchpadAxis().x;
                    if (Mathf.Abs(horizontalLeftMode) > VRControls.s_TouchpadPressThreshold)
                    {
                        deltaMove += camSpeed * horizontalLeftMode * m_cameraController.CameraMotionDampener;
                        buttonPress = true;
                    }
                }
                break;
            case ControllerSetup.ControllerPlatform.Simulator:
                break;
        }

        if (buttonPress)
            m_cameraStrafeDelta += deltaMove * ScaledViewManager.Instance.GetMovementFactor() * Time.deltaTime;
    }

    private void _updateTeleport()
    {
        if (!Enabled)
            return;

        // Records the gaze-mode decision so the Oculus and SteamVR cases below keep teleport on
        // instead of switching straight back to the straight pointer.
        bool gazeTeleport = false;

        if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
        {
            if (!Application.isFocused)
            {
                // Holding gamepad B while unfocused, or the Cancel button while focused, keeps
                // teleport mode on; releasing it returns to the straight pointer.
                if (GamepadInputHelper.Get(GamepadInputHelper.GamepadButtons.BUTTON_B))
                {
                    gazeTeleport = true;
                    this._switchToTelport();
                }
                else
                {
                    this._switchToPoint();
                }
            }
            else
            {
                if (Input.GetButton("Cancel"))
                {
                    gazeTeleport = true;
                    this._switchToTelport();
                }
                else
                {
                    this._switchToPoint();
                }
            }
        }

        // Oculus and SteamVR decide again from button two on either hand or the gaze result;
        // keyboard, joypad and simulator keep whatever the gaze block chose, and outside gaze mode
        // they leave the pointer untouched.
        switch (m_controllerPlatform)
        {
            case ControllerSetup.ControllerPlatform.Oculus:
                if (m_leftEvents.buttonTwoPressed || m_rightEvents.buttonTwoPressed || gazeTeleport)
                {
                    this._switchToTelport();
                }
                else
                {
                    this._switchToPoint();
                }
                break;
            case ControllerSetup.ControllerPlatform.SteamVR:
                if (m_leftEvents.buttonTwoPressed || m_rightEvents.buttonTwoPressed || gazeTeleport)
                {
                    this._switchToTelport();
                }
                else
                {

                    this._switchToPoint();
                }
                break;
            case ControllerSetup.ControllerPlatform.NonVRKeyboard:
            case ControllerSetup.ControllerPlatform.NonVRJoypad:
            case ControllerSetup.ControllerPlatform.Simulator:
                break;
        }
    }

    #endregion

    /// <summary>
    /// Reconfigures the pointers only on entering teleport mode; repeated calls while already
    /// teleporting just keep the flag set.
    /// </summary>
    private void _switchToTelport()
    {
        if (!m_TeleportMode)
        {
            _swapToBezierPointer();
            _setBezierPointerDefault();
        }

        m_TeleportMode = true;
    }

    /// <summary>
    /// Swaps back to the straight pointer only when leaving teleport mode, so calling this every
    /// idle frame costs nothing.
    /// </summary>
    private void _switchToPoint()
    {
        if (m_TeleportMode)
        {
            _swapToStraightPointer();
        }

        m_TeleportMode = false;
    }

    /// <summary>
    /// Gaze and left-hand modes map to the left bezier pointer and right-hand modes to the right
    /// one; any other mode is left as it is.
    /// </summary>
    private void _swapToBezierPointer()
    {
        ControllerSetup setup = m_controllerSetup;

        if (setup.pointerMode == ControllerSetup.PointerMode.Gaze || setup.pointerMode == ControllerSetup.PointerMode.LeftHand || setup.pointerMode == ControllerSetup.PointerMode.LeftHandBezier)
        {
            setup.SwitchPointerMode(ControllerSetup.PointerMode.LeftHandBezier);
        }
        else if (setup.pointerMode == ControllerSetup.PointerMode.RightHand || setup.pointerMode == ControllerSetup.PointerMode.RightHandBezier)
        {
            setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHandBezier);
        }
    }

    /// <summary>
    /// Only the VR platforms have hand pointers to configure: both become teleport pointers that
    /// are activated by holding button two and select with button two. Runs at Init and again each
    /// time teleport mode is entered.
    /// </summary>
    private void _setBezierPointerDefault()
    {
        switch (m_controllerPlatform)
        {
            case ControllerSetup.ControllerPlatform.NonVRKeyboard:
            case ControllerSetup.ControllerPlatform.NonVRJoypad:
            case ControllerSetup.ControllerPlatform.Simulator:
                break;
            case ControllerSetup.ControllerPlatform.Oculus:
            case ControllerSetup.ControllerPlatform.SteamVR:
                m_leftPointer.enableTeleport = true;
                m_leftPointer.activationButton = VRTK.VRTK_ControllerEvents.ButtonAlias.ButtonTwoPress;
                m_leftPointer.holdButtonToActivate = true;
                m_leftPointer.selectionButton = VRTK.VRTK_ControllerEvents.ButtonAlias.ButtonTwoPress;
                m_rightPointer.enableTeleport = true;
                m_rightPointer.activationButton = VRTK.VRTK_ControllerEvents.ButtonAlias.ButtonTwoPress;
                m_rightPointer.holdButtonToActivate = true;
                m_rightPointer.selectionButton = VRTK.VRTK_ControllerEvents.ButtonAlias.ButtonTwoPress;
                break;
        }
    }

    /// <summary>
    /// Gaze and LeftHandBezier go to LeftHand, right-hand modes to RightHand, and a plain LeftHand
    /// is unchanged. A session that began in Gaze therefore comes back as LeftHand, after which the
    /// gaze-mode branches elsewhere no longer run.
    /// </summary>
    private void _swapToStraightPointer()
    {
        ControllerSetup setup = m_controllerSetup;

        if (setup.pointerMode == ControllerSetup.PointerMode.Gaze || setup.pointerMode == ControllerSetup.PointerMode.LeftHandBezier)
        {
            setup.SwitchPointerMode(ControllerSetup.PointerMode.LeftHand);
        }
        else if (setup.pointerMode == ControllerSetup.PointerMode.RightHand || setup.pointerMode == ControllerSetup.PointerMode.RightHandBezier)
        {
            setup.SwitchPointerMode(ControllerSetup.PointerMode.RightHand);
        }
    }

    /// <summary>
    /// Clears everything _setBezierPointerDefault sets on both hand pointers: teleport off, and no
    /// activation or selection button.
    /// </summary>
    private void _setStraightPointerDefault()
    {
        m_leftPointer.enableTeleport = false;
        m_leftPointer.activationButton = VRTK.VRTK_ControllerEvents.ButtonAlias.Undefined;
        m_leftPointer.holdButtonToActivate = false;
        m_leftPointer.selectionButton = VRTK.VRTK_ControllerEvents.ButtonAlias.Undefined;
        m_rightPointer.enableTeleport = false;
        m_rightPointer.activationButton = VRTK.VRTK_ControllerEvents.ButtonAlias.Undefined;
        m_rightPointer.holdButtonToActivate = false;
        m_rightPointer.selectionButton = VRTK.VRTK_ControllerEvents.ButtonAlias.Undefined;
    }

    /// <summary>
    /// Reads PlayerProfile.CurrentPlayer without a null check, so a current profile must exist. The
    /// ground arrow is shown only when the rig itself defines forward; a stored value outside the
    /// enum matches no case and keeps the previous object.
    /// </summary>
    public void RefreshForwardControl()
    {
        ForwardDirControl control = (ForwardDirControl)(PlayerProfile.CurrentPlayer.ComfortSettings.ForwardMovementControl);

        switch (control)
        {
            case ForwardDirControl.GroundArrow:
                m_forwardMovementControl = BootstrapMainUI.Instance.CameraRig.gameObject;
                m_cameraController.ShowPlayerRigArrow();
                break;
            case ForwardDirControl.FacingDirection:
                m_forwardMovementControl = m_controllerSetup.CenterEye;
                m_cameraController.HidePlayerRigArrow();
                break;
            case ForwardDirControl.LeftHand:
                m_forwardMovementControl = m_controllerSetup.LeftPointerAnchor;
                m_cameraController.HidePlayerRigArrow();
                break;
            case ForwardDirControl.RightHand:
                m_forwardMovementControl = m_controllerSetup.RightPointerAnchor;
                m_cameraController.HidePlayerRigArrow();
                break;
        }
    }
}
