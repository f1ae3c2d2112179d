/*
 * Connects a ComfortSettingsController menu to the current player's comfort settings. The
 * constructor sets the menu controls from the saved ComfortSettingsData and the proximity radius,
 * then registers a handler for each menu event. Each handler writes the new choice into the
 * player's settings or a live system such as ProximityManager, ControllerSetup, the local Player
 * or the VR rig. It then pushes the stored value back to the menu, so the menu shows what was
 * saved. The handlers cast their source to ComfortSettingsController, so they expect that
 * controller type to raise the events.
 */
using UnityEngine;
using RALRENOR.UI.Controllers;
using RALRENOR;
using SSTP;

public class ComfortSettingsHandlers
{
    /// <summary>
    /// Kept for the save-orbit handler, which reports to this controller rather than to the event
    /// source.
    /// </summary>
    ComfortSettingsController m_comfortController;

    /// <summary>
    /// Orbit button indices stored in TableOrbitIndex; the constructor's lambdas bind each orbit
    /// button event to one of them.
    /// </summary>
    private const int ZERO_ORBIT_INDEX = 0;
    
    private const int FIFTEEN_ORBIT_INDEX = 1;
    
    private const int THIRTY_ORBIT_INDEX = 2;
    
    private const int FORTY_ORBIT_INDEX = 3;

    public ComfortSettingsHandlers(ComfortSettingsController controller)
    {
        m_comfortController = controller;

        // Read once here to set the menu; the handlers read PlayerProfile.CurrentPlayer again each
        // time they run.
        ComfortSettingsData data = PlayerProfile.CurrentPlayer.ComfortSettings;

        //stuff that initializes the buttons 
        controller.SetTableOrbitIndex(data.TableOrbitIndex);
        controller.SetMetresText(ProximityManager.Instance.GlobalRadius);
        controller.SetControlMethodIndex(data.ControlMethodIndex);


        controller.SetVignette(data.m_vignetteOn);
        controller.SetWristWidget(data.AttachWristWidget);
        controller.SetForwardDir(data.ForwardMovementControl);

        //Add Event Handlers
        controller.AddEventHandler(ComfortSettingsController.Event.IncreasePersonalSpacePressed, _onIncreasePersonalSpacePressed);
        controller.AddEventHandler(ComfortSettingsController.Event.DecreasePersonalSpacePressed, _onDecreasePersonalSpacePressed);
        // Each lambda captures a fixed value, so one handler serves several buttons.
        controller.AddEventHandler(ComfortSettingsController.Event.ZeroOrbitPressed, (c) => { _onOrbitPressed(c, ZERO_ORBIT_INDEX); });
        controller.AddEventHandler(ComfortSettingsController.Event.FifteenOrbitPressed, (c) => { _onOrbitPressed(c, FIFTEEN_ORBIT_INDEX); });
        controller.AddEventHandler(ComfortSettingsController.Event.ThirtyOrbitPressed, (c) => { _onOrbitPressed(c, THIRTY_ORBIT_INDEX); });
        controller.AddEventHandler(ComfortSettingsController.Event.FortyOrbitPressed, (c) => { _onOrbitPressed(c, FORTY_ORBIT_INDEX); });
        controller.AddEventHandler(ComfortSettingsController.Event.GazePressed, (c) => { _onPointerMethodPressed(c, ControllerSetup.PointerMode.Gaze); });
        controller.AddEventHandler(ComfortSettingsController.Event.LeftHandPressed, (c) => { _onPointerMethodPressed(c, ControllerSetup.PointerMode.LeftHand); });
        controller.AddEventHandler(ComfortSettingsController.Event.RightHandPressed, (c) => { _onPointerMethodPressed(c, ControllerSetup.PointerMode.RightHand); });
        controller.AddEventHandler(ComfortSettingsController.Event.SaveOrbitPressed, _onSaveOrbitPressed);

        controller.AddEventHandler(ComfortSettingsController.Event.VignetteOffPressed, (c) => { _onVignettePressed(c, false); });
        controller.AddEventHandler(ComfortSettingsController.Event.VignetteOnPressed, (c) => { _onVignettePressed(c, true); });

        controller.AddEventHandler(ComfortSettingsController.Event.WristWidgetOffPressed, (c) => { _onWristWidgetPressed(c, false); });
        controller.AddEventHandler(ComfortSettingsController.Event.WristWidgetOnPressed, (c) => { _onWristWidgetPressed(c, true); });

        controller.AddEventHandler(ComfortSettingsController.Event.ForwardDirGroundPressed, (c) => { _onForwardDirPressed(c, SpectatorControllerLogic.ForwardDirControl.GroundArrow); });
        controller.AddEventHandler(ComfortSettingsController.Event.ForwardDirFacingPressed, (c) => { _onForwardDirPressed(c, SpectatorControllerLogic.ForwardDirControl.FacingDirection); });
        controller.AddEventHandler(ComfortSettingsController.Event.ForwardDirLeftPressed, (c) => { _onForwardDirPressed(c, SpectatorControllerLogic.ForwardDirControl.LeftHand); });
        controller.AddEventHandler(ComfortSettingsController.Event.ForwardDirRightPressed, (c) => { _onForwardDirPressed(c, SpectatorControllerLogic.ForwardDirControl.RightHand); });
    }

    private void _onIncreasePersonalSpacePressed(Controller source)
    {
        // Changes the radius by 0.5 per press, then refreshes the readout and buttons from
        // whatever radius ProximityManager reports afterwards.
        ProximityManager.Instance.SetGlobalRadius(ProximityManager.Instance.GlobalRadius + 0.5f);
        _setPersonalSpaceController(source);
    }
    
    private void _onDecreasePersonalSpacePressed(Controller source)
    {
        ProximityManager.Instance.SetGlobalRadius(ProximityManager.Instance.GlobalRadius - 0.5f);
        _setPersonalSpaceController(source);
    }

    /// <summary>
    /// Enables increase only while the radius is below MaxGlobalRadius and decrease only while it
    /// is above MinGlobalRadius. For example, at the maximum only decrease remains usable.
    /// </summary>
    private void _setPersonalSpaceController(Controller source)
    {
        (source as ComfortSettingsController).SetMetresText(ProximityManager.Instance.GlobalRadius);
        (source as ComfortSettingsController).ValidateIncreasePersonalSpaceButton(ProximityManager.Instance.GlobalRadius < ProximityManager.Instance.MaxGlobalRadius);
        (source as ComfortSettingsController).ValidateDecreasePersonalSpaceButton(ProximityManager.Instance.GlobalRadius > ProximityManager.Instance.MinGlobalRadius);
    }

    private void _onOrbitPressed(Controller source,  int value)
    {
        // Stores the index, then updates the menu from the stored settings rather than from the
        // argument.
        PlayerProfile.CurrentPlayer.ComfortSettings.TableOrbitIndex = value;
        _setTableOrbitController(source);
        
    }

    private void _setTableOrbitController(Controller source)
    {
        ComfortSettingsData data = PlayerProfile.CurrentPlayer.ComfortSettings;
        (source as ComfortSettingsController).SetTableOrbitIndex(data.TableOrbitIndex);
    }
    
    private void _onPointerMethodPressed(Controller source, ControllerSetup.PointerMode pointerMode)
    {
        // Stored as the enum's integer value, so ControlMethodIndex follows the PointerMode order.
        PlayerProfile.CurrentPlayer.ComfortSettings.ControlMethodIndex = (int) pointerMode;
        // ControllerSetup is found by a scene search on every press.
        Object.FindObjectOfType<ControllerSetup>().SwitchPointerMode(pointerMode);
        
        _setControlMethodController(source);

        // Runs after SwitchPointerMode, so the local player rebuilds its controller settings and
        // tooltips for the new pointer mode.
        Player.LocalPlayer.SetUpControllerSettings();
        Player.LocalPlayer.RefreshTooltips();
    }
    
    private void _setControlMethodController(Controller source)
    {
        ComfortSettingsData data = PlayerProfile.CurrentPlayer.ComfortSettings;
        (source as ComfortSettingsController).SetControlMethodIndex(data.ControlMethodIndex);
    }

    private void _onVignettePressed(Controller source, bool value)
    {
        //enables/disables vignette
        ComfortSettingsData data = PlayerProfile.CurrentPlayer.ComfortSettings;
        
        data.m_vignetteOn = value;
        (source as ComfortSettingsController).SetVignette(data.m_vignetteOn);
    }
    
    private void _onWristWidgetPressed(Controller source, bool value)
    {
        ComfortSettingsData data = PlayerProfile.CurrentPlayer.ComfortSettings;
        
        //enables/disables wrist widgets
        data.AttachWristWidget = value;
        (source as ComfortSettingsController).SetWristWidget(data.AttachWristWidget);
    }

    private void _onForwardDirPressed(Controller source, SpectatorControllerLogic.ForwardDirControl type)
    {
        ComfortSettingsData data = PlayerProfile.CurrentPlayer.ComfortSettings;

        // Stored as an int, like ControlMethodIndex, and applied at once to the local player's
        // spectator controls.
        data.ForwardMovementControl = (int)type;

        Player.LocalPlayer.SetSpectatorControllerLogicForwardDir(type);

        (source as ComfortSettingsController).SetForwardDir(data.ForwardMovementControl);
    }
    
    /**
     * Called whenever the save orbit button is pressed.
     * Stores the current camera position on the VR rig and in the comfort settings.
     */
    private void _onSaveOrbitPressed(Controller source)
    {
        ComfortSettingsData data = PlayerProfile.CurrentPlayer.ComfortSettings;

        VRRig vrRig = Object.FindObjectOfType<VRRig>();
        
        //This will store the user's delta from the base game table position. This is vital for
        //the replay system to work. 

        Vector3 globalCameraPos = Camera.main.transform.position;
        Vector3 vrRigPos = vrRig.transform.position;
        // Camera offset from the rig in world space. Rotating it by the inverse rig rotation
        // stores it in the rig's local frame.
        Vector3 delta = globalCameraPos - vrRigPos;
        vrRig.VRControls.CameraDelta = Quaternion.Inverse(vrRig.transform.rotation) * delta;
        vrRig.VRControls.PositionCameraWithinTrackingSpace(globalCameraPos);
        // Height is the camera's world y, and radius is the absolute value of its world z. For
        // example, a camera at (1, 1.6, -2.5) gives height 1.6 and radius 2.5.
        vrRig.CameraHeight = globalCameraPos.y;
        vrRig.CameraRadius = Mathf.Abs(globalCameraPos.z);

        //save this data
        if (data != null)
        {
            // Reached only when settings exist; the rig values above are set either way.
            data.m_cameraHeight = vrRig.CameraHeight;
            data.m_cameraRadius = vrRig.CameraRadius;
        }
        
        // Uses the controller given to the constructor, not the source argument.
        m_comfortController.TriggerSavedText();
    }

}
