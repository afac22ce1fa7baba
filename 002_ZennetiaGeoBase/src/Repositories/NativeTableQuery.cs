/*
 * Declares a sequential struct carrying a table query across the unmanaged boundary: allocator and
 * table name pointers, a feature mask, and an array of feature pointers with its count. Two Cdecl
 * callback delegates take a pointer to such a query plus a location or a bounding box.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Repositories
{
	[StructLayout(LayoutKind.Sequential)]
	#pragma warning disable 649
	#pragma warning disable 169
	[MakeNativeStruct("tablequery_gen.h", "TableQuery", pack = 8)]
	[Unobfuscated]
	struct NativeTableQuery
	{
		[DeclareNativeType("Allocator*")]
		internal IntPtr m_alloc;
		[DeclareNativeType("const char*")]
		internal IntPtr m_tableName;
		internal FeatureType m_featureMask;
		[DeclareNativeType("NativeFeature**")]
		internal unsafe GBMarshalHelper.NativeFeature** m_features;
		/// <summary> Number of NativeFeatures in the array</summary>
		internal int m_numFeatures; 
	}
	#pragma warning restore 649

	/// <summary>
	/// maxDistanceMeters is passed by ref, so the callback can both read and overwrite it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	unsafe delegate void QueryNearestDelegate(NativeTableQuery* query, LatLon location, ref double maxDistanceMeters);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	unsafe delegate void QueryRectangleDelegate(NativeTableQuery* query, ref Rectangle bbox);
}
