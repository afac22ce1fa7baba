/*
 * Emits a pattern brush whose bytes are inline: a DataEmitter block followed by opcode 55, so the
 * size is that block plus one word.
 */
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class CreatePatternBrush : Statement
	{
		Brush brush;
		public CreatePatternBrush(Brush b){
			brush = b;
		}

		public override int SizeInWords
		{
			get { return 1 + DataEmitter.GetEmitSize(brush.Data); }
		}

		public override void Emit (ArrayList prog)
		{
			DataEmitter.Emit(prog, brush.Data);
			prog.Add(55);
		}
	}
}
