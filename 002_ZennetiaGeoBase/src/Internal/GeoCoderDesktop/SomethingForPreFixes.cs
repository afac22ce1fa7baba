/*
 * Highway feature fields and a three-way type comparison that keeps Absent apart from DoNotMatch.
 */
using System;

namespace Zennetia.GeoBase.Internal.GeoCoderDesktop
{
	internal struct HighwayFeature
	{
		internal String Name;
		internal int Number;
		internal String Prefix;
		internal String Banner;
		internal String Split;
	}

	internal enum TypeCompareResult
	{
		DoNotMatch,
		Match,
		Absent
	}
}
