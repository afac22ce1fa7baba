using System;
using System.Security.Cryptography;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//Type is 0 - it's just a string number
	//1 - it's a VM enum idnex
	//Resname is the string table ind for the VM enum is it's the enum

	internal class Symbol : DrawObject
	{
		private static HashAlgorithm __hashAlgorithm = new SHA512CryptoServiceProvider(); 

		public int Resname;
		public byte[] Data;
		public int FilenameID = -1;
		public int Type;
		public float XPos;
		public float YPos;
		public bool HasXY;
		public float TargetScale = 1.0f;

		private string GetHash(byte[] fileOrText)
		{
			var fileBytes = BitConverter.ToString(__hashAlgorithm.ComputeHash(fileOrText))	// format the hash as using the disagreeable "FF-DE-34-..."
								.Replace("-", String.Empty)									// strip the dashes
								.ToLower();													// force lower-case for better comparisons
			return fileBytes;
		}

		public override string ToString()
		{
			if(Data != null){
				// With embedded data, the hash replaces the raw bytes in the dedup key.
				return String.Format("SYMBOL:ICON:{0},{1},{2},{3}", XPos, YPos, TargetScale, GetHash(Data));
			}
			return String.Format("SYMBOL:ICON:{0},{1},{2},{3},{4},{5},{6}", Resname, Data, Type, FilenameID, XPos, YPos, TargetScale);
		}

		public override Statement Emit ()
		{
			// A file icon takes precedence over a resource Type, and an embedded-data icon is the
			// fallback.
			if(FilenameID != -1){
				return new CreateFileIcon(this);
			}else if(Type != 0){
				return new Instruction(OpCodes.createSymbolResource, new[]{Resname});
			}else{
				return new CreateDataIcon(this);
			}
		}
	}
}
