using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.UI.Helpers
{
    public static class ReadOnlyListExtension
    {
        /// <summary>
        /// Use your custom specified comparison methodology to determine where item should be
        /// </summary>
        /// <typeparam name="T">Type of the element in the array</typeparam>
        /// <param name="items">Array to search within. Read only.</param>
        /// <param name="searchItem">The element in question</param>
        /// <param name="keySelector">Storage for decision points on how to compare the element within the array.</param>
        /// <param name="lowerBound">Inclusive</param>
        /// <param name="upperBound">Inclusive</param>
        public static int BinarySearch<T>(this IReadOnlyList<T> items, T searchItem,
            Func<T, long> keySelector, int lowerBound = 0, int? upperBound = null)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            if (searchItem == null) throw new ArgumentNullException(nameof(searchItem));
            if (keySelector == null) throw new ArgumentNullException(nameof(keySelector));

            // An empty list returns the bitwise complement of insert position 0.
            if (items.Count == 0)
                return -1;
            lowerBound = lowerBound < 0 ? 0 : lowerBound;
            // Bounds are clamped into the list: with 5 items, lowerBound 9 becomes 4 and
            // upperBound -3 becomes 0.
            lowerBound = lowerBound >= items.Count ? items.Count - 1 : lowerBound;
            if (upperBound != null)
            {
                upperBound = upperBound < 0 ? 0 : upperBound;
                upperBound = upperBound >= items.Count ? items.Count - 1 : upperBound;
            }

            var searchValue = keySelector(searchItem);

            var lower = lowerBound;
            var upper = upperBound ?? items.Count - 1;

            while (lower <= upper)
            {
                // Written this way so lower + upper cannot overflow int.
                var mid = lower + (upper - lower) / 2;
                var value = keySelector(items[mid]);
                if (searchValue == value)
                {
                    return mid;
                }
                if (value < searchValue)
                {
                    lower = mid + 1;
                }
                else
                {
                    upper = mid - 1;
                }
            }
            // With keys 10, 20, 30 and a search for 25, lower ends at 2 and -3 is returned;
            // ~result gives the insert index. The list must be sorted ascending by key.
            return -(lower + 1); // not present, return bitwise complement to where it should be ( insert position )
        }
    }
}
