// Stand-in for UnityEngine.Assertions: the checks are made and a failure throws AssertionException (Unity's
// behaviour with raiseExceptions set; the game's logic must not run on past a failed assertion).
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        private readonly string m_userMessage;

        public AssertionException(string message, string userMessage) : base(message)
        {
            m_userMessage = userMessage;
        }

        public override string Message
        {
            get
            {
                string message = base.Message;
                if (m_userMessage != null)
                {
                    message = m_userMessage + "\n" + message;
                }
                return message;
            }
        }
    }
}
