/*
 * Describes a colour either as a parameter index (Par) or as fixed ARGB channels, and gives each
 * form its own dedup key and instruction.
 */
using System;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class Color : DrawObject
	{
		//default value
		public int Par = -1;

		public int Red;
		public int Blue;
		public int Green;
		public int Alpha = 255;

		public override string ToString ()
		{
			if(Par != -1){
				return String.Format("COLOR:{0}", Par);
			}else{
				return String.Format("COLOR:{0},{1},{2},{3}", new object[]{
					Red, Blue, Green, Alpha
				});
		}
		}

		public override Statement Emit()
		{
			if(Par == -1){
				var colour = 0;
				try{
					// Packs the channels as ARGB in one int; with Alpha=255, Red=255, Green=0 and
					// Blue=0 this gives 0xFFFF0000, which is -65536 as an int.
					colour = (Alpha << 24) + (Red << 16) + (Green << 8) + Blue;
				}catch{}
				return new Instruction(OpCodes.createColor, new[]{colour});
			}else{
				return new Instruction(OpCodes.createColorParam, new[]{Par});
			}
		}
	}
}
