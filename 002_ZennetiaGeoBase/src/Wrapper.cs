/*
 * Declares the feature type flags and MapQuery, a struct laid out sequentially with 8-byte packing
 * to match a native struct. Because the layout is shared with native code, the order, types and
 * count of MapQuery's fields define its memory layout. Reordering, adding or retyping a field
 * changes that layout. FeatureType values are combined as bit flags.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using BrazilGCTools;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// 用于确定要素类型的枚举。
	/// </summary>
	[Flags, MakeNativeEnum("FeatureType_gen.h", "FeatureType", "FT_"), Unobfuscated]
	public enum FeatureType
	{
		/// <summary>
		/// -1 has every bit set, so it includes every flag, present and future.
		/// </summary>
		All = -1,
		None = 0x0,
		Line = 0x01,
		Polygon = 0x02,
		Point = 0x04,
		RampEnd = 0x08,
		PointAddress = 0x10,
		LabelTree = 0x20,
	}

	/// <summary>
	/// 地图查询结构。
	/// </summary>
	[Unobfuscated]
	[StructLayout(LayoutKind.Sequential, Pack=8), MakeNativeStruct("map_query_t_gen.h", "map_query_t", cName="map_query_t", pack=8)]
	public struct MapQuery
	{
		public Rectangle query;
		public LatLon mapSize;
		public LatLon topleft;
		public LatLon topright;
		public LatLon bottomleft;
		public LatLon bottomright;
		public LatLon center;
		public LatLon topcenter;
		public LatLon bottomcenter;
		public LatLon leftcenter;
		public LatLon rightcenter;
		public double rel_proj_x;
		public double rel_proj_y;
		public double phi1;
		public double lambda0;
		public double cos_phi1;
		public double sin_phi1;
		public double easting;
		public double radius;
		public double northing;
		public double b;
		public double psm;
		public double rotation;
		/// <summary>
		/// IntPtr is four bytes in a 32-bit process and eight in a 64-bit one, so the struct's size
		/// and later offsets depend on the process.
		/// </summary>
		public IntPtr context;
		public double cr;
		public double sr;
		public int projected;
		public int pack;
		public int recenter_x;
		public int recenter_y;
		public int retryNegatives;
		public MapPerspective perspective;
		public double perspectiveAngle;
		public double perspectiveShift;
		public int bigR;
	}

}
