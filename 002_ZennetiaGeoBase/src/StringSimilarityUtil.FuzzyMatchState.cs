/*
 * Holds the resumable state of a banded Damerau-Levenshtein computation in which string1 and
 * string2 arrive in pieces. It keeps the last rows of the band matrix, the tails of both strings
 * still needed, the live column window and summary distances. InitialState or
 * InitialStateForString1Suffix builds a starting state, and each incremental call in
 * StringSimilarityUtil reads one state and builds a new one from it. Invalid marks a dead end, and
 * IsValid must be checked before a state is passed on.
 */
using System;

namespace Zennetia.GeoBase
{
	internal partial class StringSimilarityUtil
	{
		internal class FuzzyMatchState
		{
			/// <summary>
			/// Band rows of width MaxDistance * 2 + 1, oldest first with the newest at the end;
			/// index k in the row for string2 index r stands for string1 index r + k - MaxDistance.
			/// </summary>
			public int[] Matrix;
			/// <summary>
			/// Distance between the whole of both strings so far, or Disallowed when that cell is
			/// outside the live window or above MaxDistance.
			/// </summary>
			public int DistanceIfFinal;
			/// <summary>
			/// Smallest value within MaxDistance found in the newest row or in the cells where all
			/// of string1 is used against a shorter prefix of string2; Disallowed if none.
			/// </summary>
			public int BestDistance;
			public int BestDistanceForPrefixOfString1;
			public int BestDistanceForPrefixOfString2;
			public int String1Length;
			public int String2Length;
			public int MaxDistance;
			/// <summary>
			/// Tail of string1 kept for later calls: the pending columns plus one character before
			/// them.
			/// </summary>
			public string PartiallyProcessedString1Increment;
			public string PartiallyProcessedString2Increment;
			/// <summary>
			/// Range of how many trailing string1 characters the best cells of the newest row leave
			/// unmatched.
			/// </summary>
			public int MinUnmatchedString1SuffixLength;
			public int MaxUnmatchedString1SuffixLength;
			/// <summary>
			/// The same for trailing string2 characters, over the cells where all of string1 is
			/// used.
			/// </summary>
			public int MinUnmatchedString2SuffixLength;
			public int MaxUnmatchedString2SuffixLength;
			public char FirstString1Character;
			/// <summary>
			/// Ranges of string2 indices, first exclusive and second inclusive, whose rows allow
			/// only exact character matches; kept only while they reach the pending rows.
			/// </summary>
			public Pair<int, int>[] String2ExactMatchRanges;
			/// <summary>
			/// Live column window of the band; cells outside it are skipped, and it narrows when an
			/// edge cell goes over MaxDistance.
			/// </summary>
			public int FirstColumn;
			public int LastColumn;

			public bool CouldAcceptAdditionalString1Characters { get { return BestDistanceForPrefixOfString2 != Disallowed; } }
			/// <summary>
			/// Rows whose band reaches past the current end of string1, so they must be filled in
			/// when string1 grows. E.g. String1Length 3, String2Length 5, MaxDistance 2 give Min(5,
			/// 4) = 4, the rows for string2 indices 2 to 5.
			/// </summary>
			public int PartiallyProcessedRows { get { return Math.Max (0, Math.Min (String2Length, String2Length - String1Length + MaxDistance)); } }
			public int PartiallyProcessedColumns { get { return Math.Max (0, Math.Min (String1Length, String1Length - String2Length + MaxDistance)); } }
			public static FuzzyMatchState Invalid { get { return new FuzzyMatchState { BestDistance = Disallowed, DistanceIfFinal = Disallowed, BestDistanceForPrefixOfString1 = Disallowed, BestDistanceForPrefixOfString2 = Disallowed }; } }
			public bool IsValid { get { return BestDistance != Disallowed; } }
			/// <summary>
			/// First character of the shortest unmatched string1 suffix, or '\0' when nothing is
			/// unmatched.
			/// </summary>
			public char NextUnmatchedString1Character { get { return MinUnmatchedString1SuffixLength == 0 ? '\0' : PartiallyProcessedString1Increment [PartiallyProcessedString1Increment.Length - MinUnmatchedString1SuffixLength]; } }
			public int UnmatchedString1SuffixLengthForWordChange
			{
				get
				{
					// Walks from the longest to the shortest unmatched suffix and returns the
					// length after the first space found at a suffix start; Disallowed if none
					// starts with a space.
					for (int i = MaxUnmatchedString1SuffixLength; i >= MinUnmatchedString1SuffixLength && i > 0; --i)
					{
						if (PartiallyProcessedString1Increment [PartiallyProcessedString1Increment.Length - i] == ' ')
							return i - 1;
					}
					return Disallowed;
				}
			}
			public int MinMatchedStringLength
			{
				get
				{
					return Math.Min (String1Length - MinUnmatchedString1SuffixLength, String2Length);
				}
			}

			public FuzzyMatchState InitialStateForString1Suffix (int suffixLength)
			{
				// The new string1 is the last suffixLength characters matched against an empty
				// string2, so its final distance is one edit per character.
				var newString1 = PartiallyProcessedString1Increment.Substring (PartiallyProcessedString1Increment.Length - suffixLength);

				return new FuzzyMatchState
				   {
					   Matrix = GetInitialMatrix (MaxDistance),
					   DistanceIfFinal = suffixLength > MaxDistance ? Disallowed : suffixLength,
					   BestDistance = 0,
					   BestDistanceForPrefixOfString1 = 0,
					   BestDistanceForPrefixOfString2 = 0,
					   String1Length = newString1.Length,
					   String2Length = 0,
					   MaxDistance = MaxDistance,
					   PartiallyProcessedString1Increment = newString1,
					   PartiallyProcessedString2Increment = string.Empty,
					   MinUnmatchedString1SuffixLength = newString1.Length,
					   MaxUnmatchedString1SuffixLength = newString1.Length,
					   MinUnmatchedString2SuffixLength = 0,
					   MaxUnmatchedString2SuffixLength = 0,
					   FirstString1Character = suffixLength > 0 ? newString1 [0] : '\0',
					   String2ExactMatchRanges = new Pair<int,int>[0],
					   FirstColumn = 0,
					   LastColumn = (MaxDistance * 2)
				   };
			}

			public static FuzzyMatchState InitialState (int maxDistance)
			{
				return new FuzzyMatchState
				   {
					   Matrix = GetInitialMatrix (maxDistance),
					   DistanceIfFinal = 0,
					   BestDistance = 0,
					   BestDistanceForPrefixOfString1 = 0,
					   BestDistanceForPrefixOfString2 = 0,
					   String1Length = 0,
					   String2Length = 0,
					   MaxDistance = maxDistance,
					   PartiallyProcessedString1Increment = string.Empty,
					   PartiallyProcessedString2Increment = string.Empty,
					   MinUnmatchedString1SuffixLength = 0,
					   MaxUnmatchedString1SuffixLength = 0,
					   MinUnmatchedString2SuffixLength = 0,
					   MaxUnmatchedString2SuffixLength = 0,
					   FirstString1Character = '\0',
					   String2ExactMatchRanges = new Pair<int,int>[0],
					   FirstColumn  = 0,
					   LastColumn = maxDistance * 2
				   };
			}

			private static int[] GetInitialMatrix (int maxDistance)
			{
				int maxDistanceArrayLength = maxDistance * 2 + 1;
				int[] matrix = new int[maxDistanceArrayLength];
				return matrix;
			}
		}
	}
}
