using System;

namespace Zennetia.GeoBase
{
	internal partial class StringSimilarityUtil
	{
		/// <summary>
		/// Damerau-Levenshtein distance with whole words as symbols: inserting, deleting or
		/// changing a word, or swapping two neighbouring words, is one edit. Returns Disallowed
		/// when the distance exceeds maxDistance; a negative maxDistance means no bound.
		/// </summary>
		private static int DamerauLevenshteinDistance (string[] wordsA, string[] wordsB, int maxDistance)
		{
			int[,] d = new int[wordsA.Length + 1, wordsB.Length + 1];
			for (int i = 0; i <= wordsA.Length; i++)
				d [i, 0] = i;
			for (int j = 0; j <= wordsB.Length; j++)
				d [0, j] = j;

			for (int i = 1; i <= wordsA.Length; i++)
			{
				for (int j = 1; j <= wordsB.Length; j++)
				{
					int cost = string.Equals (wordsA [i - 1], wordsB [j - 1], StringComparison.Ordinal) ? 0 : 1;
					d [i, j] = Minimum (d [i - 1, j] + 1, d [i, j - 1] + 1, d [i - 1, j - 1] + cost);
					if (i > 1 && j > 1 && cost != 0 && wordsA [i - 1] == wordsB [j - 2] && wordsA [i - 2] == wordsB [j - 1])
						d [i, j] = Math.Min (d [i, j], d [i - 2, j - 2] + 1);
				}
			}

			int distance = d [wordsA.Length, wordsB.Length];
			return maxDistance >= 0 && distance > maxDistance ? Disallowed : distance;
		}
	}
}
