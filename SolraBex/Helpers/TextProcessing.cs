/*
 * Splits text into words and tests two strings for closeness by case-insensitive edit distance.
 */
using System;
using System.Text.RegularExpressions;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// This class contains method to support word splitting and fuzzy match.
	/// </summary>
	public static class TextProcessing
	{
		/// <summary>
		/// Splits on runs of non-word characters, so leading or trailing punctuation yields empty
		/// strings in the result.
		/// </summary>
		private static readonly Regex WordsRegex = new Regex(@"\W+");

		public static bool IsFuzzyMatch(string source, string target, int score)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}

			// score is the most single-character inserts, deletes or substitutions allowed. For
			// example, "kitten" and "sitting" differ by 3, so a score of 3 matches.
			return Levenshtein.GetDistance(source.ToLower(), target.ToLower()) <= score;
		}

		public static string[] GetWords(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException(nameof(text));
			}

			return WordsRegex.Split(text);
		}

		private static class Levenshtein
		{
			public static int GetDistance(string source, string target)
			{
				if (source.Length == 0)
				{
					return target.Length;
				}

				if (target.Length == 0)
				{
					return source.Length;
				}

				// s[i, j] is the distance between the first i characters of source and the first j
				// characters of target.
				var s = new int[source.Length + 1, target.Length + 1];

				int index = 0;
				while (index <= source.Length)
				{
					s[index, 0] = index++;
				}

				index = 0;
				while (index <= target.Length)
				{
					s[0, index] = index++;
				}

				for (int i = 1; i <= source.Length; i++)
				{
					for (int j = 1; j <= target.Length; j++)
					{
						int cost = target[j - 1] == source[i - 1] ? 0 : 1;

						s[i, j] = Math.Min(Math.Min(s[i - 1, j] + 1, s[i, j - 1] + 1), s[i - 1, j - 1] + cost);
					}
				}

				return s[source.Length, target.Length];
			}
		}
	}
}
