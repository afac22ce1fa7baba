/*
 * Describes a font setting and keys it by all six fields. It emits a createFont instruction with
 * italic and bold folded into one flags word.
 */
using System;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class FontOption : DrawObject
	{
		public int Font;
		public bool Italic;
		public bool Bold;
		public float Size;
		public int Color;
		public int Halopen;

		public override string ToString()
		{
			return
				String.Format(
				              "FONT:{0},{1},{2},{3},{4},{5}",
				              Font, Bold, Italic, Size, Color, Halopen);
		}

		public override Statement Emit()
		{
			// Italic is bit 1 and bold is bit 2, so a font that is both gives 3.
			var flags = 0;
			if (Italic)
				flags |= 1;
			if (Bold)
				flags |= 2;
			// This is the same float bit pattern that ToInteger produces; 1.0f becomes 1065353216.
			var size = BitConverter.ToInt32(BitConverter.GetBytes(Size), 0);

			return new Instruction(OpCodes.createFont,
			                       new[]
			                       {
			                           Font,
			                           flags,
			                           size,
			                           Color,
			                           Halopen
			                       });
		}
	}
}
