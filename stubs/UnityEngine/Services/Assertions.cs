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

    public static class Assert
    {
        public static bool raiseExceptions = true;

        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions)
            {
                throw new AssertionException(message, userMessage);
            }
            Debug.LogError("Assertion failed. " + (userMessage != null ? userMessage + "\n" : string.Empty) + message);
        }

        public static void IsTrue(bool condition)
        {
            IsTrue(condition, null);
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                Fail("Assertion failed. Value was False\nExpected: True", message);
            }
        }

        public static void IsFalse(bool condition)
        {
            IsFalse(condition, null);
        }

        public static void IsFalse(bool condition, string message)
        {
            if (condition)
            {
                Fail("Assertion failed. Value was True\nExpected: False", message);
            }
        }

        public static void IsNull<T>(T value) where T : class
        {
            IsNull(value, null);
        }

        public static void IsNull<T>(T value, string message) where T : class
        {
            if (!IsNullValue(value))
            {
                Fail("Assertion failed. Value was not Null\nExpected: Value was Null", message);
            }
        }

        public static void IsNotNull<T>(T value) where T : class
        {
            IsNotNull(value, null);
        }

        public static void IsNotNull<T>(T value, string message) where T : class
        {
            if (IsNullValue(value))
            {
                Fail("Assertion failed. Value was Null\nExpected: Value was not Null", message);
            }
        }

        public static void AreEqual<T>(T expected, T actual)
        {
            AreEqual(expected, actual, null);
        }

        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!ValuesEqual(expected, actual))
            {
                Fail("Assertion failure. Values are not equal.\nExpected: " + expected + " == " + actual, message);
            }
        }

        public static void AreEqual<T>(T expected, T actual, string message, IEqualityComparer<T> comparer)
        {
            if (!comparer.Equals(expected, actual))
            {
                Fail("Assertion failure. Values are not equal.\nExpected: " + expected + " == " + actual, message);
            }
        }

        public static void AreNotEqual<T>(T expected, T actual)
        {
            AreNotEqual(expected, actual, null);
        }

        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (ValuesEqual(expected, actual))
            {
                Fail("Assertion failure. Values are equal.\nExpected: " + expected + " != " + actual, message);
            }
        }

        public static void AreApproximatelyEqual(float expected, float actual)
        {
            AreApproximatelyEqual(expected, actual, 0.00001f, null);
        }

        public static void AreApproximatelyEqual(float expected, float actual, string message)
        {
            AreApproximatelyEqual(expected, actual, 0.00001f, message);
        }

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance)
        {
            AreApproximatelyEqual(expected, actual, tolerance, null);
        }

        public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(actual - expected) > tolerance)
            {
                Fail("Assertion failure. Values are not close enough.\nExpected: " + expected + " == " + actual, message);
            }
        }

        public static void AreNotApproximatelyEqual(float expected, float actual)
        {
            AreNotApproximatelyEqual(expected, actual, 0.00001f, null);
        }

        public static void AreNotApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(actual - expected) <= tolerance)
            {
                Fail("Assertion failure. Values are too close.\nExpected: " + expected + " != " + actual, message);
            }
        }

        // An engine object that was destroyed counts as null, as it compares equal to null.
        private static bool IsNullValue(object value)
        {
            Object engineObject = value as Object;
            if (engineObject != null || value is Object)
            {
                return engineObject == null;
            }
            return value == null;
        }

        private static bool ValuesEqual<T>(T expected, T actual)
        {
            if (expected is Object || actual is Object)
            {
                return (expected as Object) == (actual as Object);
            }
            return EqualityComparer<T>.Default.Equals(expected, actual);
        }
    }
}
