using System;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// The built-in scoring rules of the HMM geocoder, for repositories without a
	/// confidence_profile.txt.
	/// </summary>
	internal static class ConfidenceProfile
	{
		public static IConfidenceProfile GetProfile(Country country)
		{
			throw new NotImplementedException("issue 9");
		}
	}
}
