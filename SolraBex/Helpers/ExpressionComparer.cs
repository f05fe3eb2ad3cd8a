using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// Implements a <see cref="IComparer{T}"/> which uses a specified compare function.
	/// </summary>
	/// <typeparam name="T">Type of the objects this comparer compares.</typeparam>
	public class ExpressionComparer<T> : IComparer<T>
	{
		/// <summary>
		/// The comparison function of this comparer.
		/// </summary>
		private readonly Func<T, T, int> _compareFunction;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionComparer{T}"/> class.
		/// </summary>
		/// <exception cref="ArgumentNullException">If <paramref name="compareFunction"/> is null.</exception>
		public ExpressionComparer(Func<T, T, int> compareFunction)
		{
			// Checked here so a missing function fails at construction rather than on the first
			// Compare.
			if (compareFunction == null)
			{
				throw new ArgumentNullException(nameof(compareFunction));
			}

			_compareFunction = compareFunction;
		}

		/// <summary>
		/// Compares two object instances.
		/// </summary>
		/// <param name="x">First value.</param>
		/// <param name="y">Second value.</param>
		/// <returns>Comparison result.</returns>
		public int Compare(T x, T y)
		{
			// Nulls are rejected before the compare function runs, so it never has to handle them;
			// for value types these checks never fire.
			if (x == null)
			{
				throw new ArgumentNullException(nameof(x));
			}

			if (y == null)
			{
				throw new ArgumentNullException(nameof(y));
			}

			return _compareFunction(x, y);
		}
	}
}
