/*
 * Turns a native feature record into managed column values and keeps them by name. The native
 * constructor walks two buffers together. One holds column headers, each a type code followed by a
 * fixed-size ANSI name. The other is a packed value buffer; each value is read by the IField
 * reader its type code selects, and that reader's Size moves the value pointer on. Values sit in a
 * hashtable keyed by column name beside an ordered name array, and the indexer reads from and
 * extends both.
 */
using System;
using System.Collections;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Summary description for GISObject.
	/// </summary>
	[JSONSerializable]
	public abstract partial class GISObject : IMapFeature
	{
		#region Feature stuffs

		/// <summary>
		/// Maps each column name to its boxed value; if native data repeats a name, only the last
		/// value read is kept.
		/// </summary>
		[Unobfuscated]
		[Serialize]
		internal Hashtable m_values;

		/// <summary>
		/// Column names in the order they were read, which the indexer setter extends; it can hold
		/// a name twice when native data repeats one.
		/// </summary>
		[Unobfuscated]
		[Serialize]
		internal string[] m_columns;

		/// <summary>
		/// The numeric values of this enum are the type codes read from native column headers and
		/// also the indexes into g_fields, so member order must not change.
		/// </summary>
		[Unobfuscated]
		internal enum FieldDataType
		{
			FdtStringLookup,
			FdtDateTime,
			FdtBool,
			FdtInt,
			FdtFloat,
			FdtDouble,
			FdtLong,
			FdtStringPointer,
			FdtUnknown
		};

		const int COLUMN_NAME_SIZE = 32;
		const int COLUMN_SIZE = 36; // 4 bytes for the type (which are part of the same struct), char[32] + 4 to round up to the nearest number that is divisible by 4

		/// <summary>
		/// Reads or writes one value at a position in the packed value buffer; Size tells the
		/// caller how far to move that position to reach the next value.
		/// </summary>
		interface IField
		{
			int Size();
			unsafe object Read(uint file, byte* basePtr);
			unsafe void Write(IntPtr alloc, object obj, byte* basePtr);
		}

		class StringLookupField : IField
		{
			#region IField Members

			public int Size()
			{
				return sizeof(uint);
			}

			/// <summary>
			/// The stored 4-byte value is not the text itself but an index that the native library
			/// resolves within the given file.
			/// </summary>
			public unsafe object Read(uint file, byte* basePtr)
			{
				uint val = *(uint*)basePtr;
				GBMarshalHelper.gb_string lookupString;
				GBInterop.GeoBaseLookupString(file, val, out lookupString);
				return StringUtil.GBStringToString(lookupString);
			}

			public unsafe void Write(IntPtr alloc, object obj, byte* basePtr)
			{
				// Lookup strings can only be read; GetFieldType maps string values to
				// FdtStringPointer instead.
				throw new NotSupportedException();
			}

			#endregion
		}

		partial class StringPointerField : IField
		{

			#region IField Members
			public unsafe int Size()
			{
				// Pointer width, so 4 bytes in a 32-bit process and 8 in a 64-bit one.
				return sizeof(byte*);
			}
			#endregion
		}

		class BoolField : IField
		{

			#region IField Members

			public int Size()
			{
				return sizeof(uint);
			}

			/// <summary>
			/// Any nonzero 4-byte value reads as true, while Write stores only 1 or 0.
			/// </summary>
			public unsafe object Read(uint file, byte* basePtr)
			{
				uint val = *(uint*)basePtr;
				return val != 0;
			}

			public unsafe void Write(IntPtr alloc, object obj, byte* basePtr)
			{
				bool val = (bool)obj;
				*(uint*)basePtr = val ? 1U : 0;
			}
			#endregion
		}

		class DateField : IField
		{

			#region IField Members

			public int Size()
			{
				return sizeof(long);
			}

			/// <summary>
			/// The 8 bytes hold DateTime ticks.
			/// </summary>
			public unsafe object Read(uint file, byte* basePtr)
			{
				return new DateTime(*(long*)basePtr);
			}

			public unsafe void Write(IntPtr alloc, object obj, byte* basePtr)
			{
				*(long*)basePtr = ((DateTime)obj).Ticks;
			}
			#endregion
		}

		class IntField : IField
		{

			#region IField Members

			public int Size()
			{
				return sizeof(int);
			}

			public unsafe object Read(uint file, byte* basePtr)
			{
				return *(int*)basePtr;
			}

			public unsafe void Write(IntPtr alloc, object obj, byte* basePtr)
			{
				*(int*)basePtr = (int)obj;
			}
			#endregion
		}
		class FloatField : IField
		{

			#region IField Members

			public int Size()
			{
				return sizeof(float);
			}

			public unsafe object Read(uint file, byte* basePtr)
			{
				return *(float*)basePtr;
			}

			public unsafe void Write(IntPtr alloc, object obj, byte* basePtr)
			{
				*(float*)basePtr = (float)obj;
			}
			#endregion
		}

		class DoubleField : IField
		{

			#region IField Members

			public int Size()
			{
				return sizeof(double);
			}

			public unsafe object Read(uint file, byte* basePtr)
			{
				return *(double*)basePtr;
			}

			public unsafe void Write(IntPtr alloc, object obj, byte* basePtr)
			{
				*(double*)basePtr = (double)obj;
			}
			#endregion
		}

		class LongField : IField
		{

			#region IField Members

			public int Size()
			{
				return sizeof(long);
			}

			public unsafe object Read(uint file, byte* basePtr)
			{
				return *(long*)basePtr;
			}

			public unsafe void Write(IntPtr alloc, object obj, byte* basePtr)
			{
				*(long*)basePtr = (long)obj;
			}
			#endregion
		}


		/// <summary>
		/// Indexed by FieldDataType, so entries follow the enum order; FdtUnknown (index 8) has no
		/// entry, and GetField throws IndexOutOfRangeException for it.
		/// </summary>
		static IField[] g_fields = new IField[] {
													new StringLookupField(),
													new DateField(),
													new BoolField(),
													new IntField(),
													new FloatField(),
													new DoubleField(),
													new LongField(),
													new StringPointerField()
		};

		IField GetField(FieldDataType type)
		{
			return g_fields[(int)type];
		}

		/// <summary>
		/// Chooses the field kind from the runtime type of a value; null or any other type throws
		/// NotSupportedException.
		/// </summary>
		FieldDataType GetFieldType(object obj)
		{
			if (obj is string)
			{
				return FieldDataType.FdtStringPointer;
			}
			if (obj is DateTime)
			{
				return FieldDataType.FdtDateTime;
			}
			if (obj is bool)
			{
				return FieldDataType.FdtBool;
			}
			if (obj is int)
			{
				return FieldDataType.FdtInt;
			}
			if (obj is float)
			{
				return FieldDataType.FdtFloat;
			}
			if (obj is double)
			{
				return FieldDataType.FdtDouble;
			}
			if (obj is long)
			{
				return FieldDataType.FdtLong;
			}
			throw new NotSupportedException();
		}

		#region Constructors (internal)

		internal GISObject()
		{
			m_values = new Hashtable();
			m_columns = new string[0];
		}

		internal unsafe GISObject(GBMarshalHelper.NativeFeature* feature)
		{
			uint file = (*feature).offset.file;
			byte* columns = (*feature).columnData.columns;
			int numColumns = (*feature).columnData.numColumns;

			m_values = new Hashtable();
			m_columns = new string[numColumns];

			var basePtr = (*feature).columnData.values;

			for (int i = 0; i < numColumns; i++)
			{
				
				// Example: a header with type code 3 (FdtInt) and name "id" has a 4-byte int at
				// basePtr, so the next value starts 4 bytes later, while columns moves 36 bytes to
				// the next header.
				var fieldType = (FieldDataType)(*(int*)columns);
				columns += sizeof(int);
				
				// The name is read as a null-terminated ANSI string, and columns then skips the
				// whole fixed slot whatever the name's length.
				m_columns[i] = GBMarshal.PtrToStringAnsi(new IntPtr(columns));
				columns += COLUMN_NAME_SIZE;
				
				IField field = this.GetField(fieldType);
				m_values[m_columns[i]] = field.Read(file, basePtr);
				basePtr += field.Size();
			}
		}

		#endregion

		#region IFeature Members

		public string[] Columns
		{
			get
			{
				// Returns a copy so callers cannot reorder or replace the internal name list.
				string[] cols = new string[m_columns.Length];
				m_columns.CopyTo(cols, 0);
				return cols;
			}
		}

		/// <summary>
		/// Type of the object
		/// </summary>
		public abstract FeatureType FeatureType { get; }

		/// <summary>
		/// Gets or sets the value of the specified column.
		/// </summary>
		public object this[string column]
		{
			// Tries the exact name first, then its lowercase form; a missing column gives null,
			// and a null name throws from ContainsKey.
			get { return m_values.ContainsKey(column) ? m_values[column] : m_values.ContainsKey(column.ToLower()) ? m_values[column.ToLower()] : null; }
			set
			{
				// The name match is case-sensitive, so setting "Name" when "name" exists adds a
				// second column.
				this.m_values[column] = value;
				// if this is a new column, add it.
				if (Array.IndexOf(m_columns, column) < 0)
					m_columns = ArrayUtils.Append(m_columns, column);
			}
		}
		#endregion

		#region Marshalling
		internal abstract unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc);
		#endregion

		#region WKT
		public abstract string WKT { get; }
		#endregion

		#region DistanceTo()
		public abstract double DistanceTo(LatLon location, DistanceUnit units);
		#endregion

		#endregion
	}
}
