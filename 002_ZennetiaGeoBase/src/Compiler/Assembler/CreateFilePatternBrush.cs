/*
 * Emits a pattern brush taken from a file as two words: opcode 54 and the brush's filename id,
 * which is read at emit time.
 */
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class CreateFilePatternBrush : Statement
	{
		private Brush _brush;

		public CreateFilePatternBrush(Brush brush)
		{
			_brush = brush;
		}

		public override int SizeInWords
		{
			get { return 2; }
		}

		public override void Emit(ArrayList prog)
		{
			prog.Add(54);
			prog.Add(_brush.FilenameID);
		}
	}
}
