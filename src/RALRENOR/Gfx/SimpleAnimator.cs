/*
 * Runs a lightweight animation state machine from serialized AnimatorData and writes its result
 * into an AnimInst. Data is read by LoadFromStream and can be shared through the static registry.
 * Each SimpleAnimator copies the parameters so setters affect only that instance, and states are
 * copied out of the shared array as they become current. Callers set bools, floats and triggers,
 * call Begin once, then call Update every frame. Update advances normalized time, fires clip
 * events, starts or advances a transition, pushes clip indices and frames to the AnimInst, and
 * finally clears triggers that a transition consumed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace RALRENOR.Gfx
{
    public class SimpleAnimator
    {
        #region Serializable Structs
        /// <summary>
        /// Length is in the same units as the dt passed to Update: normalized time grows by dt *
        /// speed / Length per update.
        /// </summary>
        [Serializable]
        public struct AnimationClip
        {
            public string Name;
            public int AnimationIndex;
            public float Length;
            public bool Loop;

            public AnimationEvent[] Events;
        }

        [Serializable]
        public struct AnimationEvent
        {
            public string Name;
            public string StringParam;
            public float NormalizedTimeOfEvent;     // Time relative to Clip (0-1)
        }

        /// <summary>
        /// NormalizedTime runs 0 to 1 across the clip. Because this struct is copied into
        /// m_currState and m_nextState, time advanced there never writes back into
        /// AnimatorData.States.
        /// </summary>
        [Serializable]
        public struct AnimationState
        {
            public string Name;
            public int NameHash;
            public float NormalizedTime;
            public AnimationClip Clip;
            public AnimationTransition[] Transitions;
            public AnimationEvent EnterEvent;
            public AnimationEvent ExitEvent;
        }

        /// <summary>
        /// NormalizedTime is the blend progress and Length its duration, both advanced in Update.
        /// NextState indexes AnimatorData.States, and ExitTime is compared with the current state's
        /// normalized time only when HasExitTime is set.
        /// </summary>
        [Serializable]
        public struct AnimationTransition
        {
            public float NormalizedTime;
            public float Length;
            public float ExitTime;
            public bool HasExitTime;
            public int NextState;
            public TransitionCondition[] Conditions;
        }

        public enum ParameterType
        {
            None,
            Bool,
            Number,
        }

        [Serializable]
        public struct AnimatorData
        {
            public int EntryState;
            public Parameter[] Parameters;
            public AnimationState[] States;
            public AnimationTransition[] AnyTransitions;        // Set up Any Transitions like other transitions, but your conditions are valid on the first frame of eval. Also, any transitions should NOT have exit time checks.
        }

        public interface IEventListener
        {
            void HandleEvent(string eventName, string param);
            void HandleBehaviourOnEnter(string eventName);
            void HandleBehaviourOnExit(string eventName);
        }

        /// <summary>
        /// Bool parameters use BoolValue and Number parameters use FloatValue, chosen by Type.
        /// IsTrigger marks a bool that is cleared after a transition consumes it.
        /// </summary>
        [Serializable]
        public struct Parameter
        {
            public string Name;
            public int NameHash;
            public bool BoolValue;
            public bool IsTrigger;
            public float FloatValue;
            public ParameterType Type;
        }

        [Serializable]
        public struct TransitionCondition
        {
            public enum ConditionType
            {
                Bool,
                Number
            }

            public enum ComparatorType
            {
                Equal,
                NotEqual,
                Less,
                Greater
            }

            /// <summary>
            /// Evaluation matches ParameterHash, not Parameter, against Parameter.NameHash. Bool
            /// conditions use ComparatorBoolValue; Number conditions use ComparatorFloatValue with
            /// Comparator.
            /// </summary>
            public string Parameter;
            public int ParameterHash;
            public ConditionType Type;
            public ComparatorType Comparator;
            public bool ComparatorBoolValue;
            public float ComparatorFloatValue;
        }
        #endregion

        #region Public Members
        /// <summary>
        /// When false, this animator will not drive the AnimInst position.  Runtime toggle
        /// allows for other systems to drive AnimInst.
        /// </summary>
        private bool m_applyToAnimInst;
        /// <summary>
        /// States and AnyTransitions are read from here, while parameter values come from this
        /// instance's m_parameters copy.
        /// </summary>
        public AnimatorData m_animator;

        #endregion

        // Variable state
        private bool m_inTransition;
        /// <summary>
        /// Copy of the active transition whose NormalizedTime is the blend progress. It and
        /// m_nextState are meaningful only while m_inTransition is true.
        /// </summary>
        private AnimationTransition m_transition;
        private AnimationState m_currState;
        private AnimationState m_nextState;

        private AnimInst m_animInst;
        
        private const int MAX_PARAMETERS = 8;
        /// <summary>
        /// Number of m_triggerIndices entries filled during the current Update. _resetTriggers
        /// clears those parameters and sets this back to zero.
        /// </summary>
        private int m_numTriggersToReset;
        private Parameter[] m_parameters = new Parameter[MAX_PARAMETERS];
        private int[] m_triggerIndices = new int[MAX_PARAMETERS];
        private float m_animSpeed = 1.0f;

        // Events
        private IEventListener m_eventListener;
        /// <summary>
        /// Makes the entry state's OnEnter event fire once, on the first unpaused Update rather
        /// than in the constructor.
        /// </summary>
        private bool m_triggeredInitialOnEnter;
        private bool m_paused;

        /// <summary>
        /// Resolves a serialized type name only when it starts with SimpleAnimator's full name and
        /// exists in this assembly, which covers the nested structs. Any other name makes
        /// deserialization throw SerializationException.
        /// </summary>
        private sealed class AnimatorDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName != null && typeName.StartsWith(typeof(SimpleAnimator).FullName, StringComparison.Ordinal))
                {
                    Type type = typeof(SimpleAnimator).Assembly.GetType(typeName);
                    if (type != null)
                    {
                        return type;
                    }
                }

                throw new SerializationException("Unexpected type in animator data: " + typeName);
            }
        }

        /// <summary>
        /// Reads one object graph with BinaryFormatter restricted by AnimatorDataBinder. The cast
        /// throws if the root object is not AnimatorData.
        /// </summary>
        public static AnimatorData LoadFromStream(Stream stream)
        {
            BinaryFormatter deserializer = new BinaryFormatter();
            deserializer.Binder = new AnimatorDataBinder();
            AnimatorData data = (AnimatorData)deserializer.Deserialize(stream);

            return data;
        }

        /// <summary>
        /// Uses Unity's Animator hash, so the string and int overloads of the setters match
        /// NameHash values produced the same way.
        /// </summary>
        public static int StringToHash(string s)
        {
            return Animator.StringToHash(s);
        }

        /// <summary>
        /// Starts in the entry state with paused set, so Update does nothing until Begin.
        /// Parameters are copied element by element into a fresh array; Parameter is a struct, so
        /// setters here never touch the shared AnimatorData.
        /// </summary>
        public SimpleAnimator(AnimatorData animatorData, AnimInst animInst, IEventListener eventListener)
        {
            m_animator = animatorData;
            m_currState = animatorData.States[animatorData.EntryState];
            m_animInst = animInst;
            m_applyToAnimInst = true;
            m_eventListener = eventListener;

            m_parameters = new Parameter[animatorData.Parameters.Length];
            for (int i = 0; i < m_parameters.Length; i++)
            {
                m_parameters[i] = animatorData.Parameters[i];
            }
            
            m_paused = true;
        }

        #region Animator access functions
        public void SetTrigger(string name)
        {
            int hash = Animator.StringToHash(name);
            
            SetTrigger(hash);
            
        }

        public void Begin()
        {
            m_paused = false;
        }


        /// <summary>
        /// Marks the first Bool parameter with this hash as a trigger and sets it true. It stays
        /// true until a transition it satisfies fires and _resetTriggers clears it. An unknown hash
        /// throws.
        /// </summary>
        public void SetTrigger(int nameHash)
        {
            for (int i = 0; i < m_parameters.Length; i++)
            {
                if (m_parameters[i].Type == ParameterType.Bool && m_parameters[i].NameHash == nameHash)
                {
                    m_parameters[i].IsTrigger = true;
                    m_parameters[i].BoolValue = true;
                    return;
                }
            }

            throw new Exception("Unknown trigger on SimpleAnimator: " + nameHash);
        }

        /// <summary>
        /// Directlys set an anim state.  One use case is Ragdoll's first anim frame after ragdolling ends.
        /// </summary>
        /// <param name="nameHash"></param>
        /// <param name="normalizedTime"></param>
        public void SetAnimDirect(int nameHash, float normalizedTime)
        {
            // Maybe there is a better way because I don't really know how to "un-transition" an anim.
            m_inTransition = false;

            // Clearing m_inTransition above drops any blend without firing the current state's
            // exit event. The first state with a matching hash becomes current at the given
            // normalized time. If none matches, only an error is logged and the current state
            // keeps playing.
            for (int i = 0; i < m_animator.States.Length; i++)
            {
                if (m_animator.States[i].NameHash == nameHash)
                {
                    m_currState = m_animator.States[i];
                    m_currState.NormalizedTime = normalizedTime;
                    return;
                }
            }

            RALRENORLog.Error("Couldn't set anim direct on "+m_animInst.gameObject+" for "+nameHash);

        }

        /// <summary>
        /// Set the speed modifier on the current animation.  1.0 = 100% playback speed.
        /// </summary>
        /// <param name="speed"></param>
        public void SetAnimationSpeed(float speed)
        {
            m_animSpeed = speed;
        }

        // Generates no garbage
        public void SetFloat(string name, float val)
        {
            int hash = Animator.StringToHash(name);
            SetFloat(hash, val);
        }

        /// <summary>
        /// Set a float value
        /// </summary>
        /// <param name="nameHash">Animator.StringToHash(name)</param>
        /// <param name="val">float value</param>
        public void SetFloat(int nameHash, float val)
        {
            // Only Number parameters match, and an unknown hash throws instead of being ignored.
            for (int i = 0; i < m_parameters.Length; i++)
            {
                if (m_parameters[i].Type == ParameterType.Number && m_parameters[i].NameHash == nameHash)
                {
                    m_parameters[i].FloatValue = val;
                    return;
                }
            }

            throw new Exception("Unknown float value on SimpleAnimator: " + nameHash);
        }

        // Generates no garbage
        public void SetBool(string name, bool val)
        {
            int hash = Animator.StringToHash(name);
            SetBool(hash, val);
        }

        public void SetBool(int nameHash, bool val)
        {
            for (int i = 0; i < m_parameters.Length; i++)
            {
                if (m_parameters[i].Type == ParameterType.Bool && m_parameters[i].NameHash == nameHash)
                {
                    m_parameters[i].BoolValue = val;
                    return;
                }
            }

            throw new Exception("Unknown bool value on SimpleAnimator: " + nameHash);
        }

        /// <summary>
        /// Returns the value and its index, or false with index -1 when no Bool parameter has the
        /// hash. The index lets _checkTransitions queue a trigger reset.
        /// </summary>
        private bool _getBoolParam(int nameHash, out int index)
        {
            for (int i = 0; i < m_parameters.Length; i++)
            {
                if (m_parameters[i].NameHash == nameHash && m_parameters[i].Type == ParameterType.Bool)
                {
                    index = i;
                    return m_parameters[i].BoolValue;
                }
            }

            index = -1;
            return false;
        }

        /// <summary>
        /// Truncates toward zero, so 2.7 reads as 2 and -1.5 as -1; a missing parameter reads as 0.
        /// Equal and NotEqual conditions rely on this.
        /// </summary>
        private int _getIntParam(int nameHash)
        {
            for (int i = 0; i < m_parameters.Length; i++)
            {
                if (m_parameters[i].NameHash == nameHash && m_parameters[i].Type == ParameterType.Number)
                {
                    return (int)m_parameters[i].FloatValue;
                }
            }

            return 0;
        }

        private float _getFloatParam(int nameHash)
        {
            for (int i = 0; i < m_parameters.Length; i++)
            {
                if (m_parameters[i].NameHash == nameHash && m_parameters[i].Type == ParameterType.Number)
                {
                    return m_parameters[i].FloatValue;
                }
            }

            return 0;
        }

        public float GetCurrentAnimDuration()
        {
            return m_currState.Clip.Length;
        }

        public int GetCurrentStateHash()
        {
            return m_currState.NameHash;
        }

        // NOTE: Frame index, not AnimInstnace index.
        public int CurrentFrame
        {
            // Maps normalized time onto frames 0..totalFrame-1 and truncates: 31 frames at time
            // 0.5 give 15. The frame count comes from the AnimInst's current AnimationIndex, which
            // during a blend is the next state's clip.
            get
            {
                return (int) (m_currState.NormalizedTime * (m_animInst.Animations[m_animInst.AnimationIndex].totalFrame - 1));
            }
        }
        #endregion

        #region Internal functions
        /// <summary>
        /// A transition with HasExitTime and no conditions starts once the current state's time
        /// reaches ExitTime. Otherwise each condition is tested on its own, and any single
        /// satisfied condition starts the transition, still gated by exit time when HasExitTime is
        /// set. Starting copies the next state out of AnimatorData and fires its OnEnter at once,
        /// before blending begins.
        /// </summary>
        private void _checkTransitions(AnimationTransition[] transitions)
        {
            for (int stateTransition = 0; stateTransition < transitions.Length; stateTransition++)
            {
                if (transitions[stateTransition].HasExitTime &&
                    m_currState.NormalizedTime >= transitions[stateTransition].ExitTime &&
                    transitions[stateTransition].Conditions.Length == 0)
                {
                    m_inTransition = true;
                    m_transition = transitions[stateTransition];
                    m_nextState = m_animator.States[transitions[stateTransition].NextState];
                    if(m_nextState.EnterEvent.Name != null)
                    {
                        m_eventListener.HandleBehaviourOnEnter(m_nextState.EnterEvent.Name);
                    }
                }
                else
                {
                    for (int condition = 0; condition < transitions[stateTransition].Conditions.Length; condition++)
                    {
                        if (!m_inTransition) // check all conditions, but only fire off one state change.
                        {
                            bool doTransition = false;

                            if (transitions[stateTransition].Conditions[condition].Type == TransitionCondition.ConditionType.Bool)
                            {
                                int parameterIndex = -1;
                                if (transitions[stateTransition].Conditions[condition].ComparatorBoolValue ==
                                    _getBoolParam(transitions[stateTransition].Conditions[condition].ParameterHash, out parameterIndex))
                                {
                                    // A satisfied trigger is queued for reset only when the
                                    // transition will fire this update. A trigger held back by
                                    // exit time stays set for a later update.
                                    if (m_parameters[parameterIndex].IsTrigger &&
                                        (!transitions[stateTransition].HasExitTime ||
                                         m_currState.NormalizedTime >= transitions[stateTransition].ExitTime))
                                    {
                                        m_triggerIndices[m_numTriggersToReset++] = parameterIndex;
                                    }

                                    doTransition = true;
                                }
                            }
                            else if (transitions[stateTransition].Conditions[condition].Type == TransitionCondition.ConditionType.Number)
                            {
                                switch (transitions[stateTransition].Conditions[condition].Comparator)
                                {
                                    case TransitionCondition.ComparatorType.Equal:
                                    {
                                        doTransition = (int) transitions[stateTransition].Conditions[condition].ComparatorFloatValue ==
                                                        _getIntParam(transitions[stateTransition].Conditions[condition].ParameterHash);

                                        break;
                                    }
                                    case TransitionCondition.ComparatorType.NotEqual:
                                    {
                                        doTransition = (int) transitions[stateTransition].Conditions[condition].ComparatorFloatValue !=
                                                        _getIntParam(transitions[stateTransition].Conditions[condition].ParameterHash);
                                        break;
                                    }
                                    case TransitionCondition.ComparatorType.Less:
                                    {
                                        // Less means the parameter is below the comparator: value
                                        // 0.5 against 1.0 passes. Greater is the mirror case. Both
                                        // compare floats, unlike Equal and NotEqual, which
                                        // truncate.
                                        doTransition = transitions[stateTransition].Conditions[condition].ComparatorFloatValue >
                                                        _getFloatParam(transitions[stateTransition].Conditions[condition].ParameterHash);
                                        break;
                                    }
                                    case TransitionCondition.ComparatorType.Greater:
                                    {
                                        doTransition = transitions[stateTransition].Conditions[condition].ComparatorFloatValue <
                                                        _getFloatParam(transitions[stateTransition].Conditions[condition].ParameterHash);
                                        break;
                                    }
                                }
                            }

                            if (doTransition && !m_inTransition)
                            {
                                if (transitions[stateTransition].HasExitTime == false ||
                                    (transitions[stateTransition].HasExitTime &&
                                     m_currState.NormalizedTime >= transitions[stateTransition].ExitTime))
                                {
                                    m_inTransition = true;
                                    m_transition = transitions[stateTransition];
                                    m_nextState = m_animator.States[transitions[stateTransition].NextState];
                                    if(m_nextState.EnterEvent.Name != null)
                                    {
                                        m_eventListener.HandleBehaviourOnEnter(m_nextState.EnterEvent.Name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Update(float dt)
        {
           
            if (m_paused)
                return;

            if (!m_triggeredInitialOnEnter)
            {
                if(m_currState.EnterEvent.Name != null)
                {
                    m_eventListener.HandleBehaviourOnEnter(m_currState.EnterEvent.Name);
                }
                m_triggeredInitialOnEnter = true;
            }

            float oldTime = m_currState.NormalizedTime;
            
            // Example: dt 0.02, speed 1 and a clip Length of 2 add 0.01. The current state keeps
            // advancing during a blend as well.
            m_currState.NormalizedTime +=  dt * (m_animSpeed / m_currState.Clip.Length);
            
            if (m_currState.Clip.Loop)
            {
                // Looping subtracts whole cycles and leaves exactly 1.0 as is; a non-looping clip
                // holds at its end.
                while (m_currState.NormalizedTime > 1.0f)
                {
                    m_currState.NormalizedTime -= 1.0f;
                }
            }
            else
            {
                m_currState.NormalizedTime = Mathf.Clamp01(m_currState.NormalizedTime);
            }
            
            // Normally an event fires when its time is above the old time and at most the new
            // time, so going from 0.2 to 0.4 fires 0.3 but not 0.2. After a wrap (old above new)
            // it fires events past the old time or up to the new time. From 0.9 to 0.1, events at
            // 0.95 and 0.05 fire but one at 0.5 does not.
            for (int i = 0; i < m_currState.Clip.Events.Length; i++)
            {                               
                float eventTime = m_currState.Clip.Events[i].NormalizedTimeOfEvent;
                
                if(oldTime > m_currState.NormalizedTime || eventTime > oldTime)
                {
                    if( eventTime <= m_currState.NormalizedTime || (oldTime > m_currState.NormalizedTime && eventTime > oldTime) )
                    {
                        m_eventListener.HandleEvent(m_currState.Clip.Events[i].Name, m_currState.Clip.Events[i].StringParam);
                    }                    
                }
            }           

            // A new transition is sought only while not blending, so a blend in progress is never
            // replaced here.
            if (!m_inTransition)
            {
                // Check local transitions first as they have higher precedence
                _checkTransitions(m_currState.Transitions);
                
                // Check any transitions if we're still in state
                if(!m_inTransition)
                {
                    _checkTransitions(m_animator.AnyTransitions);
                }
            }
            else
            {
                // Blend progress advances like clip time but over the transition's Length. At 1,
                // the current state's OnExit fires and the next state becomes current with the
                // time it gained during the blend.
                m_transition.NormalizedTime += dt * (m_animSpeed / m_transition.Length);

                if (m_transition.NormalizedTime >= 1.0f)
                {
                    m_inTransition = false;

                    if(m_currState.ExitEvent.Name != null)
                    {
                        m_eventListener.HandleBehaviourOnExit(m_currState.ExitEvent.Name);
                    }

                    m_currState = m_nextState;
                }
                else
                {
                    // The next state's clip advances here without wrapping or clamping and without
                    // firing its clip events.
                    m_nextState.NormalizedTime +=  dt * (m_animSpeed / m_nextState.Clip.Length);
                }
            }

            if (m_applyToAnimInst)
            {
                _updateAnimInst();
            }

            // Runs after the AnimInst update, so a trigger consumed this frame reads false from
            // the next Update on.
            _resetTriggers();
        }

        private void _resetTriggers()
        {
            for (int i = 0; i < m_numTriggersToReset; i++)
            {
                int triggerIndex = m_triggerIndices[i];
                m_parameters[triggerIndex].BoolValue = false;
            }

            m_numTriggersToReset = 0;
        }

        public void SetApplyToAnimInst(bool enable)
        {
            m_applyToAnimInst = enable;
        }

        /// <summary>
        /// Frame positions are normalized time * (totalFrame - 1): 0.5 on a 31-frame clip gives 15.
        /// During a blend, the next state drives AnimationIndex and CurrentFrame, the current state
        /// becomes the Previous pair, and TransitionProgress is the weight. Otherwise progress is 1
        /// and the Previous fields are -1.
        /// </summary>
        private void _updateAnimInst()
        {            
            if (m_inTransition)
            {
                m_animInst.AnimationIndex = m_nextState.Clip.AnimationIndex;
                m_animInst.CurrentFrame = m_nextState.NormalizedTime * (m_animInst.Animations[m_animInst.AnimationIndex].totalFrame - 1);
                m_animInst.TransitionProgress = m_transition.NormalizedTime;
                m_animInst.PreviousAnimationIndex = m_currState.Clip.AnimationIndex;
                m_animInst.PreviousFrame = m_currState.NormalizedTime * (m_animInst.Animations[m_animInst.PreviousAnimationIndex].totalFrame - 1);
            }
            else
            {
                m_animInst.TransitionProgress = 1.0f;
                m_animInst.PreviousAnimationIndex = -1;
                m_animInst.PreviousFrame = -1.0f;
                m_animInst.AnimationIndex = m_currState.Clip.AnimationIndex;
                m_animInst.CurrentFrame = m_currState.NormalizedTime * (m_animInst.Animations[m_animInst.AnimationIndex].totalFrame - 1);
            }

            // With DebugOverride set, the Debug fields replace the computed values; otherwise the
            // computed values are mirrored into them, truncated to int.
            if (m_animInst.DebugOverride)
            {
                m_animInst.CurrentFrame = m_animInst.DebugFrame;
                m_animInst.PreviousFrame = m_animInst.DebugOtherFrame;
                m_animInst.TransitionProgress = m_animInst.DebugBlend;
                m_animInst.AnimationIndex = m_animInst.DebugAnimIndex;
                m_animInst.PreviousAnimationIndex = m_animInst.DebugPrevAnimIndex;
            }
            else
            {
                m_animInst.DebugFrame = (int) m_animInst.CurrentFrame;
                m_animInst.DebugOtherFrame = (int) m_animInst.PreviousFrame;
                m_animInst.DebugBlend = (int) m_animInst.TransitionProgress;
                m_animInst.DebugAnimIndex = m_animInst.AnimationIndex;
                m_animInst.DebugPrevAnimIndex = m_animInst.PreviousAnimationIndex;                
            }
        }
        #endregion

        #region Static/Shared Helpers
        /// <summary>
        /// Cache keyed by caller-chosen strings. AnimatorData is a struct, so entries hold copies
        /// whose arrays are still shared with the registered value.
        /// </summary>
        private static Dictionary<string, AnimatorData> s_loadedAnimators = new Dictionary<string, AnimatorData>();

        /// <summary>
        /// A duplicate key only logs a warning, then replaces the earlier entry.
        /// </summary>
        public static void RegisterAnimator(string key, ref AnimatorData animatorData)
        {
            if (s_loadedAnimators.ContainsKey(key))
            {
                Debug.LogWarning("Registering an animator that already exists. Probably a sign of a bug...");
            }

            s_loadedAnimators[key] = animatorData;
        }

        /// <summary>
        /// An unregistered key throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public static AnimatorData GetAnimator(string key)
        {
            return s_loadedAnimators[key];
        }
        #endregion

    }
}
