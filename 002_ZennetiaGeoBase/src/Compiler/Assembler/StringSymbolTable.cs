using System.Collections;
using System.IO;
using System.Text;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//an output stream for the string table, keeping it's size etc
	internal class StringSymbolTable
	{
		public ArrayList Strings = new ArrayList();
		public Hashtable StringLookup = new Hashtable();
		private int next = 1;

		//make sure this string exists in the table, return it's index
		public int Id(string val)
		{
			object o = StringLookup[val];
			if (o != null)
			{
				return (int) o;
			}
			int x = next;
			Strings.Add(val);
			StringLookup[val] = x;
			// For example, "AB" at offset 1 puts the next string at 4.
			next += val.Length + 1;
			return x;
		}

		//the size the table will be
		public int Size
		{
			// Rounds up to a multiple of 4; for example 6 becomes 8.
			get
			{
				int sz = next;
				while (((sz%4) != 0))
				{
					sz++;
				}
				return sz;
			}
		}

		//write them all out with nulls and pad it all out to 4 bytes
		public void Write(Stream stream)
		{
			// The leading zero byte makes offset 0 an empty string, so ids start at 1.
			stream.WriteByte(0);
			foreach (string s in Strings)
			{
				byte[] data = Encoding.ASCII.GetBytes(s);
				stream.Write(data, 0, data.Length);
				stream.WriteByte(0);
			}
			int sz = next;
			// Pads to the same length that Size reports.
			while ((sz%4) != 0)
			{
				sz++;
				stream.WriteByte(0);
			}
		}
	}
}
