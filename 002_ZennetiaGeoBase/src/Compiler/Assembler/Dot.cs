/*
 * Describes a dot symbol by size, outer and inner values and a square flag. It gives the dot a
 * dedup key and a createSymbolDot instruction, with the size written as float bits and the flag as
 * 1 or 0.
 */
namespace Zennetia.GeoBase.Compiler.Assembler
{
	//represents a colourpoint in the vm
	internal class Dot : DrawObject
	{
		public float Size;
		public int Outer;
		public int Inner;
		public bool Square;

		public override string ToString()
		{
			return string.Format("SYMBOL:DOT:{0},{1},{2},{3}", Size, Outer, Inner, Square);
		}

		public override Statement Emit()
		{
			// Instruction writes these arguments last to first, so the square flag comes out right
			// after the opcode.
			return new Instruction(OpCodes.createSymbolDot, new[]
			                                                {
			                                                    ToInteger(Size), 
			                                                    Outer,
			                                                    Inner,
			                                                    Square ? 1 : 0
			                                                });
		}
	}
}
