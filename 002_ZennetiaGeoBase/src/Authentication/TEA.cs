using System;

namespace Zennetia.GeoBase.Authentication
{
	/// <summary>
	/// The cipher half of TEA (Wheeler and Needham's Tiny Encryption Algorithm): 64-bit blocks, a
	/// 128-bit key (the server GUID's bytes), 32 cycles. Each 8-byte block of the data is enciphered
	/// in place on its own, words in machine byte order; the data must be a whole number of blocks.
	/// </summary>
	public partial class TEA
	{
		const uint Delta = 0x9E3779B9;
		const int Cycles = 32;
		const int BlockSize = 8;

		unsafe void encrypt(byte[] data, byte[] key)
		{
			CheckLength(data);
			uint* k = stackalloc uint[4];
			uint* v = stackalloc uint[2];
			fixed (byte* pk = key, pd = data)
			{
				memcpy((byte*)k, pk, 16);
				for (int offset = 0; offset < data.Length; offset += BlockSize)
				{
					memcpy((byte*)v, pd + offset, BlockSize);
					uint v0 = v[0], v1 = v[1], sum = 0;
					for (int i = 0; i < Cycles; i++)
					{
						sum += Delta;
						v0 += ((v1 << 4) + k[0]) ^ (v1 + sum) ^ ((v1 >> 5) + k[1]);
						v1 += ((v0 << 4) + k[2]) ^ (v0 + sum) ^ ((v0 >> 5) + k[3]);
					}
					v[0] = v0;
					v[1] = v1;
					memcpy(pd + offset, (byte*)v, BlockSize);
				}
			}
			memset((byte*)k, 0, 16);
			memset((byte*)v, 0, BlockSize);
		}

		unsafe void decrypt(byte[] data, byte[] key)
		{
			CheckLength(data);
			uint* k = stackalloc uint[4];
			uint* v = stackalloc uint[2];
			fixed (byte* pk = key, pd = data)
			{
				memcpy((byte*)k, pk, 16);
				for (int offset = 0; offset < data.Length; offset += BlockSize)
				{
					memcpy((byte*)v, pd + offset, BlockSize);
					uint v0 = v[0], v1 = v[1], sum = unchecked(Delta * Cycles);
					for (int i = 0; i < Cycles; i++)
					{
						v1 -= ((v0 << 4) + k[2]) ^ (v0 + sum) ^ ((v0 >> 5) + k[3]);
						v0 -= ((v1 << 4) + k[0]) ^ (v1 + sum) ^ ((v1 >> 5) + k[1]);
						sum -= Delta;
					}
					v[0] = v0;
					v[1] = v1;
					memcpy(pd + offset, (byte*)v, BlockSize);
				}
			}
			memset((byte*)k, 0, 16);
			memset((byte*)v, 0, BlockSize);
		}

		static void CheckLength(byte[] data)
		{
			if (data.Length % BlockSize != 0)
				throw new ArgumentException("TEA works on whole 8-byte blocks; the data is " + data.Length + " bytes.", "data");
		}
	}
}
