/*
 * Exposes a reflected field through IMemberInfo, so fields can be read and written through the
 * same interface as other members.
 */
using System;
using System.Reflection;
using JetBrains.Annotations;
using UnityEngine;

namespace RALRENOR
{
    public class FieldMemberInfo : IMemberInfo
    {
        public FieldMemberInfo([NotNull]FieldInfo fi)
        {
            if (fi == null)
            {
                throw new ArgumentNullException("fi");
            }
            m_fi = fi;
        }

        public string Name
        {
            get { return m_fi.Name; }
        }

        public bool CanWrite
        {
            // Fields have no accessors, so both flags report true for the wrapped field.
            get { return true; }
        }

        public bool CanRead
        {
            get { return true; }
        }

        public Type Type
        {
            get { return m_fi.FieldType; }
        }

        public object GetValue(object o)
        {
            // For a static field, o may be null, as with FieldInfo.GetValue.
            return m_fi.GetValue(o);
        }

        public void SetValue(object o, object value)
        {
            m_fi.SetValue(o, value);
        }

        private FieldInfo m_fi;
    }
}
