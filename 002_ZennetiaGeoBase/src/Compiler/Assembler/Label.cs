/*
 * Describes label placement and styling, and keys the label by a comma list of eighteen of its
 * fields for deduplication. It emits a createLabel instruction with the booleans and the position
 * folded into one flags word. Float settings go in as their bit patterns. Instruction writes the
 * ten arguments last to first, so SuperTilePeriodicity follows the opcode and Font comes last.
 */
using System;
using System.Text;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class Label : DrawObject
	{
		public int Font;
		public float Buffer = 5;
		public float Mindist = 100;
		public float Priority = 50;
		public float AuxiliaryLayer;
		public bool Expandable;
		public bool Upcase;
		public bool Always;
		public bool Center;
		public int Colname;
		public LabelPosition Position;
		public bool Overflow;
		public bool Overlay;
		public bool NoAbbrev;
		public int StreetOverflow;
		public int CurveTolerance ;
        public int SuperTilePeriodicity = 1;
        /// <summary>
        /// Because this defaults to true, bit 2048 is set in the flags unless it is cleared.
        /// </summary>
        public bool BendyLabels = true;

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("LABEL:");
			// This string is the dedup key.
			foreach (
				var attrib in
					new object[]
					{
						Font, Buffer, Mindist, Priority, AuxiliaryLayer, Expandable, Upcase, Always, Center, Colname,
						Position, Overflow, Overlay, NoAbbrev, BendyLabels, StreetOverflow, CurveTolerance, SuperTilePeriodicity
					})
			{
				// Each field is written with its default ToString and a trailing comma, so two
				// labels with equal values in all these fields share one id.
				sb.Append(attrib);
				sb.Append(",");
			}

			return sb.ToString();
		}

		public override Statement Emit()
		{
			var flags = 0;

			// Position takes bit 4, 8 or 16; OnLine and any other value set none of them.
			switch (Position)
			{
				case LabelPosition.AboveLine: // adjusted to agree with rendering
					flags |= 4;
					break;

				case LabelPosition.BelowLine: // adjusted to agree with rendering
					flags |= 8;
					break;
				case LabelPosition.Floating:
					flags |= 16;
					break;
				default: //LabelPosition.OnLine:
					break;
			}
			// For example, Floating, Upcase and Center with BendyLabels left on give
			// 16+64+1024+2048 = 3152.
			flags |= Expandable ? 32 : 0;
			flags |= Upcase ? 64 : 0;
			flags |= Overflow ? 128 : 0;
			flags |= Overlay ? 256 : 0;
			flags |= Always ? 512 : 0;
			flags |= Center ? 1024 : 0;
            flags |= BendyLabels ? 2048 : 0;
			flags |= NoAbbrev ? 4096 : 0;

			return new Instruction(OpCodes.createLabel, new[]
			                                            {
			                                                Font,
			                                                ToInteger(Buffer),
			                                                ToInteger(Mindist),
			                                                ToInteger(Priority),
			                                                flags,
			                                                Colname,
			                                                ToInteger(AuxiliaryLayer),
			                                                StreetOverflow,
			                                                CurveTolerance,
                                                            SuperTilePeriodicity
			                                            });
		}
	}
}
