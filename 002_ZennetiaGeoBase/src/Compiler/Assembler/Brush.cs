/*
 * Describes a brush as a solid colour, raw pattern bytes or a file reference. It gives the brush a
 * text key for deduplication and turns it into the statement that creates it. Data takes
 * precedence over FilenameID, which takes precedence over Color, and ToString and Emit test them
 * in that same order, so a key always matches the kind of statement emitted.
 */
using System;
using System.Security.Cryptography;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class Brush : DrawObject
	{
		public int Color;
		public byte[] Data;
		/// <summary>
		/// -1 means no file; any other value selects a file pattern brush unless Data is set.
		/// </summary>
		public int FilenameID = -1;

		/// <summary>
		/// Shared by all brushes; ToString hashes the pattern bytes so equal patterns give equal
		/// keys without putting the bytes into the key.
		/// </summary>
		private static HashAlgorithm __hashAlgorithm = new SHA512CryptoServiceProvider(); 

		public override string ToString ()
		{
			if(Data != null){
				return String.Format("BRUSH:{0}", GetHash(Data));
			}else if(FilenameID != -1){
				return String.Format("BRUSH:FILE:{0}", FilenameID);
			}else{
				return String.Format("BRUSH:{0}", Color);
			}
		}

		public override Statement Emit ()
		{
			if(Data != null){
				return new CreatePatternBrush(this);
			}else if(FilenameID != -1){
				return new CreateFilePatternBrush(this);
			}else{
				return new Instruction(OpCodes.createBrush, new[] { Color });
			}
		}

		private string GetHash(byte[] fileOrText)
		{
			var fileBytes = BitConverter.ToString(__hashAlgorithm.ComputeHash(fileOrText))	// format the hash as using the disagreeable "FF-DE-34-..."
								.Replace("-", String.Empty)									// strip the dashes
								.ToLower();													// force lower-case for better comparisons
			return fileBytes;
		}
	}
}
