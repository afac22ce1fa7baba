/*
 * Holds an address, a number and a name, with no logic of its own.
 */
namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class JumpTarget
	{
		public int Address;
		public float Number;
		public string Name;
	}
}
