/*
 * A value type that names a feature by a file number and an offset, with equality, hashing and
 * text form all built from just those two fields, plus two preset values.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	[Unobfuscated]
	[JSONSerializable]
	public struct FeatureInfo
	{
		[Unobfuscated]
		[Serialize(StopAtVersion = "3.6.0.0")]
		public UInt32 offset;
		[Unobfuscated]
		[Serialize(StopAtVersion = "3.6.0.0")]
		public UInt32 file;

#pragma warning disable 169
		UInt32 MONO_WRONG_STRUCT_UNPACKING_WORKAROUND;
#pragma warning restore 169

		public static bool operator ==(FeatureInfo l, FeatureInfo r) { return l.file == r.file && l.offset == r.offset; }
		public static bool operator !=(FeatureInfo l, FeatureInfo r) { return !(l == r); }
		/// <summary>
		/// XOR lets swapped pairs such as file 1, offset 2 and file 2, offset 1 share a hash,
		/// though they still compare unequal.
		/// </summary>
		public override Int32 GetHashCode() { return (Int32)(file ^ offset); }
		public override Boolean Equals(Object obj)
		{
			if (obj is FeatureInfo)
				return this == (FeatureInfo)obj;

			// Other types, and null, fall to ValueType.Equals, which returns false.
			return base.Equals(obj);
		}
		/// <summary>
		/// Offset comes first, so offset 16 in file 3 prints as "16_3".
		/// </summary>
		public override String ToString() { return offset + "_" + file; }

		public static readonly FeatureInfo Unknown = new FeatureInfo { offset = UInt32.MaxValue, file = UInt32.MaxValue };
		public static readonly FeatureInfo Empty = new FeatureInfo { file = 0, offset = 0 };
	}
}
