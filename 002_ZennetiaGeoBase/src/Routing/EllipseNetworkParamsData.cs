/*
 * Holds four doubles shaping an ellipse: a major-axis extension factor, its minimum and maximum
 * extension, and a maximum flattening.
 */
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	[MakeNativeStruct("routing/strategy/strategy_gen.h", "EllipseNetworkParamsData")]
	internal struct EllipseNetworkParamsData
	{
		public double MajorAxisExtensionFactor;
		public double MajorAxisMinExtension;
		public double MajorAxisMaxExtension;
		public double MaxFlattening;
	}
}
