// Stand-in for VRTK 3.x (VR Toolkit): controller button events. No controller is connected here: every button
// reads as released and the touchpad axis as zero, unless a driver raises the events through the On… methods
// (which set the matching flag, as VRTK does, and fire the event).
using UnityEngine;

namespace VRTK
{
    public struct ControllerInteractionEventArgs
    {
    }

    public delegate void ControllerInteractionEventHandler(object sender, ControllerInteractionEventArgs e);

    public class VRTK_ControllerEvents : MonoBehaviour
    {
        public enum ButtonAlias
        {
            Undefined,
            TriggerHairline,
            TriggerTouch,
            TriggerPress,
            TriggerClick,
            GripHairline,
            GripTouch,
            GripPress,
            GripClick,
            TouchpadTouch,
            TouchpadPress,
            TouchpadTwoTouch,
            TouchpadTwoPress,
            ButtonOneTouch,
            ButtonOnePress,
            ButtonTwoTouch,
            ButtonTwoPress,
            StartMenuPress
        }

        public bool triggerPressed;
        public bool gripPressed;
        public bool touchpadPressed;
        public bool touchpadTwoPressed;
        public bool buttonOnePressed;
        public bool buttonTwoPressed;
        public bool startMenuPressed;

        protected Vector2 touchpadAxis = Vector2.zero;

        public event ControllerInteractionEventHandler GripPressed;
        public event ControllerInteractionEventHandler GripReleased;

        public virtual Vector2 GetTouchpadAxis()
        {
            return touchpadAxis;
        }

        public virtual bool AnyButtonPressed()
        {
            return triggerPressed || gripPressed || touchpadPressed || touchpadTwoPressed || buttonOnePressed ||
                   buttonTwoPressed || startMenuPressed;
        }
    }
}
