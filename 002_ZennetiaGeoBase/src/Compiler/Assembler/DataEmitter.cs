/*
 * Writes a byte array into the program as opcode 56, its byte length, and then the bytes packed
 * four to a word in the platform's byte order.
 */
using System;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class DataEmitter
	{
		public static int GetEmitSize(byte[] data)
		{
			return 2 + ((data.Length + 3)/4);
		}

		public static void Emit(ArrayList prog, byte[] data)
		{
			prog.Add(56);
			prog.Add(data.Length);
			// Rounds up to a multiple of four and zero-pads; 5 bytes give 8, which is two words,
			// so GetEmitSize returns 4.
			int fillLength = (data.Length + 3)/4*4;

			var fill = new byte[fillLength];
			Array.Copy(data, fill, data.Length);

			for (int i = 0; i < fill.Length; i += 4)
			{
				prog.Add(BitConverter.ToInt32(fill, i));
			}
		}
	}
}
