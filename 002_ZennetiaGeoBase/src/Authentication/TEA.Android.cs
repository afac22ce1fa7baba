/*
 * Keeps a key made from the 16 bytes of a Guid. Encrypt and Decrypt pass that key, with the
 * caller's array, to the encrypt and decrypt routines. memcpy and memset copy or fill len bytes
 * through raw pointers.
 */
using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Authentication
{
	public partial class TEA
	{
		byte[] key;

		public TEA(Guid Password)
		{
			key = Password.ToByteArray();
		}

		unsafe void memcpy(byte* dest, byte* src, int len)
		{
			while (len-- != 0)
			{
				*dest++ = *src++;
			}
		}
		unsafe void memset(byte* dest, byte val, int len)
		{
			while (len-- != 0)
			{
				*dest++ = val;
			}
		}

		public void Encrypt(byte[] data)
		{
			encrypt(data, key);
		}

		public void Decrypt(byte[] data)
		{
			decrypt(data, key);
		}
	}
}
