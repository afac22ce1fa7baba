/*
 * Emits an icon loaded from a file as a fixed five-word record: opcode 36, the filename id, X and
 * Y as float bits, and the target scale.
 */
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class CreateFileIcon : Statement
	{
		private Symbol _symbol;
		private int _filenameID;

		public CreateFileIcon(Symbol symbol)
		{
			_symbol = symbol;
			// The id is copied at construction, so later changes to the symbol's FilenameID do not
			// reach the output.
			_filenameID = symbol.FilenameID;
		}

		public override int SizeInWords
		{
			get { return 5; }
		}

		public override void Emit(ArrayList prog)
		{
			prog.Add(36);
			prog.Add(_filenameID);
			prog.Add(DrawObject.ToInteger(_symbol.XPos));
			prog.Add(DrawObject.ToInteger(_symbol.YPos));
			prog.Add(_symbol.TargetScale);
		}
	}
}
