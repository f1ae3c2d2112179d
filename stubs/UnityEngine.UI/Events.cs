// Stand-in for Unity's UnityEngine.Events (UnityEvent and its generic forms): listeners added at run time
// are kept in order and invoked; there are no persistent (inspector-set) listeners here, so
// GetPersistentEventCount is 0. The UnityAction delegates are declared in stubs/UnityEngine/Core/Declarations.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract partial class UnityEventBase
    {
        // Run-time listeners are not serialized: a copy of the owner starts without them, as in Unity.
        [NonSerialized]
        private List<Delegate> m_Calls;

        public override string ToString()
        {
            return base.ToString() + " " + GetType().FullName;
        }

        protected void AddCall(Delegate call)
        {
            if (call == null)
            {
                return;
            }
            if (m_Calls == null)
            {
                m_Calls = new List<Delegate>();
            }
            m_Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null || m_Calls == null)
            {
                return;
            }
            for (int i = m_Calls.Count - 1; i >= 0; --i)
            {
                if (m_Calls[i].Equals(call))
                {
                    m_Calls.RemoveAt(i);
                }
            }
        }

        // A snapshot of the listeners, so that a listener may add or remove listeners while the event runs.
        protected List<Delegate> PrepareInvoke()
        {
            List<Delegate> buffer = new List<Delegate>();
            if (m_Calls != null)
            {
                buffer.AddRange(m_Calls);
            }
            return buffer;
        }
    }

    [Serializable]
    public partial class UnityEvent
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void Invoke()
        {
            List<Delegate> calls = PrepareInvoke();
            for (int i = 0; i < calls.Count; ++i)
            {
                ((UnityAction)calls[i])();
            }
        }
    }

    [Serializable]
    public abstract partial class UnityEvent<T0>
    {

        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            List<Delegate> calls = PrepareInvoke();
            for (int i = 0; i < calls.Count; ++i)
            {
                ((UnityAction<T0>)calls[i])(arg0);
            }
        }
    }

    [Serializable]
    public abstract partial class UnityEvent<T0, T1>
    {
    }

    [Serializable]
    public abstract partial class UnityEvent<T0, T1, T2>
    {

        public void AddListener(UnityAction<T0, T1, T2> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            List<Delegate> calls = PrepareInvoke();
            for (int i = 0; i < calls.Count; ++i)
            {
                ((UnityAction<T0, T1, T2>)calls[i])(arg0, arg1, arg2);
            }
        }
    }
}
