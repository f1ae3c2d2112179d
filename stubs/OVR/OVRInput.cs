// Stand-in for the Oculus Integration (Oculus Utilities for Unity): OVRInput. No Oculus headset, Touch
// controller or gamepad is connected here: every button reads released, every axis reads zero, and no
// controller is connected or active.
using System;
using UnityEngine;

public static class OVRInput
{
    [Flags]
    public enum Button
    {
        None = 0,
        One = 1 << 0,
        Two = 1 << 1,
        Three = 1 << 2,
        Four = 1 << 3,
        Start = 1 << 4,
        Back = 1 << 5,
        PrimaryShoulder = 1 << 6,
        PrimaryIndexTrigger = 1 << 7,
        PrimaryHandTrigger = 1 << 8,
        PrimaryThumbstick = 1 << 9,
        SecondaryShoulder = 1 << 10,
        SecondaryIndexTrigger = 1 << 11,
        SecondaryHandTrigger = 1 << 12,
        SecondaryThumbstick = 1 << 13,
        DpadUp = 1 << 14,
        DpadDown = 1 << 15,
        DpadLeft = 1 << 16,
        DpadRight = 1 << 17,
        Any = ~None
    }

    [Flags]
    public enum Controller
    {
        None = 0,
        LTouch = 1 << 0,
        RTouch = 1 << 1,
        Touch = LTouch | RTouch,
        Remote = 1 << 2,
        Gamepad = 1 << 4,
        Touchpad = 1 << 27,
        Active = unchecked((int)0x80000000),
        All = ~None
    }

    [Flags]
    public enum Axis1D
    {
        None = 0,
        PrimaryIndexTrigger = 1 << 0,
        PrimaryHandTrigger = 1 << 2,
        SecondaryIndexTrigger = 1 << 1,
        SecondaryHandTrigger = 1 << 3,
        Any = ~None
    }

    [Flags]
    public enum Axis2D
    {
        None = 0,
        PrimaryThumbstick = 1 << 0,
        PrimaryTouchpad = 1 << 2,
        SecondaryThumbstick = 1 << 1,
        SecondaryTouchpad = 1 << 3,
        Any = ~None
    }

    /// <summary>Whether the button is held on the controller; no controller is connected, so false.</summary>
    public static bool Get(Button virtualMask, Controller controllerMask = Controller.Active)
    {
        return false;
    }

    /// <summary>The axis value on the controller; no controller is connected, so 0.</summary>
    public static float Get(Axis1D virtualMask, Controller controllerMask = Controller.Active)
    {
        return 0f;
    }

    /// <summary>The stick position on the controller; no controller is connected, so zero.</summary>
    public static Vector2 Get(Axis2D virtualMask, Controller controllerMask = Controller.Active)
    {
        return Vector2.zero;
    }

    public static Controller GetActiveController()
    {
        return Controller.None;
    }

    public static Controller GetConnectedControllers()
    {
        return Controller.None;
    }

}
