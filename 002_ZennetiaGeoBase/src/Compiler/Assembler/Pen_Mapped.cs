/*
 * Has the same fields and word layout as a plain pen but is emitted as createPenMapped. The
 * PEN_MAPPED prefix keeps its dedup key apart from a Pen with the same values, so the two never
 * share an id.
 */
namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class Pen_Mapped : DrawObject
	{
		public int Color;
		public float Width;
		public int Dashstyle;

		public override string ToString()
		{
			return System.String.Format("PEN_MAPPED:{0},{1},{2}", Color, Width, Dashstyle);
		}

		public override Statement Emit()
		{
			return new Instruction(OpCodes.createPenMapped, new[]
			                                                {
			                                                    Color,
			                                                    ToInteger(Width),
			                                                    Dashstyle
			                                                });
		}
	}
}
