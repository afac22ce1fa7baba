using System;
using System.Net;
using System.Net.Sockets;

namespace Zennetia.GeoBase.Authentication
{
	/// <summary>
	/// Packs an Auth into one 16-byte block and enciphers it with TEA under the server key; the
	/// ciphertext is the auth token. Block layout (little-endian): byte 0 the layout version (1),
	/// bytes 1-6 the user id (48 bits), byte 7 the mask length in bits, bytes 8-11 the IPv4
	/// address (an IPv6 address maps to IPv4 where it can, else its first 4 bytes), bytes 12-15
	/// the expiry in UTC seconds since 2000-01-01.
	/// </summary>
	class AuthEncoder
	{
		const byte LayoutVersion = 1;
		const ulong MaxUserId = (1UL << 48) - 1;
		static readonly DateTime Epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		readonly TEA tea;

		public AuthEncoder(Guid serverKey)
		{
			tea = new TEA(serverKey);
		}

		public Guid EncodeAuth(Auth auth)
		{
			if (auth.UserId > MaxUserId)
				throw new ArgumentOutOfRangeException("auth", "User ids above 2^48 - 1 do not fit an auth token.");

			var block = new byte[16];
			block[0] = LayoutVersion;
			for (int i = 0; i < 6; i++)
				block[1 + i] = (byte)(auth.UserId >> (8 * i));
			block[7] = (byte)Math.Min(auth.Range.Mask, 255u);
			AddressBytes(auth.Range.IPAddress).CopyTo(block, 8);

			var expiry = auth.Expiry.Kind == DateTimeKind.Local ? auth.Expiry.ToUniversalTime() : auth.Expiry;
			double seconds = Math.Floor((expiry - Epoch).TotalSeconds);
			uint packed = (uint)Math.Max(0, Math.Min(uint.MaxValue, seconds));
			BitConverter.GetBytes(packed).CopyTo(block, 12);
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(block, 12, 4);

			tea.Encrypt(block);
			return new Guid(block);
		}

		static byte[] AddressBytes(IPAddress address)
		{
			if (address == null)
				return new byte[4];
			if (address.AddressFamily == AddressFamily.InterNetworkV6 && address.IsIPv4MappedToIPv6)
				address = address.MapToIPv4();
			var bytes = address.GetAddressBytes();
			if (bytes.Length == 4)
				return bytes;
			var prefix = new byte[4];
			Array.Copy(bytes, prefix, 4);
			return prefix;
		}
	}
}
