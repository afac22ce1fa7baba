/*
 * Emits an icon whose image bytes are embedded inline: a data block, then opcode 38, the icon's
 * position and its scale.
 */
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class CreateDataIcon : Statement
	{
		private Symbol symbol;

		public CreateDataIcon(Symbol b)
		{
			symbol = b;
		}

		public override int SizeInWords
		{
			// The four extra words are 38, X, Y and scale after the data block.
			get { return 4 + DataEmitter.GetEmitSize(symbol.Data); }
		}

		public override void Emit(ArrayList prog)
		{
			DataEmitter.Emit(prog, symbol.Data);
			prog.Add(38);
			
			prog.Add(DrawObject.ToInteger(symbol.XPos));
			prog.Add(DrawObject.ToInteger(symbol.YPos));
			// TargetScale is added as a float object, while the positions go in as their float bit
			// patterns.
			prog.Add(symbol.TargetScale);
		}
	}
}
