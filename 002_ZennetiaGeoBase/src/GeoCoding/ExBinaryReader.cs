using System.IO;
using System.Text;

namespace Zennetia.GeoBase.GeoCoding
{
	/// <summary>
	/// Reads the geocoder's binary data files (the lexicon): little-endian numbers and UTF-8
	/// strings with their length before them, as ExBinaryWriter writes them.
	/// </summary>
	public class ExBinaryReader : BinaryReader
	{
		public ExBinaryReader(Stream input)
			: base(input, Encoding.UTF8)
		{
		}
	}

	/// <summary>
	/// Writes the geocoder's binary data files in the form ExBinaryReader reads.
	/// </summary>
	public class ExBinaryWriter : BinaryWriter
	{
		public ExBinaryWriter(Stream output)
			: base(output, Encoding.UTF8)
		{
		}
	}
}
