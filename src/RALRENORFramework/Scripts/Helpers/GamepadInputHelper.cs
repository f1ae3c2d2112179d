/*
 * Maps named gamepad buttons, triggers and sticks onto OVRInput, querying the Gamepad controller
 * in every call. The three Get overloads translate an enum value to its OVRInput counterpart and
 * return false, 0 or a zero vector for anything unmapped. IsActionPressed and IsAnyButtonPressed
 * build on them and count a trigger as pressed from 0.9 upward.
 */
using UnityEngine;

public static class GamepadInputHelper
{
    public enum GamepadButtons
    {
        BUTTON_A,
        BUTTON_B,
        BUTTON_X,
        BUTTON_Y,

        BUTTON_LEFT_BUMPER,
        BUTTON_RIGHT_BUMPER,

        BUTTON_START,
        BUTTON_SELECT
    }

    public enum GamepadAxis1D
    {
        AXIS_LEFT_TRIGGER,
        AXIS_RIGHT_TRIGGER
    }

    public enum GamepadAxis2D
    {
        AXIS_LEFT_ANALOG,
        AXIS_RIGHT_ANALOG
    }

    /// <summary>
    /// OVRInput.Get reports held state, so this is true on every frame the button stays down, not
    /// just the first.
    /// </summary>
    public static bool Get(GamepadButtons button)
    {
        var oVR_Button = OVRInput.Button.None;;
        switch (button)
        {
            case GamepadButtons.BUTTON_A:
                oVR_Button = OVRInput.Button.One;
                break;
            case GamepadButtons.BUTTON_B:
                oVR_Button = OVRInput.Button.Two;
                break;
            case GamepadButtons.BUTTON_X:
                oVR_Button = OVRInput.Button.Three;
                break;
            case GamepadButtons.BUTTON_Y:
                oVR_Button = OVRInput.Button.Four;
                break;
            case GamepadButtons.BUTTON_LEFT_BUMPER:
                oVR_Button = OVRInput.Button.PrimaryShoulder;
                break;
            case GamepadButtons.BUTTON_RIGHT_BUMPER:
                oVR_Button = OVRInput.Button.SecondaryShoulder;
                break;
            case GamepadButtons.BUTTON_START:
                oVR_Button = OVRInput.Button.Start;
                break;
            case GamepadButtons.BUTTON_SELECT:
                oVR_Button = OVRInput.Button.Back;
                break;
            default:
                return false;
        }

        return OVRInput.Get(oVR_Button, OVRInput.Controller.Gamepad);
    }

    /// <summary>
    /// Returns the trigger's analog pull without any threshold; callers decide what counts as
    /// pressed.
    /// </summary>
    public static float Get(GamepadAxis1D axis)
    {
        var oVR_Axis = OVRInput.Axis1D.None;
        switch (axis)
        {
            case GamepadAxis1D.AXIS_LEFT_TRIGGER:
                oVR_Axis = OVRInput.Axis1D.PrimaryIndexTrigger;
                break;
            case GamepadAxis1D.AXIS_RIGHT_TRIGGER:
                oVR_Axis = OVRInput.Axis1D.SecondaryIndexTrigger;
                break;

            default:
                return 0.0f;
        }

        return OVRInput.Get(oVR_Axis, OVRInput.Controller.Gamepad);
    }

    /// <summary>
    /// The default branch returns the same zero vector as a centered stick, so an unknown axis
    /// reads as no input.
    /// </summary>
    public static Vector2 Get(GamepadAxis2D axis)
    {
        var oVR_Axis = OVRInput.Axis2D.None;
        switch (axis)
        {
            case GamepadAxis2D.AXIS_LEFT_ANALOG:
                oVR_Axis = OVRInput.Axis2D.PrimaryThumbstick;
                break;
            case GamepadAxis2D.AXIS_RIGHT_ANALOG:
                oVR_Axis = OVRInput.Axis2D.SecondaryThumbstick;
                break;

            default:
                return new Vector2(0.0f, 0.0f);

        }

        return OVRInput.Get(oVR_Axis, OVRInput.Controller.Gamepad);
    }

    /// <summary>
    /// A, X, or a right-trigger pull of 0.9 or more counts as the action; for example, a 0.85 pull
    /// with no buttons returns false.
    /// </summary>
    public static bool IsActionPressed()
    {
        bool aButton = Get(GamepadButtons.BUTTON_A);
        bool xButton = Get(GamepadButtons.BUTTON_X);
        float triggerPull = Get(GamepadAxis1D.AXIS_RIGHT_TRIGGER);

        return aButton || xButton || triggerPull >= 0.9f;
    }

    /// <summary>
    /// Returns early when OVRInput's Any button is down on the gamepad. Otherwise either trigger
    /// counts at 0.9 or more, so left 0.95 with right 0 returns true.
    /// </summary>
    public static bool IsAnyButtonPressed()
    {
        if(OVRInput.Get(OVRInput.Button.Any, OVRInput.Controller.Gamepad))
        {
            return true;
        }

        float rightTriggerPull = Get(GamepadAxis1D.AXIS_RIGHT_TRIGGER);
        float leftTriggerPull = Get(GamepadAxis1D.AXIS_LEFT_TRIGGER);

        if (rightTriggerPull >= 0.9f || leftTriggerPull >= 0.9f)
        {
            return true;
        }

        return false;
    }
}
