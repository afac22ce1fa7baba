using System;
using System.Runtime.InteropServices;
using System.Text;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	// Features handed to the native library (TableQuery): the geometry and the columns in the
	// layout the GISObject(NativeFeature*) constructor reads; and features read back from native
	// query results (GBMarshalHelper.Query).
	public abstract partial class GISObject
	{
		/// <summary>
		/// A native feature of this object's type over the given geometry, with every column
		/// written after its header. All memory comes from alloc.
		/// </summary>
		internal unsafe GBMarshalHelper.NativeFeature* ToNativeFeature(IntPtr alloc, void* geometry)
		{
			var feature = (GBMarshalHelper.NativeFeature*)GBMarshalHelper.Alloc(alloc, sizeof(GBMarshalHelper.NativeFeature));
			feature->offset = new FeatureInfo();
			feature->type = (int)FeatureType;
			feature->geometry = geometry;

			int numColumns = m_columns.Length;
			var types = new FieldDataType[numColumns];
			int valuesSize = 0;
			for (int i = 0; i < numColumns; i++)
			{
				types[i] = GetFieldType(m_values[m_columns[i]]);
				valuesSize += GetField(types[i]).Size();
			}

			byte* columns = (byte*)GBMarshalHelper.Alloc(alloc, Math.Max(1, COLUMN_SIZE * numColumns));
			byte* values = (byte*)GBMarshalHelper.Alloc(alloc, Math.Max(1, valuesSize));
			feature->columnData.columns = columns;
			feature->columnData.values = values;
			feature->columnData.numColumns = numColumns;

			for (int i = 0; i < numColumns; i++)
			{
				*(int*)columns = (int)types[i];
				byte[] name = Encoding.ASCII.GetBytes(m_columns[i]);
				int length = Math.Min(name.Length, COLUMN_NAME_SIZE - 1);
				Marshal.Copy(name, 0, new IntPtr(columns + sizeof(int)), length);
				for (int b = length; b < COLUMN_SIZE - sizeof(int); b++)
					columns[sizeof(int) + b] = 0;
				columns += COLUMN_SIZE;

				IField field = GetField(types[i]);
				field.Write(alloc, m_values[m_columns[i]], values);
				values += field.Size();
			}

			return feature;
		}

		partial class StringPointerField
		{
			public unsafe object Read(uint file, byte* basePtr)
			{
				return Marshal.PtrToStringUTF8(new IntPtr(*(byte**)basePtr));
			}

			public unsafe void Write(IntPtr alloc, object obj, byte* basePtr)
			{
				byte[] text = Encoding.UTF8.GetBytes((string)obj);
				byte* copy = (byte*)GBMarshalHelper.Alloc(alloc, text.Length + 1);
				Marshal.Copy(text, 0, new IntPtr(copy), text.Length);
				copy[text.Length] = 0;
				*(byte**)basePtr = copy;
			}
		}
	}

	public partial class PointFeature
	{
		/// <summary>A point of a native query result, with its columns; "name" and "population" fill Name and Population.</summary>
		internal unsafe PointFeature(GBMarshalHelper.NativeFeature* feature) : base(feature)
		{
			Geometries = new[] { *(LatLon*)feature->geometry };
			m_name = this["name"] as string;
			if (this["population"] != null)
				Population = Convert.ToInt32(this["population"]);
		}

		internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
		{
			var point = (LatLon*)GBMarshalHelper.Alloc(alloc, sizeof(LatLon));
			*point = Point;
			return ToNativeFeature(alloc, point);
		}
	}

	public partial class Line
	{
		/// <summary>A line of a native query result, with its columns.</summary>
		internal unsafe Line(GBMarshalHelper.NativeFeature* feature) : base(feature)
		{
			Geometries = new[] { new Geometry.LineString(GBMarshalHelper.ReadPoints((GBMarshalHelper.NativeLineString*)feature->geometry)) };
			m_name = this["name"] as string;
		}

		internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
		{
			return ToNativeFeature(alloc, Geometries[0].ToNative(alloc));
		}
	}

	public partial class Polygon
	{
		/// <summary>A polygon of a native query result, with its columns; the outer ring comes first.</summary>
		internal unsafe Polygon(GBMarshalHelper.NativeFeature* feature) : base(feature)
		{
			var polygon = (GBMarshalHelper.NativePolygon*)feature->geometry;
			var rings = new Geometry.LineString[polygon->rings.count];
			for (int i = 0; i < rings.Length; i++)
				rings[i] = new Geometry.LineString(GBMarshalHelper.ReadPoints((GBMarshalHelper.NativeLineString*)polygon->rings.items[i]));
			Geometries = new[] { new Geometry.Polygon(rings) };
			m_name = this["name"] as string;
		}

		internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
		{
			return ToNativeFeature(alloc, Geometries[0].ToNative(alloc));
		}
	}

	public partial class PointAddress
	{
		public PointAddress()
		{
		}

		/// <summary>
		/// A point address of a native query result: its geometry is two LatLon, the point on the
		/// street and then the display location; its columns "number", "link" and "right" (the side).
		/// </summary>
		internal unsafe PointAddress(GBMarshalHelper.NativeFeature* feature) : base(feature)
		{
			var points = (LatLon*)feature->geometry;
			geometries = new[] { points[0], points[1] };
			address = this["number"] as string;
			linkId = arrivalLinkId = Convert.ToUInt64(this["link"]);
			isRightSide = isArrivalRightSide = (bool)this["right"];
		}

		/// <summary>
		/// Point addresses come from the map data and have no native feature form.
		/// </summary>
		internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
		{
			throw new NotSupportedException();
		}
	}

	internal partial class RampEnds
	{
		internal RampEnds(LatLon intersection, LatLon[] rampEndLocations)
		{
			Intersection = intersection;
			RampEndLocations = rampEndLocations;
		}

		/// <summary>
		/// Ramp ends exist only for export and have no native feature form.
		/// </summary>
		internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
		{
			throw new NotSupportedException();
		}
	}
}
