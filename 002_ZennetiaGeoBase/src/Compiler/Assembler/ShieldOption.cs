/*
 * Describes a shield by symbol, function type, label and vector key, and emits a createShield
 * instruction.
 */
using System;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//represents a piece of VM runtime
	internal class ShieldOption : DrawObject
	{
		/// <summary>
		/// The members have no explicit values, so whole through numword emit as 0 to 3.
		/// </summary>
		public enum FunctionType
		{
			whole,
			firstnum,
			numonly,
			numword
		}

		public int Symbol;
		public int Label;
		public int VectorKey;
		public FunctionType Type;

		public override string ToString()
		{
			return string.Format("SHIELD:{0},{1},{2}", Symbol, (int) Type, Label);
		}

		public override Statement Emit()
		{
			return new Instruction(OpCodes.createShield, new[] { Symbol, (int) Type, Label, VectorKey });
		}
	}
}
