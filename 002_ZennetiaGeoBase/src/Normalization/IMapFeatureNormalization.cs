/*
 * Declares an internal reader that, for each NormToken kind, returns a token list, a normalization
 * index and a character-to-int map, plus a default culture string.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Normalization
{
	internal interface INormalizationReader
	{
		List<string> ReadTokens(NormToken tok);
		NormalizationIndex ReadNormalizations(NormToken tok);

		Dictionary<char, int> ReadLetterIndex(NormToken tok);
		string ReadDefaultCulture();
	}

	[Unobfuscated]
	enum NormToken
	{
		Prefix,
		TypeBefore,
		TypeAfter,
		Suffix,
	}
}
