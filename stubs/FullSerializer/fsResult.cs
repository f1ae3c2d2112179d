// Stand-in for FullSerializer: fsResult, the outcome of a serializer call (success, warnings, failure),
// and the attributes that steer which members are serialized.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FullSerializer
{
    public struct fsResult
    {
        private static readonly string[] s_emptyStringArray = new string[0];

        private bool m_success;
        private List<string> m_messages;

        public static fsResult Success = new fsResult { m_success = true };

        public static fsResult Fail(string warning)
        {
            return new fsResult { m_success = false, m_messages = new List<string> { warning } };
        }

        public bool Failed
        {
            get { return !m_success; }
        }

        public bool Succeeded
        {
            get { return m_success; }
        }

        public bool HasWarnings
        {
            get { return m_messages != null && m_messages.Any(); }
        }

        public fsResult AssertSuccess()
        {
            if (Failed)
            {
                throw AsException;
            }
            return this;
        }

        public fsResult AssertSuccessWithoutWarnings()
        {
            if (Failed || RawMessages.Any())
            {
                throw AsException;
            }
            return this;
        }

        public Exception AsException
        {
            get
            {
                if (!Failed && !RawMessages.Any())
                {
                    throw new Exception("Only a failed result can be converted to an exception");
                }
                return new Exception(FormattedMessages);
            }
        }

        public IEnumerable<string> RawMessages
        {
            get { return m_messages != null ? (IEnumerable<string>)m_messages : s_emptyStringArray; }
        }

        public string FormattedMessages
        {
            get { return string.Join(",\n", RawMessages.ToArray()); }
        }

        public override string ToString()
        {
            return (m_success ? "Success" : "Failure") + (HasWarnings ? ": " + FormattedMessages : "");
        }
    }

    // The member is not serialized.
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class fsIgnoreAttribute : Attribute
    {
    }

    // The member is serialized even when it would not be (non-public, not an auto-property), optionally
    // under another name.
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class fsPropertyAttribute : Attribute
    {
        public string Name;

        public fsPropertyAttribute() : this(string.Empty)
        {
        }

        public fsPropertyAttribute(string name)
        {
            Name = name;
        }
    }
}
