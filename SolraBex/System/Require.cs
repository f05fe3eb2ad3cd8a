/*
 * Guard helpers that check an argument and throw ArgumentException or ArgumentOutOfRangeException.
 * When no message is given, they build one from the parameter name and values.
 */
using System.Collections;
using System.Collections.Generic;

namespace System
{
    /// <summary>
    /// Failed requirements throw (unlike <see cref="Assume"/>, which only logs).
    /// </summary>
    public static class Require
    {
        public static void AreEqual<T>(T actual, T expected, string paramName, string message = null)
        {
            // Uses the type's default equality, so reference types compare by Equals and two nulls
            // count as equal.
            if (!EqualityComparer<T>.Default.Equals(actual, expected))
                throw new ArgumentException(message ?? $"{paramName} should be {expected} but is {actual}", paramName);
        }

        public static void AreNotEqual<T>(T actual, T notExpected, string paramName, string message = null)
        {
            if (EqualityComparer<T>.Default.Equals(actual, notExpected))
                throw new ArgumentException(message ?? $"{paramName} should not be {notExpected}", paramName);
        }

        public static void IsNotNullOrEmpty(string value, string paramName, string message = null)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException(message ?? $"{paramName} is null or empty", paramName);
        }

        public static void IsNotNullOrWhiteSpace(string value, string paramName, string message = null)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException(message ?? $"{paramName} is null or white space", paramName);
        }

        public static void IsGreaterThan<T>(T value, T minimum, string paramName = null, string message = null) where T : IComparable<T>
        {
            // The test is strict: IsGreaterThan(0, 0) throws, while IsGreaterThan(1, 0) passes;
            // without a paramName the exception names the parameter value.
            if (value.CompareTo(minimum) <= 0)
                throw new ArgumentOutOfRangeException(paramName ?? nameof(value), value, message ?? $"should be greater than {minimum}");
        }

        public static void HasOneOrMoreItems(IEnumerable items, string message = null)
        {
            // Only the first item is pulled, so a lazy sequence is started but not run through; a
            // null collection also throws.
            if (items == null || !items.GetEnumerator().MoveNext())
                throw new ArgumentException(message ?? "the collection has no items");
        }
    }
}
