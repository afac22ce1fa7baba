/*
 * Appends a two-word instruction, a fixed code then the Layer value, to the program list.
 */
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class SetAuxLayerStmt : Statement
	{
		public int Layer;

		public SetAuxLayerStmt() {}
		
		public override int SizeInWords {
			// Must equal the count of words Emit adds.
			get { return 2; }
		}
		
		public override void Emit(ArrayList prog)
		{
			prog.Add(70);
			prog.Add(Layer);
		}
	}
}
