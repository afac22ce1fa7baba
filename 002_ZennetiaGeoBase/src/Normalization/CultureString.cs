using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Normalization
{
	[Unobfuscated]
	internal struct CultureString
	{
		/// <summary>
		/// Culture code given to names built with the one-argument constructor.
		/// </summary>
		public const string DefaultCulture = "ENG";

		public readonly string Name;
		public readonly string Culture;

		public CultureString(string name)
		{
			Name = name;
			Culture = DefaultCulture;
		}

		public CultureString(string name, string culture)
		{
			Name = name;
			Culture = culture;
		}

		public override bool Equals(object obj)
		{
			// Null and boxed values of any other type compare unequal.
			if (!(obj is CultureString))
				return false;

			var str = (CultureString)obj;
			// Both fields must match under ordinal, case-sensitive string equality.
			return str.Name == Name && str.Culture == Culture;
		}

		public static bool operator ==(CultureString first, CultureString second)
		{
			return first.Equals(second);
		}

		public static bool operator !=(CultureString first, CultureString second)
		{
			return !(first == second);
		}

		public override int GetHashCode()
		{
			// XOR of both field hashes keeps equal values hashing alike, as Equals needs.
			return Name.GetHashCode() ^ Culture.GetHashCode();
		}

		public override string ToString()
		{
			// For example, Name "Paris" with the default culture gives "Paris - ENG".
			return string.Format("{0} - {1}", Name, Culture);
		}
	}
}
