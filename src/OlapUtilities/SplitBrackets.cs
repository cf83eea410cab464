/*
 * Treats a bracketed, dot-separated path such as "[Geo].[Europe].[France]" as tokens, by trimming
 * the outer brackets and splitting on "].[".
 */
using System;

namespace ZalviVel.OlapUtilities
{
	internal static class SplitBrackets
	{
		private static readonly string[] aDelimiter = { "].[" };

		public static string First(string sPosition)
		{
			return sPosition.TrimStart('[').TrimEnd(']').Split(aDelimiter, StringSplitOptions.None)[0].TrimStart('[').TrimEnd(']');
		}

		/// <summary>
		/// Rebuilds the first nLevels tokens with brackets, clamped to the token count. A value of
		/// 2 gives "[Geo].[Europe]", and 0 or less gives an empty string.
		/// </summary>
		public static string First(string sPosition, int nLevels)
		{
			var aTokens = Split(sPosition);

			if (nLevels > aTokens.Length)
				nLevels = aTokens.Length;

			sPosition = "";

			for (int i = 0; i < nLevels; i++)
			{
				if (sPosition.Length > 0)
					sPosition += ".";

				sPosition += '[' + aTokens[i] + ']';
			}

			return sPosition;
		}

		public static string Last(string sPosition)
		{
			// Indexes by Length, which splits the untrimmed path; both splits see the same
			// delimiters, so the example path yields "France".
			return sPosition.TrimStart('[').TrimEnd(']').Split(aDelimiter, StringSplitOptions.None)[Length(sPosition) - 1];
		}

		public static int Length(string sPosition)
		{
			return sPosition.Split(aDelimiter, StringSplitOptions.None).Length;
		}

		public static string[] Split(string sPosition)
		{
			return sPosition.TrimStart('[').TrimEnd(']').Split(aDelimiter, StringSplitOptions.None);
		}
	}
}
