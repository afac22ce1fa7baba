using System;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//a runtime drawable thingo, exists in vm
	//represents a pen, brush, a symbol, font or label
	internal class DrawObject
	{
		//when a render command has a label seet to this,
		//labelling is disabled
		public bool Nul;

		public DrawObject()
		{
		}

		public DrawObject(bool isnul)
		{
			Nul = isnul;
		}

		public virtual Statement Emit()
		{
			return null;
		}

		/// <summary>
		/// Reinterprets float bits without conversion, so 1.0f becomes 0x3F800000.
		/// </summary>
		public static int ToInteger(float f)
		{
			return BitConverter.ToInt32(BitConverter.GetBytes(f), 0);
		}
	}
}
