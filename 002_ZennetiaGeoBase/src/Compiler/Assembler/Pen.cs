/*
 * Describes a pen by colour id, width and dash style; the width goes into the createPen
 * instruction as float bits.
 */
namespace Zennetia.GeoBase.Compiler.Assembler
{
	//represents a Pen VM Thingo
	internal class Pen : DrawObject
	{
		public int Color;
		public float Width;
		public int Dashstyle;

		public override string ToString ()
		{
			return System.String.Format("PEN:{0},{1},{2}", Color, Width, Dashstyle);
		}

		public override Statement Emit()
		{
			return new Instruction(OpCodes.createPen, new[]{
				Color, ToInteger(Width), Dashstyle
			});
		}
	}
}
