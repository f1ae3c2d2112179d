// Stand-in for UnityEngine.Input: the keyboard and mouse of the desktop (non-VR mode). There is no device here:
// the start feeds key and mouse events read from its standard input through the Simulate* driver methods, and
// NextFrame() runs at the end of every frame (on Engine.FrameEnded) to clear the down/up-this-frame flags.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();

        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>(StringComparer.Ordinal);
        private static readonly HashSet<string> s_buttonsHeld = new HashSet<string>(StringComparer.Ordinal);
        private static readonly HashSet<string> s_buttonsDown = new HashSet<string>(StringComparer.Ordinal);
        private static readonly HashSet<string> s_buttonsUp = new HashSet<string>(StringComparer.Ordinal);

        private static Vector3 s_mousePosition;
        private static Vector3 s_lastFrameMousePosition;
        private static Vector2 s_mouseScrollDelta;
        private static string s_inputString = string.Empty;

        private static Dictionary<string, KeyCode> s_keyNames;

        static Input()
        {
            Engine.FrameEnded += NextFrame;
        }

        // ---- Unity's API ----

        public static Vector3 mousePosition
        {
            get { return s_mousePosition; }
        }

        public static Vector2 mouseScrollDelta
        {
            get { return s_mouseScrollDelta; }
        }

        /// <summary>The characters typed this frame.</summary>
        public static string inputString
        {
            get { return s_inputString; }
        }

        public static bool GetKey(KeyCode key)
        {
            return s_held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_up.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(MouseKey(button));
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(MouseKey(button));
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(MouseKey(button));
        }

        /// <summary>A value set with SimulateAxis wins; otherwise the standard axes come from the keys and mouse
        /// (Horizontal/Vertical from WASD and the arrows, "Mouse X"/"Mouse Y" from the mouse's motion this frame,
        /// "Mouse ScrollWheel" from the wheel). Axes of the game's own input settings read 0 until simulated.</summary>
        public static float GetAxis(string axisName)
        {
            // This equals GetAxisRaw, with no smoothing. Unity's GetAxis moves keyboard axes
            // toward their target over several frames by the axis's sensitivity and gravity, so it
            // can read values between -1 and 1.
            return GetAxisRaw(axisName);
        }

        public static float GetAxisRaw(string axisName)
        {
            if (axisName == null)
            {
                throw new ArgumentNullException("axisName");
            }

            float value;
            if (s_axes.TryGetValue(axisName, out value))
            {
                return value;
            }

            switch (axisName)
            {
                case "Horizontal":
                    return KeyAxis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical":
                    return KeyAxis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                case "Mouse X":
                    return (s_mousePosition.x - s_lastFrameMousePosition.x) * 0.1f;
                case "Mouse Y":
                    return (s_mousePosition.y - s_lastFrameMousePosition.y) * 0.1f;
                case "Mouse ScrollWheel":
                    return s_mouseScrollDelta.y * 0.1f;
                default:
                    // An axis name not matched above reads 0 here. Unity throws an
                    // ArgumentException for an axis that is not set up in the input settings.
                    return 0f;
            }
        }

        /// <summary>A button set with SimulateButton, or one of Unity's default buttons from its keys
        /// (Fire1, Fire2, Fire3, Jump, Submit, Cancel).</summary>
        public static bool GetButton(string buttonName)
        {
            if (s_buttonsHeld.Contains(buttonName))
            {
                return true;
            }
            KeyCode[] keys = DefaultButtonKeys(buttonName);
            for (int i = 0; i < keys.Length; i++)
            {
                if (s_held.Contains(keys[i]))
                {
                    return true;
                }
            }
            // A button name that is neither simulated nor one of the defaults gives false here.
            // Unity throws an ArgumentException for a button that is not set up in the input
            // settings.
            return false;
        }

        public static void ResetInputAxes()
        {
            s_axes.Clear();
            s_held.Clear();
            s_buttonsHeld.Clear();
        }

        // ---- driver methods (not Unity's): the start and the tests feed the devices' events ----

        public static void SimulateKeyDown(KeyCode key)
        {
            if (s_held.Add(key))
            {
                s_down.Add(key);
                char c = TypedChar(key);
                if (c != '\0')
                {
                    s_inputString += c;
                }
            }
        }

        /// <summary>Characters typed this frame (inputString), as a keyboard types them.</summary>
        public static void SimulateTyping(string text)
        {
            s_inputString += text;
        }

        public static void SimulateKeyUp(KeyCode key)
        {
            if (s_held.Remove(key))
            {
                s_up.Add(key);
            }
        }

        public static void SimulateMousePosition(Vector3 position)
        {
            s_mousePosition = position;
        }

        public static void SimulateMouseButtonDown(int button)
        {
            SimulateKeyDown(MouseKey(button));
        }

        public static void SimulateMouseButtonUp(int button)
        {
            SimulateKeyUp(MouseKey(button));
        }

        /// <summary>Sets an axis's value until it is set again; NaN removes it.</summary>
        public static void SimulateAxis(string name, float value)
        {
            if (float.IsNaN(value))
            {
                s_axes.Remove(name);
            }
            else
            {
                s_axes[name] = value;
            }
        }

        /// <summary>Run at the end of each frame (Input listens to Engine.FrameEnded): clears the down/up-this-frame
        /// flags, the typed characters and the wheel, and takes the mouse position as the start of the next frame's
        /// motion.</summary>
        public static void NextFrame()
        {
            s_down.Clear();
            s_up.Clear();
            s_buttonsDown.Clear();
            s_buttonsUp.Clear();
            s_inputString = string.Empty;
            s_mouseScrollDelta = Vector2.zero;
            s_lastFrameMousePosition = s_mousePosition;
        }

        /// <summary>Unity's KeyCode for a key name as Input.GetKey(string) takes it ("a", "space", "left shift",
        /// "up", "[1]", "f1", "mouse 0"…); also accepts the KeyCode's own name.</summary>
        public static KeyCode KeyFromName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (s_keyNames == null)
            {
                s_keyNames = BuildKeyNames();
            }
            KeyCode key;
            if (s_keyNames.TryGetValue(name.ToLowerInvariant(), out key))
            {
                return key;
            }
            if (Enum.TryParse(name, true, out key))
            {
                return key;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        private static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6)
            {
                throw new ArgumentException("Invalid mouse button index!");
            }
            return KeyCode.Mouse0 + button;
        }

        private static float KeyAxis(KeyCode positive, KeyCode altPositive, KeyCode negative, KeyCode altNegative)
        {
            float value = 0f;
            if (s_held.Contains(positive) || s_held.Contains(altPositive))
            {
                value += 1f;
            }
            if (s_held.Contains(negative) || s_held.Contains(altNegative))
            {
                value -= 1f;
            }
            return value;
        }

        private static readonly KeyCode[] s_none = new KeyCode[0];
        private static readonly KeyCode[] s_fire1 = { KeyCode.LeftControl, KeyCode.Mouse0 };
        private static readonly KeyCode[] s_fire2 = { KeyCode.LeftAlt, KeyCode.Mouse1 };
        private static readonly KeyCode[] s_fire3 = { KeyCode.LeftShift, KeyCode.Mouse2 };
        private static readonly KeyCode[] s_jump = { KeyCode.Space };
        private static readonly KeyCode[] s_submit = { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space };
        private static readonly KeyCode[] s_cancel = { KeyCode.Escape };

        private static KeyCode[] DefaultButtonKeys(string buttonName)
        {
            switch (buttonName)
            {
                case "Fire1":
                    return s_fire1;
                case "Fire2":
                    return s_fire2;
                case "Fire3":
                    return s_fire3;
                case "Jump":
                    return s_jump;
                case "Submit":
                    return s_submit;
                case "Cancel":
                    return s_cancel;
                default:
                    return s_none;
            }
        }

        private static char TypedChar(KeyCode key)
        {
            bool shift = s_held.Contains(KeyCode.LeftShift) || s_held.Contains(KeyCode.RightShift);
            if (key >= KeyCode.A && key <= KeyCode.Z)
            {
                char c = (char)('a' + (key - KeyCode.A));
                return shift ? char.ToUpperInvariant(c) : c;
            }
            // Shift is ignored for digits and for the symbol keys cast in the default case below,
            // so holding Shift and pressing Alpha1 adds '1' to inputString. In Unity, inputString
            // holds the character the operating system produces for the keys pressed.
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
            {
                return (char)('0' + (key - KeyCode.Alpha0));
            }
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9)
            {
                return (char)('0' + (key - KeyCode.Keypad0));
            }
            switch (key)
            {
                case KeyCode.Space:
                    return ' ';
                case KeyCode.Backspace:
                    return '\b';
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    return '\n';
                default:
                    if ((int)key >= 33 && (int)key <= 126)
                    {
                        return (char)(int)key;
                    }
                    return '\0';
            }
        }

        private static Dictionary<string, KeyCode> BuildKeyNames()
        {
            var names = new Dictionary<string, KeyCode>(StringComparer.Ordinal);
            for (int i = 0; i < 26; i++)
            {
                names[((char)('a' + i)).ToString()] = KeyCode.A + i;
            }
            for (int i = 0; i < 10; i++)
            {
                names[i.ToString()] = KeyCode.Alpha0 + i;
                names["[" + i + "]"] = KeyCode.Keypad0 + i;
            }
            for (int i = 1; i <= 15; i++)
            {
                names["f" + i] = KeyCode.F1 + (i - 1);
            }
            for (int i = 0; i <= 6; i++)
            {
                names["mouse " + i] = KeyCode.Mouse0 + i;
            }
            for (int i = 0; i < 20; i++)
            {
                names["joystick button " + i] = KeyCode.JoystickButton0 + i;
                for (int j = 1; j <= 8; j++)
                {
                    names["joystick " + j + " button " + i] = KeyCode.JoystickButton0 + 20 * j + i;
                }
            }
            names["[.]"] = KeyCode.KeypadPeriod;
            names["[/]"] = KeyCode.KeypadDivide;
            names["[*]"] = KeyCode.KeypadMultiply;
            names["[-]"] = KeyCode.KeypadMinus;
            names["[+]"] = KeyCode.KeypadPlus;
            names["enter"] = KeyCode.KeypadEnter;
            names["[equals]"] = KeyCode.KeypadEquals;
            names["equals"] = KeyCode.Equals;
            names["up"] = KeyCode.UpArrow;
            names["down"] = KeyCode.DownArrow;
            names["right"] = KeyCode.RightArrow;
            names["left"] = KeyCode.LeftArrow;
            names["insert"] = KeyCode.Insert;
            names["home"] = KeyCode.Home;
            names["end"] = KeyCode.End;
            names["page up"] = KeyCode.PageUp;
            names["page down"] = KeyCode.PageDown;
            names["backspace"] = KeyCode.Backspace;
            names["tab"] = KeyCode.Tab;
            names["clear"] = KeyCode.Clear;
            names["return"] = KeyCode.Return;
            names["pause"] = KeyCode.Pause;
            names["escape"] = KeyCode.Escape;
            names["space"] = KeyCode.Space;
            names["delete"] = KeyCode.Delete;
            names["numlock"] = KeyCode.Numlock;
            names["caps lock"] = KeyCode.CapsLock;
            names["scroll lock"] = KeyCode.ScrollLock;
            names["right shift"] = KeyCode.RightShift;
            names["left shift"] = KeyCode.LeftShift;
            names["right ctrl"] = KeyCode.RightControl;
            names["left ctrl"] = KeyCode.LeftControl;
            names["right alt"] = KeyCode.RightAlt;
            names["left alt"] = KeyCode.LeftAlt;
            names["right cmd"] = KeyCode.RightCommand;
            names["left cmd"] = KeyCode.LeftCommand;
            names["left windows"] = KeyCode.LeftWindows;
            names["right windows"] = KeyCode.RightWindows;
            names["alt gr"] = KeyCode.AltGr;
            names["help"] = KeyCode.Help;
            names["print screen"] = KeyCode.Print;
            names["sys req"] = KeyCode.SysReq;
            names["break"] = KeyCode.Break;
            names["menu"] = KeyCode.Menu;
            names["!"] = KeyCode.Exclaim;
            names["\""] = KeyCode.DoubleQuote;
            names["#"] = KeyCode.Hash;
            names["$"] = KeyCode.Dollar;
            names["&"] = KeyCode.Ampersand;
            names["'"] = KeyCode.Quote;
            names["("] = KeyCode.LeftParen;
            names[")"] = KeyCode.RightParen;
            names["*"] = KeyCode.Asterisk;
            names["+"] = KeyCode.Plus;
            names[","] = KeyCode.Comma;
            names["-"] = KeyCode.Minus;
            names["."] = KeyCode.Period;
            names["/"] = KeyCode.Slash;
            names[":"] = KeyCode.Colon;
            names[";"] = KeyCode.Semicolon;
            names["<"] = KeyCode.Less;
            names["="] = KeyCode.Equals;
            names[">"] = KeyCode.Greater;
            names["?"] = KeyCode.Question;
            names["@"] = KeyCode.At;
            names["["] = KeyCode.LeftBracket;
            names["\\"] = KeyCode.Backslash;
            names["]"] = KeyCode.RightBracket;
            names["^"] = KeyCode.Caret;
            names["_"] = KeyCode.Underscore;
            names["`"] = KeyCode.BackQuote;
            return names;
        }
    }
}
