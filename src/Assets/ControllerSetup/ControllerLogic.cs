/*
 * Reads player input across keyboard, gamepad, gaze and VR controller platforms, and drives a
 * non-VR camera around a game table. Update runs per frame: it sends a UI submit on the rising
 * edge of the trigger, toggles fullscreen, counts down the camera cooldown and, on keyboard,
 * resyncs mouse-look angles from the rig. Init must run first, because it finds the VRRig and
 * ControllerSetup that nearly every other member dereferences. Camera motion is a small state
 * machine: free pan and zoom, tower-cycle or ZoomToPosition transitions (progress 0 to 1),
 * overview moves, and CameraTranslation snaps. UpdatePosRotNonVRCamera picks which of these runs
 * each frame.
 */
using System;
using System.Collections;
using SSTP;
using RALRENOR;
using RALRENOR.GameStates;
using RALRENOR.Maps;
using RALRENOR.UI;
using RALRENOR.UI.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VRTK;

/// <summary>
/// Subclasses supply the platform-specific action, select, stick and chooser queries and
/// SetDefaults, and may override the tower-camera hooks near the end of this class.
/// </summary>
public abstract class ControllerLogic
{
	public UnityEngine.KeyCode BindFullscreen = KeyCode.F11;

	public ControllerSetup ControllerSetup { get { return m_controllerSetup; } }
	/// <summary>
	/// The setter only stores the value, but every platform branch in Update, IsPausePressed,
	/// push-to-talk and the POI queries reads it, so changing it switches input handling from the
	/// next call.
	/// </summary>
	public ControllerSetup.ControllerPlatform ControllerPlatform
	{
		get { return m_controllerPlatform; }
		set
		{
			m_controllerPlatform = value;

		}
	}
	/// <summary>
	/// Reads through m_controllerSetup, which stays null until Init has run.
	/// </summary>
	public ControllerSetup.PointerMode PointerMode { get { return m_controllerSetup.pointerMode; } }

	public VRRig CameraController { get { return m_cameraController; } set { this.m_cameraController = value; } }
	public float CurrCameraAngle { get { return m_currCameraAngle; } set { this.m_currCameraAngle = value; } }
	public MouseLook MouseLook { get { return m_mouseLook; } set { this.m_mouseLook = value; } }

	public bool TowerCyclingEnabled { get { return m_towerCyclingEnabled; } set { m_towerCyclingEnabled = value; } }

	public abstract bool IsActionPressed();
	public virtual bool IsSpectatorActionPressed() { return false; }
	public virtual bool IsSpectatorAnyNonMovementPressed() { return false; }

	/// <summary>
	/// Uses Input.GetKey, so this stays true on every frame the key is held. It is false whenever
	/// POIs are disabled or the platform is not NonVRKeyboard.
	/// </summary>
	public bool IsNextPOIPressed()
	{
		return m_poisEnabled && m_controllerPlatform == ControllerSetup.ControllerPlatform.NonVRKeyboard && Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.NextView));

	}

	public bool IsPreviousPOIPressed()
	{
		return m_poisEnabled && m_controllerPlatform == ControllerSetup.ControllerPlatform.NonVRKeyboard && Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.PrevView));
	}

	public bool IsTabPOIPressed()
	{
		return m_poisEnabled && m_controllerPlatform == ControllerSetup.ControllerPlatform.NonVRKeyboard && Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.ViewMasksOrArenaScreen));
	}
	public abstract bool IsSelectPressed();
	public abstract bool IsRightStickPressed(StickButtons dir);
	public abstract bool IsChooserWidgetSelected();

	public bool Enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	public bool POIsEnabled { get { return m_poisEnabled; } set { m_poisEnabled = value; } }

	/// <summary>
	/// Yaw in degrees around the table. _positionInitialCamera stores the angle minus 180 as
	/// m_cameraAngleDelta, so the default of 180 gives a delta of 0.
	/// </summary>
	private float m_currCameraAngle = 180.0f;
	/// <summary>
	/// This and m_radius are only defaults; FindCameraController overwrites both from the VRRig.
	/// </summary>
	protected float m_camHeight = 7.5f;
	protected float m_radius = 11.5f;

	protected MotionMode m_motionMode = MotionMode.UpDown;

	protected enum MotionMode
	{
		InOut,
		UpDown
	}

	// For pitch, clamp at -90 to 90. For yaw, allow -180 to 180
	protected Vector2 m_clampInDegrees = new Vector2(360, 180);
	/// <summary>
	/// In _updateMouseLook the raw delta is multiplied by sensitivity times smoothing, then lerped
	/// with factor 1/smoothing. With the values 1 and 3, the delta is tripled and the smoothed
	/// value moves a third of the way toward it each frame.
	/// </summary>
	protected Vector2 m_sensitivity = new Vector2(1, 1);
	protected Vector2 m_smoothing = new Vector2(3, 3);

	protected bool m_Enabled = true;
	protected bool m_poisEnabled = true;
	protected bool m_towerCyclingEnabled = true;

	public enum StickButtons
	{
		Left,
		Right,
		Up,
		Down,
		Pressed
	}

	protected VRTK_ControllerEvents m_leftEvents;
	protected VRTK_ControllerEvents m_rightEvents;
	protected VRTK_Pointer m_leftPointer;
	protected VRTK_Pointer m_rightPointer;
	protected ControllerSetup.ControllerPlatform m_controllerPlatform;
	protected VRRig m_cameraController;
	protected float m_cameraAngleDelta;
	/// <summary>
	/// It is decremented by unscaled time in _updateCameraCooldownTimer and floored at zero.
	/// </summary>
	protected float m_cameraCooldownTimer; //to prevent insta-teleports from using the left/right buttons

	protected Player m_player;

	public abstract void SetDefaults();

	private const float MOVEMENT_SPEED = 1.0f;
	private const float ROTATION_SPEED = 2.0f;

	/// <summary>
	/// The RightTrigger axis must exceed this value (0.9) to count as pressed in gaze mode.
	/// </summary>
	public const float CONTROLLER_TRIGGER_THRESHOLD = 0.9f;

	protected MouseLook m_mouseLook;
	protected Vector2 m_lastMousePos;
	/// <summary>
	/// Accumulated yaw (x) and pitch (y) in degrees for mouse look. _updateMouseVector rebuilds it
	/// from the rig's rotation every keyboard frame.
	/// </summary>
	protected Vector2 m_mouseAbsolute;
	protected Vector2 m_smoothMouse;
	/// <summary>
	/// The current CameraPosition in the tower ring. Null means the initial state, so the next
	/// cycle key picks the tower closest to where the camera looks.
	/// </summary>
	private CameraPosition m_towerTransitionTarget;
	/// <summary>
	/// A coroutine that nulls the tower target after the reset time. It is recreated and restarted
	/// on every cycle key press.
	/// </summary>
	private IEnumerator m_transitionResetter;
	private bool m_isCameraTransitioning;
	/// <summary>
	/// When true, a finished forward transition keeps m_isCameraTransitioning set until
	/// ReleaseZoomToPosition sets m_releasedCameraHold, which runs the progress back to 0.
	/// </summary>
	private bool m_holdCameraAfterTransition;
	private bool m_releasedCameraHold;
	private Action m_transitionCompleteCallback;

	/// <summary>
	/// Progress from 0 to 1 along m_transitionPoints, advanced at 1 / lerp time per second.
	/// </summary>
	private float m_transitionTimeProgress = 0.0f;
	private CameraTransitionPoints m_transitionPoints;

	private Vector3 m_overviewOffsetPosition;
	/// <summary>
	/// Overview state: m_overviewTimeProgress moves between 0 and 1, and any nonzero value blocks
	/// free movement, tower cycling and mouse look.
	/// </summary>
	private bool m_isCameraMovingToOverview;
	private bool m_isCameraReturningFromOverview;
	private float m_overviewTimeProgress;
	/// <summary>
	/// These three points give the horizontal plane y = 0, used as the fallback hit surface in
	/// _getCursorPlacement.
	/// </summary>
	private Plane m_flatPlaneBase;
	private Vector3 m_overviewFallbackOffset;
	private bool m_isSnappingRotation;
	private CameraPosition m_snapPosition;
	/// <summary>
	/// The height reached by the last free move. Transitions pass it to CameraTransitionPoints
	/// unless an exact position is requested.
	/// </summary>
	private float m_preferredHeight;

	/// <summary>
	/// Raises each tower's position before the look-direction test in _closestTowerLooking.
	/// </summary>
	private const float TOWER_SIZE_ADJ = 0.3f;
	private const float MAX_GROUND_SEEK = 100.0f;
	private const float MAP_RADIUS = 9.0f;
	/// <summary>
	/// Physics layers 25 and 12, used for the table raycasts.
	/// </summary>
	private const int TABLE_RAYCAST_MASK = 1 << 25 | 1 << 12;

	private CameraTranslation m_cameraTranslation;

	protected ControllerSetup m_controllerSetup;

	/// <summary>
	/// Last frame's combined trigger state, so the submit fires only on the press edge.
	/// </summary>
	private bool m_lastPressState;

	/// <summary>
	/// The windowed size that is restored when leaving fullscreen.
	/// </summary>
	private int m_screenX;
	private int m_screenY;

	/// <summary>
	/// Overrides the lerp curve and time for one ZoomToPosition. It is cleared when the forward leg
	/// completes or the transition is cancelled.
	/// </summary>
	private ControllerNonVROptionalPOILerpSettings m_optionalLerpSettings;

	public virtual void Update()
	{
		if (!Enabled)
			return;

		// For gamepad controllers, check if the action was triggered
		bool gazeTrigger = false;
		bool oculusInteractionTrigger = false;
		bool steamVRTrigger = false;
		
		// Gaze on any non-keyboard platform accepts either the RightTrigger axis or a gamepad
		// action.
		if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
		{
		bool gazeKeyboardTrigger = Input.GetAxis("RightTrigger") > CONTROLLER_TRIGGER_THRESHOLD;
		bool gazeGamePadTrigger = GamepadInputHelper.IsActionPressed();
		gazeTrigger = gazeKeyboardTrigger || gazeGamePadTrigger;
		}

		// m_rightEvents follows the hand swap made in SetUpControllers, so in LaserRight mode this
		// reads the physical left controller.
		if (m_controllerPlatform == ControllerSetup.ControllerPlatform.Oculus)
			oculusInteractionTrigger = m_rightEvents.triggerPressed;

		if (m_controllerPlatform == ControllerSetup.ControllerPlatform.SteamVR)
			steamVRTrigger = m_rightEvents.triggerPressed;

		// Fires on the rising edge only. A trigger held for ten frames sends one submit on the
		// first frame.
		if ((gazeTrigger | oculusInteractionTrigger | steamVRTrigger) && !m_lastPressState)
		{
			_fireSubmitEvent();
		}

		m_lastPressState = (gazeTrigger | oculusInteractionTrigger | steamVRTrigger);

		if (Input.GetKeyDown(BindFullscreen))
		{
			// The current window size is saved before switching, then the last entry in
			// Screen.resolutions is used as the fullscreen size.
			if (!Screen.fullScreen)
			{
				m_screenX = Screen.width;
				m_screenY = Screen.height;
				Resolution[] resolutions = Screen.resolutions;
				int hResol = resolutions[resolutions.Length - 1].width;
				int vResol = resolutions[resolutions.Length - 1].height;
				Screen.SetResolution(hResol, vResol, true);
			}
			else
			{
				// Restores the size saved on entering fullscreen, or the size captured in Init.
				Screen.SetResolution(m_screenX, m_screenY, false);
			}
		}

		_updateCameraCooldownTimer();

		// Resyncing the angles each frame makes mouse look continue from the rig's current
		// orientation after scripted moves.
		if (m_controllerPlatform == ControllerSetup.ControllerPlatform.NonVRKeyboard)
			_updateMouseVector();
	}

	/// <summary>
	/// A submit event goes only to the current selection, and only when that selection has a
	/// Selectable. Nothing happens with no EventSystem or no selection.
	/// </summary>
	private void _fireSubmitEvent()
	{
		EventSystem system = EventSystem.current;
		if (system != null)
		{
			GameObject selectedObject = system.currentSelectedGameObject;
			if (selectedObject != null && selectedObject.GetComponent<Selectable>())
				ExecuteEvents.Execute(system.currentSelectedGameObject, new BaseEventData(system), ExecuteEvents.submitHandler);
		}
	}

	/// <summary>
	/// The order matters here: m_player is needed before _getTowerCameraResetTime reads its
	/// settings, and m_mouseLook must exist before FindCameraController calls Init on it. The
	/// resetter is created here but only started by _resetTowerResetTime.
	/// </summary>
	public virtual void Init(Player player)
	{
		m_mouseLook = new MouseLook();
		m_player = player;
		m_transitionResetter = ResetTowerCameraAfterSeconds(_getTowerCameraResetTime());
		_resetTowerCamera();

		m_cameraController = UnityEngine.Object.FindObjectOfType<VRRig>();
		m_controllerSetup = UnityEngine.Object.FindObjectOfType<ControllerSetup>();
		m_lastMousePos = Input.mousePosition;
		// SetUpControllers needs m_controllerSetup, which is assigned just above.
		SetUpControllers();

		// Flat plane starts at the center of the table (global)
		m_flatPlaneBase = new Plane(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1));

		// When the center ray misses the table, _getCursorPlacementCenter uses a point 8 units
		// below the local player.
		m_overviewFallbackOffset = new Vector3(0.0f, -8.0f, 0.0f);

		m_screenX = Screen.width;
		m_screenY = Screen.height;
	}

	/// <summary>
	/// Copies comfort height, radius and vignette state onto the rig. It does nothing if there is
	/// no current profile or it has no comfort settings. CameraController must already be set.
	/// </summary>
	public virtual void SetPlayerDefaults()
	{
		if (PlayerProfile.CurrentPlayer != null)
		{
			ComfortSettingsData comfortSettings = PlayerProfile.CurrentPlayer.ComfortSettings;

			if (comfortSettings != null)
			{
				CameraController.CameraHeight = comfortSettings.m_cameraHeight;
				CameraController.CameraRadius = comfortSettings.m_cameraRadius;

				VRTK_TunnelEffect vignette = UnityEngine.Object.FindObjectOfType<VRTK_TunnelEffect>();
				if (vignette)
					vignette.enabled = comfortSettings.m_vignetteOn;
			}
		}
	}

	/// <summary>
	/// Gaze mode on a VR platform checks Start through Input while the app has focus, and through
	/// GamepadInputHelper otherwise. If that is not pressed, control falls through to the
	/// per-platform switch.
	/// </summary>
	public virtual bool IsPausePressed()
	{
		if (!Enabled)
			return false;

		if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.Gaze && m_controllerPlatform != ControllerSetup.ControllerPlatform.NonVRKeyboard)
		{
			if (Application.isFocused)
			{	
			if (Input.GetButton("Start"))
				return true;
			}
			else
			{
				if (GamepadInputHelper.Get(GamepadInputHelper.GamepadButtons.BUTTON_START))
				{
					return true;
				}
			}
		}
		switch (m_controllerPlatform)
		{
			case ControllerSetup.ControllerPlatform.NonVRKeyboard:
				{
					return Input.GetKey(KeyCode.Escape);
				}
			case ControllerSetup.ControllerPlatform.NonVRJoypad:
				{
					return false;
				}
			case ControllerSetup.ControllerPlatform.Oculus:
				{
					// SetUpControllers swaps the event fields in LaserRight mode, so both branches
					// read the physical left controller's start button.
					if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.LaserRight)
						return m_rightEvents.startMenuPressed;
					return m_leftEvents.startMenuPressed;
				}
			case ControllerSetup.ControllerPlatform.SteamVR:
				{
					return m_leftEvents.buttonTwoPressed;
				}

			case ControllerSetup.ControllerPlatform.Simulator:
				return Input.GetKey(KeyCode.Escape);
		}
		return false;
	}

	public virtual bool IsResetViewPressed()
	{
		return false;
	}

	/// <summary>
	/// In LaserRight mode the event handlers are swapped, so the "left" field holds the right
	/// controller's events. The pointer fields are never swapped.
	/// </summary>
	public virtual void SetUpControllers()
	{
		if (m_controllerSetup.pointerMode == ControllerSetup.PointerMode.LaserRight)
		{
			m_leftEvents = VRTK.VRTK_SDKManager.instance.scriptAliasRightController.GetComponent<VRTK.VRTK_ControllerEvents>();
			m_rightEvents = VRTK.VRTK_SDKManager.instance.scriptAliasLeftController.GetComponent<VRTK.VRTK_ControllerEvents>();
		}
		else
		{
			m_leftEvents = VRTK.VRTK_SDKManager.instance.scriptAliasLeftController.GetComponent<VRTK.VRTK_ControllerEvents>();
			m_rightEvents = VRTK.VRTK_SDKManager.instance.scriptAliasRightController.GetComponent<VRTK.VRTK_ControllerEvents>();
		}

		m_leftPointer = VRTK.VRTK_SDKManager.instance.scriptAliasLeftController.GetComponent<VRTK.VRTK_Pointer>();
		m_rightPointer = VRTK.VRTK_SDKManager.instance.scriptAliasRightController.GetComponent<VRTK.VRTK_Pointer>();
	}

	/// <summary>
	/// Refreshes radius and height from the rig. A seated VR rig is placed on the ring around the
	/// origin. A non-VR rig gets mouse look bound to the rig and the main camera, and is also
	/// placed at the table when initNonVRPosition is set.
	/// </summary>
	public virtual void FindCameraController(bool initNonVRPosition, float cameraRadius)
	{
		m_cameraController = UnityEngine.Object.FindObjectOfType<VRRig>();
		if (m_cameraController != null)
		{
			m_radius = m_cameraController.CameraRadius;
			m_camHeight = m_cameraController.CameraHeight;

			if (!m_cameraController.IsRoomScale && !m_cameraController.DisableVR)
			{
				_positionInitialCamera(cameraRadius);
			}

			if (m_cameraController.DisableVR)
			{
				m_mouseLook.Init(m_cameraController.transform, Camera.main.transform);
			}
			if (m_cameraController.DisableVR && initNonVRPosition)
			{
				_initNonVRCamera();
			}
		}
	}

	/// <summary>
	/// Casts downward from 10 units above the center eye, up to 100 units, against layer 27. It
	/// returns 0 when nothing is hit.
	/// </summary>
	public virtual float GetFloorPosition()
	{
		float floorPosition = 0;
		Vector3 centerPos = m_controllerSetup.CenterEye.transform.position;
		Vector3 offsetCenterPos = new Vector3(centerPos.x, centerPos.y + 10, centerPos.z);
		RaycastHit hitInfo;
		if (Physics.Raycast(new Ray(offsetCenterPos, Vector3.down), out hitInfo, MAX_GROUND_SEEK, 1 << 27))
			floorPosition = hitInfo.point.y;

		return floorPosition;
	}

	/// <summary>
	/// Turns push-to-talk on every frame the key is held and off on the release frame. Frames with
	/// neither call nothing.
	/// </summary>
	public void UpdatePushToTalk()
	{
		God god = m_player.God;
		if (god && m_controllerPlatform == ControllerSetup.ControllerPlatform.NonVRKeyboard)
		{
			KeyCode pushToTalkKey = LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.PushToTalk);
			if (Input.GetKey(pushToTalkKey))
			{
				god.PushToTalkOn();
			}
			else if (Input.GetKeyUp(pushToTalkKey))
			{
				god.PushToTalkOff();
			}
		}
	}

	/// <summary>
	/// In push-to-talk mode it applies the key's current state at once, but only on keyboard; on
	/// other platforms nothing changes. Otherwise it switches to open mic.
	/// </summary>
	public void PushToTalkChanged()
	{
		if (PlayerProfile.CurrentPlayer.VoiceSettings.m_useNonVRPushToTalk)
		{
			if (m_controllerPlatform == ControllerSetup.ControllerPlatform.NonVRKeyboard)
			{
				if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.PushToTalk)))
				{
					m_player.God.PushToTalkOn();
				}
				else
				{
					m_player.God.PushToTalkOff();
				}
			}
		}
		else
		{
			m_player.God.OnOpenMicOn();
		}
	}

	/// <summary>
	/// Rotating forward by the yaw angle places the rig on a ring around the world origin. For
	/// example, angle 180 and radius r give (0, h, -r), facing +Z toward the origin, with a delta
	/// of 0. Tracking space is then re-centred on that position.
	/// </summary>
	private void _positionInitialCamera(float cameraRadius)
	{
		Vector3 pos = Vector3.forward * cameraRadius;
		pos = Quaternion.Euler(0, m_currCameraAngle, 0) * pos;
		pos.y = m_cameraController.CameraHeight;

		m_cameraController.transform.position = pos;

		Vector3 dir = Vector3.zero - pos;
		dir.y = 0;
		dir.Normalize();
		m_cameraAngleDelta = m_currCameraAngle - 180.0f;
		m_cameraController.transform.forward = dir;

		m_cameraController.VRControls.ResetCamera();
		m_cameraController.VRControls.PositionCameraWithinTrackingSpace(pos);
	}

	/// <summary>
	/// These grip hooks use m_leftEvents, so they follow the LaserRight swap.
	/// </summary>
	public virtual void RegisterLeftGripPressed(VRTK.ControllerInteractionEventHandler handler)
	{
		m_leftEvents.GripPressed += handler;
	}

	public virtual void RegisterLeftGripReleased(VRTK.ControllerInteractionEventHandler handler)
	{
		m_leftEvents.GripReleased += handler;
	}

	public virtual void UnregisterLeftGripPressed(VRTK.ControllerInteractionEventHandler handler)
	{
		m_leftEvents.GripPressed -= handler;
	}

	public virtual void UnregisterLeftGripReleased(VRTK.ControllerInteractionEventHandler handler)
	{
		m_leftEvents.GripReleased -= handler;
	}

	/// <summary>
	/// The main non-VR camera step. It first handles cycle keys, then camera lock, any
	/// CameraTranslation, and finally exactly one of: overview lerp, transition, or free movement.
	/// </summary>
	protected void UpdatePosRotNonVRCamera(VRRig cameraController, float posSpeed, float rotSpeed)
	{
		if (!Enabled)
			return;

		m_cameraController.GetComponent<FlyCamController>().enabled = false;

		bool keyHit = Input.GetKeyDown(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.PrevView)) || Input.GetKeyDown(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.NextView)) || Input.GetKeyDown(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.TowerToggle));
		// Cycling needs the console closed, no camera lock, cycling enabled and a prev, next or
		// toggle key pressed this frame. It is ignored while overview progress is nonzero.
		if (!SmartConsole.IsOpen() && m_player.CameraLock == null && m_towerCyclingEnabled && keyHit)
		{
			if (m_overviewTimeProgress == 0)
			{
				// Restarting the reset timer keeps the tower target alive until the reset time
				// passes after the last press.
				_resetTowerResetTime();
				m_releasedCameraHold = false;
				m_holdCameraAfterTransition = false;
				m_transitionCompleteCallback = null;
				m_transitionTimeProgress = 0.0f;
				m_isCameraTransitioning = true;

				// From the initial state, or from the Tab POI target, it jumps to the tower
				// nearest the view. Otherwise it steps to the previous or next tower, or to the
				// inverse for the toggle key.
				if (_isTowerCameraInitialState() || m_towerTransitionTarget == m_player.GetPointsOfInterest().TabTargetPosition)
				{
					m_snapPosition = m_towerTransitionTarget = _closestTowerLooking();
				}
				else if (Input.GetKeyDown(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.PrevView)))
				{
					m_snapPosition = m_towerTransitionTarget = m_towerTransitionTarget.Prev;
				}
				else if (Input.GetKeyDown(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.NextView)))
				{
					m_snapPosition = m_towerTransitionTarget = m_towerTransitionTarget.Next;
				}
				else
				{
					m_snapPosition = m_towerTransitionTarget = m_towerTransitionTarget.Inverse;
				}

				// A missing ring (null target) or a spectating local player abandons the
				// transition, although m_snapPosition has already been overwritten.
				if (m_towerTransitionTarget == null)
				{
					m_isCameraMovingToOverview = false;
					m_isCameraTransitioning = false;
				}
				else if (RALRENOR.Player.LocalPlayer.IsSpectating)
				{
					m_isCameraMovingToOverview = false;
					m_isCameraTransitioning = false;
				}
				else
				{
					Bounds? bounds = _getCameraBounds();
					m_transitionPoints = new CameraTransitionPoints(cameraController, m_towerTransitionTarget, m_preferredHeight, bounds);
				}
			}
		}

		// Holding the right mouse button suspends camera-lock following so mouse look can act.
		if (!MouseLookButtonPressed())
			_updateCameraLock(cameraController);

		if (m_cameraTranslation != null)
		{
			m_cameraTranslation.Update(cameraController.transform, Time.deltaTime);
			if (m_cameraTranslation.IsDone())
			{
				m_cameraTranslation = null;
			}
		}

		// Other motion runs only when no translation is active or the active one allows movement.
		if (m_cameraTranslation == null || m_cameraTranslation.AllowMovement())
		{
			if (m_isCameraReturningFromOverview || m_isCameraMovingToOverview)
			{
				if (m_isCameraReturningFromOverview)
				{
					// With a lerp time of 0.5, progress changes by 2 per second, so a full move
					// takes half a second. Reaching either end stops both overview flags.
					m_overviewTimeProgress -= Time.deltaTime * (1.0f / _getTowerCameraLerpTime());
				}
				else
				{
					m_overviewTimeProgress += Time.deltaTime * (1.0f / _getTowerCameraLerpTime());
				}
				m_overviewTimeProgress = Mathf.Clamp01(m_overviewTimeProgress);
				_moveToTowerCameraSmooth(cameraController, m_transitionPoints, m_overviewTimeProgress);
				
				if (m_overviewTimeProgress == 1.0f || m_overviewTimeProgress == 0.0f)
				{
					m_isCameraMovingToOverview = false;
					m_isCameraReturningFromOverview = false;
				}
			}
			else if (m_isCameraTransitioning)
			{
				_updateCameraTransition(cameraController);
			}
			else if (!m_isCameraTransitioning && m_overviewTimeProgress == 0.0f && m_player.CameraLock == null)
			{
				// Cross(up, forward) is the camera's right vector on the horizontal plane, so
				// vMove.x strafes and vMove.y moves along the flattened facing.
				Vector3 vFacing = cameraController.transform.forward;
				Vector3 vPerp = Vector3.Cross(Vector3.up, vFacing);

				Vector3 vPos = cameraController.transform.position;
				float zoom = _zoomFromMouse();
				Vector2 vMove = _panFromKeyboard();

				float rotateDelta = _rotFromKeyboard();
				cameraController.transform.Rotate(new Vector3(0, 1, 0), rotateDelta * rotSpeed * Time.deltaTime, Space.World);

				Vector3 vFlatFacing = VectorExtentions.ToV3XZ(vFacing).normalized;
				// Keyboard moves scale with frame time. For example, a speed of 10 and a frame of
				// 0.02 s move 0.2 units per held axis.
				float factor = Time.deltaTime * posSpeed;

				vPos += factor * (vFlatFacing * vMove.y + vPerp * vMove.x);
				vPos.y += factor * _updownFromKeyboard();

				// The pan is clamped to the map bounds first, then the zoom step is shortened so
				// that moving along the facing stays inside them. Without a map, neither clamp
				// applies.
				Bounds? maybeBounds = _getCameraBounds();
				if (maybeBounds != null)
				{
					MathUtil.ClampToBounds((Bounds)maybeBounds, ref vPos);
				}

				if (maybeBounds.HasValue)
				{
					zoom = _clampZoomDelta(vPos, vFacing, zoom, (Bounds)maybeBounds);
				}
				vPos += vFacing * zoom;

				// Records the height after zoom so the next transition aims for it.
				m_preferredHeight = vPos.y;

				// and off you go!
				cameraController.transform.position = vPos;
			}
		}
	}

	/// <summary>
	/// Advances a ZoomToPosition or tower transition. After release it runs back to 0, then unlocks
	/// the camera and calls and clears the callback once. Going forward, it moves until progress
	/// reaches 1.
	/// </summary>
	protected void _updateCameraTransition(VRRig cameraController)
	{
		if (m_releasedCameraHold)
		{
			// If the forward leg completed, the optional settings are already cleared, so the
			// return uses the default curve and lerp time.
			m_transitionTimeProgress -= Time.deltaTime * (1.0f / _getTowerCameraLerpTime());
			m_transitionTimeProgress = Mathf.Clamp01(m_transitionTimeProgress);

			_moveToTowerCameraSmooth(cameraController, m_transitionPoints, m_transitionTimeProgress);

			if (m_transitionTimeProgress <= 0.0f)
			{
				m_isCameraTransitioning = false;
				m_player.UnlockCamera(null);

				if (m_transitionCompleteCallback != null)
				{
					m_transitionCompleteCallback();
					m_transitionCompleteCallback = null;
				}
			}
		}
		else
		{
			float startTime = m_transitionTimeProgress;
			m_transitionTimeProgress += Time.deltaTime * (1.0f / _getTowerCameraLerpTime());
			m_transitionTimeProgress = Mathf.Clamp01(m_transitionTimeProgress);
			bool isComplete = m_transitionTimeProgress >= 1.0f;

			if (isComplete)
			{
				// With a hold, the transition stays active at its end and keeps servicing mouse
				// look and the camera lock until release.
				if (!m_holdCameraAfterTransition)
				{
					m_isCameraTransitioning = false;
				}
				else
				{
					_updateNonVRMouse();
					if (!MouseLookButtonPressed())
						_updateCameraLock(cameraController);
				}

				// startTime below 1 means progress reached 1 on this very frame. This makes the
				// callback run and the optional settings clear only once, not on every held frame.
				if (startTime < 1.0f)
				{
					m_optionalLerpSettings = null;

					if (m_transitionCompleteCallback != null)
					{
						m_transitionCompleteCallback();
					}
				}
			}
			else
			{
				_moveToTowerCameraSmooth(cameraController, m_transitionPoints, m_transitionTimeProgress);
			}
		}
	}

	// returns null if no map is loaded
	private Bounds? _getCameraBounds()
	{
		ControllerNonVRSettings settings = m_player.ControllerNonVRSettings;
		if (Map.Instance != null)
		{
			return _getCameraBounds(settings, Map.Instance);
		}
		return null;
	}

	/// <summary>
	/// The bounds are centred on the table horizontally and span MinHeight to MaxHeight vertically.
	/// For example, heights 2 and 10 give a centre y of 6 and a size y of 8, with a full width of
	/// 2*MaxX by 2*MaxZ.
	/// </summary>
	private static Bounds _getCameraBounds(ControllerNonVRSettings settings, Map map)
	{
		Vector3 center = map.TableCenter.position;
		float height = settings.MaxHeight - settings.MinHeight;
		center.y = (settings.MaxHeight + settings.MinHeight) * 0.5f;
		return new Bounds(center, new Vector3(settings.MaxX * 2, height, settings.MaxZ * 2));
	}

	/// <summary>
	/// Uses the scroll wheel's y delta, and ignores it while the cursor is over the chat.
	/// </summary>
	private float _zoomFromMouse()
	{
		if (!IsCursorOverUI())
		{
			return Input.mouseScrollDelta.y;
		}
		return 0.0f;
	}

	/// <summary>
	/// Always returns 0, so the Rotate call in free movement leaves the yaw unchanged.
	/// </summary>
	private static float _rotFromKeyboard()
	{
		return 0;
	}

	/// <summary>
	/// Later checks override earlier ones: holding both forward and backward gives -1, and holding
	/// both left and right gives +1.
	/// </summary>
	private Vector2 _panFromKeyboard()
	{
		Vector2 v;
		v = new Vector2();
		if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveForward)))
		{
			v.y = 1;
		}
		if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveBackward)))
		{
			v.y = -1;
		}
		if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveLeft)))
		{
			v.x = -1;
		}
		if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveRight)))
		{
			v.x = 1;
		}
		return v;
	}

	/// <summary>
	/// Up and down held together cancel to 0.
	/// </summary>
	private float _updownFromKeyboard()
	{
		float val = 0;
		if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveUp)))
		{
			val++;
		}
		if (Input.GetKey(LocalSettings.KeyMappingData.GetKeyForSemantic(KeyMappingsData.KeySemantic.CamMoveDown)))
		{
			val -= 1;
		}
		return val;
	}

	/// <summary>
	/// Starts a 0.5 translation to the seat's default camera and makes that the snap target. It
	/// does nothing if no defaults exist or the index is past the end.
	/// </summary>
	public void SetDefaultNonVRCamera(int seatIndex)
	{
		CameraPosition[] cameraPositions = Map.Instance.CameraDefaults;
		if (cameraPositions != null && cameraPositions.Length > seatIndex)
		{
			CameraPosition defaultPos = cameraPositions[seatIndex];
			m_cameraTranslation = new CameraTranslation(CameraController.transform, defaultPos.transform, 0.5f, false, MathUtil.Operation.All);
			m_snapPosition = defaultPos;
		}
	}

	/// <summary>
	/// A valid lock eases the rig toward it by the lerp factor. An invalid lock is released unless
	/// its target's PaperScroll is still held by the ScrollManager.
	/// </summary>
	protected void _updateCameraLock(VRRig rig, float lerp = 0.01f)
	{
		CameraLock cameraLock = m_player.CameraLock;
		if (cameraLock != null)
		{
			if (cameraLock.Valid)
			{
				cameraLock.UpdateCameraLock(rig.transform, lerp);
			}
			else
			{
				PaperScroll scroll = cameraLock.Target ? cameraLock.Target.GetComponent<PaperScroll>() : null;
				if (!SingletonBehaviour<ScrollManager>.Instance.Contains(scroll))
				{
					m_player.UnlockCamera(null);
				}
			}
		}
	}

	/// <summary>
	/// Handles the right mouse button. Holding it outside overview does mouse look and marks a
	/// pending snap. Pressing it during overview re-anchors the start at the cursor and returns
	/// from overview. Otherwise any pending snap is resolved and the cursor is freed.
	/// </summary>
	protected void _updateNonVRMouse()
	{
		Vector2 currMousePos = Input.mousePosition;
		m_lastMousePos = currMousePos;

		// First handle your own mouse look
		if (MouseLookButtonPressed() && !m_isCameraMovingToOverview && m_overviewTimeProgress == 0.0f)
		{
			m_isSnappingRotation = true;
			_updateMouseLook();
		}
		else if (Input.GetMouseButtonDown(1) && m_overviewTimeProgress > 0.0f)
		{
			m_overviewOffsetPosition += _getCursorPlacement();
			m_transitionPoints = new CameraTransitionPoints(
				m_overviewOffsetPosition,
				m_transitionPoints.GetStartRot(),
				m_transitionPoints.GetEndPos(),
				m_transitionPoints.GetEndRot(),
				m_preferredHeight,
				_getCameraBounds());
			m_transitionTimeProgress = 0.0f;
			m_isCameraReturningFromOverview = true;
		}
		else
		{
			if (m_isSnappingRotation)
			{
				m_isSnappingRotation = false;

				// When SnapLook is enabled and nothing else is moving, the rotation eases back to
				// the snap position's rotation while the current position is kept.
				if (m_player.ControllerNonVRSettings.SnapLook &&
					m_snapPosition &&
					m_cameraTranslation == null &&
					!m_isCameraReturningFromOverview &&
					!m_isCameraMovingToOverview &&
					!m_isCameraTransitioning)
				{
					MathUtil.RALRENORTransform snapTransform = MathUtil.RALRENORTransform.FromTransform(m_snapPosition.transform);
					snapTransform.position = m_cameraController.transform.position;
					m_cameraTranslation = new CameraTranslation(
						CameraController.transform, snapTransform, 0.5f, true, MathUtil.Operation.Rotation);
				}
			}

		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
		}
	}

	/// <summary>
	/// Converts Euler angles from 0..360 to signed form. For example, pitch 350 becomes y = 10, and
	/// yaw 270 becomes x = -90.
	/// </summary>
	protected void _updateMouseVector()
	{
		Vector3 currentRot = m_cameraController.transform.localEulerAngles;
		if (currentRot.x > 180)
		{
			m_mouseAbsolute.y = -(currentRot.x - 360f);
		}
		else
		{
			m_mouseAbsolute.y = -(currentRot.x);
		}

		if (currentRot.y > 180)
		{
			m_mouseAbsolute.x = (currentRot.y - 360f);
		}
		else
		{
			m_mouseAbsolute.x = (currentRot.y);
		}
	}

	public static bool MouseLookButtonPressed()
	{
		return Input.GetMouseButton(1);
	}

	/// <summary>
	/// True when either Oculus Touch controller bit is present in the connected-controllers mask.
	/// </summary>
	public static bool AreTouchControlsConnected()
	{
		OVRInput.Controller connectedControllers = OVRInput.GetConnectedControllers();

		OVRInput.Controller activeController = OVRInput.GetActiveController();

		bool hasTouchR = ((connectedControllers & OVRInput.Controller.RTouch) != OVRInput.Controller.None);
		bool hasTouchL = ((connectedControllers & OVRInput.Controller.LTouch) != OVRInput.Controller.None);
		return hasTouchR || hasTouchL;
	}

	/// <summary>
	/// Only the chat window counts as UI here. It is false when no ChatController exists.
	/// </summary>
	public static bool IsCursorOverUI()
	{
		bool result = false;
		if (ChatController.HasInstance)
		{
			result = ChatController.Instance.CursorOverChat;
		}
		return result;
	}

	/// <summary>
	/// Tries three sources in order: a table hit within 100 units, then the y = 0 plane clamped to
	/// radius 9, then the player's cursor position. For example, a plane hit at (12, 0, 16) is 20
	/// from the origin and scales by 0.45 to (5.4, 0, 7.2).
	/// </summary>
	private Vector3 _getCursorPlacement()
	{
		Ray cursorRay = Player.LocalPlayer.GetInputPointerRay(false);
		RaycastHit hit;
		if (Physics.Raycast(cursorRay, out hit, MAX_GROUND_SEEK, TABLE_RAYCAST_MASK))
			return hit.point;

		float enter;
		if (m_flatPlaneBase.Raycast(cursorRay, out enter))
		{
			Vector3 flatPos = cursorRay.GetPoint(enter);
			float dist = Vector3.Distance(flatPos, new Vector3(0f, 0f, 0f));
			if (dist > MAP_RADIUS)
			{
				flatPos = flatPos * (MAP_RADIUS / dist);
			}
			return flatPos;
		}
		return Player.LocalPlayer.GetCursorPosition();
	}

	private void _updateCameraCooldownTimer()
	{
		m_cameraCooldownTimer -= Time.unscaledDeltaTime;
		if (m_cameraCooldownTimer <= 0.0f)
		{
			m_cameraCooldownTimer = 0;
		}
	}

	/// <summary>
	/// Casts along the rig's forward vector against the table layers, falling back to 8 below the
	/// local player.
	/// </summary>
	private Vector3 _getCursorPlacementCenter()
	{
		RaycastHit hit;
		if (Physics.Raycast(new Ray(m_cameraController.transform.position, m_cameraController.transform.forward), out hit, MAX_GROUND_SEEK, TABLE_RAYCAST_MASK))
		{
			return hit.point;
		}
		return (Player.LocalPlayer.transform.position + m_overviewFallbackOffset);
	}

	/// <summary>
	/// For each axis where the zoomed point leaves the bounds, MathUtil.ClosestToZero receives the
	/// running zoom and (bound − position) × facing on that axis. The result carries forward, so
	/// later axes test against the already reduced value.
	/// </summary>
	private float _clampZoomDelta(Vector3 vPos, Vector3 vFacing, float zoom, Bounds bounds)
	{
		Vector3 point = vPos + vFacing * zoom;
		Vector3 boundsMin = bounds.min;
		Vector3 boundsMax = bounds.max;

		for (int axis = 0; axis < 3; axis++)
		{
			float maxAxis = boundsMax[axis];
			float minAxis = boundsMin[axis];
			if (point[axis] > maxAxis)
			{
				zoom = MathUtil.ClosestToZero(zoom, (maxAxis - vPos[axis]) * vFacing[axis]);
			}
			if (point[axis] < minAxis)
			{
				zoom = MathUtil.ClosestToZero(zoom, (minAxis - vPos[axis]) * vFacing[axis]);
			}
		}

		return zoom;
	}

	/// <summary>
	/// Locks and hides the cursor, smooths the raw delta and accumulates it. Pitch is clamped to
	/// ±90 (half of 180). The pitch is rebuilt about the X axis, then the yaw is applied about
	/// world up expressed in local space.
	/// </summary>
	private void _updateMouseLook()
	{
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;

		// Get raw mouse input for a cleaner reading on more sensitive mice.
		Vector2 mouseDelta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));

		mouseDelta = Vector2.Scale(mouseDelta, new Vector2(m_sensitivity.x * m_smoothing.x, m_sensitivity.y * m_smoothing.y));

		// Interpolate mouse movement over time to apply smoothing delta.
		m_smoothMouse.x = Mathf.Lerp(m_smoothMouse.x, mouseDelta.x, 1f / m_smoothing.x);
		m_smoothMouse.y = Mathf.Lerp(m_smoothMouse.y, mouseDelta.y, 1f / m_smoothing.y);

		// Find the absolute mouse movement value from point zero.
		m_mouseAbsolute += m_smoothMouse;
		m_mouseAbsolute.y = Mathf.Clamp(m_mouseAbsolute.y, -m_clampInDegrees.y * 0.5f, m_clampInDegrees.y * 0.5f);
		Quaternion yOrient = Quaternion.AngleAxis(-m_mouseAbsolute.y, Vector3.right);
		m_cameraController.transform.localRotation = yOrient;
		Quaternion xOrient = Quaternion.AngleAxis(m_mouseAbsolute.x, m_cameraController.transform.InverseTransformDirection(Vector3.up));
		m_cameraController.transform.localRotation *= xOrient;
	}

	/// <summary>
	/// Requires a loaded map, because it dereferences Map.Instance.
	/// </summary>
	protected Transform TableCenter
	{
		get
		{
			return Map.Instance.TableCenter;
		}
	}

	public void SetCameraDelta(float cameraDelta)
	{
		m_cameraAngleDelta = cameraDelta;
	}

	public bool IsTransitioning()
	{
		return m_isCameraTransitioning;
	}

	/// <summary>
	/// Starts a forward transition from startPos to cameraPos, which _updateCameraTransition drives
	/// each frame. exactPosition drops the preferred height and the bounds so the target is reached
	/// as given. holdPosition keeps the camera there until ReleaseZoomToPosition.
	/// </summary>
	public void ZoomToPosition(CameraPosition cameraPos, VRRig startPos, bool exactPosition = false, bool holdPosition = false, ControllerNonVROptionalPOILerpSettings optionalSettings = null, Action transitionCompleteCallback = null)
	{
		m_transitionTimeProgress = 0;
		m_isCameraTransitioning = true;
		m_snapPosition = cameraPos;
		m_optionalLerpSettings = optionalSettings;
		m_holdCameraAfterTransition = holdPosition;
		m_releasedCameraHold = false;
		m_transitionCompleteCallback = transitionCompleteCallback;

		float? preferredHeight = this.m_preferredHeight;
		if (exactPosition)
		{
			preferredHeight = null;
		}
		m_transitionPoints = new CameraTransitionPoints(startPos, m_snapPosition, preferredHeight, exactPosition ? null : _getCameraBounds());
	}

	/// <summary>
	/// Only has effect while a held transition is active. The next update runs the progress back to
	/// 0, then calls this callback.
	/// </summary>
	public void ReleaseZoomToPosition(Action callback = null)
	{
		m_releasedCameraHold = true;
		m_transitionCompleteCallback = callback;
	}

	/// <summary>
	/// Stops at once, leaving the camera where it is, drops the callback without calling it, and
	/// re-enables tower cycling.
	/// </summary>
	public void CancelPositionLerp()
	{
		m_isCameraTransitioning = false;
		m_optionalLerpSettings = null;
		m_transitionPoints = null;
		m_releasedCameraHold = true;
		m_transitionCompleteCallback = null;
		TowerCyclingEnabled = true;
	}

	/// <summary>
	/// Feeds the player's speed settings into the camera step. Mouse handling is skipped while a
	/// transition runs, since held transitions service it themselves.
	/// </summary>
	protected void _updatePosRotNonVRCamera()
	{
		ControllerNonVRSettings settings = m_player.ControllerNonVRSettings;
		UpdatePosRotNonVRCamera(m_cameraController, settings.CameraSpeed, settings.CameraRotSpeed);

		if (!IsTransitioning())
			_updateNonVRMouse();
	}

	/// <summary>
	/// Seat 0 uses the object named Blu0, and any other seat uses Red0. It returns null if no such
	/// object exists.
	/// </summary>
	protected virtual GameObject _getFirstTowerCameraPosition()
	{
		if (Player.LocalPlayer.God.SeatNumber == 0)
		{
			return GameObject.Find("Blu0");
		}
		return GameObject.Find("Red0");
	}

	/// <summary>
	/// Unlike the tower lookup, this one checks that the local God exists before reading its seat.
	/// </summary>
	protected virtual GameObject _getOverviewPosition()
	{
		if (RALRENOR.Player.LocalPlayer.God && RALRENOR.Player.LocalPlayer.God.SeatNumber == 0)
		{
			return GameObject.Find("BluOverviewCamera");
		}
		return GameObject.Find("RedOverviewCamera");
	}

	protected virtual void _resetTowerCamera()
	{
		m_towerTransitionTarget = null;
	}

	protected virtual bool _isTowerCameraInitialState()
	{
		return m_towerTransitionTarget == null;
	}

	/// <summary>
	/// When the delay ends, the tower target is cleared, so the next cycle starts again from the
	/// closest tower.
	/// </summary>
	private IEnumerator ResetTowerCameraAfterSeconds(float time)
	{
		yield return new WaitForSeconds(time);
		_resetTowerCamera();
	}

	protected virtual void _resetTowerResetTime()
	{
		// An IEnumerator cannot be restarted, so the old one is stopped and a fresh one is created
		// and run on the local player.
		Player.LocalPlayer.StopCoroutine(m_transitionResetter);
		m_transitionResetter = ResetTowerCameraAfterSeconds(_getTowerCameraResetTime());
		Player.LocalPlayer.StartCoroutine(m_transitionResetter);
	}

	/// <summary>
	/// Maps linear progress through the optional curve, or through the player's curve. For example,
	/// with a linear curve, time 0.5 puts position and rotation halfway.
	/// </summary>
	protected virtual void _moveToTowerCameraSmooth(VRRig camera, CameraTransitionPoints transition, float time)
	{
		float amount;
		if (m_optionalLerpSettings != null)
		{
			amount = m_optionalLerpSettings.LerpCurve.Evaluate(time);
		}
		else
		{
			amount = m_player.ControllerNonVRSettings.LerpCurve.Evaluate(time);
		}

		camera.transform.position = Vector3.Lerp(transition.GetStartPos(), transition.GetEndPos(), amount);
		camera.transform.rotation = Quaternion.Lerp(transition.GetStartRot(), transition.GetEndRot(), amount);
	}

	protected virtual float _getTowerCameraResetTime()
	{
		return m_player.ControllerNonVRSettings.CameraTransitionResetTime;
	}

	/// <summary>
	/// Uses the optional settings first, then the realm lerp time when there is no ActiveRoomState,
	/// otherwise the tower lerp time.
	/// </summary>
	protected virtual float _getTowerCameraLerpTime()
	{
		if (m_optionalLerpSettings != null)
		{
			return m_optionalLerpSettings.LerpTime;
		}
		ControllerNonVRSettings csettings = m_player.ControllerNonVRSettings;
		if (ActiveRoomState.Instance == null)
		{
			return csettings.RealmCameraLerpTime;
		}
		return csettings.TowerCameraLerpTime;
	}

	/// <summary>
	/// Walks the ring through Next from the first tower, stopping when it is back at the start or
	/// after 20 steps. It keeps the tower with the highest dot product against the camera's local
	/// forward: straight ahead scores 1 and 90° off scores 0. It returns null if there is no first
	/// tower.
	/// </summary>
	protected virtual CameraPosition _closestTowerLooking()
	{
		float maxDot = float.MinValue;
		CameraPosition bestPos = null;
		
		GameObject firstCamera = _getFirstTowerCameraPosition();
		if (firstCamera == null)
		{
			return null;
		}
		CameraPosition tailPos = firstCamera.GetComponent<CameraPosition>();
		CameraPosition curPos = tailPos.GetComponent<CameraPosition>();
		int depth = 0;
		do
		{
			Vector3 pos = curPos.TowerPos.position;
			pos.y += TOWER_SIZE_ADJ;
			float dir = Vector3.Dot(CameraController.transform.InverseTransformPoint(pos).normalized, new Vector3(0.0f, 0.0f, 1.0f));
			if (dir > maxDot)
			{
				maxDot = dir;
				bestPos = curPos;
			}
			curPos = curPos.Next;
			++depth;
		}
		while (curPos != tailPos && depth < 20);

		return bestPos;
	}

	/// <summary>
	/// Places the rig on a ring around the table centre, facing inward, then pitches it down 34.5°.
	/// For example, angle 180, radius 11.5 and height 7.5 put it at centre + (0, 7.5, -11.5),
	/// looking along +Z.
	/// </summary>
	protected virtual void _initNonVRCamera()
	{
		Vector3 pos = Quaternion.Euler(0, m_currCameraAngle, 0) * (new Vector3(0, 0, m_radius));
		m_cameraController.transform.position = TableCenter.position + pos + new Vector3(0, m_camHeight, 0);

		Quaternion angleAdjust = Quaternion.AngleAxis(34.5f, new Vector3(1, 0, 0));
		Quaternion target = Quaternion.LookRotation(-pos.normalized) * angleAdjust;

		m_cameraController.transform.rotation = target;

		m_cameraController.GetComponent<FlyCamController>().enabled = false;
	}
}
