using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// Implements various extension methods for the <see cref="IEnumerable{T}"/> type.
	/// </summary>
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Converts the specified sequence to a observable collection.
		/// </summary>
		/// <typeparam name="T">The item type of the sequence.</typeparam>
		/// <param name="source">The sequence to convert.</param>
		/// <returns>Observable collection representing the specified sequence.</returns>
		public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return new ObservableCollection<T>(source);
		}

		/// <summary>
		/// Filters a sequence of values using the element as well as the previous
		/// element in the sequence.
		/// </summary>
		/// <typeparam name="TElement">Type of the element in the source sequence.</typeparam>
		/// <param name="source">Source sequence.</param>
		/// <param name="selector">A function to test an element for a condition.</param>
		/// <returns>Sequence with test applied.</returns>
		public static IEnumerable<TElement> WhereWithPrevious<TElement>(
			this IEnumerable<TElement> source,
			Func<TElement, TElement, bool> selector)
		{
			// Because this method uses yield, these checks run on the first MoveNext, not when the
			// method is called.
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}
			if (selector == null)
			{
				throw new ArgumentNullException(nameof(selector));
			}

			using (var enumerator = source.GetEnumerator())
			{
				// Empty source -> no items to return
				if (!enumerator.MoveNext())
				{
					yield break;
				}

				// The first element is tested against default(TElement), such as null or 0, since
				// it has no predecessor.
				var previous = default(TElement);
				do
				{
					if (selector(previous, enumerator.Current))
					{
						yield return enumerator.Current;
					}
					// Every element becomes previous, rejected ones included, so the test always
					// sees the real neighbour.
					previous = enumerator.Current;
				}
				while (enumerator.MoveNext());
			}
		}
	}
}
