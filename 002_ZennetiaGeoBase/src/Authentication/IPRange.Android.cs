using System;
using System.Net;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Authentication
{
	class IPRange
	{
		private IPAddress ipAddress;
		private uint mask;

		public IPRange(IPAddress ipAddress, uint mask)
		{
			this.ipAddress = ipAddress;
			this.mask = mask;
		}

		private static byte[] IPv4ToIPv6(byte[] ipv4)
		{
			var ret = new byte[16];

			// pad the 4 bytes with 12 leading zero bytes
			for (int i = 0; i < 12; ++i)
			{
				ret[i] = 0;
			}

			for (int i = 0; i < 4; ++i)
			{
				ret[i + 12] = ipv4[i];
			}
			
			return ret;
		}

		public bool Matches(IPAddress toMatch)
		{
			// A zero mask matches every address.
			if(mask == 0)
			{
				return (true);
			}

			var compareTo = ipAddress.GetAddressBytes();
			var compareFrom = toMatch.GetAddressBytes();
			uint bits = mask;

			// coerce IP address types so they match
			if(compareFrom.Length != compareTo.Length)
			{
				if(compareFrom.Length == 4 && compareTo.Length == 16)
				{
					// from IPv4 to IPv6
					compareFrom = IPv4ToIPv6(compareFrom);
				}
				else if(compareFrom.Length == 16 && compareTo.Length == 4)
				{
					// from IPv6 to IPv4
					compareTo = IPv4ToIPv6(compareTo);
					// The IPv4 range is padded to 16 bytes with 12 leading zeros, so 96 bits are
					// added. For example, /24 becomes 120.
					bits = mask + 96;
				}
				else
				{
					// no match since IP types are wrong or something unexpected
					return false;
				}
			}

			for(int i = 0; i < compareTo.Length; i++)
			{
				// Bits to compare in byte i, clamped to 0..8. For example, with bits 20, bytes 0
				// and 1 use 8, byte 2 uses 4, and byte 3 uses 0, which ends the loop.
				int pass = (int)Math.Min(Math.Max(0, bits - i * 8), 8);

				if(pass == 0)
				{
					break;
				}

				// pass indicates to match the top few bits and ignore the rest
				// compute it into a mask of the top 'pass' bits of the byte
				int fastMask = (1 << pass) - 1 << (8 - pass);

				if((compareTo[i] & fastMask) != (compareFrom[i] & fastMask))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Parses a maskable IP address ([ip]/[binary bitmask], ex: 127.0.0.1/8)
		/// </summary>
		/// <param name="text">IP range to parse</param>
		public static IPRange Parse(string text)
		{
			var parts = text.Split("/".ToCharArray());
			var address = IPAddress.Parse(parts[0]);

			// without a bitmask the whole address must match
			uint mask = (uint)(address.GetAddressBytes().Length * 8);

			if(parts.Length > 1)
			{
				mask = uint.Parse(parts[1]);
			}

			return (new IPRange(address, mask));
		}

		public IPAddress IPAddress
		{
			get
			{
				return (ipAddress);
			}
		}

		public uint Mask
		{
			get
			{
				return (mask);
			}
		}

		public override string ToString()
		{
			return string.Format("{0}/{1}", ipAddress, mask);
		}
	}
}
