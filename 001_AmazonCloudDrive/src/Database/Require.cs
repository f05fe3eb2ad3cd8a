using System.Collections;
using System.Collections.Generic;

namespace System
{
    /// <summary>Argument checks that throw (unlike Assume, which only logs).</summary>
    public static class Require
    {
        public static void AreEqual<T>(T actual, T expected, string paramName, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(actual, expected))
            {
                throw new ArgumentException(message ?? $"Expected {expected} but was {actual}", paramName);
            }
        }

        public static void AreNotEqual<T>(T actual, T notExpected, string paramName, string message = null)
        {
            if (EqualityComparer<T>.Default.Equals(actual, notExpected))
            {
                throw new ArgumentException(message ?? $"Must not be {notExpected}", paramName);
            }
        }

        public static void IsNotNullOrEmpty(string value, string paramName)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("Must not be null or empty", paramName);
            }
        }

        public static void IsNotNullOrWhiteSpace(string value, string paramName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Must not be null or white space", paramName);
            }
        }

        public static void IsGreaterThan<T>(T value, T limit, string paramName = null) where T : IComparable<T>
        {
            if (value.CompareTo(limit) <= 0)
            {
                throw new ArgumentOutOfRangeException(paramName, value, $"Must be greater than {limit}");
            }
        }

        public static void HasOneOrMoreItems(IEnumerable items, string message)
        {
            if (items == null || !items.GetEnumerator().MoveNext())
            {
                throw new ArgumentException(message);
            }
        }
    }
}
