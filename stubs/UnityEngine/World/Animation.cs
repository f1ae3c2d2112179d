// Stand-in for the Unity engine's animation (Mecanim Animator, legacy Animation): no pose is animated.
// Animator parameters are stored and read back; Play/CrossFade record the current state, whose time advances
// each frame; a controller may list states (with their length, clip and StateMachineBehaviours) and
// transitions on parameters, which the Animator follows, calling the behaviours' OnStateEnter/Update/Exit.
// Legacy Animation plays its clips for their length and sends their AnimationEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    // How a controller transition tests a parameter.
    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4,
        Equals = 6,
        NotEqual = 7
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public struct AnimatorStateInfo
    {
        internal int m_fullPathHash;
        internal int m_shortNameHash;
        internal int m_tagHash;
        internal float m_normalizedTime;
        internal float m_length;
        internal float m_speed;
        internal bool m_loop;

        public int fullPathHash { get { return m_fullPathHash; } }
        public int shortNameHash { get { return m_shortNameHash; } }
        public float length { get { return m_length; } }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_clip;
        internal float m_weight;
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class AnimationEvent
    {
        public AnimationEvent()
        {
            functionName = "";
            stringParameter = "";
        }

        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public float time { get; set; }
        public AnimatorStateInfo animatorStateInfo { get; internal set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
    }

    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
        private float m_length = 1f;

        public AnimationClip()
        {
            name = "";
        }

        // Stand-in: clips have no curves, so their length is set directly.
        public float length
        {
            get { return m_length; }
            set { m_length = value; }
        }

        public WrapMode wrapMode { get; set; }

        public AnimationEvent[] events
        {
            get { return m_events.ToArray(); }
            set
            {
                m_events.Clear();
                if (value != null)
                    m_events.AddRange(value);
                m_events.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        // Sends the events with time in (from, to] (from the very start: [0, to]) to the GameObject.
        internal void SendEvents(GameObject go, float from, float to, AnimatorStateInfo stateInfo)
        {
            if (go == null)
                return;
            foreach (AnimationEvent e in m_events.ToArray())
            {
                if ((e.time > from || (from <= 0f && e.time >= 0f)) && e.time <= to)
                {
                    e.animatorStateInfo = stateInfo;
                    AnimatorClipInfo info = new AnimatorClipInfo();
                    info.m_clip = this;
                    info.m_weight = 1f;
                    e.animatorClipInfo = info;
                    object arg = EventArgument(go, e);
                    // With DontRequireReceiver, nothing is reported when no component has the
                    // method. Unity logs an error that the AnimationEvent has no receiver.
                    go.SendMessage(e.functionName, arg, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // The argument of the receiving method: the event itself, or its one parameter of the right type.
        private static object EventArgument(GameObject go, AnimationEvent e)
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c == null)
                    continue;
                foreach (System.Reflection.MethodInfo m in c.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                {
                    if (m.Name != e.functionName)
                        continue;
                    System.Reflection.ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0)
                        return null;
                    Type t = ps[0].ParameterType;
                    if (t == typeof(AnimationEvent)) return e;
                    if (t == typeof(string)) return e.stringParameter;
                    if (t == typeof(float)) return e.floatParameter;
                    if (t == typeof(int)) return e.intParameter;
                    if (t.IsEnum) return Enum.ToObject(t, e.intParameter);
                    return e.objectReferenceParameter;
                }
            }
            return e;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        // A state of the stand-in state machine.
        internal class State
        {
            public string Name;
            public int ShortHash;
            public int FullHash;
            public int TagHash;
            public float Length = 1f;
            public bool Loop;
            public float Speed = 1f;
            public AnimationClip Clip;
            /// <summary>
            /// There is one list per state, so every Animator using this controller calls the same
            /// behaviour objects and shares their fields. Unity gives each Animator its own copies.
            /// </summary>
            public readonly List<StateMachineBehaviour> Behaviours = new List<StateMachineBehaviour>();
        }

        internal class Condition
        {
            public string Parameter;
            public AnimatorConditionMode Mode;
            public float Threshold;
        }

        internal class Transition
        {
            public string From;
            public string To;
            public bool HasExitTime;
            public float ExitTime = 1f;
            public readonly List<Condition> Conditions = new List<Condition>();
        }

        internal readonly List<State> m_states = new List<State>();
        internal readonly List<Transition> m_transitions = new List<Transition>();
        internal readonly List<AnimatorControllerParameter> m_parameters = new List<AnimatorControllerParameter>();
        private readonly List<AnimationClip> m_clips = new List<AnimationClip>();

        public RuntimeAnimatorController()
        {
            name = "";
        }

        public AnimationClip[] animationClips
        {
            get
            {
                List<AnimationClip> clips = new List<AnimationClip>(m_clips);
                foreach (State s in m_states)
                {
                    if (s.Clip != null && !clips.Contains(s.Clip))
                        clips.Add(s.Clip);
                }
                return clips.ToArray();
            }
        }

        // Stand-in only: declares a parameter with its default value.
        public void AddParameter(string parameterName, AnimatorControllerParameterType type, float defaultValue = 0f)
        {
            AnimatorControllerParameter p = new AnimatorControllerParameter();
            p.name = parameterName;
            p.type = type;
            p.defaultFloat = defaultValue;
            p.defaultInt = (int)defaultValue;
            p.defaultBool = defaultValue != 0f;
            m_parameters.Add(p);
        }

        // Stand-in only: adds a state (the first added is the default state). Its clip, if given, sets the length.
        public void AddState(string stateName, float length = 1f, bool loop = false, AnimationClip clip = null, string tag = null, params StateMachineBehaviour[] behaviours)
        {
            State s = new State();
            s.Name = stateName;
            s.ShortHash = Animator.StringToHash(stateName);
            s.FullHash = Animator.StringToHash("Base Layer." + stateName);
            s.TagHash = Animator.StringToHash(tag ?? "");
            s.Clip = clip;
            s.Length = clip != null ? clip.length : length;
            s.Loop = loop;
            if (behaviours != null)
            {
                foreach (StateMachineBehaviour b in behaviours)
                {
                    if (b != null)
                        s.Behaviours.Add(b);
                }
            }
            m_states.Add(s);
        }

        // Stand-in only: a transition from a state (null: from any state) to another, taken when all conditions
        // hold (each is "parameter", AnimatorConditionMode, threshold) and, with exitTime >= 0, once the
        // state's normalized time reaches exitTime.
        public void AddTransition(string fromState, string toState, float exitTime = -1f, params object[] conditions)
        {
            Transition t = new Transition();
            t.From = fromState;
            t.To = toState;
            t.HasExitTime = exitTime >= 0f;
            t.ExitTime = exitTime;
            if (conditions != null)
            {
                for (int i = 0; i + 2 < conditions.Length; i += 3)
                {
                    Condition c = new Condition();
                    c.Parameter = (string)conditions[i];
                    c.Mode = (AnimatorConditionMode)conditions[i + 1];
                    c.Threshold = Convert.ToSingle(conditions[i + 2]);
                    t.Conditions.Add(c);
                }
            }
            m_transitions.Add(t);
        }

        internal virtual RuntimeAnimatorController Source
        {
            get { return this; }
        }

        internal State FindState(int hash)
        {
            RuntimeAnimatorController src = Source;
            if (src == null)
                return null;
            foreach (State s in src.m_states)
            {
                if (s.ShortHash == hash || s.FullHash == hash)
                    return s;
            }
            return null;
        }

        internal virtual AnimationClip MapClip(AnimationClip clip)
        {
            return clip;
        }
    }

    // A controller that plays another controller's states with some clips replaced.
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        internal override RuntimeAnimatorController Source
        {
            get { return runtimeAnimatorController != null ? runtimeAnimatorController.Source : null; }
        }

        internal override AnimationClip MapClip(AnimationClip clip)
        {
            if (clip == null)
                return null;
            AnimationClip o;
            if (m_overrides.TryGetValue(clip.name, out o) && o != null)
                return o;
            return runtimeAnimatorController != null ? runtimeAnimatorController.MapClip(clip) : clip;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public enum AnimatorUpdateMode
    {
        Normal,
        AnimatePhysics,
        UnscaledTime
    }

    public partial class Animator
    {
        private static readonly Dictionary<int, string> s_hashNames = new Dictionary<int, string>();
        private static readonly uint[] s_crcTable = CreateCrcTable();

        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_triggers = new HashSet<int>();
        private RuntimeAnimatorController m_controller;
        private float m_speed = 1f;
        private AnimatorUpdateMode m_updateMode;
        private bool m_hasState;
        private int m_stateShortHash;
        private int m_stateFullHash;
        private float m_stateTime;
        private bool m_enteredCurrent;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_controller; }
            set
            {
                if (ReferenceEquals(m_controller, value))
                    return;
                m_controller = value;
                Rebind();
            }
        }

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        // Set on a prefab: UnscaledTime animates while the game's time is stopped (a pause menu's scrolls).
        public AnimatorUpdateMode updateMode
        {
            get { return m_updateMode; }
            set { m_updateMode = value; }
        }

        public bool fireEvents { get; set; } = true;

        // Unity's hash of a name: the CRC-32 of its characters.
        public static int StringToHash(string name)
        {
            if (name == null)
                name = "";
            uint crc = 0xFFFFFFFFu;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name);
            foreach (byte b in bytes)
                crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int hash = (int)(crc ^ 0xFFFFFFFFu);
            lock (s_hashNames)
                s_hashNames[hash] = name;
            return hash;
        }

        private static uint[] CreateCrcTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        // ---- Parameters ----

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// This setter and the ones below store any id, whether or not the controller declares it.
        /// Unity warns that the parameter does not exist and changes nothing.
        /// </summary>
        public void SetTrigger(int id) { m_triggers.Add(id); }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }

        public bool GetBool(int id)
        {
            bool b;
            if (m_bools.TryGetValue(id, out b))
                return b;
            return m_triggers.Contains(id);
        }

        public float GetFloat(int id)
        {
            float f;
            return m_floats.TryGetValue(id, out f) ? f : 0f;
        }

        // ---- States ----

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        /// <summary>
        /// layer is ignored because there is only one layer, and the default normalizedTime
        /// restarts the state at 0 even when it is already playing. In Unity, layer picks the
        /// layer, with -1 meaning the first layer holding the state, and the default lets a state
        /// that is already playing go on from its current time.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // The state changes within this call, so GetCurrentAnimatorStateInfo called right
            // after it already gives the new state. In Unity the change shows only after the
            // Animator's next update.
            EnterState(stateNameHash, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnsureDefaultState();
            return CurrentInfo();
        }

        // Back to the controller's defaults: parameters reset and the default state entered anew.
        public void Rebind()
        {
            m_floats.Clear();
            m_ints.Clear();
            m_bools.Clear();
            m_triggers.Clear();
            RuntimeAnimatorController src = m_controller != null ? m_controller.Source : null;
            if (src != null)
            {
                foreach (AnimatorControllerParameter p in src.m_parameters)
                {
                    int id = StringToHash(p.name);
                    switch (p.type)
                    {
                        case AnimatorControllerParameterType.Float: m_floats[id] = p.defaultFloat; break;
                        case AnimatorControllerParameterType.Int: m_ints[id] = p.defaultInt; break;
                        case AnimatorControllerParameterType.Bool: m_bools[id] = p.defaultBool; break;
                    }
                }
            }
            m_hasState = false;
            m_stateTime = 0f;
            m_enteredCurrent = false;
        }

        // Advances the current state by deltaTime (scaled by speed), follows transitions and sends events.
        public void Update(float deltaTime)
        {
            Step(deltaTime * m_speed);
        }

        // Called each frame by the engine's frame loop.
        private void Update()
        {
            // AnimatePhysics steps here once a frame with Time.deltaTime, like Normal. Unity
            // advances such an Animator in the physics loop.
            Step((m_updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * m_speed);
        }

        private void Step(float dt)
        {
            if (m_controller == null)
                return;
            EnsureDefaultState();
            if (!m_hasState)
                return;
            if (!m_enteredCurrent)
            {
                m_enteredCurrent = true;
                CallBehaviours(CurrentState(), 0);
            }

            RuntimeAnimatorController.State state = CurrentState();
            float length = state != null && state.Length > 0f ? state.Length : 1f;
            float before = m_stateTime;
            m_stateTime += dt * (state != null ? state.Speed : 1f) / length;

            AnimationClip clip = CurrentClip();
            if (clip != null && fireEvents && dt > 0f)
                SendClipEvents(clip, before, m_stateTime, length);

            CallBehaviours(state, 1);
            FollowTransitions();
        }

        private void FollowTransitions()
        {
            RuntimeAnimatorController src = m_controller != null ? m_controller.Source : null;
            if (src == null)
                return;
            // At most a few transitions per step, so that a cycle of transitions cannot loop forever.
            for (int guard = 0; guard < 4; guard++)
            {
                RuntimeAnimatorController.Transition taken = null;
                RuntimeAnimatorController.State current = CurrentState();
                foreach (RuntimeAnimatorController.Transition t in src.m_transitions)
                {
                    if (t.From != null && (current == null || current.Name != t.From))
                        continue;
                    if (t.From == null && current != null && current.Name == t.To)
                        continue;
                    if (t.HasExitTime && m_stateTime < t.ExitTime)
                        continue;
                    if (!t.HasExitTime && t.Conditions.Count == 0)
                        continue;
                    if (!ConditionsHold(t))
                        continue;
                    taken = t;
                    break;
                }
                if (taken == null)
                    return;
                foreach (RuntimeAnimatorController.Condition c in taken.Conditions)
                {
                    int id = StringToHash(c.Parameter);
                    if (m_triggers.Contains(id))
                        m_triggers.Remove(id);
                }
                // The switch is instant: the new state starts at normalized time 0 with no
                // blending. Unity crossfades between the two states over the transition's
                // duration.
                EnterState(StringToHash(taken.To), 0f);
                m_enteredCurrent = true;
                CallBehaviours(CurrentState(), 0);
            }
        }

        private bool ConditionsHold(RuntimeAnimatorController.Transition t)
        {
            foreach (RuntimeAnimatorController.Condition c in t.Conditions)
            {
                int id = StringToHash(c.Parameter);
                switch (c.Mode)
                {
                    case AnimatorConditionMode.If:
                        if (!(m_triggers.Contains(id) || GetBool(id)))
                            return false;
                        break;
                    case AnimatorConditionMode.IfNot:
                        if (GetBool(id))
                            return false;
                        break;
                    case AnimatorConditionMode.Greater:
                        if (!(NumberOf(id) > c.Threshold))
                            return false;
                        break;
                    case AnimatorConditionMode.Less:
                        if (!(NumberOf(id) < c.Threshold))
                            return false;
                        break;
                    case AnimatorConditionMode.Equals:
                        if (NumberOf(id) != c.Threshold)
                            return false;
                        break;
                    case AnimatorConditionMode.NotEqual:
                        if (NumberOf(id) == c.Threshold)
                            return false;
                        break;
                }
            }
            return true;
        }

        private float NumberOf(int id)
        {
            int i;
            if (m_ints.TryGetValue(id, out i))
                return i;
            return GetFloat(id);
        }

        private void EnterState(int hash, float normalizedTime)
        {
            if (m_hasState && m_enteredCurrent)
                CallBehaviours(CurrentState(), 2);
            RuntimeAnimatorController.State s = m_controller != null ? m_controller.FindState(hash) : null;
            m_hasState = true;
            if (s != null)
            {
                m_stateShortHash = s.ShortHash;
                m_stateFullHash = s.FullHash;
            }
            else
            {
                string name;
                bool known;
                lock (s_hashNames)
                    known = s_hashNames.TryGetValue(hash, out name);
                if (known && !name.Contains("."))
                {
                    m_stateShortHash = hash;
                    m_stateFullHash = StringToHash("Base Layer." + name);
                }
                else
                {
                    m_stateFullHash = hash;
                    m_stateShortHash = known ? StringToHash(name.Substring(name.LastIndexOf('.') + 1)) : hash;
                }
            }
            m_stateTime = normalizedTime;
            // Behaviours hear of the new state on the next step, as Unity calls OnStateEnter on its next update.
            m_enteredCurrent = false;
        }

        private void EnsureDefaultState()
        {
            if (m_hasState || m_controller == null)
                return;
            RuntimeAnimatorController src = m_controller.Source;
            if (src == null || src.m_states.Count == 0)
                return;
            m_hasState = true;
            m_stateShortHash = src.m_states[0].ShortHash;
            m_stateFullHash = src.m_states[0].FullHash;
            m_stateTime = 0f;
            m_enteredCurrent = false;
        }

        private RuntimeAnimatorController.State CurrentState()
        {
            return m_hasState && m_controller != null ? m_controller.FindState(m_stateShortHash) : null;
        }

        private AnimationClip CurrentClip()
        {
            RuntimeAnimatorController.State s = CurrentState();
            if (s == null || s.Clip == null)
                return null;
            return m_controller.MapClip(s.Clip);
        }

        private AnimatorStateInfo CurrentInfo()
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (!m_hasState)
                return info;
            RuntimeAnimatorController.State s = CurrentState();
            info.m_shortNameHash = m_stateShortHash;
            info.m_fullPathHash = m_stateFullHash;
            info.m_normalizedTime = m_stateTime;
            info.m_speed = s != null ? s.Speed : 1f;
            info.m_loop = s != null && s.Loop;
            info.m_tagHash = s != null ? s.TagHash : 0;
            AnimationClip clip = CurrentClip();
            info.m_length = clip != null ? clip.length : (s != null ? s.Length : 1f);
            return info;
        }

        // which: 0 enter, 1 update, 2 exit.
        private void CallBehaviours(RuntimeAnimatorController.State state, int which)
        {
            if (state == null)
                return;
            AnimatorStateInfo info = CurrentInfo();
            foreach (StateMachineBehaviour b in state.Behaviours.ToArray())
            {
                if (b == null)
                    continue;
                switch (which)
                {
                    case 0: b.OnStateEnter(this, info, 0); break;
                    case 1: b.OnStateUpdate(this, info, 0); break;
                    default: b.OnStateExit(this, info, 0); break;
                }
            }
        }

        private void SendClipEvents(AnimationClip clip, float fromNormalized, float toNormalized, float length)
        {
            AnimatorStateInfo info = CurrentInfo();
            RuntimeAnimatorController.State s = CurrentState();
            bool loop = s != null && s.Loop;
            float from = fromNormalized * length;
            float to = toNormalized * length;
            if (!loop)
            {
                clip.SendEvents(gameObject, from, Mathf.Min(to, length), info);
                return;
            }
            // A looping state sends each cycle's events.
            float clipLength = clip.length > 0f ? clip.length : length;
            float start = from;
            while (start < to)
            {
                float cycleStart = Mathf.Floor(start / clipLength) * clipLength;
                float end = Mathf.Min(to, cycleStart + clipLength);
                clip.SendEvents(gameObject, start - cycleStart, end - cycleStart, info);
                if (end <= start)
                    break;
                start = end;
            }
        }
    }

    public class AnimationState
    {
        internal AnimationClip m_clip;
        private float m_speed = 1f;

        public string name { get; set; }

        public bool enabled { get; set; }

        public float time { get; set; }

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public WrapMode wrapMode { get; set; }

        public int layer { get; set; }
    }

    // Legacy animation: plays its clips for their length (looping by wrap mode) and sends their events.
    public class Animation : Behaviour
    {
        private readonly List<AnimationState> m_states = new List<AnimationState>();

        public AnimationClip clip { get; set; }

        public WrapMode wrapMode { get; set; }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
                return;
            AnimationState s = GetState(newName);
            if (s == null)
            {
                s = new AnimationState();
                s.name = newName;
                m_states.Add(s);
            }
            s.m_clip = clip;
            s.wrapMode = clip.wrapMode;
        }

        public bool Play()
        {
            return Play(PlayMode.StopSameLayer);
        }

        /// <summary>
        /// mode is ignored: both modes stop only the other states of the same layer. In Unity,
        /// StopAll stops every state.
        /// </summary>
        public bool Play(PlayMode mode)
        {
            if (clip == null)
                return false;
            AnimationState s = null;
            foreach (AnimationState st in m_states)
            {
                if (st.m_clip == clip)
                {
                    s = st;
                    break;
                }
            }
            if (s == null)
            {
                AddClip(clip, clip.name);
                s = GetState(clip.name);
            }
            return StartState(s);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        /// <summary>
        /// mode is ignored here too, so this behaves as StopSameLayer.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = GetState(animation);
            if (s == null)
                return false;
            return StartState(s);
        }

        private bool StartState(AnimationState s)
        {
            foreach (AnimationState other in m_states)
            {
                if (other != s && other.layer == s.layer)
                {
                    other.enabled = false;
                    other.time = 0f;
                }
            }
            s.enabled = true;
            s.time = 0f;
            return true;
        }

        private AnimationState GetState(string name)
        {
            foreach (AnimationState s in m_states)
            {
                if (s.name == name)
                    return s;
            }
            return null;
        }

        // Called each frame by the engine's frame loop.
        private void Update()
        {
            float dt = Time.deltaTime;
            foreach (AnimationState s in m_states.ToArray())
            {
                if (!s.enabled || s.m_clip == null)
                    continue;
                float length = s.m_clip.length;
                float before = s.time;
                s.time += dt * s.speed;
                WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                // PingPong counts as a plain loop here: time always runs forward and wraps. Unity
                // plays every second cycle backwards.
                bool loops = mode == WrapMode.Loop || mode == WrapMode.PingPong;
                AnimatorStateInfo none = new AnimatorStateInfo();
                if (loops && length > 0f)
                {
                    float t = before;
                    float to = s.time;
                    while (t < to)
                    {
                        float cycleStart = Mathf.Floor(t / length) * length;
                        float end = Mathf.Min(to, cycleStart + length);
                        s.m_clip.SendEvents(gameObject, t - cycleStart, end - cycleStart, none);
                        if (end <= t)
                            break;
                        t = end;
                    }
                    s.time %= length;
                }
                else
                {
                    s.m_clip.SendEvents(gameObject, before, Mathf.Min(s.time, length), none);
                    if (s.time >= length && mode != WrapMode.ClampForever)
                    {
                        s.enabled = false;
                        s.time = 0f;
                    }
                }
            }
        }
    }
}

namespace UnityEngine.Animations
{
    // A source of an animation constraint (imported by the chooser-widget visuals).
    public struct ConstraintSource
    {
    }
}
