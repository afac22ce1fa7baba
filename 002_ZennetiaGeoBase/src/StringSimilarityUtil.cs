/*
 * Computes edit distances between strings, either in one pass or incrementally as pieces of both
 * strings arrive. EditDistance normalises inputs by the options, rejects early on the
 * first-character and length rules, then picks full or banded Levenshtein or Damerau-Levenshtein,
 * the banded forms keeping only MaxDistance * 2 + 1 cells around the diagonal per row.
 * WordEditDistance splits on spaces and compares word arrays, optionally treating the last query
 * word as a prefix. IncrementalEditDistance checks options, then
 * IncrementalDamerauLevenshteinDistance extends stored rows with UpdatePartialMatrixRows, adds
 * rows through UpdateDamerauLevenshteinMatrix, packs them and sets summary values with
 * CalculateBestDistances.
 */
using System;

namespace Zennetia.GeoBase
{
	internal partial class StringSimilarityUtil
	{
		/// <summary>Maximum computeable distance.</summary>
		private const int Infinite = 1073741823;

		/// <summary>
		/// Marks a distance that is over the limit or not allowed, and is also passed as
		/// maxDistance to mean no limit. Being negative, it must be tested for before distances are
		/// compared.
		/// </summary>
		internal const int Disallowed = -1;

		public static int EditDistance(string stringA, string stringB, MathUtil.EditDistanceOptions options)
		{
			// Disallowed as maxDistance skips the length check and the banded path, so the full
			// table is computed.
			return EditDistance(stringA, stringB, options, Disallowed);
		}

		public static int EditDistance(string stringA, string stringB, MathUtil.EditDistanceOptions options, int maxDistance)
		{
			// Null is treated as empty.
			if (stringA == null) stringA = string.Empty;
			if (stringB == null) stringB = string.Empty;

			if ((options & MathUtil.EditDistanceOptions.IgnorePunctuation) != 0)
			{
				// Punctuation is removed before the first-character and length checks, so those
				// rules see the stripped strings.
				stringA = new string (ArrayUtils.FindAll (stringA.ToCharArray (), x => !char.IsPunctuation (x)));
				stringB = new string (ArrayUtils.FindAll (stringB.ToCharArray (), x => !char.IsPunctuation (x)));
			}

			if ((options & MathUtil.EditDistanceOptions.RequireFirstCharacterMatch) != 0)
			{
				// An empty string on either side fails this rule.
				if (stringA.Length == 0 || stringB.Length == 0 || stringA [0] != stringB [0])
					return Disallowed;
			}

			if (maxDistance >= 0)
			{
				// Each insertion or deletion changes the length by one, so a larger gap cannot
				// fit; e.g. lengths 3 and 7 with maxDistance 2 return Disallowed at once.
				if (Math.Abs (stringA.Length - stringB.Length) > maxDistance)
					return Disallowed;
			}

			// With one string empty the distance is the other's length; the digit rule is not
			// applied on this path.
			if (stringA.Length == 0)
				return stringB.Length;
			else if (stringB.Length == 0)
				return stringA.Length;

			bool requireDigitMatches = (options & MathUtil.EditDistanceOptions.RequireEqualDigits) > 0;

			int distance = 0;

			// The band is used only when it is no wider than stringB; e.g. maxDistance 2 needs
			// stringB of at least 5 characters, otherwise the full table is computed and the limit
			// applied afterwards.
			if (maxDistance > 0 && maxDistance * 2 + 1 <= stringB.Length)
			{
				if ((options & MathUtil.EditDistanceOptions.AllowTranspositions) != 0)
					distance = DamerauLevenshteinDistance (stringA, stringB, maxDistance, requireDigitMatches);
				else
					distance = LevenshteinDistance (stringA, stringB, maxDistance, requireDigitMatches);
			}
			else
			{
				// A limit of zero reduces to plain equality.
				if (maxDistance == 0)
					return (stringA == stringB ? 0 : Disallowed);

				if ((options & MathUtil.EditDistanceOptions.AllowTranspositions) != 0)
					distance = DamerauLevenshteinDistance (stringA, stringB, requireDigitMatches);
				else
					distance = LevenshteinDistance (stringA, stringB, requireDigitMatches);
			}

			// Infinite or more means every path went through a barred digit edit.
			if (distance >= Infinite || (maxDistance > 0 && distance > maxDistance))
				return Disallowed;

			return distance;
		}

		/// <summary>
		/// Keeps two rows of lengthB + 1 cells in one array, and the parity of i picks which half
		/// is the current row. Cell j holds the distance between the first i characters of stringA
		/// and the first j of stringB.
		/// </summary>
		private static int LevenshteinDistance (string stringA, string stringB, bool requireDigitMatches)
		{
			int lengthA = stringA.Length;
			int lengthB = stringB.Length;

			int[] matrix = new int[(lengthB + 1) * 2];

			for (int j = 1; j <= lengthB; ++j)
				matrix[j] = requireDigitMatches && IsCharDigit (stringB [j - 1]) ? Infinite : matrix[j - 1] + 1;

			int prev;
			int curr = 0;

			for (int i = 1; i <= lengthA; ++i)
			{
				prev = ((i + 1) & 1) * (lengthB + 1);
				curr = (i & 1) * (lengthB + 1);

				matrix[curr] = requireDigitMatches && IsCharDigit (stringA [i - 1]) ? Infinite : matrix[prev] + 1;

				for (int j = 1; j <= lengthB; ++j)
				{
					// The digit rule applies when either character is a digit.
					bool requireMatch = requireDigitMatches && (IsCharDigit (stringA [i - 1]) || IsCharDigit (stringB [j - 1]));

					int cost;

					if (stringA [i - 1] == stringB [j - 1])
					{
						if (requireMatch)
						{
							// Equal characters under the digit rule allow only the diagonal, so
							// the cell copies it.
							matrix [curr + j] = matrix [prev + j - 1];
							continue;
						}
						else
							cost = 0;
					}
					else
					{
						if (requireMatch)
						{
							// Unequal characters under the digit rule bar substitution, and
							// deleting or inserting is allowed only for a non-digit. E.g. "a1"
							// against "a2" ends at Infinite, which EditDistance turns into
							// Disallowed.
							matrix [curr + j] = Minimum (IsCharDigit (stringA [i - 1]) ? Infinite : matrix [prev + j] + 1,
							                             IsCharDigit (stringB [j - 1]) ? Infinite : matrix [curr + j - 1] + 1,
							                             Infinite);
							continue;
						}
						else
							cost = 1;
					}

					matrix [curr + j] = Minimum (matrix [prev + j] + 1,           // Deletion
					                             matrix [curr + j - 1] + 1,       // Insertion
					                             matrix [prev + j - 1] + cost);   // Substitution
				}
			}

			// curr still points at the row for i = lengthA.
			return matrix [curr + lengthB];
		}

		/// <summary>
		/// Band version: each row keeps only j from i - maxDistance to i + maxDistance, stored at
		/// index j - i + maxDistance, so index maxDistance is the diagonal. One row up, the same j
		/// sits at index + 1 and the diagonal neighbour at the same index. The length gap is at
		/// most maxDistance here, which keeps returnIndex inside the band; e.g. lengths 6 and 7
		/// with maxDistance 2 give returnIndex 3.
		/// </summary>
		private static int LevenshteinDistance (string stringA, string stringB, int maxDistance, bool requireDigitMatches)
		{
			int maxDistanceArrayLength = maxDistance * 2 + 1;
			int[] matrix = new int[maxDistanceArrayLength * 2];

			// Row 0 holds j = 1 to maxDistance at indices maxDistance + 1 onward; lower indices
			// stand for negative j.
			for (int i = maxDistance + 1; i < maxDistanceArrayLength; ++i)
				matrix [i] = requireDigitMatches && IsCharDigit (stringB[i - maxDistance - 1]) ? Infinite : matrix [i - 1] + 1;

			// We only care about the bottom-right-most (stringB.Length - stringA.Length + maxDistance) item.
			int returnIndex = stringB.Length - stringA.Length + maxDistance;
			int prev;
			int curr = 0;

			for (int i = 1; i <= stringA.Length; ++i)
			{
				prev = ((i + 1) & 1) * maxDistanceArrayLength;
				curr = (i & 1) * maxDistanceArrayLength;

				int j1 = i - maxDistance;
				int j2 = i + maxDistance;

				// While the left edge j = 0 lies inside the band it is set to i deletions, or
				// Infinite for a digit.
				if (i <= maxDistance)
					matrix[curr + maxDistance - i] = requireDigitMatches && IsCharDigit (stringA [i - 1]) ? Infinite : matrix[prev + maxDistance - i + 1] + 1;

				// Only j within both the band and stringB is computed; the result reads just
				// returnIndex of the last row.
				for (int j = Math.Max (j1, 1); j <= Math.Min (j2, stringB.Length); ++j)
				{
					int currIndex = j - j1;
					bool requireMatch = requireDigitMatches && (IsCharDigit (stringA [i - 1]) || IsCharDigit (stringB [j - 1]));

					int cost;
					if (stringA [i - 1] == stringB [j - 1])
					{
						if (requireMatch)
						{
							matrix [curr + currIndex] = matrix [prev + currIndex];
							continue;
						}
						else
							cost = 0;
					}
					else
					{
						if (requireMatch)
						{
							// At the band edges the neighbour outside the band counts as Infinite.
							matrix [curr + currIndex] = Minimum (currIndex == maxDistanceArrayLength - 1 || IsCharDigit (stringA [i - 1]) ? Infinite : matrix [prev + currIndex + 1] + 1,
							                                     currIndex == 0 || IsCharDigit (stringB [j - 1]) ? Infinite : matrix [curr + currIndex - 1] + 1,
							                                     Infinite);
							continue;
						}
						else
							cost = 1;
					}

					// Index 0 has no left neighbour in the band and the last index no upper one,
					// so those terms are dropped.
					if (currIndex == 0)
						matrix[curr + currIndex] = Math.Min (matrix [prev + currIndex + 1] + 1, // Insertion
						                                     matrix [prev + currIndex] + cost); // Substitution
					else if (currIndex == maxDistanceArrayLength - 1)
						matrix[curr + currIndex] = Math.Min (matrix [curr + currIndex - 1] + 1,       // Deletion
						                                     matrix [prev + currIndex] + cost);       // Substitution
					else
						matrix[curr + currIndex] = Minimum (matrix [prev + currIndex + 1] + 1,           // Deletion
						                                    matrix [curr + currIndex - 1] + 1,           // Insertion
						                                    matrix [prev + currIndex] + cost);           // Substitution
				}
			}

			// The value may exceed maxDistance; EditDistance applies the limit.
			return matrix [curr + returnIndex];
		}

		/// <summary>
		/// Like the full Levenshtein version but with three rows, so the swap of two adjacent
		/// characters can read the row two back; e.g. "ab" against "ba" gives 1 instead of 2.
		/// </summary>
		private static int DamerauLevenshteinDistance (string stringA, string stringB, bool requireDigitMatches)
		{
			int lengthA = stringA.Length;
			int lengthB = stringB.Length;

			int[] matrix = new int[(lengthB + 1) * 3];

			for (int i = 1; i <= lengthB; ++i)
				matrix [i] = requireDigitMatches && IsCharDigit (stringB [i - 1]) ? Infinite : matrix [i - 1] + 1;

			int prevprev = 0;
			int prev = 0;
			// Row 0 is at offset 0, and both earlier-row pointers start there.
			int curr = lengthB + 1;

			for (int i = 1; i <= lengthA; ++i)
			{
				matrix [curr] = requireDigitMatches && IsCharDigit (stringA [i - 1]) ? Infinite : matrix [prev] + 1;

				for (int j = 1; j <= lengthB; ++j)
				{
					bool requireMatch = requireDigitMatches && (IsCharDigit (stringA [i - 1]) || IsCharDigit (stringB [j - 1]));

					int cost;

					if (stringA [i - 1] == stringB [j - 1])
					{
						if (requireMatch)
						{
							matrix[curr + j] = matrix[prev + j - 1];
							continue;
						}
						else
							cost = 0;
					}
					else
					{
						if (requireMatch)
						{
							matrix [curr + j] = Minimum (IsCharDigit (stringA [i - 1]) ? Infinite : matrix [prev + j] + 1,
						                                 IsCharDigit (stringB [j - 1]) ? Infinite : matrix [curr + j - 1] + 1,
						                                 Infinite);
							continue;
						}
						else
							cost = 1;
					}

					matrix [curr + j] = Minimum (matrix [prev + j] + 1,           // Deletion
					                             matrix [curr + j - 1] + 1,       // Insertion
					                             matrix [prev + j - 1] + cost);   // Substitution

					// A swap costs cost plus the value two rows and two columns back; cost 0 is
					// excluded here, so the swap adds 1.
					if (i > 1 && j > 1 && stringA [i - 1] == stringB [j - 2] && stringA [i - 2] == stringB [j - 1] && cost != 0)
					{
						if (!requireDigitMatches || !IsCharDigit(stringA [i - 1]) && !IsCharDigit (stringA [i - 2]) && !IsCharDigit (stringB [j - 1]) && !IsCharDigit (stringB [j - 2]))
							matrix [curr + j] = Math.Min (matrix [curr + j], matrix [prevprev + j - 2] + cost); // Transposition
					}
				}

				// Rotate our pointers (avoiding a memory swap).
				prevprev = prev;
				prev = curr;
				// Rotates the row offsets through 0, L and 2L with L = lengthB + 1: curr is 2L
				// after i = 1, wraps to 0 after i = 2, is L after i = 3, and so on.
				curr = (i % 3 == 2) ? 0 : curr + (lengthB + 1);
			}

			// After the last rotation prev holds the final row.
			int returnVal = matrix [prev + lengthB];
			return returnVal >= Infinite ? Disallowed : returnVal;
		}

		/// <summary>
		/// Band version of the one above with three rows of maxDistance * 2 + 1 cells; unlike the
		/// other band method it applies the limit itself, so Infinite also comes back as
		/// Disallowed.
		/// </summary>
		private static int DamerauLevenshteinDistance (string stringA, string stringB, int maxDistance, bool requireDigitMatches)
		{
			int maxDistanceArrayLength = maxDistance * 2 + 1;
			int[] matrix = new int[maxDistanceArrayLength * 3];

			for (int i = maxDistance + 1; i < maxDistanceArrayLength; ++i)
				matrix [i] = requireDigitMatches && IsCharDigit (stringB[i - maxDistance - 1]) ? Infinite : matrix [i - 1] + 1;

			// We only care about the bottom-right-most (stringB.Length - stringA.Length + maxDistance) item.
			int returnIndex = stringB.Length - stringA.Length + maxDistance;
			int prevprev = 0;
			int prev = 0;
			int curr = maxDistanceArrayLength;

			for (int i = 1; i <= stringA.Length; ++i)
			{
				int j1 = i - maxDistance;
				int j2 = i + maxDistance;

				if (i <= maxDistance)
					matrix[curr + maxDistance - i] = requireDigitMatches && IsCharDigit (stringA [i - 1]) ? Infinite : matrix[prev + maxDistance - i + 1] + 1;

				for (int j = Math.Max (j1, 1); j <= Math.Min (j2, stringB.Length); ++j)
				{
					int currIndex = j - j1;
					bool requireMatch = requireDigitMatches && (IsCharDigit (stringA [i - 1]) || IsCharDigit (stringB [j - 1]));

					int cost;
					if (stringA [i - 1] == stringB [j - 1])
					{
						if (requireMatch)
						{
							matrix [curr + currIndex] = matrix [prev + currIndex];
							continue;
						}
						else
							cost = 0;
					}
					else
					{
						if (requireMatch)
						{
							matrix [curr + currIndex] = Minimum (currIndex == maxDistanceArrayLength - 1 || IsCharDigit (stringA [i - 1]) ? Infinite : matrix [prev + currIndex + 1] + 1,
						                                         currIndex == 0 || IsCharDigit (stringB [j - 1]) ? Infinite : matrix [curr + currIndex - 1] + 1,
						                                         Infinite);
							continue;
						}
						else
							cost = 1;
					}

					if (currIndex == 0)
						matrix[curr + currIndex] = Math.Min (matrix [prev + currIndex + 1] + 1, // Insertion
								                             matrix [prev + currIndex] + cost); // Substitution
					else if (currIndex == maxDistanceArrayLength - 1)
						matrix[curr + currIndex] = Math.Min (matrix [curr + currIndex - 1] + 1,       // Deletion
		                                                     matrix [prev + currIndex] + cost);       // Substitution
					else
						matrix[curr + currIndex] = Minimum (matrix [prev + currIndex + 1] + 1,           // Deletion
						                                    matrix [curr + currIndex - 1] + 1,           // Insertion
						                                    matrix [prev + currIndex] + cost);           // Substitution

					// Two rows up and two columns left lands on the same band index, so the swap
					// reads prevprev + currIndex.
					if (i > 1 && j > 1 && stringA [i - 1] == stringB[j - 2] && stringA[i - 2] == stringB[j - 1] && cost != 0)
					{
						if (!requireDigitMatches || !IsCharDigit(stringA [i - 1]) && !IsCharDigit (stringA [i - 2]) && !IsCharDigit (stringB [j - 1]) && !IsCharDigit (stringB [j - 2]))
							matrix[curr + currIndex] = Math.Min (matrix [curr + currIndex], matrix [prevprev + currIndex] + cost); // Transposition
					}
				}

				prevprev = prev;
				prev = curr;
				curr = (i % 3 == 2) ? 0 : curr + maxDistanceArrayLength;
			}

			int returnVal = matrix [prev + returnIndex];
			return returnVal <= maxDistance ? returnVal : Disallowed;
		}

		internal static int WordEditDistance (string stringA, string stringB, int maxDistance, bool canBePrefix)
		{
			return canBePrefix
				? WordPrefixEditDistance (stringA, stringB, maxDistance)
				: WordEditDistance (stringA, stringB, maxDistance);
		}

		/// <summary>
		/// The last word of prefixString may be incomplete. For each candidate word count i within
		/// maxDistance words of the query's count, if word i starts ordinally with that last word,
		/// it stands in for it and the query words are compared with the first i words of stringB;
		/// the smallest accepted result wins, else Disallowed. E.g. "new yo" against "new york
		/// city" with maxDistance 1 checks i = 1 to 3, and only "york" matches.
		/// </summary>
		private static int WordPrefixEditDistance (string prefixString, string stringB, int maxDistance)
		{
			string[] stringA = prefixString.Split (' ');
			string[] words = stringB.Split (' ');
			var upperWordBound = Math.Min (words.Length, stringA.Length + maxDistance);
			var lowerWordBound = Math.Max (1, stringA.Length - maxDistance);
			int distance = Disallowed;
			string prefix = stringA [stringA.Length - 1];

			for (int i = lowerWordBound; i <= upperWordBound; ++i)
			{
				if (words [i - 1].StartsWith (prefix, StringComparison.Ordinal))
				{
					// Try with the word this is a prefix for.
					stringA [stringA.Length - 1] = words [i - 1];

					var words2 = ArrayUtils.SubArray (words, 0, i);

					var dist = DamerauLevenshteinDistance (stringA, words2, maxDistance);

					if (dist != Disallowed)
					{
						// A result replaces the stored one when it is smaller, so the smallest
						// accepted distance is returned.
						if (distance == Disallowed || dist < distance)
							distance = dist;
					}
				}
			}

			return distance;
		}

		internal static int WordEditDistance (string stringA, string stringB, int maxDistance)
		{
			// Splitting on single spaces means repeated spaces give empty words.
			var words1 = stringA.Split (' ');
			var words2 = stringB.Split (' ');
			return DamerauLevenshteinDistance (words1, words2, maxDistance);
		}

		internal static FuzzyMatchState IncrementalEditDistance (string string1Increment, 
		                                                         string string2Increment, 
		                                                         MathUtil.EditDistanceOptions options,
		                                                         int maxDistance)
		{
			// Starts from a fresh state with no increment options.
			return IncrementalEditDistance (string1Increment,
			                                string2Increment,
			                                options, 
			                                MathUtil.IncrementalEditDistanceOptions.None,
			                                FuzzyMatchState.InitialState (maxDistance));
		}

		/// <summary>
		/// Pass the state returned by the previous call; null increments count as empty.
		/// </summary>
		internal static FuzzyMatchState IncrementalEditDistance (string string1Increment, 
		                                                         string string2Increment,
		                                                         MathUtil.EditDistanceOptions options, 
		                                                         MathUtil.IncrementalEditDistanceOptions incrementOptions, 
		                                                         FuzzyMatchState state)
		{
			if (!state.IsValid)
				throw new InvalidOperationException ("Must not call IncrementalEditDistance when there's no possibility of success. Verify state.IsValid before calling.");

			// Exact matching is only supported for calls that add string2 characters alone.
			if ((incrementOptions & MathUtil.IncrementalEditDistanceOptions.RequireExactMatch) != 0 && string1Increment.Length > 0)
				throw new InvalidOperationException ("Only string 2 increments are currently supported when requiring an exact match.");

			if (string1Increment == null) string1Increment = string.Empty;
			if (string2Increment == null) string2Increment = string.Empty;

			if ((options & MathUtil.EditDistanceOptions.IgnorePunctuation) != 0)
			{
				string1Increment = new string (ArrayUtils.FindAll (string1Increment.ToCharArray (), x => !char.IsPunctuation (x)));
				string2Increment = new string (ArrayUtils.FindAll (string2Increment.ToCharArray (), x => !char.IsPunctuation (x)));
			}

			// The first-character rule is checked only before any string2 character has arrived,
			// since later increments cannot change the first characters.
			if ((options & MathUtil.EditDistanceOptions.RequireFirstCharacterMatch) != 0 && state.String2Length == 0)
			{
				if (string1Increment.Length > 0 || string2Increment.Length > 0)
				{
					if (string1Increment.Length == 0 && state.String1Length == 0)
						throw new InvalidOperationException ("Must provide non empty initial string 1 increment when using MathUtil.EditDistanceOptions.RequireFirstCharacterMatch.");

					// Either there's a mismatch, or at least one is empty and others won't know it's a failure yet.
					// Either way, it's safe to defer completely to the options.MaxDistance.

					if (string2Increment.Length > 0)
					{
						// The first string1 character comes from the state once string1 has
						// started, otherwise from this increment.
						if (state.String1Length > 0 && state.FirstString1Character != string2Increment [0] ||
						    state.String1Length == 0 && string1Increment [0] != string2Increment [0])
							return FuzzyMatchState.Invalid;
					}
				}
			}

			// Only the Damerau-Levenshtein form exists incrementally.
			if ((options & MathUtil.EditDistanceOptions.AllowTranspositions) == 0)
				throw new InvalidOperationException ("Can only perform Damerau-Levenshtein distance calculations when calculating incremental edit distances. Set MathUtil.EditDistanceOptions.AllowTranspositions to true or calculate a non-incremental edit distance.");

			var result = IncrementalDamerauLevenshteinDistance (string1Increment, 
				                                                string2Increment, 
				                                                state, 
				                                                (options & MathUtil.EditDistanceOptions.RequireEqualDigits) > 0,
				                                                (incrementOptions & MathUtil.IncrementalEditDistanceOptions.RequireExactMatch) > 0);

			// Records the first string1 character on the call that supplies it, so later calls can
			// check it.
			if (result.IsValid && (options & MathUtil.EditDistanceOptions.RequireFirstCharacterMatch) != 0 && 
			    state.String1Length == 0 && string1Increment.Length > 0)
			{
				result.FirstString1Character = string1Increment [0];
			}

			return result;
		}

		/// <summary>
		/// Rows are string2 positions and band indices string1 positions around the diagonal, the
		/// reverse of the one-pass methods. The returned state carries the lengths and concatenated
		/// strings forward and gets a newly built matrix.
		/// </summary>
		private static FuzzyMatchState IncrementalDamerauLevenshteinDistance (string string1Increment, 
		                                                                      string string2Increment, 
		                                                                      FuzzyMatchState state, 
		                                                                      bool requireDigitMatches,
		                                                                      bool requireString2ExactMatch)
		{
			int maxDistance = state.MaxDistance;
			int maxDistanceArrayLength = maxDistance * 2 + 1;

			var result = new FuzzyMatchState
				{
					String1Length = state.String1Length + string1Increment.Length,
					String2Length = state.String2Length + string2Increment.Length,
					MaxDistance = state.MaxDistance,
					PartiallyProcessedString1Increment = state.PartiallyProcessedString1Increment + string1Increment,
					PartiallyProcessedString2Increment = state.PartiallyProcessedString2Increment + string2Increment,
					FirstString1Character = state.FirstString1Character
				};

			int firstColumn = state.FirstColumn;
			int lastColumn = state.LastColumn;
			
			// Update partial matrix rows (while updating the columns remembered from the last string1 increment). Those
			// will always form the top rows of the matrix (if any). If there are no partial rows, there's still one 
			// partial row that is not yet present in the matrix. We'll handle that case last.
			var partialMatrix = UpdatePartialMatrixRows (state, string1Increment, requireDigitMatches, ref firstColumn, ref lastColumn);
			
			int numPartialRows = result.PartiallyProcessedRows;
			// The ring holds the pending rows plus two or three more, and one slot is dropped
			// again when packing below.
			int newNumRows = numPartialRows + (result.String2Length > numPartialRows ? 3 : 2);
			// Only need to keep three rows unpacked in memory at any given time. We'll pack them later.
			int[] matrix = new int[maxDistanceArrayLength * newNumRows];

			// Bring over any rows in the matrix that happens to be needed from the previous row. One full set.
			int wantedLength = Math.Min (partialMatrix.Length, matrix.Length);
			// If the previous matrix has more rows than fit, only its newest rows are kept.
			Array.Copy (partialMatrix, partialMatrix.Length - wantedLength, matrix, 0, wantedLength);

			// prev is the newest copied row; curr is the slot after it, wrapping to 0 when the
			// copy filled the ring.
			int prev = wantedLength - maxDistanceArrayLength;
			int curr = wantedLength % matrix.Length;
			
			int j1, j2;
			for (int i = 1; i <= string2Increment.Length; ++i)
			{
				// An empty column window means no cell can stay within MaxDistance.
				if (firstColumn > lastColumn)
					return FuzzyMatchState.Invalid; // Invalid state

				int partialGlobalString2Index = state.String2Length + i;
			
				// Left edge, string1 index 0, while it lies in the band: one more insertion of the
				// string2 character, barred under the exact-match rule or for a digit.
				if (partialGlobalString2Index <= maxDistance)
					matrix[curr + maxDistance - partialGlobalString2Index] = !requireString2ExactMatch && !(requireDigitMatches && IsCharDigit (string2Increment[i - 1])) ? matrix[prev + maxDistance - partialGlobalString2Index + 1] + 1 : Infinite;
			
				j1 = partialGlobalString2Index - maxDistance;
				j2 = partialGlobalString2Index + maxDistance;

				int globalString2Index = partialGlobalString2Index;

				for (int j = Math.Min (j2, state.String1Length + string1Increment.Length), partialGlobalString1Index = Math.Max (j1, 1); partialGlobalString1Index <= j; ++partialGlobalString1Index)
				{
					int globalString1Index;

					globalString1Index = partialGlobalString1Index - state.String1Length;

					// The new string1 tail is the old tail plus the increment, so global string1
					// index g maps to g - old String1Length + old tail length; string2 maps the
					// same way through i.
					UpdateDamerauLevenshteinMatrix (result.PartiallyProcessedString1Increment,
					                                result.PartiallyProcessedString2Increment,
					                                globalString1Index + state.PartiallyProcessedString1Increment.Length,
					                                i + state.PartiallyProcessedString2Increment.Length,
					                                partialGlobalString1Index,
					                                globalString2Index,
					                                matrix, curr, maxDistance, requireDigitMatches, requireString2ExactMatch,
					                                ref firstColumn, ref lastColumn);
				}

				prev = curr;
				// Advances around the ring of rows.
				curr = (curr + maxDistanceArrayLength) % matrix.Length;
			}

			result.FirstColumn = firstColumn;
			result.LastColumn = lastColumn;

			// Keeps one more character than the pending columns and rows, because each cell update
			// also reads the character before the current one for the swap check.
			result.PartiallyProcessedString1Increment = result.PartiallyProcessedString1Increment.Substring (Math.Max (0, result.PartiallyProcessedString1Increment.Length - result.PartiallyProcessedColumns - 1));
			result.PartiallyProcessedString2Increment = result.PartiallyProcessedString2Increment.Substring (Math.Max (0, result.PartiallyProcessedString2Increment.Length - numPartialRows - 1));
			
			// Pack the matrix before passing it on.
			result.Matrix = new int[matrix.Length - maxDistanceArrayLength];

			// Pack matrix. Start from the bottom rows, and then copy the second and first set of rows.
			curr = (curr + maxDistanceArrayLength) % matrix.Length;
			// Copies from the slot after the next-write slot to the end, then the start of the
			// ring up to that slot, leaving rows oldest first with the newest last. E.g. with 4
			// slots and the next write at slot 1, slots 2, 3 and 0 are kept and slot 1 is dropped.
			Array.Copy (matrix, curr, result.Matrix, 0, matrix.Length - Math.Max (curr, maxDistanceArrayLength));
			if (curr > 0)
				Array.Copy (matrix, 0, result.Matrix, matrix.Length - curr, curr - maxDistanceArrayLength);

			int returnIndex = result.String1Length - result.String2Length + maxDistance;
			// The whole-strings cell sits at index String1Length - String2Length + MaxDistance of
			// the newest row; e.g. lengths 4 and 5 with MaxDistance 2 give index 1.
			result.DistanceIfFinal = (returnIndex < result.FirstColumn || returnIndex > result.LastColumn) ? Disallowed : matrix [prev + returnIndex];
			if (result.DistanceIfFinal > result.MaxDistance)
				result.DistanceIfFinal = Disallowed;

			int firstPartiallyProcessedRow = result.String2Length - result.PartiallyProcessedRows;
			// Ranges ending at or before the first pending row are dropped, since only pending
			// rows are computed again.
			var newExactMatchRanges = ArrayUtils.FindAll (state.String2ExactMatchRanges, range => range.second > firstPartiallyProcessedRow);

			if (requireString2ExactMatch && result.String2Length > firstPartiallyProcessedRow)
				newExactMatchRanges = ArrayUtils.Concat (newExactMatchRanges, new[] { new Pair<int, int> (state.String2Length, result.String2Length) });

			result.String2ExactMatchRanges = newExactMatchRanges;

			CalculateBestDistances (result, returnIndex);

			return result;
		}

		/// <summary>
		/// Scans the newest row over the live window. A column j at or left of finalOffsetInRow is
		/// a cell where all of string2 is used against a prefix of string1, leaving
		/// finalOffsetInRow - j string1 characters unmatched. A column k places further right would
		/// pass the end of string1, so the scan reads the same index k rows up instead, where all
		/// of string1 is used against string2 without its last k characters.
		/// </summary>
		private static void CalculateBestDistances (FuzzyMatchState state, int finalOffsetInRow)
		{
			int maxDistanceArrayLength = state.MaxDistance * 2 + 1;
			int returnIndex = state.Matrix.Length - maxDistanceArrayLength;

			int bestDistance = Disallowed;
			int bestDistanceIndex1 = -1;
			int bestDistanceIndex2 = -1;
			int minDistanceForBestString1 = Disallowed;
			int minUnmatchedString2SuffixLength = 0;
			int maxUnmatchedString2SuffixLength = 0;
			// Columns below MaxDistance - String2Length stand for negative string1 indices.
			int firstColumn = Math.Max (state.FirstColumn, state.MaxDistance - state.String2Length);
			int maxRow = state.Matrix.Length / maxDistanceArrayLength;

			for (int j = firstColumn; j <= state.LastColumn; ++j)
			{
				int currSet = returnIndex + j;
				int unmatchedString2SuffixLength = 0;

				if (j > finalOffsetInRow)
				{
					unmatchedString2SuffixLength = j - finalOffsetInRow;

					// Stops once the needed row is older than any stored row.
					if (unmatchedString2SuffixLength >= maxRow)
						break;

					currSet -= unmatchedString2SuffixLength * maxDistanceArrayLength;

					if (currSet < 0)
						currSet += state.Matrix.Length;
				}

				int current = state.Matrix [currSet];

				if (current <= state.MaxDistance)
				{
					// On ties bestDistanceIndex1 keeps the first column and bestDistanceIndex2
					// moves to the last; they give the largest and smallest unmatched string1
					// suffix lengths below.
					if (current <= bestDistance || bestDistance == Disallowed)
					{
						if (j <= finalOffsetInRow)
						{
							if (current != bestDistance)
								bestDistanceIndex1 = currSet;

							bestDistanceIndex2 = currSet;
						}

						bestDistance = current;
					}
				}

				if (j >= finalOffsetInRow)
				{
					// Current column is at or after our column that represents the current index in string2.
					if (current <= minDistanceForBestString1 || minDistanceForBestString1 == Disallowed)
					{
						if (current != minDistanceForBestString1)
						{
							minDistanceForBestString1 = current;
							minUnmatchedString2SuffixLength = unmatchedString2SuffixLength;
						}

						maxUnmatchedString2SuffixLength = unmatchedString2SuffixLength;
					}
				}
			}

			state.BestDistance = bestDistance;
			state.BestDistanceForPrefixOfString1 = (bestDistanceIndex2 >= 0) ? state.Matrix [bestDistanceIndex2] : Disallowed;
			state.BestDistanceForPrefixOfString2 = minDistanceForBestString1;
			// E.g. finalOffsetInRow 3 with the best cell at index 1 of the newest row leaves 2
			// string1 characters unmatched.
			state.MinUnmatchedString1SuffixLength = (bestDistanceIndex2 >= 0) ? finalOffsetInRow - (bestDistanceIndex2 - returnIndex) : 0;
			state.MaxUnmatchedString1SuffixLength = (bestDistanceIndex1 >= 0) ? finalOffsetInRow - (bestDistanceIndex1 - returnIndex) : 0;
			state.MinUnmatchedString2SuffixLength = minUnmatchedString2SuffixLength;
			state.MaxUnmatchedString2SuffixLength = maxUnmatchedString2SuffixLength;
		}

		/// <summary>
		/// Extends the stored rows for new string1 characters before this call's string2 characters
		/// are handled. New cells at index MaxDistance + 1 + String1Length onward in the first
		/// stored row, while inside the band, are one more than their left neighbour (Infinite for
		/// a digit) and are written into the incoming state's own array. If rows are pending, a
		/// copy is made and each pending row, top to bottom, gets its new cells, so each cell reads
		/// an already updated row above.
		/// </summary>
		private static int[] UpdatePartialMatrixRows (FuzzyMatchState state, 
		                                              string string1Increment, 
		                                              bool requireDigitMatches, 
		                                              ref int firstColumn, 
		                                              ref int lastColumn)
		{
			int maxDistanceArrayLength = state.MaxDistance * 2 + 1;
			int numRowsBeforeCurrentWord = state.PartiallyProcessedRows;

			var matrix = state.Matrix;

			var newString1 = state.PartiallyProcessedString1Increment + string1Increment;
			
			// Start off by calculating the next column of the first partial row.
			int firstIndexInFirstPartiallyProcessedRow = state.MaxDistance + 1 + state.String1Length;

			for (int i = firstIndexInFirstPartiallyProcessedRow; i < Math.Min (maxDistanceArrayLength, firstIndexInFirstPartiallyProcessedRow + string1Increment.Length); ++i)
				matrix[i] = requireDigitMatches && IsCharDigit (string1Increment[i - state.MaxDistance - 1 - state.String1Length]) ? Infinite : matrix[i - 1] + 1;

			if (numRowsBeforeCurrentWord > 0)
			{
				// We have multiple rows that needs to be updated. Need to incrementally update them in new memory.
				matrix = new int[state.Matrix.Length];
				Array.Copy (state.Matrix, matrix, state.Matrix.Length);
				var currRowOffset = 0;
				var completelyMatchedString1Chars = state.String2Length - state.String1Length + state.MaxDistance;
				var firstUnpopulatedRowIndex = state.PartiallyProcessedString2Increment.Length - numRowsBeforeCurrentWord;

				// Iterate over all unpopulated rows (only if this was a matrix for an incomplete word).
				for (var i = firstUnpopulatedRowIndex + 1; i <= state.PartiallyProcessedString2Increment.Length; ++i)
				{
					currRowOffset = maxDistanceArrayLength * i;

					var globalString2Index = state.String2Length - state.PartiallyProcessedString2Increment.Length + i;

					// Rows inside a recorded exact-match range keep that rule when computed again.
					bool requireString2ExactMatch = Array.Exists (state.String2ExactMatchRanges,
						range => globalString2Index > range.first && globalString2Index <= range.second);
					
					// Pending row k, counting from 1, reaches k columns past the old end of
					// string1, so it gets at most k new cells. E.g. String1Length 3, String2Length
					// 5, MaxDistance 2 give four pending rows reaching string1 indices 4 to 7.
					var lastPartialPopulatedString1SuffixLength = Math.Min (string1Increment.Length, 
					                                                      i - firstUnpopulatedRowIndex + (completelyMatchedString1Chars - numRowsBeforeCurrentWord));

					// Starts at the row's first band column when that lies past the old end of
					// string1.
					for (int j = Math.Max (1, globalString2Index - state.MaxDistance - state.String1Length); j <= lastPartialPopulatedString1SuffixLength; ++j)
					{
						int globalString1Index = state.String1Length + j;
					
						UpdateDamerauLevenshteinMatrix (newString1, 
					                                	state.PartiallyProcessedString2Increment, 
					                                	j + state.PartiallyProcessedString1Increment.Length, 
					                                	i, 
					                                	globalString1Index, 
					                                	globalString2Index,
					                                	matrix, currRowOffset, state.MaxDistance, 
					                                	requireDigitMatches, requireString2ExactMatch,
					                                    ref firstColumn, ref lastColumn);
					}
				}
			}

			return matrix;
		}

		/// <summary>
		/// Fills one band cell in place at globalColumn = globalString1Index - globalString2Index +
		/// maxDistance, with string1Index and string2Index the 1-based positions in the given
		/// strings. The row above is one width back, wrapped around the ring; there the same index
		/// is the diagonal neighbour and index + 1 the cell with the same string1 position. Cells
		/// outside the live window are left alone.
		/// </summary>
		private static void UpdateDamerauLevenshteinMatrix (string string1, 
		                                                    string string2, 
		                                                    int string1Index, 
		                                                    int string2Index,
		                                                    int globalString1Index, 
		                                                    int globalString2Index,
		                                                    int[] matrix, 
		                                                    int currRowOffset, 
		                                                    int maxDistance, 
		                                                    bool requireDigitMatches,
		                                                    bool requireMatch,
		                                                    ref int firstColumn,
		                                                    ref int lastColumn)
		{
			var firstStringColumn = globalString2Index - maxDistance;
			var globalColumn = globalString1Index - firstStringColumn;

			if (globalColumn < firstColumn || globalColumn > lastColumn)
				return;

			int maxDistanceArrayLength = maxDistance * 2 + 1;
			int prevRowOffset = currRowOffset - maxDistanceArrayLength;

			if (prevRowOffset < 0)
				prevRowOffset += matrix.Length;

			// True when the digit rule applies to either character, not only when both are digits.
			bool bothDigits = requireDigitMatches && (IsCharDigit (string1 [string1Index - 1]) || IsCharDigit (string2 [string2Index - 1]));
			int cost;

			if (string1[string1Index - 1] == string2[string2Index - 1])
			{
				if (requireMatch || (bothDigits))
				{
					// An exact-match row or a digit match allows only the diagonal path.
					matrix [currRowOffset + globalColumn] = matrix [prevRowOffset + globalColumn];
					return;
				}
				else
					cost = 0;
			}
			else
			{
				if (requireMatch)
				{
					// A mismatch on an exact-match row cannot be paid for.
					matrix [currRowOffset + globalColumn] = Infinite;
					return;
				}
				else
				{
					if (bothDigits)
					{
						// Substitution is barred; the upper neighbour needs a non-digit string2
						// character, the left one a non-digit string1 character, and each counts
						// as Infinite at the window edge.
						matrix [currRowOffset + globalColumn] = Minimum (globalColumn == lastColumn ||
							                                          IsCharDigit (string2[string2Index - 1]) ? Infinite : matrix [prevRowOffset + globalColumn+ 1] + 1,
																	  globalColumn == firstColumn ||
																	  IsCharDigit (string1[string1Index - 1]) ? Infinite : matrix [currRowOffset + globalColumn - 1] + 1,
																	  Infinite);
						return;
					}
					else
						cost = 1;
				}
			}

			// At a window edge the neighbour outside the window is not used, so a one-column
			// window allows only the diagonal.
			if (globalColumn == firstColumn)
			{
				if (globalColumn == lastColumn)
					matrix [currRowOffset + globalColumn] = matrix [prevRowOffset + globalColumn] + cost; // Substitution
				else
					matrix [currRowOffset + globalColumn] = Math.Min (matrix [prevRowOffset + globalColumn + 1] + 1, // Insertion
					                                                  matrix [prevRowOffset + globalColumn] + cost); // Substitution
			}
			else
			{
				if (globalColumn == lastColumn)
					matrix [currRowOffset + globalColumn] = Math.Min (matrix [currRowOffset + globalColumn - 1] + 1, // Deletion
					                                                  matrix [prevRowOffset + globalColumn] + cost); // Substitution
				else
					matrix [currRowOffset + globalColumn] = Minimum (matrix [prevRowOffset + globalColumn + 1] + 1, // Insertion
					                                                 matrix [currRowOffset + globalColumn - 1] + 1, // Deletion
					                                                 matrix [prevRowOffset + globalColumn] + cost); // Substitution

				// If we're updating the cell within the original image, and they required a match but couldn't
				// produce it, make sure that fact is properly preserved. If we want to detect some distance we
				// need to make sure that we allow not-necessarily-exact matches.
				if (cost == 0 && matrix [prevRowOffset + globalColumn] >= Infinite)
				{
					bool isSubOptimalFuzzyMatch = !requireMatch && (!requireDigitMatches || !IsCharDigit (string1 [string1Index - 1]) && !IsCharDigit (string2 [string2Index - 1]));

					if (isSubOptimalFuzzyMatch)
						matrix [currRowOffset + globalColumn] = Math.Min (matrix [currRowOffset + globalColumn], matrix [prevRowOffset + globalColumn - 1] + 1);
				}
			}

			if (globalString2Index > 1 && globalString1Index > 1 && string2 [string2Index - 1] == string1[string1Index - 2] && string2[string2Index - 2] == string1[string1Index - 1] && cost != 0)
			{
				if (!requireDigitMatches || !IsCharDigit(string1 [string1Index - 1]) && !IsCharDigit (string1 [string1Index - 2]) && 
				    !IsCharDigit (string2 [string2Index - 1]) && !IsCharDigit (string2 [string2Index - 2]))
				{
					// Two rows up at the same index is string1 and string2 both two back, wrapped
					// around the ring.
					int transpositionRowOffset = prevRowOffset - maxDistanceArrayLength;

					if (transpositionRowOffset < 0)
						transpositionRowOffset += matrix.Length;

					matrix [currRowOffset + globalColumn] = Math.Min (matrix [currRowOffset + globalColumn], matrix [transpositionRowOffset + globalColumn] + cost); // Transposition
				}
			}

			// A finite value above maxDistance at a window edge narrows the window by one;
			// Infinite does not. E.g. firstColumn 0, maxDistance 2 and a value of 3 there make
			// firstColumn 1.
			if (matrix [currRowOffset + globalColumn] > maxDistance && matrix [currRowOffset + globalColumn] < Infinite)
			{
				// Mark this segment of the range of the matrix as no longer usable, because no cells can
				// receive contributions from this cell.
				if (globalColumn == firstColumn)
					++firstColumn;
				else if (globalColumn == lastColumn)
					--lastColumn;
			}
		}

		internal static bool IsCharDigit (char character)
		{
			// Only ASCII '0' to '9' count, not other Unicode digits.
			return character >= '0' && character <= '9';
		}

		private static int Minimum (int a, int b, int c)
		{
			int min = a;

			if (b < min)
				min = b;

			if (c < min)
				min = c;

			return min;
		}
	}
}
