/*
 * Declares a packed trie child entry pairing a byte label with a uint offset.
 */
using System.Runtime.InteropServices;
#pragma warning disable 169
namespace Zennetia.GeoBase.PointAddressData
{
	/// <summary>
	/// Pack=1 removes padding, so each entry is 5 bytes (1 + 4) instead of 8.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	[Zennetia.GeoBase.Internal.Unobfuscated,
	Zennetia.GeoBase.Internal.MakeNativeStruct("PointAddressBinary_gen.h", "AddressTrieChild", pack=1)]
	struct PointAddressBinaryAddressTrieChild
	{
		public byte label;
		public uint offset;
	}
}
