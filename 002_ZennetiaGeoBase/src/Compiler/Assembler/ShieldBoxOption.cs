/*
 * Describes a shield box by pen, brush, minimum width and rounding, and emits createShieldBox with
 * the two floats as bit patterns.
 */
using System;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//represents a ShieldBox VM thingo
	internal class ShieldBoxOption : DrawObject
	{
		public int Pen;
		public int Brush;
		public float Minwidth;
		public float Round;

		public override string ToString ()
		{
			return String.Format("SYMBOL:BOX:{0},{1},{2},{3}", Pen, Brush, Minwidth, Round);
		}

		public override Statement Emit ()
		{
			return new Instruction(OpCodes.createShieldBox, new[]{
				Pen,Brush, ToInteger(Minwidth), ToInteger(Round)
			});
		}
	}
}
